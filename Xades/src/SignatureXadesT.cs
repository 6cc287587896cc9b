using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Xades
{
    /// <summary>
    /// Builds an XAdES-T signature: an EPES signature followed by unsigned properties holding a
    /// signature timestamp.
    /// </summary>
    internal class SignatureXadesT
    {
        /// <summary>
        /// Left false when the inner signature fails or when the error caught below is swallowed.
        /// </summary>
        public bool Correcto { get; set; }

        /// <summary>
        ///     Generates an XadesT sign on the received xml
        /// </summary>
        /// <param name="xmlDoc">XML Document to be signed</param>
        /// <param name="uriDoc">Location of the document to be signed in the xml</param>
        /// <param name="role">Role of the person who sign the document</param>
        /// <param name="urlTSA">URL of the time stamp authority</param>
        /// <param name="user">If TSA is restricted, you must write the user</param>
        /// <param name="password">If TSA is restricted, you must write the password</param>
        /// <param name="detached">true - signature is detached. false - signature is enveloped</param>
        /// <param name="aplicacion">Application that signs</param>
        public SignatureXadesT(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string aplicacion)
        {
            try
            {
                var xades = new SignatureXadesEpes(xmlDoc, uriDoc, role, detached, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }
                // The unsigned properties container must exist before the timestamp is appended to
                // it.
                new UnsignedProperties(xmlDoc, urlTSA);
                new SignatureTimeStamp(xmlDoc, urlTSA, user, password);

                Correcto = true;
            }
            catch (Exception ex)
            {
                // This specific error ends the call silently with the flag still false. Every
                // other error is rethrown with a reset stack trace.
                if (ex.Message.Equals(Consts.ErrorNotIsFactOffice))
                {
                    return;
                }
                throw ex;
            }
        }

        /// <summary>
        ///     Generates an XadesT sign on the received xml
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
        public SignatureXadesT(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            try
            {
                // Same sequence as the first constructor, with the certificate loaded from a file
                // path.
                var xades = new SignatureXadesEpes(xmlDoc, uriDoc, role, detached, uriCertificate, passwordCertificate, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }
                new UnsignedProperties(xmlDoc, urlTSA);
                new SignatureTimeStamp(xmlDoc, urlTSA, user, password);

                Correcto = true;
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals(Consts.ErrorNotIsFactOffice))
                {
                    return;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Generates an XadesT sign on the received xml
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
        public SignatureXadesT(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, Boolean detached, X509Certificate2 certificado, string aplicacion)
        {
            try
            {
                // Same sequence as the first constructor, with a certificate that is passed in.
                var xades = new SignatureXadesEpes(xmlDoc, uriDoc, role, detached, certificado, aplicacion);
                if (!xades.Correcto)
                {
                    Correcto = false;
                    return;
                }
                new UnsignedProperties(xmlDoc, urlTSA);
                new SignatureTimeStamp(xmlDoc, urlTSA, user, password);

                Correcto = true;
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals(Consts.ErrorNotIsFactOffice))
                {
                    return;
                }
                throw ex;
            }
        }
    }
}
