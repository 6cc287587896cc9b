/*
 * Builds an XAdES-EPES signature over an XML document, either enveloped inside its root or
 * detached. Each constructor first checks the application string (except the policy-string
 * overload) and obtains a certificate: picked through Utils.GetCertificate, passed in, or loaded
 * from a file with a password. It then builds KeyInfo from the certificate and builds the signed
 * properties twice. When enveloped, one copy gets the root's prefixed namespace declarations and
 * is handed to MySignXml; the other has no declarations and is embedded as a DataObject. The field
 * fecha makes both copies carry the same SigningTime. sign adds four references and two objects,
 * computes the signature, and appends the Signature element to the document.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using System.Net;
using System.Security.Cryptography;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.X509;
using System.Management;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Xades
{
    class SignatureXadesEpes
    {
        /// <summary>
        /// Correcto is set false only when Utils.comprobarAplicaicon rejects the application. It is
        /// set true after the signature has been appended; every other failure throws instead.
        /// </summary>
        public Boolean Correcto { get;set; }
        /// <summary>
        /// fecha stays empty until the first signed-properties build writes a SigningTime into it.
        /// Every later build on the same instance reuses that string, so the digested copy and the
        /// embedded copy agree.
        /// </summary>
        string fecha = string.Empty;
        public SignatureXadesEpes(XmlDocument xmlDoc, string uriDoc, string role, bool detached, string aplicacion)
        {
            try
            {
                // A rejected application ends the constructor quietly: nothing is thrown and the
                // document is not modified.
                if (!Utils.comprobarAplicaicon(aplicacion))
                {
                    this.Correcto = false;
                    return;
                }
                // Only detached mode checks that uriDoc exists as a local file; in enveloped mode
                // uriDoc is used just as the first reference's URI.
                if (detached && !File.Exists(uriDoc))
                {
                    throw new Exception(Consts.ErrorFileNotFound);
                }
                //Obtener certificado seleccionado
                X509Certificate2 certificado = Utils.GetCertificate();

                // Utils.GetCertificate can return null, for example when nothing is selected, and
                // that case is reported as ErrorCertificateNull.
                if (certificado == null)
                {
                    throw new Exception(Consts.ErrorCertificateNull);
                }

                KeyInfo keyInfo = getKeyInfo(certificado);

                XmlDocument xmlSignedProperties = new XmlDocument();

                // The first copy of the signed properties gets the root's namespace declarations
                // when enveloped and stamps the signing time into the shared field; the second
                // copy reuses that same time string.
                XmlElement elemSignedPropetriesEpes = getXmlSignedProperties_Epes(xmlSignedProperties, certificado, role, !detached, xmlDoc);
                // Appending the returned QualifyingProperties makes it the single child of this
                // document, which is what getObjectSignedProperties later exposes as ChildNodes.
                xmlSignedProperties.AppendChild(elemSignedPropetriesEpes);

                XmlDocument xmlSignedProperties2 = new XmlDocument();
                // This must run after the previous call, because the SigningTime is read from the
                // field the first call wrote.
                XmlElement elemSignedPropetriesEpes2 = getXmlSignedProperties_Epes(xmlSignedProperties2, certificado, role, false, xmlDoc);
                xmlSignedProperties2.AppendChild(elemSignedPropetriesEpes2);
                // Only the namespace-free copy is wrapped in the DataObject that ends up inside
                // the Signature; the other copy goes to sign separately.
                DataObject obj = getObjectSignedProperties(xmlSignedProperties2);
                sign(xmlDoc, uriDoc, xmlSignedProperties, certificado, keyInfo, obj, aplicacion, detached);
                this.Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same sequence as the first constructor, but the certificate comes from the caller
        /// instead of from Utils.GetCertificate.
        /// </summary>
        public SignatureXadesEpes(XmlDocument xmlDoc, string uriDoc, string role, bool detached, X509Certificate2 certificado, string aplicacion)
        {
            try
            {
                if (!Utils.comprobarAplicaicon(aplicacion))
                {
                    this.Correcto = false;
                    return;
                }
                if (detached && !File.Exists(uriDoc))
                {
                    throw new Exception(Consts.ErrorFileNotFound);
                }

                KeyInfo keyInfo = getKeyInfo(certificado);

                XmlDocument xmlSignedProperties = new XmlDocument();

                XmlElement elemSignedPropetriesEpes = getXmlSignedProperties_Epes(xmlSignedProperties, certificado, role, !detached, xmlDoc);
                xmlSignedProperties.AppendChild(elemSignedPropetriesEpes);

                XmlDocument xmlSignedProperties2 = new XmlDocument();
                XmlElement elemSignedPropetriesEpes2 = getXmlSignedProperties_Epes(xmlSignedProperties2, certificado, role, false, xmlDoc);
                xmlSignedProperties2.AppendChild(elemSignedPropetriesEpes2);
                DataObject obj = getObjectSignedProperties(xmlSignedProperties2);
                //Firmar
                sign(xmlDoc, uriDoc, xmlSignedProperties, certificado, keyInfo, obj, aplicacion, detached);
                this.Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same sequence again, but the certificate is loaded from a file with its password; a bad
        /// path or wrong password throws from the X509Certificate2 constructor and reaches the
        /// caller.
        /// </summary>
        public SignatureXadesEpes(XmlDocument xmlDoc, string uriDoc, string role, bool detached, string uriCertificate, string password, string aplicacion)
        {
            try
            {
                if (!Utils.comprobarAplicaicon(aplicacion))
                {
                    this.Correcto = false;
                    return;
                }
                if (detached && !File.Exists(uriDoc))
                {
                    throw new Exception(Consts.ErrorFileNotFound);
                }
                //Obtener certificado seleccionado
                X509Certificate2 certificado = new X509Certificate2(uriCertificate, password);

                KeyInfo keyInfo = getKeyInfo(certificado);

                XmlDocument xmlSignedProperties = new XmlDocument();

                XmlElement elemSignedPropetriesEpes = getXmlSignedProperties_Epes(xmlSignedProperties, certificado, role, !detached, xmlDoc);
                xmlSignedProperties.AppendChild(elemSignedPropetriesEpes);

                XmlDocument xmlSignedProperties2 = new XmlDocument();
                XmlElement elemSignedPropetriesEpes2 = getXmlSignedProperties_Epes(xmlSignedProperties2, certificado, role, false, xmlDoc);
                xmlSignedProperties2.AppendChild(elemSignedPropetriesEpes2);
                DataObject obj = getObjectSignedProperties(xmlSignedProperties2);
                //Firmar
                sign(xmlDoc, uriDoc, xmlSignedProperties, certificado, keyInfo, obj, aplicacion, detached);
                this.Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds KeyInfo with two clauses: the whole certificate as X509Data, and an RSAKeyValue
        /// whose public key is copied from the BouncyCastle parse of that certificate. Any failure,
        /// including a key that is not RSA and so fails the cast, is reported as ErrorKeyInfo.
        /// </summary>
        KeyInfo getKeyInfo(X509Certificate2 certificado)
        {
            try
            {
                KeyInfo keyInfo = new KeyInfo();
                // The Id lets the KeyInfo be addressed by the same-document reference that sign
                // adds for it.
                keyInfo.Id = Consts.OBJECTKEYINFO;
                X509Certificate cert = Utils.ReadCertificate(certificado);
                Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKeyRSA = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)cert.GetPublicKey();
                RSAParameters publicKeyDotNet = new RSAParameters();

                // ToByteArrayUnsigned gives the big-endian magnitude without the extra leading
                // zero sign byte, which is the form RSAParameters takes; for example, exponent
                // 65537 becomes the three bytes 01 00 01.
                publicKeyDotNet.Exponent = publicKeyRSA.Exponent.ToByteArrayUnsigned();
                publicKeyDotNet.Modulus = publicKeyRSA.Modulus.ToByteArrayUnsigned();

                RSAKeyValue rsaKeyValue = new RSAKeyValue();
                rsaKeyValue.Key.ImportParameters(publicKeyDotNet);

                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                keyInfo.AddClause(rsaKeyValue);
                return keyInfo;
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorKeyInfo);
            }
        }

        /// <summary>
        /// Wraps the child nodes of the given document, that is its QualifyingProperties element,
        /// in a DataObject. The Id OBJECT_1 set here is replaced with OBJECT_2 inside sign.
        /// </summary>
        DataObject getObjectSignedProperties(XmlDocument xmlSignedProperties)
        {
            try
            {
                //Creamos el objeto DataObject que contine las propiedades firmadas
                DataObject obj = new DataObject();
                obj.Id = Consts.OBJECT_1;
                obj.Data = xmlSignedProperties.ChildNodes;
                return obj;
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorDataObjectSignedProperies);
            }
        }

        /// <summary>
        /// Extends what getXmlSignedProperties_Best_1_Or_2 returns with the EPES parts: a
        /// SignaturePolicyIdentifier holding the policy identifier, description and policy digest,
        /// and a SignerRole holding the given role. The resulting order in
        /// SignedSignatureProperties is SigningTime, SigningCertificate, SignaturePolicyIdentifier,
        /// SignerRole.
        /// </summary>
        XmlElement getXmlSignedProperties_Epes(XmlDocument doc, X509Certificate2 certificado, string role, bool namespaces, XmlDocument xmlDoc)
        {

            String XADES_URI = Consts.URI_ETSI;
            String XMLDSIG_URI = Consts.URI_XMLDSIGN;
            String POLITICA_URI = Consts.URI_POLICY;
            String DESCRIPCION = Consts.DESCRIPCION;
            //SignedProperties
            XmlElement xmlBest = getXmlSignedProperties_Best_1_Or_2(doc, certificado, namespaces, xmlDoc);

            XmlElement xmlSignaturePolicyIdentifier = doc.CreateElement(Consts.SignaturePolicyIdentifier, XADES_URI);
            XmlElement xmlSignaturePolicyId = doc.CreateElement(Consts.SignaturePolicyId, XADES_URI);
            XmlElement xmlSigPolicyId = doc.CreateElement(Consts.SigPolicyId, XADES_URI);
            XmlElement xmlIdentifier = doc.CreateElement(Consts.Identifier, XADES_URI);
            XmlAttribute xmlQualifier = doc.CreateAttribute(Consts.Qualifier);

            XmlElement xmlDescription = doc.CreateElement(Consts.Description, XADES_URI);
            XmlElement xmlSigPolicyHash = doc.CreateElement(Consts.SigPolicyHash, XADES_URI);
            XmlElement xmlDigestMethod = doc.CreateElement(Consts.DigestMethod, XMLDSIG_URI);
            XmlAttribute xmldigestMethodAlgorithm = doc.CreateAttribute(Consts.Algorithm);
            XmlElement xmlDigestValue = doc.CreateElement(Consts.DigestValue, XMLDSIG_URI);
            XmlElement xmlSignerRole = doc.CreateElement(Consts.SignerRole, XADES_URI);
            XmlElement xmlClaimedRoles = doc.CreateElement(Consts.ClaimedRoles, XADES_URI);
            XmlElement xmlClaimedRole = doc.CreateElement(Consts.ClaimedRole, XADES_URI);
            //Valores necesarios
            xmlQualifier.InnerText = Consts.OIDAsURI;
            xmlIdentifier.InnerText = POLITICA_URI;
            xmlDescription.InnerText = DESCRIPCION;
            xmldigestMethodAlgorithm.InnerText = Consts.URI_XMLDSIGNSHA1;
            // The policy is downloaded and hashed on every call. Since each constructor builds the
            // properties twice, one signature fetches the policy twice, and a network failure ends
            // the whole signature with ErrorCheckPolicy.
            xmlDigestValue.InnerText = getHashPolicyUrl(POLITICA_URI);
            xmlClaimedRole.InnerText = role;
            //Append
            xmlIdentifier.Attributes.Append(xmlQualifier);
            xmlDigestMethod.Attributes.Append(xmldigestMethodAlgorithm);

            xmlSigPolicyId.AppendChild(xmlIdentifier);
            xmlSigPolicyId.AppendChild(xmlDescription);

            xmlSigPolicyHash.AppendChild(xmlDigestMethod);
            xmlSigPolicyHash.AppendChild(xmlDigestValue);

            xmlSignaturePolicyId.AppendChild(xmlSigPolicyId);
            xmlSignaturePolicyId.AppendChild(xmlSigPolicyHash);
            xmlSignaturePolicyIdentifier.AppendChild(xmlSignaturePolicyId);

            xmlClaimedRoles.AppendChild(xmlClaimedRole);
            xmlSignerRole.AppendChild(xmlClaimedRoles);

            // ChildNodes[0].ChildNodes[0] walks QualifyingProperties to SignedProperties to
            // SignedSignatureProperties. This relies on getQualifyingProperties giving each of
            // them exactly that first element child, with namespace declarations stored as
            // attributes rather than child nodes.
            xmlBest.ChildNodes[0].ChildNodes[0].AppendChild(xmlSignaturePolicyIdentifier);
            xmlBest.ChildNodes[0].ChildNodes[0].AppendChild(xmlSignerRole);

            return xmlBest;

        }
        /// <summary>
        /// Builds QualifyingProperties and fills SignedSignatureProperties with SigningTime and
        /// SigningCertificate. SigningCertificate holds the certificate digest, the issuer name and
        /// the decimal serial number.
        /// </summary>
        XmlElement getXmlSignedProperties_Best_1_Or_2(XmlDocument doc, X509Certificate2 certificado, bool namespaces, XmlDocument xmlDoc)
        {
            String XADES_URI = Consts.URI_ETSI;
            String XMLDSIG_URI = Consts.URI_XMLDSIGN;
            XmlElement xmlSignedProperties = getQualifyingProperties(doc, namespaces, xmlDoc);

            XmlElement xmlSigningCertificate = doc.CreateElement(Consts.SigningCertificate, XADES_URI);
            XmlElement xmlCert = doc.CreateElement(Consts.Cert, XADES_URI);
            XmlElement xmlCertDigest = doc.CreateElement(Consts.CertDigest, XADES_URI);
            XmlElement xmlDigestMethod = doc.CreateElement(Consts.DigestMethod, XMLDSIG_URI);
            XmlElement xmlDigestValue = doc.CreateElement(Consts.DigestValue, XMLDSIG_URI);
            XmlElement xmlIssuerSerial = doc.CreateElement(Consts.IssuerSerial, XADES_URI);
            XmlElement xmlX509IssuerName = doc.CreateElement(Consts.X509IssuerName, XMLDSIG_URI);
            XmlElement xmlX509SerialNumber = doc.CreateElement(Consts.X509SerialNumber, XMLDSIG_URI);

            XmlElement xmlSigningTime = doc.CreateElement(Consts.SigningTime, XADES_URI);
            XmlAttribute xmldigestMethodAlgorithm = doc.CreateAttribute(Consts.Algorithm);
            // The first call on an instance takes the current time and stores it in fecha; later
            // calls copy that value, so the time never changes between the two copies.
            if (string.IsNullOrEmpty(fecha))
            {
                // Local time with its UTC offset, seconds precision; "zzz" writes the offset as
                // hours and minutes, such as +01:00.
                xmlSigningTime.InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                fecha = xmlSigningTime.InnerText;
            }
            else
                xmlSigningTime.InnerText = fecha;

            xmldigestMethodAlgorithm.InnerText = Consts.URI_XMLDSIGNSHA1;
            // GetCertHash returns the SHA-1 hash of the certificate's DER encoding, matching the
            // SHA-1 digest method written beside it.
            xmlDigestValue.InnerText = Convert.ToBase64String(certificado.GetCertHash());

            X509Certificate cert = Utils.ReadCertificate(certificado);
            try
            {
                // The issuer DN is rendered with RFC 2253 symbols in non-reversed order before
                // Utils.obtenerIssuerName reshapes it; any failure there is reported as
                // DNNotValid.
                xmlX509IssuerName.InnerText = Utils.obtenerIssuerName(cert.IssuerDN.ToString(false, X509Name.RFC2253Symbols));
            }
            catch (Exception)
            {
                throw new Exception(Consts.DNNotValid);
            }
            
            // GetSerialNumberString returns hex, so it is decoded to bytes and read as a
            // big-endian BigInteger to print in decimal; for example, "0A1B" gives bytes 0A 1B,
            // which prints as 2587.
            BigInteger bi = new BigInteger(Hex.Decode(certificado.GetSerialNumberString()));
            xmlX509SerialNumber.InnerText = bi.ToString();

            xmlDigestMethod.Attributes.Append(xmldigestMethodAlgorithm);
            xmlCertDigest.AppendChild(xmlDigestMethod);
            xmlCertDigest.AppendChild(xmlDigestValue);
            xmlIssuerSerial.AppendChild(xmlX509IssuerName);
            xmlIssuerSerial.AppendChild(xmlX509SerialNumber);
            xmlCert.AppendChild(xmlCertDigest);
            xmlCert.AppendChild(xmlIssuerSerial);
            xmlSigningCertificate.AppendChild(xmlCert);
            xmlSignedProperties.ChildNodes[0].ChildNodes[0].AppendChild(xmlSigningTime);
            xmlSignedProperties.ChildNodes[0].ChildNodes[0].AppendChild(xmlSigningCertificate);

            return xmlSignedProperties;
        }
        /// <summary>
        /// Builds the skeleton QualifyingProperties (Id, Target), then SignedProperties (Id), then
        /// SignedSignatureProperties (Id), each as the single child of the one before.
        /// </summary>
        XmlElement getQualifyingProperties(XmlDocument doc, bool namespaces, XmlDocument xmlDoc)
        {
            String XADES_URI = Consts.URI_ETSI;

            XmlElement qualifyingProperties = doc.CreateElement(Consts.QualifyingProperties, XADES_URI);
            //Creamos nodo SignedProperties
            XmlElement signedProperties = doc.CreateElement(Consts.SignedProperties, XADES_URI);
            XmlElement signedSignatureProperties = doc.CreateElement(Consts.SignedSignatureProperties, XADES_URI);

            XmlAttribute qualId = doc.CreateAttribute(Consts.Id);
            XmlAttribute target = doc.CreateAttribute(Consts.Target);
            XmlAttribute sigPropId = doc.CreateAttribute(Consts.Id);
            XmlAttribute ssPropId = doc.CreateAttribute(Consts.Id);

            //Codificamos valores
            target.InnerText = Consts.URI_SIGNATURE_1;
            qualId.InnerText = Consts.OBJECTQUALIFYINGPROPERTIES;
            sigPropId.InnerText = Consts.OBJECTSIGNEDPROPERTIES;
            ssPropId.InnerText = Consts.OBJECTSIGNEDSIGNATUREPROPERTIES;

            qualifyingProperties.Attributes.Append(qualId);
            qualifyingProperties.Attributes.Append(target);
            signedProperties.Attributes.Append(sigPropId);
            signedSignatureProperties.Attributes.Append(ssPropId);
            // Only the copy passed to MySignXml sets namespaces, and only in enveloped mode.
            if (namespaces)
            {
                for (int i = 0; i < xmlDoc.DocumentElement.Attributes.Count; i++)
                {
                    // StartsWith("xmlns:") takes each prefixed declaration and skips the default
                    // one. Copying them onto SignedProperties makes the digested form carry the
                    // declarations that are in scope at the document root.
                    if (xmlDoc.DocumentElement.Attributes[i].Name.StartsWith("xmlns:"))
                    {
                        XmlAttribute xmlAtt = doc.CreateAttribute(xmlDoc.DocumentElement.Attributes[i].Name);
                        xmlAtt.Value = xmlDoc.DocumentElement.Attributes[i].Value;
                        signedProperties.Attributes.Append(xmlAtt);
                    }
                }
            }
            signedProperties.AppendChild(signedSignatureProperties);
            qualifyingProperties.AppendChild(signedProperties);
            return qualifyingProperties;
        }

        /// <summary>
        /// Builds the signature with MySignXml using four references: the document at uriDoc, the
        /// signed properties (typed as XAdES signed properties), the KeyInfo, and the first object.
        /// It adds two objects: the application element as OBJECT_1 and the embedded signed
        /// properties as OBJECT_2. Errors with a known Consts message pass through; anything else
        /// becomes ErrorToSign.
        /// </summary>
        void sign(XmlDocument xmlDoc, string uriDoc, XmlDocument xmlSignedProperties, X509Certificate2 certificado, KeyInfo keyInfo,DataObject obj, string aplicacion,  bool detached)
        {
            try
            {
                Reference oRef = new Reference();
                oRef.Id = Consts.REFERENCE_1;
                oRef.Uri = uriDoc;

                Reference oReference2 = new Reference();
                oReference2.Id = Consts.REFERENCE_2;
                oReference2.Type = Consts.URI_ETSI_SIGNEDPROPERTIES;
                oReference2.Uri = Consts.URI_SIGNEDPROPERTIES_1;

                Reference oReference3 = new Reference();
                oReference3.Id = Consts.REFERENCE_3;
                oReference3.Uri = Consts.URI_KEYINFO_1;

                Reference oReference4 = new Reference();
                oReference4.Id = Consts.REFERENCE_4;
                oReference4.Uri = Consts.URI_OBJECT_1;

                DataObject o = new DataObject();
                o.Id = Consts.OBJECT_1;
                XmlElement xmlAplicacion = xmlDoc.CreateElement(Consts.Aplicacion);
                xmlAplicacion.InnerText = aplicacion;
                // SelectNodes(".") wraps the one new element in the XmlNodeList that
                // DataObject.Data takes; the element is created by xmlDoc but never inserted into
                // its tree.
                o.Data = xmlAplicacion.SelectNodes(".");

                //Rellenamos objeto DataObject que contiene información de la firma
                obj.Id = Consts.OBJECT_2;

                // Create a SignedXml object.
                MySignXml signedXml = new MySignXml(xmlDoc);
                signedXml.SignedInfo.Id = Consts.OBJECT_SIGNEDINFO_1;
                signedXml.Signature.Id = Consts.OBJECT_SIGNATURE_1;
                // PrivateKey is null when the certificate carries no usable private key, and that
                // case is reported as ErrorPrivateKey before any digest is computed.
                signedXml.SigningKey = certificado.PrivateKey;
                if (signedXml.SigningKey == null)
                {
                    throw new Exception(Consts.ErrorPrivateKey);
                }
                // xmlSignedProperties holds the namespaced copy of the signed properties; MySignXml uses it to
                // resolve and digest the SignedProperties reference.
                signedXml.xmlSignedProperties = xmlSignedProperties;
                // Add the key to the SignedXml document.
                signedXml.KeyInfo = keyInfo;

                // Add an envelope
                signedXml.AddObject(o);

                // Add an object containing the properties signed
                signedXml.AddObject(obj);

                signedXml.AddReference(oRef);
                signedXml.AddReference(oReference2);
                signedXml.AddReference(oReference3);
                // Add Reference
                signedXml.AddReference(oReference4);

                // Add an enveloped transformation to the reference.
                XmlDsigEnvelopedSignatureTransform env;
                // The transform is added after AddReference, which still works because the same
                // Reference object is held. In enveloped mode it removes the Signature from the
                // document before the first reference is digested, since the signature is later
                // appended inside the root.
                if (!detached)
                {
                    env = new XmlDsigEnvelopedSignatureTransform();
                    oRef.AddTransform(env);
                }

                // Compute the signature
                try
                {
                    signedXml.ComputeSignature();
                }
                catch (Exception ex)
                {
                    // Only the three messages MySignXml can raise for its own references pass
                    // through unchanged; any other failure while computing is reported as
                    // ErrorCertificateNull.
                    if(ex.Message.Equals(Consts.ErrorSignatureSignedProperties) || ex.Message.Equals(Consts.ErrorSignatureKeyInfo) || ex.Message.Equals(Consts.ErrorUnknowElementToSign))
                    {
                        throw ex;
                    }
                    else
                        throw new Exception(Consts.ErrorCertificateNull);
                }
                                
                // Append signed element in XML
                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement xmldDsig = signedXml.GetXml();
                // GetXml returns an element that is not owned by xmlDoc, so it is imported as a
                // deep copy before being appended.
                XmlNode node = xmlDoc.ImportNode(xmldDsig, true);
                if (!detached)
                {
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                else
                {
                    // In detached mode the Signature is appended to the document node itself
                    // rather than under the root element.
                    xmlDoc.AppendChild(node);
                }
            }
            catch (Exception ex)
            {
                // ErrorCertificateNull is in this list so the inner catch's mapping survives; any
                // exception with another message becomes ErrorToSign.
                if (ex.Message.Equals(Consts.ErrorPrivateKey) || ex.Message.Equals(Consts.ErrorSignatureSignedProperties) || ex.Message.Equals(Consts.ErrorSignatureKeyInfo) || ex.Message.Equals(Consts.ErrorUnknowElementToSign) || ex.Message.Equals(Consts.ErrorCertificateNull))
                {
                    throw ex;
                }
                else
                    throw new Exception(Consts.ErrorToSign);
            }
        }

        /// <summary>
        /// Downloads the policy at uriPolicy, reads the whole body through Utils.ReadFully, hashes
        /// it with SHA-1 and returns the hash in Base64. The 20-byte hash always gives a
        /// 28-character string. Any failure, including a timeout, becomes ErrorCheckPolicy.
        /// </summary>
        string getHashPolicyUrl(string uriPolicy)
        {
            try
            {
                //Descargar política y aplicar SHA1
                WebRequest request = WebRequest.Create(uriPolicy);
                // Timeout is in milliseconds, so the request waits at most 25 seconds for a
                // response.
                request.Timeout = 25000;
                WebResponse response = request.GetResponse();
                byte[] bResponse = Utils.ReadFully(response.GetResponseStream(), 0);//Política
                SHA1Managed sha1 = new SHA1Managed();
                byte[] hashBytes = sha1.ComputeHash(bResponse);

                return Convert.ToBase64String(hashBytes);
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorCheckPolicy);
            }

        }

        /// <summary>
        /// This overload skips the application check and takes the policy digest as an already
        /// computed Base64 string instead of downloading it.
        /// </summary>
        public SignatureXadesEpes(XmlDocument xmlDoc, string uriDoc, string role, bool detached, X509Certificate2 certificado, string entidad, string politica)
        {
            try
            {
                KeyInfo keyInfo = getKeyInfo(certificado);

                XmlDocument xmlSignedProperties = new XmlDocument();

                // Same two-copy build as the other constructors, but the policy digest comes from
                // politica instead of a download.
                XmlElement elemSignedPropetriesEpes = getXmlSignedProperties_Epes_Especial(xmlSignedProperties, certificado, role, !detached, xmlDoc, politica);
                xmlSignedProperties.AppendChild(elemSignedPropetriesEpes);

                XmlDocument xmlSignedProperties2 = new XmlDocument();
                XmlElement elemSignedPropetriesEpes2 = getXmlSignedProperties_Epes_Especial(xmlSignedProperties2, certificado, role, false, xmlDoc, politica);
                xmlSignedProperties2.AppendChild(elemSignedPropetriesEpes2);
                DataObject obj = getObjectSignedProperties(xmlSignedProperties2);
                // The argument order (detached, then entidad) picks the sign overload that embeds
                // an Entidad element instead of an application element.
                sign(xmlDoc, uriDoc, xmlSignedProperties, certificado, keyInfo, obj, detached, entidad);
                this.Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like the other sign, except that the first object holds an "Entidad" element with
        /// the given text and the fourth reference gets a literal Id.
        /// </summary>
        void sign(XmlDocument xmlDoc, string uriDoc, XmlDocument xmlSignedProperties, X509Certificate2 certificado, KeyInfo keyInfo, DataObject obj, bool detached, string entidad)
        {
            try
            {
                Reference oRef = new Reference();
                oRef.Id = Consts.REFERENCE_1;
                oRef.Uri = uriDoc;

                Reference oReference2 = new Reference();
                oReference2.Id = Consts.REFERENCE_2;
                oReference2.Type = Consts.URI_ETSI_SIGNEDPROPERTIES;
                oReference2.Uri = Consts.URI_SIGNEDPROPERTIES_1;

                Reference oReference3 = new Reference();
                oReference3.Id = Consts.REFERENCE_3;
                oReference3.Uri = Consts.URI_KEYINFO_1;

                Reference oReference4 = new Reference();
                oReference4.Id = "Signature_1_Object_4";
                oReference4.Uri = Consts.URI_OBJECT_1;

                DataObject o = new DataObject();
                o.Id = Consts.OBJECT_1;
                XmlElement xmlAplicacion = xmlDoc.CreateElement("Entidad");
                xmlAplicacion.InnerText = entidad;
                o.Data = xmlAplicacion.SelectNodes(".");

                //Rellenamos objeto DataObject que contiene información de la firma
                obj.Id = Consts.OBJECT_2;

                // Create a SignedXml object.
                MySignXml signedXml = new MySignXml(xmlDoc);
                signedXml.SignedInfo.Id = Consts.OBJECT_SIGNEDINFO_1;
                signedXml.Signature.Id = Consts.OBJECT_SIGNATURE_1;
                signedXml.SigningKey = certificado.PrivateKey;
                if (signedXml.SigningKey == null)
                {
                    throw new Exception(Consts.ErrorPrivateKey);
                }
                signedXml.xmlSignedProperties = xmlSignedProperties;
                // Add the key to the SignedXml document.
                signedXml.KeyInfo = keyInfo;

                // Add an envelope
                signedXml.AddObject(o);

                // Add an object containing the properties signed
                signedXml.AddObject(obj);

                signedXml.AddReference(oRef);
                signedXml.AddReference(oReference2);
                signedXml.AddReference(oReference3);
                // Add Reference
                signedXml.AddReference(oReference4);

                // Add an enveloped transformation to the reference.
                XmlDsigEnvelopedSignatureTransform env;
                if (!detached)
                {
                    env = new XmlDsigEnvelopedSignatureTransform();
                    oRef.AddTransform(env);
                }

                // Compute the signature
                try
                {
                    signedXml.ComputeSignature();
                }
                catch (Exception ex)
                {
                    if (ex.Message.Equals(Consts.ErrorSignatureSignedProperties) || ex.Message.Equals(Consts.ErrorSignatureKeyInfo) || ex.Message.Equals(Consts.ErrorUnknowElementToSign))
                    {
                        throw ex;
                    }
                    else
                        throw new Exception(Consts.ErrorCertificateNull);
                }
                
                // Append signed element in XML
                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement xmldDsig = signedXml.GetXml();
                XmlNode node = xmlDoc.ImportNode(xmldDsig, true);
                if (!detached)
                {
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                else
                {
                    xmlDoc.AppendChild(node);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals(Consts.ErrorPrivateKey) || ex.Message.Equals(Consts.ErrorSignatureSignedProperties) || ex.Message.Equals(Consts.ErrorSignatureKeyInfo) || ex.Message.Equals(Consts.ErrorUnknowElementToSign) || ex.Message.Equals(Consts.ErrorCertificateNull))
                {
                    throw ex;
                }
                else
                    throw new Exception(Consts.ErrorToSign);
            }
        }

        /// <summary>
        /// Same structure as getXmlSignedProperties_Epes, except that politica is written verbatim
        /// as the policy DigestValue, so no download takes place and ErrorCheckPolicy cannot arise
        /// here.
        /// </summary>
        XmlElement getXmlSignedProperties_Epes_Especial(XmlDocument doc, X509Certificate2 certificado, string role, bool namespaces, XmlDocument xmlDoc, string politica)
        {

            String XADES_URI = Consts.URI_ETSI;
            String XMLDSIG_URI = Consts.URI_XMLDSIGN;
            String POLITICA_URI = Consts.URI_POLICY;
            String DESCRIPCION = Consts.DESCRIPCION;
            //SignedProperties
            XmlElement xmlBest = getXmlSignedProperties_Best_1_Or_2(doc, certificado, namespaces, xmlDoc);

            XmlElement xmlSignaturePolicyIdentifier = doc.CreateElement(Consts.SignaturePolicyIdentifier, XADES_URI);
            XmlElement xmlSignaturePolicyId = doc.CreateElement(Consts.SignaturePolicyId, XADES_URI);
            XmlElement xmlSigPolicyId = doc.CreateElement(Consts.SigPolicyId, XADES_URI);
            XmlElement xmlIdentifier = doc.CreateElement(Consts.Identifier, XADES_URI);
            XmlAttribute xmlQualifier = doc.CreateAttribute(Consts.Qualifier);

            XmlElement xmlDescription = doc.CreateElement(Consts.Description, XADES_URI);
            XmlElement xmlSigPolicyHash = doc.CreateElement(Consts.SigPolicyHash, XADES_URI);
            XmlElement xmlDigestMethod = doc.CreateElement(Consts.DigestMethod, XMLDSIG_URI);
            XmlAttribute xmldigestMethodAlgorithm = doc.CreateAttribute(Consts.Algorithm);
            XmlElement xmlDigestValue = doc.CreateElement(Consts.DigestValue, XMLDSIG_URI);
            XmlElement xmlSignerRole = doc.CreateElement(Consts.SignerRole, XADES_URI);
            XmlElement xmlClaimedRoles = doc.CreateElement(Consts.ClaimedRoles, XADES_URI);
            XmlElement xmlClaimedRole = doc.CreateElement(Consts.ClaimedRole, XADES_URI);
            //Valores necesarios
            xmlQualifier.InnerText = Consts.OIDAsURI;
            xmlIdentifier.InnerText = POLITICA_URI;
            xmlDescription.InnerText = DESCRIPCION;
            xmldigestMethodAlgorithm.InnerText = Consts.URI_XMLDSIGNSHA1;
            xmlDigestValue.InnerText = politica;
            xmlClaimedRole.InnerText = role;
            //Append
            xmlIdentifier.Attributes.Append(xmlQualifier);
            xmlDigestMethod.Attributes.Append(xmldigestMethodAlgorithm);

            xmlSigPolicyId.AppendChild(xmlIdentifier);
            xmlSigPolicyId.AppendChild(xmlDescription);

            xmlSigPolicyHash.AppendChild(xmlDigestMethod);
            xmlSigPolicyHash.AppendChild(xmlDigestValue);

            xmlSignaturePolicyId.AppendChild(xmlSigPolicyId);
            xmlSignaturePolicyId.AppendChild(xmlSigPolicyHash);
            xmlSignaturePolicyIdentifier.AppendChild(xmlSignaturePolicyId);

            xmlClaimedRoles.AppendChild(xmlClaimedRole);
            xmlSignerRole.AppendChild(xmlClaimedRoles);

            xmlBest.ChildNodes[0].ChildNodes[0].AppendChild(xmlSignaturePolicyIdentifier);
            xmlBest.ChildNodes[0].ChildNodes[0].AppendChild(xmlSignerRole);

            return xmlBest;

        }
    }
}
