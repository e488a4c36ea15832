/*
 * Chooses the installer's first page at startup and opens the main window on it. A -uninstall
 * argument, matched after trimming, always wins; otherwise a registry install state above 0 leads
 * to an upgrade install when the recorded version is older than this setup's, and to the uninstall
 * page when it is equal or newer. With no install state, a plain install page opens.
 */
using System;
using System.Windows;
using Dashboard.Services.Shared;
using Installer.Core;
using Installer.ViewModels;

namespace Installer
{
    /// <summary>
    /// The WPF application: picks the first page from the arguments and the installed version,
    /// then shows the main window.
    /// </summary>
    public class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            NavigationStore navigationStore = new NavigationStore();
            RegistryHelper registry = new RegistryHelper();

            if (Array.Exists(e.Args, arg => arg.Trim() == "-uninstall"))
            {
                navigationStore.CurrentPageViewModel = new UninstallViewModel(navigationStore);
            }
            else if (registry.IsInstalled() > 0)
            {
                VersionClass installed = new VersionClass(Globals.CurrentInstalledDbVersion);
                if (installed.Compare(new VersionClass(Globals.InstallerDbVersion)) < 0)
                {
                    navigationStore.CurrentPageViewModel = new InstallViewModel(navigationStore, true);
                }
                else
                {
                    navigationStore.CurrentPageViewModel = new UninstallViewModel(navigationStore);
                }
            }
            else
            {
                navigationStore.CurrentPageViewModel = new InstallViewModel(navigationStore);
            }

            MainWindow = new MainWindow(navigationStore);
            MainWindow.Show();
        }
    }
}
