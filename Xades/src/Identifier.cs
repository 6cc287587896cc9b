/*
 * Holds the policy identifier qualifier, default OIDAsURI, and a fixed URL with no setter. getUrl
 * returns the same address that PdfHash.getHashPdf downloads, so changing the policy means
 * updating both.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class Identifier
    {
        private string qualifier = "OIDAsURI";
        private string url = "http://www.facturae.es/politica_de_firma_formato_facturae/politica_de_firma_formato_facturae_v3_1.pdf";

        public void setQualifier(string qualifier)
        {
            this.qualifier = qualifier;
        }

        public string getQualifier()
        {
            return qualifier;
        }

        public string getUrl()
        {
            return url;
        }
    }
}
