/*
 * Maps a difference kind to the background brush for tree nodes in compare views: added, deleted
 * and modified become light green, light pink and light yellow, the same brushes the compare
 * page's summary bar uses. Any other value, including null, gives transparent, and converting back
 * throws.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// 对比/合并树节点的底色：新增为绿色，删除为红色，变更为黄色，无差异为透明
    /// </summary>
    public class DifferentTypeToNodeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DifferentType type)
            {
                switch (type)
                {
                    case DifferentType.Add:
                        return Brushes.LightGreen;
                    case DifferentType.Delete:
                        return Brushes.LightPink;
                    case DifferentType.Modify:
                        return Brushes.LightYellow;
                }
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
