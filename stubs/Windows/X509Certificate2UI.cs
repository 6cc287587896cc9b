// Stand-in for the Windows certificate dialogs (X509Certificate2UI), which Mono does not
// implement: a plain console picker. It writes the title, the message and the certificates
// numbered, and reads the chosen number from standard input; DisplayCertificate writes the
// certificate's details. Compiled into Xades as an internal class, it takes the place of
// System.Security's type (warning CS0436).
namespace System.Security.Cryptography.X509Certificates
{
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            var selected = new X509Certificate2Collection();
            Console.WriteLine(title);
            Console.WriteLine(message);
            int count = certificates == null ? 0 : certificates.Count;
            for (int i = 0; i < count; i++)
            {
                Console.WriteLine("{0}. {1} (emisor: {2}, huella: {3})", i + 1, certificates[i].Subject, certificates[i].Issuer, certificates[i].Thumbprint);
            }
            Console.Write("> ");
            int choice;
            if (int.TryParse(Console.ReadLine(), out choice) && choice >= 1 && choice <= count)
            {
                selected.Add(certificates[choice - 1]);
            }
            return selected;
        }

        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            Console.WriteLine("Sujeto: " + certificate.Subject);
            Console.WriteLine("Emisor: " + certificate.Issuer);
            Console.WriteLine("Número de serie: " + certificate.SerialNumber);
            Console.WriteLine("Válido desde: " + certificate.NotBefore.ToString("u"));
            Console.WriteLine("Válido hasta: " + certificate.NotAfter.ToString("u"));
            Console.WriteLine("Huella digital: " + certificate.Thumbprint);
        }
    }
}
