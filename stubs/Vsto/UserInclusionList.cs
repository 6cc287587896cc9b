// Stand-in for the VSTO runtime's per-user inclusion list: the add-in addresses the user trusts,
// each with its public key, kept under HKEY_CURRENT_USER (which Mono keeps in the user's home).
// Only the members the installer calls.
using System;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Tools.Office.Runtime.Security
{
    public class AddInSecurityEntry
    {
        public AddInSecurityEntry(Uri solutionLocation, string publicKey)
        {
            SolutionLocation = solutionLocation;
            PublicKey = publicKey;
        }

        public Uri SolutionLocation { get; }
        public string PublicKey { get; }
    }

    public static class UserInclusionList
    {
        private const string ListKey = @"Software\Microsoft\VSTO\Security\Inclusion";

        // An address already in the list is trusted again with the new key.
        public static void Add(AddInSecurityEntry entry)
        {
            Remove(entry.SolutionLocation);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ListKey + @"\" + Guid.NewGuid()))
            {
                key.SetValue("Url", entry.SolutionLocation.ToString());
                key.SetValue("PublicKey", entry.PublicKey);
            }
        }

        public static void Remove(Uri solutionLocation)
        {
            using (RegistryKey list = Registry.CurrentUser.CreateSubKey(ListKey))
            {
                foreach (string name in list.GetSubKeyNames())
                {
                    string url;
                    using (RegistryKey entry = list.OpenSubKey(name))
                    {
                        url = entry.GetValue("Url") as string;
                    }
                    if (url == solutionLocation.ToString())
                        list.DeleteSubKeyTree(name);
                }
            }
        }
    }
}
