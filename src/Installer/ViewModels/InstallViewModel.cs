/*
 * Drives the install page. It fills the translated labels, lets the user change the installer
 * language, and runs either a fresh install or an uninstall followed by an install on a
 * BackgroundWorker while bound properties show progress. StartInstallProcess picks the model,
 * passes it to the worker and locks the page. bgworker_DoWork runs on the worker thread,
 * bgworker_ProgressChanged feeds Progress, and bgworker_RunWorkerCompleted replaces the
 * NavigationStore's current page with an error, cancel or success screen. The _uninstallFirst flag
 * is fixed at construction and decides the description text, the work done and the success screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Common;
using Dashboard.Services.Shared;
using Installer.Core;

namespace Installer.ViewModels
{
    public class InstallViewModel : BaseViewModel
    {
        private readonly NavigationStore _navigationStore;
        private Install _imodel;
        private Uninstall _umodel;
        /// <summary>
        /// Set once by the constructor. When true, the worker first runs Uninstall and then a fresh
        /// Install in the same run, no cancel button is shown at the start, and success leads to
        /// the screen with a launch button.
        /// </summary>
        private bool _uninstallFirst;
        private string _pageTitle;
        private string _pageDescription;
        private string _versionLabel;

        private string _installBtnText;

        private string _cancelBtnText;
        /// <summary>
        /// Starts hidden. The regular path in StartInstallProcess shows it, and on the upgrade path
        /// bgworker_DoWork shows it once the uninstall part returns.
        /// </summary>
        private bool _cancelBtnVisibility = false;

        private string _releaseNotesText;

        private string _installPath;

        private int _progress;
        private bool _progressBarVisibility = false;

        private bool _versionVisibility = true;
        private bool _installBtnEnabled = true;
        private bool _installBtnVisibility = true;
        private bool _cancelBtnEnabled = true;
        private bool _releaseNotesVisibility = true;
        private bool _installPathVisibility = true;

        /// <summary>
        /// Read once when the view model is built, so the combo box starts on the handler's current
        /// language. Later changes go through the SelectedLanguage setter.
        /// </summary>
        private string _selectedLanguage = TranslationHandler.GetLanguage();
        /// <summary>
        /// Stays null until InitializeViewContent copies TranslationHandler.SupportedLanguages into
        /// it. The field is set directly, so no PropertyChanged is raised for that first fill.
        /// </summary>
        private List<string> _comboBoxLanguages = null;
        private bool _languageBoxVisibility = true;

        /// <summary>
        /// Created in the constructor with progress reporting and cancellation enabled. Its IsBusy
        /// flag is what keeps a second click from starting a second run.
        /// </summary>
        private BackgroundWorker _bgworker;

        private ICommand _openReleaseNotesCommand;
        private ICommand _startInstallProcessCommand;
        private ICommand _cancelInstallProcessCommand;

        /// <summary>
        /// Used here only to store the language code picked in the combo box.
        /// </summary>
        private Dashboard.Services.Shared.RegistryHelper _registry = new Dashboard.Services.Shared.RegistryHelper();

        /// <summary>
        /// The setters from here through InstallPathVisibility raise PropertyChanged only when the
        /// new value differs, so assigning the same value again causes no rebinding.
        /// </summary>
        public string InstallBtnText
        {
            get { return _installBtnText; }
            set
            {
                if (_installBtnText != value)
                {
                    _installBtnText = value;
                    OnPropertyChanged("InstallBtnText");
                }
            }
        }
        public bool InstallBtnEnabled
        {
            get { return _installBtnEnabled; }
            set
            {
                if (_installBtnEnabled != value)
                {
                    _installBtnEnabled = value;
                    OnPropertyChanged("InstallBtnEnabled");
                }
            }
        }
        public bool InstallBtnVisibility
        {
            get { return _installBtnVisibility; }
            set
            {
                if (_installBtnVisibility != value)
                {
                    _installBtnVisibility = value;
                    OnPropertyChanged("InstallBtnVisibility");
                }
            }
        }
        public string CancelBtnText
        {
            get { return _cancelBtnText; }
            set
            {
                if (_cancelBtnText != value)
                {
                    _cancelBtnText = value;
                    OnPropertyChanged("CancelBtnText");
                }
            }
        }
        public bool CancelBtnEnabled
        {
            get { return _cancelBtnEnabled; }
            set
            {
                if (_cancelBtnEnabled != value)
                {
                    _cancelBtnEnabled = value;
                    OnPropertyChanged("CancelBtnEnabled");
                }
            }
        }
        public bool CancelBtnVisibility
        {
            get { return _cancelBtnVisibility; }
            set
            {
                if (_cancelBtnVisibility != value)
                {
                    _cancelBtnVisibility = value;
                    OnPropertyChanged("CancelBtnVisibility");
                }
            }
        }

        /// <summary>
        /// Fed by the worker's ProgressPercentage. On the upgrade path it is reset to 0 when the
        /// work switches from uninstalling to installing.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public bool ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set
            {
                if (_progressBarVisibility != value)
                {
                    _progressBarVisibility = value;
                    OnPropertyChanged("ProgressBarVisibility");
                }
            }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (_pageTitle != value)
                {
                    _pageTitle = value;
                    OnPropertyChanged("PageTitle");
                }
            }
        }

        public string PageDescription
        {
            get { return _pageDescription; }
            set
            {
                if (_pageDescription != value)
                {
                    _pageDescription = value;
                    OnPropertyChanged("PageDescription");
                }
            }
        }

        public string ReleaseNotesText
        {
            get { return _releaseNotesText; }
            set
            {
                if (_releaseNotesText != value)
                {
                    _releaseNotesText = value;
                    OnPropertyChanged("ReleaseNotesText");
                }
            }
        }

        public bool ReleaseNotesVisibility
        {
            get { return _releaseNotesVisibility; }
            set
            {
                if (_releaseNotesVisibility != value)
                {
                    _releaseNotesVisibility = value;
                    OnPropertyChanged("ReleaseNotesVisibility");
                }
            }
        }
        public string InstallPath
        {
            get { return _installPath; }
            set
            {
                if (_installPath != value)
                {
                    _installPath = value;
                    OnPropertyChanged("InstallPath");
                }
            }
        }
        public bool InstallPathVisibility
        {
            get { return _installPathVisibility; }
            set
            {
                if (_installPathVisibility != value)
                {
                    _installPathVisibility = value;
                    OnPropertyChanged("InstallPathVisibility");
                }
            }
        }

        /// <summary>
        /// Version label provides version number used for install
        /// Used by the install and reinstall
        /// </summary>
        public string VersionLabel
        {
            get { return _versionLabel; }
            // This setter, and those of VersionVisibility, ComboBoxLanguages and
            // LanguageBoxVisibility, raise PropertyChanged on every assignment, even when the
            // value is unchanged.
            set
            {
                this._versionLabel = value;
                OnPropertyChanged("VersionLabel");
            }
        }
        public bool VersionVisibility {
            get { return _versionVisibility; }
            set {
                this._versionVisibility = value;
                OnPropertyChanged("VersionVisibility");
            }
        }

        /// <summary>
        /// The currently selected language from the combobox
        /// </summary>
        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                // The setter never raises PropertyChanged itself. A new value goes straight to
                // UpdateLanguagePreference, which relabels the whole page, and assigning the
                // current value again does nothing.
                if (this._selectedLanguage != value)
                {
                    this._selectedLanguage = value;
                    UpdateLanguagePreference();                    
                }
            }
        }

        /// <summary>
        /// List containing all the languages that the installer is supported in.
        /// This is populated by the Translation Handler
        /// </summary>
        public List<string> ComboBoxLanguages
        {
            get { return this._comboBoxLanguages; }
            set {
                this._comboBoxLanguages = value;
                OnPropertyChanged("ComboBoxLanguages");
            }
        }

        public bool LanguageBoxVisibility
        {
            get { return this._languageBoxVisibility; }
            set {
                this._languageBoxVisibility = value;
                OnPropertyChanged("LanguageBoxVisibility");
            }
        }

        /// <summary>
        /// Each command is built on first read and cached, so every later read returns the same
        /// instance.
        /// </summary>
        public ICommand StartInstallProcessCommand
        {
            get
            {
                if (_startInstallProcessCommand == null)
                {
                    _startInstallProcessCommand = new RelayCommand(param => this.StartInstallProcess());
                }
                return _startInstallProcessCommand;
            }
        }
        public ICommand CancelInstallProcessCommand
        {
            get
            {
                if (_cancelInstallProcessCommand == null)
                {
                    _cancelInstallProcessCommand = new RelayCommand(param => this.CancelInstallProcess());
                }
                return _cancelInstallProcessCommand;
            }
        }

        public ICommand OpenReleaseNotesCommand
        {
            get
            {
                if (_openReleaseNotesCommand == null)
                {
                    _openReleaseNotesCommand = new RelayCommand(param => this.OpenReleaseNotes());
                }
                return _openReleaseNotesCommand;
            }
        }

        /// <summary>
        /// uninstallFirst defaults to false, which means a plain install. InitializeViewContent
        /// runs before the worker exists, which is fine because it only sets labels.
        /// </summary>
        public InstallViewModel(NavigationStore navigationStore, bool uninstallFirst = false)
        {
            _uninstallFirst = uninstallFirst;

            _navigationStore = navigationStore;
                InitializeViewContent();

            _bgworker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            _bgworker.DoWork += bgworker_DoWork;
            _bgworker.ProgressChanged += bgworker_ProgressChanged;
            _bgworker.RunWorkerCompleted += bgworker_RunWorkerCompleted;
        }

        /// <summary>
        /// Calls helper functions to populate view labels and messages.
        /// </summary>
        private void InitializeViewContent()
        {
            PageTitle = Globals.DashboardDisplayName;
            InstallPath = Globals.DashboardFolder;
            HeaderVisibility = true;

            // Only the first call fills the list. Later calls from UpdateLanguagePreference keep
            // the same list object.
            if (_comboBoxLanguages == null)
            {
                _comboBoxLanguages = TranslationHandler.SupportedLanguages;
            }

            // A plain install greets the user. The upgrade path instead names both the installed
            // version and this installer's version.
            if (!_uninstallFirst)
            {
                PageDescription = GetTranslation("Welcome_Message", Globals.DashboardDisplayName);
            }
            else
            {
                PageDescription = GetTranslation("Old_Version_Installed", Globals.DashboardDisplayName, Globals.CurrentInstalledDbVersion, Globals.InstallerDbVersion);
            }

            // Every label is fetched again on each call, and that is how a language change reaches
            // the visible text.
            VersionLabel = GetTranslation("Version_Label", Globals.InstallerDbVersion);
            ReleaseNotesText = GetTranslation("View_Release_Notes");
            InstallBtnText = GetTranslation("Install_Button_Text");
            CancelBtnText = GetTranslation("Cancel_Button_Text");
        }

        /// <summary>
        /// Update the language preferences in the registry.
        /// Re-initialize the text controllers so that the install 
        /// language is updated right away.
        /// </summary>
        private void UpdateLanguagePreference()
        {
            // Maps the combo box display name to a language code. That code is then stored in the
            // handler, the registry and BaseViewModel._language, all before InitializeViewContent
            // rebuilds the labels.
            string languageCode = TranslationHandler.GetLanguageCode(_selectedLanguage);
            TranslationHandler.SelectedLanguageCode = languageCode;
            // Write the new language to the registry as a preference for the future
            _registry.SetLanguage(languageCode);

            // StartInstallProcess and bgworker_DoWork pass this value to each new Install they
            // create.
            BaseViewModel._language = languageCode;

            InitializeViewContent();
        }

        /// <summary>
        /// Launch install or uninstall process
        /// </summary>
        public void StartInstallProcess()
        {
            Console.WriteLine("InstallVM Start Process");
            // A call made while the worker is still running is ignored, for example the second
            // click of a double click.
            if (!_bgworker.IsBusy)
            {
                if (_uninstallFirst)
                {
                    // Handle uninstall from install
                    if (_umodel == null)
                    {
                        _umodel = new Uninstall();
                    }
                    // The Uninstall object becomes the worker's argument. bgworker_DoWork runs it
                    // and then falls through to a fresh Install in the same run.
                    _bgworker.RunWorkerAsync(_umodel);
                    // Only the button text changes here; the cancel button stays hidden during the
                    // uninstall part.
                    InstallBtnText = GetTranslation("Uninstalling_Message");
                }
                else
                {
                    // Regular Install
                    if (_imodel == null)
                    {
                        // Created once and reused on any later start, keeping the language code
                        // that was current when it was created.
                        _imodel = new Install(BaseViewModel._language);
                    }
                    _bgworker.RunWorkerAsync(_imodel);
                    InstallBtnText = GetTranslation("Installing_Message");
                    CancelBtnVisibility = true;
                }

                // Both paths lock the page: the language can no longer change, the install button
                // is disabled, and the window's close button stays hidden until
                // bgworker_RunWorkerCompleted shows it again.
                LanguageBoxVisibility = false;
                InstallBtnEnabled = false;
                ProgressBarVisibility = true;
                CloseBtnVisibility = "Hidden";
            }
        }
        
        private void CancelInstallProcess()
        {
            // This is always true for this worker, so CancelAsync always runs. It only raises
            // CancellationPending, and the run is reported as cancelled only if the work sets
            // e.Cancel before returning.
            if (_bgworker.WorkerSupportsCancellation)
            {
                _bgworker.CancelAsync();
            }
        }

        private void bgworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgw = (BackgroundWorker)sender;
            // Runs on the worker thread. After BeginUninstall returns, control falls through to
            // the install below, because an Uninstall argument is not an Install.
            if (e.Argument is Uninstall)
            {
                ((Uninstall)e.Argument).BeginUninstall(bgw, e);
            }

            // On the regular path this is _imodel. On the upgrade path the cast yields null, so a
            // new Install is built with the current language, the button switches to the
            // installing text, cancel appears and progress restarts at 0.
            Install inst = e.Argument as Install;
            if (inst == null)
            {
                inst = new Install(BaseViewModel._language);
                InstallBtnText = GetTranslation("Installing_Message");
                CancelBtnVisibility = true;
                Progress = 0;
            }
            inst.BeginInstall(bgw, e);
        }

        private void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the synchronization context captured when
            // RunWorkerAsync was called, not on the worker thread.
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread. Error takes precedence over cancellation; success leads to the
        /// analytics question after a fresh install, and to the launch page after an upgrade.
        /// </summary>
        private void bgworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The close button is shown again whatever the outcome.
            CloseBtnVisibility = "Visible";
            if (e.Error != null)
            {
                string msg = e.Error.Message;
                if (e.Error is TranslationHandlerException)
                {
                    TranslationHandlerException error = (TranslationHandlerException)e.Error;
                    // Formats the error code as hex with at least two digits behind a marker
                    // prefix. For example, ErrorCode 31 gives "custom:Error 0x1f" and ErrorCode 5
                    // gives "custom:Error 0x05".
                    msg = "custom:Error 0x" + error.ErrorCode.ToString("x2");
                }
                Console.WriteLine("Error: " + msg);

                // Only marked messages reach the error screen: "custom:Error 0x1f" becomes "Error
                // 0x1f". Any other exception message is replaced by an empty string and appears
                // only in the console log.
                msg = msg.StartsWith("custom:") ? msg.Substring(msg.IndexOf("custom:") + "custom:".Length) : "";
                _navigationStore.CurrentPageViewModel = new ErrorOrCancelViewModel(_navigationStore, ScreenType.InstallErrorScreen, msg);
                return;
            }

            if (e.Cancelled)
            {
                Console.WriteLine("User cancelled");
                // A cancelled run shows the cancel screen with no message.
                _navigationStore.CurrentPageViewModel = new ErrorOrCancelViewModel(_navigationStore, ScreenType.InstallCancelScreen, "");
                return;
            }

            Console.WriteLine("Success");
            // InstallSuccessScreen moves on by itself to the analytics opt-in page after a
            // two-second timer. InstallSuccessAndLaunchScreen instead shows a button that starts
            // the dashboard.
            _navigationStore.CurrentPageViewModel = new SuccessOrExitViewModel(_navigationStore, _uninstallFirst ? SplashScreenType.InstallSuccessAndLaunchScreen : SplashScreenType.InstallSuccessScreen);
        }

        /// <summary>
        /// The address is DashboardURL followed directly by ReleaseNotesFile, with no separator
        /// added between them.
        /// </summary>
        private void OpenReleaseNotes()
        {
            try
            {
                // The shell opens the address as it is, no command line between. A failure to
                // open is only logged and the wizard carries on.
                Process.Start(new ProcessStartInfo(Globals.DashboardURL + Globals.ReleaseNotesFile) { UseShellExecute = true });
            }
            catch (Exception e) 
            {
                Console.Write("Failed to open release notes: " + e.Message);
            }
        }
    }
}
