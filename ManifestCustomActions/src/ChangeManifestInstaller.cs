/*
 * Registers a document-level add-in at setup time: Install checks the command-line parameters,
 * attaches the add-in to twelve per-language Word templates, and adds two user inclusion-list
 * entries. Install writes the template paths and the two manifest locations into the installer's
 * saved state. Uninstall reads the two manifest locations back from that state to remove the
 * inclusion entries, then deletes per-user data under the roaming application-data folder.
 * Install's parameter checks must run before the templates are changed, because that step uses the
 * fields they fill.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using Microsoft.VisualStudio.Tools.Applications;
using Microsoft.VisualStudio.Tools.Office.Runtime.Security;
using System.IO;

namespace ManifestCustomActions
{
    [RunInstaller(true)]
    public class ChangeManifestInstaller : Installer
    {
        /// <summary>
        /// Fixed solution identifier that every template customization is registered with.
        /// </summary>
        private static readonly Guid SolutionID = new Guid("aad341e6-d1e1-438e-9add-72e432062177");
        /// <summary>
        /// Set from the "vstoPath" parameter during Commit and Rollback.
        /// </summary>
        private static string VstoPath = "";

        /// <summary>
        /// Out value from ServerDocument.AddCustomization; each template call overwrites it.
        /// </summary>
        private string[] nonpublicCachedDataMembers;
        private Uri deploymentManifestLocation;
        private string documentLocation;
        private string assemblyLocation;
        /// <summary>
        /// Public keys paired with each manifest URI when it is added to the user inclusion list.
        /// </summary>
        private static string templateKey = "<RSAKeyValue><Modulus>vy3FWTWKELA8oXaQ5r1A2RHqWwcPMohtgKKPleNKSio+NPDRr+M+vpHq0I81MEH1mVNZhFh1tG32AdRy6UaA2qeSfLtb5rY5HlIkK0eLuocKx7SAOnsZBTyQpZeN0dY3CmJ70ofnSj0Ue4W51T3SzaHh5SZtxORwLlKrQPLT+W8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private static string appKey = "<RSAKeyValue><Modulus>vy3FWTWKELA8oXaQ5r1A2RHqWwcPMohtgKKPleNKSio+NPDRr+M+vpHq0I81MEH1mVNZhFh1tG32AdRy6UaA2qeSfLtb5rY5HlIkK0eLuocKx7SAOnsZBTyQpZeN0dY3CmJ70ofnSj0Ue4W51T3SzaHh5SZtxORwLlKrQPLT+W8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";



        /// <summary>
        /// Fails with InstallException before anything is changed if any of the three location
        /// parameters is missing or invalid.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            // base.Install runs first, before the parameter checks below.
            base.Install(stateSaver);
            // Get our paramter values from our Context object
            // These will be the values passed into our installation utility via the command line of the user settings file

            // Get our deployment manifest location from our command line
            if (!Uri.TryCreate(Context.Parameters["deploymentManifestLocation"], UriKind.RelativeOrAbsolute, out deploymentManifestLocation))
            {
                // If it does not exist, then throw an exception
                throw new InstallException("The location of the deployment manifest is missing or invalid.");
            }

            // Get our document location
            documentLocation = Context.Parameters["documentLocation"];
            // documentLocation is only checked here; a missing value still stops the install.
            if (string.IsNullOrEmpty(documentLocation))
            {
                throw new InstallException("The location of the document is missing.");
            }

            // Get the assembly location
            assemblyLocation = Context.Parameters["assemblyLocation"];
            // assemblyLocation is passed to AddCustomization for each template, so it must be set
            // before relocateTemplateAssembly runs.
            if (string.IsNullOrEmpty(assemblyLocation))
            {
                throw new InstallException("The location of the assembly is missing.");
            }

            //Redireccionar the template assemblys.
            relocateTemplateAssembly(stateSaver);
            // addinDeploymentLocation is not checked above; if it is missing or not an absolute
            // URI, the Uri constructor throws and the install fails with InstallException.
            addInclusionListEntry(appKey, Context.Parameters["addinDeploymentLocation"]);
            addInclusionListEntry(templateKey, Context.Parameters["deploymentManifestLocation"]);
            // Save our application path
            stateSaver.Add("apppath", Context.Parameters["addinDeploymentLocation"]);

            // Save our application deployment manifest path
            stateSaver.Add("temppath", Context.Parameters["deploymentManifestLocation"]);
        }

        /// <summary>
        /// Records the vstoPath parameter in the static field, then lets the base installer finish
        /// the commit.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            VstoPath = Context.Parameters["vstoPath"];
            base.Commit(savedState);
        }

        /// <summary>
        /// Same as Commit, but on the rollback path.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            VstoPath = Context.Parameters["vstoPath"];
            base.Rollback(savedState);
        }

        /// <summary>
        /// Depends on Install having stored "apppath" and "temppath" in the saved state; those
        /// entries leave the inclusion list before the data files are deleted.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            removeInclusionListEntry(savedState["apppath"].ToString());
            removeInclusionListEntry(savedState["temppath"].ToString());

            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // All four paths are built from the roaming application-data folder of the user
            // running the uninstall.
            string programDataConfig = appDataDir + @"\Microsoft Office Word Facturae Add-In\Datos de Programa\Configuration";
            string programDataSignatures = appDataDir + @"\Microsoft Office Word Facturae Add-In\Datos de Programa\SignateCustomXmlPart.xml";
            string programDataXml = appDataDir + @"\Microsoft Office Word Facturae Add-In\Datos de Programa\customXmlPart.xml";
            string userDataConfig = appDataDir + @"\config.xml";
            // Any exception while deleting is caught and ignored, so base.Uninstall still runs.
            try
            {
                if (Directory.Exists(programDataConfig))
                {
                    Directory.Delete(programDataConfig, true);
                }

                if (File.Exists(programDataXml))
                {
                    File.Delete(programDataXml);
                }

                if (File.Exists(programDataSignatures))
                {
                    File.Delete(programDataSignatures);
                }

                if (File.Exists(userDataConfig))
                {
                    File.Delete(userDataConfig);
                }
            }
            catch (Exception)
            {
            }
            base.Uninstall(savedState);
        }
        /// <summary>
        /// Attaches the add-in assembly and deployment manifest to one document and saves its path
        /// under "targetLocation_" plus the given suffix.
        /// </summary>
        public void ChangeDocumentLocation(string targetLocation, string lang, IDictionary stateSaver)
        {
            // If the document is already customized,
            // remove the customization first, and then recustomize it.

            try
            {
                // A document that already has a customization has it removed first, so the add
                // step always starts from a document with no customization.
                if (ServerDocument.IsCustomized(targetLocation))
                {
                    ServerDocument.RemoveCustomization(targetLocation);
                }

                // Uses the assemblyLocation and deploymentManifestLocation fields that Install
                // set.
                ServerDocument.AddCustomization(targetLocation, assemblyLocation,
                                 SolutionID, deploymentManifestLocation, true, out nonpublicCachedDataMembers);
                stateSaver.Add("targetLocation_" + lang, targetLocation);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Customizes four templates for each of three language folders, twelve documents in total.
        /// </summary>
        public void relocateTemplateAssembly(IDictionary stateSaver)
        {
            try
            {

                // Each culture name is also a folder name under Templates and the start of the
                // saved-state key.
                string[] langs = { 
                                    "es-ES",
                                    "en-US",
                                    "ca-ES"
                                };
                foreach (string lang in langs)
                {
                    // The counter starts again at 1 for each language, which keeps keys unique.
                    // For "es-ES" the four calls use the suffixes "es-ES1" to "es-ES4", giving the
                    // key "targetLocation_es-ES1" and so on.
                    int i = 1;
                    ChangeDocumentLocation(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\Microsoft Office Word Facturae Add-In\Datos de Programa\Templates\" +
                                    lang + @"\FacturaeBasica.dotx",
                                    lang + i++, stateSaver);
                    ChangeDocumentLocation(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\Microsoft Office Word Facturae Add-In\Datos de Programa\Templates\" +
                                    lang + @"\RectificativaBasica.dotx",
                                    lang + i++, stateSaver);
                    ChangeDocumentLocation(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\Microsoft Office Word Facturae Add-In\Datos de Programa\Templates\" +
                                    lang + @"\Emitida_por_Tercero.dotx",
                                    lang + i++, stateSaver);
                    ChangeDocumentLocation(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\Microsoft Office Word Facturae Add-In\Datos de Programa\Templates\" +
                                    lang + @"\Rectificativa_por_tercero.dotx",
                                    lang + i++, stateSaver);
                }
            }
            catch (Exception ex)
            {
                // An error occured. Throw a friendly error to the user
                throw new InstallException("Error al redirecionar los ensamblados de la plantilla " + ex.Message);
            }
        }
        /// <summary>
        /// Trusts the manifest at vstoPath for the current user by adding it with the given public
        /// key to the user inclusion list.
        /// </summary>
        public void addInclusionListEntry(string publicKey, string vstoPath)
        {
            try
            {
                // The string must be an absolute URI; a null or relative value throws here and is
                // reported as InstallException.
                Uri u = new Uri(vstoPath);
                AddInSecurityEntry entry = new AddInSecurityEntry(u, publicKey);
                UserInclusionList.Add(entry);
            }
            catch (Exception ex)
            {
                throw new InstallException("Error al agregar el archivo " + vstoPath + " a la lista de inclusión " + ex.Message);
            }
        }
        /// <summary>
        /// Removes the inclusion entry by URI alone; the public key is not needed.
        /// </summary>
        public void removeInclusionListEntry(string vstoPath)
        {
            try
            {
                // A path that does not form an absolute URI ends in InstallException, which stops
                // the Uninstall call that made this call.
                Uri u = new Uri(vstoPath);
                UserInclusionList.Remove(u);
            }
            catch (Exception ex)
            {
                throw new InstallException("Error al remover el ensamblado " + vstoPath +
                                    " de la lista de inclusión\n" + ex.Message);
            }
        }
    }

}
