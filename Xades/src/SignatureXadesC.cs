using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Ocsp;

namespace Xades
{
    /// <summary>
    /// Builds an XAdES-C signature by adding complete certificate and revocation references to an
    /// XAdES-T signature, and keeps the collected lists for higher levels.
    /// </summary>
    internal class SignatureXadesC
    {
        public bool Correcto { get; set; }
        /// <summary>
        /// These lists stay empty when construction fails, so callers should check the flag before
        /// reading them.
        /// </summary>
        private List<X509Certificate2> listaCertificados = new List<X509Certificate2>();
        private List<X509Crl> listaCRL = new List<X509Crl>();
        private List<OcspResp> listaOCSP = new List<OcspResp>();

        /// <summary>
        ///     Generates an XadesC sign on the received xml
        /// </summary>
        /// <param name="xmlDoc">XML Document to be signed</param>
        /// <param name="uriDoc">Location of the document to be signed in the xml</param>
        /// <param name="role">Role of the person who sign the document</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        /// <param name="detached">true - signature is detached. false - signature is enveloped</param>
        /// <param name="aplicacion">Application that signs</param>
        public SignatureXadesC(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string aplicacion)
        {
            try
            {
                var xades = new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, detached, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }

                // Certificate references must be built first, because the revocation references
                // are looked up for the certificates collected here.
                var ccr = new CompleteCertificateRefs(xmlDoc);
                listaCertificados = ccr.GetCertificatesList();

                var crr = new CompleteRevocationRefs(xmlDoc, listaCertificados);
                listaCRL = crr.GetCRLList();
                listaOCSP = crr.GetOCSPList();

                Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Generates an XadesC sign on the received xml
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
        public SignatureXadesC(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, X509Certificate2 certificado, string aplicacion)
        {
            try
            {
                // Same sequence as the first constructor, with a certificate that is passed in.
                var xades = new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, detached, certificado, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }

                var ccr = new CompleteCertificateRefs(xmlDoc);
                listaCertificados = ccr.GetCertificatesList();

                var crr = new CompleteRevocationRefs(xmlDoc, listaCertificados);
                listaCRL = crr.GetCRLList();
                listaOCSP = crr.GetOCSPList();

                Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Generates an XadesC sign on the received xml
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
        public SignatureXadesC(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            try
            {
                // Same sequence as the first constructor, with the certificate loaded from a file
                // path.
                var xades = new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, detached, uriCertificate, passwordCertificate, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }

                var ccr = new CompleteCertificateRefs(xmlDoc);
                listaCertificados = ccr.GetCertificatesList();

                var crr = new CompleteRevocationRefs(xmlDoc, listaCertificados);
                listaCRL = crr.GetCRLList();
                listaOCSP = crr.GetOCSPList();

                Correcto = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Method to get the list of certificates used on the XadesC created
        /// </summary>
        /// <returns>List of certificates used on the XadesC created</returns>
        public List<X509Certificate2> GetCertificatesList()
        {
            // Returns the internal list itself, so changes by the caller affect this instance.
            return listaCertificados;
        }

        /// <summary>
        ///     Method to get the list of CRL used on the XadesC created
        /// </summary>
        /// <returns>List of CRL used on the XadesC created</returns>
        public List<X509Crl> GetCRLList()
        {
            return listaCRL;
        }

        /// <summary>
        ///     Method to get the list of OCSP used on the XadesC created
        /// </summary>
        /// <returns>List of OCSP used on the XadesC created</returns>
        public List<OcspResp> GetOCSPList()
        {
            return listaOCSP;
        }
    }
}
