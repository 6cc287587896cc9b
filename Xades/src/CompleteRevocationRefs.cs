/*
 * Builds the revocation-reference part of a signed XML document. It reads the signing certificate
 * from the document's first X509Certificate element, fetches revocation data for it and for the
 * supplied chain, and writes a reference to each result under UnsignedSignatureProperties. For
 * each certificate an OCSP query is tried first, and a CRL download from the certificate's listed
 * URLs is the fallback. Results collect in two lists that the getters hand out. All the work,
 * including network access, runs inside the constructor. The XML writers find their parent nodes
 * again by tag name, so CompleteRevocationRefs must be in the document before any reference is
 * added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace Xades
{
    class CompleteRevocationRefs
    {
        /// <summary>
        /// Filled during construction with at most one entry per certificate, in processing order:
        /// the signing certificate first, then the chain entries. The same order is used when the
        /// CRLRef and OCSPRef elements are written.
        /// </summary>
        private List<X509Crl> listaCRL = new List<X509Crl>();
        private List<OcspResp> listaOCSP = new List<OcspResp>();

        /// <summary>
        /// xmlDoc is changed in place. When a later step throws, the nodes appended before it
        /// remain in the document.
        /// </summary>
        public CompleteRevocationRefs(XmlDocument xmlDoc, List<X509Certificate2> listaCertificados) {
            addCompleteRevocationRefs(xmlDoc, listaCertificados);   
        }

        //Se añade el CompleteRevocation a la firma
        private void addCompleteRevocationRefs(XmlDocument xmlDoc, List<X509Certificate2> listaCertificados)
        {

            // GetElementsByTagName matches the qualified name, so the lookup is tried once without
            // a prefix and once with the ds: prefix. Only the first match in document order is
            // used as the signing certificate.
            XmlElement x509CertificateElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            if (x509CertificateElement == null)
            {
                x509CertificateElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
                if (x509CertificateElement == null) {
                    throw new System.Exception(Consts.NodeX509CertificateNotExist);
                }
            }
            
            String ns = Consts.URI_ETSI;
            //Se crea el nodo CompleteRevocationRefs
            XmlElement completeRevocationRefs = xmlDoc.CreateElement(Consts.CompleteRevocationRefs, ns);
            XmlAttribute id = xmlDoc.CreateAttribute(Consts.Id);
            id.InnerText = Consts.CompleteRevocationRefs;
            completeRevocationRefs.Attributes.Append(id);
            //Se comprueba si existe el nodo UnsignedSignatureProperties, si no lo creamos y añadimos a la firma
            XmlElement unsignedSignatureProperties = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);
            // As with the certificate, an unprefixed match is preferred over xades:. If neither
            // exists the call fails, because there is nowhere to attach the new element.
            if (unsignedSignatureProperties == null)
            {
                unsignedSignatureProperties = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);
                if (unsignedSignatureProperties == null) {
                    throw new System.Exception(Consts.NodeUnsignedSignaturePropertiesNotExist);
                }
            }

            // Appended before any revocation data is fetched because addOCSPRef and addCRLRef look
            // this element up by tag name to hang OCSPRefs and CRLRefs under it. Without it they
            // throw NodeCompleteRevocationRefsNotExist.
            unsignedSignatureProperties.AppendChild(completeRevocationRefs);

            //Convertimos el certificado a X509Certificate2
            byte[] cert = Convert.FromBase64String(x509CertificateElement.FirstChild.Value);
            // The element's first child is read as base64 text, and its decoded bytes give the
            // certificate whose revocation data is looked up first.
            X509Certificate2 MyCert = new X509Certificate2(cert);

            //Añadimos el certificado a las listas CRL u OCSP
            addOCSPOrCRLList(MyCert);

            //Añadimos los certificados de la cadena de confianza a las listas si es posible
            for (int i = 0; i < listaCertificados.Count - 1; i++)
            {
                // The bound Count - 1 leaves out the last list entry. With three certificates only
                // indices 0 and 1 are queried, and with an empty list the bound is -1, so nothing
                // runs.
                addOCSPOrCRLList(listaCertificados.ElementAt(i));
            }
            
            // Fails only when no certificate produced either an OCSP response or a CRL. A chain in
            // which only some certificates are covered passes.
            if (listaCRL.Count < 1 && listaOCSP.Count < 1) {
                throw new Exception(Consts.ErrorCRLOCSPNotFound);
            }

            // OCSP references are written before CRL references. Each writer attaches its
            // container to CompleteRevocationRefs on first use, so OCSPRefs ends up ahead of
            // CRLRefs when both exist.
            for (int i = 0; i < listaOCSP.Count; i++) {
                addOCSPRef(xmlDoc, listaOCSP.ElementAt(i));
            }

            for (int i = 0; i < listaCRL.Count;i++) {
                addCRLRef(xmlDoc, listaCRL.ElementAt(i));
            }
           
        }

        /// <summary>
        /// The CRL download runs only when addOCSPList returns false, that is, when there is no
        /// OCSP URL or the response status is not Successful. An exception from the OCSP path is
        /// not caught here, so it skips the CRL fallback and propagates. The result of addCRLList
        /// is ignored, so a certificate with neither source adds nothing.
        /// </summary>
        private void addOCSPOrCRLList(X509Certificate2 certificado){
            if (!addOCSPList(certificado))
            {
                addCRLList(certificado);
            }
        }

        //Se obtiene la lista CRL del certificado
        private Boolean addCRLList(X509Certificate2 certificado) {

                List<string> listCRL = null;
                byte[] CRL = null;

                // Failing to read the certificate's CRL URLs counts as no CRL available, not as an
                // error.
                try
                {
                    //Obtenemos la lista de CRL del certificado
                   listCRL = Utils.getAIACRL(certificado);
                }
                catch (Exception)
                {
                  return false;
                }
                
                //Tomamos la primera URL que devuelva una respuesta positiva
                for (int i = 0; i < listCRL.Count; i++)
                {
                    // URLs are tried in order, and the first one that both downloads and parses is
                    // used. Any failure, including the 25-second timeout set below, moves on to
                    // the next URL. When all of them fail the method returns false without
                    // throwing.
                    try
                    {
                       WebRequest myReq = WebRequest.Create(listCRL.ElementAt(i));
                       myReq.Timeout = 25000;
                       WebResponse myResp = myReq.GetResponse();
                       CRL = Utils.ReadFully(myResp.GetResponseStream(), 0);
                        
                       X509CrlParser parser = new X509CrlParser();

                       X509Crl crl = parser.ReadCrl(CRL);

                       // Only one CRL per certificate is stored, even when several URLs would
                       // work.
                       listaCRL.Add(crl);
                       return true;
                    }catch (Exception){
                       //pasamos a la siguiente lista
                    }
                }
                return false;
        }

        //Se obtiene la lista OCSP del certificado
        private Boolean addOCSPList(X509Certificate2 certificado) {
            // The issuer is needed because the OCSP certificate ID combines hashes of the issuer's
            // name and key with the subject's serial number.
            X509Certificate2 emisor = Utils.BuscarCertificado(certificado);
            try
            {
                String ocspUrl = getAIAOCSP(certificado);
            
                // A certificate without an OCSP access entry gets null from getAIAOCSP and returns
                // false here, which sends the caller to the CRL path.
                if (ocspUrl != "" && ocspUrl != null && certificado != null)
                {
                    try
                    {
                        OcspResp ocspResponse = null;

                        X509Certificate ocspIssuer = Utils.ReadCertificate(emisor);
                        X509Certificate subjectCert = Utils.ReadCertificate(certificado);
                        CertificateID id = new CertificateID(CertificateID.HashSha1, ocspIssuer, subjectCert.SerialNumber);

                        //Realizamos la consulta al OCSPServer
                        try
                        {
                            // Builds a request for this one certificate, DER-encodes it and POSTs
                            // the bytes, with the OCSP request content type, to the URL taken from
                            // the certificate.
                            OcspReqGenerator gen = new OcspReqGenerator();
                            gen.AddRequest(id);

                            OcspReq req = gen.Generate();

                            byte[] reqDer = req.GetEncoded();

                            Uri ocspUri = new Uri(ocspUrl);

                            HttpWebRequest Http = (HttpWebRequest)WebRequest.Create(ocspUri);

                            Http.ContentType = Consts.APLICACIONOCSPREQUEST;

                            Http.Method = Consts.POST;

                            var newStream = Http.GetRequestStream();

                            newStream.Write(reqDer, 0, reqDer.Length);

                            newStream.Close();
                            
                            var response = Http.GetResponse();

                            Stream resStream = response.GetResponseStream();

                            MemoryStream ms = new MemoryStream();

                            byte[] ByteRes = new byte[1024];

                            // The body is copied in 1024-byte chunks until Read returns 0, so a
                            // response of any length is collected. For example, a 2500-byte body
                            // can arrive as reads of 1024, 1024 and 452 bytes, followed by 0.
                            int read = resStream.Read(ByteRes, 0, ByteRes.Length);

                            while (read > 0)
                            {
                                ms.Write(ByteRes, 0, read);
                                 read = resStream.Read(ByteRes, 0, ByteRes.Length);
                            }

                            byte[] bytes = ms.ToArray();

                            ocspResponse = new OcspResp(bytes);
                            // Status is the responder's processing status, not the certificate's
                            // revocation status. Anything other than Successful returns false, so
                            // the caller falls back to a CRL. A successful response is kept
                            // whatever certificate status it carries.
                            if (ocspResponse.Status != OcspRespStatus.Successful)
                            {
                                return false;
                            }

                            listaOCSP.Add(ocspResponse);
                            return true;
                        }catch (Exception) 
                        {
                            // Every failure in the request block, whether network or parsing, is
                            // replaced by this single error. It passes through the outer handlers
                            // and out of the constructor, so an unreachable OCSP server ends the
                            // whole operation and the CRL path is not tried.
                            throw new System.Exception(Consts.ErrorCheckOnLineOCSP);
                        }
                    }
                    catch (Exception e) {
                        throw e;
                    }
                    
                }
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //Se añade el nodo OCSPRef
        private void addOCSPRef(XmlDocument xmlDoc, OcspResp ocsp) {

            // Writes one OCSPRef per stored response. OCSPIdentifier holds the responder name and
            // the production time, and DigestAlgAndValue holds a digest over the response.
            // DigestMethod and DigestValue are in the XML-DSig namespace, and the rest are in the
            // ETSI namespace.
            String ns = Consts.URI_ETSI;
            String nsxmldsign = Consts.URI_XMLDSIGN;

            //Se crean los nodos
            XmlElement ocspRef = xmlDoc.CreateElement(Consts.OCSPRef, ns);
            XmlElement ocspIdentifier = xmlDoc.CreateElement(Consts.OCSPIdentifier, ns);
            XmlElement responderID = xmlDoc.CreateElement(Consts.ResponderID, ns);
            XmlElement byName = xmlDoc.CreateElement(Consts.ByName, ns);
            XmlElement producedAt = xmlDoc.CreateElement(Consts.ProducedAt, ns);

            XmlElement digestAlgAndValue = xmlDoc.CreateElement(Consts.DigestAlgAndValue, ns);
            XmlElement digestMethod = xmlDoc.CreateElement(Consts.DigestMethod, nsxmldsign);
            XmlElement digestValue = xmlDoc.CreateElement(Consts.DigestValue, nsxmldsign);

            XmlAttribute algorithm = xmlDoc.CreateAttribute(Consts.Algorithm);
            algorithm.InnerText = Consts.URI_XMLDSIGNSHA1;

            digestMethod.Attributes.Append(algorithm);

            //Añadimos los nodos
            ocspRef.AppendChild(ocspIdentifier);
            ocspRef.AppendChild(digestAlgAndValue);

            ocspIdentifier.AppendChild(responderID);
            ocspIdentifier.AppendChild(producedAt);

            responderID.AppendChild(byName);

            digestAlgAndValue.AppendChild(digestMethod);
            digestAlgAndValue.AppendChild(digestValue);

            // The cast expects the response body to be a basic OCSP response. Any other response
            // type makes the cast throw.
            BasicOcspResp OcspBasic = (BasicOcspResp)ocsp.GetResponseObject();
            X509Certificate[] certificados = OcspBasic.GetCerts();
            try
            {
                // The responder is named by the subject of the first certificate embedded in the
                // response when there is one, otherwise by the name form of ResponderId. The DN is
                // rendered with RFC 2253 symbols without reversing its order. Any failure in
                // reading or formatting it is reported as DNNotValid.
                X509Name responder = certificados != null && certificados.Length > 0 ? certificados[0].SubjectDN : OcspBasic.ResponderId.ToAsn1Object().Name;
                byName.InnerText = Utils.obtenerIssuerName(responder.ToString(false, X509Name.RFC2253Symbols));
            }
            catch (Exception)
            {
                throw new System.Exception(Consts.DNNotValid);
            }
            // Written with no zone designator and no fractional seconds, using the DateTime
            // exactly as BouncyCastle returns it.
            producedAt.InnerText = OcspBasic.ProducedAt.ToString("yyyy-MM-ddTHH:mm:ss");
            // The digest covers ocsp.GetEncoded(), the full outer response, not just the basic
            // response inside it.
            digestValue.InnerText = Convert.ToBase64String(Utils.getSHA1(ocsp.GetEncoded()));
            //Añadimos a CompleteRevocationRefs el nodo OCSPRefs
            XmlElement ocspRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.OCSPRefs).Item(0);
            
            if (ocspRefs == null)
            {
                ocspRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.OCSPRefs).Item(0);
            }
            // The first OCSPRefs anywhere in the document receives the entry. The first response
            // therefore creates the container and later ones reuse it, so two responses give one
            // OCSPRefs with two OCSPRef children.
            if (ocspRefs != null)
            {
                ocspRefs.AppendChild(ocspRef);
                return;
            }
            // Only reached for the first response. The new container is attached to the first
            // CompleteRevocationRefs in the document, found with the same unprefixed-then-xades:
            // lookup.
            ocspRefs = xmlDoc.CreateElement(Consts.OCSPRefs, ns);

            ocspRefs.AppendChild(ocspRef);

            XmlElement completeRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CompleteRevocationRefs).Item(0);

            if (completeRevocationRefs == null)
            {
                completeRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CompleteRevocationRefs).Item(0);
                if (completeRevocationRefs == null) {
                    throw new System.Exception(Consts.NodeCompleteRevocationRefsNotExist);
                }
            }

            completeRevocationRefs.AppendChild(ocspRefs);


        }


        //Se añade el nodo CRLRef
        private void addCRLRef(XmlDocument xmlDoc, X509Crl crl) {

            // Mirrors addOCSPRef for a CRL. The identifier holds the issuer DN and the CRL's
            // ThisUpdate time, and the digest covers the whole encoded CRL.
            String ns = Consts.URI_ETSI;
            String nsxmldsign = Consts.URI_XMLDSIGN;

            //Creamos nodos
            XmlElement crlRef = xmlDoc.CreateElement(Consts.CRLRef, ns);

            XmlElement digestAlgAndValue = xmlDoc.CreateElement(Consts.DigestAlgAndValue, ns);
            XmlElement digestMethod = xmlDoc.CreateElement(Consts.DigestMethod, nsxmldsign);
            XmlElement digestValue = xmlDoc.CreateElement(Consts.DigestValue, nsxmldsign);

            XmlElement crlIdentifier = xmlDoc.CreateElement(Consts.CRLIdentifier, ns);
            XmlElement issuer = xmlDoc.CreateElement(Consts.Issuer, ns);
            XmlElement issueTime = xmlDoc.CreateElement(Consts.IssueTime, ns);

            XmlAttribute algorithm = xmlDoc.CreateAttribute(Consts.Algorithm);
            algorithm.InnerText = Consts.URI_XMLDSIGNSHA1;

            try
            {
                // Unlike the OCSP responder name, the CRL issuer DN uses BouncyCastle's default
                // ToString formatting before Utils.obtenerIssuerName. A failure there becomes
                // DNNotValid.
                issuer.InnerText = Utils.obtenerIssuerName(crl.IssuerDN.ToString());
            }catch (Exception){
                throw new System.Exception(Consts.DNNotValid);
            }

            issueTime.InnerText = crl.ThisUpdate.ToString("yyyy-MM-ddTHH:mm:ss");

            digestMethod.Attributes.Append(algorithm);

            // DigestAlgAndValue is appended before CRLIdentifier, so in each CRLRef the digest
            // comes first. This is the reverse of the order used in OCSPRef.
            crlRef.AppendChild(digestAlgAndValue);

            digestAlgAndValue.AppendChild(digestMethod);
            digestAlgAndValue.AppendChild(digestValue);

            crlRef.AppendChild(crlIdentifier);
            
            crlIdentifier.AppendChild(issuer);
            crlIdentifier.AppendChild(issueTime);

            digestValue.InnerText = Convert.ToBase64String(Utils.getSHA1(crl.GetEncoded()));

            //Se añade el nodo CRLRefs al nodo CompleteRevocationRefs
            XmlElement crlRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CRLRefs).Item(0);

            if (crlRefs == null)
            {
                crlRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:"+Consts.CRLRefs).Item(0);
            }
            // Same container rule as for OCSP. The first CRL creates CRLRefs and attaches it to
            // CompleteRevocationRefs, and later CRLs are appended to the first CRLRefs found in
            // the document.
            if (crlRefs != null)
            {
                crlRefs.AppendChild(crlRef);
                return;
            }
            crlRefs = xmlDoc.CreateElement(Consts.CRLRefs, ns);
            crlRefs.AppendChild(crlRef);

            XmlElement completeRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CompleteRevocationRefs).Item(0);

            if (completeRevocationRefs == null)
            {
                completeRevocationRefs = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:"+Consts.CompleteRevocationRefs).Item(0);
                if (completeRevocationRefs == null)
                {
                    throw new System.Exception(Consts.NodeCompleteRevocationRefsNotExist);
                }
            }

            completeRevocationRefs.AppendChild(crlRefs);

        }

        //Se obtiene la lista OCSP del certificado
        private String getAIAOCSP(X509Certificate2 cert)
        {
                // Returns the URL of the first OCSP access entry in the Authority Information
                // Access extension. It returns null when the extension is missing or when an entry
                // does not have two or three elements. Decoding failures become ErrorOIDOCSP.
                string OCSP = null;

                try
                {
                    //Cogemos la extension que contine la OCSP del certificado
                    X509Extension ocspExtension = null;
                    // The loop has no break, so if several extensions carry this OID the last one
                    // is used.
                    foreach (X509Extension extension in cert.Extensions)
                    {
                        if (X509Extensions.AuthorityInfoAccess.Id == extension.Oid.Value)
                        {
                            ocspExtension = extension;
                        }
                    }
                    if (ocspExtension==null) {
                        return null;
                    }
                    // Tomamos el Ocsp de la extension ocspExtension
                    var decode = new DerSequence((Asn1Encodable)Asn1Object.FromByteArray(ocspExtension.RawData));
                    // tomamos el ObjectIdentifier del acceso que contiene la OCSP
                    DerObjectIdentifier aid = AccessDescription.IdADOcsp;

                    // Recorremos el Asn1
                    foreach (Asn1Encodable v in Asn1Sequence.GetInstance(decode))
                    {
                        // tomamos la parte de la secuencia 
                        var s = Asn1Sequence.GetInstance(v.ToAsn1Object());

                        // por si lleva algun error comprobamos...
                        foreach (Asn1Encodable v2 in s)
                        {
                            // The extension value is wrapped in an extra one-element DerSequence.
                            // The outer loop therefore runs once, over the sequence of access
                            // entries, and this inner loop visits each entry.
                            var s2 = Asn1Sequence.GetInstance(v2.ToAsn1Object());

                            // An entry with fewer than two or more than three elements ends the
                            // whole search with null instead of moving on to the next entry.
                            if (s2.Count < 2 || s2.Count > 3)
                            {
                                return null;
                            }
                            //obtenemos la uri del caceso al certificado
                            DerObjectIdentifier id = DerObjectIdentifier.GetInstance(s2[0].ToAsn1Object());

                            if (s2.Count == 3)
                            {
                                // The optional middle element is parsed as a boolean and the
                                // result is discarded. A non-boolean value there throws and
                                // surfaces as ErrorOIDOCSP.
                                DerBoolean.GetInstance(s2[1].ToAsn1Object()).IsTrue.ToString();
                            }

                            // The location is always taken from the last element and its octets
                            // are decoded as ASCII before the OID check. For an extension listing
                            // a CA-issuers entry and then an OCSP entry, the first is decoded and
                            // skipped, and the second's text is returned.
                            Asn1OctetString str = Asn1OctetString.GetInstance(s2[s2.Count - 1].ToAsn1Object());
                            // convertimos los bytes de la extension a un string
                            ASCIIEncoding acceso = new ASCIIEncoding();
                            String stringContent = acceso.GetString(str.GetOctets());
                            if (id.Equals(aid))
                            {
                                OCSP = stringContent;
                                return OCSP;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw new System.Exception(Consts.ErrorOIDOCSP);
                }
             return null;
        }

        //Devuelve lista de CRL
        public List<X509Crl> GetCRLList()
        {
            // Returns the list itself, not a copy, so callers see and can change the same instance
            // that construction filled.
            return listaCRL;
        }

        //Devuelve lista de OCSP
        public List<OcspResp> GetOCSPList()
        {
            // Same as GetCRLList: the stored instance is returned directly.
            return listaOCSP;
        }
    }
}
