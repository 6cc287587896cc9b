using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Stubs.Services;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Xunit;

// The tests share one stand-in server and change the process-wide proxy and console: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    static class StandIns
    {
        /// <summary>
        /// Lazy starts the server once per process. Proxy is set inside the factory, so it stays
        /// null until Server is first read.
        /// </summary>
        static readonly Lazy<StandInServer> server = new Lazy<StandInServer>(() =>
        {
            // The port comes from FreePort. The server's log goes to a synchronized StringWriter
            // that is not kept.
            var started = new StandInServer(FreePort(), Path.Combine(Path.GetTempPath(), "security-tests"), TextWriter.Synchronized(new StringWriter()));
            Proxy = new WebProxy(started.BaseUrl);
            return started;
        });

        public static WebProxy Proxy { get; private set; }

        public static int FreePort()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped before
            // returning, so the caller binds that port itself later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The library's requests (the policy document and the licence server among them) reach the
        // stand-in server as their proxy; Mono keeps a connection busy until its response is
        // closed, which the library does not do.
        public static StandInServer Server
        {
            get
            {
                StandInServer started = server.Value;
                WebRequest.DefaultWebProxy = Proxy;
                ServicePointManager.DefaultConnectionLimit = 1000;
                return started;
            }
        }

        /// <summary>
        /// Each call builds a new document with an InvoiceTotal of 121.00, so tampering in one test
        /// never reaches another.
        /// </summary>
        public static XmlDocument Facturae()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<fe:Facturae xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:fe=\"http://www.facturae.es/Facturae/2009/v3.2/Facturae\">"
                + "<FileHeader><SchemaVersion>3.2</SchemaVersion><Modality>I</Modality></FileHeader>"
                + "<Invoices><Invoice><InvoiceHeader><InvoiceNumber>F001</InvoiceNumber></InvoiceHeader>"
                + "<InvoiceTotals><InvoiceTotal>121.00</InvoiceTotal></InvoiceTotals></Invoice></Invoices></fe:Facturae>");
            return doc;
        }

        // Answers the certificate picker with the number of the line that shows the wanted
        // certificate, or with nothing.
        class Picker : TextReader
        {
            readonly StringWriter shown;
            readonly string thumbprint;

            public Picker(StringWriter shown, string thumbprint)
            {
                this.shown = shown;
                this.thumbprint = thumbprint;
            }

            /// <summary>
            /// Each call scans everything written so far, takes the first line containing the
            /// thumbprint and returns the text before its first '.'. For example, a line "2. ...
            /// &lt;thumbprint&gt;" answers "2".
            /// </summary>
            public override string ReadLine()
            {
                if (thumbprint == null)
                    return "";
                string line = shown.ToString().Split('\n').First(l => l.Contains(thumbprint));
                return line.Substring(0, line.IndexOf('.'));
            }
        }

        // Runs the action with the console's input answering the picker; returns what it wrote.
        public static string WithConsole(string thumbprint, Action action)
        {
            // Both streams are restored in finally even when the action throws;
            // NoCertificateEndsInErrorCertificateNull asserts inside the action.
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var shown = new StringWriter();
            Console.SetOut(shown);
            Console.SetIn(new Picker(shown, thumbprint));
            try
            {
                action();
                return shown.ToString();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        public static X509Certificate Issue(string subject, X509Name issuer, AsymmetricKeyParameter issuerKey, AsymmetricKeyParameter publicKey, Action<X509V3CertificateGenerator> extensions)
        {
            var gen = new X509V3CertificateGenerator();
            // The serial comes from the current ticks. notBefore lies two days back, so the
            // certificate is already valid for checks made now, and it expires in a year.
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(issuer);
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(publicKey);
            extensions(gen);
            // Signed with SHA256WITHRSA by issuerKey, so issuerKey must be an RSA key.
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKey));
        }

        public static CrlDistPoint CrlDistributionPoints(params string[] urls)
        {
            // One distribution point per URL, in the given order, each carrying only a full name.
            return new CrlDistPoint(urls.Select(url => new DistributionPoint(
                new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, url))), null, null)).ToArray());
        }

        public static X509Certificate2 WithKey(X509Certificate certificate, AsymmetricKeyParameter key)
        {
            // The key and certificate go into an in-memory PKCS#12 under the alias firmante,
            // protected by StandInCa.PfxPassword. X509Certificate2 loads it back with the private
            // key attached.
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("firmante", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(certificate) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, StandInCa.PfxPassword.ToCharArray(), new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), StandInCa.PfxPassword);
            }
        }

        public static string Error(Action action)
        {
            // Assert.Throws requires the exact type Exception, not a subclass, and returns that
            // exception's message.
            return Assert.Throws<Exception>(action).Message;
        }
    }
}
