/*
 * Holds a policy description string with a fixed Spanish default; setDescription overwrites it,
 * and the public field also allows direct writes.
 */
namespace Xades
{
    class Description
    {
        public string description = "Política de firma electrónica para facturación electrónica con formato Facturae";

        public void setDescription(string description)
        {
            this.description = description;
        }

        public string getDescription()
        {
            return description;
        }
    }
}
