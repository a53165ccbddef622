/*
 * Picks one of two brushes set in markup: only a boxed true gives TrueBrush, so false, null or any
 * non-bool value gets FalseBrush. Conversion is one-way, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// true 显示 TrueBrush，其余显示 FalseBrush（如菜单项的选中底色）
    /// </summary>
    public class BoolToBrushConverter : IValueConverter
    {
        public IBrush? TrueBrush { get; set; }

        public IBrush? FalseBrush { get; set; }

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? TrueBrush : FalseBrush;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
