using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 有值（非 null、非空串）时可见
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is string text ? !string.IsNullOrEmpty(text) : value != null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
