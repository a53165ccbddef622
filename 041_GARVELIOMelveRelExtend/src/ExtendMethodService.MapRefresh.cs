/*
 * Extension methods that push model changes onto diagram shapes: captions, compartments,
 * constraint text and tagged-value headers. The DataItem overloads look up the element items that
 * show a model item and turn each into a shape with Transform. They send a BusinessUpdateContent
 * through UpdataElementByBusiness, and only when that returns true do they write the shape and its
 * untyped child shapes back with TryModifyElementItem under the element's OwnerId. The IElement
 * overloads act on one shape already in hand and write nothing back. Lookups mostly go through the
 * shared currentService; one caption case reads SingleApp.Instance().CurrentWork instead.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using System.Collections.Generic;
using System.Linq;
using static MelveRel.AppFrame.Core.Extends.DataExtends;
using GARVELIO.MelveRel.CommonClass;
namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        #region 刷新地图元素
        /// <summary>
        /// 同步刷新地图元素
        /// </summary>
        /// <param name="dataItem">当前模型中的模型元素</param>
        /// <param name="firstType">刷新的源类型</param>
        /// <param name="secondType">刷新的目标类型</param>
        public static void RefreshMapElement(this DataItem dataItem, MapRefreshFirstType firstType, MapRefreshSecondType secondType, params PropertyItem[] propertyItems)
        {
            List<PropertyItem> items = [];
            // Unlike the other DataItem overloads here, this one takes every element item bound to
            // the model item, not only the main ones. If the lookup fails, the method does
            // nothing.
            if (TryGetAllElementItems(dataItem, out ElementItem[] allElements))
            {
                // The list is reassigned by the out parameter for each element, so it never
                // carries children from one element into the next.
                List<ElementItem> childElements = default;
                foreach (var element in allElements)
                {
                    // Child shapes gathered here are written back after their parent, and only
                    // when the parent's update reports a change.
                    List<IElement> nodes = [];
                    if (DataExtends.TryGetChildElementItems(currentService, element, out childElements))
                    {
                        foreach (var child in childElements)
                        {
                            // Only children with no ElementType are collected. Transform may yield
                            // null for some of them, and those nulls are removed before the
                            // write-back.
                            if (child.ElementType == null) nodes.Add(Transform(child));
                        }
                    }
                    // Element items that do not transform into an IElement are skipped with no
                    // update.
                    var map = Transform(element);
                    if (map != null && map is IElement updata)
                    {
                        // For a Compartment refresh, a first update places the compartment on the
                        // shape before the main content is sent. Its return value is ignored; only
                        // the second update decides whether anything is written back.
                        if (firstType == MapRefreshFirstType.Compartment)
                        {
                            if (secondType == MapRefreshSecondType.TaggedValue)
                            {
                                // A TaggedValue compartment is announced by the numeric value of
                                // secondType as a string, with no name.
                                updata.UpdataElementByBusiness(new BusinessUpdateContent((int)firstType, new PropertyItem("", ((int)secondType).ToString(), "")));
                            }
                            else
                            {
                                // Any other compartment is announced by the Type and Name that
                                // CompartmentTypeDefinition holds for the numeric secondType.
                                var compartType = CompartmentTypeDefinition.Instance().GetCompartmentType((int)secondType);
                                updata.UpdataElementByBusiness(new BusinessUpdateContent((int)firstType, new PropertyItem("", compartType.Type.ToString(), compartType.Name)));
                            }
                        }
                        nodes.RemoveAll(o => o == null);
                        // This overload always passes true as the third argument, while the
                        // IElement overload works that flag out from the shape's display types.
                        var content = new BusinessUpdateContent((int)firstType, (int)secondType, true);
                        // params gives an empty array when the caller passes no items, so this
                        // check matters only when null is passed explicitly.
                        if (propertyItems != null)
                        {
                            content.Items.AddRange(propertyItems);
                        }
                        //更新完成后映射到原内容
                        if (updata.UpdataElementByBusiness(content))
                        {
                            // The changed shape is converted back into an element item under the
                            // original owner id and stored first, then each collected child shape
                            // in turn.
                            DataExtends.TryModifyElementItem(currentService, Transform(map, element.OwnerId));
                            foreach (var node in nodes)
                            {
                                DataExtends.TryModifyElementItem(currentService, Transform(node, element.OwnerId));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 同步刷新地图元素
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        /// <param name="firstType">刷新的源类型</param>
        /// <param name="secondType">刷新的目标类型</param>
        /// <param name="propertyItems">自定义需要修改信息</param>
        public static void RefreshMapElement(this IElement map, MapRefreshFirstType firstType, MapRefreshSecondType secondType, params PropertyItem[] propertyItems)
        {
            List<IElement> nodes = [];
            if (map is ITextOper dataText)
            {
                nodes.AddRange(dataText.GetAllTextMeta());
            }
            if (map is IElement updata)
            {
                bool isContainsComp = false;
                // The flag is true only for a BaseMetaClass shape whose display type ids already
                // include secondType. For example, ids [3, 5] with secondType 5 give true, and ids
                // [3] give false.
                if (map is BaseMetaClass meta && meta.GetDisplayTypeID().Contains((int)secondType)) isContainsComp = true;
                // This runs the same compartment placement as the DataItem overload, before the
                // main content is sent.
                if (firstType == MapRefreshFirstType.Compartment)
                {
                    if (secondType == MapRefreshSecondType.TaggedValue)
                    {
                        updata.UpdataElementByBusiness(new BusinessUpdateContent((int)firstType, new PropertyItem("", ((int)secondType).ToString(), "")));
                    }
                    else
                    {
                        var compartType = CompartmentTypeDefinition.Instance().GetCompartmentType((int)secondType);
                        updata.UpdataElementByBusiness(new BusinessUpdateContent((int)firstType, new PropertyItem("", compartType.Type.ToString(), compartType.Name)));
                    }
                }
                nodes.RemoveAll(o => o == null);
                // The flag from the display-type check above becomes the third argument, in place
                // of the fixed true that the DataItem overload uses.
                var content = new BusinessUpdateContent((int)firstType, (int)secondType, isContainsComp);
                if (propertyItems != null)
                {
                    content.Items.AddRange(propertyItems);
                }
                // The result is not checked, and nothing is written back to the model through
                // TryModifyElementItem here.
                updata.UpdataElementByBusiness(content);
            }
        }

        /// <summary>
        /// 刷新Compartment(注意！会影响地图位置，只适合Compartment刷新)
        /// </summary>
        /// <param name="dataItem">当前模型中的模型元素</param>
        /// <param name="secondType">刷新的目标类型</param>
        /// <param name="operType">操作类型</param>
        /// <param name="compartData">Compartment数据</param>
        public static void RefreshCompartmentElement(this DataItem dataItem, MapRefreshSecondType secondType, OperType operType, params DataItem[] compartData)
        {
            List<PropertyItem> items = [];
            // Only the main element items of the model item are refreshed.
            if (TryGetMainElementItems(dataItem, out ElementItem[] allElements))
            {
                List<ElementItem> childElements = default;
                foreach (var element in allElements)
                {
                    List<IElement> nodes = [];
                    if (DataExtends.TryGetChildElementItems(currentService, element, out childElements))
                    {
                        foreach (var child in childElements)
                        {
                            if (child.ElementType == null) nodes.Add(Transform(child));
                        }
                    }
                    var map = Transform(element);
                    if (map != null && map is IElement updata)
                    {
                        // Null shapes from untyped children are dropped so that the later
                        // write-back loop sees real shapes only.
                        nodes.RemoveAll(o => o == null);
                        var updateItems = new List<PropertyItem>();
                        // Each compartment entry becomes one PropertyItem carrying its id, schema
                        // id and value, and the same operType applies to all of them. Its caption
                        // comes from GetCaptionOfAttachText for this element, with an empty second
                        // argument.
                        if (compartData != null)
                        {
                            foreach (var data in compartData)
                            {
                                string caption = GetCaptionOfAttachText(data, "", element);
                                updateItems.Add(new PropertyItem(data.Id, data.SchemaId, data.Value, caption, operType));
                            }
                        }
                        // The first type is always Compartment. No compartment placement step runs
                        // first, unlike RefreshMapElement.
                        var content = new BusinessUpdateContent((int)MapRefreshFirstType.Compartment, (int)secondType, [.. updateItems]);
                        //更新完成后映射到原内容
                        if (updata.UpdataElementByBusiness(content))
                        {
                            // As in the other DataItem overloads, the write-back happens only when
                            // the shape reports that the update applied.
                            DataExtends.TryModifyElementItem(currentService, Transform(map, element.OwnerId));
                            foreach (var node in nodes)
                            {
                                DataExtends.TryModifyElementItem(currentService, Transform(node, element.OwnerId));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 设置以定位字（注意！不会影响地图位置，适合只是显示隐藏，不会改变原来结构）
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        /// <param name="secondType">刷新的目标类型</param>
        /// <param name="visible">是否可见</param>
        public static void SetCompartmentVisibility(this IElement map, MapRefreshSecondType secondType, bool visible)
        {

            // Only BaseMetaClass shapes are handled; any other IElement is left unchanged.
            if (map is BaseMetaClass meta)
            {
                // When the shape does not yet list this compartment among its display types, it is
                // placed first. This uses the definition's CompartName, where RefreshMapElement
                // uses Name.
                if (!meta.GetDisplayTypeID().Contains((int)secondType))
                {
                    var compartType = CompartmentTypeDefinition.Instance().GetCompartmentType((int)secondType);
                    map.UpdataElementByBusiness(new BusinessUpdateContent((int)MapRefreshFirstType.Compartment, new PropertyItem("", compartType.Type.ToString(), compartType.CompartName)));
                }
                // The visibility flag rides as the third argument. The result is not checked and
                // nothing is written back to the model.
                var content = new BusinessUpdateContent((int)MapRefreshFirstType.Compartment, (int)secondType, visible);
                map.UpdataElementByBusiness(content);
            }
        }
        #endregion

        #region 刷新约束显示
        /// <summary>
        /// 刷新约束
        /// </summary>
        /// <param name="dataItem">当前模型中的模型元素</param>
        /// <param name="operType">操作类型</param>
        /// <param name="exceptId">需要排除的约束</param>
        public static void RefreshConstraint(this DataItem dataItem, OperType operType, string exceptId = "")
        {
            // Only main element items are refreshed, and each one is handled on its own.
            if (TryGetMainElementItems(dataItem, out ElementItem[] allElements))
            {
                List<ElementItem> childElements = default;
                // Both strings are overwritten by GetConstraintInfo on every iteration, so no
                // value carries over from one shape to the next.
                string temp = default, name = default;
                foreach (var element in allElements)
                {
                    List<IElement> nodes = [];
                    if (DataExtends.TryGetChildElementItems(currentService, element, out childElements))
                    {
                        foreach (var child in childElements)
                        {
                            if (child.ElementType == null) nodes.Add(Transform(child));
                        }
                    }
                    var map = Transform(element);
                    if (map != null)
                    {
                        var constraints = new List<DataItem>();
                        // The first out value holds the ids of the constraints the shape currently
                        // displays, joined by ';'.
                        map.GetConstraintInfo(out temp, out name);
                        // A shape that shows no constraints is skipped through the continue below.
                        // This overload therefore only rebuilds constraint text that a shape
                        // already displays.
                        if (!string.IsNullOrEmpty(temp))
                        {
                            // Each id is resolved through currentService, and ids that no longer
                            // resolve are dropped. For example, "a;b" with b gone leaves only a.
                            foreach (var ratt in temp.ToListBySplit(';'))
                            {
                                if (DataExtends.TryGetDataItem(currentService, ratt, out var constraint))
                                {
                                    constraints.Add(constraint);
                                }
                            }
                        }
                        else continue;
                        nodes.RemoveAll(o => o == null);
                        // exceptId takes one constraint out of the rebuilt text even though the
                        // shape still lists it. When exceptId is empty, nothing is excluded.
                        if (!string.IsNullOrEmpty(exceptId))
                        {
                            constraints.RemoveAll(o => o.Id == exceptId);
                        }
                        // The constraint refresh always uses first type 6, second type 0 and the
                        // flag true, and the other constraint methods below use the same triple.
                        var content = new BusinessUpdateContent(6, 0, true);
                        // When constraints remain, the caption pair built from the model item, the
                        // element and those constraints is sent with the caller's operType. When
                        // none remain, an empty Remove item clears the displayed text.
                        if (constraints.Count > 0)
                        {
                            var value = GetDisplayCaptionOfAssociatedConstraint(dataItem, element, true, [.. constraints]);
                            content.Items.Add(new PropertyItem("", value.Item1, value.Item2, operType));
                        }
                        else
                        {
                            content.Items.Add(new PropertyItem("", "", "", OperType.Remove));
                        }

                        //更新完成后映射到原内容
                        if (map.UpdataElementByBusiness(content))
                        {
                            // The write-back follows the same order as elsewhere: the shape first,
                            // then its untyped child shapes.
                            DataExtends.TryModifyElementItem(currentService, Transform(map, element.OwnerId));
                            foreach (var node in nodes)
                            {
                                DataExtends.TryModifyElementItem(currentService, Transform(node, element.OwnerId));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 显示约束
        /// </summary>
        /// <param name="dataItem">当前模型中的模型元素</param>
        /// <param name="constraintTarget">约束目标</param>
        public static void ShowConstraint(this DataItem dataItem, DataItem constraintTarget)
        {
            // For every main shape of the model item, the text for constraintTarget is added
            // unconditionally. Nothing is checked first about what the shape already shows.
            if (TryGetMainElementItems(dataItem, out ElementItem[] allElements))
            {
                List<ElementItem> childElements = default;
                foreach (var element in allElements)
                {
                    List<IElement> nodes = [];
                    if (DataExtends.TryGetChildElementItems(currentService, element, out childElements))
                    {
                        foreach (var child in childElements)
                        {
                            if (child.ElementType == null) nodes.Add(Transform(child));
                        }
                    }
                    var map = Transform(element);
                    if (map != null)
                    {
                        var content = new BusinessUpdateContent(6, 0, true);
                        // The caption comes from constraintTarget and the element, with no
                        // constraint list. The item is always sent as an Add.
                        var value = GetDisplayCaptionOfAssociatedConstraint(constraintTarget, element, true);
                        content.Items.Add(new PropertyItem("", value.Item1, value.Item2, OperType.Add));
                        //更新完成后映射到原内容
                        if (map.UpdataElementByBusiness(content))
                        {
                            DataExtends.TryModifyElementItem(currentService, Transform(map, element.OwnerId));
                            foreach (var node in nodes)
                            {
                                DataExtends.TryModifyElementItem(currentService, Transform(node, element.OwnerId));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 刷新约束
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        /// <param name="constraints">约束数据</param>
        public static void RefreshConstraint(this IElement map, OperType operType, params DataItem[] constraints)
        {
            // Nothing happens unless both the model item and the element item behind the shape can
            // be found.
            if (TryGetDataItem(map, out var dataItem) && TryGetElementItem(map, out var element))
            {
                var content = new BusinessUpdateContent(6, 0, true);
                // A Remove sends an empty item and skips building the caption. Any other operType
                // sends the caption built from the given constraints.
                if (operType != OperType.Remove)
                {
                    var value = GetDisplayCaptionOfAssociatedConstraint(dataItem, element, true, constraints);
                    content.Items.Add(new PropertyItem("", value.Item1, value.Item2, operType));
                }
                else
                {
                    content.Items.Add(new PropertyItem("", "", "", operType));
                }

                // Unlike the DataItem overload, this does not check the result or write the shape
                // back.
                map.UpdataElementByBusiness(content);
            }
        }
        #endregion

        #region 刷新标记值显示
        /// <summary>
        /// 刷新标记值
        /// </summary>
        /// <param name="dataItem">当前模型中的模型元素</param>
        /// <param name="dataProperty">刷新的新数据（目前只针对属性类型）</param>
        public static void RefreshTaggedValueInHeader(this DataItem dataItem, DataProperty dataProperty, OperType operType)
        {
            // Only main element items are refreshed.
            if (TryGetMainElementItems(dataItem, out ElementItem[] allElements))
            {
                List<ElementItem> childElements = default;
                // Both strings are overwritten by GetTagValueInfo for each shape.
                string temp = default, name = default;
                foreach (var element in allElements)
                {
                    List<IElement> nodes = [];
                    if (DataExtends.TryGetChildElementItems(currentService, element, out childElements))
                    {
                        foreach (var child in childElements)
                        {
                            if (child.ElementType == null) nodes.Add(Transform(child));
                        }
                    }
                    var map = Transform(element);
                    if (map != null)
                    {
                        var tagValues = new List<DataProperty>();
                        // The first out value lists the schema ids of the tagged values the shape
                        // currently shows, joined by ';'.
                        map.GetTagValueInfo(out temp, out name);
                        // A shape that shows no tagged values is not skipped, unlike in
                        // RefreshConstraint; it can still receive dataProperty alone.
                        if (!string.IsNullOrEmpty(temp))
                        {
                            var array = temp.ToListBySplit(';');
                            for (int i = 0; i < array.Length; i++)
                            {
                                string tag = array[i];
                                // Each listed schema id is matched against the model item's own
                                // properties, and List.Find takes the first match. Ids with no
                                // matching property are dropped. For example, "s1;s2" where only
                                // s1 exists keeps s1.
                                var tagValue = dataItem.DataProperties.Find(o => o.SchemaId == tag);
                                if (tagValue != null)
                                {
                                    tagValues.Add(tagValue);
                                }
                            }
                        }
                        // The new property is appended after those already shown, so a header with
                        // s1 plus a new s3 lists s1, then s3.
                        if (dataProperty != null)
                        {
                            tagValues.Add(dataProperty);
                        }
                        nodes.RemoveAll(o => o == null);
                        // The tagged-value header refresh always uses first type 262150, second
                        // type 0 and the flag true, and so do the other tagged-value methods
                        // below.
                        var content = new BusinessUpdateContent(262150, 0, true);
                        var value = GetDisplayCaptionOfTaggedValue(dataItem, element, [.. tagValues]);
                        // The second caption value decides the case. If it is non-empty, it is
                        // sent with operType; if it is empty, an empty Remove item clears the
                        // header.
                        if (!string.IsNullOrEmpty(value.Item2))
                        {
                            content.Items.Add(new PropertyItem("", value.Item1, value.Item2, operType));
                        }
                        else
                        {
                            content.Items.Add(new PropertyItem("", "", "", OperType.Remove));
                        }
                        //更新完成后映射到原内容
                        if (map.UpdataElementByBusiness(content))
                        {
                            // The shape is written back first, then its untyped child shapes, and
                            // only when the update applied.
                            DataExtends.TryModifyElementItem(currentService, Transform(map, element.OwnerId));
                            foreach (var node in nodes)
                            {
                                DataExtends.TryModifyElementItem(currentService, Transform(node, element.OwnerId));
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 刷新标记值
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        /// <param name="tagValues">需要刷新的标记值</param>
        public static void RefreshTaggedValueInHeader(this IElement map, OperType operType, params DataProperty[] tagValues)
        {
            // Nothing happens unless the shape's model item and element item can both be found.
            if (TryGetDataItem(map, out var dataItem) && TryGetElementItem(map, out var element))
            {
                var content = new BusinessUpdateContent(262150, 0, true);
                // Remove skips building the caption and sends an empty item. Otherwise, only the
                // given tagged values make up the header.
                if (operType != OperType.Remove)
                {
                    var value = GetDisplayCaptionOfTaggedValue(dataItem, element, tagValues);
                    content.Items.Add(new PropertyItem("", value.Item1, value.Item2, operType));
                }
                else
                {
                    content.Items.Add(new PropertyItem("", "", "", operType));
                }
                // The result is not checked, and nothing is written back to the model here.
                map.UpdataElementByBusiness(content);
            }
        }


        #endregion

        #region 刷新标记值显示、刷新语言
        /// <summary>
        /// 刷新标记值显示
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        public static void RefreshTaggedValueLanguage(this IElement map)
        {
            // Nothing happens unless the shape's model item and element item can both be found.
            if (TryGetDataItem(map, out var dataItem) && TryGetElementItem(map, out var element))
            {

                var tagValues = new List<DataProperty>();

                var content = new BusinessUpdateContent(262150, 0, true);
                // An empty array is passed, so the text depends only on what
                // GetDisplayCaptionOfTaggedValue draws from the model item and the element.
                var value = GetDisplayCaptionOfTaggedValue(dataItem, element, [.. tagValues]);

                // Non-empty text is sent as an Update; empty text removes the header display.
                if (!string.IsNullOrEmpty(value.Item2))
                {
                    content.Items.Add(new PropertyItem("", value.Item1, value.Item2, OperType.Update));
                }
                else
                {
                    content.Items.Add(new PropertyItem("", "", "", OperType.Remove));

                }
                map.UpdataElementByBusiness(content);
            }
        }
        #endregion


        /// <summary>
        /// 刷新标题
        /// </summary>
        /// <param name="dataItem">属性下拉菜单映射的属性</param>
        public static void RefreshCaptionOfMapElement(this DataItem dataItem)
        {
            // Every main shape of the model item gets its caption rebuilt.
            if (TryGetMainElementItems(dataItem, out ElementItem[] items))
            {

                foreach (var item in items)
                {
                    var map = Transform(item);
                    if (map != null)
                    {
                        // The model item's Value is the default caption; the branches below
                        // replace it for certain schemas.
                        string newvalue = dataItem.Value;
                        // A Lifeline takes its caption from GetCaptionOfNode instead of its raw
                        // value.
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline"), false))
                        {
                            newvalue = GetCaptionOfNode(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction"), false) && TryGetDataProperty(dataItem, "trigger", out var property))
                        {

                            // For an AcceptEventAction, the trigger is resolved through
                            // SingleApp.Instance().CurrentWork rather than currentService. Only a
                            // TimeEvent trigger changes the caption: it becomes the display text
                            // of the trigger's "when" value, or empty if that text cannot be
                            // obtained. Any other trigger leaves Value in place.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var trigger) && trigger.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent"), false))
                            {
                                newvalue = "";
                                if (TryGetDisplayValueOfValueSpecification(trigger, "when", out string display, out var valueCategory))
                                {
                                    newvalue = display;
                                }
                            }
                        }
                        // The title is also passed through FormatTextStyleByTermDatas with an
                        // empty first argument, and that formatted result travels as the third
                        // PropertyItem field.
                        string title = GetCaptionOfMapElement(dataItem, item);
                        var topmap = FormatTextStyleByTermDatas("", title);
                        // This goes through the IElement overload of RefreshMapElement, so the
                        // caption change is applied to the shape and not written back through
                        // TryModifyElementItem.
                        map.RefreshMapElement(MapRefreshFirstType.Caption, MapRefreshSecondType.None, new PropertyItem(dataItem.Id, newvalue, topmap));
                        // An action's shape draws that caption (its name under 显示名称, else its body)
                        // as its body text, as the NameDisplayMode style row refreshes it.
                        if (dataItem.IsGeneralizationFrom("OpaqueAction", SchemaOrigin.StudioMvp))
                        {
                            // The body update carries the same title, with an empty id in place of
                            // the model item's id.
                            map.RefreshMapElement(MapRefreshFirstType.OPAQUE_EXPRESSION_BODY, MapRefreshSecondType.None, new PropertyItem("", title, topmap));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新关联的映射的基础设置
        /// </summary>
        /// <param name="map">当前图中的模型元素</param>
        public static void RefreshCaptionOfMapElement(this IElement map, MapRefreshFirstType alias = MapRefreshFirstType.None)
        {
            // Nothing happens unless the shape's model item and element item can both be found.
            if (TryGetDataItem(map, out var dataItem) && TryGetElementItem(map, out var item))
            {
                // With the default alias, only the Lifeline case is handled. The AcceptEventAction
                // handling of the DataItem overload is absent, and the caption text is not passed
                // through FormatTextStyleByTermDatas.
                if (alias == MapRefreshFirstType.None)
                {
                    string newvalue = dataItem.Value;
                    if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline"), false))
                    {
                        newvalue = GetCaptionOfNode(dataItem);
                    }
                    var item1 = new PropertyItem(dataItem.Id, newvalue, GetCaptionOfMapElement(dataItem, item));
                    map.RefreshMapElement(MapRefreshFirstType.Caption, MapRefreshSecondType.None, item1);
                }
                else
                {
                    // Any other alias becomes the first refresh type, sent with the title and its
                    // formatted form under an empty id.
                    string title = GetCaptionOfMapElement(dataItem, item);
                    var topmap = FormatTextStyleByTermDatas("", title);
                    map.RefreshMapElement(alias, MapRefreshSecondType.None, new PropertyItem("", title, topmap));
                }
            }
        }
    }
}
