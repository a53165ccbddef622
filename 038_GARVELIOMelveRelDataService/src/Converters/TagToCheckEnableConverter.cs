using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// A tree node's Tag to whether its check box may be changed: Tag "true" marks an element that
    /// is already shown on the diagram, whose check stays fixed.
    /// </summary>
    public class TagToCheckEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() != "true";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
