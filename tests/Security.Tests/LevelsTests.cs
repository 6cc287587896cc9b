using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Stubs.Services;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Xades;
using Xunit;

namespace Security.Tests
{
    public class LevelsTests
    {
        readonly StandInServer server = StandIns.Server;
        readonly XadesSignature firma = new XadesSignature();

        /// <summary>
        /// A level name outside the five cases matches nothing and returns the invoice unsigned.
        /// Levels T and above stamp through server.TsaUrl.
        /// </summary>
        XmlDocument Signed(string level, X509Certificate2 certificate)
        {
            var doc = StandIns.Facturae();
            switch (level)
            {
                case "XADES-EPES": firma.XadesEpes(doc, "emisor", certificate, "FactOffice"); break;
                case "XADES-T": firma.XadesT(doc, "emisor", server.TsaUrl, certificate, "FactOffice"); break;
                case "XADES-C": firma.XadesC(doc, "emisor", server.TsaUrl, certificate, "FactOffice"); break;
                case "XADES-X": firma.XadesX(doc, "emisor", server.TsaUrl, certificate, "FactOffice"); break;
                case "XADES-XL": firma.XadesXL(doc, "emisor", server.TsaUrl, certificate, "FactOffice"); break;
            }
            return doc;
        }

        [Theory]
        [InlineData("XADES-EPES")]
        [InlineData("XADES-T")]
        [InlineData("XADES-C")]
        [InlineData("XADES-X")]
        [InlineData("XADES-XL")]
        public void EachLevelSignsIsNamedAndValidates(string level)
        {
            XmlDocument doc = Signed(level, server.Ca.Signer);
            // Round trip: the level that ObtenerTipoFirma names from the signed document must
            // equal the level requested.
            Assert.Equal(level, firma.ObtenerTipoFirma(doc));
            firma.XadesValidation(doc, false);
        }

        [Fact]
        public void TheTsaWithCredentialsStampsOnlyWithTheRightOnes()
        {
            var doc = StandIns.Facturae();
            // The credentialed TSA stamps with TsaUser and TsaPassword. The second call keeps the
            // user but sends the password "otra", which must end in ErrorCheckOnLineTimeStamp.
            firma.XadesT(doc, "emisor", server.TsaWithCredentialsUrl, StandInServer.TsaUser, StandInServer.TsaPassword, server.Ca.Signer, "FactOffice");
            Assert.Equal("XADES-T", firma.ObtenerTipoFirma(doc));
            firma.XadesValidation(doc, false);

            Assert.Equal("ErrorCheckOnLineTimeStamp", StandIns.Error(() =>
                firma.XadesT(StandIns.Facturae(), "emisor", server.TsaWithCredentialsUrl, StandInServer.TsaUser, "otra", server.Ca.Signer, "FactOffice")));
        }

        [Fact]
        public void ATimeStampIsCheckedInUtcAndMustComeFromATrustedAuthority()
        {
            XmlDocument doc = Signed("XADES-T", server.Ca.Signer);
            // TZ is set to a zone behind UTC and the cached zone data is cleared so the runtime
            // reads the zone again; validation must still pass. The finally block restores the
            // earlier value, and a null there removes TZ again.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                firma.XadesValidation(doc, false);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            AsymmetricCipherKeyPair keys = server.Ca.NewKeyPair();
            // A time-stamping certificate that names itself as issuer and is signed with its own
            // new key, not by the CA. Its extended key usage is marked critical.
            X509Certificate tsa = StandIns.Issue("CN=Untrusted TSA", new X509Name("CN=Untrusted TSA"), keys.Private, keys.Public,
                gen => gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping)));
            var tokens = new TimeStampTokenGenerator(keys.Private, tsa, TspAlgorithms.Sha256, "0.4.0.2023.1.1");
            // SetCertificates together with SetCertReq(true) embeds the self-issued certificate in
            // the token.
            tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { tsa })));
            var request = new TimeStampRequestGenerator();
            request.SetCertReq(true);
            TimeStampToken token = tokens.Generate(request.Generate(TspAlgorithms.Sha1, new byte[20]), BigInteger.One, DateTime.UtcNow.AddMinutes(-1));
            // Replacing the document's EncapsulatedTimeStamp with this token must make validation
            // fail with TimeStampSTSNotValid.
            doc.GetElementsByTagName("EncapsulatedTimeStamp")[0].InnerText = Convert.ToBase64String(token.GetEncoded());
            Assert.Equal("TimeStampSTSNotValid", StandIns.Error(() => firma.XadesValidation(doc, false)));
        }

        [Fact]
        public void ADetachedSignatureOfAMissingDocumentEndsInErrorFileNotFound()
        {
            // The detached overload takes a file path, and a path that does not exist must raise
            // ErrorFileNotFound.
            Assert.Equal("ErrorFileNotFound", StandIns.Error(() =>
                firma.XadesEpesDetached("no-existe.xml", new XmlDocument(), "emisor", server.Ca.Signer, "FactOffice")));
        }

        [Fact]
        public void ValidationRejectsChangedRevokedAndIncompleteSignatures()
        {
            // Each case spoils one part of a document signed at a level that contains that part,
            // and each expects its own message.
            XmlDocument changed = Signed("XADES-T", server.Ca.Signer);
            changed.GetElementsByTagName("InvoiceTotal")[0].InnerText = "1210.00";
            Assert.Equal("ErrorCheckSignature", StandIns.Error(() => firma.XadesValidation(changed, false)));

            XmlDocument revoked = Signed("XADES-EPES", server.Ca.RevokedSigner);
            Assert.Equal("ErrorCertificateRevoked", StandIns.Error(() => firma.XadesValidation(revoked, false)));

            XmlDocument noRevocationRefs = Signed("XADES-C", server.Ca.Signer);
            // RemoveAll clears the element's children and attributes but leaves the element itself
            // in place.
            noRevocationRefs.GetElementsByTagName("CompleteRevocationRefs")[0].RemoveAll();
            Assert.Equal("ErrorCRLOCSPNotFound", StandIns.Error(() => firma.XadesValidation(noRevocationRefs, false)));

            XmlDocument earlyOcsp = Signed("XADES-C", server.Ca.Signer);
            // The OCSP production time is set far in the past, which must raise ErrorOCSPDate.
            earlyOcsp.GetElementsByTagName("ProducedAt")[0].InnerText = "2000-01-01T00:00:00";
            Assert.Equal("ErrorOCSPDate", StandIns.Error(() => firma.XadesValidation(earlyOcsp, false)));

            XmlDocument noRevocationValues = Signed("XADES-XL", server.Ca.Signer);
            noRevocationValues.GetElementsByTagName("RevocationValues")[0].RemoveAll();
            Assert.Equal("ErrorRevocaionsRefs", StandIns.Error(() => firma.XadesValidation(noRevocationValues, false)));
        }

        [Fact]
        public void InspectionReadsSignerIssuerAndTimeStamp()
        {
            X509Certificate2 signer = server.Ca.Signer;
            XmlDocument doc = Signed("XADES-T", signer);
            Assert.Equal(signer.Thumbprint, firma.ObtenerCertificadoDeFirma(doc).Thumbprint);
            Assert.Equal("CN=Security Stand-in Signer", firma.ObtenerDatosFirmante(doc));
            Assert.Equal("CN=Security Stand-in CA", firma.ObtenerDatosEmisor(doc));
            // The T document's token is matched by serial number to the CA's TSA certificate. An
            // EPES document has no stamp, so the same call returns null.
            TimeStampToken token = firma.obtenerTimeStampToken(doc);
            Assert.Equal(server.Ca.TsaCertificate.SerialNumber, token.SignerID.SerialNumber);
            Assert.Null(firma.obtenerTimeStampToken(Signed("XADES-EPES", signer)));
        }

        [Fact]
        public void CertificateStatusComesFromTheOcspResponder()
        {
            XmlDocument good = Signed("XADES-EPES", server.Ca.Signer);
            XmlDocument revoked = Signed("XADES-EPES", server.Ca.RevokedSigner);
            Assert.Equal("CertificadoOK", firma.ObtenerEstadoCertificado(good));
            Assert.Equal("ErrorCertificateRevoked", firma.ObtenerEstadoCertificado(revoked));
            // The address obtenerOCSP returns for the good signer must equal server.OcspUrl. The
            // same responder then reports GOOD or Revoked for the two signers.
            Assert.Equal(server.OcspUrl, firma.obtenerOCSP(good));
            Assert.Equal("Resp:OK - Certificate: GOOD", firma.obtenerEstadoOCSP(good, server.OcspUrl));
            Assert.Equal("Resp:OK - Certificate: Revoked", firma.obtenerEstadoOCSP(revoked, server.OcspUrl));
        }

        [Fact]
        public void WithoutAnOcspAddressTheCrlDistributionPointsAreTriedInTurn()
        {
            AsymmetricCipherKeyPair keys = server.Ca.NewKeyPair();
            // This signer has no OCSP address. Its CRL distribution points list a missing path,
            // then the real CRL, then the missing path again, so the real CRL is reached only
            // after the first point fails.
            X509Certificate signer = StandIns.Issue(StandInCa.Organization + ", CN=Security Stand-in CRL Signer", server.Ca.Certificate.SubjectDN, server.Ca.Key, keys.Public,
                gen => gen.AddExtension(X509Extensions.CrlDistributionPoints, false, StandIns.CrlDistributionPoints(server.BaseUrl + "/sin-crl", server.CrlUrl, server.BaseUrl + "/sin-crl")));
            XmlDocument doc = Signed("XADES-XL", StandIns.WithKey(signer, keys.Private));
            firma.XadesValidation(doc, false);

            // After the CA records this serial as revoked one day ago, the status check must
            // report ErrorCertificateRevokedDate.
            server.Ca.Revoked.Add(signer.SerialNumber, DateTime.UtcNow.AddDays(-1));
            Assert.Equal("ErrorCertificateRevokedDate", firma.ObtenerEstadoCertificado(doc));
        }

        // An answer without the responder's certificate, and one that says "try later" (the CRL
        // then stands in for it).
        [Theory]
        [InlineData("?bare")]
        [InlineData("?busy")]
        public void AnUnusualOcspAnswerStillGivesAValidXlSignature(string answer)
        {
            AsymmetricCipherKeyPair keys = server.Ca.NewKeyPair();
            // The query string is appended to the CN, so the two theory cases get different
            // subjects. It is also appended to the OCSP address in the Authority Information
            // Access extension. The CRL point is also present.
            X509Certificate signer = StandIns.Issue(StandInCa.Organization + ", CN=Security Stand-in OCSP" + answer + " Signer", server.Ca.Certificate.SubjectDN, server.Ca.Key, keys.Public, gen =>
            {
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                    new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, server.OcspUrl + answer))));
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false, StandIns.CrlDistributionPoints(server.CrlUrl));
            });
            XmlDocument doc = Signed("XADES-XL", StandIns.WithKey(signer, keys.Private));
            firma.XadesValidation(doc, false);
        }

        [Fact]
        public void ObtenerEstadoOCSPReleasesItsConnection()
        {
            XmlDocument good = Signed("XADES-EPES", server.Ca.Signer);
            string direct = server.OcspUrl.Replace("localhost", "127.0.0.1");
            WebRequest.DefaultWebProxy = null;
            ServicePointManager.FindServicePoint(new Uri(direct), null).ConnectionLimit = 1;
            try
            {
                Assert.Equal("Resp:OK - Certificate: GOOD", firma.obtenerEstadoOCSP(good, direct));
                Assert.Equal("Resp:OK - Certificate: GOOD", firma.obtenerEstadoOCSP(good, direct));
            }
            finally
            {
                WebRequest.DefaultWebProxy = StandIns.Proxy;
            }
        }

        [Fact]
        public void MostrarCertifiacdoShowsTheSigningCertificate()
        {
            X509Certificate2 signer = server.Ca.Signer;
            XmlDocument doc = Signed("XADES-EPES", signer);
            // The null thumbprint keeps the picker answering empty lines. The captured console
            // output must include the signer's subject and thumbprint.
            string shown = StandIns.WithConsole(null, () => firma.MostrarCertifiacdo(doc));
            Assert.Contains(signer.Subject, shown);
            Assert.Contains(signer.Thumbprint, shown);
        }
    }
}
