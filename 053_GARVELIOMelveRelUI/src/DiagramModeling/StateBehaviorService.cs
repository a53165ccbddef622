/*
 * Lays out the default diagram of a state behavior activity: three shapes stacked in one column,
 * joined by control-flow lines. Each public method builds one diagram element for a data item,
 * fills in its geometry and stores it in the current work under the diagram's id. A line computes
 * its points from source and target entries looked up in the diagram's ElementModels. The shapes
 * therefore need to be placed before the flows that join them. Unknown data, a missing element
 * type mapping or a rejected AddNew gives null.
 */
using System;
using Avalonia;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 状态的行为(entry/do/exit)新建活动后，在活动的默认图上自上而下排出
    /// 初始节点 → 行为动作 → 终止节点，并用两条控制流连起来。
    /// 图元直接写入图(MapSet)的元素集合，图打开时按其显示。
    /// </summary>
    public class StateBehaviorService
    {
        private static StateBehaviorService _instance;

        public static StateBehaviorService Instance() => _instance ??= new StateBehaviorService();

        /// <summary>
        /// Every shape is centred horizontally on x = 200. Row n has its top at 60 + n × 120, so
        /// the rows start at 60, 180 and 300.
        /// </summary>
        private const double ColumnCenterX = 200;
        private const double RowTop = 60;
        private const double RowHeight = 120;

        /// <summary>
        /// Rows 0, 1 and 2 place the initial node, the behavior action and the final node from top
        /// to bottom.
        /// </summary>
        public ElementItem InitialNode(string dataId, MapSetModel mapSet) => PlaceShape(dataId, mapSet, 0);

        public ElementItem BehaviorAction(string dataId, MapSetModel mapSet) => PlaceShape(dataId, mapSet, 1);

        public ElementItem FinalNode(string dataId, MapSetModel mapSet) => PlaceShape(dataId, mapSet, 2);

        /// <summary>
        /// The first and last flows are built the same way; the caller decides which pair of
        /// elements each one joins.
        /// </summary>
        public ElementItem FirstControlFlow(DataItem flow, MapSetModel mapSet, string sourceElementId, string targetElementId)
            => PlaceLine(flow, mapSet, sourceElementId, targetElementId);

        public ElementItem LastControlFlow(DataItem flow, MapSetModel mapSet, string sourceElementId, string targetElementId)
            => PlaceLine(flow, mapSet, sourceElementId, targetElementId);

        private ElementItem PlaceShape(string dataId, MapSetModel mapSet, int row)
        {
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem data)) return null;
            IElement element = CreateElement(data, mapSet);
            if (element == null) return null;
            var size = CustomizationCache.GetTemplateElementSize(element.TypeID);
            // Example: a 40×40 template gives left = 200 − 20 = 180, and row 1 gives top = 60 +
            // 120 = 180.
            double left = ColumnCenterX - size.Width / 2, top = RowTop + row * RowHeight;
            // The corners go top-left, top-right, bottom-right, bottom-left, so index 0 and index
            // Length/2 are opposite corners, which Center depends on. For the example above they
            // are (180,180), (220,180), (220,220) and (180,220).
            element.Points =
            [
                new Point(left, top), new Point(left + size.Width, top),
                new Point(left + size.Width, top + size.Height), new Point(left, top + size.Height),
            ];
            return Store(element, mapSet);
        }

        private ElementItem PlaceLine(DataItem flow, MapSetModel mapSet, string sourceElementId, string targetElementId)
        {
            // The call is rejected when the flow is null, when no element can be created for it,
            // or when the created element is not a line.
            if (flow == null || CreateElement(flow, mapSet) is not ILine line) return null;
            line.Start.AttachID = sourceElementId;
            line.End.AttachID = targetElementId;
            // A null id is replaced by an empty key, so a missing id just fails the lookup. In
            // that case the line keeps its attach ids but gets no points set here.
            if (mapSet.ElementModels.TryGetValue(sourceElementId ?? "", out var source) && mapSet.ElementModels.TryGetValue(targetElementId ?? "", out var target))
            {
                // The line runs straight from the centre of the source shape to the centre of the
                // target shape.
                line.Points = [Center(source), Center(target)];
            }
            return Store(line, mapSet);
        }

        /// <summary>按数据项的元类找到图元类型，建出图元并指向该数据项。</summary>
        private static IElement CreateElement(DataItem data, MapSetModel mapSet)
        {
            // The mapped type id may be a customized type. Its base type id, or the type id itself
            // when there is no base, selects the CLR type to instantiate.
            if (!MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(data.SchemaId, out string typeId)) return null;
            string baseTypeId = CustomizationCache.GetBaseTypeID(typeId) ?? typeId;
            var type = CustomizationCache.ElementTypeSet.GetElementType(baseTypeId)?.Type;
            if (type == null || Activator.CreateInstance(type) is not IElement element) return null;
            // Each call gets a new GUID as the element id. BusinessID ties the element to its data
            // item, and Text shows the item's value.
            element.ID = Guid.NewGuid().ToString();
            element.TypeID = typeId;
            element.BaseTypeID = baseTypeId;
            element.DiagramID = mapSet.Id;
            element.BusinessID = data.Id;
            element.Text = data.Value;
            return element;
        }

        private static ElementItem Store(IElement element, MapSetModel mapSet)
        {
            // The element is converted to its stored item form for this diagram, and null is
            // returned when the work rejects it.
            ElementItem item = element.Transform(mapSet.Id);
            return SingleApp.Instance().CurrentWork.AddNew(item) ? item : null;
        }

        private static Point Center(ElementItem item)
        {
            var element = item.Transform();
            var ps = element?.Points;
            if (ps == null || ps.Length == 0) return default;
            // This is the midpoint of point 0 and the point halfway through the array. For the
            // rectangle above it is ((180+220)/2, (180+220)/2) = (200,200). An element without
            // points gives the default (0,0).
            return new Point((ps[0].X + ps[ps.Length / 2].X) / 2, (ps[0].Y + ps[ps.Length / 2].Y) / 2);
        }
    }
}
