/*
 * Describes one certificate reference: its digest, its issuer name and serial number, and an id
 * type string. The constructor fills both child objects with fresh empty ones, so the getters
 * return usable objects until a setter replaces them.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class Cert
    {
        public CertDigest certDigest;
        public IssuerSerial issuerSerial;
        /// <summary>
        /// Empty until set; the field is public, so code may also assign it directly without
        /// setCertIdType.
        /// </summary>
        public string certIdType = "";

        public Cert()
        {
            certDigest = new CertDigest();
            issuerSerial = new IssuerSerial();
        }

        public void setCertIdType(string certIdType)
        {
            this.certIdType = certIdType;
        }

        public void setCertDigest(CertDigest certDigest)
        {
            this.certDigest = certDigest;
        }

        public void setIssuerSerial(IssuerSerial issuerSerial)
        {
            this.issuerSerial = issuerSerial;
        }

        public string getCertIdType()
        {
            return certIdType;
        }

        public CertDigest getCertDigest()
        {
            return certDigest;
        }

        public IssuerSerial getIssuerSerial()
        {
            return issuerSerial;
        }
    }
}
