/*
 * Collects the signing time, signing certificate, signature policy identifier and signer role
 * under one id. The constructor builds each part with its own defaults, so a new instance is a
 * complete tree: the role defaults to third_party, the digest method to SHA-1, and the signing
 * time to the current time when it is read.
 */
namespace Xades
{
    class SignedSignatureProperties
    {
        /// <summary>
        /// Default id; setId replaces it with any string, and no uniqueness is checked.
        /// </summary>
        private string id = "Signature_1_SignedSignatureProperties_1";
        /// <summary>
        /// Left unset by default, so getSigningTm yields the clock time at the moment it is read,
        /// not at construction.
        /// </summary>
        private SigningTime signingTm;
        private SigningCertificate sgnCertificate;
        private SignaturePolicyIdentifier signaturePolicyIdentifier;
        private SignerRole signerRole;

        public SignedSignatureProperties()
        {
            signingTm = new SigningTime();
            sgnCertificate = new SigningCertificate();
            signaturePolicyIdentifier = new SignaturePolicyIdentifier();
            signerRole = new SignerRole();
        }

        public void setId(string id)
        {
            this.id = id;
        }

        public void setSigningTime(SigningTime signingTm)
        {
            this.signingTm = signingTm;
        }

        public void setSigningCertificate(SigningCertificate sgnCertificate)
        {
            this.sgnCertificate = sgnCertificate;
        }

        public void setSignaturePolicyIdentifier(SignaturePolicyIdentifier signaturePolicyIdentifier)
        {
            this.signaturePolicyIdentifier = signaturePolicyIdentifier;
        }

        public void setSignerRole(SignerRole signerRole)
        {
            this.signerRole = signerRole;
        }

        public string getId()
        {
            return id;
        }

        public SigningTime getSigningTime()
        {
            return signingTm;
        }

        public SigningCertificate getSigningCertificate()
        {
            return sgnCertificate;
        }

        public SignaturePolicyIdentifier getSignaturePolicyIdentifier()
        {
            return signaturePolicyIdentifier;
        }

        public SignerRole getSignerRole()
        {
            return signerRole;
        }
    }
}
