/*
 * Checks signer certificates, fetches revocation and timestamp data, and grades XAdES signatures,
 * using .NET certificate stores together with BouncyCastle for ASN.1, OCSP, CRL and timestamp
 * work. ValidarCertificado drives the main path: issuer lookup by name, issuer signature, validity
 * dates, then an OCSP query with CRLs as fallback, weighing any revocation against the signing
 * time read from the same XML document. Most failures are plain exceptions whose message is a
 * Consts string, and the code branches on those messages, so they must stay distinct. Other
 * helpers pick certificates, walk chains, fill caller-supplied CRL and OCSP lists, and check
 * element presence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace Xades
{
    /// <summary>
    /// Holds only static members and no fields, so calls share nothing except the Windows
    /// certificate stores and the network services the methods reach.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Re-parses the DER bytes in RawData with the BouncyCastle parser so the result supports
        /// BouncyCastle operations such as Verify, GetPublicKey and SerialNumber, which the OCSP
        /// and CRL code below relies on.
        /// </summary>
        public static X509Certificate ReadCertificate(X509Certificate2 certMS)
        {
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate cert = parser.ReadCertificate(certMS.RawData);
            return cert;
        }

        /// <summary>
        /// Reads the stream until Read returns 0 and returns exactly the bytes read; every read
        /// goes through a fixed 51200-byte chunk that is then copied into a growing buffer. The
        /// callers here pass 0 for initialLength.
        /// </summary>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // Zero or negative sizes fall back to one chunk's worth, 51200 bytes.
            if (initialLength < 1)
            {
                initialLength = 51200;
            }

            byte[] buffer = new byte[initialLength];
            byte[] chunk = new byte[51200];

            int read = 0;
            // The first read happens before the loop, so a stream that is already at its end skips
            // the loop entirely.
            int len = stream.Read(chunk, 0, 51200);
            while (len > 0)
            {
                // Uses >= so the buffer doubles even when the new chunk would exactly fill it.
                // Example with initialLength 0: the buffer is 51200 bytes; a first read of 51200
                // gives 0 + 51200 >= 51200, so the buffer becomes 102400 before the copy and read
                // becomes 51200.
                if (read + len >= buffer.Length)
                {
                    // Growth is a single doubling per chunk, with the old contents copied to the
                    // front of the new array.
                    byte[] larger = new byte[buffer.Length * 2];
                    Array.Copy(buffer, larger, buffer.Length);
                    buffer = larger;
                    Array.Copy(chunk, 0, buffer, read, len);
                    read += len;
                }
                else
                {
                    Array.Copy(chunk, 0, buffer, read, len);
                    read += len;
                }

                len = stream.Read(chunk, 0, 51200);
            }

            // Trims to the bytes actually read; an empty stream gives a zero-length array.
            byte[] result = new byte[read];
            Array.Copy(buffer, result, read);
            return result;
        }

        /// <summary>
        /// Rebuilds a distinguished name string with its attribute order reversed, by splitting on
        /// '=' and cutting each piece at its commas. Example: "CN=A,O=B,C=ES" splits into "CN",
        /// "A,O", "B,C", "ES" and yields "C=ES,O=B,CN=A". The parsing assumes at least two
        /// attributes and no '=' or ',' inside any value; a space after a comma stays at the front
        /// of the next attribute's name.
        /// </summary>
        public static string obtenerIssuerName(string name)
        {
            string[] partes = name.Split('=');
            List<string> atributos = new List<string>();
            string atributo = "";
            for (int i = 0; i < partes.Length - 1; i++)
            {
                // The first piece is a bare key, so its value runs from the next piece up to that
                // piece's first comma.
                if (i == 0)
                {
                    atributo = partes[i] + "=" + partes[i + 1].Substring(0, partes[i + 1].IndexOf(','));
                }
                else if (i != partes.Length - 2)
                {
                    atributo = partes[i].Substring(partes[i].LastIndexOf(',') + 1) + "=" + partes[i + 1].Substring(0, partes[i + 1].LastIndexOf(','));
                }
                else
                {
                    atributo = partes[i].Substring(partes[i].LastIndexOf(',') + 1) + "=" + partes[i + 1];
                }

                atributos.Add(atributo);
            }

            // Walks the list backwards joining with commas, then appends element 0 last without a
            // trailing comma.
            int j = atributos.Count - 1;
            string nombre = "";
            for (; j > 0; j--)
            {
                nombre = nombre + atributos.ElementAt(j) + ",";
            }

            nombre = nombre + atributos.ElementAt(0);
            return nombre;
        }

        /// <summary>
        /// Looks for a certificate whose Subject string equals the given certificate's Issuer
        /// string, first in the current user's intermediate authority store and then in its trusted
        /// root store, and returns the first match or null. Matching is by exact string equality
        /// only, with no signature or key identifier check; ValidarCertificado verifies the
        /// signature afterwards. Any store error is replaced by an exception carrying
        /// Consts.ErrorCheckCertificate.
        /// </summary>
        public static X509Certificate2 BuscarCertificado(System.Security.Cryptography.X509Certificates.X509Certificate certificado)
        {
            bool encontrado = false;

            try
            {
                X509Store x509Store = new X509Store(StoreName.CertificateAuthority);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
                X509Certificate2 cerAutoridad = null;
                // The flag stops the scan at the first matching subject.
                while (enumerator.MoveNext() && !encontrado)
                {
                    if (enumerator.Current.Subject.Equals(certificado.Issuer))
                    {
                        cerAutoridad = enumerator.Current;
                        encontrado = true;
                    }
                }

                // The root store is searched only when no intermediate authority matched.
                if (!encontrado)
                {
                    x509Store = new X509Store(StoreName.Root);
                    x509Store.Open(OpenFlags.ReadOnly);
                    certificates = x509Store.Certificates;
                    enumerator = certificates.GetEnumerator();
                    while (enumerator.MoveNext() && !encontrado)
                    {
                        if (enumerator.Current.Subject.Equals(certificado.Issuer))
                        {
                            cerAutoridad = enumerator.Current;
                            encontrado = true;
                        }
                    }
                }

                x509Store.Close();
                return cerAutoridad;
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorCheckCertificate);
            }
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 digest of the input; Hash holds the result of the preceding
        /// ComputeHash call.
        /// </summary>
        public static byte[] getSHA1(byte[] signedValue)
        {
            SHA1 sha1 = SHA1.Create();
            sha1.ComputeHash(signedValue);
            return sha1.Hash;
        }

        /// <summary>
        /// Requests an RFC 3161 timestamp token for a digest from the given server by HTTP POST
        /// with basic credentials, then checks the response against this very request. Any failure,
        /// from a malformed URL to a mismatched token, surfaces only as an exception with
        /// Consts.ErrorCheckOnLineTimeStamp.
        /// </summary>
        public static TimeStampResponse getTSResponse(byte[] hash, string user, string password, string serverTimestamp)
        {
            TimeStampResponse timeStampResponse = null;

            try
            {
                // The same Uri is the key in the credential cache, so the basic credentials are
                // offered only for this address.
                Uri uri = new Uri(serverTimestamp);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.ContentType = Consts.APLICACIONTIMESTAMPQUERY;
                httpWebRequest.Method = Consts.POST;
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(uri, Consts.Basic, new NetworkCredential(user, password));
                httpWebRequest.Credentials = credentialCache;
                // The request stream is opened before the timestamp request is built; nothing is
                // written until the encoded request is ready.
                Stream requestStream = httpWebRequest.GetRequestStream();
                TimeStampRequestGenerator certReq = new TimeStampRequestGenerator();
                // Asks the authority to include its signing certificate in the token.
                certReq.SetCertReq(true);
                certReq.SetReqPolicy("0.4.0.2023.1.1");
                // The nonce is the millisecond part of the current time, a number from 0 to 999.
                BigInteger nonce = BigInteger.ValueOf(DateTime.Now.Millisecond);
                // The imprint is labelled SHA-1 here, so hash must be a SHA-1 digest such as
                // getSHA1 returns.
                TimeStampRequest timeStampRequest = certReq.Generate(X509ObjectIdentifiers.IdSha1.Id, hash, nonce);
                byte[] encoded = timeStampRequest.GetEncoded();
                requestStream.Write(encoded, 0, encoded.Length);
                requestStream.Close();
                WebResponse response = httpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                MemoryStream memoryStream = new MemoryStream();
                byte[] buffer = new byte[1024];
                // Copies the response body in 1024-byte reads until Read returns 0.
                for (int i = responseStream.Read(buffer, 0, buffer.Length); i > 0; i = responseStream.Read(buffer, 0, buffer.Length))
                {
                    memoryStream.Write(buffer, 0, i);
                }

                timeStampResponse = new TimeStampResponse(memoryStream.ToArray());
                // Validate throws when the token does not match the request, for example a
                // different imprint or nonce; that throw becomes the generic timestamp error
                // below.
                timeStampResponse.Validate(timeStampRequest);
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorCheckOnLineTimeStamp);
            }

            return timeStampResponse;
        }

        /// <summary>
        /// Validates the signer certificate in a fixed order: issuer lookup, issuer signature,
        /// validity dates, then OCSP with CRL as fallback; it returns normally when no step throws.
        /// Each failing step throws an exception whose message is a Consts value. The OCSP case of
        /// revocation after signing also arrives as an exception, carrying
        /// Consts.WarningSignatureValidCertificateRevoked, so callers must read the message to tell
        /// that warning from an error. xmlDoc is only read for its signing time.
        /// </summary>
        public static void ValidarCertificado(X509Certificate2 certificado, XmlDocument xmlDoc)
        {
            X509Certificate cert = ReadCertificate(certificado);
            X509Certificate2 emisor = null;
            try
            {
                emisor = BuscarCertificado(certificado);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // A missing issuer stops validation before any signature or revocation check.
            if (emisor == null)
            {
                throw new Exception(Consts.ErrorCertificateNotStored);
            }
            else
            {
                X509Certificate issuerCert = ReadCertificate(emisor);
                try
                {
                    // Proves that the issuer found by name actually signed this certificate; the
                    // name match in BuscarCertificado does not.
                    cert.Verify(issuerCert.GetPublicKey());
                }
                catch (Exception)
                {
                    throw new Exception(Consts.ErrorCertificateVerify);
                }

                // comprobarFecha uses the local clock, so a certificate outside its validity
                // window fails here even if it was valid when the document was signed.
                if (!comprobarFecha(certificado))
                {
                    throw new Exception(Consts.ErrorCertificateExpired);
                }
                else
                {
                    try
                    {
                        // The store copy of the issuer is passed so the OCSP certificate ID can
                        // hash the issuer's name and key.
                        ComprobarOCSP(certificado, emisor, xmlDoc);
                    }
                    catch (Exception ex)
                    {
                        // Only the two revocation verdicts from OCSP are final; any other OCSP
                        // failure, such as no OCSP address, an unreachable responder or a bad
                        // response signature, falls through to the CRL check, whose outcome then
                        // stands.
                        if (ex.Message.Equals(Consts.ErrorCertificateRevoked) || ex.Message.Equals(Consts.WarningSignatureValidCertificateRevoked))
                        {
                            throw ex;
                        }
                        try
                        {
                            ComprobarCRL(certificado, xmlDoc);
                        }
                        catch (Exception exCRL)
                        {
                            throw exCRL;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the current local time lies strictly between the certificate's
        /// start and end dates. The dates come back as culture-formatted local strings and are
        /// parsed again by Convert.ToDateTime under the same current culture. Example: a
        /// certificate valid from S to E gives false at exactly S and at exactly E.
        /// </summary>
        public static bool comprobarFecha(System.Security.Cryptography.X509Certificates.X509Certificate certificado)
        {
            DateTime desde = Convert.ToDateTime(certificado.GetEffectiveDateString());
            DateTime hasta = Convert.ToDateTime(certificado.GetExpirationDateString());
            DateTime now = DateTime.Now;
            if (now <= desde || now >= hasta)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the OCSP responder address in the certificate and asks it for status;
        /// certificadoAlmacen is the issuer certificate from the local store. A certificate without
        /// an OCSP address throws Consts.ErrorOIDOCSP, which ValidarCertificado treats as a reason
        /// to try CRLs.
        /// </summary>
        public static void ComprobarOCSP(X509Certificate2 certificado, X509Certificate2 certificadoAlmacen, XmlDocument xmlDoc)
        {
            string urlOCSP;
            try
            {
                urlOCSP = Utils.getAIAOCSP(certificado);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Null and empty are both treated as having no OCSP address.
            if (string.IsNullOrEmpty(urlOCSP))
            {
                throw new Exception(Consts.ErrorOIDOCSP);
            }

            if (urlOCSP != "")
            {
                if (urlOCSP != null)
                {
                    if (certificado == null)
                    {
                        return;
                    }

                    if (certificado != null)
                    {
                        try
                        {
                            // The issuer comes first in getOCSPStatus's parameter list, and the
                            // certificate being checked second.
                            Utils.getOCSPStatus(certificadoAlmacen, certificado, urlOCSP, xmlDoc);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries each CRL distribution point in order until one CRL, signed by the issuer found in
        /// the local store, shows the certificate unrevoked and still current. A URL whose
        /// download, parse or signature check fails is skipped unless it is the last, which ends
        /// with Consts.ErrorCheckOnLineCRL; revocation and staleness verdicts stop the loop at
        /// once. When the extension lists no URI the list is empty and the method returns without
        /// error.
        /// </summary>
        public static void ComprobarCRL(X509Certificate2 certificado, XmlDocument xmlDoc)
        {
            List<string> urlsCRL = null;
            byte[] bytesCRL = null;
            try
            {
                urlsCRL = getAIACRL(certificado);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            for (int i = 0; i < urlsCRL.Count; i++)
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(urlsCRL.ElementAt(i));
                    // Each download waits at most 25 seconds.
                    webRequest.Timeout = 25000;
                    WebResponse response = webRequest.GetResponse();
                    bytesCRL = Utils.ReadFully(response.GetResponseStream(), 0);
                    try
                    {
                        X509CrlParser x509CrlParser = new X509CrlParser();
                        X509Crl crl = x509CrlParser.ReadCrl(bytesCRL);
                        // The CRL must be signed by the issuer located again by name in the local
                        // stores; a signature mismatch throws and counts as a failed URL.
                        crl.Verify(Utils.ReadCertificate(Utils.BuscarCertificado(certificado)).GetPublicKey());
                        bool revocado = crl.IsRevoked(Utils.ReadCertificate(certificado));
                        // DateTime.MinValue here means the document has no signing time element.
                        DateTime fechaFirma = Utils.ObtenerfechaFirma(xmlDoc);
                        DateTime now = DateTime.UtcNow;
                        // With signing time T, revocation date R and current time N: R before T
                        // gives ErrorCertificateRevokedDate, R after N gives the same, and R
                        // strictly between T and N gives ErrorCertificateRevoked. When R equals T
                        // or N exactly, no branch throws and the loop goes on to the next URL.
                        if (revocado)
                        {
                            if (fechaFirma == DateTime.MinValue)
                            {
                                throw new Exception(Consts.ErrorCertificateRevoked);
                            }
                            else
                            {
                                // The CRL entry for this serial number supplies the revocation
                                // date compared below.
                                X509CrlEntry revokedCertificate = crl.GetRevokedCertificate(Utils.ReadCertificate(certificado).SerialNumber);
                                DateTime revocationDate = revokedCertificate.RevocationDate;
                                if (revocationDate < fechaFirma)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevokedDate);
                                }
                                else if (revocationDate > now)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevokedDate);
                                }
                                else if (now > revocationDate && revocationDate > fechaFirma)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                            }
                        }
                        else if (crl.NextUpdate.Value >= now)
                        {
                            break;
                        }
                        else
                        {
                            // A stale CRL is final: the outer handler rethrows it instead of
                            // trying the next URL.
                            throw new Exception(Consts.ErrorNextUpdateCRL);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    // These three messages are verdicts and leave at once; any other failure moves
                    // on to the next URL, and on the last URL it becomes the generic online CRL
                    // error.
                    if (ex.Message.Equals(Consts.ErrorCertificateRevokedDate) || ex.Message.Equals(Consts.ErrorCertificateRevoked) || ex.Message.Equals(Consts.ErrorNextUpdateCRL))
                    {
                        throw ex;
                    }
                    else if (i == urlsCRL.Count - 1)
                    {
                        throw new Exception(Consts.ErrorCheckOnLineCRL);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first OCSP URL listed in the certificate's Authority Information Access
        /// extension; returns null when the extension is absent or has no OCSP entry, and returns
        /// null at once when an entry has fewer than two or more than three elements. Any parsing
        /// failure is reported as Consts.ErrorOIDOCSP.
        /// </summary>
        public static string getAIAOCSP(X509Certificate2 cert)
        {
            try
            {
                X509Extension aiaExtension = null;
                X509ExtensionEnumerator extensions = cert.Extensions.GetEnumerator();
                while (extensions.MoveNext())
                {
                    X509Extension current = extensions.Current;
                    // If the extension appears more than once, the last one is used.
                    if (current.Oid.Value == X509Extensions.AuthorityInfoAccess.Id)
                    {
                        aiaExtension = current;
                    }
                }

                if (aiaExtension == null)
                {
                    return null;
                }

                // Wrapping the parsed AIA sequence in a new DerSequence gives a one-element
                // sequence, so the outer loop below runs once and the inner loop walks the actual
                // access descriptions.
                DerSequence asn1Object = new DerSequence(Asn1Object.FromByteArray(aiaExtension.RawData));

                DerObjectIdentifier ocspOid = AccessDescription.IdADOcsp;
                IEnumerator enumerator = asn1Object.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    Asn1Encodable current1 = (Asn1Encodable)enumerator.Current;
                    Asn1Sequence asn1Sequence = Asn1Sequence.GetInstance(current1.ToAsn1Object());

                    IEnumerator enumerator2 = asn1Sequence.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        Asn1Encodable current2 = (Asn1Encodable)enumerator2.Current;
                        Asn1Sequence accessDescription = Asn1Sequence.GetInstance(current2.ToAsn1Object());
                        if (accessDescription.Count < 2 || accessDescription.Count > 3)
                        {
                            return null;
                        }

                        DerObjectIdentifier accessMethod = DerObjectIdentifier.GetInstance(accessDescription[0].ToAsn1Object());
                        if (accessDescription.Count == 3)
                        {
                            // The optional middle element is only checked to be a boolean;
                            // anything else throws and becomes ErrorOIDOCSP.
                            DerBoolean.GetInstance(accessDescription[1].ToAsn1Object());
                        }

                        // The location is the last element; its tagged content is read as raw
                        // octets and decoded as ASCII, which for a URI entry is the URL text.
                        Asn1OctetString accessLocation = Asn1OctetString.GetInstance(accessDescription[accessDescription.Count - 1].ToAsn1Object());

                        System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                        String url = ascii.GetString(accessLocation.GetOctets());
                        // Entries with other access methods are decoded but skipped.
                        if (ocspOid.Equals(accessMethod))
                        {
                            return url;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorOIDOCSP);
            }

            return null;
        }

        /// <summary>
        /// Sends an unsigned OCSP request for one certificate to serviceAddr and turns the answer
        /// into a verdict: returning normally means good, while revoked, unknown, mismatched or
        /// unusable answers throw with a Consts message. Transport and parse failures all become
        /// Consts.ErrorCheckOnLineOCSP.
        /// </summary>
        public static void getOCSPStatus(X509Certificate2 issuer, X509Certificate2 cert, string serviceAddr, XmlDocument xmlDoc)
        {
            OcspResp ocspResp = null;
            X509Certificate issuerCert = Utils.ReadCertificate(issuer);
            X509Certificate certificate = Utils.ReadCertificate(cert);

            // The ID holds SHA-1 hashes of the issuer's name and public key plus the serial
            // number; it is compared later with the ID the responder echoes.
            CertificateID certificateID = new CertificateID(CertificateID.HashSha1, issuerCert, certificate.SerialNumber);
            try
            {
                OcspReqGenerator ocspReqGenerator = new OcspReqGenerator();
                ocspReqGenerator.AddRequest(certificateID);
                OcspReq ocspReq = ocspReqGenerator.Generate();
                byte[] encoded = ocspReq.GetEncoded();
                Uri uri = new Uri(serviceAddr);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.ContentType = Consts.APLICACIONOCSPREQUEST;
                httpWebRequest.Method = Consts.POST;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(encoded, 0, encoded.Length);
                requestStream.Close();
                WebResponse response = httpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                MemoryStream memoryStream = new MemoryStream();
                byte[] buffer = new byte[1024];
                for (int i = responseStream.Read(buffer, 0, buffer.Length); i > 0; i = responseStream.Read(buffer, 0, buffer.Length))
                {
                    memoryStream.Write(buffer, 0, i);
                }

                ocspResp = new OcspResp(memoryStream.ToArray());
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorCheckOnLineOCSP);
            }

            // Only a Successful status carries a certificate status; every other status, including
            // unlisted ones, throws the same generic OCSP error.
            switch (ocspResp.Status)
            {
                case OcspRespStatus.Successful:
                    {
                        BasicOcspResp responseObject = (BasicOcspResp)ocspResp.GetResponseObject();
                        // The response must be signed by the issuer or by a responder the issuer
                        // authorised; otherwise it counts as a failed online check.
                        if (!VerificarFirmaOCSP(responseObject, issuerCert))
                        {
                            throw new Exception(Consts.ErrorCheckOnLineOCSP);
                        }

                        // Only the first single response is read; the request asked about one
                        // certificate.
                        SingleResp singleResp = responseObject.Responses[0];
                        CertificateID certID = singleResp.GetCertID();
                        object certStatus = singleResp.GetCertStatus();
                        // BouncyCastle reports a good status as null. Good counts only when the
                        // responder's certificate ID equals the one requested; otherwise
                        // Consts.ErrorCertificateId is thrown.
                        if (certStatus == null)
                        {
                            if (certificateID.Equals(certID))
                            {
                                break;
                            }

                            throw new Exception(Consts.ErrorCertificateId);
                        }
                        else
                        {
                            // With signing time T and revocation time R: no signing time, or R at
                            // or before T, gives Consts.ErrorCertificateRevoked; R after T, so the
                            // signature predates revocation, gives
                            // Consts.WarningSignatureValidCertificateRevoked. Both leave as
                            // exceptions.
                            if (certStatus is RevokedStatus)
                            {
                                DateTime fechaFirma = Utils.ObtenerfechaFirma(xmlDoc);
                                // MinValue means there is no signing time to compare with, so any
                                // revocation is final.
                                if (fechaFirma == DateTime.MinValue)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                                else if (((RevokedStatus)certStatus).RevocationTime <= fechaFirma)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                                else
                                {
                                    throw new Exception(Consts.WarningSignatureValidCertificateRevoked);
                                }
                            }

                            if (certStatus is UnknownStatus)
                            {
                                throw new Exception(Consts.ErrorUnknownCertificate);
                            }
                        }

                        // A status object of any other type also reaches this break and returns
                        // normally.
                        break;
                    }
                case OcspRespStatus.MalformedRequest:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case OcspRespStatus.InternalError:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case OcspRespStatus.TryLater:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case OcspRespStatus.SigRequired:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case OcspRespStatus.Unauthorized:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                default:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
            }
        }

        /// <summary>
        /// Returns true when the basic OCSP response is signed by the issuer's own key, or by an
        /// embedded responder certificate that has the OCSP signing extended key usage, is signed
        /// by the issuer and is within its validity period. Exceptions are swallowed and count as a
        /// failed attempt.
        /// </summary>
        public static bool VerificarFirmaOCSP(BasicOcspResp resp, X509Certificate issuer)
        {
            try
            {
                // First tries the case where the issuer signs its own OCSP responses.
                if (resp.Verify(issuer.GetPublicKey()))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            X509Certificate[] certs = resp.GetCerts();
            if (certs == null)
            {
                return false;
            }

            // Delegated responders are tried in the order the response lists them; the first that
            // passes every check wins.
            foreach (X509Certificate responder in certs)
            {
                try
                {
                    // BouncyCastle returns the extended key usages as OID strings, which is why
                    // the membership test uses the Id string.
                    IList eku = responder.GetExtendedKeyUsage();
                    if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id))
                    {
                        continue;
                    }

                    // Verify and CheckValidity throw on failure, which skips to the next embedded
                    // certificate.
                    responder.Verify(issuer.GetPublicKey());
                    responder.CheckValidity();
                    if (resp.Verify(responder.GetPublicKey()))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Returns every URI listed as a full name in the certificate's CRL Distribution Points
        /// extension, in the order given. Points with a relative name and non-URI general names are
        /// skipped, so the list can be empty. A missing extension or a bad encoding throws
        /// Consts.ErrorOIDCRL.
        /// </summary>
        public static List<string> getAIACRL(X509Certificate2 cert)
        {
            List<string> urls;
            try
            {
                X509Extension crlExtension = null;
                X509ExtensionEnumerator enumerator = cert.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Extension current = enumerator.Current;
                    if (current.Oid.Value == X509Extensions.CrlDistributionPoints.Id)
                    {
                        crlExtension = current;
                    }
                }

                // The bare exception only routes into the catch below, so the caller sees
                // Consts.ErrorOIDCRL.
                if (crlExtension == null)
                {
                    throw new Exception();
                }
                else
                {
                    // The new DerSequence wraps the parsed extension value as its only element, so
                    // index 0 below is the distribution points sequence itself.
                    DerSequence asn1Object = new DerSequence(Asn1Object.FromByteArray(crlExtension.RawData));

                    urls = new List<string>();
                    foreach (DistributionPoint distributionPoint in CrlDistPoint.GetInstance(asn1Object[0]).GetDistributionPoints())
                    {
                        if (distributionPoint.DistributionPointName != null && distributionPoint.DistributionPointName.PointType == DistributionPointName.FullName)
                        {
                            foreach (GeneralName generalName in GeneralNames.GetInstance(distributionPoint.DistributionPointName.Name).GetNames())
                            {
                                if (generalName.TagNo == GeneralName.UniformResourceIdentifier)
                                {
                                    // URI names are IA5 strings; GetString gives the address text
                                    // that the CRL methods pass to WebRequest.Create.
                                    urls.Add(DerIA5String.GetInstance(generalName.Name).GetString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorOIDCRL);
            }

            return urls;
        }

        /// <summary>
        /// Returns the signing time from the first SigningTime element, looked up unprefixed and
        /// then with the "xades:" prefix, because GetElementsByTagName matches the full qualified
        /// name. DateTime.MinValue means no element was found, and both callers here read it that
        /// way. DateTime.Parse uses the current culture and converts a time carrying a zone or
        /// offset to local time; unparseable text throws.
        /// </summary>
        public static DateTime ObtenerfechaFirma(XmlDocument xmlDoc)
        {
            DateTime fechaFirma;
            XmlElement xmlElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.SigningTime).Item(0);
            if (xmlElement == null)
            {
                xmlElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.SigningTime).Item(0);
            }

            if (xmlElement != null)
            {
                fechaFirma = DateTime.Parse(xmlElement.InnerText);
            }
            else
            {
                fechaFirma = DateTime.MinValue;
            }

            return fechaFirma;
        }

        /// <summary>
        /// Shows the Windows certificate selection dialog over the signing-capable certificates
        /// from GetAll and returns the one chosen.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Certificate2 certificado = null;
            X509Certificate2Collection seleccion = X509Certificate2UI.SelectFromCollection(Utils.GetAll(), "Certificados", "Seleccione el certificado para firmar", X509SelectionFlag.SingleSelection);
            // An empty selection, as when the dialog is cancelled, leaves the result null.
            if (seleccion.Count > 0)
            {
                X509Certificate2Enumerator enumerator = seleccion.GetEnumerator();
                enumerator.MoveNext();
                certificado = enumerator.Current;
            }

            return certificado;
        }

        /// <summary>
        /// Collects certificates from the current user's personal store whose Key Usage extension
        /// includes digital signature; certificates without a Key Usage extension are left out.
        /// OpenExistingOnly makes a missing store raise CryptographicException rather than creating
        /// it, and that case returns null instead of an empty collection.
        /// </summary>
        public static X509Certificate2Collection GetAll()
        {
            X509Certificate2Collection certificadosFirma;
            try
            {
                X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                certificadosFirma = new X509Certificate2Collection();
                for (int i = 0; i < certificates.Count; i++)
                {
                    X509ExtensionEnumerator enumerator = certificates[i].Extensions.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        X509Extension extension = enumerator.Current;
                        if (extension.Oid.Value == X509Extensions.KeyUsage.Id)
                        {
                            // The extension collection supplies a typed key usage object for this
                            // OID, which is why the cast works.
                            X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)extension;
                            if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) == X509KeyUsageFlags.DigitalSignature)
                            {
                                certificadosFirma.Add(certificates[i]);
                            }
                        }
                    }
                }

                x509Store.Close();
            }
            catch (CryptographicException)
            {
                certificadosFirma = null;
            }

            return certificadosFirma;
        }

        /// <summary>
        /// Returns the first certificate in the current user's personal store whose Subject string
        /// exactly equals dn, or null; dn must match .NET's Subject formatting character for
        /// character. Store errors become Consts.ErrorCheckCertificate.
        /// </summary>
        public static X509Certificate2 BuscarCertificadoPorDN(string dn)
        {
            bool encontrado = false;

            try
            {
                X509Store x509Store = new X509Store(StoreName.My);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
                X509Certificate2 certificado = null;
                while (enumerator.MoveNext() && !encontrado)
                {
                    if (enumerator.Current.Subject.Equals(dn))
                    {
                        certificado = enumerator.Current;
                        encontrado = true;
                    }
                }

                x509Store.Close();
                return certificado;
            }
            catch (Exception)
            {
                throw new Exception(Consts.ErrorCheckCertificate);
            }
        }

        /// <summary>
        /// Queries the WMI class named in Consts for network adapter configurations and returns the
        /// MAC address of the first adapter whose IP-enabled property is true, or an empty string
        /// when none is. Depends on System.Management and WMI.
        /// </summary>
        public static string LeerMACAddress()
        {
            var mc = new System.Management.ManagementClass(Consts.Win32_NetworkAdapterConfiguration);
            var moc = mc.GetInstances();
            string MACAddress = string.Empty;
            foreach (var o in moc)
            {
                var mo = (System.Management.ManagementObject)o;
                // Once an address is found, the remaining adapters are passed over.
                if (string.IsNullOrEmpty(MACAddress))
                {
                    if ((bool)mo[Consts.IPEnabled] == true)
                        MACAddress = mo[Consts.MacAddress].ToString();
                    mo.Dispose();
                }
            }
            return MACAddress;
        }

        /// <summary>
        /// Returns false only when the server reply holds a particular two-character code after
        /// "&lt;p&gt;"; every other case returns true, including an application name equal to the
        /// constant in Consts, which skips the request, and any network or parsing failure. The
        /// machine's MAC address, Base64-encoded, is sent both in the query string and as the POST
        /// body.
        /// </summary>
        public static bool comprobarAplicaicon(string aplicacion)
        {
            bool APLICACION_VALIDA = true;

            if (!aplicacion.Equals(Consts.FACTOFFICE))
            {
                try
                {
                    String mac = Utils.LeerMACAddress();
                    // Base64 output is plain ASCII, so mac64.Length equals the number of bytes
                    // written and matches ContentLength.
                    String mac64 = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(mac));
                    HttpWebRequest httpWReq =
                    (HttpWebRequest)WebRequest.Create(Consts.URI_APLICATION + "?a=" + mac64);
                    httpWReq.ContentType = Consts.APLICACIONFACTOFFICE;
                    httpWReq.Method = Consts.POST;
                    // HTTP/1.0 with an explicit ContentLength sends the body whole rather than
                    // chunked.
                    httpWReq.ProtocolVersion = HttpVersion.Version10;
                    httpWReq.ContentLength = mac64.Length;
                    Stream newStream = httpWReq.GetRequestStream();
                    newStream.Write(System.Text.Encoding.ASCII.GetBytes(mac64), 0, mac64.Length);
                    newStream.Flush();
                    newStream.Close();

                    WebResponse response = httpWReq.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    String resp = reader.ReadToEnd();
                    // Takes the two characters right after the first "<p>"; if "<p>" is absent,
                    // IndexOf gives -1 and the two characters start at index 2 of the reply. A
                    // reply too short for that throws and lands in the catch.
                    resp = resp.Substring(resp.IndexOf("<p>") + 3, 2);
                    if (resp.Equals("0K"))
                        APLICACION_VALIDA = false;
                }
                catch (Exception e)
                {
                    APLICACION_VALIDA = true;
                }
            }
            return APLICACION_VALIDA;
        }

        /// <summary>
        /// Returns the certificate embedded in the first X509Certificate element, looked up
        /// unprefixed and then with the "ds:" prefix. The element's first child must be its Base64
        /// text; FromBase64String ignores the whitespace of wrapped lines. A missing element throws
        /// Consts.NodeX509CertificateNotExist, and bad Base64 or certificate data propagates as
        /// thrown.
        /// </summary>
        public static X509Certificate2 getCertificado(XmlDocument xmlDoc)
        {
            XmlElement xmlCert = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            X509Certificate2 certificado = null;

            if (xmlCert == null)
            {
                xmlCert = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
            }

            if (xmlCert == null)
            {
                throw new Exception(Consts.NodeX509CertificateNotExist);
            }

            try
            {
                byte[] rawData = Convert.FromBase64String(xmlCert.FirstChild.Value);
                certificado = new X509Certificate2(rawData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return certificado;
        }

        /// <summary>
        /// Builds the issuer chain of the first embedded certificate by repeated BuscarCertificado
        /// lookups until a certificate whose Issuer equals its Subject is reached. The list holds
        /// issuers only: for leaf, intermediate, root it returns intermediate then root, and for a
        /// self-issued leaf it is empty. An issuer missing from the stores throws
        /// Consts.CertificateIsNotTrust. Links are matched by name; no signature is checked here.
        /// </summary>
        public static List<X509Certificate2> GetCertificatesList(XmlDocument xmlDoc)
        {
            List<X509Certificate2> listaCertificados = new List<X509Certificate2>();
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
            X509Certificate2 certificado = new X509Certificate2(certByte);
            // Issuer and Subject are compared as exact strings, so a self-issued certificate ends
            // the walk.
            while (!certificado.Issuer.Equals(certificado.Subject))
            {
                certificado = Utils.BuscarCertificado(certificado);
                if (certificado == null)
                {
                    throw new Exception(Consts.CertificateIsNotTrust);
                }

                // Each issuer is appended before the loop tests whether it is itself the root, so
                // the root ends the list.
                listaCertificados.Add(certificado);
            }

            return listaCertificados;
        }

        /// <summary>
        /// Downloads the CRL from the first distribution point that answers within 25 seconds and
        /// parses, appends it to listaCRL and returns true. This method checks neither the CRL
        /// signature nor the certificate's status. Failing URLs are skipped; when none works, or
        /// the extension is missing or unreadable, it returns false instead of throwing.
        /// </summary>
        public static bool addCRLList(X509Certificate2 certificado, List<X509Crl> listaCRL)
        {
            List<string> urlsCRL = null;
            byte[] bytesCRL = null;
            try
            {
                urlsCRL = getAIACRL(certificado);
                for (int i = 0; i < urlsCRL.Count; i++)
                {
                    try
                    {
                        WebRequest webRequest = WebRequest.Create(urlsCRL.ElementAt(i));
                        webRequest.Timeout = 25000;
                        WebResponse response = webRequest.GetResponse();
                        bytesCRL = Utils.ReadFully(response.GetResponseStream(), 0);

                        X509CrlParser x509CrlParser = new X509CrlParser();
                        X509Crl crl = x509CrlParser.ReadCrl(bytesCRL);
                        // Only the first CRL that parses is added; later distribution points are
                        // not consulted.
                        listaCRL.Add(crl);
                        return true;

                    }
                    catch (Exception)
                    {
                    }
                }

                return false;

            }

            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches one OCSP response for the certificate and appends it to listaOCSP, returning
        /// true only for a Successful response status. The response is stored as received; this
        /// method checks neither its signature nor the certificate status inside it. Returns false
        /// when there is no OCSP address or the status is not Successful; transport or parse
        /// failures throw Consts.ErrorCheckOnLineOCSP.
        /// </summary>
        public static bool addOCSPList(X509Certificate2 certificado, List<OcspResp> listaOCSP)
        {

            // The issuer is looked up before the try blocks, so a store error here reaches the
            // caller as Consts.ErrorCheckCertificate.
            X509Certificate2 certificadoAlmacen = BuscarCertificado(certificado);
            string urlOCSP;
            try
            {
                urlOCSP = Utils.getAIAOCSP(certificado);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // A null or empty address skips the request and ends in the false at the bottom.
            if (urlOCSP != "")
            {
                if (urlOCSP != null)
                {
                    if (certificado == null)
                    {
                        return false;
                    }
                    if (certificado != null)
                    {
                        try
                        {
                            OcspResp ocspResp = null;

                            X509Certificate ocspIssuer = Utils.ReadCertificate(certificadoAlmacen);

                            X509Certificate subjectCert = Utils.ReadCertificate(certificado);

                            // The same SHA-1 certificate ID as in getOCSPStatus, built from the
                            // store issuer and the certificate's serial number.
                            CertificateID certificateID = new CertificateID(CertificateID.HashSha1, ocspIssuer, subjectCert.SerialNumber);
                            try
                            {
                                OcspReqGenerator ocspReqGenerator = new OcspReqGenerator();
                                ocspReqGenerator.AddRequest(certificateID);
                                OcspReq ocspReq = ocspReqGenerator.Generate();
                                byte[] encoded = ocspReq.GetEncoded();
                                Uri uri = new Uri(urlOCSP);
                                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                                httpWebRequest.ContentType = Consts.APLICACIONOCSPREQUEST;
                                httpWebRequest.Method = Consts.POST;
                                Stream requestStream = httpWebRequest.GetRequestStream();
                                requestStream.Write(encoded, 0, encoded.Length);
                                requestStream.Close();
                                WebResponse response = httpWebRequest.GetResponse();
                                Stream responseStream = response.GetResponseStream();
                                MemoryStream memoryStream = new MemoryStream();
                                byte[] buffer = new byte[1024];
                                for (int i = responseStream.Read(buffer, 0, buffer.Length); i > 0; i = responseStream.Read(buffer, 0, buffer.Length))
                                {
                                    memoryStream.Write(buffer, 0, i);
                                }

                                ocspResp = new OcspResp(memoryStream.ToArray());
                                // A refusal status returns false; only exceptions reach the catch
                                // below.
                                if (ocspResp.Status != OcspRespStatus.Successful)
                                {
                                    return false;
                                }
                                listaOCSP.Add(ocspResp);
                                return true;
                            }
                            catch (Exception)
                            {

                                throw new Exception(Consts.ErrorCheckOnLineOCSP);
                            }
                        }
                        catch (Exception ex)
                        {


                            throw ex;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Grades the signature by the richest XAdES form whose elements are present, testing from
        /// the top down: XL, X, C, T, falling back to "XADES-EPES". Each level's check first calls
        /// the one below, so a level is reported only when the lower levels' elements exist too.
        /// Example: a document with the Consts.SignatureTimeStamp and
        /// Consts.CompleteCertificateRefs elements but no Consts.CompleteRevocationRefs fails C and
        /// is reported as "XADES-T". Only element presence is tested, not content.
        /// </summary>
        public static string StructureValidation(XmlDocument xmlDoc)
        {
            try
            {
                // A missing element at one level is signalled by an exception, so each catch moves
                // down one level.
                Utils.ValidationXLStructure(xmlDoc);
                return "XADES-XL";
            }
            catch (Exception)
            {
                try
                {
                    Utils.ValidationXStructure(xmlDoc);
                    return "XADES-X";
                }
                catch (Exception)
                {
                    try
                    {
                        Utils.ValidationCStructure(xmlDoc);
                        return "XADES-C";
                    }
                    catch (Exception)
                    {
                        try
                        {
                            Utils.ValidationTStructure(xmlDoc);
                            return "XADES-T";
                        }
                        catch (Exception)
                        {
                            // Reached whenever no signature timestamp element is found, whatever
                            // other XAdES elements exist.
                            return "XADES-EPES";
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Throws Consts.NodeSignatureTimeStampNotExist unless a signature timestamp element
        /// exists, looked up by the bare name and then with the "xades:" prefix; elements under any
        /// other prefix are not found.
        /// </summary>
        private static void ValidationTStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.SignatureTimeStamp);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.SignatureTimeStamp);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeSignatureTimeStampNotExist);
            }
        }

        /// <summary>
        /// Requires the T-level element plus both complete reference elements, checked in that
        /// order, so the first missing one decides the exception message.
        /// </summary>
        private static void ValidationCStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationTStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CompleteCertificateRefs);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.CompleteCertificateRefs);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCompleteCertificateRefsNotExist);
            }

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CompleteRevocationRefs);
            item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.CompleteRevocationRefs);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCompleteRevocationRefsNotExist);
            }
        }

        /// <summary>
        /// Requires the C-level elements plus either a SigAndRefsTimeStamp or a RefsOnlyTimeStamp
        /// element; only when both are missing does it throw, with the SigAndRefsTimeStamp message.
        /// </summary>
        private static void ValidationXStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationCStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.SigAndRefsTimeStamp);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.SigAndRefsTimeStamp);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            // The refs-only timestamp is looked for only when the combined timestamp is absent.
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.RefsOnlyTimeStamp);
                item = (XmlElement)elementsByTagName.Item(0);
                if (item == null)
                {
                    elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.RefsOnlyTimeStamp);
                    item = (XmlElement)elementsByTagName.Item(0);
                }

                if (item == null)
                {
                    throw new Exception(Consts.NodeSigAndRefsTimeStampNotExist);
                }
            }
        }

        /// <summary>
        /// Requires the X-level elements plus both the certificate values and the revocation values
        /// elements, each looked up unprefixed and then with "xades:".
        /// </summary>
        private static void ValidationXLStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationXStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CertificateValues);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.CertificateValues);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCertificateValuesNotExist);
            }

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.RevocationValues);
            item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.RevocationValues);
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeRevocationValuesNotExist);
            }
        }
    }
}
