/*
 * Binds the window to whichever page view model the navigation store holds, reassigning
 * DataContext on each store change so the XAML redraws the new page; the close button shuts the
 * application down.
 */
using System.Windows;
using Dashboard.Services.Shared;
using Installer.Core;

namespace Installer
{
    /// <summary>
    /// Shows the navigation store's current page.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly NavigationStore _navigationStore;

        public MainWindow(NavigationStore navigationStore)
        {
            InitializeComponent();
            _navigationStore = navigationStore;
            _navigationStore.CurrentViewModelChanged += () => DataContext = _navigationStore.CurrentPageViewModel;
            DataContext = _navigationStore.CurrentPageViewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Globals.CloseApplication();
        }
    }
}
