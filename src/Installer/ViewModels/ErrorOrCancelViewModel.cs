/*
 * Builds the final page for a failed install, a cancelled install or a failed uninstall. The
 * screen type picks a translated title, each filled with the display name, and an empty or null
 * message on the two error screens is replaced by the generic error text with the unknown-error
 * code in hex; a cancelled install keeps its message as given, even empty. The page's only button
 * closes the whole application.
 */
using System.Windows.Input;
using Common;
using Dashboard.Services.Shared;
using Installer.Core;

namespace Installer.ViewModels
{
    public enum ScreenType
    {
        InstallErrorScreen,
        InstallCancelScreen,
        UninstallErrorScreen
    }

    /// <summary>
    /// Last page of a failed or cancelled run: a title, the message and a Close button.
    /// </summary>
    public class ErrorOrCancelViewModel : BaseViewModel
    {
        public string PageTitle { get; private set; }
        public string Message { get; private set; }
        public string ButtonText { get; private set; }
        public ICommand ButtonCommand { get; private set; }

        public ErrorOrCancelViewModel(NavigationStore navigationStore, ScreenType screenType, string message)
        {
            HeaderVisibility = true;
            WindowBackground = BackgroundType.Dark;

            switch (screenType)
            {
                case ScreenType.InstallErrorScreen:
                    PageTitle = GetTranslation("Install_Error_Title", Globals.DashboardDisplayName);
                    break;
                case ScreenType.InstallCancelScreen:
                    PageTitle = GetTranslation("Install_Cancel_Title", Globals.DashboardDisplayName);
                    break;
                case ScreenType.UninstallErrorScreen:
                    PageTitle = GetTranslation("Uninstall_Error_Title", Globals.DashboardDisplayName);
                    break;
            }

            // Errors that carry no text of their own show the generic error with its code
            if (string.IsNullOrEmpty(message) && screenType != ScreenType.InstallCancelScreen)
            {
                // x2 gives at least two lowercase hex digits, e.g. a code of 5 reads "0x05" and
                // 300 reads "0x12c".
                message = GetTranslation("Generic_Error_Message", "0x" + ErrorCodes.ERROR_UNKNOWN.ToString("x2"));
            }
            Message = message;
            ButtonText = GetTranslation("Close_Button_Text");
            // The parameter is ignored; executing the command needs a running WPF Application.
            ButtonCommand = new RelayCommand(param => Globals.CloseApplication());
        }
    }
}
