using System;
using System.Collections;
using System.Reflection;

namespace com.bramero.util
{
    /// <summary>
    /// The Windows Firewall's list of authorized programs, through its COM objects
    /// (HNetCfg.FwMgr). Where they are not there (Mono) each call throws; sBramero logs that and
    /// goes on.
    /// </summary>
    public class FirewallUtil
    {
        /// <summary>
        /// True when a program of this path is on the firewall's list.
        /// </summary>
        public static bool NetFwCheckApps(string path)
        {
            foreach (object app in (IEnumerable)GetAuthorizedApplications())
            {
                string image = (string)Get(app, "ProcessImageFileName");
                if (String.Equals(image, path, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the program of this path on the firewall's list, enabled, under this name.
        /// </summary>
        public static void NetFwAddApps(string name, string path)
        {
            object app = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication", true));
            Set(app, "Name", name);
            Set(app, "ProcessImageFileName", path);
            Set(app, "Enabled", true);
            object apps = GetAuthorizedApplications();
            apps.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, apps, new object[] { app });
        }

        private static object GetAuthorizedApplications()
        {
            object manager = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", true));
            return Get(Get(Get(manager, "LocalPolicy"), "CurrentProfile"), "AuthorizedApplications");
        }

        private static object Get(object target, string property)
        {
            return target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, null);
        }

        private static void Set(object target, string property, object value)
        {
            target.GetType().InvokeMember(property, BindingFlags.SetProperty, null, target, new object[] { value });
        }
    }
}
