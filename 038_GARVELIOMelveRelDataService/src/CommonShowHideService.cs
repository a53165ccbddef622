/*
 * Shows and hides port elements and relationship lines on the current diagram, based on the data
 * model of the current work. DisplayAllPorts collects a data item's owned and inherited children
 * and keeps the Port or Pin items not yet shown next to the shape. It resolves each one's map type
 * through GetMapTypeBySchemaId, refreshes the shape, then sets direction arrows on the ports.
 * HideAllPorts removes a shape's attached port elements. DisplayRelations runs in four stages:
 * lines to data the current item points at, lines from data pointing at it, lines from owned child
 * data, and lines to the owner's relation targets. It filters candidates through GetVaildAttachId
 * and IsMeetConnectorRule, then post-processes each new line with SpecialProcessByDisplayRelation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Extend;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using Avalonia;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// Apart from the cached instance, the class holds no state; every method reads SingleApp's
    /// current work and the current diagram at the moment it is called.
    /// </summary>
    public class CommonShowHideService
    {
       /// <summary>
       /// Single shared instance, created on the first call to Instance() and returned unchanged
       /// afterwards.
       /// </summary>
       private static CommonShowHideService _showHideService;
        /// <summary>
        /// Lazily creates the instance on the first call; each later call returns the same object.
        /// </summary>
        public static CommonShowHideService Instance()
        {
            if (_showHideService == null)
            {
                _showHideService = new CommonShowHideService();
            }
            return _showHideService;
        }
        /// <summary>
        ///  显示所有端口
        /// </summary>
        /// <param name="shape"></param>
       public void DisplayAllPorts(IShape shape, string dataId)
        {
            // A null shape returns with no change. dataId names the data item whose children are
            // the candidate ports; it is used as given and not compared with the shape's own data
            // item.
            if (shape == null)
            {
                return;
            }
            ///获取有没有对应的端口图素
            List<DataItem> dataitems;
            ElementItem item;
            // Both lookups must succeed, so a data item with no owned children shows nothing, even
            // if it has inherited children. The inherited ones are only appended inside this
            // branch.
            if(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataId, out dataitems)
                && shape.TryGetElementItem(out item))
            {
                ///获取当前父数据的继承数据
                if(DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess access))
                {
                    // Inherited children are appended to the list returned by the owner lookup. If
                    // the data item access service is not available, only the owned children are
                    // considered.
                    dataitems.AddRange(access.GetInheritedDataItemsByGeneralization(dataId));
                } 
                // The shape's attached elements are used below to skip candidates whose data
                // already points at one of them, meaning an element for that port is already on
                // the shape.
                List<IShape> attachMaps= shape.GetAttachElement();
                ///创建端口
                List<PropertyItem> propertyItems= new List<PropertyItem>();
                // Only Port-derived items are collected here because only they get direction
                // arrows; Pin-derived items are shown but receive no arrow.
                List<DataItem> ports = new List<DataItem>();
                foreach (DataItem dataItem in dataitems)
                {
                    ///判断当前端口是否已与当前父数据连接
                    if(attachMaps.Count>0 && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id,out List<DataRelation> relations))
                    {
                        if(relations.Exists(o=> attachMaps.Exists(a=> a.ID == o.TargetId)))
                        {
                            continue;
                        }
                    }
                    // Children that derive from neither Port nor Pin are ignored entirely.
                    if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")) || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin")))
                    {
                        // No data item is passed, so the resolved type depends only on the schema.
                        // If nothing resolves, the item is still added with an empty TypeID.
                        string typeId = GetMapTypeBySchemaId(dataItem.SchemaId);
                        // Each entry carries the data id, its value and a caption built against
                        // the shape's element item.
                        propertyItems.Add(new PropertyItem(dataItem.Id,dataItem.Value,dataItem.GetCaptionOfMapElement(item))
                        {
                            TypeID = typeId
                        });
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                        {
                            ports.Add(dataItem);
                        }
                    }
                }
                ///创建端口
                if (propertyItems.Count > 0)
                {
                    // All new ports go to the shape in one refresh, and only when at least one
                    // candidate passed the filters.
                    shape.RefreshMapElement(MapRefreshFirstType.AttachedElement, MapRefreshSecondType.Visible, propertyItems.ToArray());
                }
                ///处理箭头
                if (ports.Count > 0)
                {
                    // A port's arrow comes from its own "direction" property when that property
                    // exists; only when it is missing does the code fall back to the direction of
                    // its Block type.
                    foreach (DataItem dataItem in ports)
                    {
                        // The property access service is requested per port; if it is unavailable,
                        // that port gets no arrow.
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                        {
                            DataProperty directionData = propertyAccess.GetDataPropertyBy(dataItem, "direction");
                            if (directionData != null)
                            {
                                // A direction property that exists but is empty gives no arrow and
                                // does not fall back to the type.
                                if (!string.IsNullOrEmpty(directionData.Value))
                                {
                                    // A port whose "isConjugated" property parses as true has "in"
                                    // and "out" swapped; "inout" and any other value pass through
                                    // unchanged. Example: "in" plus "True" becomes "out", which
                                    // ConvertToByDirection maps to 2.
                                    string direct = directionData.Value;
                                    ///是否配对
                                    if (dataItem.TryGetDataProperty("isConjugated",out DataProperty isConjugated) 
                                        && bool.TryParse(isConjugated.Value,out bool conjugated) && conjugated)
                                    {
                                        if (direct == "in")
                                        {
                                            direct = "out";
                                        }
                                        else if (direct == "out")
                                        {
                                            direct = "in";
                                        }
                                    }
                                    // The arrow is refreshed on the data item's element, with the
                                    // numeric direction code passed as a string.
                                    dataItem.RefreshMapElement(MapRefreshFirstType.MapDirection, MapRefreshSecondType.Visible,
                                       new PropertyItem("", "", ConvertToByDirection(direct).ToString()));
                                }
                            }
                            else
                            {
                                // The fallback needs a "type" property whose value is the id of an
                                // existing data item with a schema generalized from Block.
                                if(dataItem.TryGetDataProperty("type",out DataProperty typeProperty) 
                                    && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value,out DataItem type) &&
                                    type.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block")))
                                {
                                    // The direction is derived from the type; the conjugation swap
                                    // below uses the same rule as the own-property branch.
                                    string typeDirection = propertyAccess.GetPortDirectionByType(type.Id);
                                    string direct = typeDirection;
                                    ///是否配对
                                    if (dataItem.TryGetDataProperty("isConjugated", out DataProperty isConjugated)
                                        && bool.TryParse(isConjugated.Value, out bool conjugated) && conjugated)
                                    {
                                        if (typeDirection == "in")
                                        {
                                            direct = "out";
                                        }
                                        else if (typeDirection == "out")
                                        {
                                            direct = "in";
                                        }
                                    }
                                    // Here emptiness is checked after the swap, so an empty type
                                    // direction leaves the port without an arrow.
                                    if(!string.IsNullOrEmpty(direct))
                                    {
                                         dataItem.RefreshMapElement(MapRefreshFirstType.MapDirection, MapRefreshSecondType.Visible,
                                       new PropertyItem("", "", ConvertToByDirection(direct).ToString()));
                                    }
                                    
                                }
                            }
                           
                        }
                    }
                }
            }
        }
         ///转化
        private int ConvertToByDirection(string direct)
        {
            // Maps "in" to 1, "out" to 2 and "inout" to 3. Any other string, including null,
            // matches no case and falls through to 0.
            switch (direct)
            {
                case "in":
                    return 1;
                case "out":
                    return 2;
                case "inout":
                    return 3;
            }
            return 0;
        }
        /// <summary>
        /// Resolves a diagram map type id for a schema id, trying sources in order: toolbar buttons
        /// of the current custom diagram, the symbol style of the customization target, the map
        /// template mapping cache, and the symbol style of the inherited meta class. The first hit
        /// wins.
        /// </summary>
        private string GetMapTypeBySchemaId(string schemaId,DataItem dataItem=null)
        {
            // Every lookup depends on the current map set's schema resolving to a custom diagram;
            // otherwise the method returns an empty string immediately.
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork,
                   GlobalInterfaceController.Instance().DiagramOperate.GetCurrentMapSet().SchemaId, out MetaDiagram diagram))
            {
                DiagramObject diagramObj = diagram as DiagramObject;
                // The toolbar and style lookups run only when the schema has a customization item;
                // only its first CustomizationTarget entry is compared.
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, schemaId, out CustomizationItem custom))
                {
                    ///特殊处理伪状态
                    foreach (ToolBarGroup group in diagramObj.ToolBarConfiguration.ToolBarGroups)
                    {
                        foreach (ToolBarButton button in group.ToolBarButtons)
                        {
                            // A button without stereotypes matches on its MetaClass; a button with
                            // stereotypes matches when its list contains the target.
                            if (button.Stereotypes == null)
                            {
                                if (custom.CustomizationTarget[0] != button.MetaClass)
                                {

                                }
                                else
                                {
                                    ///区分入口和入口点,10000 表示入口
                                    if (button.MapType == "10000")
                                    {
                                        // The "10000" button is returned only when schema data is
                                        // found for the data item's id; otherwise the scan moves
                                        // on to the next button.
                                        if (!SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(dataItem?.Id, out SchemaDataItem metaclass))
                                        {
                                           continue;
                                        }
                                        ///区分当前数据是不是入口，入口不存在父级
                                        return button.MapType;
                                    }
                                    else if(button.MapType=="998")
                                    {

                                    }
                                    else
                                    {
                                        // For a Pseudostate button, the data item must hold the
                                        // property named in the button's default values, with a
                                        // value equal to that default. Otherwise the scan
                                        // continues, so several Pseudostate buttons are tested in
                                        // toolbar order.
                                        if (button.MetaClass == CustomizationExtend.ToStereotypeId("Pseudostate"))
                                        {
                                            ///如果构造型是伪状态，特殊对待
                                            ToolBarDefaultValue defaultValue = button.ToolBarDefaultValues.Find(o => o.PropertyId == "acbfe9c9-7f0d-4ec9-c306-4e58a7c52ceb");
                                            DataProperty datapropety = null;
                                            if (defaultValue != null
                                                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, defaultValue.PropertyId, out datapropety))
                                            {
                                                if (defaultValue.DefaultValue == datapropety?.Value)
                                                {
                                                    return button.MapType;
                                                }
                                            }
                                            continue;
                                        }
                                        // Any other matching button returns at once, so the first
                                        // match in group and button order decides the type.
                                        return button.MapType;
                                    }

                                }
                            }
                            else
                            {
                                if (button.Stereotypes.Contains(custom.CustomizationTarget[0]))
                                {
                                    return button.MapType;
                                }

                            }
                        }
                    }
                    // Reached when no toolbar button matched; it uses the symbol style whose Id
                    // equals the customization target.
                    SymbolStylesItem styleItem = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == custom.CustomizationTarget[0]);
                    if (styleItem != null)
                    {
                        return styleItem.MapTemplate.MapType;
                    }
                }
                ///继续找使用扩展的数据
                if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(schemaId,out string typeId))
                {
                    return typeId;
                }
                ///找继承的元类型
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] steroTypes) && metaClass != null)
                {
                    SymbolStylesItem symbol = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == metaClass.Id);
                    if (symbol != null)
                    {
                        return symbol.MapTemplate.MapType;
                    }
                }
            }

            // An empty result means no type was found. DisplayRelations skips the item;
            // DisplayAllPorts still adds it with an empty TypeID.
            return string.Empty;
        }

        /// <summary>
        /// 移除所有端口
        /// </summary>
        /// <param name="shape"></param>
        public void HideAllPorts(IShape shape)
        {
            // A null shape returns with no change.
            if (shape == null)
            {
                return;
            }
            // Only attached elements that are IPort are collected; other attached shapes stay.
            // Removal uses the current diagram, so the shape is expected to be on it.
            List<IElement> eles = new List<IElement>();
            foreach (IShape map in shape.GetAttachElement())
            {
                if (map is IPort)
                {
                    eles.Add(map);
                }
            }
            ///移除图素
            GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram()
                .RemoveElement(eles.ToArray());
        }
        /// <summary>
        /// 显示关联关系
        /// </summary>
        /// <param name="map"></param>
        public void DisplayRelations(IElement map)
        {
            
            // An element without a data item draws nothing. Otherwise four stages run in order:
            // outgoing related data, incoming related data, owned child data, and the owner's
            // relations.
            if (map.TryGetDataItem(out DataItem dataitem))
            {
                Diagram diagram = GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram();
                MapSetModel mapSetModel= GlobalInterfaceController.Instance().DiagramOperate.GetCurrentMapSet();
              
                // Snapshot of the element's lines taken once at the start. Lines created during
                // this call are not in it, so later duplicate checks rely on dataHasCreated for
                // those.
                List<ILine> existlines = map.GetLines();
                // Holds ids of related data that produced at least one line. It is checked at the
                // top of both passes, so data already drawn in the outgoing pass is skipped in the
                // incoming pass.
                List<string> dataHasCreated = new List<string>();
                ///与当前数据指向
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataitem.Id, out List<DataItem> sourceDataitems))
                {

                    // Each item here has the current data as its source; its TargetId names the
                    // data at the other end of the line.
                    foreach (DataItem data in sourceDataitems)
                    {
                        if (dataHasCreated.Contains(data.Id))
                        {
                            continue;
                        }
                        string attachFlag =string.Empty;
                        ///判断是不是attach类型，不再查看当前连接的图素是不是已显示,用于左右侧挂载的连接
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> ownrelations))
                        {
                            // With a "sourceAttach" attachedRef relation, the item is skipped when
                            // the first relation targeting this shape's attach parent has a source
                            // other than that relation's target. Only index 0 of that list is
                            // compared.
                            DataRelation ownerRelation = ownrelations.Find(o => o.RelationType == "attachedRef"
                            && o.Value == "sourceAttach");
                            if (ownerRelation != null)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((map as IShape)).AttachID, out List<DataRelation> ownersource)
                                    && ownersource[0].SourceId != ownerRelation.TargetId)
                                {
                                    continue;
                                }
                            }
                            ///目标数据
                            DataRelation targetRelation= ownrelations.Find(o => o.RelationType == "attachedRef"
                            && o.Value == "targetAttach");
                            // The "targetAttach" relation's target is kept in attachFlag. It later
                            // limits candidates to those whose attach parent is owned by that
                            // data.
                            if (targetRelation != null)
                            {
                                attachFlag = targetRelation.TargetId;
                            }
                        }


                        ///获取构造型，构造型默认为字符串
                        string shupTypeId = string.Empty;
                        // Line type choice: association classes get "10398", InstanceSpecification
                        // items with both ends set get "10656", and everything else is resolved
                        // from its schema.
                        if (SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(data))
                        {
                            shupTypeId = "10398";
                        }
                        else if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")))
                        {
                            ///实例关系直接创建关联关系
                            if(!string.IsNullOrEmpty(data.SourceId) && !string.IsNullOrEmpty(data.TargetId))
                            {
                                shupTypeId = "10656";///UnifiedLink
                            }
                            else
                            {
                                shupTypeId = GetMapTypeBySchemaId(data.SchemaId);
                            }
                        }
                        else
                        {
                            shupTypeId = GetMapTypeBySchemaId(data.SchemaId);
                        }
                        // The relations whose sources are this data point at line elements already
                        // bound to it. The return value is ignored; the null check further down
                        // covers a failed lookup.
                        SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> relationMaps);
                        // An unresolved line type skips just this item. Later items, incoming
                        // links and owner lines are still drawn.
                        if (string.IsNullOrEmpty(shupTypeId))
                        {
                            continue;
                        }
                        ///查看指向的数据是否已经显示图素
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out DataItem targetData))
                        {
                            // The element list is re-read for each related item, so elements
                            // created by earlier items are visible here.
                            List<IElement> elements = diagram.GetAllElement().ToList();
                            List<IElement> finds = new List<IElement>();
                            ///获取目标数据对应的图素
                            List<IElement> overDataElements = elements.FindAll(o => o.BusinessID == targetData.Id && o.TypeID == "");
                            if (overDataElements?.Count > 0)
                            {
                                finds.AddRange(overDataElements);
                            }
                            ///获取目标数据的继承数据图素
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(targetData.Id, out List<DataRelation> generallizations))
                            {
                                foreach (DataRelation relation in generallizations)
                                {
                                    IElement find = elements.Find(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID));
                                    if (find != null)
                                    {
                                        finds.Add(find);
                                    }
                                }
                            }
                            foreach (IElement targetMap in finds)
                            {
                                // Shape-to-shape filter: when both have a TypeID, neither is a
                                // port, this shape has an effective attach parent and attachFlag
                                // is set, the candidate is skipped if their effective parents
                                // differ.
                                if ((map as IShape) is IShape ownShape && map.TypeID != "")
                                {
                                    if (targetMap is IShape targetShape && targetMap.TypeID != "")
                                    {
                                        string sourceOwnerId = GetVaildAttachId(ownShape.AttachID);
                                        string destOwnerId = GetVaildAttachId(targetShape.AttachID);
                                        if (!string.IsNullOrEmpty(sourceOwnerId) && !string.IsNullOrEmpty(attachFlag)
                                        && sourceOwnerId != destOwnerId
                                        && !(ownShape is IPort)
                                        && !(targetShape is IPort))
                                        {
                                            continue;
                                        }
                                    }

                                }
                                ///如果是挂在左右的图素，左右挂载父数据与指向不一致则不显示
                                if (!string.IsNullOrEmpty(attachFlag) && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget((targetMap as IShape).AttachID, out List<DataRelation> sources) && attachFlag != sources[0].SourceId)
                                {
                                    continue;
                                }
                                 ///查看连接关系是否已创建--元素类型、source、target和他们的属性
                                List<ILine> lines = existlines.FindAll(o => o.GetSourceElement()?.ID == map.ID && o.GetTargetElement()?.ID == targetMap.ID && o.TypeID == shupTypeId);
                                if (lines.Count > 0 && relationMaps!=null)
                                {
                                    
                                    if(lines.Exists(o=> relationMaps.Exists(a=> a.TargetId== o.ID)))
                                    {
                                       continue;
                                    }
                                }
                                // Connector data must also pass IsMeetConnectorRule, with this
                                // element as the source side.
                                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                                {
                                    ///特殊判断
                                    if (!IsMeetConnectorRule(data, map, targetMap))
                                    {
                                        continue;
                                    }
                                }
                                //创建所有的连接关系
                                IElement[] lineEles = diagram.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), data.Value, data.Value,
                            shupTypeId, map.ID, targetMap.ID));
                                // An empty result means no line was created; the data is not
                                // recorded and the next candidate is still tried.
                                if (lineEles.Length > 0)
                                {
                                    ///记录已创建的关联
                                    dataHasCreated.Add(data.Id);
                                    foreach (IElement ele in lineEles)
                                    {
                                        // Only returned elements with a non-empty TypeID get a
                                        // relation from the data to the element under the package
                                        // owning the current map set, and then special processing.
                                        if (!string.IsNullOrEmpty(ele.TypeID))
                                        {
                                            ///关联关系放在当前图的工程上
                                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(mapSetModel.Id, out BusinessModel package))
                                            {
                                                DataRelation pakcageRelation = new DataRelation();
                                                pakcageRelation.SourceId = data.Id;
                                                pakcageRelation.TargetId = ele.ID;
                                                SingleApp.Instance().CurrentWork.AddNew(package.Id, pakcageRelation);
                                            }
                                            SpecialProcessByDisplayRelation(ele, data);
                                        }
                                    }
                                    ///连接线显示需要修改数据
                                    data.ModifyElementItem();
                                    ///需要刷新连接线上的错误
                                    SeverityKind level = default;
                                    if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(data.Id, out level))
                                    {
                                        // The validation marker goes only on the first returned
                                        // element, using the severity's integer value plus one.
                                        // Example: a severity whose integer value is 0 is sent as
                                        // "1".
                                        lineEles[0].RefreshMapElement(MapRefreshFirstType.validationResult, MapRefreshSecondType.Visible,
                                            new PropertyItem("", "", ((int)level+1).ToString()));
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                ///指向当前数据
                List<DataItem> targetDataitems = null;
                // The incoming pass mirrors the outgoing one with roles swapped. The other end is
                // data.SourceId, lines run from the candidate to this element, and "targetAttach"
                // gates while "sourceAttach" sets attachFlag.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataitem.Id, out targetDataitems))
                {
                    foreach (DataItem data in targetDataitems)
                    {
                        // Data already drawn in the outgoing pass is skipped here, so an item
                        // found by both lookups gets lines only once across the passes.
                        if (dataHasCreated.Contains(data.Id))
                        {
                            continue;
                        }
                        string attachFlag = string.Empty;
                        ///判断是不是attach类型，不再查看当前连接的图素是不是已显示,用于左右侧挂载的连接
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> ownrelations))
                        {
                            // With the roles reversed, the gating relation is "targetAttach" and
                            // is compared against this shape's attach parent.
                            DataRelation ownerRelation = ownrelations.Find(o => o.RelationType == "attachedRef"
                            && o.Value == "targetAttach");
                            if (ownerRelation!=null)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((map as IShape)).AttachID, out List<DataRelation> ownersource)
                                    && ownersource[0].SourceId != ownerRelation.TargetId)
                                {
                                    continue;
                                }
                            }
                            ///目标数据
                            DataRelation targetRelation = ownrelations.Find(o => o.RelationType == "attachedRef"
                            && o.Value == "sourceAttach");
                            // The "sourceAttach" relation's target becomes attachFlag, limiting
                            // candidates on the source side.
                            if (targetRelation != null)
                            {
                                attachFlag = targetRelation.TargetId;
                            }
                        }


                        ///获取构造型，构造型默认为字符串
                        string shupTypeId = string.Empty;
                        // Uses the same type choice as the outgoing pass.
                        if (SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(data))
                        {
                            shupTypeId = "10398";
                        }
                        else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")))
                        {
                            ///实例关系直接创建关联关系
                            if (!string.IsNullOrEmpty(data.SourceId) && !string.IsNullOrEmpty(data.TargetId))
                            {
                                shupTypeId = "10656";///UnifiedLink
                            }
                            else
                            {
                                shupTypeId = GetMapTypeBySchemaId(data.SchemaId);
                            }
                        }
                        else
                        {
                            shupTypeId = GetMapTypeBySchemaId(data.SchemaId);
                        }
                        // Same bound-line lookup as the outgoing pass; a failed lookup is handled
                        // by the null check below.
                        SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> relationMaps);
                        if (string.IsNullOrEmpty(shupTypeId))
                        {
                            // As in the outgoing pass, an unresolved type skips just this item.
                            continue;
                        }
                        ///查看指向的数据是否已经显示图素
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out DataItem targetData))
                        {
                            List<IElement> elements = diagram.GetAllElement().ToList();
                            List<IElement> finds = new List<IElement>();
                            ///获取目标数据对应的图素
                            List<IElement> overDataElements = elements.FindAll(o => o.BusinessID == targetData.Id && o.TypeID == "");
                            if (overDataElements?.Count > 0)
                            {
                                finds.AddRange(overDataElements);
                            }
                            ///获取目标数据的继承数据图素
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(targetData.Id, out List<DataRelation> generallizations))
                            {
                                foreach (DataRelation relation in generallizations)
                                {
                                    // FirstOrDefault with this predicate returns the same element
                                    // that Find does in the outgoing pass.
                                    IElement find = elements.FirstOrDefault(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID));
                                    if (find != null)
                                    {
                                        finds.Add(find);
                                    }
                                }
                            }
                            foreach (IElement sourceMap in finds)
                            {
                                // Unlike the outgoing filter, this one does not require attachFlag
                                // or a non-empty parent. Any difference in effective parents
                                // between two non-port shapes with a TypeID skips the candidate,
                                // including an empty parent against a non-empty one.
                                if ((map as IShape) is IShape ownShape && map.TypeID != "")
                                {
                                    if (sourceMap is IShape sourceShape && sourceMap.TypeID != "")
                                    {
                                        string sourceOwnerId = GetVaildAttachId(sourceShape.AttachID);
                                        string destOwnerId = GetVaildAttachId(ownShape.AttachID);
                                        if ( sourceOwnerId != destOwnerId
                                        && !(ownShape is IPort)
                                        && !(sourceShape is IPort))
                                        {
                                            continue;
                                        }
                                    }

                                }
                                ///如果是挂在左右的图素，左右挂载父数据与指向不一致则不显示
                                if (!string.IsNullOrEmpty(attachFlag) && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget((sourceMap as IShape).AttachID, out List<DataRelation> sources) && attachFlag != sources[0].SourceId)
                                {
                                    continue;
                                }
                                ///查看连接关系是否已创建--元素类型、source、target和他们的属性
                                List<ILine> lines = existlines.FindAll(o => o.GetSourceElement()?.ID == sourceMap.ID && o.GetTargetElement()?.ID == map.ID && o.TypeID == shupTypeId);
                                if (lines.Count > 0 && relationMaps != null)
                                {

                                    if (lines.Exists(o => relationMaps.Exists(a => a.TargetId == o.ID)))
                                    {
                                        continue;
                                    }
                                }
                                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                                {
                                    ///特殊判断
                                    if (!IsMeetConnectorRule(data, sourceMap, map))
                                    {
                                        continue;
                                    }
                                }
                                //创建所有的连接关系
                                IElement[] lineEles = diagram.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), data.Value, data.Value,
                            shupTypeId, sourceMap.ID, map.ID));
                                // The same recording, package relation, special processing and
                                // validation refresh as the outgoing pass apply to incoming lines.
                                if (lineEles.Length > 0)
                                {
                                    ///记录已创建的关联
                                    dataHasCreated.Add(data.Id);
                                    foreach (IElement ele in lineEles)
                                    {
                                        if (!string.IsNullOrEmpty(ele.TypeID))
                                        {
                                            ///关联关系放在当前图的工程上
                                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(mapSetModel.Id, out BusinessModel package))
                                            {
                                                DataRelation pakcageRelation = new DataRelation();
                                                pakcageRelation.SourceId = data.Id;
                                                pakcageRelation.TargetId = ele.ID;
                                                SingleApp.Instance().CurrentWork.AddNew(package.Id, pakcageRelation);
                                            }
                                            SpecialProcessByDisplayRelation(ele, data);
                                        }
                                    }
                                    ///连接线显示需要修改数据
                                    data.ModifyElementItem();
                                    ///需要刷新连接线上的错误
                                    SeverityKind level = default;
                                    if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(data.Id, out level))
                                    {
                                        lineEles[0].RefreshMapElement(MapRefreshFirstType.validationResult, MapRefreshSecondType.Visible,
                                            new PropertyItem("", "", ((int)level + 1).ToString()));
                                    }

                                }
                            }
                        }
                    }
                }
                ///处理连接线
                List<DataItem> lineDatas;
                // Third stage: for each owned child, every source relation whose target is a
                // diagram element with a TypeID and a BaseTypeID other than "7" becomes the source
                // of a "10629" line to this element.
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataitem.Id, out lineDatas))
                {
                    foreach (DataItem data in lineDatas)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> relations))
                        {
                            foreach (DataRelation relation in relations)
                            {
                                IElement sourceMap = diagram.GetAllElement().FirstOrDefault(o => o.ID == relation.TargetId
                                && !string.IsNullOrEmpty(o.TypeID) && o.BaseTypeID != "7");
                                if (sourceMap != null)
                                {
                                    // Skipped when the snapshot already holds a "10629" line from
                                    // that element to this one.
                                    if (!existlines.Exists(o => o.GetSourceElement().ID == sourceMap.ID && o.GetTargetElement()?.ID == map.ID && o.TypeID == "10629"))
                                    {
                                        ///线条父类型也是父线条
                                        if (map is IShape ownShape)
                                        {
                                            if (sourceMap is IShape sourceShape)
                                            {
                                                // Two shapes with different attach ids get no line;
                                                // if either element is not a shape, this check does
                                                // not apply.
                                                if ((ownShape).AttachID != (sourceShape).AttachID)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        ///线条父类型也是父线条
                                        diagram.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), "", "",
            "10629", sourceMap.ID, map.ID));
                                    }
                                }
                            }
                        }
                    }
                }
                ///链接线的父级
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataitem.OwnerId,out DataItem owner)
                    && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(owner.Id, out List<DataRelation> ownerRelations))
                {
                    foreach (DataRelation relation in ownerRelations)
                    {
                        IElement targetMap = diagram.GetAllElement().FirstOrDefault(o => o.ID == relation.TargetId 
                        && !string.IsNullOrEmpty(o.TypeID) && o.BaseTypeID != "7");
                        if (targetMap != null)
                        {
                            // The duplicate check is reversed to match the direction of the line
                            // created below.
                            if (!existlines.Exists(o => o.GetSourceElement().ID == map.ID && o.GetTargetElement()?.ID == targetMap.ID && o.TypeID == "10629"))
                            {
                                ///线条父类型也是父线条
                                if (map is IShape ownShape)
                                {
                                    if (targetMap is IShape sourceShape)
                                    {
                                        // Again, two shapes with different attach ids get no line.
                                        if ((ownShape).AttachID != (sourceShape).AttachID)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                ///线条父类型也是父线条
                                diagram.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), "", "",
    "10629", map.ID, targetMap.ID));
                            }
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// 判断连接线的端口是否符合要求
        /// </summary>
        /// <returns></returns>
        private bool IsMeetConnectorRule(DataItem lineData, IElement souceMap, IElement targetMap)
        {
            // Without the data item access service the rule fails and the connector is not drawn.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess access))
            {
                // Exactly two ConnectorEnd children are required; any other count rejects the
                // connector.
                List<DataItem> ends=access.GetChildDataItemsByGeneralSchemaId(lineData.Id, CustomizationExtend.ToSchemaId("ConnectorEnd"), false, false);
                if (ends.Count!=2)
                {
                    return false;
                }
                // The first end with a "propertyPath" is the anchor, and the other end is tested
                // against it. If the first end has a path that fails both orientations, the second
                // end is not tried as anchor and the result is false.
                if (ends[0].TryGetDataProperty("propertyPath", out DataProperty pathProperty))
                {
                    ///查看两个端口的指向关系
                    if (pathProperty.Value.IsGuids(out List<string> guids) && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out List<DataRelation> relations))
                    {
                        // Both orientations are tried, so a connector drawn from either end's
                        // element is accepted.
                        if (IsMeetOtherEnd(relations, ends[1], souceMap, targetMap))
                        {
                            return true;
                        }
                        else if (IsMeetOtherEnd(relations, ends[1], targetMap, souceMap))
                        {
                            return true;
                        }
                    }
                }
                else if (ends[1].TryGetDataProperty("propertyPath", out pathProperty))
                {
                    ///查看两个端口的指向关系
                    if (pathProperty.Value.IsGuids(out List<string> guids) && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out List<DataRelation> relations))
                    {
                        if (IsMeetOtherEnd(relations, ends[0], souceMap, targetMap))
                        {
                            return true;
                        }
                        else if (IsMeetOtherEnd(relations, ends[0], targetMap, souceMap))
                        {
                            return true;
                        }
                    }
                }
                ///如果都没有设置关联关系则显示
                else
                {
                    // When neither end has a property path, there is no constraint and the
                    // connector is shown.
                    return true;
                }

                
            }
            return false;
        }

        /// <summary>
        /// Checks that the anchor's relations point at sourceMap's attach parent and that the other
        /// end fits targetMap.
        /// </summary>
        private bool IsMeetOtherEnd(List<DataRelation> relations, DataItem end, IElement sourceMap, IElement targetMap)
        {
            // Text elements are never valid connector ends.
            if (sourceMap is ITextMeta || targetMap is ITextMeta)
            {
                return false;
            }
            // The anchor must relate to the attach parent of sourceMap; the cast assumes sourceMap
            // is a shape.
            if (relations.Exists(o => o.TargetId == (sourceMap as IShape).AttachID))
            {
                // With its own path, the other end's last GUID must have a relation targeting
                // targetMap's attach parent.
                if (end.TryGetDataProperty("propertyPath", out DataProperty pathProperty))
                {
                    ///查看两个端口的指向关系
                    if (pathProperty.Value.IsGuids(out List<string> guids) && SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(guids.Last(), out List<DataRelation> endRelations))
                    {
                        if (endRelations.Exists(o => o.TargetId == (targetMap as IShape).AttachID))
                        {
                            return true;
                        }
                    }
                }
                ///如果自身就是图形
                else
                {
                    // Without a path, a target with no attach parent passes. Otherwise it passes
                    // when the source's attach parent element has the same attach id as the
                    // target, that is, the target sits beside the source's parent.
                    if (string.IsNullOrEmpty((targetMap as IShape).AttachID))
                    {
                        return true;
                    }
                    IElement ownerElement= GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram()
                        .GetElement((sourceMap as IShape).AttachID);
                    if(ownerElement!=null && (ownerElement as IShape).AttachID==(targetMap as IShape).AttachID)
                    {
                        return true;
                    }
                }
            }
            ///左右挂载的连接符，不需要也找
            else if ((sourceMap as IShape).AttachID == "Canvas")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Normalizes an attach id for parent comparison: null or empty gives empty. An element
        /// found on the current diagram with BaseTypeID "Canvas" or "112" also gives empty; any
        /// other found element gives its ID; an id with no element is returned unchanged. Example:
        /// two shapes whose parents both have BaseTypeID "112" compare equal as empty.
        /// </summary>
        private string GetVaildAttachId(string oldAttachId)
        {
            if(string.IsNullOrEmpty(oldAttachId))
            {
                return string.Empty;
            }
            IElement parent = GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram().GetElement(oldAttachId);
            if(parent!=null)
            {
               if(parent.BaseTypeID == "Canvas"|| parent.BaseTypeID == "112")
                {
                    return string.Empty;
                }
                else
                {
                    return parent.ID;
                }
            }
            return oldAttachId;
        }

        /// <summary>
        /// 针对一些特殊的连接线的数据需要特殊处理
        /// </summary>
        /// <param name="lineEle"></param>
        private void SpecialProcessByDisplayRelation(IElement lineEle,DataItem association)
        {
            // Lines get association clean-up and an information flow refresh; shapes get
            // compartments and, for Class data, a map type and attribute rows.
            if (lineEle is ILine line)
            {
                // The result of GetService is ignored here; the access object is used only in the
                // association branch.
                DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess access);
                ///IM关系的线条和端口连接
                if (association.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association")) || SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(association))
                {
                    IElement sourceEle = line.GetSourceElement();
                    IElement destEle = line.GetTargetElement();
                    if (sourceEle != null && destEle != null)
                    {
                        // For non-negative associations, the first "lineStart" createRef item is
                        // removed from the target element's property lines.
                        if (!association.IsNegative())
                        {
                            List<DataItem> dests = access.GetAssociatedDataItemBySource(association.Id, "createRef", "lineStart");
                            if (dests != null && dests.Count > 0)
                            {
                                destEle.RefreshMapElement(MapRefreshFirstType.PropertyLines,
                                dests[0].SchemaId.ToMapRefreshSecondType(), new PropertyItem(dests[0].Id, OperType.MapDelete));
                            }
                        }
                        // The "lineEnd" item is removed from the source element whether or not the
                        // association is negative; only the first item is used.
                        IElement refreshMap = sourceEle;
                        ///MelveRel 里面是判别大小
                        List<DataItem> sources = access.GetAssociatedDataItemBySource(association.Id, "createRef", "lineEnd");
                        if (sources != null && sources.Count > 0)
                        {
                            refreshMap.RefreshMapElement(MapRefreshFirstType.PropertyLines,
                            sources[0].SchemaId.ToMapRefreshSecondType(), new PropertyItem(sources[0].Id, OperType.MapDelete));
                        }
                    }
                }
                ///更新聚合类型
                association.RefreshInformationFlow();
            }
            ///属性关系
            else if(lineEle is IShape shape)
            {
                // Compartment visibility is set from the shape's own data item before any Class
                // handling.
                SetCompartments(shape);
                if(association.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                {
                    if(CustomizationExtend.TryGetInherentMetaClassAndStereotype(
                        SingleApp.Instance().CurrentWork,association.SchemaId,out SchemaDataItem metaClass,out SchemaDataItem[] steros))
                    {
                        // The first stereotype's symbol style sets the map type. Without
                        // stereotypes, the Class stereotype's style is used. A missing style
                        // leaves the map type unchanged.
                        if (steros?.Length > 0)
                        {
                            SymbolStylesItem symbol = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == steros[0].Id);
                            if(symbol!=null)
                            {
                                shape.RefreshMapElement(MapRefreshFirstType.MapType, MapRefreshSecondType.Visible,
                                new PropertyItem("", "", symbol.MapTemplate.MapType));
                            }   
                        }
                        else
                        {
                            SymbolStylesItem symbol = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == CustomizationExtend.ToStereotypeId("Class"));
                            if (symbol != null)
                            {
                                shape.RefreshMapElement(MapRefreshFirstType.MapType, MapRefreshSecondType.Visible,
                                new PropertyItem("", "", symbol.MapTemplate.MapType));
                            }
                        }
                    }
                    
                    ///特殊处理类的属性，添加属性
                    List<PropertyItem> items=new List<PropertyItem>();
                    // Each owned child becomes an attribute row captioned through
                    // GetCaptionOfAttachText; the refresh is sent only when at least one row
                    // exists.
                    if(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(association.Id, out List<DataItem> properties))
                    {
                        foreach(DataItem item in properties)
                        {
                            items.Add(new PropertyItem(item.Id, item.Value, item.GetCaptionOfAttachText("")));
                        }
                        if (items.Count > 0)
                        {
                            shape.RefreshMapElement(MapRefreshFirstType.PropertyLines, MapRefreshSecondType.PropertyA, items.ToArray());
                        }
                    }
                }
               
            }
        }

        /// <summary>
        /// An element without a data item is left unchanged.
        /// </summary>
        private void SetCompartments(IElement ele)
        {
            if (ele.TryGetDataItem(out DataItem dataitem))
            {
                foreach (CompartmentType type in CompartmentTypeDefinition.Instance().GetIteratorBy(dataitem.SchemaId))
                {
                    // Each compartment type defined for the schema sets its visibility. Type is
                    // cast to MapRefreshSecondType without validation, so it must hold a value of
                    // that enum.
                    ele.SetCompartmentVisibility((MapRefreshSecondType)type.Type, type.Expand);
                }
            }
        }
    }
}
