/*
 * Completes a newly created connector: it adds a source and a target connector-end child whose
 * "role" names the element each end attaches to, and it adjusts boundary references, aggregation
 * and line style. When a connector is drawn with a tool button,
 * SpecialProcessingAfterToolbuttonCreation can open a context menu whose "new port" command
 * creates a port, copies the source port's type onto it, sets it as conjugated and refreshes its
 * direction. In both that path and the direct one, SpecialProcessing computes each end's nested
 * property path through GetPropertyPathOfEnd and can move the connector under a shared part's
 * type. All lookups and writes go through SingleApp.Instance().CurrentWork, and the tree is
 * refreshed after each change.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// Only the two override hooks are public; every other member is a private helper reached from
    /// SpecialProcessingAfterToolbuttonCreation.
    /// </summary>
    public class ConnectorCreation : RelationalDataCreation
    {
        /// <summary>
        /// 协作创建之后的特殊处理
        /// </summary>
        /// <param name="data"></param>
        public override void SpecialProcessingAfterCreation(DataItem data)
        {
            // Both endpoints must resolve to data items in the current work; if either is missing,
            // no connector ends are created at all.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.SourceId, out DataItem sourceData) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.TargetId, out DataItem targetData))
            {
                // Both ends are created with the connector's id. The first becomes the source end
                // and the second the target end, and each one is checked for null on its own.
                DataItem sourceEnd = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "ConnectorEnd".ToSchemaId(), data.Id, null);
                DataItem targetEnd = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "ConnectorEnd".ToSchemaId(), data.Id, null);
                DataItem dataItem = null;//用于给部件端口连接线用的，记录的是端口的数据
                DataItem boundReferenceItem = null;//用于记录边界
                if (sourceEnd != null)
                {
                    AddNewData(sourceEnd, data.Id);
                    string source = data.SourceId;
                    // This repeats the source lookup made in the outer condition, so dataItem
                    // starts as the source item; the target only supplies it if the source branch
                    // clears it.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.SourceId, out DataItem sourceItem))
                    {
                        dataItem = sourceItem;
                    }
                    //生命线跨端口创建，需要角色属性指向“动态实例”
                    if ((sourceData.SchemaId).IsGeneralizationFrom("Lifeline".ToSchemaId()))
                    {
                        // For a lifeline, the role points at the "represents" value instead of the
                        // lifeline itself; if that property is absent, the role stays the lifeline
                        // id.
                        if (sourceData.TryGetDataProperty("represents", out DataProperty represent))
                        {
                            source = represent.Value;
                        }
                    }
                    //如果创建的线的端点是边界和边界端口的特控处理
                    else if (sourceData.SchemaId.IsGeneralizationFrom("BoundReference".ToSchemaId()))
                    {
                        // A boundary end takes the opposite end's type and links "boundEnd" to the
                        // opposite connector end. It clears dataItem so that the target item
                        // becomes the port candidate, and it is renamed after the target's value
                        // plus "1": a target value "p" gives "p1".
                        targetData.TryGetDataProperty("type", out DataProperty targetType);
                        ExtendMethodService.TrySetDataPropertyValue(sourceData, "type", targetType?.Value);
                        ExtendMethodService.TrySetDataPropertyValue(sourceData, "boundEnd", targetEnd.Id);
                        boundReferenceItem = sourceData;
                        dataItem = null;
                        sourceData.Value = targetData.Value + "1";
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(sourceData);
                    }

                    // The role is written after the branches so that it can carry the substituted
                    // "represents" value.
                    ExtendMethodService.TrySetDataPropertyValue(sourceEnd, "role", source);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(sourceEnd, TreeOperate.LOCATION_ORIGINAL);
                }
                if (targetEnd != null)
                {
                    AddNewData(targetEnd, data.Id);
                    string target = data.TargetId;
                    // The target is only used as the port candidate when the source branch left
                    // dataItem empty, for example because the source was a boundary.
                    if (dataItem == null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.TargetId, out DataItem targetItem))
                    {
                        dataItem = targetItem;
                    }
                    if ((targetData.SchemaId).IsGeneralizationFrom("Lifeline".ToSchemaId()))
                    {
                        if (targetData.TryGetDataProperty("represents", out DataProperty represent))
                        {
                            target = represent.Value;
                        }
                    }
                    else if (targetData.SchemaId.IsGeneralizationFrom("BoundReference".ToSchemaId()))
                    {
                        // This mirrors the source-side boundary handling: the boundary takes the
                        // source's type, points "boundEnd" at the source end and is named after
                        // the source value plus "1".
                        sourceData.TryGetDataProperty("type", out DataProperty sourceType);
                        ExtendMethodService.TrySetDataPropertyValue(targetData, "type", sourceType?.Value);
                        ExtendMethodService.TrySetDataPropertyValue(targetData, "boundEnd", sourceEnd.Id);
                        boundReferenceItem = targetData;
                        targetData.Value = sourceData.Value + "1";
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetData);
                    }

                    ExtendMethodService.TrySetDataPropertyValue(targetEnd, "role", target);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(targetEnd, TreeOperate.LOCATION_ORIGINAL);
                    // 创建边界链接的链接线，更新聚合属性
                    if (boundReferenceItem != null && dataItem != null)
                    {
                        // This only runs when one end is a boundary and the other end's item is
                        // known. A ValueProperty makes the boundary "composite" with line style
                        // "0", and a PartProperty makes it "none" with style "1"; any other schema
                        // leaves both unchanged.
                        if (dataItem.SchemaId.IsGeneralizationFrom("ValueProperty".ToSchemaId()))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(boundReferenceItem, "aggregation", "composite");
                            ExtendMethodService.RefreshMapElement(boundReferenceItem, MapRefreshFirstType.THREE_LINE_COLOR, MapRefreshSecondType.LINE_STYLE, new[] { new PropertyItem("", "", "0") });
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId()))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(boundReferenceItem, "aggregation", "none");
                            ExtendMethodService.RefreshMapElement(boundReferenceItem, MapRefreshFirstType.THREE_LINE_COLOR, MapRefreshSecondType.LINE_STYLE, new[] { new PropertyItem("", "", "1") });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 跨图创建/修改
        /// </summary>
        /// <param name="data"></param>
        /// <param name="line"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target)
        {
            // Both diagram elements must carry data items; otherwise neither the menu nor
            // SpecialProcessing runs.
            if (source.TryGetDataItem(out DataItem sourceData) && target.TryGetDataItem(out DataItem targetData))
            {
                //端口可重用信息处理
                if (sourceData.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()) && targetData.SchemaId.IsGeneralizationFrom("Property".ToSchemaId())
                    && DataAccessService.GetProxy().GetService(out ICustomizationAccess customAccess) && customAccess.GetBindingElementType(targetData.SchemaId).Count > 0)
                {
                    // The menu is only considered for a Port source and a Property target with
                    // binding element types. A target that is itself a Port additionally needs
                    // attached IPort shapes, while any other Property target opens the menu
                    // directly.
                    if (targetData.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
                    {
                        if (target is IShape && (target as IShape).GetAttachElement<global::MelveRel.DiagramMap.Core.Interface.IPort>().Count > 0)
                        {
                            CreateMenu(data, line, source, target, sourceData, targetData);
                        }
                    }
                    else
                    {
                        CreateMenu(data, line, source, target, sourceData, targetData);
                    }
                }
                // This runs whether or not a menu opened; if the user later picks "new port", the
                // menu command runs it again with the new line ends.
                SpecialProcessing(data, line, source, target);
            }
        }

        /// <summary>
        /// 菜单创建
        /// </summary>
        /// <param name="data"></param>
        /// <param name="line"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="sourceData"></param>
        /// <param name="targetData"></param>
        private void CreateMenu(DataItem data, IElement line, IElement source, IElement target, DataItem sourceData, DataItem targetData)
        {
            // The first menu item is only a caption: "None" unless the target is a port, in which
            // case it shows the port's node caption.
            string name = "None";
            if (targetData.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
            {
                name = targetData.GetCaptionOfNode();
            }
            ContextMenu menu = new ContextMenu();
            MenuItem caption = new MenuItem() { Header = name };
            // The empty command keeps the caption item enabled without doing anything when
            // clicked.
            caption.Command = ReactiveCommand.Create(() => { });
            menu.Items.Add(caption);
            MenuItem createPort = new MenuItem() { Header = "新建端口" };
            // This body runs only when the user picks the item, which happens after CreateMenu has
            // already returned.
            createPort.Command = ReactiveCommand.Create(() =>
            {
                ((Diagram)line.Diagram).CreateEndPointPort(line as ILine, "", source.TypeID);
                // The ends are read back from the line after the port is created instead of
                // reusing the original source and target arguments.
                var newSource = (line as ILine).GetSourceElement();
                var newTarget = (line as ILine).GetTargetElement();
                // The new target port receives the source's "type" and isConjugated "true", so
                // RefreshPortDirection will swap in and out for it.
                if (newTarget != null && newTarget.TryGetDataItem(out DataItem newTargetItem) && sourceData.TryGetDataProperty("type", out DataProperty type))
                {
                    ExtendMethodService.TrySetDataPropertyValue(newTargetItem, "type", type.Value);
                    ExtendMethodService.TrySetDataPropertyValue(newTargetItem, "isConjugated", "true");
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(newTargetItem);
                    RefreshPortDirection(newTargetItem, newTarget, type.Value);
                }
                // Path processing is repeated only when both new ends exist.
                if (newSource != null && newTarget != null)
                {
                    SpecialProcessing(data, line, newSource, newTarget);
                }
            });
            menu.Items.Add(createPort);
            // The menu is anchored to the target's diagram at the pointer position.
            menu.PlacementTarget = (Diagram)target.Diagram;
            menu.Placement = PlacementMode.Pointer;
            menu.Open((Diagram)target.Diagram);
        }

        /// <summary>
        /// 两个部件之间的端口数据处理
        /// </summary>
        /// <param name="data"></param>
        /// <param name="line"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void SpecialProcessing(DataItem data, IElement line, IElement source, IElement target)
        {
            //如果端口是部件端口的特殊处理
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> roleItems) && source.TryGetDataItem(out DataItem sourceEnd) && target.TryGetDataItem(out DataItem targetEnd))
            {
                DataItem boundReferenceItem = null;//用于记录边界
                // The source is checked first, so if both ends are boundaries, the source is the
                // one recorded.
                if ((sourceEnd.SchemaId).IsGeneralizationFrom("BoundReference".ToSchemaId()))
                {
                    boundReferenceItem = sourceEnd;
                }
                else if ((targetEnd.SchemaId).IsGeneralizationFrom("BoundReference".ToSchemaId()))
                {
                    boundReferenceItem = targetEnd;
                }
                // Only a connector with exactly two child items is handled; any other count falls
                // through to the name refresh at the end.
                if (roleItems.Count == 2)
                {
                    List<string> sourcePath = null;
                    List<string> targetPath = null;
                    DataItem dataItem = null;//用于给部件端口连接线用的，记录的是端口的数据
                    // Each role value is compared with both end items, so the child order does not
                    // have to match the line direction; the path is computed against whichever
                    // element the role names.
                    if (roleItems[0].TryGetDataProperty("role", out DataProperty sourceRoleItem))
                    {
                        dataItem = roleItems[0];
                        if (sourceRoleItem.Value == sourceEnd.Id)
                        {
                            sourcePath = GetPropertyPathOfEnd(roleItems[0], source);
                        }
                        else if (sourceRoleItem.Value == targetEnd.Id)
                        {
                            sourcePath = GetPropertyPathOfEnd(roleItems[0], target);
                        }
                        //为了处理边界链接线的特殊处理，不需要保存端口
                        if (boundReferenceItem != null && sourceRoleItem.Value == boundReferenceItem.Id)
                        {
                            // When the first role points at the boundary, dataItem is cleared so
                            // that the second role item becomes the candidate below.
                            dataItem = null;
                        }
                    }
                    if (roleItems[1].TryGetDataProperty("role", out DataProperty targetRoleItem))
                    {
                        if (dataItem == null)
                        {
                            dataItem = roleItems[1];
                        }
                        if (targetRoleItem.Value == sourceEnd.Id)
                        {
                            targetPath = GetPropertyPathOfEnd(roleItems[1], source);
                        }
                        else if (targetRoleItem.Value == targetEnd.Id)
                        {
                            targetPath = GetPropertyPathOfEnd(roleItems[1], target);
                        }
                    }
                    //将路径一致的端口数据设置为部件端口数据
                    if (sourcePath?.Count > 0 && targetPath?.Count > 0 && sourcePath.First() == targetPath.First())
                    {
                        // When both paths start with the same id, that id is stripped from both.
                        // If that part's "type" is a GUID, the connector is also moved under that
                        // type. Example: [A, P1] and [A, P2] become [P1] and [P2], with the
                        // connector owned by A's type. Only the first entry is compared.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sourcePath.First(), out DataItem part)
                            && part.TryGetDataProperty("type", out DataProperty type) && type.Value.IsGuid())
                        {
                            DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, data.Id, type.Value);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(data);
                        }
                        sourcePath.RemoveAt(0);
                        targetPath.RemoveAt(0);
                    }
                    // An empty or missing path leaves any existing "propertyPath" untouched
                    // instead of clearing it.
                    if (sourcePath?.Count > 0)
                    {
                        ExtendMethodService.TrySetDataPropertyValue(roleItems[0], "propertyPath", string.Join(";", sourcePath));
                    }
                    if (targetPath?.Count > 0)
                    {
                        ExtendMethodService.TrySetDataPropertyValue(roleItems[1], "propertyPath", string.Join(";", targetPath));
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(roleItems.ToArray());
                    //更新边界链接的端口信息
                    if (boundReferenceItem != null && dataItem != null)
                    {
                        // The binding path is the property path without a trailing ';', followed
                        // by ';' and the role id: path "A;B;" with role "R" gives "A;B;R".
                        if (dataItem.TryGetDataProperty("propertyPath", out DataProperty propertyPath) && dataItem.TryGetDataProperty("role", out DataProperty role))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(boundReferenceItem, "bindingPath", propertyPath.Value.TrimEnd(';') + ";" + role.Value);
                        }
                    }
                }
            }
            // This refresh always runs, even when the child items or end data could not be read.
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(data);
        }

        /// <summary>
        /// 返回两条关系的路径列表（path）属性
        /// 在start为port的时候，port.part就是最后的节点了
        /// </summary>
        /// <param name="data">关系数据，用于部件端口的特殊处理</param>
        /// <param name="ele"></param>
        /// <returns></returns>
        private List<string> GetPropertyPathOfEnd(DataItem data, IElement ele)
        {
            // Ids are prepended, so the list runs from the outermost container found to the
            // innermost.
            List<string> paths = new List<string>();
            Action<IShape> function = null;
            // For a shape, only the first relation targeting its AttachID is used, and its source
            // id is prepended. The walk then moves to the parent shape (AttachElem) while that
            // parent has an AttachID. It stops when no relation is found, but it continues past an
            // unresolved source item.
            function = (shape) =>
            {
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, shape.AttachID, out List<DataRelation> relations))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relations[0].SourceId, out DataItem item))
                    {
                        paths.Insert(0, item.Id);
                    }
                    IShape shap = shape.AttachElem as IShape;
                    if (shap != null && !string.IsNullOrEmpty(shap.AttachID))
                    {
                        function.Invoke(shap);
                    }
                }
            };
            // A non-shape element, or a shape without an AttachID, yields an empty list.
            if (ele is IShape port && !string.IsNullOrEmpty(port.AttachID))
            {
                function.Invoke(port);
            }
            if (paths.Count > 0)
            {
                // The nested-end stereotype is attached only when a path exists. "partWithPort" is
                // set to the innermost entry only when the element is a port shape.
                DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, data, "NestedConnectorEnd".ToStereotypeId());
                if (ele is global::MelveRel.DiagramMap.Core.Interface.IPort)
                {
                    ExtendMethodService.TrySetDataPropertyValue(data, "partWithPort", paths.Last());
                }
            }
            return paths;
        }

        /// <summary>
        /// 跨图创建、修改刷新端口方向
        /// 引用端口和全局端口 直接取端口类型的方向属性
        /// 部件端口是包含端口的部件的方向属性
        /// </summary>
        /// <param name="dataItem">数据</param>
        /// <param name="element">图元</param>
        /// <param name="typeId">端口类型</param>
        private void RefreshPortDirection(DataItem dataItem, IElement element, string typeId)
        {
            // Only Port (checked with the extra true argument), ProxyPort and FullPort items get a
            // direction; any other schema is left unchanged.
            if (dataItem.SchemaId.IsGeneralizationFrom("Port".ToSchemaId(), true)
                || dataItem.SchemaId.IsGeneralizationFrom("ProxyPort".ToSchemaId())
                || dataItem.SchemaId.IsGeneralizationFrom("FullPort".ToSchemaId()))
            {
                // If the type resolves but is not a Block, or the property access service is
                // unavailable, nothing changes. If the type does not resolve, the direction is
                // reset below.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeId, out DataItem targetItem))
                {
                    //引用端口
                    if (targetItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()) &&
                        DataAccessService.GetProxy().GetService(out IDataPropertyAccess access))
                    {
                        // The direction comes from the block type. A conjugated port swaps "in"
                        // and "out", while "inout" and other values stay as they are, and an
                        // unparsable isConjugated value leaves the direction unswapped.
                        string direction = access.GetPortDirectionByType(targetItem.Id);
                        if (dataItem.TryGetDataProperty("isConjugated", out DataProperty conjugate))
                        {
                            if (bool.TryParse(conjugate.Value, out bool isConjugate))
                            {
                                if (isConjugate)
                                {
                                    direction = direction switch
                                    {
                                        "in" => "out",
                                        "out" => "in",
                                        _ => direction,
                                    };
                                }
                            }
                        }
                        // The map takes the numeric code while the data keeps the text; a
                        // conjugated "in" becomes "out" and is drawn as 2.
                        ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.PROXY_PORT, MapRefreshSecondType.DIRECTION, new[] { new PropertyItem("", "", ConvertToByDirection(direction).ToString()) });
                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "direction", direction);
                    }
                }
                else
                {
                    // An unresolved type draws code 0 and stores an empty direction, the same code
                    // ConvertToByDirection gives an unknown value.
                    ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.PROXY_PORT, MapRefreshSecondType.DIRECTION, new[] { new PropertyItem("", "", "0") });
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "direction", "");
                }
            }
        }

        /// <summary>
        /// 方向转换
        /// </summary>
        /// <param name="direct"></param>
        /// <returns></returns>
        private int ConvertToByDirection(string direct)
        {
            // Any value other than the three known strings, including an empty one, maps to 0.
            return direct switch
            {
                //进
                "in" => 1,
                //出
                "out" => 2,
                //都可以
                "inout" => 3,
                //未定义
                _ => 0,
            };
        }
    }
}
