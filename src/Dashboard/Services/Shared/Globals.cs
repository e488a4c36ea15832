/*
 * Holds the installer's shared constants and small helpers: names of the downloaded package and
 * its checksum, the install and older folders under the 32-bit Program Files folder, the download
 * server address from the app config, and all-users desktop and Start Menu paths. The installed
 * version is fetched from the registry through RegistryHelper on every read, so it reflects
 * registry writes made earlier in the same run. The helpers probe the server with a HEAD request,
 * run a command line through cmd.exe and wait for it, kill processes by executable name, and shut
 * the WPF application down.
 */
using Common;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;

namespace Dashboard.Services.Shared
{
    public static class Globals
    {
        public const string DashboardDisplayName = "SelleTor Dashboard";
        public const string AppUrl = "dashboard/";
        public const string DashboardZip = "Dashboard.zip";
        public const string DashboardChecksum = "Dashboard.sha256";
        public const string DashboardExe = "Dashboard.exe";
        public const string ReleaseNotesFile = "release_notes.html";
        public const string PrivacyCenterUrl = "https://www.selletor.com/privacy";

        /// <summary>
        /// Taken from CommonGlobals.SETUP_VERSION; App compares it with CurrentInstalledDbVersion
        /// to choose between an upgrade and the uninstall page.
        /// </summary>
        public static string InstallerDbVersion => CommonGlobals.SETUP_VERSION;

        // The version that the registry records for the installed Dashboard, empty when none.
        public static string CurrentInstalledDbVersion => new RegistryHelper().GetVersion() ?? "";

        /// <summary>
        /// Ends in a backslash so callers append file names directly, as in DashboardFolder +
        /// DashboardExe.
        /// </summary>
        public static string DashboardFolder => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\SelleTor\\Dashboard\\";

        // The folder of earlier releases
        public static string WDDashboardFolder => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\SelleTor\\WD Dashboard\\";

        // The download server, set by DashboardURL in the program's config file
        public static string DashboardURL => ConfigurationManager.AppSettings["DashboardURL"] ?? "https://download.selletor.com/";

        /// <summary>
        /// Location of the assembly that holds this code, which need not be the entry program;
        /// SetupName is that file's name.
        /// </summary>
        public static string SetupPath => Assembly.GetExecutingAssembly().Location;

        public static string SetupName => Path.GetFileName(SetupPath);

        public static bool CheckNetwork()
        {
            try
            {
                WebRequest request = WebRequest.Create(DashboardURL);
                request.Method = "HEAD";
                // With no answer within 10 seconds, a WebException without a Response is thrown,
                // so CheckNetwork gives false.
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // Any answer, even an error status, means the server is reachable
                return e.Response != null;
            }
        }

        public static void CallSystem(string commandLine)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo("cmd.exe", "/c " + commandLine);
            // CreateNoWindow only takes effect when UseShellExecute is false.
            procInfo.UseShellExecute = false;
            procInfo.CreateNoWindow = true;
            using (Process proc = Process.Start(procInfo))
            {
                // Blocks until cmd exits; the exit code is not read.
                proc.WaitForExit();
            }
        }

        public static string GetDesktopPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + "\\";
        }

        public static string GetStartMenuPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + "\\";
        }

        public static string GetDesktopIconName()
        {
            return DashboardDisplayName + ".lnk";
        }

        public static void KillProcess(string exeName)
        {
            // GetProcessesByName takes the name without its extension, e.g. "Dashboard.exe" is
            // looked up as "Dashboard". A process that cannot be killed is logged and the loop
            // goes on; Kill does not wait, so a process may still be ending on return.
            foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try
                {
                    proc.Kill();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to close " + exeName + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// Needs a running WPF Application, as App provides.
        /// </summary>
        public static void CloseApplication()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
