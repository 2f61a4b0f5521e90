// Stands in for the .NET Framework's InstallUtil.exe (Mono's installutil.exe passes no /name=value parameters and cannot uninstall).
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace FrameworkStandIns
{
    public static class InstallUtil
    {
        /// <summary>
        /// InstallUtil [/u] [/name=value ...] assembly ...: runs Install then Commit (Rollback when Install
        /// fails), or Uninstall with /u, on every [RunInstaller(true)] class, all sharing one context.
        /// </summary>
        public static int Main(string[] args)
        {
            bool uninstall = false;
            InstallContext context = new InstallContext();
            ArrayList assemblies = new ArrayList();
            foreach (string arg in args)
            {
                if (File.Exists(arg))
                {
                    assemblies.Add(arg);
                    continue;
                }
                string option = arg.Substring(1);
                int equals = option.IndexOf('=');
                if (option == "u" || option == "uninstall")
                    uninstall = true;
                else if (equals < 0)
                    context.Parameters[option] = "";
                else
                    context.Parameters[option.Substring(0, equals)] = option.Substring(equals + 1);
            }
            foreach (string path in assemblies)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
                {
                    object[] attributes = type.GetCustomAttributes(typeof(RunInstallerAttribute), true);
                    if (!typeof(Installer).IsAssignableFrom(type) || attributes.Length == 0 || !((RunInstallerAttribute)attributes[0]).RunInstaller)
                        continue;
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    Console.WriteLine((uninstall ? "Uninstalling " : "Installing ") + type.FullName);
                    if (uninstall)
                    {
                        // Uninstall gets a null saved state here, whereas InstallUtil.exe passes
                        // the state it saved to the .InstallState file during install.
                        installer.Uninstall(null);
                        continue;
                    }
                    Hashtable state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        installer.Rollback(state);
                        return 1;
                    }
                    // Each installer commits before the next one installs, and a failure rolls
                    // back only the failing one; InstallUtil.exe installs every installer in one
                    // transaction and rolls them all back.
                    installer.Commit(state);
                }
            }
            return assemblies.Count == 0 ? 1 : 0;
        }
    }
}
