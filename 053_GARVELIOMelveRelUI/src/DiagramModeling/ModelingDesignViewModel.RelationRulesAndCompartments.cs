/*
 * Checks whether a connector drawn between two diagram elements agrees with the relation data
 * behind it, and refreshes shapes and lines after such a relation is displayed. It also builds
 * nested trees of top-level shapes and their attached shapes, and runs the compartment editing
 * dialog. IsMeetConnectorRule relies on IsMeetOtherEnd for each orientation of the two ends.
 * SpecialProcessByDisplayRelation, GetDisplayMaps and EditCompartments all work on CurrentCanvas
 * and on the current work data reached through SingleApp. Every visual change goes through
 * ExtendMethodService refresh calls, not through direct edits of the element.
 */
using System.Reactive.Disposables;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.Logging;
using Avalonia.Media;
using Avalonia.Threading;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;

using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.DataAccess;

using GARVELIO.MelveRel.UI.Views;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region 关系链实体的转换工具

        /// <param name="lineData">数据源中已经创建的直线数据</param>
        private bool IsMeetConnectorRule(DataItem lineData, IElement souceMap, IElement targetMap)
        {
            // Returns false when the data item access service cannot be obtained.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
            {
                // A connector is only checked when it owns exactly two ConnectorEnd children; any
                // other count is rejected at once.
                var ends = service.GetChildDataItemsByGeneralSchemaId(lineData.Id, CustomizationExtend.ToSchemaId("ConnectorEnd"));
                if (ends.Count != 2)
                {
                    return false;
                }

                // The first end that carries a propertyPath is the anchor. The last GUID in its
                // path is the part whose outgoing relations are looked up, and the other end is
                // then tested against them.
                if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(ends[0], "propertyPath", out var path))
                {
                    // If the path does not parse as GUIDs or has no relations, the method falls
                    // through to the final false.
                    if (GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(path.Value, out var guids)
                        && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out var relations))
                    {
                        // Both orientations are tried, so a connector drawn from target to source
                        // is accepted just as one drawn from source to target.
                        if (IsMeetOtherEnd(relations, ends[1], souceMap, targetMap)) return true;
                        if (IsMeetOtherEnd(relations, ends[1], targetMap, souceMap)) return true;
                    }
                }
                else if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(ends[1], "propertyPath", out path))
                {
                    // Mirror of the branch above, with the second end as the anchor and the first
                    // end as the one tested.
                    if (GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(path.Value, out var guids)
                        && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out var relations))
                    {
                        if (IsMeetOtherEnd(relations, ends[0], souceMap, targetMap)) return true;
                        if (IsMeetOtherEnd(relations, ends[0], targetMap, souceMap)) return true;
                    }
                }
                else
                {
                    // When neither end has a propertyPath, nothing constrains the connector and it
                    // is accepted.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests whether sourceMap sits inside the part reached by the anchor's relations, and
        /// whether targetMap fits the other end. Both maps are read as IShape for their AttachID.
        /// </summary>
        private bool IsMeetOtherEnd(List<DataRelation> relations, DataItem end, IElement sourceMap,
                                    IElement targetMap)
        {
            // Text metas can never be connector ends.
            if (sourceMap is ITextMeta || targetMap is ITextMeta)
            {
                return false;
            }

            // Succeeds only if one of the anchor's relations points at the element that sourceMap
            // is attached to.
            if (relations.Exists(o => o.TargetId == (sourceMap as IShape).AttachID))
            {
                if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(end, "propertyPath", out var path))
                {
                    // When the other end has its own path, targetMap's container must be a target
                    // of the relations from that path's last GUID.
                    if (GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(path.Value, out var guids)
                        && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out var relations1))
                    {
                        if (relations1.Exists(o => o.TargetId == (targetMap as IShape).AttachID)) return true;
                    }
                }
                else
                {
                    // When the other end has no path, a target that is attached to nothing is
                    // accepted.
                    if (string.IsNullOrEmpty((targetMap as IShape).AttachID))
                    {
                        return true;
                    }

                    // Otherwise the target must share a container with the source's container,
                    // which means comparing the container's AttachID with the target's AttachID.
                    IElement attach = (CurrentCanvas.GetElement((sourceMap as IShape).AttachID));
                    if (attach != null && (attach as IShape).AttachID == (targetMap as IShape).AttachID) return true;
                }
            }
            else if ((sourceMap as IShape).AttachID == "Canvas")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 如果源是具体对象则转换成在模型图上的唯一键ID
        /// 如果源是容器则返回空字符串
        /// </summary>
        private string GetVaildAttachId(string oldAttachId)
        {
            // For example, null or "" yields "", and so does an id whose element's BaseTypeID is
            // "Canvas" or "112".
            if (string.IsNullOrEmpty(oldAttachId))
            {
                return string.Empty;
            }

            IElement map = CurrentCanvas.GetElement(oldAttachId);
            if (map != null)
            {
                var vaildValue = map.BaseTypeID;
                if (vaildValue == "Canvas" || vaildValue == "112")
                {
                    return string.Empty;
                }

                // The element's own ID is returned in place of the given id.
                return map.ID;
            }

            // An id with no element on the current canvas is passed back unchanged.
            return oldAttachId;
        }

        private void SpecialProcessByDisplayRelation(IElement lineEle, DataItem association)
        {
            // Lines and shapes are handled differently: lines drop the end texts that the
            // association created, and shapes get their compartments, symbol style and attributes
            // refreshed.
            if (lineEle is ILine line)
            {
                // The result of the service lookup is not checked before service is used below.
                DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service);
                // Only associations, or items generalized from an association class, have end
                // texts to remove.
                if (association.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association")) ||
                    SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(association))
                {
                    var sourceMap = line.GetSourceElement();
                    var targetMap = line.GetTargetElement();
                    if (sourceMap != null && targetMap != null)
                    {
                        // The lineStart reference is skipped for negative associations. The
                        // lineEnd reference below is removed either way.
                        if (!association.IsNegative())
                        {
                            // The item created at lineStart is removed from the target element's
                            // attribute compartment. Only the first match is used.
                            var targets = service.GetAssociatedDataItemBySource(association.Id, "createRef", "lineStart");
                            if (targets != null && targets.Count > 0)
                            {
                                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(targetMap, MapRefreshFirstType.Attribute, GARVELIO.MelveRel.Extend.ExtendMethodService.ToMapRefreshSecondType(targets[0].SchemaId), new PropertyItem(targets[0].Id, OperType.Delete));
                            }
                        }

                        // In the same crossed way, the item created at lineEnd is removed from the
                        // source element.
                        var targets1 = service.GetAssociatedDataItemBySource(association.Id, "createRef", "lineEnd");
                        if (targets1 != null && targets1.Count > 0)
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(sourceMap, MapRefreshFirstType.Attribute, GARVELIO.MelveRel.Extend.ExtendMethodService.ToMapRefreshSecondType(targets1[0].SchemaId), new PropertyItem(targets1[0].Id, OperType.Delete));
                        }
                    }
                }

                // Information flow is refreshed for every line, whatever its schema.
                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshInformationFlow(association);
            }
            else if (lineEle is IShape shape)
            {
                // Compartments are set for every shape before the Class-specific refresh.
                SetCompartments(shape);
                if (association.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                {
                    // The symbol style comes from the first stereotype that has a configured
                    // style. With no stereotypes the default Class stereotype style is used. If
                    // the lookup itself fails, the style is left alone.
                    if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(association.SchemaId, out var _, out var sters))
                    {
                        if (sters != null && sters.Length > 0)
                        {
                            var item = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == sters[0].Id);
                            if (item != null)
                            {
                                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(shape, MapRefreshFirstType.Symbol, MapRefreshSecondType.SymbolStyle, new PropertyItem("", "", item.MapTemplate.MapType));
                            }
                        }
                        else
                        {
                            var item = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == CustomizationExtend.ToStereotypeId("Class"));
                            if (item != null)
                            {
                                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(shape, MapRefreshFirstType.Symbol, MapRefreshSecondType.SymbolStyle, new PropertyItem("", "", item.MapTemplate.MapType));
                            }
                        }
                    }

                    // All owned child items are sent in one SymbolAttribute refresh. Nothing is
                    // sent when there are none.
                    List<PropertyItem> properties = new List<PropertyItem>();
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(association.Id, out var attributes))
                    {
                        foreach (var attribute in attributes)
                        {
                            properties.Add(new PropertyItem(attribute.Id, attribute.Value, GARVELIO.MelveRel.Extend.ExtendMethodService.GetCaptionOfAttachText(attribute)));
                        }
                        if (properties.Count > 0)
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(shape, MapRefreshFirstType.Attribute, MapRefreshSecondType.SymbolAttribute, properties.ToArray());
                        }
                    }
                }
            }
        }

        #region 获取显示关系

        /// <summary>
        /// 获取组合结构映射
        /// </summary>
        private List<NestedStructureEntity> GetDisplayMaps(params string[] schemaIds)
        {
            // With no schemaIds (null or empty) every schema passes. Otherwise a schema passes if
            // it is generalized from any listed id. For example, passing "Block" admits a shape
            // whose schema derives from Block.
            var resolver = new Func<string, bool>(schemaId =>
            {
                if (schemaIds?.Length > 0)
                {
                    foreach (var item in schemaIds)
                    {
                        if (schemaId.IsGeneralizationFrom(item))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                return true;
            });
            List<NestedStructureEntity> result = new List<NestedStructureEntity>();
            List<IShape> mems = new List<IShape>();
            var baseEle = CurrentCanvas.GetAllElement();
            if (baseEle.Count > 0)
            {
                foreach (var item in baseEle)
                {
                    if (item is IShape shape)
                    {
                        mems.Add(shape);
                    }
                }
            }


            if (mems != null && mems.Count > 0)
            {
                // Only top-level shapes count: those with a non-empty TypeID that are attached to
                // nothing or to "Canvas". Nested shapes come in through ConvertToMapStructBy
                // instead.
                foreach (var map in mems.Where(o => o.TypeID != "" && (string.IsNullOrEmpty(o.AttachID) || o.AttachID == "Canvas")).ToList())
                {
                    // Shapes without a data item are skipped.
                    if (map.TryGetDataItem(out var item) && resolver(item.SchemaId))
                    {
                        result.Add(ConvertToMapStructBy(map));
                    }
                }
            }

            return result;
        }

        private NestedStructureEntity ConvertToMapStructBy(IShape map)
        {
            // The delegate is first set to null so the lambda can call itself for each attached
            // shape.
            Func<IShape, List<NestedStructureEntity>> action = null;
            action = new Func<IShape, List<NestedStructureEntity>>(shape =>
            {
                var item = new List<NestedStructureEntity>();
                var subs = shape.GetAttachElement();
                if (subs != null)
                {
                    foreach (var sub in subs)
                    {
                        // An attached shape without a data item is dropped together with its whole
                        // subtree.
                        if (sub.TryGetDataItem(out var attachItem))
                        {
                            var subentity = new NestedStructureEntity { Entity = attachItem.Id };
                            subentity.SubEntities.AddRange(action(sub));
                            item.Add(subentity);
                        }
                    }
                }


                return item;
            });
            var entity = new NestedStructureEntity();
            // If the root shape has no data item, an entity with no Entity and no children is
            // returned.
            if (map.TryGetDataItem(out var item1))
            {
                entity.Entity = item1.Id;
                //递归收集关系链实体
                entity.SubEntities.AddRange(action(map));
            }

            return entity;
        }
        #endregion

        #endregion
        #region 隔间处理
        /// <summary>
        /// This is async void, so any exception is raised on the UI dispatcher. When the data or
        /// element lookup fails, the progress indicator is closed and no dialog is shown.
        /// </summary>
        private async void EditCompartments(IElement map)
        {
            // The progress indicator stays open while the existing compartment contents are
            // collected. It is closed before the dialog opens.
            global::MelveRel.AppFrame.UI.ViewModels.ProgressService.Instance().Show("正在加载数据…", "");
            var frm = new EditCompartmentsView();
            // The main window is the dialog owner only under a classic desktop lifetime. Otherwise
            // the owner is null.
            var parent = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null;
            var childrenItems = new List<DataItem>();
            var taggedValues = new List<DataProperty>();
            if (map.TryGetDataItem(out var dataItem) && map.TryGetElementItem(out var element)) 
            {
                if (map is ITextOper oper)
                {
                    // Text metas on the shape are sorted into two groups. Those whose BusinessID
                    // resolves to a data item are compartment entries. The rest are matched by Id
                    // against the item's own data properties as tagged values.
                    foreach (var item in oper.GetAllTextMeta())
                    {
                        if (!string.IsNullOrEmpty(item.BusinessID))
                        {
                            if (item.TryGetDataItem(out var sub))
                            {
                                childrenItems.Add(sub);
                            }
                            else
                            {
                                var tagged = dataItem.DataProperties.Find(o => item.BusinessID == o.Id);
                                if (tagged != null)
                                {
                                    taggedValues.Add(tagged);
                                }
                            }
                        }
                    }
                }

                // For a Property, the dialog lists the contents of the Property's type class
                // rather than the Property itself.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "type", out var type) && SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var classItem))
                    {
                        frm.InitData(classItem.Id, childrenItems, taggedValues, map);
                    }
                }
                else
                {
                    frm.InitData(dataItem.Id, childrenItems, taggedValues, map);
                }

                global::MelveRel.AppFrame.UI.ViewModels.ProgressService.Instance().Close();
                if (await frm.ShowDialog<bool>(parent))
                {
                    // Items selected in the dialog that were not shown before are created, and
                    // their compartment is made visible first.
                    foreach (var item in frm.Selecteds)
                    {
                        if (!childrenItems.Contains(item))
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.SetCompartmentVisibility(map, GARVELIO.MelveRel.Extend.ExtendMethodService.ToMapRefreshSecondType(item.SchemaId), true);
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(map, MapRefreshFirstType.Attribute, GARVELIO.MelveRel.Extend.ExtendMethodService.ToMapRefreshSecondType(item.SchemaId), new PropertyItem(item.Id, item.SchemaId, item.Value, GARVELIO.MelveRel.Extend.ExtendMethodService.GetCaptionOfAttachText(item, "", element), OperType.Create));
                        }
                    }

                    // Items shown before but no longer selected are deleted from their
                    // compartment.
                    foreach (var item in childrenItems)
                    {
                        if (!frm.Selecteds.Contains(item))
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(map, MapRefreshFirstType.Attribute, GARVELIO.MelveRel.Extend.ExtendMethodService.ToMapRefreshSecondType(item.SchemaId), new PropertyItem(item.Id, item.SchemaId, item.Value, GARVELIO.MelveRel.Extend.ExtendMethodService.GetCaptionOfAttachText(item, "", element), OperType.Delete));
                        }
                    }
                    // Constraints are replaced as a whole, or removed when the dialog returns
                    // none.
                    if (frm.Constraints.Count > 0)
                    {
                        GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshConstraint(map, OperType.Update, frm.Constraints.ToArray());
                    }
                    else
                    {
                        GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshConstraint(map, OperType.Delete);
                    }
                    // Tagged values on compartments are compared by Id, one at a time: new ones
                    // are created with their display text and dropped ones are deleted. In the
                    // header they are replaced as a whole.
                    if (dataItem.GetTaggedValueStyle() == TaggedValueStyle.OnCompartment)
                    {
                        foreach (var item in frm.TaggedValues)
                        {
                            if (!taggedValues.Exists(o => o.Id == item.Id))
                            {
                                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(map, MapRefreshFirstType.Attribute, MapRefreshSecondType.TaggedValue, new PropertyItem(item.Id, item.SchemaId, item.Value, GARVELIO.MelveRel.Extend.ExtendMethodService.GetTextOfTaggedValue(item), OperType.Create));
                            }
                        }
                        foreach (var item in taggedValues)
                        {
                            if (!frm.TaggedValues.Exists(o => o.Id == item.Id))
                            {
                                GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshMapElement(map, MapRefreshFirstType.Attribute, MapRefreshSecondType.TaggedValue, new PropertyItem(item.Id, item.SchemaId, item.Value, item.Value, OperType.Delete));
                            }
                        }

                    }
                    else if (dataItem.GetTaggedValueStyle() == TaggedValueStyle.OnHead)
                    {
                        if (frm.TaggedValues.Count > 0)
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshTaggedValueInHeader(map, OperType.Update, frm.TaggedValues.ToArray());
                        }
                        else
                        {
                            GARVELIO.MelveRel.Extend.ExtendMethodService.RefreshTaggedValueInHeader(map, OperType.Delete);
                        }
                    }
                }
            }
            else
            {
                global::MelveRel.AppFrame.UI.ViewModels.ProgressService.Instance().Close();
            }
        }
        #endregion
    }
}
