/*
 * Signs XML documents at a chosen XAdES level, checks existing signatures and reads details back
 * out of a signed document. Each public signing overload picks a level (EPES, T, C, X or XL), an
 * enveloped or detached form and a certificate source: none passed, an X509Certificate2, a
 * distinguished name looked up through Utils, or a file path with a password. It then constructs
 * the matching Signature* object with xmlDoc, or throws where the certificate is checked and found
 * null. The new object is discarded, so any effect on the document comes from that constructor.
 * The reading methods each fetch their data from the document again through Utils or XML lookups.
 * The class holds no fields, so calls share no state and need no order.
 */
using System;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Crypto.IO;
using System.IO;
using System.Net;
using System.Management;


namespace Xades
{
   /// <summary>
   /// Stateless facade over the Signature* classes. Overloads with the same name differ only in
   /// certificate source, TSA credentials and, in a few cases, the position of the XmlDocument
   /// parameter.
   /// </summary>
   public class XadesSignature
    {
        #region metodos de firmar
        //firma epes
        public void XadesEpes(XmlDocument xmlDoc, string role,string aplicaion)
        {
            // An empty uriDoc with false as the detached flag gives the enveloped form. No
            // certificate is passed here, so obtaining one is left to SignatureXadesEpes.
            new SignatureXadesEpes(xmlDoc, "", role, false, aplicaion);
        }

        public void XadesEpes(XmlDocument xmlDoc, string role, X509Certificate2 certificado, string aplicacion)
        {
            // The certificate is checked before anything is built. A null certificate throws a
            // plain Exception carrying Consts.ErrorCertificateNull, and the document is not handed
            // to SignatureXadesEpes.
            if (certificado != null)
                new SignatureXadesEpes(xmlDoc, "", role, false, certificado, aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesEpes(XmlDocument xmlDoc, string role, string dnCertificate, string aplicacion)
        {

            // Utils.BuscarCertificadoPorDN may return null when no certificate matches the DN.
            // That case falls into the same null check and exception as a null certificate
            // argument.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificate);



            if (certificado != null)
                new SignatureXadesEpes(xmlDoc, "", role, false, certificado, aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesEpes(XmlDocument xmlDoc, string role, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            // Path and password go to SignatureXadesEpes unchanged. No null check is made here, so
            // any failure to open the file surfaces from that constructor.
            new SignatureXadesEpes(xmlDoc, "", role, false, uriCertificate, passwordCertificate, aplicacion); //firma enveloped
        }

        public void XadesEpesDetached(string uriDoc, XmlDocument xmlDoc, string role, string aplicacion)
        {
            // Detached form: uriDoc names the signed content and the flag is true, while xmlDoc is
            // still passed.
            new SignatureXadesEpes(xmlDoc, uriDoc, role, true, aplicacion);
        }

        public void XadesEpesDetached(string uriDoc, XmlDocument xmlDoc, string role, X509Certificate2 certificado, string aplicacion)
        {
            // Same null guard as the enveloped overload taking a certificate.
            if (certificado != null)
                new SignatureXadesEpes(xmlDoc, uriDoc, role, true, certificado, aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesEpesDetached(string uriDoc, XmlDocument xmlDoc, string role, string dnCertificate, string aplicacion)
        {
            // The DN lookup result is guarded the same way as in the enveloped DN overload.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificate);
            if (certificado != null)
                new SignatureXadesEpes(xmlDoc, uriDoc, role, true, certificado, aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesEpesDetached(string uriDoc, XmlDocument xmlDoc, string role, string uriCertificate, string passwordCerificate, string aplicacion)
        {
            // Path and password are forwarded without a check, as in the enveloped file-based
            // overload.
            new SignatureXadesEpes(xmlDoc, uriDoc, role, true, uriCertificate, passwordCerificate, aplicacion);
        }

        //firma XadesT
        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA,string aplicacion)
        {
            // The two nulls are the TSA user and password passed to SignatureXadesT. The overloads
            // with user and password fill these slots instead.
            new SignatureXadesT(xmlDoc, "", role, urlTSA, null, null, false,aplicacion);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            // Unlike the EPES overload taking a certificate, there is no null check here. A null
            // certificado reaches SignatureXadesT as is.
            new SignatureXadesT(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // The DN is resolved first, and a null result throws before any time stamp work is
            // started.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesT(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        /// <summary>
        /// role comes first and xmlDoc fifth. This separates the signature from the (xmlDoc, role,
        /// urlTSA, user, password, aplicacion) overload, which has the same six parameter types in
        /// another order.
        /// </summary>
        public void XadesT(string role, string urlTSA, string uriCertificate, string passwordCertificate, XmlDocument xmlDoc, string aplicacion)
        {
            new SignatureXadesT(xmlDoc, "", role, urlTSA, null, null, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            // TSA credentials are forwarded as given. Null values here behave like the overload
            // without them.
            new SignatureXadesT(xmlDoc, "", role, urlTSA, user, password, false,aplicacion);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            // Credentials and certificate are forwarded together, with no null check on the
            // certificate.
            new SignatureXadesT(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // The lookup result is guarded before the credentialed TSA call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesT(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesT(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            // This form combines TSA credentials with a certificate file and its password, all
            // forwarded unchanged.
            new SignatureXadesT(xmlDoc, "", role, urlTSA, user, password, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            // Detached XAdES-T without TSA credentials, so both credential slots are null.
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, null, null, true,aplicacion);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before SignatureXadesT is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
            
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            // A file-based certificate is used with no TSA credentials.
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, null, null, true, uriCertificate, passwordCertificate,aplicacion);
        }

        /// <summary>
        /// xmlDoc comes before uriDoc here, unlike the other detached overloads. The
        /// path-and-password overload above has the same seven string and XmlDocument types, so
        /// only this swapped order tells the two apart.
        /// </summary>
        public void XadesTDetached(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, true,aplicacion);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            // Credentials and certificate are forwarded together for the detached form.
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // A null lookup result throws before the detached, credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesTDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            // This is the widest detached XAdES-T form, with TSA credentials plus a certificate
            // file and its password.
            new SignatureXadesT(xmlDoc, uriDoc, role, urlTSA, user, password, true, uriCertificate, passwordCertificate,aplicacion);
        }

        //firma XadesC
        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            // The XAdES-C overloads mirror the XAdES-T set one for one, with the same argument
            // layout, passed to SignatureXadesC.
            new SignatureXadesC(xmlDoc, "", role, urlTSA, null, null, false,aplicacion);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before SignatureXadesC is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesC(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        /// <summary>
        /// Same role-first order as the matching XadesT overload, for the same reason of telling
        /// apart six-parameter signatures.
        /// </summary>
        public void XadesC(string role, string urlTSA, string uriCertificate, string passwordCertificate, XmlDocument xmlDoc, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, "", role, urlTSA, null, null, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, "", role, urlTSA, user, password, false,aplicacion);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // The lookup result is guarded before the credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesC(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);

            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesC(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, "", role, urlTSA, user, password, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, null, null, true,aplicacion);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before the detached SignatureXadesC is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
            
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, null, null, true, uriCertificate, passwordCertificate,aplicacion);
        }

        /// <summary>
        /// xmlDoc comes before uriDoc to tell this overload apart from the seven-parameter
        /// path-and-password overload above.
        /// </summary>
        public void XadesCDetached(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password, true,aplicacion);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // A null lookup result throws before the detached, credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesCDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesC(xmlDoc, uriDoc, role, urlTSA, user, password, true, uriCertificate, passwordCertificate,aplicacion);
        }

        //firma XadesX
        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA,string aplicacion)
        {
            // The XAdES-X overloads follow the same pattern and argument layout, passed to
            // SignatureXadesX.
            new SignatureXadesX(xmlDoc, "", role, urlTSA, null, null, false,aplicacion);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before SignatureXadesX is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesX(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        /// <summary>
        /// Role-first order, as in the matching XadesT and XadesC overloads.
        /// </summary>
        public void XadesX(string role, string urlTSA, string uriCertificate, string passwordCertificate, XmlDocument xmlDoc, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, "", role, urlTSA, null, null, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, "", role, urlTSA, user, password, false,aplicacion);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // The lookup result is guarded before the credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesX(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesX(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, "", role, urlTSA, user, password, false, uriCertificate, passwordCertificate,aplicacion);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, null, null, true,aplicacion);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before the detached SignatureXadesX is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, null, null, true, uriCertificate, passwordCertificate,aplicacion);
        }

        /// <summary>
        /// Swapped xmlDoc and uriDoc order keeps this overload apart from the seven-parameter
        /// path-and-password overload.
        /// </summary>
        public void XadesXDetached(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, true,aplicacion);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // A null lookup result throws before the detached, credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesXDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificate, string aplicacion)
        {
            new SignatureXadesX(xmlDoc, uriDoc, role, urlTSA, user, password, true, uriCertificate, passwordCertificate,aplicacion);
        }

        //firma XadesXL
        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            // The XAdES-XL overloads follow the same pattern, passed to SignatureXadesXL.
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, null, null, false,aplicacion);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before SignatureXadesXL is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesXL(xmlDoc, "", role, urlTSA, null, null, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        /// <summary>
        /// Role-first order, as in the other levels, to separate same-typed six-parameter
        /// overloads.
        /// </summary>
        public void XadesXL(string role, string urlTSA, string uriCertificate, string passwordCertificte, XmlDocument xmlDoc, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, null, null, false, uriCertificate, passwordCertificte,aplicacion);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, user, password, false,aplicacion);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // The lookup result is guarded before the credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesXL(xmlDoc, "", role, urlTSA, user, password, false, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesXL(XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificate, string passwordCertificte, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, "", role, urlTSA, user, password, false, uriCertificate, passwordCertificte,aplicacion);
        }

        //Firma XadesXLDetached
        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string aplicacion)
        {
            // Detached XAdES-XL without TSA credentials.
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, null, null, true,aplicacion);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string dnCertificado, string aplicacion)
        {

            // A null DN lookup result throws before the detached SignatureXadesXL is built.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, null, null, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string uriCertificado, string passwordCertificado, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, null, null, true, uriCertificado, passwordCertificado,aplicacion);
        }

        /// <summary>
        /// Swapped xmlDoc and uriDoc order, for the same overload-resolution reason as the other
        /// levels.
        /// </summary>
        public void XadesXLDetached(XmlDocument xmlDoc, string uriDoc, string role, string urlTSA, string user, string password, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, user, password, true,aplicacion);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, X509Certificate2 certificado, string aplicacion)
        {
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string dnCertificado, string aplicacion)
        {

            // A null lookup result throws before the detached, credentialed call is made.
            X509Certificate2 certificado = GetCertificadoPorDn(dnCertificado);

            if (certificado != null)
                new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, user, password, true, certificado,aplicacion);
            else throw new Exception(Consts.ErrorCertificateNull);
        }

        public void XadesXLDetached(string uriDoc, XmlDocument xmlDoc, string role, string urlTSA, string user, string password, string uriCertificado,
            string passwordCertificado, string aplicacion)
        {
            // This is the widest detached XAdES-XL form, with every option forwarded unchanged.
            new SignatureXadesXL(xmlDoc, uriDoc, role, urlTSA, user, password, true, uriCertificado, passwordCertificado,aplicacion);
        }
        #endregion

        //firma otras
        private void ExtendSignature(XmlDocument xmlDoc)
        {
            // Uses the parameterless SignatureXadesXL constructor, then passes xmlDoc to its
            // ExtendSignature method. Here the work happens in that method rather than in the
            // constructor.
            SignatureXadesXL signatureXadesXL = new SignatureXadesXL();
            signatureXadesXL.ExtendSignature(xmlDoc);
        }

        //validación
        public void XadesValidation(XmlDocument xmlDoc, bool detached)
        {
            // The validator object is discarded, so the outcome of validation is only what its
            // constructor does to or throws for the document.
            new SignatureValidation(xmlDoc, detached);
        }
        private X509Certificate2 SelectCertificate()
        {
            // Certificate selection is entirely left to Utils.GetCertificate.
            return Utils.GetCertificate();
        }

        private X509Certificate2 GetCertificadoPorDn(string dn)
        {
            // May return null. Every signing overload that calls this checks for null before using
            // the result.
            return Utils.BuscarCertificadoPorDN(dn);

        }

        private string GetDNCertificate(X509Certificate2 certificate)
        {

            // A null certificate raises the same exception message the signing overloads use.
            if (certificate == null)
                throw new Exception(Consts.ErrorCertificateNull);

            return certificate.Subject;
        }

        private void saveDN(string path, string dn)
        {
            // StreamWriter(path) replaces any existing file. The DN is written with no trailing
            // newline.
            using (StreamWriter outfile = new StreamWriter(path))
            {
                outfile.Write(dn);
            }
        }

        private void saveDN(string path, X509Certificate2 certificate)
        {
            // Same overwrite behaviour, writing the certificate's Subject. A null certificate
            // fails when Subject is read.
            using (StreamWriter outfile = new StreamWriter(path))
            {
                outfile.Write(certificate.Subject);
            }

        }

        private string obtenerFechaTSP(XmlDocument xmlDocument)
        {
            
            
            // GetElementsByTagName matches the qualified name, so an element written as
            // "xades:..." is not found by the bare name. The prefixed name is tried as a fallback.
            // Only the first match is used.
            XmlElement encapsulatedTSPElement = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.EncapsulatedTimeStamp).Item(0);

            if (encapsulatedTSPElement == null)
            {
               encapsulatedTSPElement = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("xades:"+Consts.EncapsulatedTimeStamp).Item(0);
            }

            if (encapsulatedTSPElement != null)
            {
                // The element text is base64-decoded, parsed as CMS signed data and wrapped as a
                // time stamp token. Text that is not valid base64 throws FormatException.
                TimeStampToken timeStampToken = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(encapsulatedTSPElement.InnerText)));
                DateTime dtParsed = timeStampToken.TimeStampInfo.GenTime;
                // GenTime is formatted to whole seconds with no fractional part and no time-zone
                // designator.
                string str = dtParsed.ToString("yyyy-MM-ddTHH:mm:ss");
                return str;
            }

            // An empty string means no encapsulated time stamp was found under either name.
            return string.Empty;
        }

        //validacion
        public void OnlySignedValidation(XmlDocument xmlDocument)
        {
            SignedXml signedXml = new SignedXml(xmlDocument);
           
            // Same bare-then-prefixed lookup, here with "ds:". Only the first Signature element in
            // the document is checked.
            XmlElement nodeSignature = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.Signature).Item(0);

            if (nodeSignature == null)
            {
                nodeSignature = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("ds:" + Consts.Signature).Item(0);
            }

            if (nodeSignature == null)
            {
                // A document with no signature element fails here rather than in SignedXml.
                throw new Exception(Consts.ErrorSignNotExist);
            }

            signedXml.LoadXml(nodeSignature);
            // CheckSignature() with no argument verifies against the key carried in the
            // signature's own KeyInfo. It checks the cryptographic signature only, not the
            // certificate's trust or revocation.
            if (!signedXml.CheckSignature())
            {
                throw new Exception(Consts.ErrorCheckSignature);
            }
        }

        public X509Certificate2 ObtenerCertificadoDeFirma(XmlDocument xmlDocument)
        {
            // The signer certificate is extracted by Utils; every reader method below goes through
            // this path.
            return Utils.getCertificado(xmlDocument);
        }


        /// <summary>
        /// Returns the CN part of the signer's Subject name, up to the next comma or the end, for
        /// example "CN=Example Signer". If Subject has no "CN", IndexOf returns -1 and Substring
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string ObtenerDatosFirmante(XmlDocument xmlDocument)
        {
            X509Certificate2 cert = Utils.getCertificado(xmlDocument);
            string sujeto = cert.Subject.Substring(cert.Subject.IndexOf("CN"));
            // The comma is searched only in the text from "CN" onward, so a CN that is the last
            // attribute has no comma and is returned whole.
            int indice = sujeto.IndexOf(",");
            return indice < 0 ? sujeto : sujeto.Substring(0, indice);
        }

        /// <summary>
        /// Same extraction as above but applied to the Issuer name, with the same exception when
        /// there is no CN.
        /// </summary>
        public string ObtenerDatosEmisor(XmlDocument xmlDocument)
        {
            X509Certificate2 cert = Utils.getCertificado(xmlDocument);

            string sujeto = cert.Issuer.Substring(cert.Issuer.IndexOf("CN"));
            // The same comma rule is applied to the Issuer text.
            int indice = sujeto.IndexOf(",");

            return indice < 0 ? sujeto : sujeto.Substring(0, indice);
        }

        public string ObtenerEstadoCertificado(XmlDocument xmlDocument)
        {
            try
            {
                // Any exception from validation becomes the return value as its message. Success
                // returns Consts.CertificadoOK, so callers must compare strings to tell the two
                // apart.
                Utils.ValidarCertificado(Utils.getCertificado(xmlDocument), xmlDocument);
                return Consts.CertificadoOK;
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }

        public void MostrarCertifiacdo(XmlDocument xmlDocument)
        {
            X509Certificate2 certificado = this.ObtenerCertificadoDeFirma(xmlDocument);
            // X509Certificate2UI.DisplayCertificate opens a modal certificate dialog, so this
            // method needs an interactive desktop session.
            if (certificado != null)
            {
                X509Certificate2UI.DisplayCertificate(certificado);
            }
        }

        public string ObtenerTipoFirma(XmlDocument xmlDocument)
        {
            return Utils.StructureValidation(xmlDocument);
        }

        public TimeStampToken obtenerTimeStampToken(XmlDocument xmlDocument)
        {
            // Same lookup as obtenerFechaTSP, but returns the parsed token itself. It returns null
            // rather than an empty value when no element is found.
            XmlElement xadesTSPElement = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName(Consts.EncapsulatedTimeStamp).Item(0);

            if (xadesTSPElement == null)
            {
                xadesTSPElement = (XmlElement)xmlDocument.DocumentElement.GetElementsByTagName("xades:" + Consts.EncapsulatedTimeStamp).Item(0);
            }

            if (xadesTSPElement != null)
            {
                TimeStampToken tsp = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(xadesTSPElement.InnerText)));
                return tsp;
            }
            return null;
        }

        public string obtenerOCSP(XmlDocument xmlDocument)
        {
            X509Certificate2 cert = ObtenerCertificadoDeFirma(xmlDocument);
            // The OCSP address read from the certificate's Authority Information Access is
            // produced by Utils.getAIAOCSP. It can be passed as serviceAddr to obtenerEstadoOCSP.
            return Utils.getAIAOCSP(cert);
        }

        public static X509Certificate2 getIssuerX509(X509Certificate2 cert)
        {
            // Looks in the CurrentUser intermediate store first, then the CurrentUser Root store.
            // OpenExistingOnly makes Open throw if a store is missing. validOnly false lets
            // expired or untrusted certificates match. The first match by subject DN is returned.
            X509Store store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, cert.IssuerName.Name, false);
            store.Close();

            if (col.Count > 0)
            {
                return col[0];
            }
            else
            {
                store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                col = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, cert.IssuerName.Name, false);
                store.Close();
                if (col.Count == 0)
                {//certificado incompleto
                    // No issuer in either store gives null. obtenerEstadoOCSP passes this result
                    // straight to Utils.ReadCertificate.
                    return null;
                }
                else
                {
                    return col[0];
                }
            }
        }

        public string obtenerEstadoOCSP(XmlDocument xmlDocument, string serviceAddr)
        {
            X509Certificate2 cert = ObtenerCertificadoDeFirma(xmlDocument);
            X509Certificate2 issuer = getIssuerX509(cert);


            // Both certificates are converted to BouncyCastle form because the OCSP classes below
            // only accept that type.
            Org.BouncyCastle.X509.X509Certificate issuerCert = Utils.ReadCertificate(issuer);
            Org.BouncyCastle.X509.X509Certificate certificate = Utils.ReadCertificate(cert);
            // Every branch of the switch below overwrites this value, except a successful response
            // whose status is neither good, Revoked nor Unknown.
            string strResult = "unknown";
            // The ID is made of SHA-1 hashes of the issuer's name and key plus the certificate
            // serial. The same object is later compared with the ID the responder echoes back.
            Org.BouncyCastle.Ocsp.CertificateID id =
                new Org.BouncyCastle.Ocsp.CertificateID(Org.BouncyCastle.Ocsp.CertificateID.HashSha1,
                issuerCert, certificate.SerialNumber);

            OcspReqGenerator gen = new OcspReqGenerator();
            gen.AddRequest(id);
            // The request carries exactly one CertificateID. It is neither signed nor given a
            // nonce extension.
            OcspReq req = gen.Generate();
            byte[] data = req.GetEncoded();

            Uri uri = new Uri(serviceAddr);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            // The request is sent as an HTTP POST with the DER-encoded request as the body and a
            // content type taken from Consts.
            webRequest.ContentType = Consts.APLICACIONOCSPREQUEST;
            webRequest.Method = Consts.POST;
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(data, 0, data.Length);
            requestStream.Close();

            // GetResponse throws WebException for HTTP error statuses or network failure. Such
            // errors propagate to the caller instead of becoming a result string.
            WebResponse webResponse = webRequest.GetResponse();

            Stream sm = webResponse.GetResponseStream();

            MemoryStream mem = new MemoryStream();
            byte[] buffer = new byte[1024];
            // Copies the response stream in chunks of up to 1024 bytes until Read returns 0, so
            // the whole body is in memory before parsing.
            int read = sm.Read(buffer, 0, buffer.Length);
            while (read > 0)
            {
                mem.Write(buffer, 0, read);
                read = sm.Read(buffer, 0, buffer.Length);
            }
            webResponse.Close();

            byte[] ocspResponse = mem.ToArray();

            // Parsing the bytes as an OCSP response throws if the body is not valid OCSP DER.
            // Status holds the responder's top-level status code.
            OcspResp ocspResp = new OcspResp(ocspResponse);
            switch (ocspResp.Status)
            {
                case OCSPRespGenerator.InternalError:
                    strResult = "An internal error occured in the OCSP Server!";
                    break;
                case OCSPRespGenerator.MalformedRequest:
                    strResult = "Your request did not fit the RFC 2560 syntax!";
                    break;
                case OCSPRespGenerator.SigRequired:
                    strResult = "Your request was not signed!";
                    break;
                case OCSPRespGenerator.TryLater:
                    strResult = "The server was too busy to answer you!";
                    break;
                case OCSPRespGenerator.Unauthorized:
                    strResult = "The server could not authenticate you!";
                    break;
                case OCSPRespGenerator.Successful:
                    // A successful status carries a basic response. Its signature is checked
                    // before any certificate status in it is used.
                    Org.BouncyCastle.Ocsp.BasicOcspResp o = (Org.BouncyCastle.Ocsp.BasicOcspResp)ocspResp.GetResponseObject();

                    if (!VerificarFirmaOcsp(o, issuerCert))
                    {
                        // An unverifiable response gives this message rather than any certificate
                        // status.
                        strResult = "The OCSP response signature could not be verified!";
                        break;
                    }

                    SingleResp[] responses = o.Responses;

                    // Only the first single response is read, matching the single ID sent. An
                    // empty Responses array would throw IndexOutOfRangeException.
                    Org.BouncyCastle.Ocsp.CertificateID ocspCertificateId = responses[0].GetCertID();

                    object status = responses[0].GetCertStatus();

                    // BouncyCastle reports a good certificate as a null status object. The echoed
                    // ID is compared with the one sent only in this good case.
                    if (status == null)
                    {
                        if (!id.Equals(ocspCertificateId))
                        {
                             strResult = "Resp:OK - Certificate: Different CertificateID !!!";
                        }
                        else
                            strResult = "Resp:OK - Certificate: GOOD";
                    }
                    else
                    {
                        // Revoked and Unknown are tested separately. Any other status type leaves
                        // the initial "unknown" in place.
                        if (status is Org.BouncyCastle.Ocsp.RevokedStatus)
                            strResult = "Resp:OK - Certificate: Revoked";

                        if (status is Org.BouncyCastle.Ocsp.UnknownStatus)
                            strResult = "Resp:OK - Certificate: Unknown";

                    }
                    

                    break;
                default:
                    strResult = "Unknown OCSPResponse status code!";
                    break;
            }
            return strResult;

        }

        private static bool VerificarFirmaOcsp(Org.BouncyCastle.Ocsp.BasicOcspResp resp, Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            try
            {
                // First tries the issuer's own key, covering responses signed directly by the
                // issuing CA. Any exception is swallowed so the delegated-responder path can still
                // be tried.
                if (resp.Verify(issuerCert.GetPublicKey()))
                    return true;
            }
            catch (Exception) { }

            // Otherwise the response must be signed by a certificate it embeds. With no embedded
            // certificates, verification fails.
            Org.BouncyCastle.X509.X509Certificate[] certs = resp.GetCerts();
            if (certs == null)
                return false;

            foreach (Org.BouncyCastle.X509.X509Certificate responder in certs)
            {
                try
                {
                    // A delegated responder must be signed by the issuer and valid at the
                    // response's ProducedAt time. If either check throws, the catch moves on to
                    // the next certificate.
                    responder.Verify(issuerCert.GetPublicKey());
                    responder.CheckValidity(resp.ProducedAt);
                    var eku = responder.GetExtendedKeyUsage();
                    // The responder must also list the OCSP-signing extended key usage, compared
                    // by OID string. Certificates lacking it are skipped, not accepted.
                    if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id))
                        continue;
                    if (resp.Verify(responder.GetPublicKey()))
                        return true;
                }
                catch (Exception) { }
            }
            // Reached when neither the issuer key nor any qualifying embedded responder verifies
            // the response.
            return false;
        }
        #region xades
        /// <summary>
        /// Private EPES variant that passes entidad and politica to SignatureXadesEpes instead of
        /// aplicacion. It uses the same null-certificate guard as the public overloads.
        /// </summary>
        private void XadesEpes(XmlDocument xmlDoc, string role, X509Certificate2 certificado, string entidad, string politica)
        {
            if (certificado != null)
                new SignatureXadesEpes(xmlDoc, "", role, false, certificado,entidad,politica);
            else throw new Exception(Consts.ErrorCertificateNull);
        }
        #endregion
    }

}
