// Stand-in for the VSTO runtime's ServerDocument, which no registry serves and which cannot run
// here. It does the real work on the document's package (a .dotx is a zip file): the
// customization, with its assembly, solution id and deployment manifest, is recorded in a part of
// its own and removed from it again. Only the members the installer calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Microsoft.VisualStudio.Tools.Applications
{
    public static class ServerDocument
    {
        private const string CustomizationPart = "vsto/customization.xml";

        public static bool IsCustomized(string documentPath)
        {
            using (ZipArchive package = ZipFile.OpenRead(documentPath))
            {
                return package.GetEntry(CustomizationPart) != null;
            }
        }

        public static void RemoveCustomization(string documentPath)
        {
            using (ZipArchive package = ZipFile.Open(documentPath, ZipArchiveMode.Update))
            {
                ZipArchiveEntry customization = package.GetEntry(CustomizationPart);
                if (customization == null)
                    throw new InvalidOperationException("The document is not customized: " + documentPath);
                customization.Delete();
            }
        }

        public static void AddCustomization(string documentPath, string assemblyName, Guid solutionId, Uri deploymentManifestUrl, bool makePathsRelative, out string[] nonpublicCachedDataMembers)
        {
            using (ZipArchive package = ZipFile.Open(documentPath, ZipArchiveMode.Update))
            {
                if (package.GetEntry(CustomizationPart) != null)
                    throw new InvalidOperationException("The document is already customized: " + documentPath);
                var customization = new XElement("customization",
                    new XAttribute("assembly", assemblyName),
                    new XAttribute("solutionId", solutionId),
                    new XAttribute("deploymentManifest", deploymentManifestUrl),
                    new XAttribute("makePathsRelative", makePathsRelative));
                using (var part = new StreamWriter(package.CreateEntry(CustomizationPart).Open()))
                {
                    customization.Save(part);
                }
            }
            // The templates carry no cached data.
            nonpublicCachedDataMembers = new string[0];
        }
    }
}
