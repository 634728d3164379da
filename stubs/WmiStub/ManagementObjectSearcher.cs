// Stand-in for WMI (System.Management), which Mono leaves unimplemented. It answers
// "SELECT * FROM <class>" from the INI-style file named by MEFW_WMI: one [ClassName] section
// per instance, in file order, with Property=value lines; a property the section lacks is null.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        string className;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            className = queryString.Substring(queryString.LastIndexOf(' ') + 1);
        }

        public List<ManagementObject> Get()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            ManagementObject current = null;
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("MEFW_WMI")))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = string.Equals(line.Substring(1, line.Length - 2), className, StringComparison.OrdinalIgnoreCase) ? new ManagementObject() : null;
                    if (current != null)
                    {
                        result.Add(current);
                    }
                }
                else if (current != null && line.Contains("="))
                {
                    current.properties[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
            return result;
        }
    }

    public class ManagementObject
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }
    }
}
