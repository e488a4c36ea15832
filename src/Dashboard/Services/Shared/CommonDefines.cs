/*
 * Shared enums for background, splash-screen kind and install progress; Install writes
 * INSTALL_STATE to the registry, starting at BEGIN_INSTALL and ending at FINISH_INSTALL.
 */
namespace Dashboard.Services.Shared
{
    public enum BackgroundType
    {
        Dark, Splash
    }

    public enum INSTALL_STATE
    {
        INSTALL_UNDEFINED = 0, 
        INSTALL_BEGIN_INSTALL,
        INSTALL_BEGIN_UNINSTALL,
        INSTALL_FINISH_INSTALL,
        INSTALL_FINISH_UNINSTALL
    }

    public enum SplashScreenType
    {
        InstallSuccessScreen,
        InstallSuccessAndLaunchScreen,
        UninstallSuccessScreen,
        LaunchScreen
    }
}
