/*
 * Adds the signer's certificate values to a XAdES signature that is already in an XmlDocument,
 * changing the document in place. The constructor does all the work: it creates a
 * CertificateValues element with a fixed Id, appends it to the first UnsignedSignatureProperties
 * element, and then appends one EncapsulatedX509Certificate child per certificate, in list order.
 * The UnsignedSignatureProperties element must already exist, or the call throws.
 */
#region Namespaces
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System;
using System.Collections.Generic;
#endregion

namespace Xades
{
    class CertificateValues
    {
        /// <summary>
        /// The instance keeps no state, so building it only has the side effect on xmlDoc.
        /// </summary>
        public CertificateValues(XmlDocument xmlDoc, List<X509Certificate2> listaCertificados)
        {
            addCertificateValues(xmlDoc, listaCertificados);
        }

        /// <summary>
        /// CertificateValues - optional, 6.3.4; B.2.2 - in UnsignedSignatureProperties element
        /// </summary>
        private void addCertificateValues(XmlDocument xmlDoc, List<X509Certificate2> listaCertificados)
        {
            string xadesNameSpace = Consts.URI_ETSI;

            //create a new element
            XmlElement certificateValuesElement = xmlDoc.CreateElement(Consts.CertificateValues, xadesNameSpace);

            // Create the Id attribute to be added
            XmlAttribute idAttr = xmlDoc.CreateAttribute(Consts.Id);
            // The Id value is the same constant as the element name, so each document can hold
            // only one distinct Id of this kind.
            idAttr.InnerText = Consts.CertificateValues;
            certificateValuesElement.Attributes.Append(idAttr);

            // GetElementsByTagName matches the qualified name, so an element created without a
            // prefix is found first, and a "xades:"-prefixed one from a parsed document is the
            // fallback. Item(0) returns null on no match.
            XmlElement unsignedSignaturePropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);

            if (unsignedSignaturePropertiesElement == null)
            {
                unsignedSignaturePropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);

                if (unsignedSignaturePropertiesElement == null)
                {
                    throw new Exception(Consts.NodeUnsignedSignaturePropertiesNotExist);
                }
            }

            // The element is attached before any children are added, because
            // addEncapsulateX509Certificate finds its parent by searching the document rather than
            // receiving it.
            unsignedSignaturePropertiesElement.AppendChild(certificateValuesElement);
            
            for (int i = 0; i < listaCertificados.Count; i++)
            {
                // X509ContentType.Cert exports the DER encoding, which is then Base64-encoded. An
                // empty list leaves CertificateValues with no children.
                addEncapsulateX509Certificate(xmlDoc, Convert.ToBase64String(listaCertificados.ElementAt(i).Export(X509ContentType.Cert)));
            }            
        }

        /// <summary>
        /// Add the EncapsulateX509Certificate node.
        /// </summary>
        /// <param name="xmlDoc">The XML document</param>
        /// <param name="value">Base64-encoded cert data</param>
        private void addEncapsulateX509Certificate(XmlDocument xmlDoc, string value)
        {
            string xadesNameSpace = Consts.URI_ETSI;
            XmlElement encapsulatedX509CertificateElement = xmlDoc.CreateElement(Consts.EncapsulatedX509Certificate, xadesNameSpace);
            encapsulatedX509CertificateElement.InnerText = value;

            // This takes the first CertificateValues in document order, so if an earlier one
            // already exists, the certificate is appended there instead of to the new element.
            XmlElement certificateValuesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CertificateValues).Item(0);

            if (certificateValuesElement == null)
            {
                certificateValuesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CertificateValues).Item(0);

                if (certificateValuesElement == null)
                {
                    throw new Exception(Consts.NodeCertificateValuesNotExist);
                }
            }

            certificateValuesElement.AppendChild(encapsulatedX509CertificateElement);
        }
    }
}
