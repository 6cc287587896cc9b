using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Xades
{
    class Generador
    {
        //  *******************************    Documento XML    *******************************

        /// <summary>
        /// Objeto XmlDocument.
        /// </summary>
        private XmlDocument doc;

        /// <summary>
        /// Nodo "QualifyingProperties".
        /// </summary>
        private XmlNode qualifyingProperties;

        /// <summary>
        /// Nodo "SignedProperties".
        /// </summary>
        private XmlNode signedProperties;

        /// <summary>
        /// Nodo "SignedSignatureProperties".
        /// </summary>
        private XmlNode signedSignatureProperties;

        /// <summary>
        /// Nodo "signingTime"
        /// </summary>
        private XmlNode signingTime;

        /// <summary>
        /// Nodo "SigningCertificate".
        /// </summary>
        private XmlNode signingCertificate;

        /// <summary>
        /// Nodo "SignaturePolicyIdentifier".
        /// </summary>
        private XmlNode signaturePolicyIdentifier;

        /// <summary>
        /// Nodo "SignaturePolicyId".
        /// </summary>
        private XmlNode signaturePolicyId;

        /// <summary>
        /// Nodo "SigPolicyId".
        /// </summary>
        private XmlNode sigPolicyId;

        /// <summary>
        /// Nodo "Identifier".
        /// </summary>
        private XmlNode identifier;

        /// <summary>
        /// Nodo "Description".
        /// </summary>
        private XmlNode description;

        /// <summary>
        /// Nodo "SigPolicyHash".
        /// </summary>
        private XmlNode sigPolicyHash;


        /// <summary>
        /// Nodo "SignerRole".
        /// </summary>
        private XmlNode signerRole;

        /// <summary>
        /// Nodo "ClaimedRoles".
        /// </summary>
        private XmlNode claimedRoles;

        /// <summary>
        /// Nodo "ClaimedRole".
        /// </summary>
        private XmlNode claimedRole;


        /// <summary>
        /// Nodo "IssuerSerial".
        /// </summary>
        private XmlNode issuerSerial;

        /// <summary>
        /// Nodo "X509IssuerName".
        /// </summary>
        private XmlNode x509name;

        /// <summary>
        /// Nodo "X509SerialNumber".
        /// </summary>
        private XmlNode x509number;

        /// <summary>
        /// Nodo "DigestMethod".
        /// </summary>
        private XmlNode digestMethod;

        /// <summary>
        /// Nodo "DigestValue".
        /// </summary>
        private XmlNode digestValue;

        /// <summary>
        /// Nodo "DigestMethod".
        /// </summary>
        private XmlNode digestMethod2;

        /// <summary>
        /// Nodo "DigestValue".
        /// </summary>
        private XmlNode digestValue2;

        /// <summary>
        /// Nodo "CertDigest".
        /// </summary>
        private XmlNode certDigest;

        /// <summary>
        /// Nodo "Cert".
        /// </summary>
        private XmlNode cert;


        /// <summary>
        /// Atributo "Id" de la etiqueta "QualifyingProperties".
        /// </summary>
        private XmlAttribute qualifyingPp_id;

        /// <summary>
        /// Atributo "Target" de la etiqueta "QualifyingProperties".
        /// </summary>
        private XmlAttribute qualifyingPp_target;

        /// <summary>
        /// Atributo "Id" de la etiqueta "SignedProperties".
        /// </summary>
        private XmlAttribute signedProperties_Id;

        /// <summary>
        /// Espacio de nombres principal.
        /// </summary>
        private XmlAttribute namespaceAttribute;

        /// <summary>
        /// Espacio de nombres del formato Facturae.
        /// </summary>
        private XmlAttribute namespaceAttribute1;

        /// <summary>
        /// Espacio de nombres 2.
        /// </summary>
        private XmlAttribute namespaceAttribute2;

        /// <summary>
        /// Espacio de nombres 3.
        /// </summary>
        private XmlAttribute namespaceAttribute3;


        /// <summary>
        /// Atributo "Id" de la etiqueta "SignedSignatureProperties".
        /// </summary>
        private XmlAttribute signedSignatureProperties_Id;

        /// <summary>
        /// Atributo "Algorithm" de la etiqueta "DigestMethod".
        /// </summary>
        private XmlAttribute certDM_alg;


        /// <summary>
        /// Atributo "Algorithm" de la etiqueta "DigestMethod".
        /// </summary>
        private XmlAttribute PolicyHashDM2_alg;

        /// <summary>
        /// Atributo "Qualifier" de la etiqueta "Identifier".
        /// </summary>
        private XmlAttribute sigPolicyId_Qualifier;


        //  *******************************    Clases    *******************************

        /// <summary>
        /// Clase PdfHash para calcular el hash del pdf.
        /// </summary>
        private PdfHash pdfHash;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "QualifyingProperties".
        /// </summary>
        private QualifyingProperties qP;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SignedProperties".
        /// </summary>
        private SignedProperties sp;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SignedSignatureProperties".
        /// </summary>
        private SignedSignatureProperties ssp;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SigningTime".
        /// </summary>
        private SigningTime st;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SigningCertificate".
        /// </summary>
        private SigningCertificate sc;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SignaturePolicyIdentifier".
        /// </summary>
        private SignaturePolicyIdentifier spi;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SignerRole".
        /// </summary>
        private SignerRole sr;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "Cert".
        /// </summary>
        private Cert cert1;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "CertDigest".
        /// </summary>
        private CertDigest cd;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "DigestMethod".
        /// </summary>
        private DigestMethod dm;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "DigestMethod".
        /// </summary>
        private DigestMethod dm2;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "DigestValue".
        /// </summary>
        private DigestValue dv;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "DigestValue".
        /// </summary>
        private DigestValue dv2;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "IssuerSerial".
        /// </summary>
        private IssuerSerial iss;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "X509IssuerName".
        /// </summary>
        private X509IssuerName x509Ina;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "X509SerialNumber".
        /// </summary>
        private X509SerialNumber x509Inu;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "Identifier".
        /// </summary>
        private Identifier id;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SigPolicyId".
        /// </summary>
        private SigPolicyId spid;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SigPolicyHash".
        /// </summary>
        private SigPolicyHash sph;

        /// <summary>
        /// Variable que almacea el valor de la etiqueta "Description".
        /// </summary>
        private Description desc;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "SignaturePolicyId".
        /// </summary>
        private SignaturePolicyId spide;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "ClaimedRoles".
        /// </summary>
        private ClaimedRoles clrs;

        /// <summary>
        /// Variable que almacena el valor de la etiqueta "ClaimedRole".
        /// </summary>
        private ClaimedRole clr;

        /// <summary>
        /// Fecha de la firma.
        /// </summary>
        public string FechaFirma { get; set; }

        /// <summary>
        /// Constructor de la clase Generador.
        /// </summary>
        public Generador()
        {
            this.doc = new XmlDocument();
        }

        /// <summary>
        /// Método para generar la estructura del xml, declarando los espacios de nombres en la etiqueta "SignedProperties".
        /// </summary>
        public void generar()
        {
            try
            {
                this.pdfHash = new PdfHash();

                string namespace1 = "http://uri.etsi.org/01903/v1.3.2#";
                string namespace2 = "http://www.w3.org/2000/09/xmldsig#";

                this.qualifyingProperties = doc.CreateElement("QualifyingProperties", namespace1);
                this.signedProperties = doc.CreateElement("SignedProperties");
                this.signedSignatureProperties = doc.CreateElement("SignedSignatureProperties", namespace1);
                this.signingTime = doc.CreateElement("SigningTime", namespace1);
                this.signingCertificate = doc.CreateElement("SigningCertificate", namespace1);
                this.signaturePolicyIdentifier = doc.CreateElement("SignaturePolicyIdentifier", namespace1);
                this.signaturePolicyId = doc.CreateElement("SignaturePolicyId", namespace1);
                this.sigPolicyId = doc.CreateElement("SigPolicyId", namespace1);
                this.identifier = doc.CreateElement("Identifier", namespace1);
                this.description = doc.CreateElement("Description", namespace1);
                this.sigPolicyHash = doc.CreateElement("SigPolicyHash", namespace1);
                this.signerRole = doc.CreateElement("SignerRole", namespace1);
                this.claimedRoles = doc.CreateElement("ClaimedRoles", namespace1);
                this.claimedRole = doc.CreateElement("ClaimedRole", namespace1);

                this.issuerSerial = doc.CreateElement("IssuerSerial", namespace1);
                this.x509name = doc.CreateElement("X509IssuerName", namespace2);
                this.x509number = doc.CreateElement("X509SerialNumber", namespace2);
                this.cert = doc.CreateElement("Cert", namespace1);
                this.certDigest = doc.CreateElement("CertDigest", namespace1);
                this.digestMethod = doc.CreateElement("DigestMethod", namespace2);
                this.digestValue = doc.CreateElement("DigestValue", namespace2);
                this.digestMethod2 = doc.CreateElement("DigestMethod", namespace2);
                this.digestValue2 = doc.CreateElement("DigestValue", namespace2);

                this.qualifyingPp_id = doc.CreateAttribute("Id");
                this.qualifyingPp_target = doc.CreateAttribute("Target");
                this.signedProperties_Id = doc.CreateAttribute("Id");

                this.namespaceAttribute = doc.CreateAttribute("xmlns");
                namespaceAttribute.Value = "http://uri.etsi.org/01903/v1.3.2#";

                this.namespaceAttribute1 = doc.CreateAttribute("xmlns:namespace");
                namespaceAttribute1.Value = "http://www.facturae.es/Facturae/2007/v3.0/Facturae";

                this.namespaceAttribute2 = doc.CreateAttribute("xmlns:namespace2");
                namespaceAttribute2.Value = "http://uri.etsi.org/01903/v1.3.2#";

                this.namespaceAttribute3 = doc.CreateAttribute("xmlns:namespace3");
                namespaceAttribute3.Value = "http://www.w3.org/2000/09/xmldsig#";

                this.signedSignatureProperties_Id = doc.CreateAttribute("Id");
                this.certDM_alg = doc.CreateAttribute("Algorithm");
                this.PolicyHashDM2_alg = doc.CreateAttribute("Algorithm");
                this.sigPolicyId_Qualifier = doc.CreateAttribute("Qualifier");

                this.qualifyingProperties.Attributes.Append(qualifyingPp_id);
                this.qualifyingProperties.Attributes.Append(qualifyingPp_target);
                this.signedProperties.Attributes.Append(signedProperties_Id);

                this.signedProperties.Attributes.Append(namespaceAttribute);
                this.signedProperties.Attributes.Append(namespaceAttribute1);
                this.signedProperties.Attributes.Append(namespaceAttribute2);
                this.signedProperties.Attributes.Append(namespaceAttribute3);

                this.qualifyingProperties.AppendChild(signedProperties);
                this.signedProperties.AppendChild(signedSignatureProperties);
                this.signedSignatureProperties.Attributes.Append(signedSignatureProperties_Id);

                this.signedSignatureProperties.AppendChild(signingTime);

                this.signedSignatureProperties.AppendChild(signingCertificate);

                this.signingCertificate.AppendChild(cert);

                this.cert.AppendChild(certDigest);


                this.digestMethod.Attributes.Append(certDM_alg);
                this.certDigest.AppendChild(digestMethod);
                this.certDigest.AppendChild(digestValue);

                this.cert.AppendChild(issuerSerial);

                issuerSerial.AppendChild(x509name);

                issuerSerial.AppendChild(x509number);

                this.signedSignatureProperties.AppendChild(signaturePolicyIdentifier);

                this.signaturePolicyIdentifier.AppendChild(signaturePolicyId);


                this.signaturePolicyId.AppendChild(sigPolicyId);

                this.signaturePolicyId.AppendChild(sigPolicyHash);

                this.digestMethod2.Attributes.Append(PolicyHashDM2_alg);
                this.sigPolicyHash.AppendChild(digestMethod2);

                this.sigPolicyHash.AppendChild(digestValue2);


                this.identifier.Attributes.Append(sigPolicyId_Qualifier);
                this.sigPolicyId.AppendChild(identifier);
                this.sigPolicyId.AppendChild(description);

                this.signedSignatureProperties.AppendChild(signerRole);

                this.signerRole.AppendChild(this.claimedRoles);

                this.claimedRoles.AppendChild(claimedRole);
                doc.AppendChild(qualifyingProperties);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Error en método generar(), clase Generador.cs: " + e.Message);
            }
        }

        /// <summary>
        /// Método para generar la estructura del xml sin declarar espacios de nombres adicionales en la etiqueta "SignedProperties".
        /// </summary>
        public void generarSinNamespace()
        {
            try
            {
                this.pdfHash = new PdfHash();

                string namespace1 = "http://uri.etsi.org/01903/v1.3.2#";
                string namespace2 = "http://www.w3.org/2000/09/xmldsig#";

                this.qualifyingProperties = doc.CreateElement("QualifyingProperties", namespace1);
                this.signedProperties = doc.CreateElement("SignedProperties", namespace1);
                this.signedSignatureProperties = doc.CreateElement("SignedSignatureProperties", namespace1);
                this.signingTime = doc.CreateElement("SigningTime", namespace1);
                this.signingCertificate = doc.CreateElement("SigningCertificate", namespace1);
                this.signaturePolicyIdentifier = doc.CreateElement("SignaturePolicyIdentifier", namespace1);
                this.signaturePolicyId = doc.CreateElement("SignaturePolicyId", namespace1);
                this.sigPolicyId = doc.CreateElement("SigPolicyId", namespace1);
                this.identifier = doc.CreateElement("Identifier", namespace1);
                this.description = doc.CreateElement("Description", namespace1);
                this.sigPolicyHash = doc.CreateElement("SigPolicyHash", namespace1);
                this.signerRole = doc.CreateElement("SignerRole", namespace1);
                this.claimedRoles = doc.CreateElement("ClaimedRoles", namespace1);
                this.claimedRole = doc.CreateElement("ClaimedRole", namespace1);

                this.issuerSerial = doc.CreateElement("IssuerSerial", namespace1);
                this.x509name = doc.CreateElement("X509IssuerName", namespace2);
                this.x509number = doc.CreateElement("X509SerialNumber", namespace2);
                this.cert = doc.CreateElement("Cert", namespace1);
                this.certDigest = doc.CreateElement("CertDigest", namespace1);
                this.digestMethod = doc.CreateElement("DigestMethod", namespace2);
                this.digestValue = doc.CreateElement("DigestValue", namespace2);
                this.digestMethod2 = doc.CreateElement("DigestMethod", namespace2);
                this.digestValue2 = doc.CreateElement("DigestValue", namespace2);

                this.qualifyingPp_id = doc.CreateAttribute("Id");
                this.qualifyingPp_target = doc.CreateAttribute("Target");
                this.signedProperties_Id = doc.CreateAttribute("Id");



                this.signedSignatureProperties_Id = doc.CreateAttribute("Id");
                this.certDM_alg = doc.CreateAttribute("Algorithm");
                this.PolicyHashDM2_alg = doc.CreateAttribute("Algorithm");
                this.sigPolicyId_Qualifier = doc.CreateAttribute("Qualifier");

                this.qualifyingProperties.Attributes.Append(qualifyingPp_id);
                this.qualifyingProperties.Attributes.Append(qualifyingPp_target);
                this.signedProperties.Attributes.Append(signedProperties_Id);


                this.qualifyingProperties.AppendChild(signedProperties);
                this.signedProperties.AppendChild(signedSignatureProperties);
                this.signedSignatureProperties.Attributes.Append(signedSignatureProperties_Id);

                this.signedSignatureProperties.AppendChild(signingTime);

                this.signedSignatureProperties.AppendChild(signingCertificate);

                this.signingCertificate.AppendChild(cert);

                this.cert.AppendChild(certDigest);


                this.digestMethod.Attributes.Append(certDM_alg);
                this.certDigest.AppendChild(digestMethod);
                this.certDigest.AppendChild(digestValue);

                this.cert.AppendChild(issuerSerial);

                issuerSerial.AppendChild(x509name);

                issuerSerial.AppendChild(x509number);

                this.signedSignatureProperties.AppendChild(signaturePolicyIdentifier);

                this.signaturePolicyIdentifier.AppendChild(signaturePolicyId);


                this.signaturePolicyId.AppendChild(sigPolicyId);

                this.signaturePolicyId.AppendChild(sigPolicyHash);

                this.digestMethod2.Attributes.Append(PolicyHashDM2_alg);
                this.sigPolicyHash.AppendChild(digestMethod2);

                this.sigPolicyHash.AppendChild(digestValue2);


                this.identifier.Attributes.Append(sigPolicyId_Qualifier);
                this.sigPolicyId.AppendChild(identifier);
                this.sigPolicyId.AppendChild(description);

                this.signedSignatureProperties.AppendChild(signerRole);

                this.signerRole.AppendChild(this.claimedRoles);

                this.claimedRoles.AppendChild(claimedRole);
                doc.AppendChild(qualifyingProperties);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Error en método generar(), clase Generador.cs: " + e.Message);
            }
        }



        /// <summary>
        /// Método para inicializar los objetos del tipo Xades.
        /// </summary>
        public void inicializar()
        {
            try
            {
                this.qP = new QualifyingProperties();
                this.sp = new SignedProperties();
                this.ssp = new SignedSignatureProperties();
                this.st = new SigningTime();
                this.sc = new SigningCertificate();
                this.spi = new SignaturePolicyIdentifier();
                this.sr = new SignerRole();
                this.cert1 = new Cert();
                this.cd = new CertDigest();
                this.dm = new DigestMethod();
                this.dv = new DigestValue();
                this.dm2 = new DigestMethod();
                this.dv2 = new DigestValue();
                this.iss = new IssuerSerial();
                this.x509Ina = new X509IssuerName();
                this.x509Inu = new X509SerialNumber();
                this.spide = new SignaturePolicyId();
                this.spid = new SigPolicyId();
                this.id = new Identifier();
                this.desc = new Description();
                this.sph = new SigPolicyHash();



                this.clrs = new ClaimedRoles();
                this.clr = new ClaimedRole();


                this.dm.setAlgorithm("http://www.w3.org/2000/09/xmldsig#sha1");
                this.dm2.setAlgorithm("http://www.w3.org/2000/09/xmldsig#sha1");
                this.id.setQualifier("OIDAsURI");


                this.clr.setClaimedRole(clr.third_party);
                this.desc.setDescription("Política de firma electrónica para facturación electrónica con formato Facturae");

                this.clrs.setClaimedRole(clr);
                this.sr.setClaimedRoles(clrs);
                this.sph.setDigestMethod(dm2);
                this.sph.setDigestValue(dv2);
                this.spid.setDescription(desc);
                this.spid.setIdentifier(id);
                this.spide.setSigPolicyId(spid);
                this.spide.setSigPolicyHash(sph);
                this.spi.setSignaturePolicyId(spide);
                this.iss.setX509IssuerName(x509Ina);
                this.iss.setX509SerialNumber(x509Inu);
                this.cd.setDigestMethod(dm);
                this.cd.setDigestValue(dv);
                this.cert1.setCertDigest(cd);
                this.cert1.setIssuerSerial(iss);
                this.sc.setCert(cert1);
                this.ssp.setSigningCertificate(sc);
                this.ssp.setSignaturePolicyIdentifier(spi);
                this.ssp.setSignerRole(sr);
                this.sp.setSgnSignatureProp(ssp);
                this.qP.setSignedProperties(sp);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error en método inicializar(), clase Generador.cs: " + e.Message);
            }

        }

        /// <summary>
        /// Método que devuelve el objeto "QualifyingProperties".
        /// </summary>
        /// <returns></returns>
        public QualifyingProperties getQualifyingProperties()
        {
            return this.qP;
        }

        /// <summary>
        /// Método para asignar atributos a los nodos del documento XML.
        /// </summary>
        public void asignarAtributos(string datetime)
        {
            try
            {
                this.qualifyingPp_id.InnerText = qP.getId();
                this.qualifyingPp_target.InnerText = qP.getTarget();
                this.signedProperties_Id.InnerText = qP.getSignedProperties().getId();
                this.signedSignatureProperties_Id.InnerText = qP.getSignedProperties().getSgnSignatureProp().getId();
                
                if (string.IsNullOrEmpty(datetime))
                {
                    FechaFirma = qP.getSignedProperties().getSgnSignatureProp().getSigningTime().getSigningTm();
                }
                else
                {
                    FechaFirma = datetime;
                }
                this.signingTime.InnerText = FechaFirma;
                this.certDM_alg.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getCertDigest().getDigestMethod().getAlgorithm();
                this.digestValue.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getCertDigest().getDigestValue().getdigestValue();
                this.x509name.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getIssuerSerial().getX509IssuerName().getx509IssuerName();
                this.x509number.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getIssuerSerial().getX509SerialNumber().getx509SerialNumber();
                this.description.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyId().getDescription().getDescription();
                this.PolicyHashDM2_alg.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyHash().getDigestMethod().getAlgorithm();
                this.digestValue2.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyHash().getDigestValue().getdigestValue();
                this.sigPolicyId_Qualifier.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyId().getIdentifier().getQualifier();
                this.identifier.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyId().getIdentifier().getUrl();
                this.claimedRole.InnerText = qP.getSignedProperties().getSgnSignatureProp().getSignerRole().getClaimedRoles().getClaimedRole().getClaimedRole();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Metodo para configurar el digest value del certificado, el atributo "Id" de la etiqueta "SignedPproperties" y el role del usuario.
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="signedProperties_id"></param>
        /// <param name="role"></param>
        /// <param name="dn"></param>
        public void configurar(X509Certificate certificate, string signedProperties_id, string role, string dn)
        {
            try
            {
                qP.getSignedProperties().setId(signedProperties_id);
                qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getCertDigest().getDigestValue().setdigestValue(Convert.ToBase64String(certificate.GetCertHash()));
                qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getIssuerSerial().getX509IssuerName().setx509IssuerName(dn);
                BigInteger bigInt = new BigInteger(Hex.Decode(certificate.GetSerialNumberString()));
                qP.getSignedProperties().getSgnSignatureProp().getSigningCertificate().getCert().getIssuerSerial().getX509SerialNumber().setx509SerialNumber(bigInt.ToString());
                qP.getSignedProperties().getSgnSignatureProp().getSignaturePolicyIdentifier().getSignaturePolicyId().getsigPolicyHash().getDigestValue().setdigestValue(pdfHash.getHashPdf());
                qP.getSignedProperties().getSgnSignatureProp().getSignerRole().getClaimedRoles().getClaimedRole().setClaimedRole(role);
            }
            catch (Exception)
            {
                throw new Exception("ErrorConectionFailed");
            }
        }

        /// <summary>
        /// Método que devuelve el objeto XML.
        /// </summary>
        /// <returns></returns>
        public XmlDocument getXML()
        {
            return this.doc;
        }
    }
}
