/*
 * Keeps a connector's two end items consistent with the diagram when one end of a line is moved,
 * records the nesting path of the part a shape sits inside, and feeds defaults into newly created
 * items. ConnectorLineEndChanged picks which of the two ConnectorEnd children belongs to the moved
 * side, updates its role, and calls FillPropertyPathForEnd to add or drop the nested-end data.
 * When the target is a BoundReference, it also copies type, aggregation and binding data onto it.
 * GetDataItemByElement either returns an element's existing item or creates one from
 * CurrentCreatingInfo and runs FillDefaultPropertyBy. The content helpers fill a ContentShape with
 * the diagrams found under its associated item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Content;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region Element

        /// <summary>
        /// Re-points one end of a connector item after its line was reconnected; isSource says
        /// which end moved, and the method silently does nothing unless the data service is
        /// available, both ConnectorEnd children exist and both connected items can be resolved.
        /// </summary>
        private void ConnectorLineEndChanged(DataItem dataItem, ILine line, bool isSource)
        {
            if (!DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                return;
            }

            List<DataItem> ends = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id
                , CustomizationExtend.ToSchemaId("ConnectorEnd"));
            // The matching below assumes exactly one end per side, so any other count leaves the
            // connector untouched.
            if (ends.Count != 2)
            {
                return;
            }
            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork
                , dataItem.SourceId, out DataItem sourceData)
                || !DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                dataItem.TargetId, out DataItem targetData))
            {
                return;
            }

            // The names are from the moved side's view: sourceEnd is the item that end now
            // attaches to and targetEnd is the opposite item, and startIndex picks ends[1] as the
            // fallback when the target side moved.
            IElement element = null;
            DataItem targetEnd, sourceEnd;
            int startIndex = 0;
            if (isSource)
            {
                sourceEnd = sourceData;
                targetEnd = targetData;
                element = line.GetSourceElement();
            }
            else
            {
                sourceEnd = targetData;
                targetEnd = sourceData;
                element = line.GetTargetElement();
                startIndex = 1;
            }

            List<string> itemIds = new List<string>();
            // An end's role holds the connected item's id, or for a Lifeline the value of its
            // represents property, so the same rule is applied to both sides.
            string role = targetEnd.Id;
            if (targetEnd.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline"))
                && targetEnd.TryGetDataProperty("represents", out DataProperty emelentField))
            {
                role = emelentField.Value;
            }
            // Ends whose role already names the opposite item belong to the side that did not
            // move.
            foreach (DataItem item in ends)
            {
                if (item.TryGetDataProperty("role", out DataProperty roleField)
                    && roleField.Value == role)
                {
                    itemIds.Add(item.Id);
                }
            }
            // Example: ends E0 with role A and E1 with role B, the source moved from A to C; role
            // is B, E1 matches, exceptItems is [E0], so E0 is rewritten to role C.
            List<DataItem> exceptItems = ends.Where(o => !itemIds.Contains(o.Id)).ToList();
            DataItem protoItem;
            if (exceptItems.Count == 1)
            {
                protoItem = exceptItems[0];
            }
            else
            {
                // With no unmatched end, as when both roles name the same item, or two unmatched
                // ends, the end is chosen by position instead.
                protoItem = ends[startIndex];
            }

            string currentRole = sourceEnd.Id;
            if (sourceEnd.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline"))
                    && sourceEnd.TryGetDataProperty("represents", out DataProperty emelentField0))
            {
                currentRole = emelentField0.Value;
            }
            protoItem.TrySetDataPropertyValue("role", currentRole);
            //如果selton挂在另一个atom上时，需要编辑atom所对应节点的特殊性
            if (element is IShape shape)
            {
                // A relation targeting the shape's AttachID means the shape sits in a part, so the
                // path is rebuilt; with no relation the nested stereotype is removed so a
                // moved-out end does not keep a stale path.
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,
                    shape.AttachID, out List<DataRelation> relations))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                        relations[0].SourceId, out DataItem part))
                    {
                        FillPropertyPathForEnd(protoItem, element);
                    }
                }
                else
                {
                    DataExtends.TryRemoveExtraStereotypes(SingleApp.Instance().CurrentWork,
                        protoItem,
                        CustomizationExtend.ToStereotypeId("NestedConnectorEnd"));
                }
            }

            // A bound reference mirrors the item it is bound to: it takes the source's type, and
            // its aggregation follows whether the source is a value or a part property.
            if (targetData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("BoundReference")))
            {
                _ = sourceData.TryGetDataProperty("type", out DataProperty type);
                SetDataProperty(targetData, "type", type?.Value);
                //自身修改
                if (sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueProperty")))
                {
                    // The third PropertyItem argument passed to the refresh is "0" for the value
                    // case and "1" for the part case.
                    targetData.TrySetDataPropertyValue("aggregation", "composite");
                    targetData.RefreshMapElement(MapRefreshFirstType.值域逻辑显示,
                        MapRefreshSecondType.None, new PropertyItem("", "", "0"));
                }
                else if (sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty")))
                {
                    targetData.TrySetDataPropertyValue("aggregation", "none");
                    targetData.RefreshMapElement(MapRefreshFirstType.值域逻辑显示,
                       MapRefreshSecondType.None, new PropertyItem("", "", "1"));
                }
                //绑定属性修改
                targetData.TrySetDataPropertyValue("boundEnd", protoItem.Id);
                if (protoItem.TryGetDataProperty("propertyPath", out DataProperty path)
                    && protoItem.TryGetDataProperty("role", out DataProperty role1))
                {
                    // Example: propertyPath "p1;p2;" and role "r" give bindingPath "p1;p2;r";
                    // TrimEnd keeps a trailing separator from doubling.
                    targetData.TrySetDataPropertyValue("bindingPath", path.Value.TrimEnd(';') + ";" + role1.Value);
                }
                //模型树结点显示修改
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetData);
            }
            // Runs whether or not the target is a bound reference, since the chosen end's role has
            // changed either way.
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { protoItem });
        }

        /// <summary>
        /// Builds a ";"-joined chain of item ids by walking from the element's shape outward
        /// through each AttachElem, and marks the end as nested when at least one id is found.
        /// </summary>
        private void FillPropertyPathForEnd(DataItem data, IElement ele)
        {
            List<string> paths = new List<string>();
            // The delegate is declared before it is assigned so the lambda can call itself for the
            // enclosing shape.
            Action<IShape> action = null;
            action = new Action<IShape>((IShape shape) =>
            {
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,
                    shape.AttachID, out List<DataRelation> relations))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                        relations[0].SourceId, out DataItem part))
                    {
                        // Inserting at the front puts the outermost container first; an element
                        // yielding b inside a shape yielding a produces "a;b".
                        paths.Insert(0, part.Id);
                    }
                    // Recursion goes on only while a relation was found for the current shape, so
                    // the walk stops at the first shape without one.
                    if (shape.AttachElem is IShape attachShape && !string.IsNullOrEmpty(attachShape.AttachID))
                    {
                        action(attachShape);
                    }
                }
            });
            if (ele is IShape topShape && !string.IsNullOrEmpty(topShape.AttachID))
            {
                action(topShape);
            }

            // With an empty chain nothing is written, so existing stereotype and path data stay as
            // they were.
            if (paths.Count > 0)
            {
                DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork,
                    data,
                    CustomizationExtend.ToStereotypeId("NestedConnectorEnd"));
                data.TrySetDataPropertyValue("propertyPath", string.Join(";", paths));
                if (ele is IPort port)
                {
                    // For a port, the last id, the one found for the element's own shape, is
                    // stored as partWithPort.
                    data.TrySetDataPropertyValue("partWithPort", paths.Last());
                }
            }
        }

        #endregion Element

        #region Property

        /// <summary>
        /// Returns null when the element has no item and no valid creation info is set, so callers
        /// must handle a missing item.
        /// </summary>
        private DataItem GetDataItemByElement(IElement ele)
        {
            if (ele.TryGetDataItem(out DataItem data))
            {
                return data;
            }
            if (CurrentCreatingInfo.IsValid())
            {
                // The new item takes the element's ID as its id, which ties it to the diagram
                // element.
                DataItem newData = DataExtends.CreateInstance(
                    SingleApp.Instance().CurrentWork,
                    CurrentCreatingInfo.Customization.Id,
                    ele.ID);
                if (CurrentCreatingInfo.AdditionalStereotypes?.Length > 0)
                {
                    DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork,
                        newData,
                        CurrentCreatingInfo.AdditionalStereotypes);
                }
                // Defaults are applied after the extra stereotypes are attached, so schema checks
                // in FillDefaultPropertyBy see the final item.
                FillDefaultPropertyBy(newData, CurrentCreatingInfo.ToolBarButton);
                return newData;
            }
            return null;
        }

        /// <summary>
        /// Chooses defaults from one of three sources: with no button, the project default entry
        /// for the item's inherent stereotype or metaclass; with UseDefaultPropertyValue, the
        /// project entry for the button's stereotype or metaclass; otherwise the button's own
        /// default values.
        /// </summary>
        private void FillDefaultPropertyBy(DataItem data, ToolBarButton toolBarButton)
        {
            //处理属性表属性赋值
            if (toolBarButton == null)
            {
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork,
                    data.SchemaId,
                    out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes))
                {
                    string defaultPropertyByKey = metaClass?.Id;
                    if (stereotypes?.Length > 0)
                    {
                        // The first stereotype takes precedence over the metaclass as the lookup
                        // key.
                        defaultPropertyByKey = stereotypes[0].Id;
                    }
                    DefaultModelPropertiesItem defaultModelPropertiesItem = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == defaultPropertyByKey);

                    if (defaultModelPropertiesItem != null)
                    {
                        foreach (ToolBarDefaultValue item in defaultModelPropertiesItem.ToolBarDefaultValue)
                        {
                            data.TrySetDataPropertyValueBy(item.PropertyId, item.DefaultValue);
                        }
                    }
                }
            }
            //处理创建按钮属性默认值
            else if (toolBarButton.UseDefaultPropertyValue)
            {
                string defaultPropertyByKey = toolBarButton.MetaClass;
                if (toolBarButton.Stereotypes?.Length > 0)
                {
                    defaultPropertyByKey = toolBarButton.Stereotypes[0];
                }
                DefaultModelPropertiesItem defaultModelPropertiesItem =
                    ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == defaultPropertyByKey);
                // A stereotype with no entry of its own falls back to the entry for the button's
                // metaclass.
                if (defaultModelPropertiesItem == null)
                {
                    defaultModelPropertiesItem =
                        ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == toolBarButton.MetaClass);
                }
                if (defaultModelPropertiesItem != null)
                {
                    foreach (ToolBarDefaultValue item in defaultModelPropertiesItem.ToolBarDefaultValue)
                    {
                        data.TrySetDataPropertyValueBy(item.PropertyId, item.DefaultValue);
                    }
                }
            }
            //处理创建按钮属性赋值
            else
            {
                foreach (ToolBarDefaultValue item in toolBarButton.ToolBarDefaultValues)
                {
                    data.TrySetDataPropertyValueBy(item.PropertyId, item.DefaultValue);
                }
            }

            // Applied last, so these values override any defaults set above for measurable
            // elements.
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("MeasurableElement")))
            {
                data.TrySetDataPropertyValue("isComposite", "true");
                data.TrySetDataPropertyValue("aggregation", "composite");
            }
        }

        /// <summary>
        /// Writes a property only if the item already has it and the value differs, then refreshes
        /// that row in the property panel.
        /// </summary>
        private void SetPropertyCommand(DataItem dataItem, string propertyName, string newValue)
        {
            string oldValue = null;
            if (dataItem.TryGetDataProperty(propertyName, out DataProperty property))
            {
                oldValue = property.Value;
            }
            if (property == null || oldValue == newValue) return;

            // Writes through the property's SchemaId rather than its name, the same key used to
            // refresh the panel row.
            dataItem.TrySetDataPropertyValueBy(property.SchemaId, newValue);

            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(property.SchemaId);
        }

        /// <summary>
        /// Turns a value item into one display string, choosing the property by its default value
        /// type; returns empty when the property service is unavailable and null when the chosen
        /// property is missing.
        /// </summary>
        private string GetValueBy(DataItem data)
        {
            //利用查重的结果规范化元素中的值
            string oldPropertyValue = string.Empty;
            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
            {
                switch (data.GetDefaultValueType())
                {
                    case "InstanceValue":
                        oldPropertyValue = dataPropertyAccess.GetDataPropertyBy(data, "instance")?.Value;
                        break;

                    case "OpaqueExpression":
                        oldPropertyValue = dataPropertyAccess.GetDataPropertyBy(data, "body")?.Value;
                        break;

                    case "TimeExpression":
                    case "Duration":
                        oldPropertyValue = dataPropertyAccess.GetDataPropertyBy(data, "expr")?.Value;
                        break;

                    case "DurationInterval":
                    case "Interval":
                    case "TimeInterval":
                        // The string is the "min" value, then ".." and the "max" value when that
                        // is not empty: min "1" and max "5" give "1..5", an empty max gives "1".
                        string max = dataPropertyAccess.GetDataPropertyBy(data, "min")?.Value;
                        string min = dataPropertyAccess.GetDataPropertyBy(data, "max")?.Value;
                        if (!string.IsNullOrEmpty(min))
                        {
                            min = ".." + min;
                        }
                        oldPropertyValue = max + min;
                        break;

                    case "Expression":
                        oldPropertyValue = dataPropertyAccess.GetDataPropertyBy(data, "symbol")?.Value;
                        break;

                    // No property is read here; the literal text stands for the null value.
                    case "LiteralNull":
                        oldPropertyValue = "null";
                        break;

                    default:
                        // Any other type reads its plain "value" property.
                        oldPropertyValue = dataPropertyAccess.GetDataPropertyBy(data, "value")?.Value;
                        break;
                }
            }
            return oldPropertyValue;
        }

        #endregion Property

        #region Content

        /// <summary>
        /// Only the first associated item is shown when the element has several.
        /// </summary>
        private void ContentShapeRefresh(IElement element)
        {
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                List<DataItem> item = dataItemAccess.GetAssociatedDataItemBySource(element.ID, string.Empty, string.Empty);
                if (item?.Count > 0)
                {
                    SetContentShape(element, item[0]);
                }
            }
        }

        private void SetContentShape(IElement element, DataItem data)
        {
            // The caption is the item's Value followed by a fixed suffix.
            CurrentCanvas.SetElementText(element, "", data.Value + "的内容");
            if (element is ContentShape contentShape)
            {
                List<DiagramGroup> diagramGroups = new List<DiagramGroup>();
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                {
                    // Diagrams are grouped by schema so each diagram kind becomes one group.
                    List<DataItem> diagramItems = dataItemAccess.GetAllDataItemsByGeneralSchemaId(data.Id,
                                                  CustomizationExtend.ToSchemaId("Diagram"));
                    // When no diagrams are found an empty array is still passed to SetData, which
                    // replaces the shape's previous groups.
                    if (diagramItems.Count > 0)
                    {
                        foreach (var items in diagramItems.GroupBy(o => o.SchemaId))
                        {
                            // Kinds with no custom diagram definition are skipped and their
                            // diagrams are not shown.
                            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork,
                                items.Key, out MetaDiagram metaDiagram))
                            {
                                List<DiagramItem> diagramItems1 = new List<DiagramItem>();
                                foreach (DataItem diagramItem in items)
                                {
                                    diagramItems1.Add(new DiagramItem(items.Key, diagramItem.Id,
                                        diagramItem.SchemaId, diagramItem.Value));
                                }
                                diagramGroups.Add(new DiagramGroup(items.Key, metaDiagram.Caption, diagramItems1.ToArray()));
                            }
                        }
                    }
                    //进行赋值操作
                    contentShape.SetData(diagramGroups.ToArray());
                }
            }
        }

        #endregion Content
    }
}
