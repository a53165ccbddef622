/*
 * Turns a model item dropped on a diagram into one or more shapes and links those shapes to model
 * data. A dragged diagram becomes a single type "10625" shape that points at it. Any other item
 * goes through the customization drag rule for the current diagram, which may swap in another
 * element type, sometimes through one intermediate element. Each created shape then either shows
 * the dragged item itself, with members, marks and constraints filled by type, or gets a new model
 * element of the rule's type with its own setup. The isCreatingByCommand, tempDragSchemaId and
 * tempValueInCreating fields are set during the call; AsynCreateMapElements reads the last two to
 * skip tool-based creation and to fill type "10625" shapes.
 */
using MelveRel.AppFrame.UI.ViewModels;
using System.Reactive;
using System.Linq;
using System.Windows.Input;

using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.Controls.DiagramComparer;
using MelveRel.DiagramMap.Core.Views;
using ReactiveUI;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.Collaboration.Interface;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Svg;
using System.Text.Json;
using System.Collections.Concurrent;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataCreation;
using System.Runtime.InteropServices;
using Avalonia.Controls.Primitives;
using GARVELIO.MelveRel.Property;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.AppFrame.UI;
using Avalonia;
using Avalonia.Controls;
using System.Reactive.Disposables;
using MelveRel.DiagramMap.Core.Common;
using System.Text.Json.Serialization;
using Avalonia.Input;
using System.Diagnostics.CodeAnalysis;
using GARVELIO.MelveRel.PubControl;
using Newtonsoft.Json;
using Microsoft.Extensions.Primitives;
using System.Reactive.Subjects;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// 根据被拖拽的项生成图元
        /// </summary>
        /// <param name="point">鼠标松开位置</param>
        /// <param name="pShape">如果没有指定父形状，则拖放到容器上的元素都会归属到该容器内部，此参数一般用于继承了扩展块的事件、状态等</param>
        private IElement CreateShapeElementByDragNode(DataItem dataItem, Point point, Diagram? Canvas = null, IShape? pShape = null)
        {
            // Later steps that run for any parent, namely the attach notification and the final
            // redraw, go to CurrentCanvas and not to this parameter, so a caller passing another
            // diagram should expect those two steps to act on the current one.
            if (Canvas == null) Canvas = CurrentCanvas;
            // These flags are set for the whole call; isCreatingByCommand is cleared again before
            // every return.
            isCreatingByCommand = true;
            // This first value is the dragged item's own schema; it is overwritten with the
            // resolved create type before AllowToAttach reads it, and it is not reset when the
            // method ends.
            tempDragSchemaId = dataItem.SchemaId;
            // The return value is the single type "10625" shape, or else the last created element
            // whose type id is not empty, or null when nothing was created or the drop was
            // refused.
            IElement element = null;
            // mapSchema is the shape type to draw; while it stays empty the non-diagram path
            // creates no shape and the method returns null.
            string mapSchema = string.Empty;
            // createSchemaId is the model type the shape stands for, which may differ from the
            // dragged item's schema once a drag rule applies.
            string createSchemaId = string.Empty;
            // Diagrams dragged onto a diagram become a frame shape that points at the dragged
            // diagram, not a shape for a model element.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Diagram)))
            {
                // Holds the dragged id while the frame shape is created and is cleared again right
                // after.
                tempValueInCreating = dataItem.Id;
                // The shape is created with an empty id, type "10625" and the dragged diagram's
                // name as both value and caption.
                var eles = Canvas.CreateShapeElement(new ShapeCreatingParam("", dataItem.Value, dataItem.Value, "10625", point));
                // Only the first returned element is used; an empty result leaves element null and
                // just clears tempValueInCreating.
                if (eles.Length > 0)
                {
                    var fmap = eles[0];
                    element = fmap;
                    // The diagram definition is looked up by the dragged item's schema; when none
                    // is found the shape keeps its plain look and gets no image, relation or
                    // diagram id.
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out var diagram))
                    {
                        // The image is the SVG path of the diagram definition's icon, so the shape
                        // shows which kind of diagram it opens.
                        ExtendMethodService.RefreshMapElement(fmap, MapRefreshFirstType.Image, MapRefreshSecondType.Default, new PropertyItem("", "", ProductImageService.Instance().GetSvgPathBy(diagram.SVGIcon)));
                        Canvas.TriggerTextChanged(fmap, dataItem.Value);
                        // The relation is stored under the package that owns the dragged diagram;
                        // without such a package the shape is still given its diagram id below.
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                        {

                            // Source is the dragged diagram and target the new shape, the same
                            // direction used for every item-to-shape link in this method.
                            DataRelation relation = new DataRelation()
                            {
                                SourceId = dataItem.Id,
                                TargetId = fmap.ID,
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relation);
                        }
                        // SetDiagramId records the dragged diagram's id on the shape, which is
                        // what makes the shape refer to that diagram.
                        ExtendMethodService.RefreshMapElement(fmap, MapRefreshFirstType.SetDiagramId, MapRefreshSecondType.Default, new PropertyItem("", "", dataItem.Id));
                        if (fmap is IShape IShape)
                        {
                            // Frames show their stereotype as an icon instead of text.
                            Canvas.UpdateValue(IShape, IShape.Stereotype, "VisibleStyle", StereotypeVisibleStyle.Stereotype_Icon, false);
                        }
                        // The WithInTheRange value is "1" for items of type 属性 and "2" for every
                        // other type.
                        if (dataItem.GetDataType() == EnumDataType.属性)
                        {
                            ExtendMethodService.RefreshMapElement(fmap, MapRefreshFirstType.WithInTheRange, MapRefreshSecondType.Default, new PropertyItem("", "", "1"));
                        }
                        else
                        {
                            ExtendMethodService.RefreshMapElement(fmap, MapRefreshFirstType.WithInTheRange, MapRefreshSecondType.Default, new PropertyItem("", "", "2"));
                        }
                    }
                }
                // Cleared here so that later element creations do not pick up this diagram id as a
                // pending creation value.
                tempValueInCreating = string.Empty;
            }
            else
            {
                // When the access service cannot be obtained, customizationAccess stays null,
                // dragRule stays null and the item is shown as its own type.
                ICustomizationAccess customizationAccess = null;
                DragToCreateRule dragRule = null;
                if (DataAccessService.GetProxy().GetService(out customizationAccess))
                {
                    // The rule depends on both the dragged schema and DiagramObject, so the same
                    // item can produce different shapes on different diagrams.
                    dragRule = customizationAccess.GetCreateElementByDragToDiagram(dataItem.SchemaId, DiagramObject);
                }

                //如果拖拽规则重新指定了创建的元素类型，则模型数据对应的类型也切换了
                if (dragRule != null)
                {
                    // If the rule names a type with no customization item, createSchemaId and
                    // mapSchema stay empty, so no shape is created and null is returned.
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dragRule.CreateSchemaId, out var cusItem))
                    {
                        createSchemaId = cusItem.Id;
                        // When the dragged item already specializes the rule's target type, the
                        // item is shown as itself rather than as a new element of the base type.
                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, cusItem.Id))
                        {
                            createSchemaId = dataItem.SchemaId;
                        }
                        // The null second argument maps by type alone, unlike the no-rule branch,
                        // which also passes the dragged item.
                        mapSchema = GetMapTypeBySchemaId(createSchemaId, null);
                        if (customizationAccess != null)
                        {
                            // A rule found on the first pass may name a type that has its own drag
                            // rule; this second lookup follows that chain one step, only when it
                            // leads to a different type.
                            var dragRule1 = customizationAccess.GetCreateElementByDragToDiagram(createSchemaId, DiagramObject);
                            
                            if (dragRule1 != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dragRule1.CreateSchemaId, out var cusItem1) && cusItem1.Id != cusItem.Id)
                            {
                                // The intermediate model element is created under the diagram
                                // owner and then stands in for the dragged item, so the rest of
                                // the method treats it as if it had been dragged.
                                var newItem = DataCreationService.GetService<INonRelationalDataCreation>(createSchemaId).CreateNew(CurrentMapsetModel.OwnerId, "");
                                // When the intermediate element cannot be created, the first rule
                                // and its target type stay in force as if no second rule existed.
                                if (newItem != null)
                                {
                                    // The mapping properties of the first rule are written to the
                                    // intermediate element; the second rule's mappings are written
                                    // later to the final element.
                                    if (dragRule.MappingProperties != null)
                                    {
                                        foreach (var propItem in dragRule.MappingProperties)
                                        {
                                            // An empty mapping value means "use the dragged item's
                                            // id"; a non-empty value is written as a literal.
                                            newItem.TrySetDataPropertyValueBy(propItem.Key, string.IsNullOrEmpty(propItem.Value) ? dataItem.Id : propItem.Value);
                                        }
                                        // The tree node name is refreshed only when mappings were
                                        // written, since they may change the displayed name.
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { newItem });
                                    }

                                    // From here on dataItem, dragRule and createSchemaId all
                                    // describe the intermediate element, so the second rule's
                                    // create branch runs against it.
                                    dataItem = newItem;
                                    // dragRule stays non-null and createSchemaId now differs from
                                    // the new item's schema only if the second rule targets a
                                    // different type, which decides the branch taken per shape
                                    // below.
                                    dragRule = dragRule1;
                                    createSchemaId = cusItem1.Id;
                                    mapSchema = GetMapTypeBySchemaId(createSchemaId, null);
                                }
                            }
                        }                        
                    }
                }
                else
                {
                    // With no rule the dragged item is drawn as its own type, so the per-shape
                    // loop always takes the show-the-item branch.
                    createSchemaId = dataItem.SchemaId;
                    // Passing the item itself lets the map type lookup take that particular item
                    // into account, not just its schema.
                    mapSchema = GetMapTypeBySchemaId(dataItem.SchemaId, dataItem);
                }



                // An empty map type ends the drop without creating a shape; the method then only
                // resets isCreatingByCommand and returns null.
                if (!string.IsNullOrEmpty(mapSchema))
                {
                    //拖到图上的端口、活动参数节点需要特殊处理，链接到图上的话不创建扩展
                    string attachToID = "";
                    // Ports and activity parameter nodes dropped on the bare canvas get the
                    // literal text "Canvas" as their attach id, so they are not linked to an
                    // extension block.
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Port).ToString()) || CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.ActivityParameterNode).ToString()))
                    {
                        //拖到画布上的，默认不连接扩展块
                        attachToID = nameof(Canvas);
                    }
                    // From here tempDragSchemaId holds the resolved create type, and the same
                    // value is passed to AllowToAttach.
                    tempDragSchemaId = createSchemaId;
                    // The same fresh id is given to AllowToAttach and to the new shape, so the
                    // attach decision refers to the shape that is then created.
                    var id = Guid.NewGuid().ToString();
                    // A parent shape passed in overrides the bare-canvas default above;
                    // AllowToAttach decides whether the new shape goes inside it, is attached, or
                    // is refused.
                    if (pShape != null)
                    {
                        // A parent shape without a base type cannot take children, so nothing is
                        // created.
                        if (string.IsNullOrEmpty((pShape as IElement).BaseTypeID))
                        {
                            isCreatingByCommand = false;
                            return null;
                        }
                        // AllowToAttach weighs the create type, shape type, new id and parent; its
                        // three outcomes are handled in order below.
                        var type = AllowToAttach(tempDragSchemaId, mapSchema, id, pShape);
                        // A refusal returns null at once, before any shape is created and without
                        // the final redraw.
                        if (type == AttachType.NotAttach)
                        {
                            isCreatingByCommand = false;
                            return null;
                        }
                        else if (type == AttachType.Attach)
                        {
                            // Attach clears the attach id; any other non-refusing result attaches
                            // to the parent shape's id.
                            attachToID = null;
                        }
                        else
                        {
                            attachToID = pShape.ID;
                        }
                    }
                    // AttachID ends up empty, "Canvas", null, or the parent shape's id, depending
                    // on the item kind and the AllowToAttach result.
                    var elements = Canvas.CreateShapeElement(new ShapeCreatingParam(id, dataItem.Value, dataItem.Value, mapSchema, point) { AttachID = attachToID });
                    // A null result skips the loop and the redraw, and element keeps its null
                    // start value.
                    if (elements != null)
                    {
                        // The attach notification is raised only for the first created element and
                        // only when an attach id is set.
                        if (!string.IsNullOrEmpty(attachToID))
                        {
                            if (elements != null && elements.Length > 0 && elements[0] is IShape pshape)
                            {
                                // The notification reports a change from an empty attach id to the
                                // shape's current one, so listeners treat it as a fresh
                                // attachment.
                                CurrentCanvas.OnAttachIDChanged(pshape, "", pshape.AttachID);
                            }
                        }
                        // Every element the canvas returns is handled separately, and each one
                        // gets its own model link and setup.
                        foreach (var element1 in elements)
                        {
                            // Elements with an empty type id are skipped and are never returned or
                            // linked to model data.
                            if (element1.TypeID == "")
                            {
                                continue;
                            }
                            // Because element is set to element1 here, later calls inside the loop
                            // that use element act on the current shape.
                            element = element1;
                            element1.IconID = createSchemaId;//为元素指定图标ID
                            // This branch shows the dragged item itself; the else branch creates a
                            // new model element of the rule's type and links the shape to that.
                            if (dragRule == null || createSchemaId == dataItem.SchemaId)
                            {
                                // The tree node state of the dragged item selects which package
                                // stores the new relation.
                                var s = ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(dataItem.Id);
                                // Items whose tree state is Normal or NotMatched are linked under
                                // their own package; any other state links under the package that
                                // owns the current model set.
                                if (s == DataItemState.Normal || s == DataItemState.NotMatched)
                                {
                                    // For a Normal or NotMatched item the relation goes into the
                                    // item's own package, for example an item from another package
                                    // links under that package.
                                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                                    {
                                        DataRelation relation = new DataRelation()
                                        {
                                            SourceId = dataItem.Id,
                                            TargetId = element1.ID,
                                        };
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relation);
                                    }
                                }
                                else
                                {
                                    // Other states, such as a new unsaved item, link under the
                                    // package that owns the current model set; the relation is
                                    // skipped when that package is not found.
                                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out var modelSet))
                                    {
                                        DataRelation relation = new DataRelation()
                                        {
                                            SourceId = dataItem.Id,
                                            TargetId = element1.ID,
                                        };
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, modelSet.Id, relation);
                                    }
                                }

                                // _item is the shape's element record and is reused below when
                                // building attached member captions.
                                element1.TryGetElementItem(out var _item);
                                // The caption is built with the shape's element record, so the
                                // same item can read differently on different shapes.
                                Canvas.TriggerTextChanged(element1, dataItem.GetCaptionOfMapElement(_item));
                                // Default marks are applied to the element record after the
                                // caption is set.
                                SetElementDefaultMark(_item);
                                if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Legend)))
                                {
                                    #region 转换图例项用于显示的数据
                                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                    {
                                        // Legend items are the children of the dragged legend
                                        // whose schema generalizes LegendItem.
                                        var legendItems = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.LegendItem));
                                        foreach (var legendItem in legendItems)
                                        {
                                            // Each legend item is added to the shape as a text row
                                            // with its id, value and caption, tagged with type id
                                            // "10694".
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.LegendItem_Text, MapRefreshSecondType.Default,
                                                   new PropertyItem(legendItem.Id, legendItem.Value, legendItem.GetCaptionOfMapElement(null), OperType.Add) { TypeID = "10694" });
                                            // An adornment property holds XML that is deserialized
                                            // and applied as that legend item's style; items
                                            // without it keep the default style.
                                            if (legendItem.TryGetDataProperty(PropertyNames.PropertyAdornment, out var flag))
                                            {
                                                var ele = XmlService.Instance().Deserialize<adornment>(flag.Value);
                                                LegendService.Instance().SetLegendItemStyle(ele, legendItem);
                                            }
                                        }
                                    }
                                    // The legend itself is registered for the current model set
                                    // after all of its rows are added.
                                    LegendService.Instance().AddLegend(dataItem, CurrentMapsetModel);
                                    #endregion
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Clazz)) || CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.DataType)))
                                {
                                    #region 创建属性等成员信息
                                    // Only owned children whose schema maps to a non-Default
                                    // second type become member text; others are ignored.
                                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childs))
                                    {
                                        foreach (var item in childs)
                                        {
                                            if (item.SchemaId.ToMapRefreshSecondType() != MapRefreshSecondType.Default)
                                            {
                                                // For a stereotype, members that reach it through an
                                                // Extension association are skipped.
                                                if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Stereotype))
                                                    && DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                                {
                                                    //由扩展关联过来的成员不显示
                                                    var parent = dataAccess.GetAssociatedDataItemByTarget(item.Id);
                                                    // The member is hidden when any item associated to
                                                    // it as target is an Extension.
                                                    var q = parent.Exists(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Extension)));
                                                    if (q)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                // The second type derived from the child's schema
                                                // selects the compartment the member text goes into.
                                                ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AddMembersAttachText, item.SchemaId.ToMapRefreshSecondType(),
                                                    new PropertyItem(item.Id, item.SchemaId, item.Value, item.GetCaptionOfAttachText("", _item)));
                                            }
                                        }
                                    }
                                    // Requirements additionally show their ID and Text properties
                                    // as tagged-value text, each only when the property exists.
                                    if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Requirement)))
                                    {
                                        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.ID, out var ids, false))
                                        {
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AddMembersAttachText, MapRefreshSecondType.TaggedValue_Text,
                                                  new PropertyItem(ids.Id, ids.Value, ids.GetTextOfTaggedValue()));
                                        }
                                        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.Text, out var text, false))
                                        {
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AddMembersAttachText, MapRefreshSecondType.TaggedValue_Text,
                                                  new PropertyItem(text.Id, text.Value, text.GetTextOfTaggedValue()));
                                        }
                                    }
                                    // Compartments are set once all member and tagged text has
                                    // been added to the shape.
                                    SetCompartments(element1);
                                    #endregion
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Action)))
                                {
                                    #region 创建成员信息
                                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess _dataAccess))
                                    {
                                        // The pins are the dragged action's children whose schema
                                        // generalizes Pin.
                                        List<DataItem> pins = _dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.Pin));
                                        AddPin(element1, pins);
                                    }
                                    // The caption is built without an element record and is used
                                    // as both value and text.
                                    var title = dataItem.GetCaptionOfMapElement(null);
                                    // The two first-type flags are combined in one call, and this
                                    // refresh targets the data item rather than the shape.
                                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.MemberCount | MapRefreshFirstType.ActivityCount, MapRefreshSecondType.Default,
                                        new PropertyItem("", title, title));
                                    #endregion
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Property), false, true))
                                {
                                    if (element1 is IShape shape1)
                                    {
                                        // A composite flag of false draws a dashed border; the
                                        // aggregation check that follows is applied after it and
                                        // wins when both are present.
                                        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.PropertyComposite, out var flag) && bool.TryParse(flag.Value, out var flag2))
                                        {
                                            if (!flag2)
                                            {
                                                shape1.BorderPattern.DashStyle = LineDashStyle.Dash;
                                            }
                                        }
                                        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.PropertyAggregation, out var flag3))
                                        {
                                            // An aggregation equal to the composite value gives a
                                            // solid border and any other value a dashed one,
                                            // whatever the composite flag set above.
                                            if (flag3.Value == ElementValue.CompositeAggregationValue)
                                            {
                                                shape1.BorderPattern.DashStyle = LineDashStyle.Solid;
                                            }
                                            else
                                            {
                                                shape1.BorderPattern.DashStyle = LineDashStyle.Dash;
                                            }
                                        }
                                        // The active-class check follows the property's type id to
                                        // its item, then reads that item's TypeIsActive flag; a
                                        // missing link at any step skips the mark.
                                        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.PropertyType, out var type))
                                        {
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var typeDataItem))
                                            {
                                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(typeDataItem, PropertyNames.TypeIsActive, out var flag4))
                                                {
                                                    //是否是主动类
                                                    if (bool.TryParse(flag4.Value, out var flag5) && flag5)
                                                    {
                                                        // The active-class mark depends on the property's
                                                        // type, not on the property itself.
                                                        ExtendMethodService.RefreshMapElement(shape1, MapRefreshFirstType.ActiveClass, MapRefreshSecondType.Default, new PropertyItem(null, null, true.ToString()));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Both conditions and both lookups must hold; a constraint or
                                    // connector property without a resolvable type shows only its
                                    // own constraints.
                                    if ((CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.ConstraintProperty))
                                        || CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.ConnectorProperty)))
                                        && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.PropertyType, out var typeProp)
                                        && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProp.Value, out var typeDataItem1))
                                    {
                                        if (DataAccessService.GetProxy().GetService(out IDataItemAccess _dataAccess))
                                        {
                                            var constraints = _dataAccess.GetContraintsBy(typeDataItem1.Id);
                                            // Constraint and connector properties show the
                                            // constraints of their type, in addition to their own
                                            // constraints that are added further down.
                                            ExtendMethodService.RefreshConstraint(element, OperType.Add, constraints.ToArray());
                                        }
                                    }
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.State), false, true))
                                {
                                    //下面调用提供属性显示子区域
                                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                    {
                                        // Every Region child of the state adds one region row,
                                        // identified only by its id.
                                        var sources = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.Region));
                                        foreach (var item in sources)
                                        {
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Active_Region_Text, MapRefreshSecondType.Default,
                                                    new PropertyItem(item.Id, OperType.Add));
                                        }
                                    }
                                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess _dataPropertyAccess))
                                    {

                                        var entrybehavior = _dataPropertyAccess.GetDataPropertyBy(dataItem, PropertyNames.EntryBehavior);
                                        // A missing behavior property passes null, and
                                        // ChangeBehaviorData receives the mark kind and label for
                                        // the entry row; the exit and do rows follow the same
                                        // pattern.
                                        ChangeBehaviorData(element1, entrybehavior?.Value, MapRefreshFirstType.Active_Entry_Text, "入口行为");

                                        var exitbehavior = _dataPropertyAccess.GetDataPropertyBy(dataItem, PropertyNames.ExitBehavior);
                                        ChangeBehaviorData(element1, exitbehavior?.Value, MapRefreshFirstType.Active_Exit_Text, "出口行为");

                                        var doactivity = _dataPropertyAccess.GetDataPropertyBy(dataItem, PropertyNames.DoActivity);
                                        ChangeBehaviorData(element1, doactivity?.Value, MapRefreshFirstType.Active_Do_Text, "运行行为");

                                        // The deferrable trigger is read as its real value, which
                                        // must be non-empty before it is split.
                                        var deferTrigger = _dataPropertyAccess.GetRealValueOfProperty(dataItem, PropertyNames.DeferrableTrigger);
                                        if (!string.IsNullOrEmpty(deferTrigger))
                                        {
                                            // The deferrable trigger value is a ';'-separated list
                                            // of ids, such as "a;b;" giving two; ids that are not
                                            // found are skipped.
                                            var triggers = deferTrigger.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            foreach (var trigger in triggers)
                                            {
                                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(trigger, out var triggerItem))
                                                {
                                                    ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Active_Trigger_Text, MapRefreshSecondType.Default,
                                                        new PropertyItem(triggerItem.Id, triggerItem.Value, triggerItem.GetCaptionOfAttachText("", null)));
                                                }
                                            }
                                        }
                                    }
                                    // The invariant is shown only when the StateInvariant property
                                    // points at an existing item that yields a display value.
                                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.StateInvariant, out var specification))
                                    {
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(specification.Value, out var specificationItem))
                                        {
                                            string specificationValue = null;
                                            ValueCategory specificationvalueType = default;
                                            if (specificationItem.TryGetDisplayValueOfValueSpecification(PropertyNames.Specification, out specificationValue, out specificationvalueType))
                                            {
                                                // The invariant is shown in brackets, for example
                                                // "x>0" becomes "[x>0]".
                                                var vluetext = "[" + specificationValue + "]";
                                                ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Active_StateInvariant_Text, MapRefreshSecondType.Default,
                                                        new PropertyItem("", vluetext, vluetext));
                                            }
                                        }
                                    }
                                    // The submachine row is added only when the referenced
                                    // submachine item exists, and it carries no text of its own.
                                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.StateSubmachine, out var submachine))
                                    {
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(submachine.Value, out var submachineState))
                                        {
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Active_SubMachine_Text, MapRefreshSecondType.Default,
                                                       new PropertyItem("", OperType.Add));
                                        }
                                    }
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.UseCase)) ||
                                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Signal)))
                                {
                                    // Use cases and signals show their owned members in the same
                                    // way as classes, without the stereotype filter or the
                                    // requirement text.
                                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childs))
                                    {
                                        foreach (var item in childs)
                                        {
                                            if (item.SchemaId.ToMapRefreshSecondType() != MapRefreshSecondType.Default)
                                            {
                                                ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AddMembersAttachText, item.SchemaId.ToMapRefreshSecondType(),
                                                    new PropertyItem(item.Id, item.SchemaId, item.Value, item.GetCaptionOfAttachText("", _item)));
                                            }
                                        }
                                    }
                                    SetCompartments(element1);
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.InstanceSpecification)))
                                {
                                    // Unlike the class branch, SetCompartments runs here only when
                                    // the instance has owned children.
                                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childs))
                                    {
                                        List<PropertyItem> slots = new List<PropertyItem>();
                                        foreach (var child in childs)
                                        {
                                            if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Slot)))
                                            {
                                                slots.Add(new PropertyItem(child.Id, child.SchemaId, child.Value, child.GetCaptionOfAttachText("", _item)));
                                            }
                                        }
                                        // All slots are sent in one refresh, and nothing is sent
                                        // when the instance has no Slot children.
                                        if (slots.Count > 0)
                                        {
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AddMembersAttachText, MapRefreshSecondType.InstanceSlotText,
                                                slots.ToArray());
                                        }
                                        SetCompartments(element1);
                                    }
                                }
                                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Port)))
                                {
                                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess _dataPropertyAccess))
                                    {
                                        // A Direction property that exists, even with an empty
                                        // value, stops the fallback to the port's type.
                                        var direction = _dataPropertyAccess.GetDataPropertyBy(dataItem, PropertyNames.Direction);
                                        if (direction != null)
                                        {
                                            if (!string.IsNullOrEmpty(direction.Value))
                                            {
                                                string direction1 = direction.Value;
                                                // A conjugated port swaps in and out; other
                                                // direction values are kept as they are.
                                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.IsConjugated, out var flag) && bool.TryParse(flag.Value, out var flag2) && flag2)
                                                {
                                                    if (direction1 == "in")
                                                    {
                                                        direction1 = "out";
                                                    }
                                                    else if (direction1 == "out")
                                                    {
                                                        direction1 = "in";
                                                    }
                                                }

                                                // The direction string is converted before it is
                                                // sent, so "in" and "out" reach the shape in
                                                // converted form.
                                                ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.Direction, MapRefreshSecondType.Default
                                                    , new PropertyItem("", "", ConvertToByDirection(direction1).ToString()));
                                            }
                                        }
                                        else
                                        {
                                            // With no Direction property, the direction comes from
                                            // the port's type when that type is a Block.
                                            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.Type, out var type)
                                                && SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var type1)
                                                && CustomizationExtend.IsGeneralizationFrom(type1.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Block)))
                                            {
                                                // The Block type supplies the direction; the
                                                // conjugation swap below mirrors the one used for an
                                                // explicit direction.
                                                var dir = _dataPropertyAccess.GetPortDirectionByType(type1.Id);
                                                string dir1 = dir;
                                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.IsConjugated, out var flag) && bool.TryParse(flag.Value, out var flag2) && flag2)
                                                {
                                                    if (dir == "in")
                                                    {
                                                        dir1 = "out";
                                                    }
                                                    else if (dir == "out")
                                                    {
                                                        dir1 = "in";
                                                    }
                                                }
                                                // An empty direction from the type leaves the shape
                                                // without a direction mark.
                                                if (!string.IsNullOrEmpty(dir1))
                                                {
                                                    ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.Direction, MapRefreshSecondType.Default
                                                        , new PropertyItem("", "", ConvertToByDirection(dir1).ToString()));
                                                }
                                            }
                                        }
                                    }
                                }
                                // Display stereotypes are read from the dragged item; nothing is
                                // shown when it has none.
                                if (dataItem.TryGetDisplayStereotypes(out var stereotype))
                                {
                                    // Stereotypes are shown unless the item's only stereotype is
                                    // its customization target and a specified style for the
                                    // schema already shows it.
                                    bool flag = true;
                                    //说明类的构造型都是类的使用依赖过来的，且只有一个，需要设置为这个构造型关联的图元。
                                    if (stereotype.Count == 1 && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItem.SchemaId, out var customizationItem))
                                    {
                                        // Only the first customization target is compared with the
                                        // single stereotype's business id.
                                        if (stereotype[0].BusinessID == customizationItem.CustomizationTarget[0])
                                        {
                                            if (IsExistSpecifiedStyle(dataItem.SchemaId))
                                            {
                                                flag = false;
                                            }
                                            else
                                            {
                                                flag = true;
                                            }
                                        }
                                    }
                                    if (flag)
                                    {
                                        // The stereotype refresh targets the data item, passing
                                        // all display stereotypes at once.
                                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Stereotype, MapRefreshSecondType.Default, stereotype.ToArray());
                                    }
                                }
                                // bool.TryParse accepts "True" and "true" alike; a value that does
                                // not parse leaves the shape not abstract.
                                if (dataItem.TryGetDataProperty(PropertyNames.UMLModelElement_Abstract, out var abstractvalue) && bool.TryParse(abstractvalue.Value, out var abstractvalue1) && abstractvalue1)
                                {
                                    ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.Abstract, MapRefreshSecondType.Default, new PropertyItem("", "", "1"));
                                }
                                //超链接
                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, PropertyNames.ActiveHyperlink, out var ActiveHyperlink) && SingleApp.Instance().CurrentWork.TryGetDataItem(ActiveHyperlink.Value, out var hasHyperlink))
                                {
                                    // The hyperlink image is set only when the ActiveHyperlink
                                    // property points at an existing item.
                                    HyperlinkService.SetHyperlinkImageOnElement(hasHyperlink, element);
                                }
                                //关联资源
                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "Image", out var ResourceProperty))
                                {
                                    // The Image property value is passed to the shape as its image
                                    // without further lookup.
                                    ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.Image, MapRefreshSecondType.Default, new PropertyItem("", "", ResourceProperty.Value));
                                }
                                // The tagged value style decides how tags are shown: as attached
                                // text rows here, or in the header below.
                                if (ExtendMethodService.GetTaggedValueStyle(dataItem) == TaggedValueStyle.Multiple_categories)//筛选出带有分类的受限值
                                {
                                    List<DataProperty> taggedValueList = null;
                                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                                    {
                                        taggedValueList = dataPropertyAccess.GetValidDataPropertyOfTags(dataItem);//筛选出标记值
                                    }
                                    // taggedValueList stays null when the property access service
                                    // is not available.
                                    foreach (var taggedValue in taggedValueList)
                                    {
                                        // A tag is shown only if its value is non-empty, its
                                        // schema property is found and the value converts to
                                        // display text.
                                        if (!string.IsNullOrEmpty(taggedValue.Value) && SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(taggedValue.SchemaId, out var schemaProperty)
                                            && ExtendMethodService.TryGetTaggedValue(taggedValue.Value, schemaProperty, out string value))
                                        {
                                            ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.AddMembersAttachText, MapRefreshSecondType.TaggedValue_Text,
                                              new PropertyItem(taggedValue.Id, taggedValue.Value, value));
                                        }
                                    }
                                }
                                else if (ExtendMethodService.GetTaggedValueStyle(dataItem) == TaggedValueStyle.Key_Value_Pair)
                                {
                                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                                    {
                                        var lists = dataPropertyAccess.GetValidDataPropertyOfTags(dataItem);//筛选出标记值
                                        // In key-value style all valid tags go to the header in
                                        // one call, without the per-tag checks used above.
                                        ExtendMethodService.RefreshTaggedValueInHeader(element, OperType.Add, lists.ToArray());
                                    }
                                }
                                if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(dataItem.Id, out var severity))
                                {
                                    // The error mark value is the severity plus one, so a severity
                                    // of 0 is sent as "1".
                                    ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.ErrorMark, MapRefreshSecondType.Default, new PropertyItem("", "", ((int)severity + 1).ToString()));
                                }
                                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                                {
                                    // The dragged item's own constraints are added, after any type
                                    // constraints added for constraint and connector properties.
                                    var arg = dataItemAccess.GetContraintsBy(dataItem.Id);
                                    ExtendMethodService.RefreshConstraint(element, OperType.Add, arg.ToArray());
                                }
                                // Legend data is recorded for the dragged item once its shape is
                                // fully set up.
                                LegendService.Instance().AddData(dataItem, CurrentMapsetModel, element);
                            }
                            else
                            {
                                // By default the new element is owned by the diagram's owner; in a
                                // swimlane the lane's model element becomes the owner.
                                string _modelid = CurrentMapsetModel.OwnerId;
                                //在泳道中创建时，所有者为泳道对应的模型元素
                                if (element1 is IShape ishape && ishape.AttachElem != null && ishape.AttachElem.TryGetDataItem(out var ownerDataItem1))
                                {
                                    // The owner is the model element behind the shape the new
                                    // shape is attached to, such as a swimlane.
                                    _modelid = ownerDataItem1.Id;
                                }
                                if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.State)))
                                {
                                    //气泡图特殊处理
                                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataitemaccess))
                                    {
                                        // For states, the first Region under the diagram owner
                                        // becomes the owner, replacing any swimlane owner found
                                        // above.
                                        var stateMachine = dataitemaccess.GetChildDataBySchemaId(CurrentMapsetModel.OwnerId, CustomizationExtend.ToSchemaId(CustomizationName.Region));
                                        if (stateMachine != null && stateMachine.Count > 0)
                                        {
                                            _modelid = stateMachine[0].Id;
                                        }
                                    }
                                }
                                // The new element of the rule's type is created under the chosen
                                // owner with an empty second argument.
                                var _c = DataCreationService.GetService<INonRelationalDataCreation>(createSchemaId).CreateNew(_modelid, "");
                                // The linking and all type-specific setup below run only when the
                                // new element was created and the diagram owner has a package.
                                if (_c != null && SingleApp.Instance().CurrentWork.TryGetPackageOwner(CurrentMapsetModel.OwnerId, out var package))
                                {
                                    // The relation is stored under the package that owns the
                                    // diagram's owner, not one looked up from the new element.
                                    DataRelation relation = new DataRelation()
                                    {
                                        SourceId = _c.Id,
                                        TargetId = element1.ID,
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relation);
                                    // General post-creation processing runs before the rule's
                                    // mappings are written, so the mappings are applied after it.
                                    DataCreationService.GetService<INonRelationalDataCreation>(createSchemaId).SpecialProcessingAfterGeneralCreation(_c);
                                    // dragRule is not null here because this branch runs only when
                                    // a rule exists.
                                    if (dragRule.MappingProperties != null)
                                    {
                                        foreach (var propItem in dragRule.MappingProperties)
                                        {
                                            // As for the intermediate element, an empty mapping
                                            // value writes the dragged item's id, for example
                                            // linking the new element back to what was dropped.
                                            _c.TrySetDataPropertyValueBy(propItem.Key, string.IsNullOrEmpty(propItem.Value) ? dataItem.Id : propItem.Value);
                                        }
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { _c });
                                    }
                                    // For a call behavior action, pins come from the dragged
                                    // item's parameters only when it is a Behavior, while the rake
                                    // mark "1" is set in either case.
                                    if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.CallBehaviorAction)))
                                    {
                                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Behavior)))
                                        {
                                            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                            {
                                                var pins = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.Parameter));
                                                ConvertToPinsBy(element1, pins, _c);
                                            }
                                        }
                                        ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Rake, MapRefreshSecondType.Default, new PropertyItem("", "", "1"));
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.SendSignalAction)))
                                    {
                                        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                        {
                                            // A send signal action gets its pins from the dragged
                                            // item's Property children.
                                            var pins = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.Property));
                                            ConvertToPinsBy(element1, pins, _c);
                                        }
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.CallOperationAction)))
                                    {
                                        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                        {
                                            var pins = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId(CustomizationName.Parameter));
                                            ConvertToPinsBy(element1, pins, _c);
                                        }
                                        // The dragged item's caption is written to the new element
                                        // as its member count entry.
                                        var title = dataItem.GetCaptionOfMapElement(null);
                                        ExtendMethodService.RefreshMapElement(_c, MapRefreshFirstType.MemberCount, MapRefreshSecondType.Default,
                                            new PropertyItem("", "", title, OperType.Add));
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.ConstraintProperty)))
                                    {
                                        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataAccess))
                                        {
                                            // Constraints of the dragged item are shown on the new
                                            // shape, and the stereotype text "constraint" is
                                            // added.
                                            var constraints = dataAccess.GetContraintsBy(dataItem.Id);
                                            ExtendMethodService.RefreshConstraint(element1, OperType.Add, constraints.ToArray());//为指定图元添加约束
                                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Stereotype, MapRefreshSecondType.Default, new PropertyItem("", "", "constraint"));
                                        }

                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.ReadStructuralFeatureAction)))
                                    {
                                        // The output pin is stored under "result" and the input
                                        // pin under "object"; the local names run the other way
                                        // round to the pin types.
                                        var input = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId(CustomizationName.OutputPin)).CreateNew(_c.Id, "");
                                        // The new pin is renamed, its caption rebuilt and its tree
                                        // node name refreshed before the action records its id.
                                        input.Value = "result";
                                        input.RefreshCaptionOfMapElement();
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { input });
                                        _c.TrySetDataPropertyValue("result", input.Id);
                                        var output = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId(CustomizationName.InputPin)).CreateNew(_c.Id, "");
                                        output.Value = "object";
                                        output.RefreshCaptionOfMapElement();
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { output });
                                        _c.TrySetDataPropertyValue("object", output.Id);
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Button)))
                                    {
                                        // Button setup is handed to DragDropSignalOnButton with
                                        // the dragged item and the new button.
                                        DragDropSignalOnButton(dataItem, _c);
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.Lifeline)))
                                    {
                                        // The lifeline's stereotype follows the type of the item
                                        // it represents; a missing Represents or Type property
                                        // leaves it unchanged.
                                        if (_c.TryGetDataProperty(PropertyNames.Represents, out var rep) && SingleApp.Instance().CurrentWork.TryGetDataItem(rep.Value, out var dataItemRep) && dataItemRep.TryGetDataProperty(PropertyNames.Type, out var objtye))
                                        {
                                            RefreshStereotype(_c, objtye.Value);
                                        }
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.State)))
                                    {
                                        // Dropping onto a state turns the new state into a
                                        // submachine state.
                                        _c.TrySetDataPropertyValue("isSimple", false.ToString());
                                        _c.TrySetDataPropertyValue("isSubmachineState", true.ToString());
                                        // The tree image is refreshed after the submachine flags
                                        // are set, so the node reflects the new state kind.
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(_c);
                                        ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.Active_SubMachine_Text, MapRefreshSecondType.Default,
                                           new PropertyItem("", OperType.Add));
                                    }
                                    else if (CustomizationExtend.IsGeneralizationFrom(createSchemaId, CustomizationExtend.ToSchemaId(CustomizationName.RadioButton)))
                                    {
                                        // A radio button gets the ExecutionEvent stereotype data
                                        // pointing at the dragged item, and its text is set to the
                                        // dragged item's value.
                                        DragDropDataOnUI(_c, CustomizationExtend.ToStereotypeId(CustomizationName.ExecutionEvent), PropertyNames.Element, dataItem.Id);
                                        _c.TrySetDataPropertyValue(PropertyNames.Text, dataItem.Value);
                                    }
                                    // The shape text is taken from the new element's caption after
                                    // all type-specific changes have been made.
                                    Canvas.TriggerTextChanged(element1, _c.GetCaptionOfMapElement(null));
                                    // Legend data is recorded for the new element rather than for
                                    // the dragged item.
                                    LegendService.Instance().AddData(_c, CurrentMapsetModel, element1);
                                }
                            }
                        }
                        // The canvas is redrawn once after all created elements are handled.
                        CurrentCanvas.Invalidate();
                    }
                }
            }
            // Cleared on the normal exit too, so AsynCreateMapElements can again create items from
            // the current tool.
            isCreatingByCommand = false;
            // Every exit resets isCreatingByCommand, but tempDragSchemaId keeps the last resolved
            // type after return.
            return element;
        }
    }
}
