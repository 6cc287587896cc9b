using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace Xades
{
    class Utils
    {
        public static X509Certificate ReadCertificate(X509Certificate2 certMS)
        {
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate cert = parser.ReadCertificate(certMS.RawData);
            return cert;
        }

        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            if (initialLength < 1)
            {
                initialLength = 51200;
            }

            byte[] buffer = new byte[initialLength];
            byte[] read = new byte[51200];

            int num = 0;
            int num2 = 0;
            num2 = stream.Read(read, 0, 51200);
            byte[] numArray;
            while (num2 > 0)
            {
                if (num + num2 >= buffer.Length)
                {
                    numArray = new byte[buffer.Length * 2];
                    Array.Copy(buffer, numArray, buffer.Length);
                    buffer = numArray;
                    Array.Copy(read, 0, buffer, num, num2);
                    num = num + num2;
                }
                else
                {
                    Array.Copy(read, 0, buffer, num, num2);
                    num = num + num2;
                }

                num2 = stream.Read(read, 0, 51200);
            }

            byte[] numArray1 = new byte[num];
            Array.Copy(buffer, numArray1, (long)num);
            return numArray1;
        }

        public static string obtenerIssuerName(string name)
        {
            string str = name;
            string[] strArrays = str.Split(new char[] { '=' });
            List<string> strs = new List<string>();
            string end = "";
            for (int i = 0; i < (int)strArrays.Length - 1; i++)
            {
                if (i == 0)
                {
                    end = string.Concat(strArrays[i], "=", strArrays[i + 1].Substring(0, strArrays[i + 1].IndexOf(',')));
                }
                else if (i != (int)strArrays.Length - 2)
                {
                    end = string.Concat(strArrays[i].Substring(strArrays[i].LastIndexOf(',') + 1), "=", strArrays[i + 1].Substring(0, strArrays[i + 1].LastIndexOf(',')));
                }
                else
                {
                    end = string.Concat(strArrays[i].Substring(strArrays[i].LastIndexOf(',') + 1), "=", strArrays[i + 1]);
                }

                strs.Add(end);
            }

            int num = strs.Count - 1;
            string item = "";
            for (; num > 0; num--)
            {
                item = string.Concat(item, strs.ElementAt(num), ",");
            }

            item = string.Concat(item, strs.ElementAt(0));
            return item;
        }

        public static X509Certificate2 BuscarCertificado(System.Security.Cryptography.X509Certificates.X509Certificate certificado)
        {
            bool flag = false;

            try
            {
                X509Store x509Store = new X509Store(StoreName.CertificateAuthority);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
                X509Certificate2 cerAutoridad = null;
                while (enumerator.MoveNext() && !flag)
                {
                    if (enumerator.Current.Subject.Equals(certificado.Issuer))
                    {
                        cerAutoridad = enumerator.Current;
                        flag = true;
                    }
                }

                if (!flag)
                {
                    x509Store = new X509Store(StoreName.Root);
                    x509Store.Open(OpenFlags.ReadOnly);
                    certificates = x509Store.Certificates;
                    enumerator = certificates.GetEnumerator();
                    while (enumerator.MoveNext() && !flag)
                    {
                        if (enumerator.Current.Subject.Equals(certificado.Issuer))
                        {
                            cerAutoridad = enumerator.Current;
                            flag = true;
                        }
                    }
                }

                x509Store.Close();
                return cerAutoridad;
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorCheckCertificate);
            }
        }

        public static byte[] getSHA1(byte[] signedValue)
        {
            SHA1 sHA1 = SHA1.Create();
            sHA1.ComputeHash(signedValue);
            return sHA1.Hash;
        }

        public static TimeStampResponse getTSResponse(byte[] hash, string user, string password, string serverTimestamp)
        {
            byte[] numArray;
            TimeStampResponse instance = null;

            try
            {
                Uri uri = new Uri(serverTimestamp);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.ContentType = Consts.APLICACIONTIMESTAMPQUERY;
                httpWebRequest.Method = Consts.POST;
                CredentialCache credentialCaches = new CredentialCache();
                credentialCaches.Add(uri, "Basic", new NetworkCredential(user, password));
                httpWebRequest.Credentials = credentialCaches;
                Stream requestStream = httpWebRequest.GetRequestStream();
                TimeStampRequestGenerator certReq = new TimeStampRequestGenerator();
                certReq.SetCertReq(true);
                certReq.SetReqPolicy("0.4.0.2023.1.1");
                BigInteger bigInteger = BigInteger.ValueOf((long)DateTime.Now.Millisecond);
                TimeStampRequest timeStampRequest = certReq.Generate(X509ObjectIdentifiers.IdSha1.Id, hash, bigInteger);
                byte[] encoded = timeStampRequest.GetEncoded();
                requestStream.Write(encoded, 0, (int)encoded.Length);
                requestStream.Close();
                WebResponse response = httpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                MemoryStream memoryStream = new MemoryStream();
                byte[] numArray1 = new byte[1024];
                for (int i = responseStream.Read(numArray1, 0, (int)numArray1.Length); i > 0; i = responseStream.Read(numArray1, 0, (int)numArray1.Length))
                {
                    memoryStream.Write(numArray1, 0, i);
                }

                numArray = memoryStream.ToArray();

                instance = new TimeStampResponse(numArray);
                instance.Validate(timeStampRequest);
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorCheckOnLineTimeStamp);
            }

            return instance;
        }

        public static void ValidarCertificado(X509Certificate2 certificado, XmlDocument xmlDoc)
        {
            X509Certificate x509Certificate = ReadCertificate(certificado);
            X509Certificate2 x509Certificate2 = null;
            try
            {
                x509Certificate2 = BuscarCertificado(certificado);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            if (x509Certificate2 == null)
            {
                throw new Exception(Consts.ErrorCertificateNotStored);
            }
            else
            {
                X509Certificate x509Certificate1 = ReadCertificate(x509Certificate2);
                try
                {
                    x509Certificate.Verify(x509Certificate1.GetPublicKey());
                }
                catch (Exception exception1)
                {
                    throw new Exception(Consts.ErrorCertificateVerify);
                }

                if (!comprobarFecha(certificado))
                {
                    throw new Exception(Consts.ErrorCertificateExpired);
                }
                else
                {
                    try
                    {
                        ComprobarOSCP(certificado, x509Certificate2, xmlDoc);
                    }
                    catch (Exception exception2)
                    {
                        if (exception2.Message.Equals(Consts.ErrorCertificateRevoked) || exception2.Message.Equals(Consts.WarningSignatureValidCertificateRevoked))
                        {
                            throw exception2;
                        }
                        try
                        {
                            ComprobarCRL(certificado, xmlDoc);
                        }
                        catch (Exception exception3)
                        {
                            throw exception3;
                        }
                    }
                }
            }
        }

        public static bool comprobarFecha(System.Security.Cryptography.X509Certificates.X509Certificate certificado)
        {
            DateTime dateTime = Convert.ToDateTime(certificado.GetEffectiveDateString());
            DateTime dateTime1 = Convert.ToDateTime(certificado.GetExpirationDateString());
            DateTime now = DateTime.Now;
            if (now <= dateTime || now >= dateTime1)
            {
                return false;
            }

            return true;
        }

        public static void ComprobarOSCP(X509Certificate2 certificado, X509Certificate2 certificadoAlmacen, XmlDocument xmlDoc)
        {
            string aIAOCSP;
            try
            {
                aIAOCSP = Utils.getAIAOCSP(certificado);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            if (string.IsNullOrEmpty(aIAOCSP))
            {
                throw new Exception(Consts.ErrorOIDOCSP);
            }

            if (aIAOCSP != "")
            {
                if (aIAOCSP != null)
                {
                    if (certificado == null)
                    {
                        return;
                    }

                    if (certificado != null)
                    {
                        try
                        {
                            Utils.getOCSPStatus(certificadoAlmacen, certificado, aIAOCSP, xmlDoc);
                        }
                        catch (Exception exception1)
                        {
                            throw exception1;
                        }
                    }
                }
            }
        }

        public static void ComprobarCRL(X509Certificate2 certificado, XmlDocument xmlDoc)
        {
            List<string> list = null;
            byte[] numArray = null;
            try
            {
                list = getAIACRL(certificado);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(list.ElementAt<string>(i));
                    webRequest.Timeout = 25000;
                    WebResponse response = webRequest.GetResponse();
                    numArray = Utils.ReadFully(response.GetResponseStream(), 0);
                    try
                    {
                        X509CrlParser x509CrlParser = new X509CrlParser();
                        X509Crl x509Crl = x509CrlParser.ReadCrl(numArray);
                        x509Crl.Verify(Utils.ReadCertificate(Utils.BuscarCertificado(certificado)).GetPublicKey());
                        bool flag = x509Crl.IsRevoked(Utils.ReadCertificate(certificado));
                        DateTime dateTime = Utils.ObtenerfechaFirma(xmlDoc);
                        DateTime now = DateTime.UtcNow;
                        if (flag)
                        {
                            if (dateTime == DateTime.MinValue)
                            {
                                throw new Exception(Consts.ErrorCertificateRevoked);
                            }
                            else
                            {
                                X509CrlEntry revokedCertificate = x509Crl.GetRevokedCertificate(Utils.ReadCertificate(certificado).SerialNumber);
                                DateTime revocationDate = revokedCertificate.RevocationDate;
                                if (revocationDate < dateTime)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevokedDate);
                                }
                                else if (revocationDate > now)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevokedDate);
                                }
                                else if (now > revocationDate && revocationDate > dateTime)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                            }
                        }
                        else if (x509Crl.NextUpdate.Value >= now)
                        {
                            break;
                        }
                        else
                        {
                            throw new Exception(Consts.ErrorNextUpdateCRL);
                        }
                    }
                    catch (Exception exception3)
                    {
                        throw exception3;
                    }
                }
                catch (Exception exception4)
                {
                    if (exception4.Message.Equals(Consts.ErrorCertificateRevokedDate) || exception4.Message.Equals(Consts.ErrorCertificateRevoked) || exception4.Message.Equals(Consts.ErrorNextUpdateCRL))
                    {
                        throw exception4;
                    }
                    else if (i == list.Count - 1)
                    {
                        throw new Exception(Consts.ErrorCheckOnLineCRL);
                    }
                }
            }
        }

        public static string getAIAOCSP(X509Certificate2 cert)
        {
            try
            {
                X509Extension aIAExtension = null;
                X509ExtensionEnumerator enumerator1 = cert.Extensions.GetEnumerator();
                while (enumerator1.MoveNext())
                {
                    X509Extension current = enumerator1.Current;
                    if (current.Oid.Value == "1.3.6.1.5.5.7.1.1")
                    {
                        aIAExtension = current;
                    }
                }

                if (aIAExtension == null)
                {
                    return null;
                }

                DerSequence asn1Object = new DerSequence(Asn1Object.FromByteArray(aIAExtension.RawData));

                DerObjectIdentifier instance = new DerObjectIdentifier("1.3.6.1.5.5.7.48.1");
                IEnumerator enumerator = ((Asn1Sequence)asn1Object).GetEnumerator();

                while (enumerator.MoveNext())
                {
                    Asn1Encodable current1 = (Asn1Encodable)enumerator.Current;
                    Asn1Sequence asn1Sequence = Asn1Sequence.GetInstance(current1.ToAsn1Object());

                    IEnumerator enumerator2 = asn1Sequence.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        Asn1Encodable current2 = (Asn1Encodable)enumerator2.Current;
                        Asn1Sequence accessDescription = Asn1Sequence.GetInstance(current2.ToAsn1Object());
                        if (accessDescription.Count < 2 || accessDescription.Count > 3)
                        {
                            return null;
                        }

                        DerObjectIdentifier resultT1 = DerObjectIdentifier.GetInstance(accessDescription[0].ToAsn1Object());
                        if (accessDescription.Count == 3)
                        {
                            DerBoolean.GetInstance(accessDescription[1].ToAsn1Object());
                        }

                        Asn1OctetString resultT4 = Asn1OctetString.GetInstance(accessDescription[accessDescription.Count - 1].ToAsn1Object());

                        System.Text.ASCIIEncoding asen = new System.Text.ASCIIEncoding();
                        String msjTest = asen.GetString(resultT4.GetOctets());
                        if (instance.Equals(resultT1))
                        {
                            return msjTest;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorOIDOCSP);
            }

            return null;
        }

        public static void getOCSPStatus(X509Certificate2 issuer, X509Certificate2 cert, string serviceAddr, XmlDocument xmlDoc)
        {
            OcspResp ocspResp = null;
            X509Certificate x509Certificate = Utils.ReadCertificate(issuer);
            X509Certificate x509Certificate1 = Utils.ReadCertificate(cert);

            CertificateID certificateID = new CertificateID("1.3.14.3.2.26", x509Certificate, x509Certificate1.SerialNumber);
            try
            {
                OcspReqGenerator ocspReqGenerator = new OcspReqGenerator();
                ocspReqGenerator.AddRequest(certificateID);
                OcspReq ocspReq = ocspReqGenerator.Generate();
                byte[] encoded = ocspReq.GetEncoded();
                Uri uri = new Uri(serviceAddr);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.ContentType = Consts.APLICACIONOCSPREQUEST;
                httpWebRequest.Method = Consts.POST;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(encoded, 0, (int)encoded.Length);
                requestStream.Close();
                WebResponse response = httpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                MemoryStream memoryStream = new MemoryStream();
                byte[] numArray = new byte[1024];
                for (int i = responseStream.Read(numArray, 0, (int)numArray.Length); i > 0; i = responseStream.Read(numArray, 0, (int)numArray.Length))
                {
                    memoryStream.Write(numArray, 0, i);
                }

                byte[] numArray1 = memoryStream.ToArray();
                ocspResp = new OcspResp(numArray1);
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorCheckOnLineOCSP);
            }

            switch (ocspResp.Status)
            {
                case 0:
                    {
                        BasicOcspResp responseObject = (BasicOcspResp)ocspResp.GetResponseObject();
                        if (!VerificarFirmaOCSP(responseObject, x509Certificate))
                        {
                            throw new Exception(Consts.ErrorCheckOnLineOCSP);
                        }

                        SingleResp singleResp = responseObject.Responses[0];
                        CertificateID certID = singleResp.GetCertID();
                        object certStatus = singleResp.GetCertStatus();
                        if (certStatus == null)
                        {
                            if (certificateID.Equals(certID))
                            {
                                break;
                            }

                            throw new Exception(Consts.ErrorCertificateId);
                        }
                        else
                        {
                            if (certStatus is RevokedStatus)
                            {
                                DateTime dateTime = Utils.ObtenerfechaFirma(xmlDoc);
                                if (dateTime == DateTime.MinValue)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                                else if (((RevokedStatus)certStatus).RevocationTime <= dateTime)
                                {
                                    throw new Exception(Consts.ErrorCertificateRevoked);
                                }
                                else
                                {
                                    throw new Exception(Consts.WarningSignatureValidCertificateRevoked);
                                }
                            }

                            if (certStatus is UnknownStatus)
                            {
                                throw new Exception(Consts.ErrorUnknownCertificate);
                            }
                        }

                        break;
                    }
                case 1:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case 2:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case 3:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case 5:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                case 6:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
                default:
                    {
                        throw new Exception(Consts.ErrorCheckOnLineOCSP);
                    }
            }
        }

        public static bool VerificarFirmaOCSP(BasicOcspResp resp, X509Certificate issuer)
        {
            try
            {
                if (resp.Verify(issuer.GetPublicKey()))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            X509Certificate[] certs = resp.GetCerts();
            if (certs == null)
            {
                return false;
            }

            foreach (X509Certificate responder in certs)
            {
                try
                {
                    IList eku = responder.GetExtendedKeyUsage();
                    if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id))
                    {
                        continue;
                    }

                    responder.Verify(issuer.GetPublicKey());
                    responder.CheckValidity();
                    if (resp.Verify(responder.GetPublicKey()))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        public static List<string> getAIACRL(X509Certificate2 cert)
        {
            List<string> strs;
            try
            {
                X509Extension aIAExtension = null;
                X509ExtensionEnumerator enumerator = cert.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Extension current = enumerator.Current;
                    if (current.Oid.Value == "2.5.29.31")
                    {
                        aIAExtension = current;
                    }
                }

                if (aIAExtension == null)
                {
                    throw new Exception();
                }
                else
                {
                    DerSequence asn1Object = new DerSequence(Asn1Object.FromByteArray(aIAExtension.RawData));

                    List<string> strs1 = new List<string>();
                    foreach (DistributionPoint distributionPoint in CrlDistPoint.GetInstance(asn1Object[0]).GetDistributionPoints())
                    {
                        if (distributionPoint.DistributionPointName != null && distributionPoint.DistributionPointName.PointType == DistributionPointName.FullName)
                        {
                            foreach (GeneralName generalName in GeneralNames.GetInstance(distributionPoint.DistributionPointName.Name).GetNames())
                            {
                                if (generalName.TagNo == GeneralName.UniformResourceIdentifier)
                                {
                                    strs1.Add(DerIA5String.GetInstance(generalName.Name).GetString());
                                }
                            }
                        }
                    }

                    strs = strs1;
                }
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorOIDCRL);
            }

            return strs;
        }

        public static DateTime ObtenerfechaFirma(XmlDocument xmlDoc)
        {
            DateTime minValue;
            XmlElement xmlElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.SigningTime).Item(0);
            if (xmlElement == null)
            {
                xmlElement = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.SigningTime)).Item(0);
            }

            if (xmlElement != null)
            {
                minValue = DateTime.Parse(xmlElement.InnerText);
            }
            else
            {
                minValue = DateTime.MinValue;
            }

            return minValue;
        }

        public static X509Certificate2 GetCertificate()
        {
            X509Certificate2 item = null;
            X509Certificate2Collection x509Certificate2Collections = X509Certificate2UI.SelectFromCollection(Utils.GetAll(), "Certificados", "Seleccione el certificado para firmar", X509SelectionFlag.SingleSelection);
            if (x509Certificate2Collections.Count > 0)
            {
                X509Certificate2Enumerator enumerator = x509Certificate2Collections.GetEnumerator();
                enumerator.MoveNext();
                item = enumerator.Current;
            }

            return item;
        }

        public static X509Certificate2Collection GetAll()
        {
            X509Certificate2Collection x509Certificate2Collections1;
            int i;
            X509Extension extension;
            X509KeyUsageExtension x509KeyUsageExtension;
            try
            {
                X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                X509Certificate2Collection x509Certificate2Collections2 = new X509Certificate2Collection();
                for (i = 0; i < certificates.Count; i++)
                {
                    X509ExtensionEnumerator enumerator = certificates[i].Extensions.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        extension = enumerator.Current;
                        if (extension.Oid.Value == "2.5.29.15")
                        {
                            x509KeyUsageExtension = (X509KeyUsageExtension)extension;
                            if ((x509KeyUsageExtension.KeyUsages & X509KeyUsageFlags.DigitalSignature) == X509KeyUsageFlags.DigitalSignature)
                            {
                                x509Certificate2Collections2.Add((X509Certificate2)certificates[i]);
                            }
                        }
                    }
                }

                x509Store.Close();
                x509Certificate2Collections1 = x509Certificate2Collections2;
            }
            catch (CryptographicException cryptographicException)
            {
                x509Certificate2Collections1 = null;
            }

            return x509Certificate2Collections1;
        }

        public static X509Certificate2 BuscarCertificadoPorDN(string dn)
        {
            bool flag = false;

            try
            {
                X509Store x509Store = new X509Store(StoreName.My);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certificates = x509Store.Certificates;
                X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
                X509Certificate2 cerAutoridad = null;
                while (enumerator.MoveNext() && !flag)
                {
                    if (enumerator.Current.Subject.Equals(dn))
                    {
                        cerAutoridad = enumerator.Current;
                        flag = true;
                    }
                }

                x509Store.Close();
                return cerAutoridad;
            }
            catch (Exception exception)
            {
                throw new Exception(Consts.ErrorCheckCertificate);
            }
        }

        public static string LeerMACAddress()
        {
            var mc = new System.Management.ManagementClass(Consts.Win32_NetworkAdapterConfiguration);
            var moc = mc.GetInstances();
            string MACAddress = string.Empty;
            foreach (var o in moc)
            {
                var mo = (System.Management.ManagementObject)o;
                if (string.IsNullOrEmpty(MACAddress))
                {
                    if ((bool)mo[Consts.IPEnabled] == true)
                        MACAddress = mo[Consts.MacAddress].ToString();
                    mo.Dispose();
                }
            }
            return MACAddress;
        }

        public static bool comprobarAplicaicon(string aplicacion)
        {
            bool APLICACION_VALIDA = true;

            if (!aplicacion.Equals(Consts.FACTOFFICE))
            {
                try
                {
                    String mac = Utils.LeerMACAddress();
                    String mac64 = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(mac));
                    HttpWebRequest httpWReq =
                    (HttpWebRequest)WebRequest.Create(Consts.URI_APLICATION + "?a=" + mac64);
                    httpWReq.ContentType = Consts.APLICACIONFACTOFFICE;
                    httpWReq.Method = Consts.POST;
                    httpWReq.ProtocolVersion = HttpVersion.Version10;
                    httpWReq.ContentLength = mac64.Length;
                    Stream newStream = httpWReq.GetRequestStream();
                    newStream.Write(System.Text.Encoding.ASCII.GetBytes(mac64), 0, mac64.Length);
                    newStream.Flush();
                    newStream.Close();

                    WebResponse response = httpWReq.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    String resp = reader.ReadToEnd();
                    resp = resp.Substring(resp.IndexOf("<p>") + 3, 2);
                    if (resp.Equals("0K"))
                        APLICACION_VALIDA = false;
                }
                catch (Exception e)
                {
                    APLICACION_VALIDA = true;
                }
            }
            return APLICACION_VALIDA;
        }

        public static X509Certificate2 getCertificado(XmlDocument xmlDoc)
        {
            XmlElement item = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            X509Certificate2 xX509Certificate = null;

            if (item == null)
            {
                item = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName("ds:" + Consts.X509Certificate).Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeX509CertificateNotExist);
            }

            try
            {
                byte[] rawData = Convert.FromBase64String(item.FirstChild.Value);
                X509CertificateParser x509CertificateParser = new X509CertificateParser();
                xX509Certificate = new X509Certificate2(rawData);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return xX509Certificate;
        }

        public static List<X509Certificate2> GetCertificatesList(XmlDocument xmlDoc)
        {
            List<X509Certificate2> x509Certificate2s = new List<X509Certificate2>();
            XmlElement item = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(Consts.X509Certificate).Item(0);
            if (item == null)
            {
                item = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(string.Concat("ds:", Consts.X509Certificate)).Item(0);
                if (item == null)
                {
                    throw new Exception(Consts.NodeX509CertificateNotExist);
                }
            }

            byte[] numArray = Convert.FromBase64String(item.FirstChild.Value);
            X509Certificate2 x509Certificate2 = new X509Certificate2(numArray);
            while (!x509Certificate2.Issuer.Equals(x509Certificate2.Subject))
            {
                x509Certificate2 = Utils.BuscarCertificado(x509Certificate2);
                if (x509Certificate2 == null)
                {
                    throw new Exception(Consts.CertificateIsNotTrust);
                }

                x509Certificate2s.Add(x509Certificate2);
            }

            return x509Certificate2s;
        }

        public static bool addCRLList(X509Certificate2 certificado, List<X509Crl> listaCRL)
        {
            List<string> list = null;
            byte[] numArray = null;
            try
            {
                list = getAIACRL(certificado);
                for (int i = 0; i < list.Count; i++)
                {
                    try
                    {
                        WebRequest webRequest = WebRequest.Create(list.ElementAt<string>(i));
                        webRequest.Timeout = 25000;
                        WebResponse response = webRequest.GetResponse();
                        numArray = Utils.ReadFully(response.GetResponseStream(), 0);

                        X509CrlParser x509CrlParser = new X509CrlParser();
                        X509Crl x509Crl = x509CrlParser.ReadCrl(numArray);
                        listaCRL.Add(x509Crl);
                        return true;

                    }
                    catch (Exception exception4)
                    {
                    }
                }

                return false;

            }

            catch (Exception exception)
            {
                return false;
            }
        }

        public static bool addOCSPList(X509Certificate2 certificado, List<OcspResp> listaOCSP)
        {

            X509Certificate2 certificadoAlmacen = BuscarCertificado(certificado);
            string aIAOCSP;
            try
            {
                aIAOCSP = Utils.getAIAOCSP(certificado);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            if (aIAOCSP != "")
            {
                if (aIAOCSP != null)
                {
                    if (certificado == null)
                    {
                        return false;
                    }
                    if (certificado != null)
                    {
                        try
                        {
                            OcspResp ocspResp = null;

                            X509Certificate x509Certificate = Utils.ReadCertificate(certificadoAlmacen);

                            X509Certificate x509Certificate1 = Utils.ReadCertificate(certificado);

                            CertificateID certificateID = new CertificateID("1.3.14.3.2.26", x509Certificate, x509Certificate1.SerialNumber);
                            try
                            {
                                OcspReqGenerator ocspReqGenerator = new OcspReqGenerator();
                                ocspReqGenerator.AddRequest(certificateID);
                                OcspReq ocspReq = ocspReqGenerator.Generate();
                                byte[] encoded = ocspReq.GetEncoded();
                                Uri uri = new Uri(aIAOCSP);
                                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                                httpWebRequest.ContentType = Consts.APLICACIONOCSPREQUEST;
                                httpWebRequest.Method = Consts.POST;
                                Stream requestStream = httpWebRequest.GetRequestStream();
                                requestStream.Write(encoded, 0, (int)encoded.Length);
                                requestStream.Close();
                                WebResponse response = httpWebRequest.GetResponse();
                                Stream responseStream = response.GetResponseStream();
                                MemoryStream memoryStream = new MemoryStream();
                                byte[] numArray = new byte[1024];
                                for (int i = responseStream.Read(numArray, 0, (int)numArray.Length); i > 0; i = responseStream.Read(numArray, 0, (int)numArray.Length))
                                {
                                    memoryStream.Write(numArray, 0, i);
                                }

                                byte[] numArray1 = memoryStream.ToArray();
                                ocspResp = new OcspResp(numArray1);
                                if (ocspResp.Status != OcspRespStatus.Successful)
                                {
                                    return false;
                                }
                                listaOCSP.Add(ocspResp);
                                return true;
                            }
                            catch (Exception exception1)
                            {

                                throw new Exception(Consts.ErrorCheckOnLineOCSP);
                            }
                        }
                        catch (Exception exception2)
                        {


                            throw exception2;
                        }
                    }
                }
            }
            return false;
        }

        public static string StructureValidation(XmlDocument xmlDoc)
        {
            try
            {
                Utils.ValidationXLStructure(xmlDoc);
                return "XADES-XL";
            }
            catch (Exception exception1)
            {
                try
                {
                    Utils.ValidationXStructure(xmlDoc);
                    return "XADES-X";
                }
                catch (Exception exception)
                {
                    try
                    {
                        Utils.ValidationCStructure(xmlDoc);
                        return "XADES-C";
                    }
                    catch (Exception exception2)
                    {
                        try
                        {
                            Utils.ValidationTStructure(xmlDoc);
                            return "XADES-T";
                        }
                        catch (Exception exception3)
                        {
                            return "XADES-EPES";
                        }
                    }
                }
            }

        }

        private static void ValidationTStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.SignatureTimeStamp);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.SignatureTimeStamp));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeSignatureTimeStampNotExist);
            }
        }

        private static void ValidationCStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationTStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CompleteCertificateRefs);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.CompleteCertificateRefs));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCompleteCertificateRefsNotExist);
            }

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CompleteRevocationRefs);
            item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.CompleteRevocationRefs));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCompleteRevocationRefsNotExist);
            }
        }

        private static void ValidationXStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationCStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.SigAndRefsTimeStamp);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.SigAndRefsTimeStamp));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.RefsOnlyTimeStamp);
                item = (XmlElement)elementsByTagName.Item(0);
                if (item == null)
                {
                    elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.RefsOnlyTimeStamp));
                    item = (XmlElement)elementsByTagName.Item(0);
                }

                if (item == null)
                {
                    throw new Exception(Consts.NodeSigAndRefsTimeStampNotExist);
                }
            }
        }

        private static void ValidationXLStructure(XmlDocument xmlDocument)
        {
            XmlNodeList elementsByTagName;
            Utils.ValidationXStructure(xmlDocument);

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.CertificateValues);
            XmlElement item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.CertificateValues));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeCertificateValuesNotExist);
            }

            elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(Consts.RevocationValues);
            item = (XmlElement)elementsByTagName.Item(0);
            if (item == null)
            {
                elementsByTagName = xmlDocument.DocumentElement.GetElementsByTagName(string.Concat("xades:", Consts.RevocationValues));
                item = (XmlElement)elementsByTagName.Item(0);
            }

            if (item == null)
            {
                throw new Exception(Consts.NodeRevocationValuesNotExist);
            }
        }
    }
}
