/*
 * Wraps one SignaturePolicyId, created in the constructor, so a fresh instance already carries a
 * policy id and hash holder that callers fill or replace.
 */
namespace Xades
{
    class SignaturePolicyIdentifier
    {
        private SignaturePolicyId signaturePolicyId;

        public SignaturePolicyIdentifier()
        {
            signaturePolicyId = new SignaturePolicyId();
        }

        public void setSignaturePolicyId(SignaturePolicyId signaturePolicyId)
        {
            this.signaturePolicyId = signaturePolicyId;
        }

        public SignaturePolicyId getSignaturePolicyId()
        {
            return signaturePolicyId;
        }
    }
}
