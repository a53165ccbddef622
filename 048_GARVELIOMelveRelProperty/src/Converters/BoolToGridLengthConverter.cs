/*
 * Collapses or restores a grid row or column from a bool binding. For true, GridLength.Parse reads
 * the converter parameter's text, using Auto when there is no parameter; any other value gives a
 * zero-pixel length. Conversion is one-way only.
 */
using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 行高随显示开关：true 时取参数给出的高度（如 "4"、"Auto"、"*"），false 时为 0
    /// </summary>
    public class BoolToGridLengthConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is true)
            {
                return GridLength.Parse(parameter?.ToString() ?? "Auto");
            }
            return new GridLength(0);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
