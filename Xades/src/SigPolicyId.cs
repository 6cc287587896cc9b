namespace Xades
{
    /// <summary>
    /// Pairs the policy identifier with its description; both start with their default values.
    /// </summary>
    class SigPolicyId
    {
        private Identifier identifier;
        private Descriptcion description;

        public SigPolicyId()
        {
            identifier = new Identifier();
            description = new Descriptcion();
        }

        public void setIdenfier(Identifier identifier)
        {
            this.identifier = identifier;
        }

        public void setDescription(Descriptcion description)
        {
            this.description = description;
        }

        public Identifier getIdentifier()
        {
            return identifier;
        }

        public Descriptcion getDescription()
        {
            return description;
        }
    }
}
