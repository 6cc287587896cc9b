/*
 * Holds an algorithm URI string, defaulting to the XML-DSig SHA-1 URI; setAlgorithm accepts any
 * string without checking it.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Xml.Serialization;

namespace Xades
{
	class DigestMethod
    {
        public string algorithm = "http://www.w3.org/2000/09/xmldsig#sha1";

        public void setAlgorithm(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public string getAlgorithm()
        {
            return algorithm;
        }
    }
}
