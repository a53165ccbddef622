/*
 * Reads the icon schema id from the second value and the data id from the third, treating missing
 * positions and non-strings as null; the first value is not used. An empty or absent icon gives
 * null, otherwise ImageProvider supplies the image.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 显示项（DisplayModel, Icon, DataId）的图标：按 Icon 的语义Id 与 DataId 取图
    /// </summary>
    public class DisplayModelToImageConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            string icon = values.Count > 1 ? values[1] as string : null;
            string dataId = values.Count > 2 ? values[2] as string : null;
            return string.IsNullOrEmpty(icon) ? null : ImageProvider.Instance().GetImageBySchemaId(icon, dataId);
        }
    }
}
