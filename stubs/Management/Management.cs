// Stand-in for System.Management (WMI), which Mono does not implement: the members that
// PelritorPM_Shell.GetHostInfo calls, answering its three queries (Win32_OperatingSystem,
// Win32_Processor, Win32_ComputerSystem) from this host's /proc files, os-release and uname.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { return properties[name]; }
            internal set { properties[name] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal readonly List<ManagementObject> objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            // The class is taken from the query's last word, and the rest of the query is ignored;
            // real WMI evaluates the whole WQL, including any WHERE clause.
            string cls = query.QueryString.Substring(query.QueryString.LastIndexOf(' ') + 1);
            ManagementObjectCollection result = new ManagementObjectCollection();
            ManagementObject obj = new ManagementObject();
            switch (cls.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    obj["Name"] = Field(File.ReadAllLines("/etc/os-release"), "PRETTY_NAME", '=').Trim('"');
                    obj["Version"] = File.ReadAllText("/proc/sys/kernel/osrelease").Trim();
                    break;
                case "win32_processor":
                    string[] cpu = File.ReadAllLines("/proc/cpuinfo");
                    obj["Name"] = Field(cpu, "model name", ':');
                    obj["Description"] = string.Format("{0} Family {1} Model {2} Stepping {3}", Machine(),
                        Field(cpu, "cpu family", ':'), Field(cpu, "model", ':'), Field(cpu, "stepping", ':'));
                    break;
                case "win32_computersystem":
                    obj["SystemType"] = Machine();
                    string total = Field(File.ReadAllLines("/proc/meminfo"), "MemTotal", ':');
                    // This stub stores a long here, whereas WMI gives TotalPhysicalMemory as a
                    // UInt64.
                    obj["TotalPhysicalMemory"] = long.Parse(total.Split(' ')[0]) * 1024;
                    break;
                default:
                    // Real WMI throws ManagementException for an unknown class, not
                    // NotSupportedException.
                    throw new NotSupportedException("Invalid class " + cls);
            }
            result.objects.Add(obj);
            return result;
        }

        /// <summary>
        /// The value of the first "name<sep>value" line, "" when there is none.
        /// </summary>
        private static string Field(string[] lines, string name, char separator)
        {
            foreach (string line in lines)
            {
                int i = line.IndexOf(separator);
                if (i > 0 && line.Substring(0, i).Trim() == name)
                    return line.Substring(i + 1).Trim();
            }
            return "";
        }

        private static string Machine()
        {
            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo("uname", "-m");
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(si))
            {
                string machine = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return machine;
            }
        }
    }
}
