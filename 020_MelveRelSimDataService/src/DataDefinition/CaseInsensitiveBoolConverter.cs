using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace MelveRel.Sim.DataService.DataDefinition
{
    /// <summary>
    /// Shows a Boolean parameter's text value ("True", "FALSE", ...) as the lower-case item
    /// ("true"/"false") that the parameter's combo box offers, and writes the chosen item back.
    /// Text that is no Boolean is passed through unchanged.
    /// </summary>
    public class CaseInsensitiveBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }

            if (value is string text && bool.TryParse(text.Trim(), out var result))
            {
                return result ? "true" : "false";
            }

            return value;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
