using Installer.ViewModels;
using System;

namespace Installer.Core
{
    /// <summary>
    /// Holds the single current page; views subscribe to CurrentViewModelChanged to swap their
    /// content.
    /// </summary>
    public class NavigationStore
    {
        // A page that is currently being displayed on the user interface
        private BaseViewModel _currentPageViewModel;

        // Event handler that fires when the CurrentPage Changes
        public event Action CurrentViewModelChanged;

        // Public access
        public BaseViewModel CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set
            {
                // Reference comparison; assigning the same page again raises no event.
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;
                    RaiseCurrentViewModelChanged();
                }
            }
        }

        /// <summary>
        /// Function called to Execute the event handler if 
        /// the event handler is not null
        /// </summary>
        private void RaiseCurrentViewModelChanged()
        {
            CurrentViewModelChanged?.Invoke();
        }
    }
}
