/*
 * Turns a non-empty schema id string into its icon through ImageProvider, passing an empty data id
 * so only the schema picks the image. Null, empty or non-string values give null, and conversion
 * is one-way.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 语义Id 对应的图标
    /// </summary>
    public class SchemaToImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is string schemaId && !string.IsNullOrEmpty(schemaId) ? ImageProvider.Instance().GetImageBySchemaId(schemaId, string.Empty) : null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
