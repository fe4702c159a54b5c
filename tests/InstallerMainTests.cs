using System;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using InstallUtils;
using Xunit;

namespace InstallUtils.Tests
{
    /// <summary>
    /// Runs InstallerMain through the host stand-in, as the setup's custom-action host joins it. The
    /// OS version and the registry are the process's own, so every test stays in this one class.
    /// </summary>
    public class InstallerMainTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly string targetDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";

        static InstallerMainTests()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access.
            string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        public InstallerMainTests()
        {
            Directory.CreateDirectory(targetDir);
        }

        public void Dispose()
        {
            Directory.Delete(targetDir, true);
        }

        [Fact]
        public void InstallOnWindows7WithDSIClientLogsEveryCheck()
        {
            CustomActionHost.Program.SetWindowsVersion(PlatformID.Win32NT, new Version(6, 1));
            setUninstallEntries("Other Product 2.0", null, "DSIClientX 3.1");

            install("");

            string[] log = File.ReadAllLines(targetDir + "log.txt");
            Assert.Equal(5, log.Length);
            Assert.StartsWith("Install Date: ", log[0]);
            Assert.Equal("Operating System Version: Windows 7", log[1]);
            Assert.Equal("Installable OS Version: True", log[2]);
            Assert.Equal("DSIClient Installed: True", log[3]);
            Assert.Equal("DSIClient Key: DSIClientX 3.1", log[4]);
        }

        /// <summary>
        /// Runs InstallerMain through the host stand-in with targetDir and checkbox1.
        /// </summary>
        private void install(string checkbox1)
        {
            InstallContext context = new InstallContext();
            context.Parameters["targetDir"] = targetDir;
            context.Parameters["checkbox1"] = checkbox1;
            CustomActionHost.Program.Install(typeof(InstallerMain).Assembly, context);
        }

        /// <summary>
        /// Replaces the Uninstall key's entries, one a display name; null makes an entry without one.
        /// </summary>
        private static void setUninstallEntries(params string[] displayNames)
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                for (int i = 0; i < displayNames.Length; i++)
                {
                    using (RegistryKey entry = uninstall.CreateSubKey("entry" + i))
                    {
                        if (displayNames[i] == null)
                        {
                            entry.SetValue("Publisher", "Some Publisher");
                        }
                        else
                        {
                            entry.SetValue("DisplayName", displayNames[i]);
                        }
                    }
                }
            }
        }
    }
}
