/*
 * Top of the signed-property tree: an Id string plus the SignedSignatureProperties holding time,
 * certificate, policy and role.
 */
namespace Xades
{
    class SignedProperties
    {
        /// <summary>
        /// Empty and public by default; it is separate from the id inside
        /// SignedSignatureProperties, and nothing here keeps the two in step.
        /// </summary>
        public string Id = "";
        public SignedSignatureProperties sgnSignatureProp;

        public SignedProperties()
        {
            sgnSignatureProp = new SignedSignatureProperties();
        }

        public void setId(string id)
        {
            this.Id = id;
        }

        public void setSgnSignatureProp(SignedSignatureProperties sgnSignatureProp)
        {
            this.sgnSignatureProp = sgnSignatureProp;
        }

        public string getId()
        {
            return Id;
        }

        public SignedSignatureProperties getSgnSignatureProp()
        {
            return sgnSignatureProp;
        }
    }
}
