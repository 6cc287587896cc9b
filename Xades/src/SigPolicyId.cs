/*
 * Holds a policy identifier and description for callers to read or replace through paired getters
 * and setters; the setters do no checks, so they can store null.
 */
namespace Xades
{
    /// <summary>
    /// Pairs the policy identifier with its description; both start with their default values.
    /// </summary>
    class SigPolicyId
    {
        private Identifier identifier;
        private Description description;

        public SigPolicyId()
        {
            // Creating both here lets the getters return objects, not null, even when no setter
            // has been called.
            identifier = new Identifier();
            description = new Description();
        }

        public void setIdentifier(Identifier identifier)
        {
            this.identifier = identifier;
        }

        public void setDescription(Description description)
        {
            this.description = description;
        }

        public Identifier getIdentifier()
        {
            return identifier;
        }

        public Description getDescription()
        {
            return description;
        }
    }
}
