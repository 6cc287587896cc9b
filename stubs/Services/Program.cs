// Runs the stand-in servers as a program: mono Services.exe <port> <folder>. It writes the signer's
// PFX files into the folder and prints every request it serves.
using System;
using System.Threading;

namespace Stubs.Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono Services.exe <port> <folder>");
                Environment.Exit(2);
            }
            var server = new StandInServer(int.Parse(args[0]), args[1], Console.Out);
            Console.WriteLine("Stand-in servers on {0} (also as an HTTP proxy)", server.BaseUrl);
            Console.WriteLine("  policy document  {0}", server.PolicyFile);
            Console.WriteLine("  TSA              {0}  and, with user {1} and password {2}, {3}", server.TsaUrl, StandInServer.TsaUser, StandInServer.TsaPassword, server.TsaWithCredentialsUrl);
            Console.WriteLine("  OCSP / CRL       {0}  {1}", server.OcspUrl, server.CrlUrl);
            Console.WriteLine("  signer           {0}  (PFX {1}, password {2})", server.Ca.Signer.Subject, server.Ca.SignerPfx, StandInCa.PfxPassword);
            Console.WriteLine("  revoked signer   {0}  (PFX {1})", server.Ca.RevokedSigner.Subject, server.Ca.RevokedPfx);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
