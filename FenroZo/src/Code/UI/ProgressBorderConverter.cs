using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FenroZo.Code.UI
{
    public class ProgressBorderConverter : IValueConverter
    {

        /// <summary>
        /// Value must be a boxed double, or the cast throws. 90 and above is red, 60 up to 90
        /// orange, below 60 green; 75 gives orange.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Get the value being passed to this converter
            var status = (double)value;

            // Start out as green
            Brush conv = (SolidColorBrush)new BrushConverter().ConvertFrom("#2e762e");

            // Is it high?
            if (status >= 90)
                conv = (SolidColorBrush)new BrushConverter().ConvertFrom("#bb1d1d");
            // Is it medium?
            else if (status >= 60)
                conv = (SolidColorBrush)new BrushConverter().ConvertFrom("#f47c20");
            // Return new Brush Color
            return conv;
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back always throws.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Not implemented
            throw new NotImplementedException();
        }
    }
}
