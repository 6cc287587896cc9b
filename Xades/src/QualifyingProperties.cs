namespace Xades
{
    /// <summary>
    /// Clase QualifyingProperties que representa a la etiqueta del mismo nombre en el esquema XadES-EPES.
    /// </summary>
    class QualifyingProperties
    {
        /// <summary>
        /// Variable que almacena el valor del name space de la etiqueta "QualifyingProperties".
        /// </summary>
        private string xmlns = "http://uri.etsi.org/01903/v1.3.2#";

        /// <summary>
        /// Variable que almacena el valor del atributo "id" de la etiqueta "QualifyingProperties".
        /// </summary>
        private string id = "Signature_1_QualifyingProperties_1";

        /// <summary>
        /// Variable que almacena el valor del atributo "Target" de la etiqueta "QualifyingProperties".
        /// </summary>
        private string target = "#Signature_1";

        /// <summary>
        /// Variable que almacena el valor correspondiente de la etiqueta "SignedProperties".
        /// </summary>
        private SignedProperties signedProperties;

        /// <summary>
        /// Constructor de la clase QualifyingProperties.
        /// </summary>
        public QualifyingProperties()
        {
            // Created up front so getSignedProperties returns a usable object without a prior
            // setSignedProperties call.
            this.signedProperties = new SignedProperties();
        }

        /// <summary>
        /// Método que establece el valor de la variable "xmlns". 
        /// </summary>
        /// <param name="xmlns"></param>
        public void setXmlns(string xmlns)
        {
            // Stored as given with no check, so null or an empty string is kept and returned by
            // getXmlns.
            this.xmlns = xmlns;
        }

        /// <summary>
        /// Método que establece el valor de la variable "id".
        /// </summary>
        /// <param name="id"></param>
        public void setId(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Método que establece el valor de la variable "target".
        /// </summary>
        /// <param name="target"></param>
        public void setTarget(string target)
        {
            // The leading "#" makes this a same-document reference to the Signature element whose
            // Id is "Signature_1". If that Id changes, update this value and the "Signature_1"
            // prefix of "id" together.
            this.target = target;
        }

        /// <summary>
        /// Método que establece el valor de la variable "signedProperties".
        /// </summary>
        /// <param name="signedProperties"></param>
        public void setSignedProperties(SignedProperties signedProperties)
        {
            // Keeps the passed reference, not a copy, so later edits to that object show up here.
            // Passing null replaces the default instance, and getSignedProperties then returns
            // null.
            this.signedProperties = signedProperties;
        }

        /// <summary>
        /// Método que devuelve el valor del nameSpace de la etiqueta "QualifyingProperties".
        /// </summary>
        /// <returns></returns>
        public string getXmlns()
        {
            return this.xmlns;
        }

        /// <summary>
        /// Método que devuelve el valor del atributo "id" de la etiqueta "QualifyingProperties".
        /// </summary>
        /// <returns></returns>
        public string getId()
        {
            return this.id;
        }

        /// <summary>
        /// Método que devuelve el valor correspondiente al atibuto "Target".
        /// </summary>
        /// <returns></returns>
        public string getTarget()
        {
            return this.target;
        }

        /// <summary>
        /// Método que devuelve un objeto correspondiente con la informacón de la etiqueta "SignedProperties".
        /// </summary>
        /// <returns></returns>
        public SignedProperties getSignedProperties()
        {
            // Returns the held instance itself, so callers can fill in the signed properties in
            // place.
            return this.signedProperties;
        }
    }
}
