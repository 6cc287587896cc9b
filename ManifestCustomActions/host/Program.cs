// Does the installer utility's part for ChangeManifestInstaller, which Mono's installutil cannot
// (it sets no Context, passes no parameters and keeps no state): it hands the /name=value
// parameters to the installer in its InstallContext, runs Install and then Commit, or Rollback when
// Install fails, and keeps the saved state in a file beside the installer's assembly; with /u it
// reads that state back and runs Uninstall.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ManifestCustomActions;

namespace InstallHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = args.Contains("/u") || args.Contains("/uninstall");
            // Mono's InstallContext would keep a parameter's leading '/' and lower-case its value,
            // so the parameters go into Context.Parameters as the installer utility passes them.
            var context = new InstallContext();
            foreach (string arg in args.Where(a => a.StartsWith("/") && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }
            var installer = new ChangeManifestInstaller { Context = context };
            string statePath = Path.ChangeExtension(typeof(ChangeManifestInstaller).Assembly.Location, ".InstallState");
            var formatter = new BinaryFormatter();
            try
            {
                if (uninstall)
                {
                    IDictionary savedState;
                    using (FileStream file = File.OpenRead(statePath))
                    {
                        savedState = (IDictionary)formatter.Deserialize(file);
                    }
                    installer.Uninstall(savedState);
                    File.Delete(statePath);
                    Console.WriteLine("The uninstall has completed.");
                }
                else
                {
                    var savedState = new Hashtable();
                    try
                    {
                        installer.Install(savedState);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("The install failed; rolling back.");
                        installer.Rollback(savedState);
                        throw;
                    }
                    installer.Commit(savedState);
                    using (FileStream file = File.Create(statePath))
                    {
                        formatter.Serialize(file, savedState);
                    }
                    Console.WriteLine("The install has completed.");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().FullName + ": " + ex.Message);
                return 1;
            }
        }
    }
}
