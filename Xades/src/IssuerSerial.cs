/*
 * Pairs an issuer name with a certificate serial number, each wrapped in its own string-holding
 * object. The constructor creates both wrappers with empty strings, so the getters never return
 * null unless a setter is handed null.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class IssuerSerial
    {
        private X509IssuerName x509Name;
        private X509SerialNumber x509Number;

        public IssuerSerial()
        {
            x509Name = new X509IssuerName();
            x509Number = new X509SerialNumber();
        }

        public void setX509IssuerName(X509IssuerName x509Name)
        {
            this.x509Name = x509Name;
        }

        public void setX509SerialNumber(X509SerialNumber x509Number)
        {
            this.x509Number = x509Number;
        }

        public X509IssuerName getX509IssuerName()
        {
            return x509Name;
        }

        public X509SerialNumber getX509SerialNumber()
        {
            return x509Number;
        }
    }
}
