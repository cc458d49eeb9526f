// STAND-IN for WMI (System.Management), as the manager's folder browser uses it: ManagementClass
// ("Win32_Share", "Win32_computersystem") and GetInstances. Mono throws NotImplementedException for
// WMI. This machine has no Windows shares, so Win32_Share lists none; Win32_computersystem lists this
// computer by name. Other classes list nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(Dictionary<string, object> Properties)
        {
            properties = Properties;
        }

        /// <summary>
        /// A property of the object; null when it has none of that name.
        /// </summary>
        public object this[string PropertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(PropertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> Objects)
        {
            objects = Objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass : IDisposable
    {
        private string path;

        public ManagementClass(string Path)
        {
            path = Path;
        }

        /// <summary>
        /// The instances of the class on this machine.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            if (string.Equals(path, "Win32_computersystem", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, object> computer = new Dictionary<string, object>();
                computer["Name"] = Environment.MachineName;
                objects.Add(new ManagementObject(computer));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }
}
