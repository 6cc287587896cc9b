/*
 * Resolves signature reference ids so that two of them point at elements built outside the signed
 * document. The signed-properties id is looked up in the separate document held in
 * xmlSignedProperties. The key-info id gets a freshly built KeyInfo element copied from the
 * signer's KeyInfo. Any other id falls back to the base lookup in the signed document. Both
 * xmlSignedProperties and KeyInfo must be set before the signature is computed, and lookup
 * failures surface as exceptions carrying fixed Consts messages.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Xades
{
    internal class MySignXml : SignedXml
    {
        private XmlDocument pXmlSignedProperties;

        public XmlDocument xmlSignedProperties
        {
            get { return pXmlSignedProperties; }
            set { pXmlSignedProperties = value; }
        }

        public MySignXml(XmlDocument doc)
            :base (doc)
        {

        }

        /// <summary>
        /// SignedXml calls this for each Reference whose URI is a fragment id, and the element
        /// returned is the one that gets digested, so what is built here fixes the digest value.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            try
            {
                if (id.Equals(Consts.OBJECTSIGNEDPROPERTIES))
                {
                    try
                    {
                        return base.GetIdElement(xmlSignedProperties, id);
                    }
                    catch (Exception)
                    {
                        throw new Exception(Consts.ErrorSignatureSignedProperties);
                    }
                }
                else if (id.Equals(Consts.OBJECTKEYINFO))
                {
                    try
                    {
                        var uri = Consts.URI_XMLDSIGN;
                        var keyInfoDoc = new XmlDocument();
                        var keyInfoNode = keyInfoDoc.CreateElement(Consts.KeyInfo, uri);
                        // Prefixed namespace declarations on the signed document's root, such as
                        // xmlns:ds, are copied onto the new KeyInfo so that, canonicalized on its
                        // own, it carries the declarations it would inherit in place; the default
                        // xmlns is skipped. Example: a root with xmlns="urn:a" and xmlns:ds gives
                        // KeyInfo only xmlns:ds.
                        if (doc?.DocumentElement != null)
                        {
                            for (var i = 0; i < doc.DocumentElement.Attributes.Count; i++)
                            {
                                if (!doc.DocumentElement.Attributes[i].Name.Equals("xmlns") && doc.DocumentElement.Attributes[i].Name.Contains("xmlns"))
                                {
                                    var xmlnsAttr = keyInfoDoc.CreateAttribute(doc.DocumentElement.Attributes[i].Name ?? "");
                                    xmlnsAttr.Value = doc.DocumentElement.Attributes[i].Value;
                                    keyInfoNode.Attributes.Append(xmlnsAttr);
                                }
                            }
                        }
                        var idAttr = keyInfoDoc.CreateAttribute(Consts.Id);
                        idAttr.Value = Consts.OBJECTKEYINFO;
                        keyInfoNode.Attributes.Append(idAttr);
                        keyInfoDoc.AppendChild(keyInfoNode);
                        var dataNode = keyInfoDoc.CreateElement(Consts.X509Data, uri);
                        var certificateNode = keyInfoDoc.CreateElement(Consts.X509Certificate, uri);
                        // Only the first X509Certificate in the signer's KeyInfo is copied; if
                        // KeyInfo has none, or lacks Modulus or Exponent below, Item(0) is null
                        // and the failure is rethrown as the key-info error.
                        certificateNode.InnerText = KeyInfo.GetXml().GetElementsByTagName(Consts.X509Certificate).Item(0).InnerText;
                        dataNode.AppendChild(certificateNode);
                        keyInfoDoc.DocumentElement.AppendChild(dataNode);
                        var keyValueNode = keyInfoDoc.CreateElement(Consts.KeyValue, uri);
                        var rsaKeyValueNode = keyInfoDoc.CreateElement(Consts.RSAKeyValue, uri);
                        var modulusNode = keyInfoDoc.CreateElement(Consts.Modulus, uri);
                        var exponentNode = keyInfoDoc.CreateElement(Consts.Exponent, uri);
                        modulusNode.InnerText = KeyInfo.GetXml().GetElementsByTagName(Consts.Modulus).Item(0).InnerText;
                        exponentNode.InnerText = KeyInfo.GetXml().GetElementsByTagName(Consts.Exponent).Item(0).InnerText;
                        rsaKeyValueNode.AppendChild(modulusNode);
                        rsaKeyValueNode.AppendChild(exponentNode);
                        keyValueNode.AppendChild(rsaKeyValueNode);
                        keyInfoDoc.DocumentElement.AppendChild(keyValueNode);

                        return keyInfoDoc.DocumentElement;
                    }
                    catch (Exception)
                    {
                        throw new Exception(Consts.ErrorSignatureKeyInfo);
                    }
                }
                // default
                try
                {
                    return base.GetIdElement(doc, id);
                }
                catch (Exception)
                {
                    throw new Exception(Consts.ErrorUnknowElementToSign);
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
