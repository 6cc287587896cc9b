// Stand-in for the certification authority behind the signer's certificate: a CA made at each
// start, which issues the signer's certificate, a certificate it has revoked and the time-stamp
// authority's certificate, signs the OCSP answers and the CRL, and installs itself and the signer
// in the user's certificate stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Stubs.Services
{
    public class StandInCa
    {
        // Country first, as a real CA encodes it, so X509Certificate2 reads it as CN=…, O=…, C=ES.
        public const string Organization = "C=ES, O=Security Stand-in";
        public const string PfxPassword = "1234";

        private readonly SecureRandom random = new SecureRandom();

        public X509Certificate Certificate { get; }
        public AsymmetricKeyParameter Key { get; }
        public X509Certificate TsaCertificate { get; }
        public AsymmetricKeyParameter TsaKey { get; }
        // Serial numbers of the certificates this CA has revoked, with the revocation time.
        public Dictionary<BigInteger, DateTime> Revoked { get; } = new Dictionary<BigInteger, DateTime>();

        public string SignerPfx { get; }
        public string RevokedPfx { get; }

        public StandInCa(string folder, string ocspUrl, string crlUrl)
        {
            DateTime now = DateTime.UtcNow;
            AsymmetricCipherKeyPair caKeys = NewKeyPair();
            Key = caKeys.Private;
            var caName = new X509Name(Organization + ", CN=Security Stand-in CA");
            Certificate = Issue(caName, caKeys.Public, now.AddYears(10),
                new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature),
                gen => gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true)));

            AsymmetricCipherKeyPair tsaKeys = NewKeyPair();
            TsaKey = tsaKeys.Private;
            TsaCertificate = Issue(new X509Name(Organization + ", CN=Security Stand-in TSA"), tsaKeys.Public, now.AddYears(2),
                new KeyUsage(KeyUsage.DigitalSignature),
                gen => gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping)));

            Action<X509V3CertificateGenerator> revocationSources = gen =>
            {
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                    new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, ocspUrl))));
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[]
                {
                    new DistributionPoint(new DistributionPointName(new GeneralNames(
                        new GeneralName(GeneralName.UniformResourceIdentifier, crlUrl))), null, null)
                }));
            };
            var signerUsage = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation);

            AsymmetricCipherKeyPair signerKeys;
            RsaPrivateCrtKeyParameters k;
            // Mono's certificate store drops a key whose D, DP, DQ or QInv, padded as Mono exports it, starts with a zero byte.
            do
            {
                signerKeys = NewKeyPair();
                k = (RsaPrivateCrtKeyParameters)signerKeys.Private;
            }
            while (k.Exponent.BitLength <= k.Modulus.BitLength - 8 || new[] { k.DP, k.DQ, k.QInv }.Any(v => v.BitLength <= k.Modulus.BitLength / 2 - 8));
            X509Certificate signer = Issue(new X509Name(Organization + ", CN=Security Stand-in Signer"), signerKeys.Public, now.AddYears(2), signerUsage, revocationSources);
            SignerPfx = WritePfx(Path.Combine(folder, "signer.pfx"), signer, signerKeys.Private);

            AsymmetricCipherKeyPair revokedKeys = NewKeyPair();
            X509Certificate revoked = Issue(new X509Name(Organization + ", CN=Security Stand-in Revoked Signer"), revokedKeys.Public, now.AddYears(2), signerUsage, revocationSources);
            RevokedPfx = WritePfx(Path.Combine(folder, "revoked.pfx"), revoked, revokedKeys.Private);
            Revoked.Add(revoked.SerialNumber, now.AddDays(-1));

            Install(signer, signerKeys.Private);
        }

        public X509Certificate2 Signer
        {
            get { return new X509Certificate2(SignerPfx, PfxPassword); }
        }

        public X509Certificate2 RevokedSigner
        {
            get { return new X509Certificate2(RevokedPfx, PfxPassword); }
        }

        public AsymmetricCipherKeyPair NewKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            return generator.GenerateKeyPair();
        }

        private X509Certificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, DateTime notAfter, KeyUsage usage, Action<X509V3CertificateGenerator> extensions)
        {
            var gen = new X509V3CertificateGenerator();
            // A positive serial whose first byte is below 0x80, so that it reads the same signed
            // or unsigned.
            byte[] serial = new byte[8];
            random.NextBytes(serial);
            serial[0] = (byte)(0x10 + serial[0] % 0x60);
            gen.SetSerialNumber(new BigInteger(1, serial));
            gen.SetIssuerDN(Certificate == null ? subject : Certificate.SubjectDN);
            gen.SetSubjectDN(subject);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            gen.SetNotAfter(notAfter);
            gen.SetPublicKey(publicKey);
            gen.AddExtension(X509Extensions.KeyUsage, true, usage);
            extensions(gen);
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key, random));
        }

        private string WritePfx(string path, X509Certificate certificate, AsymmetricKeyParameter key)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("signer", new AsymmetricKeyEntry(key),
                new[] { new X509CertificateEntry(certificate), new X509CertificateEntry(Certificate) });
            using (var file = File.Create(path))
            {
                store.Save(file, PfxPassword.ToCharArray(), random);
            }
            return path;
        }

        // Puts the CA in the user's CertificateAuthority and Root stores and the signer, with its
        // private key, in the user's My store, after taking out what an earlier start left there
        // under the same names: the library takes the first certificate whose name matches.
        private void Install(X509Certificate signer, AsymmetricKeyParameter signerKey)
        {
            var ca = new X509Certificate2(Certificate.GetEncoded());
            var signer2 = new X509Certificate2(signer.GetEncoded());
            Replace(StoreName.CertificateAuthority, ca, c => c.Subject == ca.Subject);
            Replace(StoreName.Root, ca, c => c.Subject == ca.Subject);
            Replace(StoreName.My, signer2, c => c.Issuer == ca.Subject);

            // Mono's store keeps no private key: it looks a stored certificate's key up in the key
            // container named by the hash of its tbsCertificate (SHA-256 for sha256WithRSA).
            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(signer.GetTbsCertificate());
            }
            var parameters = new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", "") };
            using (var rsa = new RSACryptoServiceProvider(parameters))
            {
                // Mono writes the container when this is set, so the key goes in first.
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)signerKey));
                rsa.PersistKeyInCsp = true;
            }
        }

        private static void Replace(StoreName name, X509Certificate2 certificate, Func<X509Certificate2, bool> stale)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 old in store.Certificates.Cast<X509Certificate2>().Where(stale).ToList())
            {
                store.Remove(old);
            }
            store.Add(certificate);
            store.Close();
        }
    }
}
