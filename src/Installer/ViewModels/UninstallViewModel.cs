/*
 * Drives the uninstall page. It shows translated labels with the installed version, runs the
 * Uninstall model on a BackgroundWorker, mirrors its progress, and moves to the next page through
 * the shared NavigationStore. StartUninstallProcess locks the page and starts the worker,
 * bgworker_DoWork runs on the worker thread, and bgworker_ProgressChanged updates Progress.
 * bgworker_RunWorkerCompleted then swaps in either the uninstall error screen or the uninstall
 * success screen. No cancel command or cancelled branch exists on this page.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Common;
using Dashboard.Services.Shared;
using Installer.Core;

namespace Installer.ViewModels
{
    /// <summary>
    /// View model for the uninstall screen.
    /// </summary>
    public class UninstallViewModel : BaseViewModel
    {
        private readonly NavigationStore _navigationStore;
        /// <summary>
        /// Created on the first start and reused if the uninstall is started again.
        /// </summary>
        private Uninstall _umodel;
        private string _pageTitle;
        private string _pageDescription;
        private string _versionLabel;
        private bool _versionVisibility = true;
        private string _uninstallBtnText;
        private bool _uninstallBtnEnabled = true;
        private bool _uninstallBtnVisibility = true;
        private int _progress;
        private bool _progressBarVisibility = false;
        /// <summary>
        /// Built with progress reporting only and cancellation left off, and the completion handler
        /// has no cancelled branch.
        /// </summary>
        private BackgroundWorker _bgworker;

        private ICommand _startUninstallProcessCommand;

        /// <summary>
        /// The setters from here through PageDescription raise PropertyChanged only on a real
        /// change. VersionLabel and VersionVisibility raise it on every assignment.
        /// </summary>
        public string UninstallBtnText
        {
            get { return _uninstallBtnText; }
            set
            {
                if (_uninstallBtnText != value)
                {
                    _uninstallBtnText = value;
                    OnPropertyChanged("UninstallBtnText");
                }
            }
        }

        public bool UninstallBtnEnabled
        {
            get { return _uninstallBtnEnabled; }
            set
            {
                if (_uninstallBtnEnabled != value)
                {
                    _uninstallBtnEnabled = value;
                    OnPropertyChanged("UninstallBtnEnabled");
                }
            }
        }

        public bool UninstallBtnVisibility
        {
            get { return _uninstallBtnVisibility; }
            set
            {
                if (_uninstallBtnVisibility != value)
                {
                    _uninstallBtnVisibility = value;
                    OnPropertyChanged("UninstallBtnVisibility");
                }
            }
        }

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

        public string VersionLabel
        {
            get { return _versionLabel; }
            set
            {
                this._versionLabel = value;
                OnPropertyChanged("VersionLabel");
            }
        }

        public bool VersionVisibility
        {
            get 
            { 
                return _versionVisibility; 
            }
            set 
            {
                this._versionVisibility = value;
                OnPropertyChanged("VersionVisibility");
            }
        }

        /// <summary>
        /// Built on first read and cached, so every later read returns the same instance.
        /// </summary>
        public ICommand StartUninstallProcessCommand
        {
            get
            {
                if (_startUninstallProcessCommand == null)
                {
                    _startUninstallProcessCommand = new RelayCommand(param => this.StartUninstallProcess());
                }
                return _startUninstallProcessCommand;
            }
        }

        /// <summary>
        /// The labels are filled before the worker is built, and the dark background is chosen
        /// last.
        /// </summary>
        public UninstallViewModel(NavigationStore navigationStore)
        {
            _navigationStore = navigationStore;
            InitializeViewContent();

            _bgworker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
            };
            _bgworker.DoWork += bgworker_DoWork;
            _bgworker.ProgressChanged += bgworker_ProgressChanged;
            _bgworker.RunWorkerCompleted += bgworker_RunWorkerCompleted;

            WindowBackground = BackgroundType.Dark;
        }

        private void InitializeViewContent()
        {
            PageTitle = Globals.DashboardDisplayName;
            PageDescription = GetTranslation("Uninstall_Message", Globals.DashboardDisplayName);
            // Shows the version that is already installed, not this installer's own version.
            VersionLabel = GetTranslation("Version_Label", Globals.CurrentInstalledDbVersion);
            UninstallBtnText = GetTranslation("Uninstall_Button_Text");
            
            HeaderVisibility = true;
        }

        public void StartUninstallProcess()
        {
            Console.WriteLine("Start Uninstall Process");
            // A call made while a run is in progress does nothing.
            if (!_bgworker.IsBusy)
            {
                if (_umodel == null)
                {
                    _umodel = new Uninstall();
                }
                _bgworker.RunWorkerAsync(_umodel);

                // After the start the page is locked: the button text changes, the button is
                // disabled, the progress bar appears, and the window's close button is hidden
                // until completion.
                UninstallBtnText = GetTranslation("Uninstalling_Message");
                UninstallBtnEnabled = false;
                ProgressBarVisibility = true;
                CloseBtnVisibility = "Hidden";
            }
        }

        private void bgworker_DoWork(object sender, DoWorkEventArgs e)
        {   
            // Runs on the worker thread. The only argument ever passed is _umodel from
            // StartUninstallProcess, so the cast holds.
            BackgroundWorker bgw = (BackgroundWorker)sender;
            ((Uninstall)e.Argument).BeginUninstall(bgw, e); 
        }

        private void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the synchronization context captured by RunWorkerAsync, so Progress is not
            // set from the worker thread.
            Progress = e.ProgressPercentage;
        }

        private void bgworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The close button returns whatever the outcome.
            CloseBtnVisibility = "Visible";

            if (e.Error != null)
            {
                // The exception text goes only to the console, and the error screen receives an
                // empty message, unlike the install page, which can show an error code.
                Console.WriteLine("Error: " + e.Error.Message);
                _navigationStore.CurrentPageViewModel = new ErrorOrCancelViewModel(_navigationStore, ScreenType.UninstallErrorScreen, "");
                return;
            }

            // The success screen shows a button that closes the application, and it hides the
            // window's close button.
            _navigationStore.CurrentPageViewModel = new SuccessOrExitViewModel(_navigationStore, SplashScreenType.UninstallSuccessScreen);
        }
    }
}
