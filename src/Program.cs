using System;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

namespace sharefolderwmi
{
    class Program
    {
        static void Usage()
        {
            Console.WriteLine("usage app.exe -RecreateShareDirectory Directory SharedName Description");
            Console.WriteLine("usage app.exe -ShareDirectory Directory SharedName Description");
            Console.WriteLine("usage app.exe -UnShareDirectory SharedName");
            Console.WriteLine("usage app.exe -Exist Name");
            Environment.Exit(-555);
        }
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Usage();
            }
            if (String.Compare(args[0], "-RecreateShareDirectory", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (args.Length != 4)
                {
                    Usage();
                }
                uint ui;
                if (RecreateShareDirectory(args[1], args[2], args[3], out ui))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit((int)ui);
                }
            }
            if (String.Compare(args[0], "-ShareDirectory", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (args.Length !=4)
                {
                    Usage();
                }
                uint ui;
                if (ShareDirectory(args[1], args[2], args[3], out ui))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit((int)ui);
                }                
            }
            if (String.Compare(args[0], "-UnShareDirectory", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (args.Length != 2)
                {
                    Usage();
                }
                uint ui;
                if (UnShareDirectory(args[1],out ui))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit((int)ui);
                }
            }
            if (String.Compare(args[0], "-Exist", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (args.Length != 2)
                {
                    Usage();
                }
                if (Exist(args[1]))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(1);
                }
            }
        }
        public static bool RecreateShareDirectory(string directory, string sharedName, string description, out uint result)
        {
            UnShareDirectory(sharedName, out result);
            return ShareDirectory(directory, sharedName, description, out result);
        }
        public static bool ShareDirectory(string directory, string sharedName, string description, out uint result)
        {
            if (Exist(sharedName))
            {
                result = 0;
                return true;
            }
            using (var shareClass = new ManagementClass("Win32_Share"))
            {
                var world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var account = (NTAccount)world.Translate(typeof(NTAccount));

                var sid = new byte[world.BinaryLength];
                world.GetBinaryForm(sid, 0);

                var trustee = new ManagementClass(new ManagementPath("Win32_Trustee"), null);
                trustee["Name"] = account.ToString();
                trustee["SID"] = sid;

                var ace = new ManagementClass(new ManagementPath("Win32_Ace"), null);
                ace["AccessMask"] = 0x1F01FF; // Full access
                ace["AceFlags"] = AceFlags.ObjectInherit | AceFlags.ContainerInherit;
                ace["AceType"] = AceType.AccessAllowed;
                ace["Trustee"] = trustee;

                var security = new ManagementClass(new ManagementPath("Win32_SecurityDescriptor"), null);
                security["ControlFlags"] = 4; // SE_DACL_PRESENT 
                security["DACL"] = new object[] { ace };

                var inParams = shareClass.GetMethodParameters("Create");
                inParams["Description"] = description;
                inParams["Name"] = sharedName;
                inParams["Path"] = directory;
                inParams["Type"] = 0;
                inParams["MaximumAllowed"] = null;
                inParams["Password"] = null;
                inParams["Access"] = security;

                var outParams = shareClass.InvokeMethod("Create", inParams, null);

                result = 1;
                if (outParams != null)
                {
                    result = (UInt32)outParams.Properties["ReturnValue"].Value;
                }
                if (result == 0)
                {
                    return true;
                }
            }

            return false;
        }
        public static bool UnShareDirectory(string sharedName, out uint result)
        {
            result = 0;
            using (var shareClass = new ManagementClass("Win32_Share"))
            {
                var shares = shareClass.GetInstances();
                foreach (ManagementBaseObject oShare in shares)
                {
                    if (oShare["Type"] != null && oShare["Type"].ToString() != "0") continue;
                    if (oShare["Name"] != null)
                    {
                        var shareN = oShare["Name"].ToString();
                        if (String.Compare(sharedName, shareN, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            var mbo = oShare as ManagementObject;
                            if (mbo != null)
                            {
                                var outParams = mbo.InvokeMethod("delete", null, null);
                                if (outParams != null)
                                {
                                    result = (UInt32)outParams.Properties["ReturnValue"].Value;
                                }
                                if (result == 0)
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    }
                }
            }
            return false;
        }
        public static bool Exist(string name)
        {
            using (var shareClass = new ManagementClass("Win32_Share"))
            {
                var shares = shareClass.GetInstances();
                foreach (ManagementBaseObject oShare in shares)
                {
                    if (oShare["Type"] != null && oShare["Type"].ToString() != "0") continue;
                    if (oShare["Name"] != null)
                    {
                        var shareN = oShare["Name"].ToString();
                        if (String.Compare(name, shareN, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }                    
                }
            }           
            return false;
        }
    }
}
