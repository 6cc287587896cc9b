/*
 * Holds the certificate issuer's name as plain text, empty until setx509IssuerName is called.
 */
namespace Xades
{
    class X509IssuerName
    {
        private string x509IssuerName = "";

        public void setx509IssuerName(string x509IssuerName)
        {
            this.x509IssuerName = x509IssuerName;
        }

        public string getx509IssuerName()
        {
            return x509IssuerName;
        }
    }
}
