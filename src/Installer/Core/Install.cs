/*
 * Performs an install on a BackgroundWorker thread. BeginInstall runs a fixed sequence: create the
 * install folder, mark the install as begun in the registry, download the archive and its
 * checksum, verify the SHA-256 hash, extract, create shortcuts, write uninstall registry values,
 * run bundled setup programs, copy the setup executable in as uninstaller, set up the notification
 * helper, then mark the install finished. Each step reports a rising percentage and is skipped
 * once cancellation is pending. User-facing failures are thrown as exceptions whose message is
 * "custom:" followed by translated text.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.IO.Compression;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using Common;
using Dashboard.Services.Shared;

namespace Installer.Core
{
    public class Install
    {
        /// <summary>
        /// Used by BeginInstall and SetRegistry for every registry write.
        /// </summary>
        private RegistryHelper registry;
        private string language;
        public Install(string language)
        {
            registry = new RegistryHelper();
            this.language = language;
        }

        public void BeginInstall(BackgroundWorker bgworker, DoWorkEventArgs e)
        {
            Console.WriteLine("Begin Install");

            // Required because every step calls ReportProgress, which throws on a worker that does
            // not report progress.
            if (bgworker == null || bgworker.WorkerReportsProgress == false)
            {
                Console.WriteLine("No appropriate worker");
                throw new Exception("No approrpiate worker");
            }

            bgworker.ReportProgress(5);

            try
            {
                if (!Directory.Exists(Globals.DashboardFolder))
                {
                    Console.WriteLine("create directory");
                    Directory.CreateDirectory(Globals.DashboardFolder);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception creating folder " + Globals.DashboardFolder + ": " + ex.Message);

                // The message receives the code in hex, 29 becoming "0x1d", and the folder path as
                // its two arguments.
                string errorMessage = TranslationHandler.GetStringAndFormat("ERROR_CANNOT_CREATE_FOLDER",
                                                                            "0x" + ErrorCodes.ERROR_CANNOT_CREATE_FOLDER.ToString("x2"),
                                                                            Globals.DashboardFolder);
                throw new Exception("custom:" + errorMessage);
            }

            // Cancellation is checked before each step, so a request takes effect at the next step
            // boundary; a step already running is not interrupted.
            if (!bgworker.CancellationPending)
            {
                bgworker.ReportProgress(10);

                // Later relative file names, such as the bare zip name in
                // ResourceHelper.ExtractCopiedResourceTo, resolve against this folder.
                Directory.SetCurrentDirectory(Globals.DashboardFolder);
                // Written before any download, so an install that stops after this point leaves
                // BEGIN_INSTALL in the registry rather than FINISH_INSTALL.
                registry.SetIsInstalled(INSTALL_STATE.INSTALL_BEGIN_INSTALL);
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(15);

                registry.SetInstallPath(Globals.DashboardFolder);
                DownloadDashboardAndChecksum();

            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(30);

                // Throws on a hash mismatch, which aborts the install before extraction.
                VerifyChecksum();

            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(35);
                Console.WriteLine("Extracting Dashboard to " + Globals.DashboardFolder);
                // Extract dashboard.zip

                if (File.Exists(Globals.DashboardZip))
                {
                    // Files from an earlier install are overwritten, and the archive is deleted
                    // once extraction succeeds.
                    ResourceHelper.ExtractOverwriting(Globals.DashboardZip, Globals.DashboardFolder);
                    File.Delete(Globals.DashboardZip);
                }
                else
                {
                    Console.WriteLine("Dashboard.zip does not exist");
                    string errorMessage = TranslationHandler.GetStringAndFormat("Install_Error_Message",
                                                                                "0x" + ErrorCodes.ERROR_CANNOT_FIND_FILE.ToString("x2"),
                                                                                Globals.DashboardDisplayName,
                                                                                Globals.InstallerDbVersion);
                    throw new Exception("custom:" + errorMessage);
                }
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(40);

                CreateDesktopShortcut();
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(45);

                SetRegistry();
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(50);
                Console.WriteLine("Run vc_redist exe...");
                // Exceptions from this call are not caught here and end the install, unlike the
                // two setup steps that follow.
                Globals.CallSystem("\"" + Globals.DashboardFolder + "VC_redist.x86.exe\" /quiet /norestart");
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(60);
                try
                {
                    Console.WriteLine("Installing Loki HAL...");
                    Globals.CallSystem("\"" + Globals.DashboardFolder + "loki_hal_setup.exe\" /install /quiet /norestart");
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; the install continues.
                    Console.WriteLine("Failed to install Loki HAL: " + ex.Message);
                }
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(80);
                // The uninstall below is attempted only when the registry records no detected
                // device and the probe key exists under HKEY_CLASSES_ROOT.
                if (!registry.GetAzerothDeviceDetected())
                {
                    try
                    {
                        string canaryKeyPath = "CLSID\\{109DC3E4-B9FF-4AF3-9008-AB13705D4E5F}\\Instance\\{E9BBD754-6CF4-492E-BA89-782177A2771B}\\Instance\\{D37DAC4A-CEDC-453D-8659-6AD9451C9AA8}";
                        // OpenSubKey returns null when the key is absent, which skips the
                        // uninstall.
                        using (RegistryKey canary = Registry.ClassesRoot.OpenSubKey(canaryKeyPath))
                        {
                            if (canary != null)
                            {
                                // uninstall Azeroth HAL for case that the first installer installs Azeroth HAL
                                Console.WriteLine("Uninstalling Azeroth HAL...");
                                Globals.CallSystem("\"" + Globals.DashboardFolder + "azeroth_hal_setup.exe\" /uninstall /quiet /norestart");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to uninstall Azeroth HAL: " + ex.Message);
                    }
                }
            }
            
            if (!bgworker.CancellationPending )
            {
                bgworker.ReportProgress(90);
                // Copy ourselves to the folder as an uninstaller
                string uninstallpath = Path.Combine(Globals.DashboardFolder + Globals.SetupName);
                // Overwrites any copy already in the folder.
                File.Copy(Globals.SetupPath, uninstallpath, true);

                DashboardNotificationManagerInstaller dashboardNotificationManagerInstaller = new DashboardNotificationManagerInstaller();
                dashboardNotificationManagerInstaller.Install();
                // Started right away so the helper runs in this session without waiting for the
                // next logon.
                dashboardNotificationManagerInstaller.StartDashboardNotificationManagerTask();
            }
            
            if (!bgworker.CancellationPending )
            {
                System.Threading.Thread.Sleep(100);
                bgworker.ReportProgress(100);

                // Success is recorded only after every step ran; a cancelled or failed install
                // keeps the earlier BEGIN_INSTALL value.
                registry.SetIsInstalled(INSTALL_STATE.INSTALL_FINISH_INSTALL);
                Console.WriteLine("Install complete");
                System.Threading.Thread.Sleep(100);
            }
            
            // Setting e.Cancel makes RunWorkerCompletedEventArgs.Cancelled true for the worker's
            // completion handler.
            if (bgworker.CancellationPending == true)
            {
                Console.WriteLine("Start Cancellation");
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Fetches both files from one versioned folder URL, Globals.DashboardURL + Globals.AppUrl
        /// + Globals.InstallerDbVersion + "/", into the install folder, replacing files of the same
        /// name.
        /// </summary>
        private void DownloadDashboardAndChecksum()
        {
            try
            {
                Console.WriteLine("Downloading Dashboard");
                // Checked first so an offline machine gets the translated connection error, code
                // 27 shown as "0x1b", instead of a WebClient exception.
                if (!Globals.CheckNetwork())
                {
                    Console.WriteLine("Error: No internet connection");
                    string errorMessage = TranslationHandler.GetStringAndFormat("ERROR_INTERNET_CONNECTION_FAILED",
                                                                                "0x" + ErrorCodes.ERROR_INTERNET_CONNECTION_FAILED.ToString("x2"));
                    throw new Exception("custom:" + errorMessage);
                }
                string url = Globals.DashboardURL + Globals.AppUrl + Globals.InstallerDbVersion + "/";
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url + Globals.DashboardZip, Globals.DashboardFolder + Globals.DashboardZip);
                    Console.WriteLine("Downloading Checksum");
                    client.DownloadFile(url + Globals.DashboardChecksum, Globals.DashboardFolder + Globals.DashboardChecksum);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Hashes the downloaded zip with SHA-256 and compares the result with the downloaded
        /// checksum file; either file missing makes the open fail.
        /// </summary>
        private void VerifyChecksum()
        {
            try
            {
                Console.WriteLine("Verifying checksum");
                string fileHash = string.Empty;
                using (var cryptoProvider = SHA256.Create())
                {
                    using (FileStream fileStream = new FileStream(Globals.DashboardFolder + Globals.DashboardZip, FileMode.Open))
                    {
                        var bytes = cryptoProvider.ComputeHash(fileStream);
                        foreach (var b in bytes)
                        {
                            // Each byte becomes two uppercase hex digits, e.g. 0x0a gives "0A", so
                            // the 32-byte hash yields 64 characters.
                            fileHash += $"{b:X2}";
                        }
                    }
                }

                // Only surrounding whitespace is trimmed and the comparison below is
                // case-sensitive, so the checksum file must hold just the hash in uppercase hex.
                string checksum = File.ReadAllText(Globals.DashboardFolder + Globals.DashboardChecksum).Trim();
                Console.WriteLine("Dashboard file hash {0} \nChecksum file hash: {1}", fileHash, checksum);
                if (checksum != fileHash)
                {
                    Console.WriteLine("Dashboard checksum verification failed");
                    string errorMessage = TranslationHandler.GetStringAndFormat("Install_Error_Message",
                                                                                "0x" + ErrorCodes.ERROR_CHECKSUM_VERIFICATION_FAILED.ToString("x2"),
                                                                                Globals.DashboardDisplayName,
                                                                                Globals.InstallerDbVersion);
                    throw new Exception("custom:" + errorMessage);
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        private void CreateDesktopShortcut()
        {
            // create desktop icon
            string shortcutPath = Globals.GetDesktopPath() + Globals.GetDesktopIconName();

            // One link object is configured once and then saved to two locations.
            IShellLink link = (IShellLink)new ShellLink();
            string target = Path.Combine(Globals.DashboardFolder + Globals.DashboardExe);

            // Checked before building the link so a missing executable is reported with code 30
            // ("0x1e") instead of producing a shortcut to nothing.
            if (!File.Exists(target))
            {
                Console.WriteLine("Cannot find Dashboard.exe");
                string errorMessage = TranslationHandler.GetStringAndFormat("Install_Error_Message",
                                                                            "0x" + ErrorCodes.ERROR_CANNOT_FIND_FILE.ToString("x2"),
                                                                            Globals.DashboardDisplayName,
                                                                            Globals.InstallerDbVersion);
                throw new Exception("custom:" + errorMessage);
            }
            link.SetPath(target);

            // set the location the shortcut should open in
            link.SetWorkingDirectory(Globals.DashboardFolder);

            // set the icon for the shortcut
            link.SetIconLocation(target, 0);

            // save the shortcut
            IPersistFile file = (IPersistFile)link;
            file.Save(shortcutPath, true);

            string shortcutDestination = Globals.GetStartMenuPath() + Globals.GetDesktopIconName();
            // Both shortcuts use the file name from Globals.GetDesktopIconName(), which is how
            // Uninstall.DeleteShortcut finds them again.
            file.Save(shortcutDestination, true);

        }

        /// <summary>
        /// Both version values come from Globals.InstallerDbVersion, the same value that selects
        /// the download folder.
        /// </summary>
        private void SetRegistry()
        {
            Console.WriteLine("Setting registry values..");
            // Set uninstall registry keys
            registry.SetDisplayVersion(Globals.InstallerDbVersion);
            registry.SetVersion(Globals.InstallerDbVersion);
            registry.SetDisplayName();
            registry.SetDisplayIcon(Globals.DashboardFolder + Globals.DashboardExe);
            // Set the Setup in the Dashboard folder as the install source
            registry.SetInstallSource(Globals.DashboardFolder + Globals.SetupName);
            registry.SetPublisher("SelleTor Corporation");
            // The command runs the setup copy in the install folder with -uninstall; that copy is
            // made later, at progress 90.
            registry.SetUninstallString(Globals.DashboardFolder + Globals.SetupName + " -uninstall ");
            registry.SetCachePolicy("0");
        }
    }
}
