// Stand-in for WMI (System.Management), which Mono cannot query: it answers
// Win32_NetworkAdapterConfiguration, the one class the library asks for, with this machine's real
// network adapters read from System.Net.NetworkInformation. Only the members that
// Utils.LeerMACAddress calls.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    internal class ManagementClass : IDisposable
    {
        public ManagementClass(string path)
        {
        }

        public ManagementObject[] GetInstances()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => new ManagementObject(new Dictionary<string, object>
                {
                    { "IPEnabled", nic.GetIPProperties().UnicastAddresses.Count > 0 },
                    { "MacAddress", MacAddress(nic.GetPhysicalAddress().GetAddressBytes()) },
                }))
                .ToArray();
        }

        // WMI writes a MAC address as six upper-case hex pairs joined by colons, and none when the
        // adapter has no address.
        private static string MacAddress(byte[] bytes)
        {
            return bytes.Length == 0 ? null : string.Join(":", bytes.Select(b => b.ToString("X2")));
        }

        public void Dispose()
        {
        }
    }

    internal class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
