// Example: signs an XML file at the level named on the command line with a PFX and its password,
// writes the signed file, validates it and prints its level, issuer and certificate status.
using System;
using System.Xml;
using Xades;

namespace XadesExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // EPES needs five arguments and every other level also needs the TSA URL as the sixth.
            // Too few arguments exit with 2 before the input is loaded.
            if (args.Length < 5 || (args[0] != "EPES" && args.Length < 6))
            {
                Console.Error.WriteLine("usage: mono XadesExample.exe EPES|T|C|X|XL <in.xml> <out.xml> <cert.pfx> <password> [<TSA url>]");
                return 2;
            }
            string level = args[0], pfx = args[3], password = args[4], tsa = args.Length > 5 ? args[5] : null;
            // Whitespace is kept as loaded because the signature is computed over the document's
            // nodes exactly as they stand.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(args[1]);
            var firma = new XadesSignature();
            try
            {
                switch (level)
                {
                    // XadesEpes takes the document first, while the other levels take it after the
                    // password.
                    case "EPES": firma.XadesEpes(doc, "emisor", pfx, password, "FactOffice"); break;
                    case "T": firma.XadesT("emisor", tsa, pfx, password, doc, "FactOffice"); break;
                    case "C": firma.XadesC("emisor", tsa, pfx, password, doc, "FactOffice"); break;
                    case "X": firma.XadesX("emisor", tsa, pfx, password, doc, "FactOffice"); break;
                    case "XL": firma.XadesXL("emisor", tsa, pfx, password, doc, "FactOffice"); break;
                    default: Console.Error.WriteLine("unknown level " + level); return 2;
                }
                // The file is saved before validation, so a failed validation still leaves the
                // signed output and exits with 1.
                doc.Save(args[2]);
                Console.WriteLine("signed:      " + args[2]);
                // false means enveloped: the Signature element is looked up inside the document.
                firma.XadesValidation(doc, false);
                Console.WriteLine("validation:  OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("error:       " + ex.Message);
                return 1;
            }
            Console.WriteLine("level:       " + firma.ObtenerTipoFirma(doc));
            Console.WriteLine("emisor:      " + firma.ObtenerDatosEmisor(doc));
            Console.WriteLine("certificate: " + firma.ObtenerEstadoCertificado(doc));
            return 0;
        }
    }
}
