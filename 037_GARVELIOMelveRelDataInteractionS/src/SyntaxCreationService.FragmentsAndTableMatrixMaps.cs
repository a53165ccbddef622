/*
 * Converts imported map items into MD view elements and builds diagram and stereotype records for
 * table, matrix and relational map data. ConvertToDurationConLine reads an item's XML ElementInfo
 * into a line with endpoints, a geometry string and an optional braced label.
 * FillCombinedFragmentElement, GetRegionSplitDatas, GetOperandElement and GetSplitElement turn a
 * fragment into operands and split lines: they find child items in AllMaps by AttachId and recurse
 * when a child is itself a fragment. GenerateTableMatrixMapModel walks the current work's model
 * items, adds one Diagram per new table, matrix or relational map to
 * ListExportTableMatrixRelationMaps, and adds AdditionalStereotypeNode entries to StereotypeNodes,
 * whose property maps come from GetStereotypeNodeProperty. The check on
 * ListExportTableMatrixRelationMaps IDs also gates the stereotype step, so an item already in that
 * list gets neither a second diagram nor a second stereotype node.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Builds a line view from a duration item. The declared return type is nullable, but a
        /// line object is always returned. If the XML or the label lookup throws, the exception is
        /// written to the console and the partly filled line is returned.
        /// </summary>
        private MDLineElement? ConvertToDurationConLine(ElementItem duration)
        {
            MDLineElement? line = new MDLineElement();
            line.id = duration.Id;
            if (duration.TryGetDataItem(out DataItem dataItem))
            {
                line.elementID = dataItem.Id;
                // elementClass is set only when the item has a data item and its schema resolves
                // to a non-null inherent meta class; otherwise it keeps its default.
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out SchemaDataItem? schemaClass, out SchemaDataItem[]? schemaStereotype) && schemaClass != null)
                {
                    line.elementClass = schemaClass.Name;
                }
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // ElementInfo must be well-formed XML. A parse failure skips everything below,
                // including the label lookup, and jumps to the catch.
                xmlDoc.LoadXml(duration.ElementInfo);
                XmlNode? root = xmlDoc.DocumentElement;
                if (root != null)
                {
                    string startId = string.Empty;
                    string endId = string.Empty;
                    string pointStr = string.Empty;
                    if (root.Attributes["start"] != null)
                    {
                        startId = root.Attributes["start"].Value;
                    }
                    if (root.Attributes["end"] != null)
                    {
                        endId = root.Attributes["end"].Value;
                    }
                    if (root.Attributes["points"] != null)
                    {
                        pointStr = root.Attributes["points"].Value;
                    }
                    // The geometry runs end to start: end id, then the two parts of "points" in
                    // reverse order, then start id. For example, start="A", end="B" and
                    // points="10,20;30,40" give "B;30,40;10,20;A;". Missing parts are left out,
                    // but the trailing ';' is always appended, so with no attributes the result is
                    // ";".
                    List<string> geometryValues = new List<string>();
                    if (!string.IsNullOrEmpty(endId))
                    {
                        geometryValues.Add(endId);
                    }
                    if (!string.IsNullOrEmpty(pointStr))
                    {
                        // Index [1] needs at least one ';' in the points value. A value without
                        // one throws here, which ends the whole XML block.
                        geometryValues.Add(pointStr.Split(';')[1]);
                        geometryValues.Add(pointStr.Split(';')[0]);
                    }
                    if (!string.IsNullOrEmpty(startId))
                    {
                        geometryValues.Add(startId);
                    }
                    line.geometry = string.Join(";", geometryValues) + ";";

                    // The source id goes into the second end and the target id into the first end,
                    // so the first end holds trgID.
                    if (root.Attributes["srcID"] != null)
                    {
                        line.linkSecondEndID = root.Attributes["srcID"].Value;
                    }
                    if (root.Attributes["trgID"] != null)
                    {
                        line.linkFirstEndID = root.Attributes["trgID"].Value;
                    }
                    // This fallback runs if either end is still empty. It then reads both endpoint
                    // nodes and can overwrite an end that srcID or trgID already set. An endpoint
                    // node without an attachID attribute throws and is caught below.
                    if (string.IsNullOrEmpty(line.linkSecondEndID) || string.IsNullOrEmpty(line.linkFirstEndID))
                    {
                        if (xmlDoc.SelectSingleNode("/element/sEndPoint") is XmlNode sEndPointNode)
                        {
                            line.linkSecondEndID = sEndPointNode.Attributes["attachID"].Value;
                        }
                        if (xmlDoc.SelectSingleNode("/element/eEndPoint") is XmlNode eEndPointNode)
                        {
                            line.linkFirstEndID = eEndPointNode.Attributes["attachID"].Value;
                        }
                    }
                }
                // Find returns the first map attached to this duration. A second attached item is
                // ignored.
                ElementItem? desText = AllMaps.Find(o => o.AttachId == duration.Id);
                if (desText != null)
                {
                    var text = ConvertToTimeConstraintText(desText);
                    // The converted label text is wrapped in braces, so "5..10" becomes "{5..10}".
                    // The label is linked to the line by its id through linkNameID.
                    text.text = "{" + text.text + "}";
                    line.nameVisible = true;
                    line.extProperties["linkNameID"] = text.id;
                    line.mdOwnedViews.mdElement.Add(text);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return line;
        }

        /// <summary>
        /// Builds the fragment shape, fills its operands and nested children, and only then adds it
        /// to the diagram.
        /// </summary>
        private void FillCombinedFragmentElement(ElementItem fragement, Diagram diagram)
        {
            MDShapeElement com = ConvertToShape(fragement);
            GetRegionSplitDatas(fragement, com);
            diagram.mdOwnedViews.mdElement.Add(com);
        }

        private void FillChildElmentOfRegion(ElementItem childEle, MDElement parentEle)
        {
            MDShapeElement shape = ConvertToShape(childEle);
            // Only children whose BaseType is "202" get their own operands built, through a
            // recursive call. Every other child is added as a plain shape. The shape is added to
            // the parent even when ConvertToShape returned null.
            if (shape != null && (childEle.BaseType == "202"))
            {
                GetRegionSplitDatas(childEle, shape);
            }
            parentEle.mdOwnedViews.mdElement.Add(shape);
        }

        private void GetRegionSplitDatas(ElementItem mainMap, MDElement comFragment)
        {
            // Only attached items with a non-null BaseType count as operands. Items with a null
            // BaseType, such as label items, are left out here.
            List<ElementItem> childMaps = AllMaps.FindAll(o => o.AttachId == mainMap.Id && o.BaseType != null);
            // With exactly one operand, its geometry is used as converted, with no split line and
            // no ±3 shift.
            if (childMaps?.Count == 1)
            {
                var childMap = childMaps[0];
                var interactionOperand = GetOperandElement(childMap, comFragment.geometry);

                List<ElementItem> children = AllMaps.FindAll(o => o.AttachId == interactionOperand.id && o.BaseType != null);
                if (children?.Count > 0)
                {
                    foreach (var item in children)
                    {
                        FillChildElmentOfRegion(item, interactionOperand);
                    }
                }
                comFragment.operands.mdElement.Add(interactionOperand);
            }
            else
            {
                int combinedFragmentWidth = comFragment.geometry.Split(',')[1].StringToInt();
                foreach (var item in childMaps)
                {
                    // The first operand is shifted up by 3 and every later one down by 3 (isAdd).
                    // Adjacent operands stay clear of the split line placed between them.
                    bool isAdd = childMaps.First().Id == item.Id ? false : true;
                    var interactionOperand = GetOperandElement(item, comFragment.geometry, true, isAdd);
                    List<ElementItem> children = AllMaps.FindAll(o => o.AttachId == interactionOperand.id && o.BaseType != null);
                    if (children?.Count > 0)
                    {
                        foreach (var childItem in children)
                        {
                            FillChildElmentOfRegion(childItem, interactionOperand);
                        }
                    }
                    comFragment.operands.mdElement.Add(interactionOperand);

                    // A split line is added after every operand except the last. Three operands
                    // therefore give the order operand, split, operand, split, operand.
                    if (childMaps.Last().Id != item.Id)
                    {
                        // nextItem is the source item of the following operand. Its Id becomes the
                        // split line's secondShapeID.
                        var nextItem = childMaps[childMaps.IndexOf(item) + 1];
                        var splitLine = GetSplitElement(comFragment, interactionOperand, nextItem);
                        comFragment.operands.mdElement.Add(splitLine);
                    }
                }
            }
        }

        /// <summary>
        /// Converts one operand item to a shape. When isSplit is set, its comma-separated geometry
        /// is rebuilt. Fields 0 and 2 come from the enclosing fragment's geometry, field 1 is the
        /// operand's own value shifted by ±3, and the last field is kept. For example, fragment
        /// "10,50,200,300", operand "12,60,190,80" and isAdd=true give "10,63,200,80". With
        /// isAdd=false, field 1 becomes 57.
        /// </summary>
        private MDShapeElement GetOperandElement(ElementItem operand, string mainGeo, bool isSplit = false, bool isAdd = false)
        {
            MDShapeElement operandShape = ConvertToShape(operand);
            try
            {
                if (isSplit)
                {
                    string[] mainValues = mainGeo.Split(',');
                    string[] geometryValues = operandShape.geometry.Split(',');
                    int width = geometryValues[1].StringToInt();
                    width = isAdd ? width + 3 : width - 3;
                    operandShape.geometry = $"{mainValues.First()},{width},{mainValues[2]},{geometryValues.Last()}";
                }
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(operand.ElementInfo);
                XmlNode? root = xmlDoc.DocumentElement;
                if (root != null)
                {
                    // If the item has a regionType attribute, the caption is not used and the
                    // operand text is always "[]". Otherwise the caption goes inside brackets, so
                    // "x > 0" becomes "[x > 0]".
                    var type = root.Attributes["regionType"]?.Value;
                    if (type != null)
                    {
                        string text = string.Empty;
                        operandShape.extProperties["text"] = "[" + text + "]";
                    }
                    else
                    {
                        string text = "[" + operand.Caption + "]";
                        operandShape.extProperties["text"] = text;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return operandShape;
        }

        /// <summary>
        /// Builds a split shape with a fresh GUID that links the current operand to the next one.
        /// Its field 1 is the current operand's field 1 plus its last field, and its last field is
        /// fixed at 6. Fields 0 and 2 are copied from the fragment. For example, operand
        /// "10,63,200,80" in fragment "10,50,200,300" gives "10,143,200,6".
        /// </summary>
        private MDShapeElement GetSplitElement(MDElement mainEle, MDElement currentEle, ElementItem nextEle)
        {
            MDShapeElement line = new MDShapeElement();
            line.id = Guid.NewGuid().ToString();
            line.elementClass = "Split";
            line.extProperties["type"] = "1";
            line.extProperties["lineStyle"] = "1";
            line.extProperties["firstShapeID"] = currentEle.id;
            line.extProperties["secondShapeID"] = nextEle.Id;
            try
            {
                int yp = currentEle.geometry.Split(',')[1].StringToInt() + currentEle.geometry.Split(',').Last().StringToInt();
                line.geometry = $"{mainEle.geometry.Split(',').First()},{yp},{mainEle.geometry.Split(',')[2]},6";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return line;
        }
        /// <summary>
        /// Returns the whole shared list, including diagrams added by earlier calls. It is not
        /// limited to the ones created in this call.
        /// </summary>
        public List<Diagram> GenerateTableMatrixMapModel()
        {
            var modelKey = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, modelKey, out List<DataItem> dataItems))
            {
                foreach (var data in dataItems)
                {
                    // Only Table, Matrix and RelationalMap items are exported here. Every other
                    // data type owned by the model is skipped.
                    if (data.GetDataType() == EnumDataType.Table || data.GetDataType() == EnumDataType.Matrix || data.GetDataType() == EnumDataType.RelationalMap)
                    {
                        // The XMI-id check stops a repeated call from adding a second diagram or
                        // second stereotype nodes for the same item.
                        if (!ListExportTableMatrixRelationMaps.Exists(o => o.getXmiId() == data.Id))
                        {
                            var diagram = CreateDiagramModeByDataItem(data);
                            ListExportTableMatrixRelationMaps.Add(diagram);
                            SetTableMatrixMapStereotypeNodes(data);
                            Console.WriteLine("已导出图表数据：" + data.Value + "/"+data.Id);
                        }
                    }
                }
            }

            return ListExportTableMatrixRelationMaps;
        }

        /// <summary>
        /// Owner and context are both set to the item's OwnerId. umlType and type stay unset when
        /// no custom meta diagram is found for the item's schema.
        /// </summary>
        public Diagram CreateDiagramModeByDataItem(DataItem dataItem)
        {
            Diagram diagram = new Diagram();
            diagram.setXmiId(dataItem.Id);
            diagram.setName(dataItem.Value);
            diagram.setVisibility(GetVisibilityKindBy(dataItem));
            diagram.ownerOfDiagram = dataItem.OwnerId;
            diagram.context = dataItem.OwnerId;
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out MetaDiagram? metaDiagram))
            {
                diagram.umlType = metaDiagram.BaseType.ToString().SplitByCapital();
                diagram.type = metaDiagram.Name;
            }
            return diagram;
        }

        /// <summary>
        /// Copies up to four properties into the node, renaming the keys with underscores.
        /// Properties that are absent leave their keys out. Existing keys with the same names are
        /// overwritten, and a null item leaves the node unchanged.
        /// </summary>
        private void SetDiagramInfo(DataItem tableData, AdditionalStereotypeNode additionalStereotype)
        {
            if (tableData != null)
            {
                if (tableData.TryGetDataProperty("Creation date",out DataProperty createDate))
                {
                    additionalStereotype.PropertyDic["Creation_date"] = createDate.Value;
                }
                if (tableData.TryGetDataProperty("Modification date", out DataProperty modificationDate))
                {
                    additionalStereotype.PropertyDic["Modification_date"] = modificationDate.Value;
                }
                if (tableData.TryGetDataProperty("Author", out DataProperty author))
                {
                    additionalStereotype.PropertyDic["Author"] = author.Value;
                }
                if (tableData.TryGetDataProperty("Last modified by", out DataProperty lastModifyBy))
                {
                    additionalStereotype.PropertyDic["Last_modified_by"] = lastModifyBy.Value;
                }
            }
        }

        /// <summary>
        /// nodeType has its spaces replaced with underscores. The property and child builders still
        /// receive the original nodetype, with spaces.
        /// </summary>
        private AdditionalStereotypeNode CreateTableMatrixMapAdditionalStereotypeNode(DataItem dataItem, string prefix, string nodetype, string basetype)
        {
            AdditionalStereotypeNode additionalStereotypeNode = new AdditionalStereotypeNode
            {
                Prefix = prefix,
                nodeType = nodetype.Replace(" ", "_"),
                id = Guid.NewGuid().ToString(),
                base_Id = dataItem.Id,
                base_Type = basetype,
                PropertyDic = GetStereotypeNodeProperty(dataItem, nodetype),
                ChildrenDic = GetStereotypeNodeChildProperty(dataItem, nodetype)
            };
            return additionalStereotypeNode;
        }

        public void SetTableMatrixMapStereotypeNodes(DataItem data)
        {
            // No nodes are added when the schema has no inherent meta class. Otherwise each
            // recognised stereotype adds exactly one node, and the meta class name becomes its
            // base_Type.
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, data.SchemaId, out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes) && metaClass != null)
            {
                foreach (SchemaDataItem stereotype in stereotypes)
                {
                    switch (stereotype.Name.ToString())
                    {
                        case "DiagramInfo":
                        case "DiagramTable":
                        case "RelationMap":
                            {
                                // DiagramInfo, DiagramTable and RelationMap use a prefix chosen by
                                // IsExportUmlStandard. DependencyMatrix and MatrixFilter always
                                // use "Dependency_Matrix_Profile".
                                string prefix = IsExportUmlStandard ? "MelveRel_Profile" : "MagicDraw_Profile";
                                var tableMatrixAdditionalStereotypeNode = CreateTableMatrixMapAdditionalStereotypeNode(data, prefix, stereotype.Name.ToString(), metaClass.Name.ToString()); if (stereotype.Name.ToString() == "DiagramInfo")
                                {
                                    SetDiagramInfo(data, tableMatrixAdditionalStereotypeNode);
                                }
                                StereotypeNodes.Add(tableMatrixAdditionalStereotypeNode);
                            }
                            break;
                        case "DependencyMatrix":
                        case "MatrixFilter":
                            {
                                var tableMatrixAdditionalStereotypeNode = CreateTableMatrixMapAdditionalStereotypeNode(data, "Dependency_Matrix_Profile", stereotype.Name.ToString(), metaClass.Name.ToString());
                                StereotypeNodes.Add(tableMatrixAdditionalStereotypeNode);
                            }
                            break;
                        default:
                            continue;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Builds a DiagramInfo node directly instead of from the schema's stereotypes. base_Type
        /// is fixed to "Diagram" and ChildrenDic is not set. It reads the same four properties as
        /// SetDiagramInfo.
        /// </summary>
        private void SetDiagramInfoStereotypeNode(DataItem data)
        {
            if (data != null)
            {
                AdditionalStereotypeNode additionalStereotypeNode = new AdditionalStereotypeNode();
                additionalStereotypeNode.Prefix = IsExportUmlStandard ? "MelveRel_Profile" : "MagicDraw_Profile";
                additionalStereotypeNode.nodeType = "DiagramInfo";
                additionalStereotypeNode.id = Guid.NewGuid().ToString();
                additionalStereotypeNode.base_Id = data.Id;
                additionalStereotypeNode.base_Type = "Diagram";
                additionalStereotypeNode.PropertyDic = new Dictionary<string, string>();
                if (data.TryGetDataProperty("Creation date", out DataProperty createDate))
                {
                    additionalStereotypeNode.PropertyDic["Creation_date"] = createDate.Value;
                }
                if (data.TryGetDataProperty("Author", out DataProperty author))
                {
                    additionalStereotypeNode.PropertyDic["Author"] = author.Value;
                }
                if (data.TryGetDataProperty("Last modified by", out DataProperty lastModifyBy))
                {
                    additionalStereotypeNode.PropertyDic["Last_modified_by"] = lastModifyBy.Value;
                }
                if (data.TryGetDataProperty("Modification date", out DataProperty modificationDate))
                {
                    additionalStereotypeNode.PropertyDic["Modification_date"] = modificationDate.Value;
                }
                StereotypeNodes.Add(additionalStereotypeNode);
            }
        }

        /// <summary>
        /// Builds the stereotype's property map from the item's data properties. Each name in the
        /// type's property list is looked up, and a found value has ';' replaced by a space, so
        /// "a;b;c" becomes "a b c". Its key is renamed through the matching lookup dictionary. If
        /// two names map to the same key, the later one wins. DiagramInfo, TraceabilityMatrix,
        /// AuditReport and any other type give an empty map.
        /// </summary>
        private Dictionary<string, string> GetStereotypeNodeProperty(DataItem data, string nodeType)
        {
            Dictionary<string, string> nodeProperty = new Dictionary<string, string>();
            if (nodeType != "DiagramInfo")
            {
                switch (ExtendMethodService.GetDataType(data))
                {
                    case EnumDataType.TraceabilityMatrix:
                    case EnumDataType.AuditReport:
                        break;
                    case EnumDataType.Matrix:
                        {
                            // A Matrix uses the filter property list only for the MatrixFilter
                            // stereotype. Every other stereotype, DependencyMatrix included, gets
                            // the general matrix list, which leaves out dependencyCriteria.
                            if (nodeType == "MatrixFilter")
                            {
                                foreach (var listProperty in MatrixFilterProperty)
                                {
                                    if (listProperty== "rowElementType"|| listProperty == "columnElementType")
                                    {
                                        continue;
                                    }
                                    if (data.TryGetDataProperty(listProperty, out DataProperty dataProperty))
                                    {
                                        string value = dataProperty.Value.Replace(';', ' ');
                                        string key = GetDrawPropertyNameByLook(listProperty,GenerateXmiService.Instance().MatrixPropertyNameLookDrawDic);

                                        nodeProperty[key] = value;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var listProperty in MatrixListProperty)
                                {
                                    if (listProperty== "dependencyCriteria")
                                    {
                                        continue;
                                    }
                                    if (data.TryGetDataProperty(listProperty, out DataProperty dataProperty))
                                    {
                                        string key = GetDrawPropertyNameByLook(listProperty,GenerateXmiService.Instance().MatrixPropertyNameLookDrawDic);
                                        string value = dataProperty.Value.Replace(';', ' ');
                                        nodeProperty[key] = value;
                                    }
                                }
                            }

                        }
                        break;
                    case EnumDataType.Table:
                        {
                            foreach (var listProperty in TableListProperty)
                            {
                                // These five table properties are never copied into the property
                                // map. Every other name in TableListProperty is copied when
                                // present.
                                if (listProperty== "rowElementType"|| listProperty == "hideColumn" || listProperty == "columnIds" || listProperty == "sort" || listProperty == "expandedRows")
                                {
                                    continue;
                                }
                                if (data.TryGetDataProperty(listProperty, out DataProperty dataProperty))
                                {
                                    string value = dataProperty.Value.Replace(';', ' ');
                                    string key = GetDrawPropertyNameByLook(listProperty,GenerateXmiService.Instance().TablePropertyNameLookDrawDic);
                                    nodeProperty[key] = value;
                                }
                            }
                            
                        }
                        break;
                    case EnumDataType.RelationalMap:
                        {
                            foreach (var listProperty in RelationMapListProperty)
                            {
                                // relationCriterion and elementTypes are never copied for a
                                // relational map. Every other name in the list is looked up by the
                                // RelationMap dictionary.
                                if (listProperty== "relationCriterion"|| listProperty == "elementTypes")
                                {
                                    continue;
                                }
                                if (data.TryGetDataProperty(listProperty, out DataProperty dataProperty))
                                {
                                    string value = dataProperty.Value.Replace(';', ' ');
                                    string key = GetDrawPropertyNameByLook(listProperty,GenerateXmiService.Instance().RelationMapPropertyNameLookDrawDic);
                                    nodeProperty[key] = value;
                                }
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
            return nodeProperty;
        }
    }
}
