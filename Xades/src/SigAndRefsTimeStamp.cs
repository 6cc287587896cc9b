/*
 * Adds a timestamp covering the signature value and the certificate and revocation references of
 * an existing signature. SignatureValue, SignatureTimeStamp, CompleteCertificateRefs and
 * CompleteRevocationRefs are each rebuilt as a standalone fragment carrying the root's prefixed
 * namespace declarations, canonicalized, and concatenated in that fixed order. The SHA-1 of that
 * text goes to a time stamp authority, and the returned token is stored in a new element appended
 * to UnsignedSignatureProperties. The reference elements must already exist, as the call order in
 * ExtendSignature ensures, since an absent one silently adds nothing to the hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Tsp;

namespace Xades
{
    internal class SigAndRefsTimeStamp
    {
        /// <summary>
        /// All work happens in the constructor; the instance keeps no state and is created only for
        /// its effect on xmlDoc.
        /// </summary>
        public SigAndRefsTimeStamp(XmlDocument xmlDoc, string urlTSA, string user, string password)
        {
            addSigAndRefsTimeStamp(xmlDoc, urlTSA, user, password);
        }

        /// <summary>
        ///     Generates an xml node SigAndRefsTimeStamp
        /// </summary>
        /// <param name="xmlDoc">The xml where the element SigAndRefsTimeStamp is going to be added</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        private void addSigAndRefsTimeStamp(XmlDocument xmlDoc, string urlTSA, string user, string password)
        {
            var uri = Consts.URI_ETSI;
            var sigAndRefsTimeStampNode = xmlDoc.CreateElement(Consts.SigAndRefsTimeStamp, uri);
            // CanonicalizationMethod records the algorithm a verifier applies to rebuild the
            // hashed text, and EncapsulatedTimeStamp will hold the token.
            var canonicalizationMethodNode = xmlDoc.CreateElement(Consts.CanonicalizationMethod, Consts.URI_XMLDSIGN);
            var encapsulatedTimeStampNode = xmlDoc.CreateElement(Consts.EncapsulatedTimeStamp, uri);

            var idAttr = xmlDoc.CreateAttribute(Consts.Id);
            var algorithmAttr = xmlDoc.CreateAttribute(Consts.Algorithm);
            var encondingAttr = xmlDoc.CreateAttribute(Consts.Encoding);
            idAttr.InnerText = Consts.SigAndRefsTimeStamp;
            algorithmAttr.InnerText = Consts.URI_C14N;
            encondingAttr.InnerText = Consts.URI_ETSI_DER;
            sigAndRefsTimeStampNode.Attributes.Append(idAttr);
            canonicalizationMethodNode.Attributes.Append(algorithmAttr);
            encapsulatedTimeStampNode.Attributes.Append(encondingAttr);

            sigAndRefsTimeStampNode.AppendChild(canonicalizationMethodNode);
            sigAndRefsTimeStampNode.AppendChild(encapsulatedTimeStampNode);
            // Each canonical string stays empty when its element is missing, so the concatenation
            // below simply omits that part.
            var cValue = string.Empty;
            var cstmValue = string.Empty;
            var ccrValue = string.Empty;
            var crValue = string.Empty;
            // One fragment document and one transform are reused: each LoadXml replaces the
            // fragment's content and each LoadInput replaces the transform's input, so every part
            // is canonicalized independently.
            var xmlFragment = new XmlDocument();
            var canonST = new XmlDsigC14NTransform();

            var namespaces = new List<string>();
            // Collects each root attribute whose name contains xmlns, except the default
            // declaration, as text ready to splice into a start tag; a root declaring xmlns:ds="X"
            // yields a space followed by xmlns:ds="X".
            for (var i = 0; i < xmlDoc.DocumentElement.Attributes.Count; i++)
            {
                if (!xmlDoc.DocumentElement.Attributes[i].Name.Equals("xmlns") &&
                    xmlDoc.DocumentElement.Attributes[i].Name.Contains("xmlns"))
                    namespaces.Add(" " + xmlDoc.DocumentElement.Attributes[i].Name + "=\"" +
                                 xmlDoc.DocumentElement.Attributes[i].Value + "\"");
            }
            // Sorting gives the declarations the same order in all four fragments.
            namespaces.Sort();

            // GetElementsByTagName matches the qualified name, so the bare name is tried first and
            // then the ds-prefixed form.
            var signElement = (XmlElement)xmlDoc.GetElementsByTagName(Consts.SignatureValue).Item(0);
            if (signElement == null)
            {
                signElement = (XmlElement)xmlDoc.GetElementsByTagName("ds:" + Consts.SignatureValue).Item(0);
            }
            if (signElement != null)
            {
                var xmlString =
                    "<SignatureValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"";
                for (var i = 0; i < namespaces.Count; i++)
                {
                    xmlString += namespaces[i];
                }
                // Only the first child node's value, the signature text, goes into the fragment,
                // whose default namespace is the XML-DSig one where SignatureValue lives.
                xmlString = xmlString + ">" + signElement.ChildNodes[0].Value + "</SignatureValue>";
                xmlFragment.LoadXml(xmlString);
                canonST.LoadInput(xmlFragment);
                using (StreamReader reader = new StreamReader((Stream)canonST.GetOutput()))
                {
                    cValue = reader.ReadToEnd();   
                }
            }

            signElement = (XmlElement)xmlDoc.GetElementsByTagName(Consts.SignatureTimeStamp).Item(0);
            if (signElement == null)
            {
                signElement = (XmlElement)xmlDoc.GetElementsByTagName("xades:" + Consts.SignatureTimeStamp).Item(0);
            }
            if (signElement != null)
            {
                var xmlString =
                    "<SignatureTimeStamp Id=\"SignatureTimeStamp\" xmlns=\"http://uri.etsi.org/01903/v1.3.2#\"";
                for (var i = 0; i < namespaces.Count; i++)
                {
                    xmlString += namespaces[i];
                }
                // The whole inner XML is kept, so the token is covered whatever precedes it.
                xmlString = xmlString + ">" + signElement.InnerXml + "</SignatureTimeStamp>";
                xmlFragment.LoadXml(xmlString);
                canonST.LoadInput(xmlFragment);
                using (StreamReader reader = new StreamReader((Stream)canonST.GetOutput()))
                {
                    cstmValue = reader.ReadToEnd();   
                }
            }

            signElement = (XmlElement) xmlDoc.GetElementsByTagName(Consts.CompleteCertificateRefs).Item(0);
            if (signElement == null)
            {
                signElement = (XmlElement)xmlDoc.GetElementsByTagName("xades:" + Consts.CompleteCertificateRefs).Item(0);
            }
            if (signElement != null)
            {
                var xmlString =
                    "<CompleteCertificateRefs Id=\"CompleteCertificationRefs\" xmlns=\"http://uri.etsi.org/01903/v1.3.2#\"";
                for (var i = 0; i < namespaces.Count; i++)
                {
                    xmlString += namespaces[i];
                }
                // Only the first child node's outer markup is wrapped here, under the fixed Id
                // literal above.
                xmlString = xmlString + ">" + signElement.ChildNodes[0].OuterXml + "</CompleteCertificateRefs>";
                xmlFragment.LoadXml(xmlString);
                canonST.LoadInput(xmlFragment);
                using (StreamReader reader = new StreamReader((Stream)canonST.GetOutput()))
                {
                    ccrValue = reader.ReadToEnd();   
                }
            }

            signElement = (XmlElement) xmlDoc.GetElementsByTagName(Consts.CompleteRevocationRefs).Item(0);
            if (signElement == null)
            {
                signElement = (XmlElement)xmlDoc.GetElementsByTagName("xades:" + Consts.CompleteRevocationRefs).Item(0);
            }
            if (signElement != null)
            {
                var xmlString =
                    "<CompleteRevocationRefs Id=\"CompleteRevocationRefs\" xmlns=\"http://uri.etsi.org/01903/v1.3.2#\"";
                for (var i = 0; i < namespaces.Count; i++)
                {
                    xmlString += namespaces[i];
                }
                // The whole inner XML is kept, so every revocation reference is covered.
                xmlString = xmlString + ">" + signElement.InnerXml + "</CompleteRevocationRefs>";
                xmlFragment.LoadXml(xmlString);
                canonST.LoadInput(xmlFragment);
                using (StreamReader reader = new StreamReader((Stream)canonST.GetOutput()))
                {
                    crValue = reader.ReadToEnd();
                }
            }

            // A verifier must concatenate in this same order to reproduce the digest; reordering
            // the parts changes the hash.
            var xmlBinary = cValue + cstmValue + ccrValue + crValue;
            // The canonical text is hashed as UTF-8, the encoding of canonical XML.
            var sha1 = Utils.getSHA1(Encoding.UTF8.GetBytes(xmlBinary));
            // A null response leaves EncapsulatedTimeStamp empty, but the element is still
            // attached below.
            TimeStampResponse tsp = Utils.getTSResponse(sha1, user, password, urlTSA);
            if (tsp != null)
            {
                // The token is stored as the DER encoding of its CMS SignedData in base64,
                // matching the Encoding attribute set on this element.
                encapsulatedTimeStampNode.InnerText = Convert.ToBase64String(tsp.TimeStampToken.ToCmsSignedData().GetEncoded());
            }

            // If no UnsignedSignatureProperties exists under the root in either name form, the new
            // element is never attached and the timestamp is dropped without an error.
            signElement = (XmlElement) xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);
            if (signElement == null)
            {
                signElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);
            }
            if (signElement != null)
            {
                signElement.AppendChild(sigAndRefsTimeStampNode);
            }
        }
    }
}
