/*
 * Pairs a digest algorithm with a digest value for a certificate. Both parts start as default
 * objects, so a new instance reports the SHA-1 algorithm URI from DigestMethod and an empty value
 * until setters replace them.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class CertDigest
    {
        private DigestMethod digestM;
        private DigestValue digestV;

        public CertDigest()
        {
            digestM = new DigestMethod();
            digestV = new DigestValue();
        }

        public void setDigestMethod(DigestMethod digestM)
        {
            this.digestM = digestM;
        }

        public void setDigestValue(DigestValue digestV)
        {
            this.digestV = digestV;
        }

        public DigestMethod getDigestMethod()
        {
            return digestM;
        }

        public DigestValue getDigestValue()
        {
            return digestV;
        }
    }
}
