using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace Xades
{
    /// <summary>
    /// Adds RevocationValues, which embeds the given OCSP responses and CRLs encoded as base64 DER.
    /// </summary>
    internal class RevocationValues
    {
        public RevocationValues(XmlDocument xmlDoc, List<X509Crl> listaCRL, List<OcspResp> listaOCSP)
        {
            addRevocationValues(xmlDoc, listaCRL, listaOCSP);
        }

        /// <summary>
        ///     Generates an xml node RevocationValues
        /// </summary>
        /// <param name="xmlDoc">XML where the element RevocationValues is going to be added</param>
        /// <param name="listaCRL">List of CRL used to create the node</param>
        private void addRevocationValues(XmlDocument xmlDoc, List<X509Crl> listaCRL, List<OcspResp> listaOCSP)
        {
            var uri = Consts.URI_ETSI;
            var revocationValuesNode = xmlDoc.CreateElement(Consts.RevocationValues, uri);

            // RevocationValues has an attribute Id = "RevocationValues"
            var revocationValuesNodeIdAttr = xmlDoc.CreateAttribute(Consts.Id);
            revocationValuesNodeIdAttr.InnerText = Consts.RevocationValues;
            revocationValuesNode.Attributes.Append(revocationValuesNodeIdAttr);

            // RevocationValues is added to UnsignedSignatureProperties
            var unsignedSignaturePropertiesElement = (XmlElement) xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);

            // Both the unprefixed name and the common prefix are tried before this fails with an
            // exception.
            if (unsignedSignaturePropertiesElement == null)
            {
                unsignedSignaturePropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);
                if (unsignedSignaturePropertiesElement == null)
                {
                    throw new Exception(Consts.NodeUnsignedSignaturePropertiesNotExist);
                }
            }

            // Appended before the children are added, because the helper methods find the parent
            // by searching the document.
            unsignedSignaturePropertiesElement.AppendChild(revocationValuesNode);

            // OCSP values are written before CRL values. With both lists empty, the element is
            // left with no children.
            for (var i = 0; i < listaOCSP.Count; i++)
            {
                addRevocationOCSP(xmlDoc, listaOCSP.ElementAt(i));
            }

            for (var i = 0; i < listaCRL.Count; i++)
            {
                addRevocationCRL(xmlDoc, listaCRL.ElementAt(i));
            }
        }

        /// <summary>
        ///     Generates an xml node CRL of RevocationValues
        /// </summary>
        /// <param name="xmlDoc">XML where the element RevocationValues is going to be added</param>
        /// <param name="crl">CRL to be add</param>
        private void addRevocationCRL(XmlDocument xmlDoc, X509Crl crl)
        {
            var uri = Consts.URI_ETSI;

            // CRLValues has a child called EncapsulatedCRLValue
            var certificateValueNode = xmlDoc.CreateElement(Consts.EncapsulatedCRLValue, uri);
            certificateValueNode.InnerText = Convert.ToBase64String(crl.GetEncoded());

            // If exist add to the existing CRLValues otherwise create a new one
            var crlValuesNode = (XmlElement) xmlDoc.DocumentElement.GetElementsByTagName(Consts.CRLValues).Item(0);
            if (crlValuesNode == null) 
                        crlValuesNode = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CRLValues).Item(0);

            if (crlValuesNode != null)
            {
                crlValuesNode.AppendChild(certificateValueNode);
            }
            else
            {
                crlValuesNode = xmlDoc.CreateElement(Consts.CRLValues, uri);
                crlValuesNode.AppendChild(certificateValueNode);

                // If exist add to the existing RevocationValues otherwise create a new one
                var revocationValuesNode = (XmlElement) xmlDoc.DocumentElement.GetElementsByTagName(Consts.RevocationValues).Item(0);
                if (revocationValuesNode == null)
                    revocationValuesNode =
                        (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.RevocationValues).Item(0);

                // Only reachable once RevocationValues is in the document. If it cannot be found,
                // the CRL is dropped without an error, unlike the OCSP case, which throws.
                if (revocationValuesNode != null)
                {
                    revocationValuesNode.AppendChild(crlValuesNode);
                }
            }
        }

        /// <summary>
        /// Generates a xml node OCSPValue of RevocationValues
        /// </summary>
        /// <param name="xmlDoc">Xml where the node is going to be added</param>
        /// <param name="ocsp">OCSP to be add</param>
        private void addRevocationOCSP(XmlDocument xmlDoc, OcspResp ocsp)
        {
            var uri = Consts.URI_ETSI;
            var encapsulatedOCSPValueNode = xmlDoc.CreateElement(Consts.EncapsulatedOCSPValue, uri);
            encapsulatedOCSPValueNode.InnerText = Convert.ToBase64String(ocsp.GetEncoded());

            // Same lookup as for CRLs: any existing OCSPValues anywhere in the document is reused.
            var ocspValueNode = (XmlElement) xmlDoc.DocumentElement.GetElementsByTagName(Consts.OCSPValues).Item(0);
            if (ocspValueNode == null)
                ocspValueNode = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.OCSPValues).Item(0);

            if (ocspValueNode != null)
            {
                ocspValueNode.AppendChild(encapsulatedOCSPValueNode);
            }
            else
            {
                ocspValueNode = xmlDoc.CreateElement(Consts.OCSPValues, uri);
                ocspValueNode.AppendChild(encapsulatedOCSPValueNode);

                var revorcationvalues = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.RevocationValues).Item(0);
                if (revorcationvalues == null)
                {
                    revorcationvalues = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.RevocationValues).Item(0);
                    if (revorcationvalues == null)
                    {
                        throw new Exception(Consts.NodeRevocationValuesNotExist);
                    }
                }
                revorcationvalues.AppendChild(ocspValueNode);
            }
        }
    }
}
