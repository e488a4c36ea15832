using Dashboard.Services.Shared;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Installer.Core
{
    /// <summary>
    /// Converter for background style
    /// </summary>
    public class BackgroundTypeToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The brush for the dark background
        /// </summary>
        public Brush Dark { get; set; }

        /// <summary>
        /// The splash screen brush 
        /// </summary>
        public Brush Splash { get; set; }

        /// <summary>
        /// Converts a <see cref="BackgroundType"/> into its corresponding 
        /// color.
        /// </summary>
        /// <param name="value">The backgorund type to convert to a color.</param>
        /// <param name="targetType">The type we are trying to convert this value to.</param>
        /// <param name="parameter">The parameters that will be passed to the type.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>The brush that corresponds ot the passed in background type.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BackgroundType)
            {
                switch ((BackgroundType)value)
                {
                    case BackgroundType.Dark:
                        return Dark;
                    case BackgroundType.Splash:
                        return Splash;
                }
            }

            // Non-BackgroundType input, or an unlisted value, yields null, leaving the brush
            // unset.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
