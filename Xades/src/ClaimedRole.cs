/*
 * Holds one signer role string, starting equal to third_party.
 */
namespace Xades
{
    class ClaimedRole
    {
        /// <summary>
        /// Candidate values only; setClaimedRole accepts any string.
        /// </summary>
        public string supplier = "Signer";
        public string customer = "Receptor";
        public string third_party = "Tercero";

        private string claimedRole = "Tercero";

        public void setClaimedRole(string claimedRole)
        {
            this.claimedRole = claimedRole;
        }

        public string getClaimedRole()
        {
            return claimedRole;
        }
    }
}
