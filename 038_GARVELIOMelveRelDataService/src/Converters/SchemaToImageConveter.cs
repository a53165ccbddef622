using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Schema id (or icon scheme key such as "SimpleNavigation_OP") to its icon; null when it has
    /// none. Used by the legend and criteria panels of GARVELIO.MelveRel.PubControl.
    /// </summary>
    public class SchemaToImageConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return NodeImageLookup.GetByTypeId(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
