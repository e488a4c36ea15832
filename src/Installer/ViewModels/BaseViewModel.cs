/*
 * Gives each installer page property change notification, the header, close-button and background
 * settings the window binds to, and a translation helper that formats a translated text with
 * arguments.
 */
using System.ComponentModel;
using Common;
using Dashboard.Services.Shared;

namespace Installer.ViewModels
{
    /// <summary>
    /// Base of every page: change notification, the window parts each page sets, and translation.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        // The language code chosen for this run
        public static string _language = TranslationHandler.SelectedLanguageCode;

        /// <summary>
        /// Defaults are header hidden, close button "Visible" and a dark background; pages override
        /// them in their constructors.
        /// </summary>
        private bool _headerVisibility;
        private string _closeBtnVisibility = "Visible";
        private BackgroundType _windowBackground = BackgroundType.Dark;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HeaderVisibility
        {
            get { return _headerVisibility; }
            // The setters raise PropertyChanged even when the value is unchanged.
            set
            {
                _headerVisibility = value;
                OnPropertyChanged("HeaderVisibility");
            }
        }

        public string CloseBtnVisibility
        {
            get { return _closeBtnVisibility; }
            set
            {
                _closeBtnVisibility = value;
                OnPropertyChanged("CloseBtnVisibility");
            }
        }

        public BackgroundType WindowBackground
        {
            get { return _windowBackground; }
            set
            {
                _windowBackground = value;
                OnPropertyChanged("WindowBackground");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// E.g. key Install_Error_Title with the display name as argument gives the translated
        /// title with the name filled in.
        /// </summary>
        protected string GetTranslation(string key, params string[] args)
        {
            return TranslationHandler.GetStringAndFormat(key, args);
        }
    }
}
