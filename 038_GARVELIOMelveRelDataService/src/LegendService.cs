/*
 * Applies legend styles to diagram elements and keeps them up to date as legends, legend items and
 * elements change. Each public change handler works out which diagrams are affected and calls
 * RefreshDiagram. RefreshDiagram collects the items of the legends shown on a diagram and gives
 * each non-legend element the style of the first item that matches it. It also clears the style
 * from elements it styled earlier that no longer match. Matching goes through the IsMatch
 * overloads: first an explicit specificElements list, then constrainedElement types, then a
 * condition parsed from JSON into class tests and property tests. A style is UsingLegendItem JSON
 * built from the item's adornment XML. The per-diagram sets in _styledElements are the only state
 * shared between calls.
 */
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.Legend;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 图例服务：图中显示的图例（Legend）按其图例项（LegendItem）给图中元素套用样式。
    /// 图例项命中元素的规则：specificElements 列出的元素；或元素类型属于 constrainedElement 列出的类型，
    /// 且满足 specification 中的条件（类型实验/属性实验的并集）。一个元素取第一个命中的图例项的样式。
    /// 图例作用的图：图例图形所在的图，以及图例的 specificDiagrams 列出的图。
    /// </summary>
    public class LegendService
    {
        /// <summary>
        /// Created lazily by Instance() and reused afterwards.
        /// </summary>
        private static LegendService _instance;

        /// <summary>
        /// 每张图中已套用图例样式的元素，图例不再命中时据此清除样式
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _styledElements = new Dictionary<string, HashSet<string>>();

        public static LegendService Instance()
        {
            return _instance ??= new LegendService();
        }

        /// <summary>
        /// Read on every access, so it refers to the work that is current at the time of each call.
        /// </summary>
        private static ICurrentService Work => SingleApp.Instance().CurrentWork;

        #region 图例/图例项的增删改

        /// <summary>
        /// 图中添加图例：给图中命中的元素套用样式
        /// </summary>
        public void AddLegend(DataItem legend, MapSetModel mapset)
        {
            if (legend == null || mapset == null) return;
            // Passing the new legend as extraLegend counts it even before its shape appears among
            // the diagram's element models.
            RefreshDiagram(mapset, null, legend);
        }

        /// <summary>
        /// 图中删除图例图形：重新计算该图（不再计入这个图例）
        /// </summary>
        public void RemoveLegend(DataItem legend, MapSetModel mapset, IElement element)
        {
            if (legend == null || mapset == null) return;
            // The legend's id is excluded, so its items stop matching and elements styled only by
            // it are cleared.
            RefreshDiagram(mapset, legend.Id, null);
        }

        /// <summary>
        /// 图中新加元素：若图中图例命中该元素，给它套用样式
        /// </summary>
        public void AddData(DataItem dataItem, MapSetModel mapset, IElement element)
        {
            // Legends and legend items are never styled themselves.
            if (dataItem == null || mapset == null || element == null || IsLegendData(dataItem)) return;
            // Only the first matching item counts, in the order GetLegendItems returns the items
            // of the diagram's legends.
            var legendItem = GetLegendItems(GetLegendsOf(mapset, null, null)).FirstOrDefault(item => IsMatch(dataItem, item));
            if (legendItem != null)
            {
                element.RefreshMapElement(MapRefreshFirstType.UsingLegend, MapRefreshSecondType.Default, new PropertyItem("", "", GetUsingLegendText(legendItem)));
                // Recording the element lets a later RefreshDiagram clear its style once nothing
                // matches it.
                Styled(mapset.Id).Add(element.ID);
            }
        }

        /// <summary>
        /// 删除图例项：它所属图例作用的图重新计算
        /// </summary>
        public void DeleteLegendItem(DataItem legendItem)
        {
            if (legendItem == null) return;
            // The deleted item's id is passed as excludeId, and RefreshDiagram filters items by
            // it, so the item drops out even if it is still a child of its legend.
            RefreshLegendDiagrams(GetLegendOf(legendItem), legendItem.Id);
        }

        /// <summary>
        /// 图例项样式刷新：图例中该项的图示和被套用的元素一并更新
        /// </summary>
        public void SetLegendItemStyle(adornment ele, DataItem legendItem)
        {
            if (ele == null || legendItem == null) return;
            // The item's own swatch in the legend gets the same JSON that matched elements
            // receive.
            legendItem.RefreshMapElement(MapRefreshFirstType.UsingLegend, MapRefreshSecondType.Default, new PropertyItem("", "", ToUsingLegendText(ele)));
            // RepresentAs text is normalized before a case-insensitive parse; for example,
            // "Rounded Rectangle Shape" becomes "RoundedRectangle". A null or unparseable value
            // leaves the shape type unchanged.
            if (Enum.TryParse(ele.RepresentAs?.Replace(" Shape", "").Replace(" ", ""), true, out RepresentAs representAs))
            {
                // The shape type is sent as the enum's integer value in text form.
                legendItem.RefreshMapElement(MapRefreshFirstType.LegendShapeType, MapRefreshSecondType.Default, new PropertyItem("", "", ((int)representAs).ToString()));
            }
        }

        /// <summary>
        /// 图例项 adornment 属性变化
        /// </summary>
        public void Adornment(DataItem legendItem, string newValue, string oldValue)
        {
            if (legendItem == null) return;
            // Invalid or empty adornment XML falls back to a default adornment, so the swatch is
            // still updated.
            SetLegendItemStyle(ParseAdornment(newValue) ?? new adornment(), legendItem);
            // The owning legend's diagrams are then recomputed so styled elements take on the new
            // look.
            RefreshLegendDiagrams(GetLegendOf(legendItem), null);
        }

        /// <summary>
        /// 图例的 specificDiagrams 变化：新旧列出的图都重新计算
        /// </summary>
        public void LegendSpecificDiagrams(DataItem dataItem, string newValue, string oldValue)
        {
            // Accepts either the legend itself or one of its items.
            var legend = IsLegend(dataItem) ? dataItem : GetLegendOf(dataItem);
            if (legend == null) return;
            // Diagrams that appear only in the old list lose the legend. For example, old "d1;d2"
            // and new "d2;d3" refresh d1 with the legend excluded. The following call then
            // refreshes the diagrams the legend currently shows in or lists.
            foreach (var id in SplitIds(oldValue).Except(SplitIds(newValue)))
            {
                if (Work.TryGetMapSet(id, out MapSetModel mapset)) RefreshDiagram(mapset, legend.Id, null);
            }
            RefreshLegendDiagrams(legend, null);
        }

        /// <summary>
        /// 图例项 specificElements 变化
        /// </summary>
        public void LegendItemSpecificElements(DataItem legendItem, string newValue, string oldValue)
        {
            if (legendItem == null) return;
            // The whole legend is recomputed from the stored item properties rather than from the
            // passed values.
            RefreshLegendDiagrams(GetLegendOf(legendItem), null);
        }

        /// <summary>
        /// 图例项条件（specification）或条件元素类型（constrainedElement）变化
        /// </summary>
        public void LegendItemElementsByCondition(DataItem legendItem, string newValue, string oldValue, string constrainedElements = "", string oldConstrainedElements = "")
        {
            if (legendItem == null) return;
            // As with specificElements, every diagram of the owning legend is recomputed.
            RefreshLegendDiagrams(GetLegendOf(legendItem), null);
        }

        /// <summary>
        /// 元素属性变化：属性实验可能改判，元素所在且有图例的图重新计算
        /// </summary>
        public void PropertyChanged(DataItem dataItem, SchemaPropertyItem schema)
        {
            if (dataItem == null) return;
            // A change on a legend or legend item refreshes that legend's diagrams instead of
            // diagrams holding the element.
            if (IsLegendData(dataItem))
            {
                RefreshLegendDiagrams(IsLegend(dataItem) ? dataItem : GetLegendOf(dataItem), null);
                return;
            }
            // An element with no shapes cannot be styled anywhere, so nothing is done.
            if (!dataItem.TryGetAllElementItems(out ElementItem[] elements)) return;
            // Each diagram holding a shape of the element is refreshed once, and only if it shows
            // at least one legend.
            foreach (var ownerId in elements.Select(e => e.OwnerId).Distinct())
            {
                if (Work.TryGetMapSet(ownerId, out MapSetModel mapset) && GetLegendsOf(mapset, null, null).Count > 0)
                {
                    RefreshDiagram(mapset, null, null);
                }
            }
        }

        #endregion

        #region 命中规则

        /// <summary>
        /// 图例项是否命中数据
        /// </summary>
        public bool IsMatch(DataItem dataItem, DataItem legendItem)
        {
            if (dataItem == null || legendItem == null) return false;
            // An explicit specificElements entry matches whatever the type or condition.
            if (legendItem.TryGetDataProperty("specificElements", out DataProperty specific) && SplitIds(specific.Value).Contains(dataItem.Id))
            {
                return true;
            }
            var types = legendItem.TryGetDataProperty("constrainedElement", out DataProperty constrained) ? SplitIds(constrained.Value) : new List<string>();
            var condition = GetCondition(legendItem);
            return IsMatch(dataItem, types, condition);
        }

        /// <summary>
        /// 数据是否满足条件：类型属于 types（为空不限），且满足条件中任一调用（无调用只看类型）
        /// </summary>
        public bool IsMatch(DataItem dataItem, List<string> types, string condition)
        {
            // With neither types nor a condition the item matches nothing, so an empty legend item
            // styles no element.
            if (types.Count == 0 && string.IsNullOrEmpty(condition)) return false;
            // Each listed type matches its exact type or any subtype.
            if (types.Count > 0 && !types.Any(t => IsKindOf(dataItem.SchemaId, t, true))) return false;
            // A condition that is not valid JSON parses to null and counts as no condition. The
            // type test then decides alone, so types [T] with a broken condition match every
            // element of kind T.
            var calls = ParseCondition(condition)?.value;
            if (calls == null || calls.Count == 0) return true;
            // Calls are alternatives: one satisfied call is enough.
            return calls.Any(call => IsMatch(dataItem, call));
        }

        private bool IsMatch(DataItem dataItem, callExpressionSpecification call)
        {
            // The tested value sits in the second argument, so a call with fewer than two
            // arguments never matches.
            var arg = call?.argument?.Count > 1 ? call.argument[1] : null;
            if (arg == null) return false;
            if (arg.xsitype == ArgumentType.Class_)
            {
                // 类型实验：参数 2 为是否包含子类型
                bool includeSubtypes = call.argument.Count > 2 && call.argument[2].value;
                var ids = GetElementIds(arg.Values);
                // A class test with an empty type list accepts any element.
                return ids.Count == 0 || ids.Any(id => IsKindOf(dataItem.SchemaId, id, includeSubtypes));
            }
            // 属性实验：参数 1 为属性集合的 JSON，所有属性都要等于给定值之一
            var elements = ParseJson(arg.Values as string)?["mdElement"]?["MdElements"] as JArray;
            // Missing or unparseable JSON, or JSON without mdElement.MdElements, never matches.
            if (elements == null || elements.Count == 0) return false;
            foreach (var element in elements)
            {
                // Only the text after the last colon of PropertyID is used as the property name;
                // for example, "x:y:name" gives "name".
                var name = element["PropertyID"]?.ToString().Split(':').Last();
                if (string.IsNullOrEmpty(name)) return false;
                var expected = (element["ValueData"] as JArray)?.Select(v => v["TextValue"]?.ToString() ?? string.Empty).ToList() ?? new List<string>();
                // A missing property or a null value is compared as empty text.
                var actual = dataItem.TryGetDataProperty(name, out DataProperty property) ? property.Value ?? string.Empty : string.Empty;
                // With no expected values, the property must be empty. Otherwise the value must
                // equal one of them or contain one as a ';'-separated entry; for example, actual
                // "a;b" passes expected ["b"].
                if (expected.Count == 0 ? actual.Length > 0 : !expected.Any(v => v == actual || SplitIds(actual).Contains(v)))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsKindOf(string schemaId, string typeId, bool includeSubtypes)
        {
            if (string.IsNullOrEmpty(schemaId) || string.IsNullOrEmpty(typeId)) return false;
            // Without includeSubtypes only an exact type id counts.
            return schemaId == typeId || (includeSubtypes && schemaId.IsGeneralizationFrom(typeId));
        }

        private static List<string> GetElementIds(object values)
        {
            // Accepts typed Element_ lists, JSON tokens or JSON text. JSON array entries may be
            // objects with an "element" field or plain strings. Any other string falls back to
            // ';'-separated ids.
            if (values is IEnumerable<Element_> elements) return elements.Select(e => e.element).ToList();
            var token = values as JToken ?? ParseJson(values as string);
            if (token is JArray array) return array.Select(t => t.Type == JTokenType.Object ? t["element"]?.ToString() : t.ToString()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            return values is string text ? SplitIds(text) : new List<string>();
        }

        private static JToken ParseJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonException)
            {
                // Invalid JSON gives null instead of throwing, and callers treat null as absent
                // data.
                return null;
            }
        }

        private static unionExpressionSpecification ParseCondition(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return null;
            try
            {
                return JsonConvert.DeserializeObject<unionExpressionSpecification>(condition);
            }
            catch (JsonException)
            {
                // An unreadable condition becomes null, which IsMatch treats as no condition.
                return null;
            }
        }

        /// <summary>
        /// 图例项的条件文本：specification 指向的值规格的值，或属性值本身
        /// </summary>
        private static string GetCondition(DataItem legendItem)
        {
            // Without a specification the condition is empty, so only the types decide.
            if (!legendItem.TryGetDataProperty("specification", out DataProperty specification) || string.IsNullOrEmpty(specification.Value)) return string.Empty;
            if (Work.TryGetDataItem(specification.Value, out DataItem valueItem))
            {
                return valueItem.GetValueOfDefaultValue();
            }
            return specification.Value;
        }

        private static List<string> SplitIds(string value)
        {
            // Blank entries are dropped from the ';'-separated list.
            return string.IsNullOrEmpty(value) ? new List<string>() : value.ToListBySplit(";").Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        #endregion

        #region 条件编辑的读取

        /// <summary>
        /// 类型实验表达式转为类型条件：参数 1 为类型列表，2 为是否含子类型，3 为是否含自定义类型
        /// </summary>
        public ElementTypeCondition GetElementTypeCondition(callExpressionSpecification call)
        {
            var condition = new ElementTypeCondition();
            if (call == null) return condition;
            var name = call.taggedValues?.entry?.Find(o => o.key == "name");
            // The "name" entry is kept as the tagged value; when it is absent, the key defaults to
            // "name" with a null value.
            condition.TaggedValue = new TaggedValueEntry { Key = name?.key ?? "name", Value = name?.value };
            var args = call.argument ?? new List<Argument>();
            // Arguments use the same positions IsMatch reads: index 1 holds the types, index 2 the
            // subtype flag and index 3 the custom-type flag.
            if (args.Count > 1) condition.ElementIdList = GetElementIds(args[1].Values);
            condition.IncludeSubtypes = args.Count > 2 && args[2].value;
            condition.IncludeCustomTypes = args.Count > 3 && args[3].value;
            return condition;
        }

        /// <summary>
        /// 属性实验表达式转为按属性名的实验项（参数 1 为属性集合的 JSON）
        /// </summary>
        public Dictionary<string, PropertyTestInfo> GetPropertyTestCondition(callExpressionSpecification call)
        {
            var result = new Dictionary<string, PropertyTestInfo>();
            var values = call?.argument?.Count > 1 ? call.argument[1].Values : null;
            var elements = (values as JToken ?? ParseJson(values as string))?["mdElement"]?["MdElements"] as JArray;
            foreach (var element in elements ?? new JArray())
            {
                var name = element["PropertyID"]?.ToString().Split(':').Last();
                if (string.IsNullOrEmpty(name)) continue;
                var texts = (element["ValueData"] as JArray)?.Select(v => v["TextValue"]?.ToString() ?? string.Empty).ToList() ?? new List<string>();
                // Expected values are joined with ';', so ["a","b"] becomes "a;b", and every test
                // read back is marked as applied.
                var info = new PropertyTestInfo { PropertyName = name, IsApply = true, PropertyValue = string.Join(";", texts) };
                // ElementClass is set only when the text names an ElementClassType member;
                // otherwise it keeps its default.
                if (Enum.TryParse(element["ElementClass"]?.ToString(), out ElementClassType elementClass)) info.ElementClass = elementClass;
                // A repeated property name keeps the last entry.
                result[name] = info;
            }
            return result;
        }

        #endregion

        #region 样式

        /// <summary>
        /// 图例项 adornment 转为图形使用的图例样式（UsingLegendItem 的 JSON）
        /// </summary>
        public string ToUsingLegendText(adornment ele)
        {
            var use = new UsingLegendItem
            {
                FillColor = ParseColor(ele.FillColor),
                BackColor = ParseColor(ele.BackgroundColor),
                PenColor = ParseColor(ele.PenColor),
                TextColor = ParseColor(ele.TextColor),
                LineWidth = ele.LineWidth,
            };
            // Unknown line style text leaves the dash style at its default.
            if (Enum.TryParse(ele.LineStyleInfo, true, out LineDashStyle dashStyle)) use.DashStyle = dashStyle;
            return JsonConvert.SerializeObject(use);
        }

        private string GetUsingLegendText(DataItem legendItem)
        {
            // A missing adornment property gives null XML and therefore the default adornment.
            var adornmentXml = legendItem.TryGetDataProperty("adornment", out DataProperty property) ? property.Value : null;
            return ToUsingLegendText(ParseAdornment(adornmentXml) ?? new adornment());
        }

        private static adornment ParseAdornment(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) return null;
            try
            {
                return XmlService.Instance().Deserialize<adornment>(xml);
            }
            catch (Exception)
            {
                // Any deserialization failure becomes null, and callers replace null with a
                // default adornment.
                return null;
            }
        }

        private static Color ParseColor(string text)
        {
            // Blank colour text gives default(Color).
            if (string.IsNullOrWhiteSpace(text)) return default;
            if (Color.TryParse(text, out Color color)) return color;
            // A plain number is read as a packed 32-bit ARGB value; any other text also gives
            // default(Color).
            return uint.TryParse(text, out uint argb) ? Color.FromUInt32(argb) : default;
        }

        #endregion

        #region 图的重新计算

        /// <summary>
        /// 按图中图例重新给元素套用/清除样式
        /// </summary>
        /// <param name="mapset">图</param>
        /// <param name="excludeId">不再计入的图例或图例项（正在删除）</param>
        /// <param name="extraLegend">另外计入的图例（正在添加）</param>
        private void RefreshDiagram(MapSetModel mapset, string excludeId, DataItem extraLegend)
        {
            // excludeId is applied to both legends and items, so one argument covers a deleted
            // legend or a deleted legend item.
            var items = GetLegendItems(GetLegendsOf(mapset, excludeId, extraLegend)).Where(i => i.Id != excludeId).ToList();
            var styled = Styled(mapset.Id);
            foreach (var element in mapset.ElementModels?.Values.ToList() ?? new List<ElementItem>())
            {
                if (!element.TryGetDataItem(out DataItem data) || IsLegendData(data)) continue;
                var legendItem = items.FirstOrDefault(item => IsMatch(data, item));
                // There are three cases. A match sets the style and records the element. An
                // element styled earlier that no longer matches gets empty style text. An element
                // never styled and still unmatched is skipped without any write.
                string text;
                if (legendItem != null)
                {
                    text = GetUsingLegendText(legendItem);
                    styled.Add(element.Id);
                }
                else if (styled.Remove(element.Id))
                {
                    text = string.Empty;
                }
                else
                {
                    continue;
                }
                // The refreshed shape is written back to the work through Transform(mapset.Id) so
                // the style change is stored.
                var map = element.Transform();
                if (map == null) continue;
                map.RefreshMapElement(MapRefreshFirstType.UsingLegend, MapRefreshSecondType.Default, new PropertyItem("", "", text));
                Work.TryModifyElementItem(map.Transform(mapset.Id));
            }
        }

        private void RefreshLegendDiagrams(DataItem legend, string excludeId)
        {
            if (legend == null) return;
            var ids = new List<string>();
            // Affected diagrams are those holding a shape of the legend plus those listed in
            // specificDiagrams; each is refreshed once.
            if (legend.TryGetAllElementItems(out ElementItem[] elements)) ids.AddRange(elements.Select(e => e.OwnerId));
            if (legend.TryGetDataProperty("specificDiagrams", out DataProperty diagrams)) ids.AddRange(SplitIds(diagrams.Value));
            foreach (var id in ids.Distinct())
            {
                // The legend is passed as extraLegend, so listed diagrams count it even when it
                // has no shape there.
                if (Work.TryGetMapSet(id, out MapSetModel mapset)) RefreshDiagram(mapset, excludeId, legend);
            }
        }

        /// <summary>
        /// 图中显示的图例（图例图形所在）
        /// </summary>
        private List<DataItem> GetLegendsOf(MapSetModel mapset, string excludeId, DataItem extraLegend)
        {
            var legends = new List<DataItem>();
            foreach (var element in mapset.ElementModels?.Values ?? Enumerable.Empty<ElementItem>())
            {
                // Each legend is added once, even if it has several shapes in the diagram.
                if (element.TryGetDataItem(out DataItem data) && IsLegend(data) && data.Id != excludeId && legends.All(l => l.Id != data.Id))
                {
                    legends.Add(data);
                }
            }
            // A legend being added is appended last, after the legends already shown.
            if (extraLegend != null && extraLegend.Id != excludeId && legends.All(l => l.Id != extraLegend.Id)) legends.Add(extraLegend);
            return legends;
        }

        private static List<DataItem> GetLegendItems(List<DataItem> legends)
        {
            var items = new List<DataItem>();
            foreach (var legend in legends)
            {
                if (Work.TryGetChildDataItemsByOwner(legend.Id, out List<DataItem> children))
                {
                    // Only children whose type is LegendItem or derives from it count as items.
                    items.AddRange(children.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem))));
                }
            }
            return items;
        }

        private static DataItem GetLegendOf(DataItem legendItem)
        {
            // A legend item's owner is taken as its legend; the result is null when the owner is
            // not in the work.
            return legendItem != null && Work.TryGetDataItem(legendItem.OwnerId, out DataItem legend) ? legend : null;
        }

        private static bool IsLegend(DataItem data) => data?.SchemaId != null && data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Legend"));

        /// <summary>
        /// Legend items count as legend data too, and legend data is never styled.
        /// </summary>
        private static bool IsLegendData(DataItem data) => IsLegend(data) || (data?.SchemaId != null && data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)));

        /// <summary>
        /// Creates a diagram's set in _styledElements on first use. RefreshDiagram uses the set to
        /// tell elements that need their style cleared from elements that were never styled.
        /// </summary>
        private HashSet<string> Styled(string mapsetId)
        {
            if (!_styledElements.TryGetValue(mapsetId, out var set)) _styledElements[mapsetId] = set = new HashSet<string>();
            return set;
        }

        #endregion
    }
}
