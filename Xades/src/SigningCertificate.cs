/*
 * Wraps one Cert, created empty in the constructor; setCert stores the reference, so later changes
 * to the passed Cert show through getCert.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class SigningCertificate
    {
        private Cert cert;

        public SigningCertificate()
        {
            cert = new Cert();
        }

        public void setCert(Cert cert)
        {
            this.cert = cert;
        }

        public Cert getCert()
        {
            return cert;
        }
    }
}
