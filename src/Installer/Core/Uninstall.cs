/*
 * Removes an installed dashboard on a BackgroundWorker thread. BeginUninstall first tears down the
 * notification helper, then, only if the registry reports an install, stops the running app,
 * deletes the Globals.WDDashboardFolder tree and the recorded install folder, removes the
 * shortcuts and deletes the registry keys last. Progress is reported at fixed percentages;
 * cancellation is never checked, so once started the sequence runs to its end or to the first
 * uncaught exception.
 */
using Common;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using Dashboard.Services.Shared;

namespace Installer.Core
{
    public class Uninstall
    {
        RegistryHelper registry;
        public Uninstall()
        {
            registry = new RegistryHelper();
        }

        public void BeginUninstall(BackgroundWorker bgworker, DoWorkEventArgs e)
        {
            Console.WriteLine("Begin Uninstall");

            if (bgworker == null || bgworker.WorkerReportsProgress == false)
            {
                Console.WriteLine("No appropriate worker");
                throw new Exception("No approrpiate worker");
            }

            bgworker.ReportProgress(10);

            DashboardNotificationManagerInstaller dashboardNotificationManagerInstaller = new DashboardNotificationManagerInstaller();

            // These run before the installed-state check, so the helper is removed even when the
            // registry reports nothing installed; their exceptions propagate and stop the
            // uninstall.
            dashboardNotificationManagerInstaller.DeleteDashboardNotificationManagerTask();
            dashboardNotificationManagerInstaller.RemoveNotifications();

            // An early return here leaves progress at 10 and does not set e.Cancel.
            if(registry.IsInstalled() <= 0)
            {
                Console.WriteLine("Nothing to uninstall. Dashboard is not installed.");
                return;
            }

            bgworker.ReportProgress(20);

            // Close Dashboard if it's running
            Globals.KillProcess(Globals.DashboardExe);

            bgworker.ReportProgress(30);

            // Removed regardless of the path recorded in the registry.
            RemoveTree(Globals.WDDashboardFolder);

            bgworker.ReportProgress(50);

            // Remove the folder from the install path
            string installPath = registry.GetInstallPath();
            // A missing registry path makes Directory.Exists return false for null or empty, so
            // nothing is deleted.
            RemoveTree(installPath);

            installPath = installPath?.Trim();
            if (installPath != null && installPath != "")
            {
                // Files that RemoveTree left in the install folder; the folder that holds it is not touched
                DirectoryInfo installDirectory = new DirectoryInfo(installPath);
                if (installDirectory.Exists)
                {
                    foreach (FileInfo file in installDirectory.GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception deleting file " + file.FullName + ": " + ex.Message);
                        }
                    }
                }
            }

            bgworker.ReportProgress(70);

            // Remove Start Shortcut
            DeleteShortcut();

            System.Threading.Thread.Sleep(1000);

            bgworker.ReportProgress(85);

            // Delete Registry keys last so if any part of the install fails it still shows the new installer
            registry.DeleteKeys();

            System.Threading.Thread.Sleep(500);
            bgworker.ReportProgress(100);

            System.Threading.Thread.Sleep(500);

        }

        /// <summary>
        /// Deletes a folder tree after a fixed two-second pause; a missing folder is skipped and a
        /// failed delete, e.g. a file still in use, is only logged, leaving whatever was not
        /// removed.
        /// </summary>
        public void RemoveTree(string treeName)
        {
            if (Directory.Exists(treeName))
            {
                try
                {
                    System.Threading.Thread.Sleep(2000);
                    Directory.Delete(treeName, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception deleting folder " + treeName + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the desktop and Start menu shortcuts by the same name CreateDesktopShortcut
        /// used; absent files are skipped.
        /// </summary>
        public void DeleteShortcut()
        {
            // remove desktop icon
            string shortcut = Globals.GetDesktopPath() + Globals.GetDesktopIconName();
            if (File.Exists(shortcut))
            {
                File.Delete(shortcut);
            }

            // remove start menu icon
            string startMenuShortcut = Globals.GetStartMenuPath() + Globals.GetDesktopIconName();
            if (File.Exists(startMenuShortcut))
            {
                File.Delete(startMenuShortcut);
            }
        }
    }
}
