// Stands in for the .NET Framework's RegAsm.exe (Mono has none): only the [ComRegisterFunction]/[ComUnregisterFunction] calls.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FrameworkStandIns
{
    public static class RegAsm
    {
        /// <summary>
        /// RegAsm [/u] assembly: calls, for each public class, its static method marked
        /// [ComRegisterFunction] (or [ComUnregisterFunction] with /u) with the class's type.
        /// </summary>
        public static int Main(string[] args)
        {
            bool unregister = args.Length > 1 && (args[0] == "/u" || args[0] == "/unregister");
            Type marker = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
            string path = Path.GetFullPath(args[args.Length - 1]);
            // Dependencies (and the resource readers named by version) are taken from the assembly's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!method.IsDefined(marker, false))
                        continue;
                    Console.WriteLine((unregister ? "Unregistering " : "Registering ") + type.FullName);
                    method.Invoke(null, new object[] { type });
                }
            }
            return 0;
        }
    }
}
