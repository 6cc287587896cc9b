/*
 * Adds a signature time-stamp to a document that already holds an XAdES signature, changing the
 * document in place. The constructor does all the work. ObtenerTimeStamp rebuilds the
 * SignatureValue element as text, adds the root's prefixed namespace declarations, digests the
 * UTF-8 bytes and sends the digest to the time-stamp authority through Utils.getTSResponse. The
 * Base64 token that comes back goes into an EncapsulatedTimeStamp inside a new SignatureTimeStamp
 * element, which is appended to the first UnsignedSignatureProperties element. Both lookups try
 * the unprefixed name first, then the "xades:" or "ds:" prefixed name, and throw with a Consts
 * message if neither is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Utilities.Encoders;

namespace Xades
{
    class SignatureTimeStamp
    {
        public SignatureTimeStamp(XmlDocument xmlDoc, string urlTSA, string user, string password)
        {
            addSignatureTimeStamp(xmlDoc, urlTSA, user, password);            
        }

        /// <summary>
        /// Función para incluir el sello de tiempo en el documento XML
        /// </summary>
        /// <param name="xmlDoc">XML document</param>
        private void addSignatureTimeStamp(XmlDocument xmlDoc, string urlTSA, string user, string password)
        {
            String XADES_URI = Consts.URI_ETSI;
            XmlElement xmlSignatureTimeStamp = xmlDoc.CreateElement(Consts.SignatureTimeStamp, XADES_URI);

            XmlElement xmlEncapsulatedTimeStamp = xmlDoc.CreateElement(Consts.EncapsulatedTimeStamp, XADES_URI);
            XmlAttribute xmlID = xmlDoc.CreateAttribute(Consts.Id);
            XmlAttribute xmlEncoding = xmlDoc.CreateAttribute(Consts.Encoding);

            xmlID.InnerText = Consts.SignatureTimeStamp;
            xmlEncoding.InnerText = Consts.URI_ETSI_DER;
            // The token is requested while the new elements are still detached, so building them
            // has no effect on the SignatureValue text that gets digested.
            xmlEncapsulatedTimeStamp.InnerText = ObtenerTimeStamp(xmlDoc, urlTSA, user, password);

            xmlSignatureTimeStamp.Attributes.Append(xmlID);
            xmlEncapsulatedTimeStamp.Attributes.Append(xmlEncoding);

            xmlSignatureTimeStamp.AppendChild(xmlEncapsulatedTimeStamp);

            //Comprobamos si el xmlDoc.DocumentElement.GetElementsByTagName funciona
            XmlElement nodoUnsignedSignatureProperties = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);

            // GetElementsByTagName matches the qualified name, so an element written as
            // xades:UnsignedSignatureProperties is missed by the bare name and needs this second,
            // prefixed lookup.
            if (nodoUnsignedSignatureProperties == null)
            {                
                nodoUnsignedSignatureProperties = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);
                if (nodoUnsignedSignatureProperties == null)
                {
                    throw new Exception(Consts.NodeUnsignedSignaturePropertiesNotExist);
                }
            }

            // The time-stamp becomes the last child of the first matching
            // UnsignedSignatureProperties; other matches are left untouched.
            nodoUnsignedSignatureProperties.AppendChild(xmlSignatureTimeStamp);
        }

        private string ObtenerTimeStamp(XmlDocument xmlDocument, string urlTSA, string user, string password)
        {
            String stimestamp;
            XmlElement xmlRecibido = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.SignatureValue).Item(0);

            // espacioDeNombre is true only when SignatureValue was found under the "ds:" prefix,
            // and it selects which text form is built below.
            bool espacioDeNombre = false;
            if (xmlRecibido == null)
            {                
                xmlRecibido = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("ds:" + Consts.SignatureValue).Item(0);
                if (xmlRecibido == null)
                {
                    throw new Exception(Consts.NodeSignatureValueNotExist);
                }
                espacioDeNombre = true;
            }

            List<string> namespaces = new List<string>();

            for (int i = 0; i < xmlDocument.DocumentElement.Attributes.Count; i++)
            {
                // Keeps every attribute whose name contains "xmlns" except the default
                // declaration, stored as ready-to-insert text such as ` xmlns:ds="..."` with a
                // leading space.
                if (!xmlDocument.DocumentElement.Attributes[i].Name.Equals("xmlns") && xmlDocument.DocumentElement.Attributes[i].Name.Contains("xmlns"))
                {
                    namespaces.Add(" " + xmlDocument.DocumentElement.Attributes[i].Name + "=\"" + xmlDocument.DocumentElement.Attributes[i].Value + "\"");
                }
            }
            // Sorting makes the inserted declarations come out in the same order whatever their
            // order on the root element.
            namespaces.Sort();

            string xmlString = string.Empty;
            if (espacioDeNombre)
            {
                xmlString = xmlRecibido.OuterXml;
                // The declarations go right before the first ">", which ends the start tag. For
                // example, `<ds:SignatureValue Id="a">X</ds:SignatureValue>` becomes
                // `<ds:SignatureValue Id="a" xmlns:ds="..."
                // xmlns:xades="...">X</ds:SignatureValue>`.
                int index = xmlString.IndexOf(">");
                string concatNamespaces = "";
                for (int i = 0; i < namespaces.Count; i++)
                {
                    concatNamespaces += namespaces[i];
                }

                xmlString = xmlString.Insert(index, concatNamespaces);
            }
            else
            {
                // In the unprefixed case the element is written from scratch with the XML-DSig
                // default namespace. Only the first child node's value is carried over, so
                // attributes of the original SignatureValue do not appear in the digested text.
                xmlString =  "<SignatureValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"";
                for (int i = 0; i < namespaces.Count; i++)
                {
                    xmlString += namespaces[i];
                }
                xmlString += ">" + xmlRecibido.ChildNodes[0].Value + "</SignatureValue>";
            }
            
            // The text is hashed as UTF-8, the encoding of canonical XML.
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] valor = Utils.getSHA1(encoding.GetBytes(xmlString));

            try
            {
                // The response token is re-encoded as DER CMS SignedData and then Base64, matching
                // the DER encoding URI set on EncapsulatedTimeStamp. A null response gives a null
                // result.
                Org.BouncyCastle.Tsp.TimeStampResponse resp = Utils.getTSResponse(valor, user, password, urlTSA);
                if (resp != null)
                {
                    byte[] encodedResp = resp.TimeStampToken.ToCmsSignedData().GetEncoded();
                    stimestamp = System.Convert.ToBase64String(encodedResp);
                    return stimestamp;
                }
                else return null;

            }
            catch (Exception ex)
            {
                throw ex;
            }            
        }
    }
}
