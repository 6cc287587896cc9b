using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.Tsp;
using Stubs.Services;
using Xades;
using Xunit;

namespace Security.Tests
{
    public class LevelsTests
    {
        readonly StandInServer server = StandIns.Server;
        readonly XadesSignature firma = new XadesSignature();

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
            Assert.Equal(level, firma.ObtenerTipoFirma(doc));
            firma.XadesValidation(doc, false);
        }

        [Fact]
        public void TheTsaWithCredentialsStampsOnlyWithTheRightOnes()
        {
            var doc = StandIns.Facturae();
            firma.XadesT(doc, "emisor", server.TsaWithCredentialsUrl, StandInServer.TsaUser, StandInServer.TsaPassword, server.Ca.Signer, "FactOffice");
            Assert.Equal("XADES-T", firma.ObtenerTipoFirma(doc));
            firma.XadesValidation(doc, false);

            Assert.Equal("ErrorCheckOnLineTimeStamp", StandIns.Error(() =>
                firma.XadesT(StandIns.Facturae(), "emisor", server.TsaWithCredentialsUrl, StandInServer.TsaUser, "otra", server.Ca.Signer, "FactOffice")));
        }

        [Fact]
        public void ADetachedSignatureOfAMissingDocumentEndsInErrorFileNotFound()
        {
            Assert.Equal("ErrorFileNotFound", StandIns.Error(() =>
                firma.XadesEpesDetached("no-existe.xml", new XmlDocument(), "emisor", server.Ca.Signer, "FactOffice")));
        }

        [Fact]
        public void ValidationRejectsChangedRevokedAndIncompleteSignatures()
        {
            XmlDocument changed = Signed("XADES-T", server.Ca.Signer);
            changed.GetElementsByTagName("InvoiceTotal")[0].InnerText = "1210.00";
            Assert.Equal("ErrorCheckSignature", StandIns.Error(() => firma.XadesValidation(changed, false)));

            XmlDocument revoked = Signed("XADES-EPES", server.Ca.RevokedSigner);
            Assert.Equal("ErrorCertificateRevokedDate", StandIns.Error(() => firma.XadesValidation(revoked, false)));

            XmlDocument noRevocationRefs = Signed("XADES-C", server.Ca.Signer);
            noRevocationRefs.GetElementsByTagName("CompleteRevocationRefs")[0].RemoveAll();
            Assert.Equal("ErrorCRLOCSPNotFound", StandIns.Error(() => firma.XadesValidation(noRevocationRefs, false)));

            XmlDocument earlyOcsp = Signed("XADES-C", server.Ca.Signer);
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
            Assert.Equal("CN=Security Stand-in CA", firma.ObtenerDatosFirmante(doc));
            Assert.Equal("CN=Security Stand-in Signer", firma.ObtenerDatosEmisor(doc));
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
            Assert.Equal("ErrorCertificateRevokedDate", firma.ObtenerEstadoCertificado(revoked));
            Assert.Equal(server.OcspUrl, firma.obtenerOCSP(good));
            Assert.Equal("Resp:OK - Certificate: GOOD", firma.obtenerEstadoOCSP(good, server.OcspUrl));
            Assert.Equal("Resp:OK - Certificate: Revoked", firma.obtenerEstadoOCSP(revoked, server.OcspUrl));
        }

        [Fact]
        public void MostrarCertifiacdoShowsTheSigningCertificate()
        {
            X509Certificate2 signer = server.Ca.Signer;
            XmlDocument doc = Signed("XADES-EPES", signer);
            string shown = StandIns.WithConsole(null, () => firma.MostrarCertifiacdo(doc));
            Assert.Contains(signer.Subject, shown);
            Assert.Contains(signer.Thumbprint, shown);
        }
    }
}
