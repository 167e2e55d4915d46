// Stand-in for WMI's System.Management, whose Mono build throws NotImplementedException: the
// members PPMAttributesCollector calls, answered from this machine. Win32_OperatingSystem has the
// OS's own name (PRETTY_NAME in /etc/os-release) as Caption; any other class has no objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            // "SELECT ... FROM <class> [WHERE ...]": the class is the word after FROM.
            var words = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var from = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            if (from >= 0 && from + 1 < words.Length && words[from + 1].Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                properties["Caption"] = OsName();
                objects.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(objects);
        }

        private static string OsName()
        {
            const string prefix = "PRETTY_NAME=";
            var line = File.Exists("/etc/os-release")
                ? File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith(prefix))
                : null;
            return line != null ? line.Substring(prefix.Length).Trim('"') : Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Holds no handles, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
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

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// A property the object does not have throws, as WMI does.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }
}
