/*
 * Wraps a single ClaimedRole, created at construction, so getClaimedRole returns a role that
 * defaults to third_party until setClaimedRole swaps the object.
 */
namespace Xades
{
    class ClaimedRoles
    {
        private ClaimedRole claimedRole;

        public ClaimedRoles()
        {
            claimedRole = new ClaimedRole();
        }

        public ClaimedRole getClaimedRole()
        {
            return claimedRole;
        }

        public void setClaimedRole(ClaimedRole claimedRole)
        {
            this.claimedRole = claimedRole;
        }
    }
}
