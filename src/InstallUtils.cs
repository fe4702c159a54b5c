/*
 * Checks the host Windows version and looks for a required client program, keeps a running list of
 * log lines, and writes them to a log file in the install folder. init runs the steps in a fixed
 * order: OS check, client lookup, log write, then optionally opening the folder. The OS check or
 * the client lookup throws InstallException if it fails, which stops init before any later step
 * runs. Each failing check writes the log file before it throws. The class relies on its caller
 * setting targetDir, and optionally showTargetInstallFolder, before calling init.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Configuration.Install;
using System.Diagnostics;

namespace InstallUtils
{
    internal class InstallUtils
    {
        /// <summary>
        /// Lines pile up here for the whole run; every writeLogFile call rewrites the entire list,
        /// so earlier lines are written again each time.
        /// </summary>
        public ArrayList logString = new ArrayList(1);
        public bool DSIClient = false;
		public string showIntegrationGuide = "";
        public string showTargetInstallFolder = "";
		/// <summary>
		/// Used directly as a path prefix, so it must end with a directory separator for log.txt to
		/// land inside the folder.
		/// </summary>
		public string targetDir;
		public bool validOS = false;

        /// <summary>
        /// If either check throws, the later steps are skipped; the failing check has already
        /// written the log by then.
        /// </summary>
        public void init()
        {
            logString.Add("Install Date: " + DateTime.Now);
            operatingSystemCheck();
            checkDSIClient();
            writeLogFile();
			
			// The folder only opens when this is exactly the string "1"; any other value,
			// including the empty default, skips it.
			if(showTargetInstallFolder == "1")
			{
				openTargetFolder();
			}	
        }

        public void openTargetFolder()
        {
            // The folder opens through the shell before the line is logged, and the log is then
            // rewritten with the added line.
            System.Diagnostics.Process.Start(targetDir);
            logString.Add("Target Dir: " + targetDir);
            writeLogFile();
        }

        public void writeLogFile()
        {
			// The StreamWriter overwrites any existing log.txt, so the file always holds the full
			// current list rather than appended pieces.
			TextWriter writer = new StreamWriter(targetDir + "log.txt");
			
            if (logString.Count > 0)
            {
                foreach(var line in logString)
                {
                    writer.WriteLine(line);
                }

            }

            writer.Close();
        }

        public void operatingSystemCheck()
        {
            // getOperatingSystemName sets validOS as a side effect, so it must run before validOS
            // is read on the next line.
            logString.Add(getOperatingSystemName());
			logString.Add("Installable OS Version: " + validOS.ToString());
			
			if(validOS == false)
			{
				logString.Add("Installation Exception:  This package is only able to be installed on Windows 7, Windows Vista, Windows 2008, Windows 2003, and Windows XP.  Please upgrade to one of these versions of Windows in order to install TranSentry.");
				writeLogFile();
				throw new InstallException("Installation failed - Invalid Operating System Version. Supported Operating Systems are Windows 7, Windows Vista, Windows 2008, Windows 2003, and Windows XP.  Please upgrade to one of these versions of Windows in order to install TranSentry.");
			}
        }

        public string getOperatingSystemName()
        {
            var ProductName = "Operating System Version: ";
            var versionInfo = System.Environment.OSVersion;

            // Only Win32NT 5.x other than Windows 2000 (5.0), and 6.x, set validOS to true; other
            // platforms and versions leave or set it false, and a version with no matching case
            // keeps only the bare prefix as its name.
            switch (versionInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // On this platform, the version's minor number picks the name, and build
                        // 2222 separates the two 98 names. Any other minor number keeps the bare
                        // prefix.
                        switch (versionInfo.Version.Minor)
                        {
                            case 0:
                                ProductName = "Operating System Version: Windows 95";
                                break;
                            case 10:
                                if (versionInfo.Version.Build == 2222)
                                {
                                    ProductName = "Operating System Version: Windows 98 Second Edition";
                                }
                                else
                                {
                                    ProductName = "Operating System Version: Windows 98";
                                }
                                break;
                            case 90:
                                ProductName = "Operating System Version: Windows Me";
                                break;
                        }
						// Set after the inner switch, so every Win32Windows version is rejected
						// whatever name it got.
						validOS = false;
                    }
                    break;

                case PlatformID.Win32NT:
                    {
                        switch (versionInfo.Version.Major)
                        {
                            case 3:
                                ProductName = "Operating System Version: Windows NT 3.51";
								validOS = false;
                                break;
                            case 4:
                                ProductName = "Operating System Version: Windows NT 4.0";
								validOS = false;
                                break;
                            case 5:
                                if (versionInfo.Version.Minor == 0)
                                {
                                    ProductName = "Operating System Version: Windows 2000";
                                }
                                else
                                {
                                    ProductName = "Operating System Version: Windows XP";
                                }
								// For example, 5.1 gives "Windows XP" and true, while 5.0 gives
								// "Windows 2000" and false.
								validOS = versionInfo.Version.Minor != 0;
                                break;
                            // Minor 0 and 1 get names. A higher minor, such as 6.2, keeps the bare
                            // prefix but still sets validOS to true.
                            case 6:
                                if (versionInfo.Version.Minor == 0)
                                {
                                    ProductName = "Operating System Version: Windows Vista";
                                }
                                else if (versionInfo.Version.Minor == 1)
                                {
                                    ProductName = "Operating System Version: Windows 7";
                                }
								validOS = true;
                                break;
                        }

                    }
                    break;
            }
            return ProductName;
        }

        private void checkDSIClient()
        {
            // When several entries match, productName ends up holding the last matching name
            // found.
            string productName = null;
            string displayName = null;
            String uninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallKeyPath))
            {
                // Scans every application entry under the machine-wide uninstall key. If the key
                // cannot be opened, rk is null and the loop cannot run.
                foreach (string skName in rk.GetSubKeyNames())
                {
                    using (RegistryKey sk = rk.OpenSubKey(skName))
                    {
                        try
                        {
                           
                            // GetValue returns null for an entry with no DisplayName, so ToString
                            // throws; the empty catch then skips that entry.
                            displayName = sk.GetValue("DisplayName").ToString();

                           
                            // Case-sensitive substring match, so "MyDSIClientX" matches but
                            // "dsiclient" does not.
                            if (displayName.IndexOf("DSIClient") != -1)
                            {
                                DSIClient = true;
                                productName = displayName;
                            }
                            
                            
                        }
                        catch (Exception)
                        {
                            
                        }
                        
                    }
                }
            }

            // A missing client logs both lines, writes the file, then throws, which stops init
            // before the folder step.
            if (DSIClient == true)
            {
				logString.Add("DSIClient Installed: True");
                logString.Add("DSIClient Key: " + productName);
            }
            else
            { // DISClient not installed, this is a required install

				logString.Add("DSIClient Installed: False");
				logString.Add("Warning:  The required DSI ClientX installation was not detected.  Please refer to the TranSentry Integration Guide for information about how to obtain the latest download.  ");
				writeLogFile();	
				
                throw new InstallException("Warning:  The required DSI ClientX installation was not detected.  Please install the DSIClient Application on your local machine before attempting to install TranSentry.  Installation has been halted.");
                
            }

        }
    }
}
