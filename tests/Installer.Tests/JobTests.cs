/*
 * Runs the installer's jobs end to end on the machine itself: files under the 32-bit Program Files
 * folder, HKLM keys, all-users shortcuts and the task scheduler. Construction and Dispose both
 * force an uninstall, first recording an install state and path so Uninstall has something to act
 * on. Each test starts a page's process, waits in RunToNextPage for the navigation store to switch
 * page, then checks that page and what was left on disk and in the registry; download tests keep a
 * DownloadServer running for the job.
 */
using System;
using System.ComponentModel;
using Common;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Dashboard.Services.Shared;
using Installer.Core;
using Installer.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Each job through the view models as the program joins them; every test starts and ends with
    /// no installation.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Same key RegistryHelper writes, repeated so the tests can read its values directly.
        /// </summary>
        private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Globals.DashboardDisplayName;
        private readonly NavigationStore _store = new NavigationStore();
        private readonly RegistryHelper _registry = new RegistryHelper();

        public JobTests()
        {
            // Clears whatever an earlier failed run left behind before the test starts.
            Dispose();
        }

        public void Dispose()
        {
            // An existing state is kept; only a missing one is set to INSTALL_BEGIN_INSTALL.
            if (_registry.IsInstalled() == 0)
            {
                _registry.SetIsInstalled(INSTALL_STATE.INSTALL_BEGIN_INSTALL);
            }
            _registry.SetInstallPath(Globals.DashboardFolder);
            // Calls BeginUninstall directly with a fresh worker that reports progress, without
            // going through the uninstall page.
            new Uninstall().BeginUninstall(new BackgroundWorker { WorkerReportsProgress = true }, null);
        }

        /// <summary>
        /// Subscribes before start so a quick page change is not missed; whileRunning acts during
        /// the job, as the cancel test does. The test fails if no change comes within 120 seconds,
        /// else the page the store then holds is returned.
        /// </summary>
        private BaseViewModel RunToNextPage(Action start, Action whileRunning = null)
        {
            using (ManualResetEventSlim changed = new ManualResetEventSlim())
            {
                _store.CurrentViewModelChanged += changed.Set;
                start();
                whileRunning?.Invoke();
                Assert.True(changed.Wait(TimeSpan.FromSeconds(120)), "the run did not end");
                _store.CurrentViewModelChanged -= changed.Set;
                return _store.CurrentPageViewModel;
            }
        }

        /// <summary>
        /// Searches all registered tasks for the notification manager's task by its exact name.
        /// </summary>
        private static bool TaskRegistered()
        {
            foreach (TaskScheduler.IRegisteredTask task in new TaskScheduler.TaskScheduler().GetFolder("\\").GetTasks(0))
            {
                if (task.Name == "DashboardNotificationManager Task")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The server is disposed once the next page appears, freeing its address for the next
        /// test.
        /// </summary>
        private BaseViewModel Install(bool uninstallFirst = false)
        {
            using (new DownloadServer())
            {
                InstallViewModel page = new InstallViewModel(_store, uninstallFirst);
                return RunToNextPage(page.StartInstallProcess);
            }
        }

        [Fact]
        public void InstallPutsEverythingInPlace()
        {
            // Files that an earlier install left in the folder are overwritten
            Directory.CreateDirectory(Globals.DashboardFolder + "DashboardNotificationManager");
            File.WriteAllText(Globals.DashboardFolder + Globals.DashboardExe, "old");
            File.WriteAllText(Globals.DashboardFolder + "DashboardNotificationManager\\DashboardNotificationManager.exe.config", "old");

            // A fresh install goes on to the analytics question: no launch button yet
            Assert.Equal("Hidden", Assert.IsType<SuccessOrExitViewModel>(Install()).ButtonVisibility);

            string folder = Globals.DashboardFolder;
            Assert.Equal("dashboard", File.ReadAllText(folder + Globals.DashboardExe));
            // The setup program is copied into the install folder and the downloaded zip is
            // removed after extraction.
            Assert.True(File.Exists(folder + Globals.SetupName));
            Assert.False(File.Exists(folder + Globals.DashboardZip));
            Assert.True(File.Exists(folder + "DashboardNotificationManager\\DashboardNotificationManager.exe"));
            Assert.NotEqual("old", File.ReadAllText(folder + "DashboardNotificationManager\\DashboardNotificationManager.exe.config"));
            Assert.True(TaskRegistered());
            // The shortcut is read as text for its Target= line, the format the ShellLink used
            // here writes.
            Assert.Contains("Target=" + folder + Globals.DashboardExe, File.ReadAllText(Globals.GetDesktopPath() + Globals.GetDesktopIconName()));
            Assert.True(File.Exists(Globals.GetStartMenuPath() + Globals.GetDesktopIconName()));

            Assert.Equal((int)INSTALL_STATE.INSTALL_FINISH_INSTALL, _registry.IsInstalled());
            Assert.Equal(Globals.InstallerDbVersion, Globals.CurrentInstalledDbVersion);
            Assert.Equal(folder, _registry.GetInstallPath());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                Assert.Equal(Globals.InstallerDbVersion, key.GetValue("DisplayVersion"));
                // The copied setup with -uninstall and a trailing space, which App finds because
                // it trims each argument.
                Assert.Equal(folder + Globals.SetupName + " -uninstall ", key.GetValue("UninstallString"));
            }
        }

        [Fact]
        public void InstallErrorsCarryTheirCode()
        {
            // No DownloadServer runs, so the download fails and the message must carry 0x1b.
            InstallViewModel offline = new InstallViewModel(_store);
            ErrorOrCancelViewModel error = Assert.IsType<ErrorOrCancelViewModel>(RunToNextPage(offline.StartInstallProcess));
            Assert.Contains("0x1b", error.Message);

            // A wrong checksum must stop the install before Dashboard.exe is left in the folder.
            using (new DownloadServer(rightChecksum: false))
            {
                InstallViewModel page = new InstallViewModel(_store);
                error = Assert.IsType<ErrorOrCancelViewModel>(RunToNextPage(page.StartInstallProcess));
                Assert.Contains("0x20", error.Message);
            }
            Assert.False(File.Exists(Globals.DashboardFolder + Globals.DashboardExe));
        }

        [Fact]
        public void CancelStopsTheInstall()
        {
            // The gate holds the zip back so the cancel arrives while the download is in flight.
            using (DownloadServer server = new DownloadServer { Gate = new ManualResetEventSlim() })
            {
                InstallViewModel page = new InstallViewModel(_store);
                BaseViewModel next = RunToNextPage(page.StartInstallProcess, () =>
                {
                    // Cancels only after the zip was requested, then opens the gate so the blocked
                    // download can return.
                    Assert.True(server.ZipRequested.Wait(TimeSpan.FromSeconds(60)));
                    page.CancelInstallProcessCommand.Execute(null);
                    server.Gate.Set();
                });

                ErrorOrCancelViewModel cancelled = Assert.IsType<ErrorOrCancelViewModel>(next);
                Assert.Equal(TranslationHandler.GetStringAndFormat("Install_Cancel_Title", Globals.DashboardDisplayName), cancelled.PageTitle);
            }
            Assert.False(File.Exists(Globals.DashboardFolder + Globals.DashboardExe));
            // Any recorded state except finished passes.
            Assert.NotEqual((int)INSTALL_STATE.INSTALL_FINISH_INSTALL, _registry.IsInstalled());
        }

        [Fact]
        public void UpgradeReplacesTheOlderVersion()
        {
            Directory.CreateDirectory(Globals.DashboardFolder);
            File.WriteAllText(Globals.DashboardFolder + "old.txt", "old");
            _registry.SetIsInstalled(INSTALL_STATE.INSTALL_FINISH_INSTALL);
            _registry.SetVersion("7.0.0.0");
            _registry.SetInstallPath(Globals.DashboardFolder);

            // The upgrade ends on a page with the button Visible, unlike the fresh install's
            // Hidden.
            Assert.Equal("Visible", Assert.IsType<SuccessOrExitViewModel>(Install(uninstallFirst: true)).ButtonVisibility);

            Assert.False(File.Exists(Globals.DashboardFolder + "old.txt"));
            Assert.True(File.Exists(Globals.DashboardFolder + Globals.DashboardExe));
            Assert.Equal(Globals.InstallerDbVersion, Globals.CurrentInstalledDbVersion);
        }

        [Fact]
        public void UninstallRemovesEverything()
        {
            Assert.IsType<SuccessOrExitViewModel>(Install());
            // An install path recorded without its trailing separator: the folder that holds it keeps its files
            string neighbour = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\SelleTor\\Neighbour.txt";
            File.WriteAllText(neighbour, "kept");
            // E.g. the path is recorded without its final backslash; Neighbour.txt in the parent
            // folder must survive, so only the Dashboard folder itself may go.
            _registry.SetInstallPath(Globals.DashboardFolder.TrimEnd('\\'));

            UninstallViewModel page = new UninstallViewModel(_store);
            Assert.IsType<SuccessOrExitViewModel>(RunToNextPage(page.StartUninstallProcess));

            Assert.False(TaskRegistered());
            Assert.False(Directory.Exists(Globals.DashboardFolder));
            Assert.False(File.Exists(Globals.GetDesktopPath() + Globals.GetDesktopIconName()));
            Assert.False(File.Exists(Globals.GetStartMenuPath() + Globals.GetDesktopIconName()));
            // The keys are deleted, so the state reads back as 0 and the Uninstall key no longer
            // opens.
            Assert.Equal(0, _registry.IsInstalled());
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
            Assert.True(File.Exists(neighbour));
            File.Delete(neighbour);
        }
    
        /// <summary>
        /// Needs the product key to exist; a missing key makes key.GetValue throw.
        /// </summary>
        private static object DashboardValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SelleTor\\Dashboard"))
            {
                return key.GetValue(name);
            }
        }

        [Fact]
        public void LanguageSwitchTranslatesThePage()
        {
            // Starts from English so switching to German is a real change.
            TranslationHandler.SelectedLanguageCode = "en-US";
            InstallViewModel page = new InstallViewModel(_store);

            page.SelectedLanguage = "Deutsch";
            Assert.Equal("Willkommen! " + Globals.DashboardDisplayName + " wird auf Ihrem Computer installiert.", page.PageDescription);
            Assert.Equal("Installieren", page.InstallBtnText);
            Assert.Equal("Abbrechen", page.CancelBtnText);
            // Picking a language also saves its code as the Language value.
            Assert.Equal("de-DE", DashboardValue("Language"));

            page.SelectedLanguage = "English";
            Assert.Equal("Install", page.InstallBtnText);
            Assert.Equal("en-US", DashboardValue("Language"));
        }

        [Fact]
        public void AnalyticsAnswerIsRecorded()
        {
            // Pumps the dispatcher in a nested frame until the store changes page or 20 seconds
            // pass, whichever comes first.
            DispatcherFrame frame = new DispatcherFrame();
            _store.CurrentViewModelChanged += () => frame.Continue = false;
            DispatcherTimer timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
            timeout.Tick += (sender, e) => frame.Continue = false;
            timeout.Start();

            // Built only for its effect on the store; the object itself is not kept.
            new SuccessOrExitViewModel(_store, SplashScreenType.InstallSuccessScreen);
            Dispatcher.PushFrame(frame);
            timeout.Stop();

            AnalyticsViewModel analytics = Assert.IsType<AnalyticsViewModel>(_store.CurrentPageViewModel);
            analytics.AgreeToShareCommand.Execute(null);
            // Agreeing writes DWORD 1 and moves on to the launch page.
            Assert.Equal(1, DashboardValue("AnalyticsOptIn"));
            SuccessOrExitViewModel launch = Assert.IsType<SuccessOrExitViewModel>(_store.CurrentPageViewModel);
            Assert.Equal("Launch", launch.ButtonText);

            // Declining is used on the same analytics object after the page has moved on, and
            // writes 0.
            analytics.DeclineToShareCommand.Execute(null);
            Assert.Equal(0, DashboardValue("AnalyticsOptIn"));
            Assert.IsType<SuccessOrExitViewModel>(_store.CurrentPageViewModel);
        }
    }
}
