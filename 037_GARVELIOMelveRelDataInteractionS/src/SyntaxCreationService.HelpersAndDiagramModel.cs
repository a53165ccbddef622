/*
 * Turns the current work's model data into export structures for diagram interchange.
 * SetStereotypeNodes and ExportDataItemActiveHyperlink add stereotype-application nodes to the
 * shared stereotypeNodes list. Each node's profile name is chosen from the stereotype schema's
 * origin or from its owning items. ConvertToDiagram first resets the per-diagram fields (AllMaps,
 * the removal sets, MDExportElements, CurrentDiagramMD, MDLineEles) and builds the line elements.
 * It then fills the diagram frame and the canvas-level shapes, with FillMDOwnedView nesting
 * attached children recursively, and finally generates the remaining shapes. GenerateDiagramModel
 * converts every map set in the project, while GeneratePartialDiagramModel converts only the maps
 * under one package and its descendant business models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Xml;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using MelveRel.DiagramMap.GarleRen;
using Avalonia.Controls;
using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.DiagramMap.Core;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 设置自定义构造型
        /// </summary>
        /// <param name="data"></param>
        public void SetStereotypeNodes(DataItem data)
        {
            // Items whose schema generalizes from "Diagram" get no node here; GenerateDiagramModel
            // handles them through SetDiagramInfoStereotypeNode. An item that already has a node
            // with its Id as base_Id is skipped, so a second call for the same item adds nothing.
            if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram", default)))
            {
                return;
            }
            //过滤重复
            if (!stereotypeNodes.Exists(o => o.base_Id == data.Id))
            {//过滤同一个方法或者属性暂时这样处理，有构造型时排除掉Method和Property
                //技术栈构造型存在两条关系
                if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, data.Id,
                        out var baseMetaClass,out string eleType, out string actStereotypeId))
                {
                    //获取型的姓名
                    string metaClassName = string.Empty;
                    // eleType is a schema Id. metaClassName stays empty when eleType is empty or
                    // names no schema, and that empty name is passed into every node below.
                    if (!string.IsNullOrEmpty(eleType))
                    {
                        var metaClass = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == eleType);
                        if (metaClass is not null)
                        {
                            metaClassName = metaClass.Name;
                        }
                    }

                    // actStereotypeId may hold several Ids joined by ";". For example, "A;B"
                    // produces up to two nodes for the same element, one per Id that resolves.
                    if (actStereotypeId != null)
                    {
                        //存疑的构造型 然后在获取所有构造型
                        var actStereotypeIdArr = actStereotypeId.ToListBySplit(";");
                        if (actStereotypeIdArr != null)
                        {
                            foreach (var sterId in actStereotypeIdArr)
                            {
                                var stereotype = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == sterId);
                                if (stereotype is not null)
                                {
                                    // The schema's Origin picks the profile. OMG_SysML uses either
                                    // the additional-stereotypes profile or "sysml", UPDM_1 uses a
                                    // UAF profile, and every other origin is treated as a
                                    // user-defined stereotype.
                                    switch ((SchemaOrigin)stereotype.Origin)
                                    {
                                        case SchemaOrigin.OMG_SysML://sysml
                                            //SysML - additional stereotypes是指用于UAF模型的sysml图解类型，名称都需要加上UAF_additional前缀与原sysml构造型做区分
                                            if (extraStereotypes.Contains(stereotype.Name))
                                            {
                                                // Names listed in extraStereotypes get the
                                                // additional-stereotypes profile so they stay apart
                                                // from ordinary "sysml" nodes of the same name.
                                                stereotypeNodes.Add(CreateAdditionalStereotypeNode(data, "MD_Customization_for_SysML__additional_stereotypes", stereotype.Name, metaClassName ?? "", "",""));
                                            }
                                            else
                                            {
                                                stereotypeNodes.Add(CreateAdditionalStereotypeNode(data, "sysml", stereotype.Name, metaClassName ?? "", "", ""));
                                            }
                                            
                                            break;
                                        case SchemaOrigin.UPDM_1:
                                            // The profile depends on the element's metaclass:
                                            // "Package" maps to "UAF_Packages", anything else to
                                            // "UAF".
                                            var profile = metaClassName == "Package" ? "UAF_Packages" : "UAF";
                                            var stereotypeName = 
                                                stereotype.Name;
                                            // Spaces and then "&" become "_". For example,
                                            // "Capability & Config" becomes "Capability_&_Config"
                                            // and then "Capability___Config", with three
                                            // underscores.
                                            stereotypeName = stereotype.Name.Contains(" ")
                                                ? stereotype.Name.Replace(" ", "_") : stereotype.Name;
                                            if (stereotypeName.Contains("&"))
                                            {
                                                stereotypeName = stereotypeName.Replace("&", "_");
                                            }

                                            stereotypeNodes.Add(CreateAdditionalStereotypeNode(data, profile, stereotypeName, metaClassName ?? "", "", ""));
                                            break;
                                        default:
                                            //自定义构造型
                                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sterId,
                                                out var stereotypeData))
                                            {
                                                // The profile name defaults to
                                                // "Customization_stereotypes" and is replaced by the
                                                // owner's Value when the owner item exists. The
                                                // stereotype's own Value and Id are written into the
                                                // node.
                                                var customProfile = "Customization_stereotypes";
                                                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,stereotypeData.OwnerId,out var ownerItem))
                                                {
                                                    customProfile = ownerItem.Value;
                                                }
                                                // The result is the Value of the nearest owning
                                                // Profile, or an empty string when none is found. It
                                                // is passed as the last argument.
                                                var packageId = FindProfileNameByStereotypeData(stereotypeData);
                                                stereotypeNodes.Add(CreateAdditionalStereotypeNode(data, customProfile, stereotypeData.Value, metaClassName ?? "",
                                                    stereotypeData.Id,packageId));
                                            }
                                            break;

                                    }
                                }
                                else
                                {
                                    //自定义构造型
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sterId,
                                        out var stereotypeData))
                                    {
                                        // This branch handles an Id that is not a schema. It is
                                        // looked up as a model data item and handled exactly like
                                        // the default case above; if that lookup also fails, no
                                        // node is added.
                                        var profile = "Customization_stereotypes";
                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stereotypeData.OwnerId, out var ownerItem))
                                        {
                                            profile = ownerItem.Value;
                                        }
                                        var packageId = FindProfileNameByStereotypeData(stereotypeData);
                                        stereotypeNodes.Add(CreateAdditionalStereotypeNode(data, profile, stereotypeData.Value, metaClassName ?? "",
                                            stereotypeData.Id, packageId));
                                    }
                                }
                            }
                        }
                    }
                }
                
            }

        }
        /// <summary>
        /// Walks up the owner chain one level per recursive call until an owner's schema
        /// generalizes from "Profile", and returns that owner's Value. For a chain stereotype →
        /// package → profile "P", it returns "P". A missing owner at any level ends the walk with
        /// an empty string.
        /// </summary>
        private string FindProfileNameByStereotypeData(DataItem stereotypeData)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stereotypeData.OwnerId, out var owner))
            {
                if (owner.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Profile", default)))
                {
                    return owner.Value;
                }
                else
                {
                    return FindProfileNameByStereotypeData(owner);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据visibility属性值，获取VisibilityKind设置
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private VisibilityKind GetVisibilityKindBy(DataItem dataItem)
        {
            // Only "public", "protected" and "package" map to their own kinds. Any other value,
            // such as "internal", and a missing property both give private_.
            if (dataItem.TryGetDataProperty("visibility", out var visibility))
            {
                if (visibility.Value == "public")
                {
                    return VisibilityKind.public_;
                }
                else if (visibility.Value == "protected")
                {
                    return VisibilityKind.protected_;
                }
                else if (visibility.Value == "package")
                {
                    return VisibilityKind.package_;
                }
                return VisibilityKind.private_;
            }
            else
            {
                return VisibilityKind.private_;
            }
        }
        /// <summary>
        /// 根据direction属性值，获取ParameterDirectionKind设置
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private ParameterDirectionKind GetDirectionKind(DataItem dataItem)
        {
            // A missing property gives in_. A present value other than "in", "out" or "inout"
            // gives return_, so the result differs between an absent property and an unrecognised
            // one.
            if (dataItem.TryGetDataProperty("direction", out var direction))
            {
                if (direction.Value == "in")
                {
                    return ParameterDirectionKind.in_;
                }
                else if (direction.Value == "out")
                {
                    return ParameterDirectionKind.out_;
                }
                else if (direction.Value == "inout")
                {
                    return ParameterDirectionKind.inout;
                }
                return ParameterDirectionKind.return_;
            }
            else
            {
                return ParameterDirectionKind.in_;
            }
        }

        //根据模型树结构Dataitem关系获取子节点
        private bool TryGetChildDataItems(DataItem dataItem, string filterSchemaId, out List<DataItem> dataItems)
        {
            // The list is never null. The method returns true only when at least one owned child's
            // schema generalizes from filterSchemaId; children that don't match are left out.
            dataItems = new List<DataItem>();
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                    out var children))
            {
                foreach (DataItem child in children)
                {
                    if (child.SchemaId.IsGeneralizationFrom(filterSchemaId))
                    {
                        dataItems.Add(child);
                    }
                }
            }

            return dataItems.Count > 0;
        }
        private bool TryGetAssociatedDataItemBySource(DataItem dataItem, string dataRelationType,out List<DataItem> dataItems,string refMark="")
        {
            dataItems = new List<DataItem>();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItem.Id,
                    out var DataRelations))
            {
                foreach (DataRelation child in DataRelations)
                {
                    // An empty dataRelationType accepts every outgoing relation. Otherwise the
                    // RelationType must match, and when refMark is given, the relation's Value
                    // must also equal it. For example, type "X" with refMark "m" keeps only X
                    // relations whose Value is "m".
                    if (string.IsNullOrEmpty(dataRelationType) || (child.RelationType == dataRelationType&&string.IsNullOrEmpty(refMark))||(child.RelationType == dataRelationType && child.Value == refMark))
                    {
                        // Relations whose target Id does not resolve to a data item are dropped,
                        // so the count can be lower than the number of matching relations.
                        if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, child.TargetId,
                                   out var target))
                        {
                            dataItems.Add(target);
                        }
                    }
                }
            }

            return dataItems.Count > 0;
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on T. SetBaseAttribute
        /// copies the item's base information onto the new node before it is returned.
        /// </summary>
        private T CreateSimpleInstance<T>(DataItem item) where T : NamedElement
        {
            T node = (T)Activator.CreateInstance(typeof(T));
            if (node != null)
            {
                //节点必备信息的添加
                SetBaseAttribute(node, item);
                return node;
            }
            return null;
        }
        /// <summary>
        /// Unwraps wrapper objects whose type name starts with "TEMP" by following their public
        /// "Tag" property until a non-TEMP type is reached.
        /// </summary>
        private bool TryGetRealDataAndType(object obj, out object realData)
        {
            // realData is reassigned on each pass. An object that is not a TEMP wrapper returns
            // false, and so does a chain whose Tag ends in null.
            realData = null;
            if (obj != null)
            {
                var objType = obj.GetType();
                var current = obj;
                while (objType.Name.StartsWith("TEMP"))
                {
                    // 获取"TEMP16"中的"Tag"属性
                    var tag = objType.GetProperty("Tag", BindingFlags.Public | BindingFlags.Instance);
                    // 如果"Tag"属性存在并且不为null
                    realData = tag?.GetValue(current);
                    if (realData != null)
                    {
                        objType = realData.GetType();
                        current = realData;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return realData != null;
        }
        /// <summary>
        /// Adds a "HyperlinkOwner" node when the item has an "Active Hyperlink" property or the
        /// data access service returns hyperlink items for it.
        /// </summary>
        private void ExportDataItemActiveHyperlink(DataItem data)
        {
            DataProperty ActiveProperty = null;
            List<DataItem> HyperlinkItems = null;
            // When the IDataItemAccess service cannot be obtained, HyperlinkItems stays null. The
            // ?. checks below then treat the item as having no hyperlinks.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(
                out var dataService))
            {
                HyperlinkItems = dataService.GetHyperlinks(data.Id);
            }
            if (data.TryGetDataProperty("Active Hyperlink", out ActiveProperty) ||  HyperlinkItems?.Count>0)
            {
                AdditionalStereotypeNode node = new();
                node.nodeType = "HyperlinkOwner";
                node.base_Id = data.Id;
                // IsExportUmlStandard picks the profile prefix. The node Id is the element Id plus
                // "_application".
                node.Prefix = IsExportUmlStandard? "MelveRel_Profile": "MagicDraw_Profile";
                node.base_Type = "Element";
                node.id = data.Id + "_application";
                node.ChildrenDic = new Dictionary<string, List<string>>();
                node.PropertyDic = new Dictionary<string, string>();
                if (HyperlinkItems?.Count>0)
                {
                    //超链接文本
                    List<string> texts = new List<string>()
                    {
                    };
                    foreach (var item in HyperlinkItems)
                    {
                        // Only hyperlink items whose schema generalizes from StringTaggedValue and
                        // that have a "value" property contribute text. Others are skipped, so the
                        // text list can end up empty.
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StringTaggedValue", default)) && item.TryGetDataProperty("value",
                            out var valueItem))
                        {
                            texts.Add(valueItem.Value);
                        }
                    }
                    node.ChildrenDic["hyperlinkText"] = texts;
                }
                if(ActiveProperty is not null)
                {
                    // The active property's value is matched against the hyperlink item Ids.
                    var active = HyperlinkItems?.Find(o => o.Id == ActiveProperty.Value);
                    // With no match, the value itself is written as the active model and the text
                    // is marked "implied". With a match, the item's "value" is written to both
                    // hyperlinkModel and hyperlinkModelActive.
                    if (active is null)
                    {
                        node.PropertyDic["hyperlinkModelActive"] = ActiveProperty.Value;
                        node.PropertyDic["hyperlinkTextActive"] = "implied";
                    }
                    else
                    {
                        if (active.TryGetDataProperty("value", out var hyperlinkModel))
                        {
                            node.PropertyDic["hyperlinkModel"] = hyperlinkModel.Value;
                            node.PropertyDic["hyperlinkModelActive"] = hyperlinkModel.Value;
                        }
                    }
                }
                stereotypeNodes.Add(node);
            }
        }

        /// <summary>
        /// 一样的需要UI提供接口
        /// </summary>
        /// <param name="eleNode"></param>
        /// <returns></returns>
        private bool IsNotNullNodeElement(object eleNode)
        {
            // Returns true for any non-null object that is not a TEMP wrapper. A TEMP wrapper
            // counts as non-null only when its chain of Tag values reaches a non-TEMP object.
            // Unlike TryGetRealDataAndType, a plain object gives true here.
            bool res = eleNode != null;
            if (res)
            {
                var objType = eleNode.GetType();
                if (objType.Name.StartsWith("TEMP"))
                {
                    object oriObj = eleNode;
                    // 如果对象的类型名以"TEMP"开头
                    while (objType.Name.StartsWith("TEMP"))
                    {
                        // 获取"TEMP16"中的"Tag"属性
                        var tag = objType.GetProperty("Tag", BindingFlags.Public | BindingFlags.Instance);
                        // 如果"Tag"属性存在并且不为null
                        var realData = tag?.GetValue(oriObj);
                        if (realData != null)
                        {
                            objType = realData.GetType();
                            oriObj = realData;
                        }
                        else
                        {
                            res = false;
                            break;
                        }
                    }
                }
            }
            return res;
        }
        public List<Diagram> GenerateDiagramModel()
        {
            List<Diagram> diagramModel = new();
            // 遍历项目业务层数据
            foreach (var businessModel in SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values)
            {
                //业务层的地图==》MagicDraw图面
                foreach (var mapSet in businessModel.MapModels.Values)
                {
                    // Each map set is logged with its name and Id before conversion.
                    System.Console.WriteLine("导出图：" + mapSet.Value + "," + mapSet.Id);
                    // The diagram's stereotype node is added only when the map Id resolves to a
                    // data item. The diagram is converted and added either way.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mapSet.Id,
                        out var diagramData))
                    {
                        SetDiagramInfoStereotypeNode(diagramData);
                    }
                    diagramModel.Add(ConvertToDiagram(mapSet));
                }
            }
            return diagramModel;
        }
        public List<Diagram> GeneratePartialDiagramModel(string pkgId)
        {
            List<Diagram> lst = new List<Diagram>();
            // convert is first set to null so that the lambda can call itself through the
            // variable.
            Action<string> convert = null;
            convert = (ownerId) =>
            {
                // Each recursion level scans all business models for those owned by ownerId. Maps
                // are added depth-first: a business model's maps first, then those of its
                // descendants.
                foreach (var businessModel in SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values)
                {
                    if (businessModel.OwnerId == ownerId)
                    {
                        //业务层的地图(示意图、活动图等)
                        foreach (var mapSet in businessModel.MapModels.Values)
                        {
                            lst.Add(ConvertToDiagram(mapSet));
                        }
                        convert(businessModel.Id);
                    }
                }
            };
            // When pkgId is not a business model, the result is empty. Unlike
            // GenerateDiagramModel, this path adds no diagram stereotype nodes.
            if (DataExtends.TryGetBusinessModel(SingleApp.Instance().CurrentWork, pkgId, out var root))
            {
                //业务层的地图(示意图、活动图等)
                foreach (var mapSet in root.MapModels.Values)
                {
                    lst.Add(ConvertToDiagram(mapSet));
                }
                convert(pkgId);
            }
            return lst;
        }




        /// <summary>
        /// 导出需要的格式
        /// </summary>
        /// <param name="mapSet">要导出的图</param>
        /// <returns></returns>
        public Diagram ConvertToDiagram(MapSetModel mapSet)
        {
            Diagram diagram = new();
            // The previous diagram's element list is emptied before AllMaps is replaced with this
            // map set's elements.
            AllMaps?.Clear();
            var data = mapSet.ElementModels.Values.ToList();
            AllMaps = data;
            // The per-diagram sets are cleared so that state from an earlier conversion does not
            // leak into this diagram.
            RemoveSpeBaseType.Clear();
            RemoveSpeElementType.Clear();
            MDExportElements.Clear();
            CurrentDiagramMD = diagram;
            // Lines are built and stored in MDLineEles before the frame and the shapes are filled,
            // because both of those look lines up by their end Id.
            var lines = GenerateLineElements();
            MDLineEles = lines;
            FillDiagramInfoAndFrameElement(mapSet, diagram);

            GenerateShapeElements(diagram, lines);

            return diagram;
        }

        /// <summary>
        /// 生成嵌套元素 迭代
        /// </summary>
        /// <param name="map"></param>
        /// <param name="element"></param>
        private void FillMDOwnedView(ElementItem map, MDElement element, List<ElementItem> allMaps, List<MDLineElement> lines, string swimCellCenterLineId = "")
        {
            // Children are the elements whose AttachId equals this element's Id. An element with
            // an empty BaseType is treated as text; any other is treated as a shape.
            var children = allMaps.FindAll(o => o.AttachId == map.Id);
            if (children.Count > 0)
            {
                foreach (var item in children)
                {
                    if (string.IsNullOrEmpty(item.BaseType))
                    {
                        //文本
                        if (!item.ElementInfo.Contains("allowMove=\"False\""))
                        {
                            // Text is skipped when its ElementInfo contains allowMove="False" or
                            // when the converted text is empty.
                            var textCon = ConvertToText(item, element);
                            if (!string.IsNullOrEmpty(textCon.text))
                            {
                                element.mdOwnedViews.mdElement.Add(textCon);
                            }
                        }
                    }
                    else
                    {
                        //图形

                        var shape = ConvertToShape(item);
                        // For a parent BaseType of "112", the swim-cell center-line Id goes into
                        // verticalCenterline and a fresh Guid into horizontalCenterline. For "114"
                        // the two are reversed. Other parents set neither key.
                        if (map.BaseType == "112" || map.BaseType == "114")
                        {
                            //竖向
                            if (map.BaseType == "112")
                            {
                                //这个子元素所在泳道
                                shape.extProperties["verticalCenterline"] = swimCellCenterLineId;
                                shape.extProperties["horizontalCenterline"] = Guid.NewGuid().ToString();
                            }
                            //横向
                            if (map.BaseType == "114")
                            {
                                //这个子元素所在泳道
                                shape.extProperties["verticalCenterline"] = Guid.NewGuid().ToString();
                                shape.extProperties["horizontalCenterline"] = swimCellCenterLineId;
                            }
                        }


                        element.mdOwnedViews.mdElement.Add(shape);
                        // The recursion passes the same swimCellCenterLineId down. Lines whose
                        // second end is the child are then added beside the shape in the parent's
                        // owned views.
                        FillMDOwnedView(item, shape, allMaps, lines, swimCellCenterLineId);
                        var childLines = lines.FindAll(o => o.linkSecondEndID == item.Id);
                        element.mdOwnedViews.mdElement.AddRange(childLines);
                    }
                }
            }

        }

        /// <summary>
        /// 处理地图
        /// </summary>
        /// <param name="mapSet"></param>
        /// <param name="diagram"></param>
        private void FillDiagramInfoAndFrameElement(MapSetModel mapSet, Diagram diagram)
        {
            // The diagram's owner and context are both set to the map set's OwnerId.
            diagram.setXmiId(mapSet.Id);
            diagram.setName(mapSet.Value);
            diagram.setVisibility(GetVisibilityKindBy(mapSet));
            diagram.ownerOfDiagram = mapSet.OwnerId;
            diagram.context = mapSet.OwnerId;

            //通过配置读取图类型
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, mapSet.SchemaId,
                    out var mapMetadata))
            {
                // Diagram types are set only when custom diagram metadata exists for the schema;
                // otherwise they keep their defaults.
                diagram.umlType = mapMetadata.BaseType.ToString().SplitByCapital();
                diagram.type = ConvertDiagramTypeName(mapMetadata.Name);
            }

            //地图比较特殊，mdOwnedViews中放地图背景，然后出来活动图所有元素
            var mdBk = new MDShapeElement();
            // The frame is a DiagramFrame shape with a new Guid Id that points at the map set.
            // Canvas-level elements are nested inside it.
            mdBk.id = Guid.NewGuid().ToString();
            mdBk.elementID = mapSet.Id;
            mdBk.elementClass = "DiagramFrame";

            if (!string.IsNullOrEmpty(mapSet.MapSetInfo))
            {
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(mapSet.MapSetInfo);
                    XmlElement xe = xdoc.DocumentElement;
                    //坐标位置
                    if (xe != null)
                    {
                        // The location defaults to "5,5" when the attribute is missing. Geometry
                        // is written as "location,width,height", each part passed through
                        // CovertGeoData.
                        string point = "5,5";
                        if (xe.Attributes["location"] != null)
                        {
                            point = CovertGeoData(xe.Attributes["location"].Value);
                        }
                        //默认大小
                        string width = CovertGeoData(xe.Attributes["displayWidth"]?.Value);
                        string height = CovertGeoData(xe.Attributes["displayHeight"]?.Value);
                        mdBk.geometry = $"{point},{width},{height}";
                    }
                }
                catch (Exception e)
                {
                    // On a parse error the message is logged and the frame keeps no geometry, but
                    // it is still added to the diagram.
                    Console.WriteLine(diagram.name + ":" + e.Message);
                }
            }

            diagram.mdOwnedViews.mdElement.Add(mdBk);

            //有一部分元素直接挂在地图上EAttach="Canvas"
            var attachCanvas = mapSet.ElementModels.Values.Where(o => o.AttachId == "Canvas");
            // Elements attached directly to "Canvas" become children of the frame. Their
            // ElementInfo is parsed to read the border number.
            if (attachCanvas != null && attachCanvas.Count() > 0)
            {
                foreach (var item in attachCanvas)
                {
                    //先处理容器之外的元素lanePool
                    var shape = ConvertToShape(item);
                    //获取边框信息判断位置
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(item.ElementInfo);
                    XmlElement xe = xdoc.DocumentElement;
                    if (shape.extProperties == null)
                    {
                        shape.extProperties = new Dictionary<string, string>();
                    }
                    //添加边框用于区分是否是顶层泳池泳道
                    var borderNo = xe.Attributes?["borderNo"]?.Value;
                    // A non-empty borderNo is copied to extProperties["edge"].
                    if (!string.IsNullOrEmpty(borderNo))
                    {
                        shape.extProperties["edge"] = borderNo;
                    }


                    mdBk.mdOwnedViews.mdElement.Add(shape);
                    // No swim-cell center-line Id is passed at this level, so the default empty
                    // string is used. Lines ending at a canvas-level element go into the diagram's
                    // own owned views rather than into the frame's.
                    FillMDOwnedView(item, shape, AllMaps, MDLineEles);
                    var childLines = MDLineEles.FindAll(o => o.linkSecondEndID == item.Id);
                    if(childLines?.Count>0)
                    {
                        diagram.mdOwnedViews.mdElement.AddRange(childLines);
                    }
                }
            }
        }
    }
}
