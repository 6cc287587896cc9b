/*
 * Runs the installer custom action end to end by starting InstallHost.exe under mono, then
 * inspects what it left behind. HOME and XDG_CONFIG_HOME point at a per-instance temporary
 * directory. The constructor seeds twelve minimal .dotx packages under DataDir. Install builds the
 * host's command line from optional pieces, and InclusionList reads back every values.xml of the
 * registry in that home. xUnit creates a new instance for each test, so every test gets its own
 * home, and Dispose deletes it recursively.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.VisualStudio.Tools.Applications;
using Xunit;

namespace Security.Tests
{
    // Runs the installer custom action through its host program, as a user would, in a home of its
    // own: the templates, the inclusion list (Mono's registry) and the user data stay in there.
    public class InstallerTests : IDisposable
    {
        const string AddIn = "file:///opt/Facturae/FacturaeAddIn.vsto";
        const string TemplatesManifest = "file:///opt/Facturae/FacturaeTemplates.vsto";

        readonly string home = Path.Combine(Path.GetTempPath(), "security-installer-" + Guid.NewGuid());
        readonly string[] templates;
        /// <summary>
        /// Standard output and error of the last Host run, concatenated. It serves as the assertion
        /// message and is searched for exception text.
        /// </summary>
        string output;

        string DataDir
        {
            get { return Path.Combine(home, ".config", "Microsoft Office Word Facturae Add-In", "Datos de Programa"); }
        }

        public InstallerTests()
        {
            // Twelve paths, three languages by four names, in language-major order: a template's
            // index is language index × 4 + name index.
            templates = (from lang in new[] { "es-ES", "en-US", "ca-ES" }
                         from name in new[] { "FacturaeBasica", "RectificativaBasica", "Emitida_por_Tercero", "Rectificativa_por_tercero" }
                         select Path.Combine(DataDir, "Templates", lang, name + ".dotx")).ToArray();
            foreach (string template in templates)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(template));
                // Each template is an empty zip package holding only a [Content_Types].xml entry.
                // The install test then expects ServerDocument.IsCustomized to report true for it.
                using (ZipArchive package = ZipFile.Open(template, ZipArchiveMode.Create))
                {
                    package.CreateEntry("[Content_Types].xml");
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(home, true);
        }

        int Host(params string[] args)
        {
            // Only the host path is quoted; the arguments are joined unquoted. An empty string
            // from Install therefore adds just an extra space.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallHost.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end.
                // Reading both synchronously one after the other could block if the host filled
                // the error pipe first.
                string error = host.StandardError.ReadToEndAsync().Result;
                output = host.StandardOutput.ReadToEnd() + error;
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        /// <summary>
        /// Every parameter defaults to a valid value. A null drops its argument entirely, while an
        /// empty assemblyLocation still sends "/assemblyLocation=" with nothing after it; this is
        /// how the tests provoke each missing-parameter error.
        /// </summary>
        int Install(string documentLocation = "/opt/Facturae/FacturaeBasica.dotx", string assemblyLocation = "/opt/Facturae/FacturaeAddIn.dll", string manifest = TemplatesManifest)
        {
            return Host((manifest == null ? "" : "/deploymentManifestLocation=" + manifest),
                (documentLocation == null ? "" : "/documentLocation=" + documentLocation),
                "/assemblyLocation=" + assemblyLocation, "/addinDeploymentLocation=" + AddIn, "/vstoPath=/opt/vsto");
        }

        string InclusionList()
        {
            // Returns an empty string when the registry directory was never created, so Contains
            // and DoesNotContain also work before any install.
            string registry = Path.Combine(home, ".mono", "registry");
            return !Directory.Exists(registry) ? "" : string.Concat(Directory.GetFiles(registry, "values.xml", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void InstallCustomizesTheTemplatesTrustsBothAddressesAndSavesThem()
        {
            Assert.True(Install() == 0, output);
            Assert.All(templates, template => Assert.True(ServerDocument.IsCustomized(template)));
            Assert.Contains(AddIn, InclusionList());
            Assert.Contains(TemplatesManifest, InclusionList());
            Hashtable state;
            // The saved installer state is read from the test base directory, not from the
            // temporary home. It must hold the add-in address under apppath and the templates
            // manifest under temppath.
            using (FileStream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManifestCustomActions.InstallState")))
            {
                state = (Hashtable)new BinaryFormatter().Deserialize(file);
            }
            Assert.Equal(AddIn, state["apppath"]);
            Assert.Equal(TemplatesManifest, state["temppath"]);
        }

        [Fact]
        public void ReinstallOverCustomizedTemplatesSucceeds()
        {
            Assert.True(Install() == 0, output);
            // The second install runs over templates that the first install already customized.
            Assert.True(Install() == 0, output);
            Assert.All(templates, template => Assert.True(ServerDocument.IsCustomized(template)));
        }

        [Fact]
        public void AMissingTemplateOrParameterEndsInInstallException()
        {
            Assert.Equal(1, Install(documentLocation: null));
            Assert.Contains("InstallException: The location of the document is missing.", output);
            Assert.Equal(1, Install(assemblyLocation: ""));
            Assert.Contains("InstallException: The location of the assembly is missing.", output);
            Assert.Equal(1, Install(manifest: null));
            Assert.Contains("InstallException: The location of the deployment manifest is missing or invalid.", output);

            // templates[6] is en-US/Emitida_por_Tercero.dotx (index 1 × 4 + 2). Without it the
            // install fails while redirecting, and the add-in address must not remain in the
            // inclusion list.
            File.Delete(templates[6]);
            Assert.Equal(1, Install());
            Assert.Contains("InstallException: Error al redirecionar los ensamblados de la plantilla", output);
            Assert.DoesNotContain(AddIn, InclusionList());
        }

        [Fact]
        public void UninstallRemovesBothEntriesAndTheUserData()
        {
            Assert.True(Install() == 0, output);
            // Three files under DataDir and one config.xml directly under .config stand for the
            // user data the uninstall must delete.
            string[] userData = { Path.Combine(DataDir, "Configuration", "settings.xml"), Path.Combine(DataDir, "customXmlPart.xml"),
                                  Path.Combine(DataDir, "SignateCustomXmlPart.xml"), Path.Combine(home, ".config", "config.xml") };
            Directory.CreateDirectory(Path.Combine(DataDir, "Configuration"));
            foreach (string file in userData)
                File.WriteAllText(file, "<datos/>");

            // The /u switch on its own runs the uninstall.
            Assert.True(Host("/u") == 0, output);
            Assert.DoesNotContain(AddIn, InclusionList());
            Assert.DoesNotContain(TemplatesManifest, InclusionList());
            Assert.All(userData, file => Assert.False(File.Exists(file), file));
            Assert.False(Directory.Exists(Path.Combine(DataDir, "Configuration")));
        }
    }
}
