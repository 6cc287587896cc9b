namespace Xades
{
    /// <summary>
    /// Clase SigPolicyHash que representa a la etiqueta del mismo nombre en el esquema XadES-EPES.
    /// </summary>
    class SigPolicyHash
    {
        /// <summary>
        /// Variable que almacena el valor de la variable "DigestMethod".
        /// </summary>
        private DigestMethod digestM;

        /// <summary>
        /// Variable que almacena el valor de la variable "DigestValue".
        /// </summary>
        private DigestValue digestV;

        /// <summary>
        /// Both parts start as fresh objects, so the getters return non-null until a setter is
        /// given null.
        /// </summary>
        public SigPolicyHash()
        {
            this.digestM = new DigestMethod();
            this.digestV = new DigestValue();
        }

        /// <summary>
        /// Método que establece el valor de la variable "digestM".
        /// </summary>
        /// <param name="digestM"></param>
        public void setDigestMethod(DigestMethod digestM)
        {
            // Method and value are replaced independently with no consistency check. After
            // changing the method, the value must be recomputed with that algorithm.
            this.digestM = digestM;
        }

        /// <summary>
        /// Método que establece el valor de la variable "digestV".
        /// </summary>
        /// <param name="digestV"></param>
        public void setDigestValue(DigestValue digestV)
        {
            this.digestV = digestV;
        }

        /// <summary>
        /// Método que devuelve el valor del objeto "digestM" de tipo DigestMethod.
        /// </summary>
        /// <returns></returns>
        public DigestMethod getDigestMethod()
        {
            // Returns the held object, not a copy.
            return this.digestM;
        }

        /// <summary>
        /// Método que devuelve el valor del objeto "digestV" de tipo DigestValue.
        /// </summary>
        /// <returns></returns>
        public DigestValue getDigestValue()
        {
            return this.digestV;
        }
    }
}
