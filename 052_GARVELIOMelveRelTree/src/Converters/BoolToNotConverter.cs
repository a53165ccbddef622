/*
 * Inverts a bound boolean in both the source-to-target and target-to-source directions.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// 布尔取反：模型树节点编辑名称时隐藏显示文本
    /// </summary>
    public class BoolToNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true converts to true, including null and non-bool
            // values; only true converts to false.
            return value is not true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is not true;
        }
    }
}
