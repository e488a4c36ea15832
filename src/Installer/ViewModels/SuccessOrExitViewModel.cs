using System;
using System.Windows.Input;
using System.Windows.Threading;
using Common;
using Dashboard.Services.Shared;
using Installer.Core;

namespace Installer.ViewModels
{
    /// <summary>
    /// This class is used to display a screen that simply shows text, after a small period of time, it automatically
    /// transitions to the analytics screen.
    /// </summary>
    public class SuccessOrExitViewModel : BaseViewModel
    {
        /// <summary>
        /// Splash page after install or uninstall; what the one button does depends on the screen
        /// type.
        /// </summary>
        private readonly NavigationStore _navigationStore;
        private SplashScreenType _screenType;
        private string _pageTitle;
        private ICommand _buttonCommand;
        private string _buttonVisibility = "Hidden";
        private string _buttonText = "";

        /// <summary>
        /// Gets/Sets the page title label.
        /// </summary>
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

        /// <summary>
        /// Gets/Set the button text
        /// </summary>
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (_buttonText != value)
                {
                    _buttonText = value;
                    OnPropertyChanged("ButtonText");
                }
            }
        }

        /// <summary>
        /// Gets/Set the button command to launch the dashboard or to close the application
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                if (_buttonCommand == null)
                {
                    // Screen types not listed here, such as InstallSuccessScreen, leave the
                    // command null, so the button does nothing.
                    switch (_screenType)
                    {
                        case SplashScreenType.UninstallSuccessScreen:
                            _buttonCommand = new RelayCommand(param => Globals.CloseApplication());
                            break;
                        case SplashScreenType.InstallSuccessAndLaunchScreen:
                        case SplashScreenType.LaunchScreen:
                            _buttonCommand = new RelayCommand(param => this.LaunchDashboard());
                            break;
                    }

                }
                return _buttonCommand;
            }
        }

        // DispatchTimer to control the timing of how long we should display the initial screen for
        private DispatcherTimer _stageTimer = new DispatcherTimer();

        public string ButtonVisibility
        {
            get { return _buttonVisibility; }
            set
            {
                if (_buttonVisibility != value)
                {
                    _buttonVisibility = value;
                    OnPropertyChanged("ButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationStore"></param>
        public SuccessOrExitViewModel(NavigationStore navigationStore, SplashScreenType screenType)
        {
            HeaderVisibility = false;
            WindowBackground = BackgroundType.Splash;
            _navigationStore = navigationStore;
            _screenType = screenType;

            switch (_screenType)
            {
                // This type shows no button; after a two-second timer it moves on to the analytics
                // page.
                case SplashScreenType.InstallSuccessScreen:
                    PageTitle = GetTranslation("Installation_Success");
                    StartStageTimer();
                    break;
                case SplashScreenType.InstallSuccessAndLaunchScreen:
                    CloseBtnVisibility = "Visible";
                    ButtonVisibility = "Visible";
                    PageTitle = GetTranslation("Installation_Success");
                    ButtonText = GetTranslation("Launch_Dashboard", Globals.DashboardDisplayName);
                    break;
                case SplashScreenType.UninstallSuccessScreen:
                    ButtonVisibility = "Visible";
                    CloseBtnVisibility = "Hidden";
                    PageTitle = GetTranslation("Uninstall_Success");
                    ButtonText = GetTranslation("Close_Button_Text");
                    break;
                case SplashScreenType.LaunchScreen:
                    CloseBtnVisibility = "Visible";
                    ButtonVisibility = "Visible";
                    PageTitle = GetTranslation("Launch_Dashboard", Globals.DashboardDisplayName);
                    ButtonText = GetTranslation("Launch_Button_Text");
                    break;
            }
        }

        /// <summary>
        /// Function to launch the dashboard exe and close this application
        /// </summary>
        private void LaunchDashboard()
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            // Plain concatenation, so DashboardFolder must end with a path separator.
            startInfo.FileName = Globals.DashboardFolder + Globals.DashboardExe;
            try
            {
                // The using disposes only the local Process handle; the launched application keeps
                // running.
                using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                {

                }
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace, and the close below is then
                // skipped.
                throw e;
            }

            // Only reached when the launch did not throw.
            Globals.CloseApplication();
        }

        /// <summary>
        /// Starts the timer. For this screen, on tick call TransitionToAnalyticsViewModel
        /// </summary>
        public void StartStageTimer()
        {
            _stageTimer.Tick += TransitionToAnalyticsViewModel;
            // Two seconds, built as hours, minutes, seconds.
            _stageTimer.Interval = new TimeSpan(0, 0, 2);
            _stageTimer.Start();
        }

        /// <summary>
        /// Called when the dispatch timer fires. Navigate to the next page, and stop the timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TransitionToAnalyticsViewModel(object sender, EventArgs e)
        {
            // Stopping first keeps a second tick from creating another analytics page.
            _stageTimer.Stop();
            Console.WriteLine("Transitioning to analytics opt-in screen");
            _navigationStore.CurrentPageViewModel = new AnalyticsViewModel(_navigationStore);
        }
    }
}
