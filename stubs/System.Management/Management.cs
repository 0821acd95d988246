// Stand-in for WMI, which exists only on Windows: the members of System.Management that Program calls,
// serving Win32_Share alone. Its shares are kept one a line, fields split by tabs, in the file that
// SHARES_FILE names, else shares.txt in the temp folder. Win32_Trustee, Win32_Ace and
// Win32_SecurityDescriptor are only property bags.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path) { }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { PropertyData property; return Properties.TryGetValue(propertyName, out property) ? property.Value : null; }
            set { Properties[propertyName] = new PropertyData { Value = value }; }
        }
    }

    public class ManagementObject : ManagementBaseObject, IDisposable
    {
        // A Win32_Share instance has the one method Delete.
        public virtual ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            var shares = Win32Share.Load();
            shares.RemoveAll(share => share[0] == (string)this["Name"]);
            return Win32Share.Save(shares);
        }

        public void Dispose() { }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) { }
        public ManagementClass(ManagementPath path, object options) { }

        public ManagementBaseObject GetMethodParameters(string methodName) => new ManagementBaseObject();

        public ManagementObject[] GetInstances() => Win32Share.Load().Select(share => new ManagementObject
        {
            ["Name"] = share[0], ["Path"] = share[1], ["Description"] = share[2], ["Type"] = uint.Parse(share[3])
        }).ToArray();

        // The class Win32_Share has the one method Create.
        public override ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            var shares = Win32Share.Load();
            var name = (string)inParameters["Name"];
            var path = (string)inParameters["Path"];
            if (shares.Any(share => String.Compare(share[0], name, StringComparison.OrdinalIgnoreCase) == 0))
                return Win32Share.Result(22); // duplicate share
            if (!Directory.Exists(path))
                return Win32Share.Result(24); // unknown device or directory
            var fields = new List<string> { name, path, (string)inParameters["Description"], Convert.ToString(inParameters["Type"]) };
            var access = (ManagementBaseObject)inParameters["Access"];
            if (access != null)
                foreach (ManagementBaseObject ace in (object[])access["DACL"])
                    fields.Add(((ManagementBaseObject)ace["Trustee"])["Name"] + ":" + ace["AccessMask"]);
            shares.Add(fields.ToArray());
            return Win32Share.Save(shares);
        }
    }

    static class Win32Share
    {
        static string FileName => Environment.GetEnvironmentVariable("SHARES_FILE") ?? Path.Combine(Path.GetTempPath(), "shares.txt");

        public static List<string[]> Load() =>
            File.Exists(FileName) ? File.ReadAllLines(FileName).Select(line => line.Split('\t')).ToList() : new List<string[]>();

        public static ManagementBaseObject Save(List<string[]> shares)
        {
            File.WriteAllLines(FileName, shares.Select(share => String.Join("\t", share)));
            return Result(0);
        }

        public static ManagementBaseObject Result(uint returnValue) => new ManagementBaseObject { ["ReturnValue"] = returnValue };
    }
}
