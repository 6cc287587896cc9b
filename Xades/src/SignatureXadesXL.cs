using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Ocsp;
using System.Linq;

namespace Xades
{
    /// <summary>
    /// Builds an XAdES-XL signature by first producing an XAdES-X signature, then embedding the
    /// certificate values and revocation values collected while it was built.
    /// </summary>
    internal class SignatureXadesXL
    {
        /// <summary>
        /// True only when every step finished; false when the inner signature reported failure, in
        /// which case the document may already be partly modified.
        /// </summary>
        public bool Correcto { get; set; }
        /// <summary>
        /// Filled only by ExtendSignature, which replaces this list with the certificates read from
        /// the existing signature.
        /// </summary>
        private List<X509Certificate2> listaCertificados = new List<X509Certificate2>();
        private List<X509Crl> listaCRL = new List<X509Crl>();
        private List<OcspResp> listaOCSP = new List<OcspResp>();

        public SignatureXadesXL()
        {
        }

        /// <summary>
        ///     Generates an XadesXL sign on the received xml
        /// </summary>
        /// <param name="xmlDoc">XML Document to be signed</param>
        /// <param name="uriDoc">Location of the document to be signed in the xml</param>
        /// <param name="role">Role of the person who sign the document</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        /// <param name="detached">true - signature is detached. false - signature is enveloped</param>
        /// <param name="aplicacion">Application that signs</param>
        public SignatureXadesXL(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string aplicacion)
        {
            try
            {
                // The inner signature must be complete before the values are embedded, because the
                // certificate and revocation lists come from it.
                var x = new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, detached, aplicacion);
                if (!x.Correcto)
                {
                    Correcto = false;
                    return;
                }

                // CertificateValues must precede RevocationValues so the two blocks appear in that
                // order under UnsignedSignatureProperties.
                new CertificateValues(xmlDoc, x.GetCertificatesList());
                new RevocationValues(xmlDoc, x.GetCRLList(), x.GetOCSPList());

                Correcto = true;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }

        /// <summary>
        ///     Generates an XadesXL sign on the received xml
        /// </summary>
        /// <param name="xmlDoc">XML Document to be signed</param>
        /// <param name="uriDoc">Location of the document to be signed in the xml</param>
        /// <param name="role">Role of the person who sign the document</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        /// <param name="detached">true - signature is detached. false - signature is enveloped</param>
        /// <param name="certificado">The certificate to sign the document</param>
        /// <param name="aplicacion">Application that signs</param>
        public SignatureXadesXL(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, bool detached, X509Certificate2 certificado, string aplicacion)
        {
            try
            {
                // Same sequence as the other constructors; only the source of the signing
                // certificate differs.
                var x = new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, detached, certificado, aplicacion);
                if (!x.Correcto)
                {
                    Correcto = false;
                    return;
                }

                new CertificateValues(xmlDoc, x.GetCertificatesList());
                new RevocationValues(xmlDoc, x.GetCRLList(), x.GetOCSPList());

                Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Generates an XadesXL sign on the received xml
        /// </summary>
        /// <param name="xmlDoc">XML Document to be signed</param>
        /// <param name="uriDoc">Location of the document to be signed in the xml</param>
        /// <param name="role">Role of the person who sign the document</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        /// <param name="detached">true - signature is detached. false - signature is enveloped</param>
        /// <param name="uriCertificate">Location of the certificate in the system</param>
        /// <param name="passwordCertificate">Password of the certificate</param>
        /// <param name="aplicacion">Application that signs</param>
        public SignatureXadesXL(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            try
            {
                // Same sequence as the other constructors, with the certificate loaded from a file
                // path and its password.
                var x = new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, detached, uriCertificate, passwordCertificate, aplicacion);
                if (!x.Correcto)
                {
                    Correcto = false;
                    return;
                }

                new CertificateValues(xmlDoc, x.GetCertificatesList());
                new RevocationValues(xmlDoc, x.GetCRLList(), x.GetOCSPList());

                Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Extends an sign of any type into a xades-xl sign
        /// </summary>
        /// <param name="xmlDoc">XML document with signature</param>
        public void ExtendSignature(XmlDocument xmlDoc)
        {
            // Read before the level is detected so the C and X branches can reuse the certificates
            // already referenced in the signature.
            listaCertificados = Utils.GetCertificatesList(xmlDoc);
            try
            {
                // Which elements are added depends on the detected level; each case adds only what
                // is missing up to XL. An unrecognised level matches no case and leaves the
                // document unchanged.
                var tipo = Utils.StructureValidation(xmlDoc);
                // The upgrade path always uses this fixed timestamp authority with no credentials.
                var url = "http://tsa.mad.eadtrust.net:8443/tsa?signerId=1";
                switch (tipo)
                {
                    case "XADES-EPES":
                        // An EPES signature has no unsigned properties yet, so the container must
                        // exist before any timestamp is appended to it.
                        new UnsignedProperties(xmlDoc, url);
                        new SignatureTimeStamp(xmlDoc, url, string.Empty, string.Empty);

                        var ccr = new CompleteCertificateRefs(xmlDoc);
                        // Revocation references are built from the certificates that
                        // CompleteCertificateRefs collected, so this order is required.
                        var crr = new CompleteRevocationRefs(xmlDoc, ccr.GetCertificatesList());

                        // This timestamp covers the signature value, signature timestamp and both
                        // reference blocks, so it must come after all of them.
                        new SigAndRefsTimeStamp(xmlDoc, url, string.Empty, string.Empty);

                        new CertificateValues(xmlDoc, ccr.GetCertificatesList());
                        new RevocationValues(xmlDoc, crr.GetCRLList(), crr.GetOCSPList());

                        break;
                    case "XADES-T":
                        var certRefs = new CompleteCertificateRefs(xmlDoc);
                        var revRefs = new CompleteRevocationRefs(xmlDoc, certRefs.GetCertificatesList());

                        new SigAndRefsTimeStamp(xmlDoc, url, string.Empty, string.Empty);

                        new CertificateValues(xmlDoc, certRefs.GetCertificatesList());
                        new RevocationValues(xmlDoc, revRefs.GetCRLList(), revRefs.GetOCSPList());

                        break;
                    // A C-level signature already holds the references, so only the timestamp and
                    // embedded values are added. The revocation data is fetched again here because
                    // none is kept from the existing references.
                    case "XADES-C":
                        new SigAndRefsTimeStamp(xmlDoc, url, string.Empty, string.Empty);
                        new CertificateValues(xmlDoc, listaCertificados);
                        addOCSPOrCRLList(xmlDoc);
                        new RevocationValues(xmlDoc, listaCRL, listaOCSP);
                        break;
                    // An X-level signature already has its SigAndRefsTimeStamp, so only the values
                    // are embedded.
                    case "XADES-X":
                        new CertificateValues(xmlDoc, listaCertificados);
                        addOCSPOrCRLList(xmlDoc);
                        new RevocationValues(xmlDoc, listaCRL, listaOCSP);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Used to extend a sign, it uses the lists of certificates of the sign to get the OCSP or CRL of each one
        /// </summary>
        /// <param name="xmlDoc">XML document with signature</param>
        private void addOCSPOrCRLList(XmlDocument xmlDoc)
        {
            // The signing certificate is appended to the list taken from the document, so it is
            // checked as well. Calling this twice on one instance would add it twice.
            listaCertificados.Add(Utils.getCertificado(xmlDoc));

            for (var i = 0; i < listaCertificados.Count; i++)
            {
                // OCSP is preferred. A CRL is fetched only when no OCSP response is added for that
                // certificate.
                if (!Utils.addOCSPList(listaCertificados.ElementAt(i), listaOCSP))
                {
                    Utils.addCRLList(listaCertificados.ElementAt(i), listaCRL);
                }
            }
        }
    }
}
