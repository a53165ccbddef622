using Avalonia.Data.Converters;
using GARVELIO.MelveRel.CommonClass;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Bound to (item, SchemaId, DataId). The icon of the item's schema, else of its data's
    /// actual metaclass; null when it has none.
    /// </summary>
    public class NodeItemDataToImageConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0)
                return null;

            string schemaId = null;
            string dataId = null;
            if (values[0] is NodeItemData item)
            {
                schemaId = item.SchemaId;
                dataId = item.DataId;
            }
            else
            {
                schemaId = values.Count > 1 ? values[1] as string : null;
                dataId = values.Count > 2 ? values[2] as string : null;
            }

            return NodeImageLookup.GetByTypeId(schemaId) ?? NodeImageLookup.GetByDataId(dataId);
        }
    }
}
