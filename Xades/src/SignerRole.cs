/*
 * Wraps ClaimedRoles so the signer role nests one level deeper; the constructor's default chain
 * ends in a role equal to third_party.
 */
namespace Xades
{
    class SignerRole
    {
        private ClaimedRoles claimedRoles;

        public SignerRole()
        {
            claimedRoles = new ClaimedRoles();
        }

        public ClaimedRoles getClaimedRoles()
        {
            return claimedRoles;
        }

        public void setClaimedRoles(ClaimedRoles claimedRoles)
        {
            this.claimedRoles = claimedRoles;
        }
    }
}
