using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Value to IsVisible: hidden for null or an empty string (an icon cell with no icon shows only
    /// its text).
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? !string.IsNullOrEmpty(text) : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
