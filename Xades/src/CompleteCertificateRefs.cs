/*
 * Builds the XAdES CompleteCertificateRefs block for the signing certificate already embedded in
 * the document. It decodes the first X509Certificate element, follows issuers through
 * Utils.BuscarCertificado until it reaches a self-signed certificate, and keeps every certificate
 * it finds in a list. It then appends CompleteCertificateRefs/CertRefs under the existing
 * UnsignedSignatureProperties and adds one Cert entry per listed certificate, holding a digest,
 * the issuer name and the serial number. The list stays available through GetCertificatesList
 * after construction.
 */
#region Namespaces

using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

#endregion

namespace Xades
{
    class CompleteCertificateRefs
    {
        /// <summary>
        /// Holds the issuer chain in discovery order, without the signing certificate itself. It is
        /// filled once by the constructor.
        /// </summary>
        List<X509Certificate2> listaCertificados = new List<X509Certificate2>();

        public CompleteCertificateRefs(XmlDocument xmlDoc)
        {
            //Obtengo el certificado
            addCompleteCertificateRefs(xmlDoc);            
        }

        private void addCompleteCertificateRefs(XmlDocument xmlDoc)
        {
            XmlElement x509CertificateElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);

            if (x509CertificateElement == null)
            {
                x509CertificateElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);

                if (x509CertificateElement == null)
                {
                    throw new Exception(Consts.NodeX509CertificateNotExist);
                }
            }
                
            // The element's first child is expected to be the text node that holds the Base64
            // certificate.
            byte[] bCertificado = System.Convert.FromBase64String(x509CertificateElement.FirstChild.Value);

            X509Certificate2 certificado = new X509Certificate2(bCertificado);

            // Issuer and Subject are compared as strings. For a leaf issued by an intermediate
            // that is issued by a root, the loop runs twice, adds the intermediate and then the
            // root, and stops at the root because its Issuer equals its Subject.
            while (!certificado.Issuer.Equals(certificado.Subject))
            {
                certificado = Utils.BuscarCertificado(certificado);

                if (certificado == null)
                {
                    // A null lookup result ends the walk with CertificateIsNotTrust, so a chain
                    // that cannot be completed produces no references at all.
                    throw new Exception(Consts.CertificateIsNotTrust);
                }

                // If the signing certificate is itself self-signed, the loop never runs and no
                // Cert entries are written.
                listaCertificados.Add(certificado);
            }

            string xadesNameSpace = Consts.URI_ETSI;

            // Create the CompleteCertificateRefs element to be added
            XmlElement completeCertificateRefsElement = xmlDoc.CreateElement(Consts.CompleteCertificateRefs, xadesNameSpace);
            XmlElement certRefsElement = xmlDoc.CreateElement(Consts.CertRefs, xadesNameSpace);

            // Create the attributes to be added
            XmlAttribute idAttribute = xmlDoc.CreateAttribute(Consts.Id);
            idAttribute.InnerText = Consts.CompleteCertificationRefs;
            completeCertificateRefsElement.Attributes.Append(idAttribute);

            completeCertificateRefsElement.AppendChild(certRefsElement);

            // Inserto el nodo CompleteCertificateRefs en el nodo
            // UnsignedSignatureProperties creado previamente

            XmlElement unsignedSignaturePropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.UnsignedSignatureProperties).Item(0);

            if (unsignedSignaturePropertiesElement == null)
            {
                unsignedSignaturePropertiesElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.UnsignedSignatureProperties).Item(0);

                if (unsignedSignaturePropertiesElement == null)
                {
                    throw new Exception(Consts.NodeUnsignedSignaturePropertiesNotExist);
                }
            }
          
            // CertRefs must be in the document before addCompleteCertificateRef runs, because that
            // method finds it by a tag-name search.
            unsignedSignaturePropertiesElement.AppendChild(completeCertificateRefsElement);

            //Se obtiene la cadena de certificados y se agregan uno a uno
            for (int i = 0; i < listaCertificados.Count; i++)
            {
                addCompleteCertificateRef(xmlDoc, listaCertificados.ElementAt(i));
            }
        }

        /// <summary>
        /// Builds one Cert element: CertDigest (DigestMethod, DigestValue) and IssuerSerial
        /// (X509IssuerName, X509SerialNumber), with the digest-method child in the XML-DSig
        /// namespace.
        /// </summary>
        private void addCompleteCertificateRef(XmlDocument xmlDoc, X509Certificate2 certificado)
        {
            //create a new element
            string xadesNameSpace = Consts.URI_ETSI;
            string dsNameSpace = Consts.URI_XMLDSIGN;

            X509Certificate cert = Utils.ReadCertificate(certificado);
            XmlElement certElement = xmlDoc.CreateElement(Consts.Cert, xadesNameSpace);
            XmlElement certDigestElement = xmlDoc.CreateElement(Consts.CertDigest, xadesNameSpace);
            XmlElement digestMethodElement = xmlDoc.CreateElement(Consts.DigestMethod, dsNameSpace);
            XmlElement digestValueElement = xmlDoc.CreateElement(Consts.DigestValue, dsNameSpace);
            XmlElement issuerSerialElement = xmlDoc.CreateElement(Consts.IssuerSerial, xadesNameSpace);
            XmlElement x509IssuerNameElement = xmlDoc.CreateElement(Consts.X509IssuerName, dsNameSpace);
            XmlElement x509SerialNumberElement = xmlDoc.CreateElement(Consts.X509SerialNumber, dsNameSpace);

            //create the attributes to be added
            XmlAttribute algorithmAttribute = xmlDoc.CreateAttribute(Consts.Algorithm);
            // GetCertHash below returns the SHA-1 hash of the certificate, which is the algorithm
            // this attribute declares.
            algorithmAttribute.InnerText = Consts.URI_XMLDSIGNSHA1;

            digestMethodElement.Attributes.Append(algorithmAttribute);
            certElement.AppendChild(certDigestElement);
            certDigestElement.AppendChild(digestMethodElement);
            certDigestElement.AppendChild(digestValueElement);
            certElement.AppendChild(issuerSerialElement);
            issuerSerialElement.AppendChild(x509IssuerNameElement);
            issuerSerialElement.AppendChild(x509SerialNumberElement);

            try
            {
                // The BouncyCastle DN is rendered in its existing order using RFC 2253 attribute
                // symbols before Utils.obtenerIssuerName processes it. Any failure, whatever its
                // cause, is reported only as DNNotValid.
                x509IssuerNameElement.InnerText = Utils.obtenerIssuerName(cert.IssuerDN.ToString(false, Org.BouncyCastle.Asn1.X509.X509Name.RFC2253Symbols));
            }
            catch (Exception)
            {
                throw new Exception(Consts.DNNotValid);
            }

            // GetSerialNumberString gives big-endian hex, which is decoded to bytes and written in
            // decimal. For example, "0A1B" becomes bytes 0x0A 0x1B, which gives 2587.
            Org.BouncyCastle.Math.BigInteger number = new Org.BouncyCastle.Math.BigInteger(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(certificado.GetSerialNumberString()));
            x509SerialNumberElement.InnerText = number.ToString();

            digestValueElement.InnerText = Convert.ToBase64String(certificado.GetCertHash());

            // Agrego el CertRefs
            XmlElement certRefsElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.CertRefs).Item(0);

            // This takes the first CertRefs in document order, with the same
            // unprefixed-then-"xades:" lookup used elsewhere.
            if (certRefsElement == null)
            {
                certRefsElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("xades:" + Consts.CertRefs).Item(0);

                if (certRefsElement == null)
                {
                    throw new Exception(Consts.NodeCertRefsNotExist);
                }
            }
                
            certRefsElement.AppendChild(certElement);
        }

        /// <summary>
        /// Returns the field itself, not a copy, so any changes a caller makes affect this
        /// instance's list.
        /// </summary>
        public List<X509Certificate2> GetCertificatesList() {
            return listaCertificados;
        }
    }
}
