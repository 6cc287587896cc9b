/*
 * Produces the extended signature level. It first runs the whole SignatureXadesC process on the
 * document, then adds a SigAndRefsTimeStamp from the same TSA using the same credentials. The
 * three constructors differ only in how the signing certificate is passed to SignatureXadesC. On
 * success, the certificate, CRL and OCSP lists gathered by that step are kept and exposed through
 * the getters.
 */
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System;

namespace Xades
{
    class SignatureXadesX
    {
        /// <summary>
        /// False when SignatureXadesC reports failure, in which case no time stamp is requested and
        /// the lists stay empty. True only after the time stamp has been added.
        /// </summary>
        public Boolean Correcto { get; set; }

        private List<X509Certificate2> listaCertificados = new List<X509Certificate2>();
        private List<Org.BouncyCastle.X509.X509Crl> listaCRL = new List<Org.BouncyCastle.X509.X509Crl>();
        private List<Org.BouncyCastle.Ocsp.OcspResp> listaOCSP = new List<Org.BouncyCastle.Ocsp.OcspResp>();

        public SignatureXadesX(XmlDocument xmlDoc, String uriDoc, String role, String urlTSA, String user, String password,Boolean detached, String aplicacion)
        {
            try
            {
                // The time stamp below is added to the same xmlDoc only after this call has
                // modified it and reported success.
                SignatureXadesC firmaC = new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password,detached,aplicacion);
                if (!firmaC.Correcto)
                {
                    Correcto = false;
                    return;
                }
                // The lists are kept exactly as returned by firmaC's getters.
                listaCertificados = firmaC.GetCertificatesList();
                listaCRL = firmaC.GetCRLList();
                listaOCSP = firmaC.GetOCSPList();

                new SigAndRefsTimeStamp(xmlDoc, urlTSA, user, password);
                Correcto = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public SignatureXadesX(XmlDocument xmlDoc, String uriDoc, String role, String urlTSA, String user, String password, Boolean detached, X509Certificate2 certificado, String aplicacion)
        {
            try {
                // Same sequence as the first constructor, with the certificate supplied directly.
                SignatureXadesC firmaC = new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password, detached, certificado, aplicacion);
                if (!firmaC.Correcto)
                {
                    Correcto = false;
                    return;
                }
                listaCertificados = firmaC.GetCertificatesList();
                listaCRL = firmaC.GetCRLList();
                listaOCSP = firmaC.GetOCSPList();

                new SigAndRefsTimeStamp(xmlDoc, urlTSA, user, password);
                Correcto = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public SignatureXadesX(XmlDocument xmlDoc, String uriDoc, String role, String urlTSA, String user, String password, Boolean detached, String uriCertificate, String passwordCertificate, String aplicacion)
        {
            try
            {
                // Same sequence again, with the certificate given by location and password.
                SignatureXadesC firmaC = new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password,detached,uriCertificate,passwordCertificate,aplicacion);

                if (!firmaC.Correcto)
                {
                    Correcto = false;
                    return;
                }
                listaCertificados = firmaC.GetCertificatesList();
                listaCRL = firmaC.GetCRLList();
                listaOCSP = firmaC.GetOCSPList();

                new SigAndRefsTimeStamp(xmlDoc, urlTSA, user, password);
                Correcto = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //Devuelve lista de certificados
        public List<X509Certificate2> GetCertificatesList()
        {
            // Each getter returns the stored list as received from SignatureXadesC, or the empty
            // list from the field initializer when that step failed.
            return listaCertificados;
        }

        //Devuelve lista de CRL
        public List<Org.BouncyCastle.X509.X509Crl> GetCRLList()
        {
            return listaCRL;
        }

        //Devuelve lista de OCSP
        public List<Org.BouncyCastle.Ocsp.OcspResp> GetOCSPList()
        {
            return listaOCSP;
        }
    }
}
