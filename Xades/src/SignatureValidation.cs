/*
 * Validates a signed XML document as a XAdES signature. The XML-DSig signature and the embedded
 * signer certificate are checked first, then extra checks run according to the level name returned
 * by Utils.StructureValidation. The levels nest: XL runs the X checks, X runs the C checks and C
 * runs the T checks before each adds its own. Time-stamp checks decode RFC 3161 tokens, require
 * them to be dated before now, and require them to be signed by a TSA certificate that verifies
 * against its found issuer. Certificate chains and OCSP or CRL data are compared with the
 * encapsulated time-stamp date, and the list fields are filled along the way. Each failure is
 * reported as an Exception whose message is a Consts value.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Ocsp;
using System.Xml;
using System.Linq;

namespace Xades
{
    /// <summary>
    /// Holds the working lists for one validation. The constructor that takes a document performs
    /// the whole validation, so a rejected signature surfaces as an exception thrown from the
    /// constructor call.
    /// </summary>
    class SignatureValidation
    {
        /// <summary>
        /// Issuer chain of the signer certificate as returned step by step by
        /// Utils.BuscarCertificado, up to a self-signed certificate. The signer certificate itself
        /// is not included. The list is created in XadesCValidation and filled by
        /// ValidarCompleteCertificateRefs.
        /// </summary>
        private List<X509Certificate2> listaCertificados;
        /// <summary>
        /// Holds the signer certificate followed by the decoded CertificateValues entries. The list
        /// is created in XadesXLValidation and searched by the revocation checks.
        /// </summary>
        private List<X509Certificate2> listaCertificateValues;
        /// <summary>
        /// CRLs decoded from every RevocationValues child that is not an OCSPValues element.
        /// </summary>
        private List<X509Crl> listaCRLRevocationValues;
        /// <summary>
        /// OCSP responses decoded from the OCSPValues children of RevocationValues.
        /// </summary>
        private List<OcspResp> listaOCSPRevocationValues;

        /// <summary>
        /// Constructor sin parámetros
        /// </summary>
        public SignatureValidation()
        {
        }

        /// <summary>
        /// Constructor con parámetros
        /// </summary>
        /// <param name="xmlDocument"></param>
        public SignatureValidation(XmlDocument xmlDocument, bool detached)
        {
            // The signature and the certificate are checked before any level-specific step, so a
            // document with a broken signature never reaches the time-stamp or revocation checks.
            try
            {
                CheckSignatureAndCertificate(xmlDocument, detached);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The level string selects the deepest check, and each level method calls the one
            // below it, so one case covers a whole level. Any other value ends validation after
            // the signature and certificate check.
            switch (Utils.StructureValidation(xmlDocument))
            {
                case "XADES-XL":
                    try
                    {
                        XadesXLValidation(xmlDocument);
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                    break;
                case "XADES-X":
                    try
                    {
                        XadesXValidation(xmlDocument);
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                    break;
                case "XADES-C":
                    try
                    {
                        XadesCValidation(xmlDocument);
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                    break;
                case "XADES-T":
                    try
                    {
                        XadesTValidation(xmlDocument);
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Metodo para comprobar la firma y el certificado
        /// </summary>
        /// <param name="xmlDocument"></param>
        public void CheckSignatureAndCertificate(XmlDocument xmlDocument, bool detached)
        {
            // SignedXml is bound to the whole document so that same-document references inside the
            // signature can be resolved.
            SignedXml signedXml = new SignedXml(xmlDocument);
            XmlElement xmlSignature;
            // In detached mode the document root is taken to be the Signature element itself.
            // Otherwise the first Signature element below the root is used.
            if (detached)
            {
                xmlSignature = xmlDocument.DocumentElement;
            }
            else
            {
                xmlSignature = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.Signature).Item(0);
            }
            // GetElementsByTagName matches the qualified name, so a prefixed element is only found
            // by searching again with the prefix. The same two-step lookup, with ds: or xades:, is
            // used throughout this class.
            if (xmlSignature == null)
            {
                xmlSignature = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("ds:" + Consts.Signature).Item(0);
            }
            if (xmlSignature == null)
            {
                throw new Exception(Consts.ErrorSignNotExist);
            }

            try
            {
                // Any LoadXml error is replaced with one fixed message, so callers get the same
                // text for every malformed Signature element.
                signedXml.LoadXml(xmlSignature);
            }
            catch (Exception)
            {
                throw new Exception("MalformedSignatureElement");
            }

            // CheckSignature without arguments verifies the reference digests and the signature
            // value using the key found in KeyInfo. It does not judge that key's certificate,
            // which is checked separately below.
            if (!signedXml.CheckSignature())
            {
                throw new Exception(Consts.ErrorCheckSignature);
            }

            // The first X509Certificate in document order is treated as the signer certificate,
            // and later steps use the same rule.
            XmlElement xmlCert = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            if (xmlCert == null)
            {
                xmlCert = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
            }
            if (xmlCert == null)
            {
                throw new Exception(Consts.NodeX509CertificateNotExist);
            }
            try
            {
                // The element's first child is expected to be the base64 text node, and its bytes
                // are the encoded certificate.
                byte[] certByte = Convert.FromBase64String(xmlCert.FirstChild.Value);
                X509Certificate2 cert = new X509Certificate2(certByte);

                // Certificate validity is delegated to Utils.ValidarCertificado, which also
                // receives the whole document.
                Utils.ValidarCertificado(cert, xmlDocument);

            }

            catch (Exception ex1)
            {
                throw ex1;
            }

        }

        /// <summary>
        /// Metodo para comprobar la estructura XadesT
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void XadesTValidation(XmlDocument xmlDoc)
        {
            // The T level only adds the signature time-stamp check.
            ValidarTimeStamp(xmlDoc);
        }

        /// <summary>
        /// Metodo para comprobar la fecha del timestamp
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void ValidarTimeStamp(XmlDocument xmlDoc)
        {
            // genTime is always overwritten when parsing succeeds. If parsing fails, the method
            // throws before genTime is compared.
            DateTime genTime = DateTime.Now;
            TimeStampToken timeStampToken;
            XmlElement xmlTimeStamp = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.SignatureTimeStamp).Item(0);
            if (xmlTimeStamp == null)
            {
                xmlTimeStamp = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.SignatureTimeStamp).Item(0);
            }
            if (xmlTimeStamp != null)
            {
                try
                {
                    // The whole InnerText is decoded, so the element's text must consist only of
                    // the base64 of one CMS SignedData time-stamp token.
                    timeStampToken = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(xmlTimeStamp.InnerText)));
                    genTime = timeStampToken.TimeStampInfo.GenTime;
                }
                catch (Exception)
                {
                    throw new Exception(Consts.MalformedTimeStampSTS);
                }

                // The generation time must be strictly earlier than the current UTC time, and the
                // TSA signature must verify. Either failure gives the same TimeStampSTSNotValid
                // error.
                if (genTime >= DateTime.UtcNow || !ValidarFirmaTimeStamp(timeStampToken))
                {
                    throw new Exception(Consts.TimeStampSTSNotValid);
                }
            }
            else
            {
                throw new Exception(Consts.NodeSignatureTimeStampNotExist);
            }
        }

        /// <summary>
        /// Metodo para comprobar que el sello lo firma una autoridad de sellado de confianza
        /// </summary>
        /// <param name="timeStampToken"></param>
        private bool ValidarFirmaTimeStamp(TimeStampToken timeStampToken)
        {
            try
            {
                // The TSA certificate is the first certificate in the token that matches the
                // token's SignerID. First throws if nothing matches, and the catch turns that into
                // false.
                Org.BouncyCastle.X509.X509Certificate certTSA = timeStampToken.GetCertificates("Collection").GetMatches(timeStampToken.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().First();
                // Validate checks the token's signature against this certificate and throws on
                // failure.
                timeStampToken.Validate(certTSA);
                // The TSA certificate must in turn verify against the public key of the
                // certificate that Utils.BuscarCertificado returns for it. A failed lookup or
                // verification also ends in false.
                certTSA.Verify(Utils.ReadCertificate(Utils.BuscarCertificado(new X509Certificate2(certTSA.GetEncoded()))).GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Metodo para comprobar la estructura XadesC
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void XadesCValidation(XmlDocument xmlDoc)
        {
            // listaCertificados is recreated on each C-level run because
            // ValidarCompleteCertificateRefs only appends to it and needs it to exist.
            listaCertificados = new List<X509Certificate2>();
            // The time-stamp is validated before the certificate and revocation references that
            // are compared with its date.
            XadesTValidation(xmlDoc);
            ValidarCompleteCertificateRefs(xmlDoc);
            ValidarCompleteRevocationRefs(xmlDoc);
        }

        /// <summary>
        /// Metodo para comprobar al completo la validez de la estructura XadesC
        /// </summary>
        /// <param name="xmlDoc"></param>
        public void ValidarCompleteCertificateRefs(XmlDocument xmlDoc)
        {
            XmlElement xmlCert = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            if (xmlCert == null)
            {
                xmlCert = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
                if (xmlCert == null)
                {
                    throw new Exception(Consts.NodeX509CertificateNotExist);
                }
            }
            byte[] certByte = Convert.FromBase64String(xmlCert.FirstChild.Value);
            X509Certificate2 cert = new X509Certificate2(certByte);

            // Climbs the chain until it reaches a self-signed certificate, whose Issuer equals its
            // Subject. For example, a signer issued by an intermediate that is issued by a
            // self-signed root gives listaCertificados = [intermediate, root]. A self-signed
            // signer leaves the list empty, so every reference check below is skipped.
            while (!cert.Issuer.Equals(cert.Subject))
            {
                cert = Utils.BuscarCertificado(cert);
                if (cert == null)
                {
                    // A missing issuer at any step means the chain cannot be completed up to a
                    // self-signed certificate.
                    throw new Exception(Consts.CertificateIsNotTrust);
                }
                listaCertificados.Add(cert);
            }

            XmlElement xmlCertRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CertRefs).Item(0);
            if (xmlCertRefs == null)
            {
                xmlCertRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CertRefs).Item(0);

            }
            if (xmlCertRefs == null)
            {
                throw new Exception(Consts.NodeCertRefsNotExist);
            }

            Org.BouncyCastle.X509.X509Certificate bCert = null;
            for (int i = 0; i < listaCertificados.Count; i++)
            {
                bCert = Utils.ReadCertificate(listaCertificados[i]);

                string issuerName = string.Empty;
                try
                {
                    // The issuer DN is rendered with RFC 2253 symbols without reversing its
                    // component order, then passed through Utils.obtenerIssuerName. The issuer
                    // text stored in the XML must match that result exactly.
                    issuerName = Utils.obtenerIssuerName(bCert.IssuerDN.ToString(false, X509Name.RFC2253Symbols));
                }
                catch (Exception)
                {
                    throw new Exception(Consts.DNNotValid);
                }

                int j = 0;
                bool encontrado = false;
                // Linear search over the CertRefs children. The second child of each is read as
                // the issuer-serial element, whose first child holds the issuer name and whose
                // second holds the serial number. The serial is compared in decimal, since
                // BigInteger.ToString gives decimal digits: serial 0x1F must be written as 31.
                while (j < xmlCertRefs.ChildNodes.Count && !encontrado)
                {
                    if (issuerName.Equals(xmlCertRefs.ChildNodes[j].ChildNodes[1].ChildNodes[0].InnerText)
                    && bCert.SerialNumber.ToString().Equals(xmlCertRefs.ChildNodes[j].ChildNodes[1].ChildNodes[1].InnerText))
                    {
                        encontrado = true;
                    }
                    else
                    {
                        j++;
                    }
                }
                // Each certificate in the chain needs a matching reference. Extra references in
                // CertRefs are allowed.
                if (!encontrado)
                {
                    throw new Exception(Consts.ErrorCompleteCertificateRefs);
                }
            }
        }

        /// <summary>
        /// Metodo para comprobar al completo la revocación de la estructura XadesC
        /// </summary>
        /// <param name="xmlDoc"></param>
        public void ValidarCompleteRevocationRefs(XmlDocument xmlDoc)
        {
            XmlElement xmlRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CompleteRevocationRefs).Item(0);
            if (xmlRevocationRefs == null)
            {
                xmlRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CompleteRevocationRefs).Item(0);
            }
            if (xmlRevocationRefs == null)
            {
                throw new Exception(Consts.NodeCompleteRevocationRefsNotExist);
            }
            // GetElementsByTagName on an element searches all of its descendants, so OCSPRef and
            // CRLRef elements are found at any depth.
            XmlNodeList xmlOCSPRefs = xmlRevocationRefs.GetElementsByTagName(Consts.OCSPRef);
            if (xmlOCSPRefs.Count == 0)
            {
                xmlOCSPRefs = xmlRevocationRefs.GetElementsByTagName("xades:" + Consts.OCSPRef);
            }
            XmlNodeList xmlCRLRefs = xmlRevocationRefs.GetElementsByTagName(Consts.CRLRef);
            if (xmlCRLRefs.Count == 0)
            {
                xmlCRLRefs = xmlRevocationRefs.GetElementsByTagName("xades:" + Consts.CRLRef);
            }
            // At least one OCSP or CRL reference is required. CRL references are only counted here
            // and are not checked further.
            if (xmlOCSPRefs.Count < 1 && xmlCRLRefs.Count < 1)
            {
                throw new Exception(Consts.ErrorCRLOCSPNotFound);
            }
            // The encapsulated time-stamp date goes through a formatted string and back, which
            // drops fractional seconds: 10:15:30.750 becomes 10:15:30.
            DateTime fechaTSP = Convert.ToDateTime(obtenerFechaTSP(xmlDoc));
            foreach (XmlElement xmlOCSPRef in xmlOCSPRefs)
            {
                XmlElement xmlProducedAt = (XmlElement)xmlOCSPRef.GetElementsByTagName(Consts.ProducedAt).Item(0);
                if (xmlProducedAt == null)
                {
                    xmlProducedAt = (XmlElement)xmlOCSPRef.GetElementsByTagName("xades:" + Consts.ProducedAt).Item(0);
                }
                // Each OCSP reference's ProducedAt must not be earlier than the time-stamp date.
                // Equal times pass.
                if (Convert.ToDateTime(xmlProducedAt.InnerText) < fechaTSP)
                {
                    throw new Exception(Consts.ErrorOCSPDate);
                }
            }
        }

        /// <summary>
        /// Metodo para comprobar la estructura XadesX
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void XadesXValidation(XmlDocument xmlDoc)
        {
            // The X level adds the SigAndRefsTimeStamp check after the complete C validation has
            // passed.
            XadesCValidation(xmlDoc);
            ValidarSigAndRefsTimeStamp(xmlDoc);
        }

        /// <summary>
        /// Metodo para comprobar la fecha del timestamp
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void ValidarSigAndRefsTimeStamp(XmlDocument xmlDoc)
        {
            // Repeats the steps of ValidarTimeStamp on the SigAndRefsTimeStamp element, with its
            // own error messages.
            DateTime genTime = DateTime.Now;
            TimeStampToken timeStampToken;
            XmlElement xmlTimeStamp = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.SigAndRefsTimeStamp).Item(0);
            if (xmlTimeStamp == null)
            {
                xmlTimeStamp = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.SigAndRefsTimeStamp).Item(0);
            }
            if (xmlTimeStamp != null)
            {
                try
                {
                    timeStampToken = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(xmlTimeStamp.InnerText)));
                    genTime = timeStampToken.TimeStampInfo.GenTime;
                }
                catch (Exception)
                {
                    throw new Exception(Consts.MalformedTimeStampSARTS);
                }

                if (genTime >= DateTime.UtcNow || !ValidarFirmaTimeStamp(timeStampToken))
                {
                    throw new Exception(Consts.TimeStampSARTSNotValid);
                }
            }
            else
            {
                throw new Exception(Consts.NodeSigAndRefsTimeStampNotExist);
            }
        }

        /// <summary>
        /// Metodo para comprobar la estructura XadesXL
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void XadesXLValidation(XmlDocument xmlDoc)
        {
            // The three lists are created before the X validation runs, so they start empty on
            // each XL run and are ready for the collection steps below.
            listaCertificateValues = new List<X509Certificate2>();
            listaCRLRevocationValues = new List<X509Crl>();
            listaOCSPRevocationValues = new List<OcspResp>();

            XadesXValidation(xmlDoc);
            ValidarRevocationValues(xmlDoc);
        }

        /// <summary>
        /// Método para comprobar los RevocationValues en la estructura XadesXL
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void ValidarRevocationValues(XmlDocument xmlDoc)
        {

            try
            {
                // Certificates must be collected first, because the revocation checks search
                // listaCertificateValues for OCSP and CRL issuers.
                ComprobarCertificatesValue(xmlDoc);
                ComprobarRevocationValues(xmlDoc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para obtener los certificados en la firma y en el CertificateValues
        /// </summary>
        /// <param name="xmlDocument"></param>
        private void ComprobarCertificatesValue(XmlDocument xmlDocument)
        {
            // The signer certificate, if present, is added first so that it sits at index 0, where
            // the chain walk below starts.
            XmlElement xmlCert = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            if (xmlCert == null)
            {
                xmlCert = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
            }
            if (xmlCert != null)
            {
                try
                {
                    listaCertificateValues.Add(new X509Certificate2(Convert.FromBase64String(xmlCert.FirstChild.Value)));
                }
                catch (Exception)
                {
                    throw new Exception(Consts.CertificateNotValid);
                }
            }

            XmlElement xmlCertificateValues = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.CertificateValues).Item(0);
            if (xmlCertificateValues == null)
            {
                xmlCertificateValues = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.CertificateValues).Item(0);
            }
            if (xmlCertificateValues != null)
            {
                try
                {
                    string xmlStringCert = string.Empty;
                    // Every child node is decoded as one base64 certificate. A decoding or parsing
                    // failure in any child becomes ErrorCertificateValues.
                    for (int i = 0; i < xmlCertificateValues.ChildNodes.Count; i++)
                    {
                        xmlStringCert = xmlCertificateValues.ChildNodes.Item(i).InnerText;
                        listaCertificateValues.Add(new X509Certificate2(Convert.FromBase64String(xmlStringCert)));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(Consts.ErrorCertificateValues);
                }
            }
            else
            {
                throw new Exception(Consts.NodeCertificateValuesNotExist);
            }

            // Walks from index 0 by searching indices 1 onward for a certificate whose Subject
            // equals the current Issuer. It stops at a self-signed certificate or when no issuer
            // is found, which leaves result false. For example, [signer, root, intermediate] moves
            // from 0 to 2 to 1, then stops at the self-signed root.
            int actual = 0;
            bool result = true;
            while (!(listaCertificateValues.ElementAt(actual).Issuer).Equals(listaCertificateValues.ElementAt(actual).Subject)
                && result != false)
            {
                result = false;
                for (int i = 1; i < listaCertificateValues.Count; i++)
                {
                    if ((listaCertificateValues.ElementAt(actual).Issuer).Equals(listaCertificateValues.ElementAt(i).Subject))
                    {
                        result = true;
                        actual = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Metodo para obtener las CRLs y y respuestas OCSPs en la firma y en el RevocationValues
        /// </summary>
        /// <param name="xmlDocument"></param>
        private void ComprobarRevocationValues(XmlDocument xmlDocument)
        {
            XmlElement xmlRevocationValues = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.RevocationValues).Item(0);
            if (xmlRevocationValues == null)
            {
                xmlRevocationValues = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.RevocationValues).Item(0);
            }
            if (xmlRevocationValues != null)
            {
                try
                {
                    // An empty RevocationValues element is rejected. The bare exception is turned
                    // into ErrorRevocaionsRefs by the catch below.
                    if (xmlRevocationValues.ChildNodes.Count < 1)
                    {
                        throw new Exception();
                    }
                    string xmlStringCert = string.Empty;
                    for (int i = 0; i < xmlRevocationValues.ChildNodes.Count; i++)
                    {
                        // Children named OCSPValues, with or without prefix, hold base64 OCSP
                        // responses. Any other child is read as holding base64 CRLs, one per
                        // grandchild.
                        if (xmlRevocationValues.ChildNodes.Item(i).Name.Equals(Consts.OCSPValues) ||
                            xmlRevocationValues.ChildNodes.Item(i).Name.Equals("xades:" + Consts.OCSPValues))
                        {
                            for (int j = 0; j < xmlRevocationValues.ChildNodes.Item(i).ChildNodes.Count; j++)
                            {
                                xmlStringCert = xmlRevocationValues.ChildNodes.Item(i).ChildNodes.Item(j).InnerText;
                                listaOCSPRevocationValues.Add(new OcspResp(Convert.FromBase64String(xmlStringCert)));
                            }
                        }
                        else
                        {
                            // One parser is reused for all the CRLs of this child.
                            X509CrlParser x509Parser = new X509CrlParser();
                            X509Crl crl = null;
                            for (int j = 0; j < xmlRevocationValues.ChildNodes.Item(i).ChildNodes.Count; j++)
                            {
                                xmlStringCert = xmlRevocationValues.ChildNodes.Item(i).ChildNodes.Item(j).InnerText;
                                crl = x509Parser.ReadCrl(Convert.FromBase64String(xmlStringCert));
                                listaCRLRevocationValues.Add(crl);
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    throw new Exception(Consts.ErrorRevocaionsRefs);
                }
            }
            else
            {
                throw new Exception(Consts.NodeRevocationValuesNotExist);
            }
            // verificado becomes true once any OCSP response passes its checks. The CRL path is
            // only tried when no OCSP response was verified.
            bool verificado = false;
            for (int i = 0; i < listaOCSPRevocationValues.Count; i++)
            {
                // The cast expects every response to carry a basic OCSP response body.
                BasicOcspResp resp = (BasicOcspResp)listaOCSPRevocationValues.ElementAt(i).GetResponseObject();
                // For each collected certificate, the issuer returned by Utils.BuscarCertificado
                // is used to verify the response signature. The first certificate whose issuer
                // verifies the response decides it, and later certificates are not tried.
                for (int j = 0; j < listaCertificateValues.Count; j++)
                {
                    X509Certificate2 emisor = Utils.BuscarCertificado(listaCertificateValues.ElementAt(j));
                    if (emisor != null && Utils.VerificarFirmaOCSP(resp, Utils.ReadCertificate(emisor)))
                    {
                        // A revoked status in any single response rejects the whole signature,
                        // whichever certificate that response covers.
                        if (resp.Responses.Any(r => r.GetCertStatus() is RevokedStatus))
                        {
                            throw new Exception(Consts.ErrorCertificateRevoked);
                        }

                        // ProducedAt and the time-stamp date are both cut to whole seconds before
                        // comparing. The response must not be produced before the time-stamp.
                        DateTime fechaOCSP = Convert.ToDateTime(resp.ProducedAt.ToString("yyyy-MM-ddTHH:mm:ss"));
                        DateTime fechaTSP = Convert.ToDateTime(obtenerFechaTSP(xmlDocument));
                        if (fechaOCSP < fechaTSP)
                        {
                            throw new Exception(Consts.ErrorOCSPDate);
                        }

                        verificado = true;
                        break;
                    }
                }
            }
            if (!verificado)
            {
                // The CRL for a certificate is found by comparing the certificate's issuer DN
                // string with the CRL's issuer DN string.
                for (int i = 0; i < listaCRLRevocationValues.Count; i++)
                {
                    for (int j = 0; j < listaCertificateValues.Count; j++)
                    {
                        X509CertificateParser bouncyCertParser = new X509CertificateParser();
                        // The .NET certificate is parsed again as a BouncyCastle certificate so
                        // that IssuerDN and IsRevoked can be used on it.
                        Org.BouncyCastle.X509.X509Certificate bouncyCert = bouncyCertParser.ReadCertificate(listaCertificateValues.ElementAt(j).Export(X509ContentType.Cert));

                        if (bouncyCert.IssuerDN.ToString().Equals(listaCRLRevocationValues.ElementAt(i).IssuerDN.ToString()))
                        {
                            try
                            {
                                // The CRL signature must verify with the public key of the
                                // certificate that Utils.BuscarCertificado returns for the covered
                                // certificate. Any failure there gives ErrorCheckOnLineCRL.
                                listaCRLRevocationValues.ElementAt(i).Verify(Utils.ReadCertificate(Utils.BuscarCertificado(listaCertificateValues.ElementAt(j))).GetPublicKey());
                            }
                            catch (Exception)
                            {
                                throw new Exception(Consts.ErrorCheckOnLineCRL);
                            }
                            if (listaCRLRevocationValues.ElementAt(i).IsRevoked(bouncyCert))
                            {
                                throw new Exception(Consts.ErrorCertificateRevoked);
                            }
                            DateTime fechaTSP = Convert.ToDateTime(obtenerFechaTSP(xmlDocument));
                            // The CRL's NextUpdate must not fall before the time-stamp date.
                            if (listaCRLRevocationValues.ElementAt(i).NextUpdate.Value < fechaTSP)
                            {
                                throw new Exception(Consts.ErrorNextUpdateCRL);
                            }
                            verificado = true;
                            break;
                        }
                    }
                }
            }

            // Without a verified OCSP response or CRL, the revocation data is rejected.
            if (!verificado)
            {
                throw new Exception(Consts.ErrorRevocationRefsAndValues);
            }
        }

        /// <summary>
        /// Método para obtener la fecha del TimeStamp en Encapsulated
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        private string obtenerFechaTSP(XmlDocument xmlDocument)
        {
            // Only the first EncapsulatedTimeStamp in document order is read.
            XmlElement xmlTimeStamp = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.EncapsulatedTimeStamp).Item(0);
            if (xmlTimeStamp == null)
            {
                xmlTimeStamp = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.EncapsulatedTimeStamp).Item(0);
            }
            if (xmlTimeStamp != null)
            {
                try
                {
                    TimeStampToken timeStampToken = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(xmlTimeStamp.InnerText)));
                    DateTime genTime = timeStampToken.TimeStampInfo.GenTime;
                    // The date is formatted to whole seconds, and callers parse this string back
                    // with Convert.ToDateTime.
                    return genTime.ToString("yyyy-MM-ddTHH:mm:ss");
                }
                catch (Exception)
                {
                    throw new Exception(Consts.MalformedEncapsulateTimeStamp);
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
