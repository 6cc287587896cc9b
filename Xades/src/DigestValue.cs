/*
 * Holds a digest as a string, empty until setdigestValue is called; no encoding is checked.
 */
namespace Xades
{
    class DigestValue
    {
        public string digestValue = "";

        public void setdigestValue(string digestValue)
        {
            this.digestValue = digestValue;
        }

        public string getdigestValue()
        {
            return digestValue;
        }
    }
}
