using Common;
using Dashboard.Services.Shared;
using Installer.Core;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Installer.ViewModels
{
    /// <summary>
    /// View model class for the analytics part of the installer.
    /// </summary>
    public class AnalyticsViewModel : BaseViewModel
    {
        private readonly NavigationStore _navigationStore;
        private RegistryHelper registry;

        private string _analyticsMessageStart;
        private string _analyticsMessageEnd;
        private string _privacyCenterText;
        private string _acceptButtonText;
        private string _declineButtonText;
        private string _analyticsMainHeader;
        private string _analyticsWhatWeCollectHeader;
        private string _analyticsWhatWeCollectMessage;
        private string _analyticsHowWeUseDataHeader;
        private string _analyticsHowWeUseDataMessage;
        private string _agreeAnalyticsMessage;

        /// <summary>
        /// Public command to redirect to share analytics
        /// </summary>
        public ICommand AgreeToShareCommand { get; set; }
        /// <summary>
        /// Public command to redirect to decline analytics
        /// </summary>
        public ICommand DeclineToShareCommand { get; set; }
        /// <summary>
        /// Navigates to the privacy center
        /// </summary>
        public ICommand PrivacySite { get; set; }

        #region Public Variables
        /// <summary>
        /// First message displayed on the analytics page
        /// </summary>
        public String AnalyticsMessageStart
        {
            get { return _analyticsMessageStart; }
            set
            {
                _analyticsMessageStart = value;
                OnPropertyChanged("AnalyticsMessageStart");
            }
        }
        /// <summary>
        /// End (second) message displayed on the analytics page
        /// </summary>
        public String AnalyticsMessageEnd
        {
            get { return _analyticsMessageEnd; }
            set
            {
                _analyticsMessageEnd = value;
                OnPropertyChanged("AnalyticsMessageEnd");
            }
        }
        /// <summary>
        /// Privacy center
        /// </summary>
        public String PrivacyCenterText
        {
            // These getters raise no change notification, so their fields must be filled in
            // InitializeControls before the view binds.
            get { return _privacyCenterText; }
        }
        /// <summary>
        /// Accept button text
        /// </summary>
        /// <returns>The text of the accept button</returns>
        public String AcceptButtonText
        {
            get { return _acceptButtonText; }
        }
        // <summary>
        // Getter for DeclineButtonText
        // </summary>
        public String DeclineButtonText 
        { 
            get { return _declineButtonText; }
        }
        /// <summary>
        /// Getter for AnalyticsHeader
        /// </summary>
        public String AnalyticsHeader { get { return _analyticsMainHeader; } }
        /// <summary>
        /// Getter for AnalyticsWhatWeCollectHeader
        /// </summary>
        public String AnalyticsWhatWeCollectHeader { get { return _analyticsWhatWeCollectHeader; } }
        /// <summary>
        /// Getter for AnalyticsWhatWeCollectMessage
        /// </summary>
        public String AnalyticsWhatWeCollectMessage { get { return _analyticsWhatWeCollectMessage; } }
        /// <summary>
        /// Getter for AnalyticsHowWeUseDataHeader
        /// </summary>
        public String AnalyticsHowWeUseDataHeader { get { return _analyticsHowWeUseDataHeader; } }
        /// <summary>
        /// Getter for AnalyticsHowWeUseDataMessage
        /// </summary>
        public String AnalyticsHowWeUseDataMessage { get { return _analyticsHowWeUseDataMessage; } }
        /// <summary>
        /// Getter for AgreeAnalyticsMessage
        /// </summary>
        public String AgreeAnalyticsMessage { get { return _agreeAnalyticsMessage; } }
        #endregion

        /// <summary>
        /// Constructor for AnalyticsViewModel.
        /// </summary>
        /// <param name="navigationStore">For navigating between pages</param>
        public AnalyticsViewModel(NavigationStore navigationStore)
        {
            _navigationStore = navigationStore;
            registry = new RegistryHelper();
            
            AgreeToShareCommand = new RelayCommand(param => this.AgreeToShare());
            DeclineToShareCommand = new RelayCommand(param => this.DeclineToShare());
            PrivacySite = new RelayCommand(param => this.OpenPrivacyCenter());

            WindowBackground = BackgroundType.Dark;
            HeaderVisibility = true;
            // Must run after the commands and base properties are set, because a translation
            // failure navigates away from this page.
            InitializeControls();
        }

        private void OpenPrivacyCenter()
        {
            try
            {
                // Opens the address through the shell; a failure is only logged.
                Process.Start(Globals.PrivacyCenterUrl);
            }
            catch(Exception e)
            {
                Console.Write("Failed to open privacy center: " + e.Message);
            }
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                _analyticsMainHeader = TranslationHandler.GetStringAndFormat("Analytics_Main_Header", Globals.DashboardDisplayName);
                AnalyticsMessageStart = TranslationHandler.GetStringAndFormat("Analytics_Message_Start", Globals.DashboardDisplayName);
                _privacyCenterText = TranslationHandler.GetString("Privacy_Center");
                AnalyticsMessageEnd = TranslationHandler.GetString("Analytics_Message_End");
                _analyticsWhatWeCollectHeader = TranslationHandler.GetString("Analytics_What_We_Collect_Header");
                _analyticsWhatWeCollectMessage = TranslationHandler.GetString("Analytics_What_We_Collect");
                _analyticsHowWeUseDataHeader = TranslationHandler.GetString("Analytics_How_We_Use_Header");
                _analyticsHowWeUseDataMessage = TranslationHandler.GetStringAndFormat("Analytics_How_We_Use", Globals.DashboardDisplayName);
                _agreeAnalyticsMessage = TranslationHandler.GetString("Analytics_Agree_Message");
                _declineButtonText = TranslationHandler.GetString("Analytics_Decline_Button");
                _acceptButtonText = TranslationHandler.GetString("Analytics_Agree_Button");
            }
            catch (TranslationHandlerException ex)
            {
                String errorMessage = "Error 0x" + ex.ErrorCode.ToString("x2");
                _navigationStore.CurrentPageViewModel = new ErrorOrCancelViewModel(_navigationStore, ScreenType.InstallErrorScreen, errorMessage);
            }
        }

        /// <summary>
        /// Event handler for agree to share. Writes to the registry whether user shares their analytics, then redirects to the launch screen.
        /// </summary>
        private void AgreeToShare()
        {
            Console.WriteLine("User has agreed to share!");
            // The choice is written before navigating; both answers lead to the same launch page.
            registry.SetAnalyticsOptIn(true);
            RaiseAnalyticsComplete();
        }
        /// <summary>
        /// Event handler for decline to share. Writes to the registry whether user shares their analytics, then redirects to the launch screen.
        /// </summary>
        private void DeclineToShare()
        {
            Console.WriteLine("User has declined to share!");
            registry.SetAnalyticsOptIn(false);
            RaiseAnalyticsComplete();
        }
        /// <summary>
        /// Navigates to the launch screen.
        /// </summary>
        private void RaiseAnalyticsComplete()
        {
            _navigationStore.CurrentPageViewModel = new SuccessOrExitViewModel(_navigationStore, SplashScreenType.LaunchScreen);
        }
    }
}
