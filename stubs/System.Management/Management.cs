// Stand-in for WMI (System.Management), which Mono does not implement. It answers the five classes
// that the add-in's SysInfo asks for from this machine's own data, with only the members it calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        /// <summary>This machine is the only one it serves: there is nothing to connect to.</summary>
        public void Connect()
        {
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            // The whole path string is kept as the class name, while the real
            // ManagementPath.ClassName gives only the class part of a path such as one with a
            // namespace before the colon, so a qualified path matches no case in GetInstances
            // here.
            ClassName = path;
        }

        public string ClassName { get; }
    }

    public class ObjectGetOptions
    {
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            _className = path.ClassName;
        }

        /// <summary>
        /// One instance a class, read from /proc and /sys; a value this machine does not show is
        /// null.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            // Each class answers with one instance holding one property; real WMI lists every
            // instance with all its properties, so for Win32_DiskDrive it gives one per drive,
            // where this stub gives only the first readable serial among the /sys/block devices.
            switch (_className)
            {
                case "Win32_DiskDrive": return One("SerialNumber", Read(Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block").Select(d => Path.Combine(d, "device", "serial")).ToArray() : new string[0]));
                case "Win32_ComputerSystemProduct": return One("UUID", Read("/sys/class/dmi/id/product_uuid", "/etc/machine-id"));
                case "Win32_Processor": return One("processorID", Processor());
                case "Win32_BIOS": return One("SerialNumber", Read("/sys/class/dmi/id/product_serial"));
                case "Win32_BaseBoard": return One("SerialNumber", Read("/sys/class/dmi/id/board_serial"));
                default: throw new ManagementException("Not found: " + _className);
            }
        }

        public void Dispose()
        {
        }

        private static ManagementObjectCollection One(string property, string value)
        {
            return new ManagementObjectCollection(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { property, value } }));
        }

        /// <summary>
        /// The first of the files that can be read and is not empty.
        /// </summary>
        private static string Read(params string[] files)
        {
            foreach (var file in files)
            {
                try
                {
                    var text = File.ReadAllText(file).Trim();
                    if (text.Length > 0)
                        return text;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Vendor, family, model and stepping of the first processor in /proc/cpuinfo.
        /// </summary>
        private static string Processor()
        {
            var info = Read("/proc/cpuinfo");
            if (info == null)
                return null;
            var fields = info.Split('\n').TakeWhile(l => l.Trim().Length > 0).Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            var parts = new[] { "vendor_id", "cpu family", "model", "stepping" }.Where(fields.ContainsKey).Select(k => fields[k]).ToList();
            return parts.Count == 0 ? null : string.Join("-", parts);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(params ManagementObject[] objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly IDictionary<string, object> _values;

        internal ManagementObject(IDictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection(_values); } }

        public object this[string propertyName] { get { return Properties[propertyName].Value; } }
    }

    public class PropertyDataCollection
    {
        private readonly IDictionary<string, object> _values;

        internal PropertyDataCollection(IDictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!_values.ContainsKey(propertyName))
                    throw new ManagementException("Not found: " + propertyName);
                return new PropertyData(_values[propertyName]);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}
