/*
 * Tests two behaviours of XadesSignature that need no signing: the level name ObtenerTipoFirma
 * derives from the ETSI elements a signature contains, and the error for a document without a
 * signature. Doc builds a Facturae root whose only child is an empty Signature element. It then
 * appends one empty xades element per given name, so each assertion varies only the set of element
 * names.
 */
using System;
using System.Xml;
using Xades;
using Xunit;

namespace Security.Tests
{
    public class StructureTests
    {
        const string Etsi = "http://uri.etsi.org/01903/v1.3.2#";

        static XmlDocument Doc(params string[] elements)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<fe:Facturae xmlns:fe=\"http://www.facturae.es/Facturae/2009/v3.2/Facturae\"><Signature/></fe:Facturae>");
            foreach (var name in elements)
                doc.DocumentElement.FirstChild.AppendChild(doc.CreateElement("xades", name, Etsi));
            return doc;
        }

        [Fact]
        public void ObtenerTipoFirmaNamesTheLevelFromTheElementsEachLevelAdds()
        {
            var firma = new XadesSignature();
            Assert.Equal("XADES-EPES", firma.ObtenerTipoFirma(Doc()));
            Assert.Equal("XADES-T", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp")));
            // C needs both reference blocks: certificate references alone stay T.
            Assert.Equal("XADES-T", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp", "CompleteCertificateRefs")));
            Assert.Equal("XADES-C", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp", "CompleteCertificateRefs", "CompleteRevocationRefs")));
            Assert.Equal("XADES-X", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp", "CompleteCertificateRefs", "CompleteRevocationRefs", "RefsOnlyTimeStamp")));
            // SigAndRefsTimeStamp with CertificateValues but without RevocationValues still reads
            // as X. Adding RevocationValues makes it XL.
            Assert.Equal("XADES-X", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp", "CompleteCertificateRefs", "CompleteRevocationRefs", "SigAndRefsTimeStamp", "CertificateValues")));
            Assert.Equal("XADES-XL", firma.ObtenerTipoFirma(Doc("SignatureTimeStamp", "CompleteCertificateRefs", "CompleteRevocationRefs", "SigAndRefsTimeStamp", "CertificateValues", "RevocationValues")));
        }

        [Fact]
        public void OnlySignedValidationWithoutSignatureThrowsErrorSignNotExist()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<fe:Facturae xmlns:fe=\"http://www.facturae.es/Facturae/2009/v3.2/Facturae\"><Invoices/></fe:Facturae>");
            // The root has no Signature element, so a plain Exception carrying ErrorSignNotExist
            // is expected.
            var ex = Assert.Throws<Exception>(() => new XadesSignature().OnlySignedValidation(doc));
            Assert.Equal("ErrorSignNotExist", ex.Message);
        }
    }
}
