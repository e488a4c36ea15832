/*
 * Reads and writes the installer's values under HKEY_LOCAL_MACHINE in two places: the product key
 * holds install state, path, version, language and analytics choice, and the Windows Uninstall
 * entry, named after the display name, holds what Windows lists for removal. Every access goes
 * through SetValue or GetValue, which open the key for one call and close it again; writes create
 * missing keys, reads give null for a missing key or value. DeleteKeys removes both trees at once.
 */
using Microsoft.Win32;

namespace Dashboard.Services.Shared
{
    public class RegistryHelper
    {
        private const string DashboardKey = "SOFTWARE\\SelleTor\\Dashboard";
        private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Globals.DashboardDisplayName;

        /// <summary>
        /// CreateSubKey opens the key writable, creating it and missing parents; SetValue picks the
        /// registry type from the .NET type, so ints become DWORD and strings REG_SZ.
        /// </summary>
        private static void SetValue(string key, string name, object value)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
            {
                regKey.SetValue(name, value);
            }
        }

        /// <summary>
        /// OpenSubKey opens read-only and gives null for a missing key; the ?. turns that into a
        /// null value, and using accepts the null.
        /// </summary>
        private static object GetValue(string key, string name)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return regKey?.GetValue(name);
            }
        }

        /// <summary>
        /// Any value above 0 counts as installed in App. A value stored with another type, such as
        /// a string, makes the int cast throw.
        /// </summary>
        public int IsInstalled()
        {
            object state = GetValue(DashboardKey, "InstallState");
            return state == null ? 0 : (int)state;
        }

        /// <summary>
        /// Stored as a DWORD so that IsInstalled can unbox it as int.
        /// </summary>
        public void SetIsInstalled(INSTALL_STATE state) => SetValue(DashboardKey, "InstallState", (int)state);

        public string GetInstallPath() => GetValue(DashboardKey, "InstallPath") as string;

        public void SetInstallPath(string path) => SetValue(DashboardKey, "InstallPath", path);

        public string GetVersion() => GetValue(DashboardKey, "Version") as string;

        public void SetVersion(string version) => SetValue(DashboardKey, "Version", version);

        public void SetLanguage(string languageCode) => SetValue(DashboardKey, "Language", languageCode);

        public void SetAnalyticsOptIn(bool optIn) => SetValue(DashboardKey, "AnalyticsOptIn", optIn ? 1 : 0);

        /// <summary>
        /// True only for a DWORD of exactly 1; a missing value, another number or a string gives
        /// false, since as int? yields null for a non-int.
        /// </summary>
        public bool GetAzerothDeviceDetected() => GetValue(DashboardKey, "AzerothDeviceDetected") as int? == 1;

        public void SetDisplayVersion(string version) => SetValue(UninstallKey, "DisplayVersion", version);

        /// <summary>
        /// The value equals the Uninstall subkey's own name.
        /// </summary>
        public void SetDisplayName() => SetValue(UninstallKey, "DisplayName", Globals.DashboardDisplayName);

        public void SetDisplayIcon(string iconPath) => SetValue(UninstallKey, "DisplayIcon", iconPath);

        public void SetInstallSource(string source) => SetValue(UninstallKey, "InstallSource", source);

        public void SetPublisher(string publisher) => SetValue(UninstallKey, "Publisher", publisher);

        public void SetUninstallString(string uninstallString) => SetValue(UninstallKey, "UninstallString", uninstallString);

        public void SetCachePolicy(string policy) => SetValue(UninstallKey, "CachePolicy", policy);

        /// <summary>
        /// The false argument makes a missing tree no error, so a second uninstall or one after a
        /// partial install does not throw.
        /// </summary>
        public void DeleteKeys()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DashboardKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
        }
    }
}
