// Stand-in for Windows Installer running a custom action on a Windows machine: neither is on this
// machine, and Mono's installutil hands an installer no Context. It also makes Mono report a
// Windows version.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace CustomActionHost
{
    /// <summary>
    /// Runs the RunInstaller(true) installers of an assembly as the setup's custom-action host does:
    /// CustomActionHost.exe /name=value ... Assembly.dll
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // WINDOWS_VERSION=6.1 is Windows 7; unset, the real OS is seen.
            string windowsVersion = Environment.GetEnvironmentVariable("WINDOWS_VERSION");
            if (!String.IsNullOrEmpty(windowsVersion))
            {
                SetWindowsVersion(PlatformID.Win32NT, new Version(windowsVersion));
            }

            // The name loses its leading '/', the value stays as written: /checkbox1=1 gives "1".
            InstallContext context = new InstallContext();
            for (int i = 0; i < args.Length - 1; i++)
            {
                string[] pair = args[i].Substring(1).Split(new char[] { '=' }, 2);
                context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }

            try
            {
                Install(Assembly.LoadFrom(args[args.Length - 1]), context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine("The install was committed.");
            return 0;
        }

        /// <summary>
        /// Creates each exported Installer marked RunInstaller(true), sets its Context, and calls
        /// Install then Commit with one state; when Install throws, calls Rollback and throws on.
        /// </summary>
        public static void Install(Assembly assembly, InstallContext context)
        {
            Hashtable state = new Hashtable();
            foreach (Type type in assembly.GetExportedTypes())
            {
                RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (typeof(Installer).IsAssignableFrom(type) && runInstaller != null && runInstaller.RunInstaller)
                {
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    try
                    {
                        installer.Install(state);
                    }
                    catch (Exception)
                    {
                        installer.Rollback(state);
                        throw;
                    }
                    installer.Commit(state);
                }
            }
        }

        /// <summary>
        /// Makes this process report the given platform and version as Environment.OSVersion, through
        /// the field in which Mono keeps it.
        /// </summary>
        public static void SetWindowsVersion(PlatformID platform, Version version)
        {
            FieldInfo os = typeof(Environment).GetField("os", BindingFlags.NonPublic | BindingFlags.Static);
            os.SetValue(null, new OperatingSystem(platform, version));
        }
    }
}
