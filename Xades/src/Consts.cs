/*
 * Holds the shared string constants used to build and read an XAdES-style XML signature. These
 * include namespace and algorithm URIs, unprefixed element and attribute names, and fixed Id
 * values for the parts of one signature, each paired with a "#" reference to it. The rest are
 * message keys, HTTP method and content-type strings, and WMI names for network adapter data. The
 * members are static fields rather than const, so each read happens at run time and every caller
 * sees the same single copy of each string.
 */
using System;
using System.Text;

namespace Xades
{
    /// <summary>
    /// Having no access modifier, the class is internal, so these names are usable only inside the
    /// same assembly.
    /// </summary>
    class Consts
    {
        /// <summary>
        /// Namespace matching in XML is an exact string comparison, so any change to this URI, even
        /// a trailing "#", makes lookups of the qualifying-property elements fail against existing
        /// documents.
        /// </summary>
        public static string URI_ETSI = "http://uri.etsi.org/01903/v1.3.2#";
        public static string URI_ETSI_DER = "http://uri.etsi.org/01903/v1.2.2#DER";
        public static string URI_XMLDSIGN = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// This is the XML-DSig identifier for SHA-1, written into Algorithm attributes of digest
        /// methods, so the digest bytes computed elsewhere must come from SHA-1 to agree with it.
        /// </summary>
        public static string URI_XMLDSIGNSHA1 = "http://www.w3.org/2000/09/xmldsig#sha1";
        /// <summary>
        /// This identifier denotes inclusive canonical XML without comments, the form the XML is
        /// serialized to before it is digested or signed.
        /// </summary>
        public static string URI_C14N = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
        /// <summary>
        /// XAdES places this value in the policy identifier, and the policy hash element is
        /// expected to hold a digest of the document it names.
        /// </summary>
        public static string URI_POLICY = "http://www.facturae.es/politica_de_firma_formato_facturae/politica_de_firma_formato_facturae_v3_1.pdf";
        /// <summary>
        /// In XAdES this value goes in the Type attribute of the Reference that points at the
        /// signed properties, which tells a verifier what the reference covers.
        /// </summary>
        public static string URI_ETSI_SIGNEDPROPERTIES= "http://uri.etsi.org/01903#SignedProperties";

        //URL de las aplicauciones
        public static string URI_APLICATION = "http://203.0.113.10:8080/TSFValidation/TSFValidation.jsp";

        //Miembros comunes para la mayoria de tipos de enumeraciones
        public static string Id = "Id";
        /// <summary>
        /// Algorithm, Encoding and Target are attribute names rather than element names, so they
        /// are read with attribute accessors, not child-element lookups.
        /// </summary>
        public static string Algorithm = "Algorithm";
        public static string Encoding = "Encoding";
        public static string Target = "Target";

        //Enumeracoines de la forma CadesUnsignedProperties
        public static string CertificateValues = "CertificateValues";
        /// <summary>
        /// These are bare local names with no prefix, so a namespace-aware search must pair them
        /// with the XAdES or XML-DSig namespace URI above.
        /// </summary>
        public static string UnsignedSignatureProperties = "UnsignedSignatureProperties";
        public static string EncapsulatedX509Certificate = "EncapsulatedX509Certificate";
        public static string CompleteCertificateRefs = "CompleteCertificateRefs";
        public static string CertRefs = "CertRefs";
        public static string Cert = "Cert";
        public static string CertDigest = "CertDigest";
        public static string DigestMethod = "DigestMethod";
        public static string DigestValue = "DigestValue";
        public static string IssuerSerial = "IssuerSerial";
        public static string X509IssuerName = "X509IssuerName";
        public static string X509SerialNumber = "X509SerialNumber";
        public static string X509Certificate = "X509Certificate";
        public static string CompleteRevocationRefs = "CompleteRevocationRefs";
        public static string OCSPRef = "OCSPRef";
        public static string OCSPIdentifier = "OCSPIdentifier";
        public static string ResponderID = "ResponderID";
        public static string ByName = "ByName";
        public static string ProducedAt = "ProducedAt";
        public static string OCSPRefs = "OCSPRefs";
        public static string CRLRef = "CRLRef";
        public static string CRLIdentifier = "CRLIdentifier";
        public static string Issuer = "Issuer";
        public static string IssueTime = "IssueTime";
        public static string CRLRefs = "CRLRefs";
        /// <summary>
        /// KeyInfo, X509Data, KeyValue, RSAKeyValue, Modulus and Exponent belong to the XML-DSig
        /// namespace, not the XAdES one, so they pair with URI_XMLDSIGN.
        /// </summary>
        public static string KeyInfo = "KeyInfo";
        public static string X509Data = "X509Data";
        public static string KeyValue = "KeyValue";
        public static string RSAKeyValue = "RSAKeyValue";
        public static string Modulus = "Modulus";
        public static string Exponent = "Exponent";
        public static string RevocationValues = "RevocationValues";
        /// <summary>
        /// Unlike RevocationValues on the line above, this name carries the "xades" prefix, so it
        /// only matches where the document binds exactly that prefix.
        /// </summary>
        public static string XADESREVOCATIONVALUES = "xades:RevocationValues";
        public static string EncapsulatedCRLValue = "EncapsulatedCRLValue";
        public static string CRLValues = "CRLValues";
        public static string EncapsulatedOCSPValue = "EncapsulatedOCSPValue";
        public static string OCSPValues = "OCSPValues";
        public static string SigAndRefsTimeStamp = "SigAndRefsTimeStamp";
        public static string CanonicalizationMethod = "CanonicalizationMethod";
        public static string EncapsulatedTimeStamp = "EncapsulatedTimeStamp";
        public static string SignatureValue = "SignatureValue";
        public static string SignatureTimeStamp = "SignatureTimeStamp";
        public static string SignaturePolicyIdentifier = "SignaturePolicyIdentifier";
        public static string SignaturePolicyId = "SignaturePolicyId";
        public static string SigPolicyId = "SigPolicyId";
        public static string Identifier = "Identifier";
        public static string Qualifier = "Qualifier";
        public static string Description = "Description";
        public static string SigPolicyHash = "SigPolicyHash";
        public static string SignerRole = "SignerRole";
        public static string ClaimedRoles = "ClaimedRoles";
        public static string ClaimedRole = "ClaimedRole";
        public static string SigningCertificate = "SigningCertificate";
        public static string SigningTime = "SigningTime";
        public static string QualifyingProperties = "QualifyingProperties";
        public static string SignedProperties = "SignedProperties";
        public static string SignedSignatureProperties = "SignedSignatureProperties";
        public static string UnsignedProperties = "UnsignedProperties";
        /// <summary>
        /// Signature is the XML-DSig root element of the signature, which contains SignedInfo,
        /// SignatureValue, KeyInfo and the Object elements.
        /// </summary>
        public static string Signature = "Signature";
        public static string RefsOnlyTimeStamp = "RefsOnlyTimeStamp";

        //Miebros comunes a los elementos del Object
        public static string OBJECTQUALIFYINGPROPERTIES = "Signature_1_QualifyingProperties_1";
        /// <summary>
        /// These Ids follow the pattern Signature_1_&lt;Part&gt;_&lt;n&gt;, and each becomes an Id
        /// attribute on the matching element of the single signature.
        /// </summary>
        public static string OBJECTSIGNEDPROPERTIES = "Signature_1_SignedProperties_1";
        public static string OBJECTSIGNEDSIGNATUREPROPERTIES = "Signature_1_SignedSignatureProperties_1";
        public static string OBJECTKEYINFO = "Signature_1_KeyInfo_1";
        public static string OBJECT_1 = "Signature_1_Object_1";
        public static string OBJECT_2 = "Signature_1_Object_2";
        public static string REFERENCE_1 = "Signature_1_Reference_1";
        public static string REFERENCE_2 = "Signature_1_Reference_2";
        public static string REFERENCE_3 = "Signature_1_Reference_3";
        public static string REFERENCE_4 = "Signature_1_Reference_4";
        /// <summary>
        /// Each of these is an Id above with "#" in front, forming a same-document reference. For
        /// example, OBJECTSIGNEDPROPERTIES "Signature_1_SignedProperties_1" pairs with
        /// URI_SIGNEDPROPERTIES_1 "#Signature_1_SignedProperties_1". Changing one without the other
        /// leaves the Reference unable to resolve its target.
        /// </summary>
        public static string URI_SIGNEDPROPERTIES_1 = "#Signature_1_SignedProperties_1";
        public static string URI_KEYINFO_1 = "#Signature_1_KeyInfo_1";
        public static string URI_SIGNATURE_1 = "#Signature_1";
        public static string URI_OBJECT_1 = "#Signature_1_Object_1";
        /// <summary>
        /// This is the Id of the signature element itself, and URI_SIGNATURE_1 is the same text
        /// with "#" in front.
        /// </summary>
        public static string OBJECT_SIGNATURE_1 = "Signature_1";
        public static string OBJECT_SIGNEDINFO_1 = "Signature_1_SignedInfo_1";

        //Mensajes de error
        public static string Aplicacion = "Aplicacion";
        /// <summary>
        /// Each message key below has the same text as its field name rather than readable wording,
        /// so two keys are equal only if their strings match exactly.
        /// </summary>
        public static string CompleteCertificationRefs = "CompleteCertificationRefs";
        public static string DigestAlgAndValue = "DigestAlgAndValue";
        public static string CertificateIsNotTrust = "CertificateIsNotTrust";
        public static string DNNotValid = "DNNotValid";
        public static string ErrorCRLOCSPNotFound = "ErrorCRLOCSPNotFound";
        public static string ErrorOIDCRL = "ErrorOIDCRL";
        public static string ErrorOIDOCSP = "ErrorOIDOCSP";
        public static string ErrorSignatureSignedProperties = "ErrorSignatureSignedProperties";
        public static string ErrorSignatureKeyInfo = "ErrorSignatureKeyInfo";
        public static string ErrorUnknowElementToSign = "ErrorUnknowElementToSign";
        public static string ErrorCertificateNull = "ErrorCertificateNull";
        public static string ErrorKeyInfo = "ErrorKeyInfo";
        public static string ErrorDataObjectSignedProperies = "ErrorDataObjectSignedProperies";
        public static string ErrorPrivateKey = "ErrorPrivateKey";
        public static string ErrorToSign = "ErrorToSign";
        public static string ErrorCheckPolicy = "ErrorCheckPolicy";
        public static string ErrorCheckCertificate = "ErrorCheckCertificate";
        public static string ErrorCheckOnLineTimeStamp = "ErrorCheckOnLineTimeStamp";
        public static string ErrorCertificateNotStored = "ErrorCertificateNotStored";
        public static string ErrorCertificateVerify = "ErrorCertificateVerify";
        public static string ErrorCertificateExpired = "ErrorCertificateExpired";
        public static string ErrorUnknownCertificate = "ErrorUnknownCertificate";
        public static string ErrorCertificateRevoked = "ErrorCertificateRevoked";
        public static string ErrorCertificateRevokedDate = "ErrorCertificateRevokedDate";
        public static string ErrorNextUpdateCRL = "ErrorNextUpdateCRL";
        public static string ErrorCheckOnLineCRL = "ErrorCheckOnLineCRL";
        public static string ErrorCheckOnLineOCSP = "ErrorCheckOnLineOCSP";
        public static string ErrorCertificateId = "ErrorCertificateId";
        /// <summary>
        /// This key is a warning rather than an error: its name ties a valid signature to a revoked
        /// certificate.
        /// </summary>
        public static string WarningSignatureValidCertificateRevoked = "WarningSignatureValidCertificateRevoked";
        public static string ErrorSignNotExist = "ErrorSignNotExist";
        public static string ErrorCheckSignature = "ErrorCheckSignature";
        public static string MalformedTimeStampSTS = "MalformedTimeStampSTS";
        public static string TimeStampSTSNotValid = "TimeStampSTSNotValid";
        public static string ErrorCompleteCertificateRefs = "ErrorCompleteCertificateRefs";
        public static string MalformedTimeStampSARTS = "MalformedTimeStampSARTS";
        public static string TimeStampSARTSNotValid = "TimeStampSARTSNotValid";
        public static string CertificateNotValid = "CertificateNotValid";
        public static string ErrorCertificateValues = "ErrorCertificateValues";
        public static string ErrorRevocaionsRefs = "ErrorRevocaionsRefs";
        public static string ErrorOCSPDate = "ErrorOCSPDate";
        public static string MalformedEncapsulateTimeStamp = "MalformedEncapsulateTimeStamp";
        public static string ErrorRevocationRefsAndValues = "ErrorRevocationRefsAndValues";
        public static string ErrorFileNotFound = "ErrorFileNotFound";
        

        /// <summary>
        /// APLICACIONOCSPREQUEST and APLICACIONTIMESTAMPQUERY are the standard media types for OCSP
        /// and timestamp request bodies, so a responder checks them against the body it receives.
        /// </summary>
        public static string FACTOFFICE = "FactOffice";
        public static string APLICACIONFACTOFFICE = "application/FactOffice";        
        public static string APLICACIONOCSPREQUEST = "application/ocsp-request";
        public static string APLICACIONTIMESTAMPQUERY = "application/timestamp-query";
        /// <summary>
        /// POST and GET are HTTP method names and must stay upper case.
        /// </summary>
        public static string POST = "POST";
        public static string GET = "GET";
        /// <summary>
        /// "xmlns" is the reserved attribute name used to declare a namespace on an element.
        /// </summary>
        public static string XMLNAMESPACE = "xmlns";
        //Mensajes
        public static string ErrorNotIsFactOffice = "ErrorNotIsFactOffice";
        /// <summary>
        /// Each Node...NotExist key corresponds to one of the element names above that may be
        /// missing, for example UnsignedSignatureProperties for
        /// NodeUnsignedSignaturePropertiesNotExist.
        /// </summary>
        public static string NodeCertificateValuesNotExist = "NodeCertificateValuesNotExist";
        public static string NodeX509CertificateNotExist = "NodeX509CertificateNotExist";
        public static string NodeUnsignedSignaturePropertiesNotExist = "NodeUnsignedSignaturePropertiesNotExist";
        public static string NodeCertRefsNotExist = "NodeCertRefsNotExist";
        public static string NodeCompleteRevocationRefsNotExist = "NodeCompleteRevocationRefsNotExist";
        public static string NodeRevocationValuesNotExist = "NodeRevocationValuesNotExist";
        public static string NodeSignatureValueNotExist = "NodeSignatureValueNotExist";
        public static string NodeQualifyingPropertiesNotExist = "NodeQualifyingPropertiesNotExist";
        public static string NodeSignatureTimeStampNotExist = "NodeSignatureTimeStampNotExist";
        public static string NodeCompleteCertificateRefsNotExist = "NodeCompleteCertificateRefsNotExist";
        public static string NodeSigAndRefsTimeStampNotExist = "NodeSigAndRefsTimeStampNotExist";
        /// <summary>
        /// This is human-readable policy description text, and it contains non-ASCII letters, so
        /// the source file and any XML written from it must use an encoding that keeps those
        /// characters intact.
        /// </summary>
        public static string DESCRIPCION = "Política de firma electrónica para facturación electrónica con formato Facturae";
        /// <summary>
        /// In XAdES this value goes in the Qualifier attribute of an Identifier and states that the
        /// identifier text is to be read as a URI.
        /// </summary>
        public static string OIDAsURI = "OIDAsURI";


        //Obtenecion de la MAC-Address en esta máquina
        public static string Basic = "Basic";
        /// <summary>
        /// Win32_NetworkAdapterConfiguration is a WMI class, and IPEnabled and MacAddress are two
        /// of its properties, so these strings only have meaning in a WMI query on Windows.
        /// </summary>
        public static string IPEnabled = "IPEnabled";
        public static string MacAddress = "MacAddress";
        public static string Win32_NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";
        /// <summary>
        /// Like the message keys above, this status key has the same text as its field name.
        /// </summary>
        public static string CertificadoOK = "CertificadoOK";
        
        
    }
}
