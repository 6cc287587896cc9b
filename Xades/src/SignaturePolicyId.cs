/*
 * Groups a policy identifier with the hash of that policy. The constructor creates new SigPolicyId
 * and SigPolicyHash objects, so both getters return objects until a setter replaces them.
 */
namespace Xades
{
    class SignaturePolicyId
    {
        private SigPolicyId sigPolicyId;
        private SigPolicyHash sigPolicyHash;

        public SignaturePolicyId()
        {
            sigPolicyId = new SigPolicyId();
            sigPolicyHash = new SigPolicyHash();
        }

        public void setSigPolicyId(SigPolicyId sigPolicyId)
        {
            this.sigPolicyId = sigPolicyId;
        }

        public void setSigPolicyHash(SigPolicyHash sigPolicyHash)
        {
            this.sigPolicyHash = sigPolicyHash;
        }

        public SigPolicyId getsigPolicyId()
        {
            return sigPolicyId;
        }

        public SigPolicyHash getsigPolicyHash()
        {
            return sigPolicyHash;
        }
    }
}
