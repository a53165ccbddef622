using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Type id (KindID/SchemaId) or icon name to the type's tree icon; null when it has none.
    /// </summary>
    public class NodeTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return NodeImageLookup.GetByTypeId(value?.ToString());
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
