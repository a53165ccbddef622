/*
 * Canvas_GetDataObject packs elements into one string under a single custom format,
 * Canvas_GetFormats advertises only that format, and Canvas_SetData reads it back and shows the
 * resolved items on the diagram.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 画布与业务交换的数据：图元以其模型数据项的 Id 表示(";" 分隔)。
    /// </summary>
    public partial class ModelingDesignViewModel
    {
        private const string DataItemIdsFormat = "MelveRel.DataItemIds";

        private IDataObject Canvas_GetDataObject(IElement[] elements)
        {
            // Elements without a data item are dropped, so the string can list fewer ids than
            // there were elements.
            var ids = elements.Select(o => o.TryGetDataItem(out DataItem data) ? data.Id : null).Where(o => o != null);
            var dataObject = new DataObject();
            dataObject.Set(DataItemIdsFormat, string.Join(";", ids));
            return dataObject;
        }

        private string[] Canvas_GetFormats() => [DataItemIdsFormat];

        /// <summary>
        /// 放入画布的数据：其中的模型数据项显示到图上。
        /// </summary>
        private void Canvas_SetData(IDataObject data)
        {
            // Data lacking this format, or not held as a string, is ignored.
            if (data.Get(DataItemIdsFormat) is not string ids) return;
            // Ids not found in the current work are skipped; if none resolve, nothing is
            // displayed.
            var items = ids.Split(';').Select(id => CurrentWork.TryGetDataItem(id, out DataItem item) ? item : null).Where(o => o != null).ToList();
            if (items.Count > 0)
            {
                ((IDiagramOperate)this).DisplayElements(items, new List<DataItem>());
            }
        }
    }
}
