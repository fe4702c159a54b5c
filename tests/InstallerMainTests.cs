/*
 * Runs the installers of InstallerMain's assembly through CustomActionHost.Program.Install and
 * checks the lines they write to log.txt in targetDir. Each test first fakes the Windows version
 * with SetWindowsVersion and fills the machine Uninstall key with setUninstallEntries, then calls
 * install with a checkbox1 value. The static constructor points Mono's registry at a fresh
 * temporary folder before any test reads it, and each instance creates its own targetDir and
 * deletes it afterwards.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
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
        /// <summary>
        /// The trailing "/" lets the tests build file paths as targetDir + "log.txt", and install
        /// passes targetDir on in that same form.
        /// </summary>
        private readonly string targetDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";

        /// <summary>
        /// A static constructor runs before the first instance is built, so it runs before any test
        /// touches Registry.
        /// </summary>
        static InstallerMainTests()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access.
            string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets an empty folder of its own.
        /// </summary>
        public InstallerMainTests()
        {
            Directory.CreateDirectory(targetDir);
        }

        public void Dispose()
        {
            // The recursive delete also removes log.txt and anything else the installer left in
            // the folder.
            Directory.Delete(targetDir, true);
        }

        [Fact]
        public void InstallOnWindows7WithDSIClientLogsEveryCheck()
        {
            CustomActionHost.Program.SetWindowsVersion(PlatformID.Win32NT, new Version(6, 1));
            setUninstallEntries("Other Product 2.0", null, "DSIClientX 3.1");

            install("");

            string[] log = File.ReadAllLines(targetDir + "log.txt");
            // The five expected lines are the install date, the OS name, the OS check, the
            // DSIClient check and the matching key.
            Assert.Equal(5, log.Length);
            Assert.StartsWith("Install Date: ", log[0]);
            Assert.Equal("Operating System Version: Windows 7", log[1]);
            Assert.Equal("Installable OS Version: True", log[2]);
            Assert.Equal("DSIClient Installed: True", log[3]);
            Assert.Equal("DSIClient Key: DSIClientX 3.1", log[4]);
        }

        [Fact]
        public void InstallWithoutDSIClientEntryIsHalted()
        {
            CustomActionHost.Program.SetWindowsVersion(PlatformID.Win32NT, new Version(6, 1));
            // The test expects "dsiclient 1.0" not to count, so only the exact casing "DSIClientX"
            // is taken as a match.
            setUninstallEntries(null, "dsiclient 1.0", "Other Product 2.0");

            Assert.Throws<InstallException>(() => install(""));

            string[] log = File.ReadAllLines(targetDir + "log.txt");
            // Only the last two lines are checked, so the assertions hold however many lines come
            // before them.
            Assert.Equal("DSIClient Installed: False", log[log.Length - 2]);
            Assert.StartsWith("Warning:  The required DSI ClientX installation was not detected.", log[log.Length - 1]);
        }

        /// <summary>
        /// In these cases, 6.2 logs an empty name yet installs, while 10.0 also logs an empty name
        /// but is halted. This means the check follows the version numbers from 5.1 through 6.x,
        /// not the logged name.
        /// </summary>
        [Theory]
        [InlineData(PlatformID.Win32NT, 5, 0, "Windows 2000", false)]
        [InlineData(PlatformID.Win32NT, 5, 1, "Windows XP", true)]
        [InlineData(PlatformID.Win32NT, 6, 0, "Windows Vista", true)]
        [InlineData(PlatformID.Win32NT, 6, 2, "", true)]
        [InlineData(PlatformID.Win32NT, 4, 0, "Windows NT 4.0", false)]
        [InlineData(PlatformID.Win32NT, 10, 0, "", false)]
        [InlineData(PlatformID.Win32Windows, 4, 10, "Windows 98", false)]
        public void OperatingSystemCheckInstallsOnlyWindowsXPTo6x(PlatformID platform, int major, int minor, string name, bool installs)
        {
            CustomActionHost.Program.SetWindowsVersion(platform, new Version(major, minor));
            setUninstallEntries("DSIClientX 3.1");

            // Record.Exception returns null when nothing is thrown, so both outcomes reach the
            // checks below.
            Exception error = Record.Exception(() => install(""));

            string[] log = File.ReadAllLines(targetDir + "log.txt");
            Assert.Equal("Operating System Version: " + name, log[1]);
            if (installs)
            {
                Assert.Null(error);
                Assert.Equal("Installable OS Version: True", log[2]);
            }
            else
            {
                Assert.IsType<InstallException>(error);
                // Four lines means a failed OS check stops the run before the DSIClient lines are
                // written.
                Assert.Equal(4, log.Length);
                Assert.Equal("Installable OS Version: False", log[2]);
                Assert.StartsWith("Installation Exception:  This package is only able to be installed on Windows 7", log[3]);
            }
        }

        [Fact]
        public void OnlyCheckbox1OfExactly1OpensTargetDir()
        {
            CustomActionHost.Program.SetWindowsVersion(PlatformID.Win32NT, new Version(6, 1));
            setUninstallEntries("DSIClientX 3.1");

            // Mono cannot open a folder, so reaching Process.Start shows as a Win32Exception.
            Assert.Throws<Win32Exception>(() => install("1"));
            // The log is still complete, so the exception comes after every check has been
            // written.
            Assert.Equal("DSIClient Key: DSIClientX 3.1", File.ReadAllLines(targetDir + "log.txt")[4]);

            // "true" is not exactly "1", so the folder is never opened and this call must return
            // normally.
            install("true");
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
            // Passing false means nothing is thrown when the key is missing, and dropping the
            // whole tree clears entries left over from earlier tests.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                for (int i = 0; i < displayNames.Length; i++)
                {
                    using (RegistryKey entry = uninstall.CreateSubKey("entry" + i))
                    {
                        if (displayNames[i] == null)
                        {
                            // The entry still holds a value but no DisplayName.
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
