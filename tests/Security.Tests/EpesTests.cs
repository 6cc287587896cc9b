using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Stubs.Services;
using Xades;
using Xunit;

namespace Security.Tests
{
    public class EpesTests
    {
        readonly StandInServer server = StandIns.Server;
        readonly XadesSignature firma = new XadesSignature();

        /// <summary>
        /// Shared check for a signed document. The signature validates, the signing certificate
        /// matches signer by thumbprint, and the ETSI SignerRole reads "emisor". The last child of
        /// SigPolicyHash must also equal the Base64 SHA-1 of server.PolicyFile.
        /// </summary>
        void AssertSignedBy(XmlDocument doc, X509Certificate2 signer)
        {
            firma.OnlySignedValidation(doc);
            Assert.Equal(signer.Thumbprint, firma.ObtenerCertificadoDeFirma(doc).Thumbprint);
            Assert.Equal("emisor", doc.GetElementsByTagName("SignerRole", "http://uri.etsi.org/01903/v1.3.2#")[0].InnerText);
            var policyDigest = doc.GetElementsByTagName("SigPolicyHash")[0].LastChild.InnerText;
            using (var sha1 = SHA1.Create())
            {
                Assert.Equal(Convert.ToBase64String(sha1.ComputeHash(File.ReadAllBytes(server.PolicyFile))), policyDigest);
            }
        }

        [Fact]
        public void XadesEpesSignsWithEachCertificateSource()
        {
            X509Certificate2 signer = server.Ca.Signer;

            // The overload without a certificate asks on the console. WithConsole answers the
            // picker with the number of the line that shows this thumbprint.
            var picked = StandIns.Facturae();
            StandIns.WithConsole(signer.Thumbprint, () => firma.XadesEpes(picked, "emisor", "FactOffice"));
            AssertSignedBy(picked, signer);

            var given = StandIns.Facturae();
            firma.XadesEpes(given, "emisor", signer, "FactOffice");
            AssertSignedBy(given, signer);

            var byName = StandIns.Facturae();
            firma.XadesEpes(byName, "emisor", signer.Subject, "FactOffice");
            AssertSignedBy(byName, signer);

            var fromFile = StandIns.Facturae();
            // The PFX file and its password carry the same key as server.Ca.Signer, so the same
            // thumbprint is expected as in the other three cases.
            firma.XadesEpes(fromFile, "emisor", server.Ca.SignerPfx, StandInCa.PfxPassword, "FactOffice");
            AssertSignedBy(fromFile, signer);
        }

        [Fact]
        public void ARootWithItsOwnAttributesIsSignedAndValidates()
        {
            var doc = StandIns.Facturae();
            // Signing must still produce a document that validates when the root already carries
            // an Id attribute.
            doc.DocumentElement.SetAttribute("Id", "Factura");
            firma.XadesEpes(doc, "emisor", server.Ca.Signer, "FactOffice");
            firma.OnlySignedValidation(doc);
        }

        [Fact]
        public void AnotherApplicationIsRefusedByTheLicenceServerAndNothingIsSigned()
        {
            var doc = StandIns.Facturae();
            // The refused call does not throw; comparing OuterXml shows it left the document
            // untouched. The same call with FactOffice does change the document, so the difference
            // comes from the application name alone.
            string before = doc.OuterXml;
            firma.XadesEpes(doc, "emisor", server.Ca.Signer, "OtraAplicacion");
            Assert.Equal(before, doc.OuterXml);

            firma.XadesEpes(doc, "emisor", server.Ca.Signer, "FactOffice");
            Assert.NotEqual(before, doc.OuterXml);
        }

        [Fact]
        public void ADocumentChangedAfterSigningFailsTheSignatureCheck()
        {
            var doc = StandIns.Facturae();
            firma.XadesEpes(doc, "emisor", server.Ca.Signer, "FactOffice");
            // Changing the total from 121.00 to 1210.00 after signing must make the signature
            // check fail.
            doc.GetElementsByTagName("InvoiceTotal")[0].InnerText = "1210.00";
            Assert.Equal("ErrorCheckSignature", StandIns.Error(() => firma.OnlySignedValidation(doc)));
        }

        [Fact]
        public void NoCertificateEndsInErrorCertificateNull()
        {
            var doc = StandIns.Facturae();
            // A null thumbprint makes the picker answer an empty line, that is, no choice. A
            // subject that matches no certificate gives the same error through the by-name
            // overload.
            StandIns.WithConsole(null, () => Assert.Equal("ErrorCertificateNull", StandIns.Error(() => firma.XadesEpes(doc, "emisor", "FactOffice"))));
            Assert.Equal("ErrorCertificateNull", StandIns.Error(() => firma.XadesEpes(doc, "emisor", "CN=Nadie, O=Ninguna, C=ES", "FactOffice")));
        }

        [Fact]
        public void AnUnreachablePolicyServerEndsInErrorCheckPolicy()
        {
            var doc = StandIns.Facturae();
            X509Certificate2 signer = server.Ca.Signer;
            WebRequest.DefaultWebProxy = new WebProxy("http://localhost:" + StandIns.FreePort());
            try
            {
                Assert.Equal("ErrorCheckPolicy", StandIns.Error(() => firma.XadesEpes(doc, "emisor", signer, "FactOffice")));
            }
            finally
            {
                WebRequest.DefaultWebProxy = StandIns.Proxy;
            }
        }
    }
}
