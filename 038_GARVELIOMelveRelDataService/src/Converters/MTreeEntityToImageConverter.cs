using Avalonia.Data.Converters;
using GARVELIO.MelveRel.CommonClass;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Bound to (node, KindID, Style); the last two only make the image refresh when they change.
    /// The icon of the node's type, else of its data's actual metaclass; null when it has none.
    /// </summary>
    public class MTreeEntityToImageConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0)
                return null;

            if (values[0] is MTreeNodeEntity node)
                return NodeImageLookup.GetByTypeId(node.KindID) ?? NodeImageLookup.GetByDataId(node.DataId);

            return values.Count > 1 ? NodeImageLookup.GetByTypeId(values[1] as string) : null;
        }
    }
}
