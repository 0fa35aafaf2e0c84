// Stand-in for System.Management (WMI), written from its callers (001 CpuHelper, DiskDriveHelper,
// NetworkHelper): the classes Win32_Processor, Win32_DiskDrive and Win32_NetworkAdapterConfiguration
// with the properties they read, answered from this machine (/proc/cpuinfo, /sys/block and the
// network interfaces). Names of classes and properties are case-insensitive, as in WMI.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Null for a property the class does not have.
        /// </summary>
        public PropertyData this[string name]
        {
            get { return values.ContainsKey(name) ? new PropertyData(values[name]) : null; }
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(values); }
        }

        public object this[string name]
        {
            get { object value; return values.TryGetValue(name, out value) ? value : null; }
            internal set { values[name] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.Instances(className));
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        /// <summary>
        /// A WQL query: SELECT * FROM class [WHERE property != null].
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query, @"from\s+(\w+)(?:\s+where\s+(\w+)\s*(?:!=|<>)\s*null)?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new NotSupportedException("Invalid query: " + query);
            }
            List<ManagementObject> objects = Wmi.Instances(match.Groups[1].Value);
            if (match.Groups[2].Success)
            {
                objects = objects.Where(o => o[match.Groups[2].Value] != null).ToList();
            }
            return new ManagementObjectCollection(objects);
        }
    }

    internal static class Wmi
    {
        // Linux names of the CPUID leaf 1 EDX feature bits, bit 0 first (null: reserved).
        private static readonly string[] EdxFlags = { "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe" };

        internal static List<ManagementObject> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_processor": return Processors();
                case "win32_diskdrive": return DiskDrives();
                case "win32_networkadapterconfiguration": return NetworkAdapterConfigurations();
                default: throw new NotSupportedException("Invalid class: " + className);
            }
        }

        /// <summary>
        /// One per physical processor; ProcessorId is CPUID leaf 1 EDX then EAX in hex, rebuilt from
        /// /proc/cpuinfo (null where cpuinfo has no x86 family).
        /// </summary>
        private static List<ManagementObject> Processors()
        {
            var processors = new Dictionary<string, ManagementObject>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = new Dictionary<string, string>();
                foreach (string line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                string physicalId;
                fields.TryGetValue("physical id", out physicalId);
                if (processors.ContainsKey(physicalId ?? "")) continue;

                string processorId = null;
                if (fields.ContainsKey("cpu family"))
                {
                    int family = int.Parse(fields["cpu family"]), model = int.Parse(fields["model"]), stepping = int.Parse(fields["stepping"]);
                    int baseFamily = Math.Min(family, 15), baseModel = (baseFamily == 6 || baseFamily == 15) ? model & 0xF : model;
                    uint eax = (uint)(stepping | baseModel << 4 | baseFamily << 8 | (model - baseModel) >> 4 << 16 | (family - baseFamily) << 20);
                    string[] flags = fields["flags"].Split(' ');
                    uint edx = 0;
                    for (int bit = 0; bit < 32; bit++)
                    {
                        if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit])) edx |= 1u << bit;
                    }
                    processorId = edx.ToString("X8") + eax.ToString("X8");
                }
                var processor = new ManagementObject();
                processor["ProcessorId"] = processorId;
                processors[physicalId ?? ""] = processor;
            }
            return processors.Values.ToList();
        }

        /// <summary>
        /// The block devices backed by a device (not loop, ram or zram); SerialNumber from sysfs, null
        /// when the disk reports none.
        /// </summary>
        private static List<ManagementObject> DiskDrives()
        {
            var drives = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                if (!Directory.Exists(Path.Combine(dir, "device"))) continue;
                string serialFile = new[] { Path.Combine(dir, "serial"), Path.Combine(dir, "device", "serial") }.FirstOrDefault(File.Exists);
                var drive = new ManagementObject();
                drive["SerialNumber"] = serialFile == null ? null : File.ReadAllText(serialFile).Trim('\0', ' ', '\n');
                drives.Add(drive);
            }
            return drives;
        }

        /// <summary>
        /// One per network interface but loopback, with its MAC ("00:1A:2B:3C:4D:5E", null if none),
        /// its IPv4 addresses, masks and gateways, and IPEnabled when it is up with an IPv4 address.
        /// </summary>
        private static List<ManagementObject> NetworkAdapterConfigurations()
        {
            var adapters = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                IPInterfaceProperties properties = nic.GetIPProperties();
                var addresses = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToList();
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                var adapter = new ManagementObject();
                adapter["MACAddress"] = mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2")));
                adapter["IPEnabled"] = nic.OperationalStatus == OperationalStatus.Up && addresses.Count > 0;
                adapter["IPAddress"] = addresses.Count == 0 ? null : addresses.Select(a => a.Address.ToString()).ToArray();
                adapter["IPSubnet"] = addresses.Count == 0 ? null : addresses.Select(a => a.IPv4Mask.ToString()).ToArray();
                var gateways = properties.GatewayAddresses.Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork).Select(g => g.Address.ToString()).ToArray();
                adapter["DefaultIPGateway"] = gateways.Length == 0 ? null : gateways;
                adapters.Add(adapter);
            }
            return adapters;
        }
    }
}
