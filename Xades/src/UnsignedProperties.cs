/*
 * Adds an UnsignedProperties element with an empty UnsignedSignatureProperties child under the
 * first QualifyingProperties element of the document, and throws if none exists. It must run
 * before any code that searches for UnsignedSignatureProperties to attach unsigned data.
 */
using System;
using System.Xml;

namespace Xades
{
    class UnsignedProperties
    {
        /// <summary>
        /// Añadiendo UnsignedProperties element XAdES
        /// </summary>
        public UnsignedProperties(XmlDocument xmlDoc, string urlTSA)
        {
            addUnsignedProperties(xmlDoc, urlTSA);
        }

        private void addUnsignedProperties(XmlDocument xmlDoc, string urlTSA)
        {
            string xadesNameSpace = Consts.URI_ETSI;

            //create a new element
            XmlElement unsignedPropertiesElement = xmlDoc.CreateElement(Consts.UnsignedProperties, xadesNameSpace);
            // It is left empty here so that later steps can append certificate values and
            // references to it.
            XmlElement unsignedSignaturePropertiesElement = xmlDoc.CreateElement(Consts.UnsignedSignatureProperties, xadesNameSpace);

            unsignedPropertiesElement.AppendChild(unsignedSignaturePropertiesElement);

            // The unprefixed name is tried first, then the "xades:" form, matching how the other
            // builders locate their parents.
            XmlElement qualifyingPropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.QualifyingProperties).Item(0);

            if (qualifyingPropertiesElement == null)
            {
                qualifyingPropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.QualifyingProperties).Item(0);

                if (qualifyingPropertiesElement == null)
                {
                    throw new Exception(Consts.NodeQualifyingPropertiesNotExist);
                }
            }

            //add the UnsignedProperties as a child of QualifyingProperties
            qualifyingPropertiesElement.AppendChild(unsignedPropertiesElement);
        }
    }
}
