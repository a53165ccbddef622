/*
 * Builds the child property lists that a stereotype node carries when relation maps, matrices and
 * tables are written as XMI, and builds the use case elements Actor, Extend and ExtensionPoint.
 * Criteria values are stored either as a ';'-separated list of ids or as JSON. They are read into
 * RelationLineItem objects, turned into callExpressionSpecification objects, have their DSL
 * stereotype ids swapped for ids found in a template XMI file, and are then serialized to indented
 * XML strings. Other list properties are split on ';' and stored under draw names looked up in
 * GenerateXmiService dictionaries. The stereotype id lookup shares the AdapterStereotypeId field
 * with the recursive TraverseItems walk.
 */
using MelveRel.AppFrame.Interface;
using System.IO;
using System.Xml;
using System.Linq;
using MelveRel.AppFrame.Core;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.Extend;
using System.Xml.Serialization;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.UMLParser;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.ConfigurationCache;


namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Returns a map from draw property name to a list of string values for one data item. The
        /// result is empty for "DiagramInfo" nodes and for any data type other than RelationMap,
        /// Matrix or Table. Properties missing from the item add no key, so callers must not expect
        /// a fixed set of keys.
        /// </summary>
        private Dictionary<string, List<string>> GetStereotypeNodeChildProperty(DataItem data, string nodeType)
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

            // Class diagram view info nodes get no child properties, so an empty dictionary comes
            // back for them.
            if (nodeType != "DiagramInfo") //类图视图信息绘制不设置子属性
            {

                // The dictionary is filled only by the three branches below; the default case
                // leaves it empty.
                switch (ExtendMethodService.GetDataType(data))
                {
                    case EnumDataType.RelationMap:
                        {
                            foreach (string dataName in RelationMapListProperty)
                            {
                                if (ExtendMethodService.TryGetDataProperty(data, dataName, out DataProperty dataSpec))
                                {
                                    // The data name maps to its draw name, or stays unchanged when
                                    // the RelationMap lookup has no entry. In this branch the
                                    // mapped name is only used for "elementTypes";
                                    // "relationCriterion" is stored under its literal key.
                                    string diagramRelationMapPropertyName = GetDrawPropertyNameByLook(dataName, GenerateXmiService.Instance().RelationMapPropertyNameLookDrawDic);

                                    if (dataName == "relationCriterion")
                                    {
                                        List<RelationLineItem> relationLineItems = new List<RelationLineItem>();

                                        List<callExpressionSpecification> dataCriterias = new List<callExpressionSpecification>();

                                        // The stored value is parsed into line items, which are
                                        // enriched from the current work's schema and
                                        // customizations.
                                        relationLineItems = GetRelationLineItemsByJson(dataSpec.Value);

                                        // Line items are converted only when at least one has a
                                        // non-empty Id. For example, a list whose items all have
                                        // empty Ids falls through to the direct deserialization
                                        // below.
                                        if (relationLineItems?.Count > 0 && relationLineItems.FindAll(o => !String.IsNullOrEmpty(o.Id))?.Count > 0)
                                        {
                                            dataCriterias = TransformRelationLineItemToCriteriaEntity(relationLineItems);
                                        }
                                        else
                                        {
                                            // Fallback for values that already hold a JSON list of
                                            // callExpressionSpecification. A parse failure is only
                                            // logged, so dataCriterias stays the empty list and no
                                            // key is added.
                                            try
                                            {
                                                dataCriterias = JsonConvert.DeserializeObject(dataSpec.Value, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(ex.Message);
                                            }
                                        }



                                        if (dataCriterias != null && dataCriterias.Count() > 0)
                                        {
                                            // Stereotype ids must be remapped before
                                            // serialization, because the ids are written into the
                                            // XML strings produced next.
                                            SetMagicDrawAdapterStereotyeId(dataCriterias);

                                            List<string> strList = GetXmlStrByCallExpressionDatas(dataCriterias);

                                            if (strList?.Count > 0)
                                            {
                                                // Only a non-empty serialization result adds the
                                                // key. An item that fails to serialize is skipped
                                                // inside the serializer and does not stop the
                                                // others.
                                                dic["relationCriterion"] = strList;
                                            }

                                        }

                                    }

                                    if (dataName == "elementTypes")
                                    {
                                        // Element types are stored as a list, so "a;b" becomes two
                                        // entries under the mapped draw name.
                                        List<string> strList = GeneralExtensionClass.ToListBySplit(dataSpec.Value, ';').ToList();
                                        dic[diagramRelationMapPropertyName] = strList;
                                    }
                                }
                            }

                            break;
                        }
                    case EnumDataType.Matrix:
                        {
                            // Filter nodes take only the row and column element types. Other
                            // matrix nodes take only "dependencyCriteria"; every other name in the
                            // property lists is skipped.
                            if (nodeType == "MatrixFilter")
                            {
                                foreach (string dataName in MatrixFilterProperty)
                                {
                                    if (dataName != "rowElementType" && dataName != "columnElementType")
                                    {
                                        continue;
                                    }

                                    if (ExtendMethodService.TryGetDataProperty(data, dataName, out DataProperty dataSpec))
                                    {
                                        List<string> strList = GeneralExtensionClass.ToListBySplit(dataSpec.Value, ';').ToList();

                                        //这里矩阵视图属性名称绘制名称与数据不一致处理：
                                        string diagramMatrixPropertyName = GetDrawPropertyNameByLook(dataName, GenerateXmiService.Instance().MatrixPropertyNameLookDrawDic);
                                        dic[diagramMatrixPropertyName] = strList;
                                    }
                                }
                            }
                            else
                            {
                                foreach (string dataName in MatrixListProperty)
                                {
                                    if (dataName != "dependencyCriteria")
                                    {
                                        continue;
                                    }

                                    // Same criteria pipeline as the relation map branch. The
                                    // result is stored under the literal key "dependencyCriteria"
                                    // rather than a looked-up draw name.
                                    if (ExtendMethodService.TryGetDataProperty(data, dataName, out DataProperty dataSpec))
                                    {
                                        List<RelationLineItem> relationLineItems = new List<RelationLineItem>();

                                        List<callExpressionSpecification> dataCriterias = new List<callExpressionSpecification>();

                                        relationLineItems = GetRelationLineItemsByJson(dataSpec.Value);

                                        if (relationLineItems?.Count > 0 && relationLineItems.FindAll(o => !String.IsNullOrEmpty(o.Id))?.Count > 0)
                                        {
                                            dataCriterias = TransformRelationLineItemToCriteriaEntity(relationLineItems);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                dataCriterias = JsonConvert.DeserializeObject(dataSpec.Value, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(ex.Message);
                                            }
                                        }

                                        if (dataCriterias != null && dataCriterias.Count() > 0)
                                        {
                                            SetMagicDrawAdapterStereotyeId(dataCriterias);

                                            List<string> strList = GetXmlStrByCallExpressionDatas(dataCriterias);

                                            if (strList?.Count > 0)
                                            {
                                                dic["dependencyCriteria"] = strList;
                                            }
                                        }
                                    }
                                }
                            }


                            break;
                        }

                    case EnumDataType.Table:
                        {
                            foreach (string dataName in TableListProperty)
                            {
                                if (ExtendMethodService.TryGetDataProperty(data, dataName, out DataProperty dataSpec))
                                {
                                    //这里数据与视图属性名称不一致进行统一处理：
                                    string diagramTablePropertyName = GetDrawPropertyNameByLook(dataName, GenerateXmiService.Instance().TablePropertyNameLookDrawDic);

                                    switch (dataName)
                                    {
                                        // Sort settings are deliberately left out of the child
                                        // properties.
                                        case "sort":
                                            break;
                                        case "rowElementType":
                                        case "expandedRows":
                                            {
                                                List<string> strList = GeneralExtensionClass.ToListBySplit(dataSpec.Value, ';').ToList();
                                                //在给属性赋值时会将“;”进行自动拆分成集合：
                                                dic[diagramTablePropertyName] = strList;
                                                break;
                                            }

                                        case "hideColumn":
                                        case "columnIds":
                                            {
                                                // Column ids are turned into property references.
                                                // Each id is resolved against the row element types,
                                                // and ids with no matching schema property are
                                                // dropped. The key is always written, with an empty
                                                // list when "rowElementType" is absent or nothing
                                                // resolves.
                                                List<string> strXmlList = new List<string>();

                                                DataProperty rowElementTypeSpec;
                                                if (ExtendMethodService.TryGetDataProperty(data, "rowElementType", out rowElementTypeSpec))
                                                {
                                                    List<string> rowElementTypeList = GeneralExtensionClass.ToListBySplit(rowElementTypeSpec.Value, ';').ToList();

                                                    foreach (string s in GeneralExtensionClass.ToListBySplit(dataSpec.Value, ';').ToList())
                                                    {
                                                        // The column id is looked up as a schema property
                                                        // among the row element types.
                                                        SchemaPropertyItem? prop = GenerateXmiService.Instance().GetSchemaProperty(rowElementTypeList, s);

                                                        if (prop != null)
                                                        {
                                                            // The schema property name is mapped through
                                                            // SpecPropertyNameDic, so a name with no entry is
                                                            // used as it is.
                                                            string diagramProName = GetDrawPropertyNameByLook(prop.Name, SpecPropertyNameDic);

                                                            // Each reference has the form
                                                            // "QPROP:Element:<name>". For example, a property
                                                            // whose draw name is "priority" gives
                                                            // "QPROP:Element:priority".
                                                            strXmlList.Add($"QPROP:Element:{diagramProName}");
                                                        }
                                                    }
                                                }

                                                dic[diagramTablePropertyName] = strXmlList;

                                                break;
                                            }


                                        case "rowElements":
                                            {
                                                // Unlike the other table cases, an empty
                                                // "rowElements" value adds no key at all.
                                                if (!string.IsNullOrEmpty(dataSpec.Value))
                                                {
                                                    // This uses the string-separator overload of the
                                                    // split, not the char overload used elsewhere.
                                                    string[] listStr = GeneralExtensionClass.ToListBySplit(dataSpec.Value, ";");
                                                    dic[diagramTablePropertyName] = listStr.ToList();
                                                }

                                                break;
                                            }

                                        default:
                                            break;

                                    }
                                }
                            }


                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return dic;
        }

        /// <summary>
        /// Returns the mapped name when the dictionary has the key, and otherwise the input
        /// unchanged. For example, "rowElementType" with no entry returns "rowElementType". A null
        /// dictionary is not handled.
        /// </summary>
        private string GetDrawPropertyNameByLook(string lookName, Dictionary<string, string> Dic)
        {
            string drawPropName = lookName;
            if (Dic.ContainsKey(lookName))
            {
                drawPropName = Dic[lookName];

            }
            return drawPropName;
        }

        /// <summary>
        /// Builds line items from a criteria value in one of two forms: a list of GUIDs, or a JSON
        /// array of RelationLineItem. Any exception is logged, and whatever list exists at that
        /// point is returned. A failure partway through the GUID loop therefore returns the items
        /// built so far.
        /// </summary>
        private List<RelationLineItem> GetRelationLineItemsByJson(string criteriaValue)
        {
            List<RelationLineItem> relationLineItems = new List<RelationLineItem>();

            try
            {
                // When the value parses as GUIDs, each id is resolved first as schema data (a
                // relation) and then as a schema property. Ids that match neither are dropped
                // silently.
                if (GeneralExtensionClass.IsGuids(criteriaValue, out List<string> guidList))
                {
                    foreach (string o in guidList)
                    {
                        if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, o, out SchemaDataItem dataItemNew))
                        {
                            string customId = "";

                            string name = dataItemNew.NameAs;

                            // A customization for the id overrides the display name and supplies
                            // SchemaId; without one, SchemaId stays empty and the caption is the
                            // schema NameAs.
                            if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, o, out CustomizationItem customizationItemSchema))
                            {
                                customId = customizationItemSchema.Id;
                                name = customizationItemSchema.Caption;
                            }

                            // Relation items made from GUIDs get fixed defaults: "源到目标" direction
                            // (mapped to DIRECT later), black width-1 line, and ClassicName "关系",
                            // which later selects a relation expression.
                            RelationLineItem relationLineItem = new RelationLineItem()
                            {
                                Id = dataItemNew.Id,
                                SchemaId = customId,
                                Caption = name,
                                IsApply = true,
                                Direction = "源到目标",
                                LineColor = Avalonia.Media.Color.Parse("#000000"),
                                LineWidth = 1,
                                ClassicName = "关系",
                                SchemaName = dataItemNew.Name
                            };

                            relationLineItems.Add(relationLineItem);
                        }
                        else if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, o, out SchemaPropertyItem propertyItem))
                        {
                            // Property items use the property's own id as SchemaId and ClassicName
                            // "属性", which later selects a property expression.
                            RelationLineItem relationLineItem = new RelationLineItem()
                            {
                                Id = propertyItem.Id,
                                SchemaId = propertyItem.Id,
                                Caption = propertyItem.NameAs,
                                Direction = "源到目标",
                                LineColor = Avalonia.Media.Color.Parse("#000000"),
                                LineWidth = 1,
                                ClassicName = "属性",
                                SchemaName = propertyItem.Name
                            };

                            relationLineItems.Add(relationLineItem);
                        }





                    }
                }
                else
                {
                    // In the JSON form, items keep their stored values and are only enriched from
                    // the current work below.
                    relationLineItems = JsonConvert.DeserializeObject(criteriaValue, typeof(List<RelationLineItem>)) as List<RelationLineItem>;

                    foreach (RelationLineItem item in relationLineItems)
                    {
                        // An item counts as a relation when either the literal ClassicName or the
                        // enum type says so. This is the same test GetExpressionType uses, so the
                        // two must stay in step.
                        if (item.ClassicName == "关系" || item.CriterItemExpType == CriteriaItemType.Relation)
                        {
                            string name = item.Caption;

                            if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item.Id, out CustomizationItem customizationItemSchema))
                            {
                                name = customizationItemSchema.Caption;

                                // An existing SchemaId is kept; only an empty one is filled from
                                // the customization.
                                if (string.IsNullOrEmpty(item.SchemaId))
                                {
                                    item.SchemaId = customizationItemSchema.Id;
                                }

                                // The first customization target is taken as the schema data whose
                                // Name becomes SchemaName. GetExpressionType and
                                // GetCriteriaDataIsStereotype later match on this name.
                                if (customizationItemSchema.CustomizationTarget?.Length > 0)
                                {
                                    string magicDrawAdapterId = customizationItemSchema.CustomizationTarget[0];
                                    if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, magicDrawAdapterId, out SchemaDataItem schemaDataItem))
                                    {
                                        item.SchemaName = schemaDataItem.Name;
                                    }
                                }




                            }

                            // The caption is overwritten with the customization caption when one
                            // exists, and otherwise written back unchanged.
                            item.Caption = name;
                        }
                        else if (item.ClassicName == "属性" || item.CriterItemExpType == CriteriaItemType.Property)
                        {
                            // For property items, only SchemaName is refreshed from the schema
                            // property. It feeds the metaclass/property choice in GetPropertyData.
                            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item.Id, out SchemaPropertyItem propertyItem))
                            {
                                item.SchemaName = propertyItem.Name;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }



            return relationLineItems;

        }

        /// <summary>
        /// Produces one callExpressionSpecification per line item, in input order. A null or empty
        /// input gives an empty list.
        /// </summary>
        private List<callExpressionSpecification> TransformRelationLineItemToCriteriaEntity(List<RelationLineItem> relationLineItems)
        {
            List<callExpressionSpecification> CallDatas = new List<callExpressionSpecification>();

            // This namespace is attached to every call element so the serialized XML carries it as
            // its default namespace.
            const string XMLNS = "http://www.nomagic.com/schemas/MagicDraw/StructuredExpression/2013";

            const string XMLNSXSI = "http://www.w3.org/2001/XMLSchema-instance";

            if (relationLineItems?.Count > 0)
            {
                foreach (RelationLineItem relationLineItem in relationLineItems)
                {
                    callExpressionSpecification callDataItem = new callExpressionSpecification();

                    // Every call includes subtypes and excludes custom types, whatever the item
                    // holds.
                    callDataItem.includeSubtypes = true;
                    callDataItem.includeCustomTypes = false;
                    callDataItem.xmlnames = XMLNS;

                    // Tagged values carry the split display name and line colour, the single
                    // argument is a THIS lookup, and the expression is built from the item's kind.
                    TaggedValues taggedValues = GetTaggedValuesData(relationLineItem);

                    List<Argument> argumentDatas = GetArgumentDatas(relationLineItem, XMLNSXSI);

                    Expression_ expression = GetExpressionData(relationLineItem, XMLNSXSI);

                    callDataItem.taggedValues = taggedValues;

                    callDataItem.argument = argumentDatas;

                    callDataItem.expression = expression;

                    CallDatas.Add(callDataItem);
                }
            }

            return CallDatas;
        }

        /// <summary>
        /// Builds the name and colour entries for a call. The colour is written from the line
        /// colour's RGB bytes, so the default black from "#000000" gives "RGB(0, 0, 0)".
        /// </summary>
        private TaggedValues GetTaggedValuesData(RelationLineItem relationData)
        {
            TaggedValues taggedValues = new TaggedValues();

            Entry nameEntry = new Entry();
            nameEntry.key = EnumCriteriaItemAttribute.name.ToString();
            // SchemaName is split at capital letters to form the displayed name.
            nameEntry.value = ExtendMethodService.SplitByCapital(relationData.SchemaName);


            Entry colorEntry = new Entry();
            colorEntry.key = EnumCriteriaItemAttribute.color.ToString();
            colorEntry.value = $"RGB({relationData.LineColor.R}, {relationData.LineColor.G}, {relationData.LineColor.B})";



            taggedValues.entry = new List<Entry>() { nameEntry, colorEntry };

            return taggedValues;
        }

        /// <summary>
        /// Single-entry overload used for DSL relation expressions, where the stereotype name goes
        /// in unchanged.
        /// </summary>
        private TaggedValues GetTaggedValuesData(string stereotypeName)
        {
            TaggedValues taggedValues = new TaggedValues();

            Entry nameEntry = new Entry();
            nameEntry.key = EnumCriteriaItemAttribute.name.ToString();
            nameEntry.value = stereotypeName;



            taggedValues.entry = new List<Entry>() { nameEntry };

            return taggedValues;
        }

        /// <summary>
        /// Always returns exactly one argument, with symbol THIS and the lookup type from
        /// GetArgumentType.
        /// </summary>
        private List<Argument> GetArgumentDatas(RelationLineItem relationData, string xmlnsxsiValue)
        {
            List<Argument> argumentDatas = new List<Argument>();

            Argument argument = new Argument();
            argument.xsitype = GetArgumentType(relationData);
            argument.symbol = EnumNameItem.THIS.ToString();
            argument.xmlnsxsi = xmlnsxsiValue;

            argumentDatas.Add(argument);

            return argumentDatas;

        }

        /// <summary>
        /// Fills the expression's namespace, type flags, direction and kind, then only the field
        /// that matches the kind.
        /// </summary>
        private Expression_ GetExpressionData(RelationLineItem relationData, string xmlnsxsiValue)
        {
            Expression_ expressionData = new Expression_();

            expressionData.xmlnsxsi = xmlnsxsiValue;
            expressionData.includeCustomTypes = false;
            expressionData.includeSubtypes = true;
            expressionData.direction = GetDirectionType(relationData);
            expressionData.xsitype = GetExpressionType(relationData);

            // Relation expressions name the metaclass. DSL relations store the item Id as
            // stereotype, which is replaced later by the template-based id. Property expressions
            // get a Property_. Inline and chain kinds get nothing more.
            switch (expressionData.xsitype)
            {
                case ExpressionType.relationExpressionSpecification:
                    expressionData.metaclass = relationData.SchemaName;
                    break;
                case ExpressionType.dslRelationExpressionSpecification:
                    expressionData.stereotype = relationData.Id;
                    expressionData.taggedValues = GetTaggedValuesData(relationData.SchemaName);
                    break;
                case ExpressionType.propertyExpressionSpecification:
                    expressionData.property = GetPropertyData(relationData);
                    break;
                case ExpressionType.makeInlineExpressionSpecification:
                    break;
                case ExpressionType.metaChainExpressionSpecification:
                    break;
                default:
                    break;
            }

            return expressionData;
        }

        /// <summary>
        /// Replaces the stereotype of each DSL relation expression with the id found in the
        /// template XMI. Failures are logged per call, so one bad item leaves the rest processed.
        /// </summary>
        private void SetMagicDrawAdapterStereotyeId(List<callExpressionSpecification> CallDatas)
        {
            if (CallDatas?.Count > 0)
            {
                foreach (callExpressionSpecification callItem in CallDatas)
                {
                    try
                    {
                        // Only DSL relation expressions with a non-empty stereotype are touched;
                        // every other kind keeps its expression unchanged.
                        if (callItem?.expression?.xsitype == ExpressionType.dslRelationExpressionSpecification && !string.IsNullOrEmpty(callItem.expression.stereotype))
                        {
                            string stereotypeMagicDrawId = GetAdapterMagicDrawStereotypeId(callItem.expression.stereotype);

                            callItem.expression.stereotype = stereotypeMagicDrawId;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }


        }

        /// <summary>
        /// Resolves a schema data id to the xmi:id of the same-named element in a template XMI
        /// file. The input id is returned when the schema data is missing, the file cannot be read,
        /// or no element matches.
        /// </summary>
        private string GetAdapterMagicDrawStereotypeId(string qualeraStereotypeId)
        {
            string adapterStereotypeId = qualeraStereotypeId;

            try
            {
                if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, qualeraStereotypeId, out SchemaDataItem schemaItem))
                {
                    string consistProfileStereotypeName = schemaItem.Name;

                    XmlDocument xmlDoc = new XmlDocument();

                    string templateFile = string.Empty;

                  
                    // Developer and project management views read "Template.xmi"; every other
                    // project type reads "UAFTemplate.xmi". Both are relative paths, and the file
                    // is loaded again on each call.
                    if (CurrentProjectType == ProjectType.DeveloperView ||
                       CurrentProjectType == ProjectType.ProjectManagementView)
                    {
                        templateFile = "Template.xmi";
                    }
                    else
                    {
                        templateFile = "UAFTemplate.xmi";

                    }

                    xmlDoc.Load(templateFile);

                   
                    if (!String.IsNullOrEmpty(xmlDoc.InnerXml))
                    {
                        XmlNodeList xmlNodeListXmi = xmlDoc.DocumentElement?.ChildNodes;

                        if (xmlNodeListXmi != null)
                        {
                            // The shared field is cleared so a match from an earlier lookup cannot
                            // leak into this one.
                            AdapterStereotypeId = string.Empty;

                            foreach (XmlNode node in xmlNodeListXmi)
                            {
                                // Only top-level "xmi:Extension" children are searched. Once one
                                // has produced a match, the loop stops before the next extension.
                                if (node.Name == "xmi:Extension")
                                {
                                    if (!String.IsNullOrEmpty(AdapterStereotypeId))
                                    {
                                        break;
                                    }

                                    TraverseItems(node, consistProfileStereotypeName);
                                }


                            }

                            if (!String.IsNullOrEmpty(AdapterStereotypeId))
                            {
                                adapterStereotypeId = AdapterStereotypeId;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return adapterStereotypeId;
        }

        /// <summary>
        /// Depth-first, pre-order search for the first descendant whose "name" attribute equals the
        /// target. The result goes into AdapterStereotypeId, which acts as the stop signal for
        /// every level of the recursion.
        /// </summary>
        private void TraverseItems(XmlNode parentNode, string targetName)
        {
            if (parentNode != null)
            {
                foreach (XmlNode childNode in parentNode.ChildNodes)
                {
                    // Once any deeper call has found a match, the remaining siblings at this level
                    // are skipped.
                    if (!string.IsNullOrEmpty(AdapterStereotypeId))
                    {
                        return;
                    }

                    if (childNode.Attributes?["name"]?.Value == targetName)
                    {
                        // A matching node with an empty xmi:id is not accepted, and the search
                        // goes on into its children.
                        if (!String.IsNullOrEmpty(childNode.Attributes?["xmi:id"].Value))
                        {
                            AdapterStereotypeId = childNode.Attributes?["xmi:id"].Value;

                            return;
                        }



                    }

                    if (string.IsNullOrEmpty(AdapterStereotypeId))
                    {
                        TraverseItems(childNode, targetName);
                    }

                }

            }
        }

        /// <summary>
        /// Chooses between a UML property and a stereotype property from the origin of the schema
        /// data named SchemaName. Only the UML case fills metaclass and property.
        /// </summary>
        private Property_ GetPropertyData(RelationLineItem relationData)
        {
            Property_ propertyData = new Property_();

            int isStereotype = GetCriteriaDataIsStereotype(relationData.SchemaName);
            // Origin 0 (or no schema data with that name) gives umlProperty; any other origin
            // gives stereotypeProperty.
            propertyData.xsitype = isStereotype == 0 ? PropertyType.umlProperty : PropertyType.stereotypeProperty;

            switch (propertyData.xsitype)
            {
                case PropertyType.umlProperty:
                    propertyData.metaclass = "AbstractRequirement";  //metaclass="AbstractRequirement" 这个是固定的值
                    propertyData.property = relationData.SchemaName;
                    break;
                case PropertyType.stereotypeProperty:
                    break;
                default:
                    break;
            }

            return propertyData;
        }

        //枚举类型ExpressionType(关系语义[relationExpressionSpecification,dslRelationExpressionSpecification],属性语义[propertyExpressionSpecification]，"makeInlineExpressionSpecification,metaChainExpressionSpecification")
        private ExpressionType GetExpressionType(RelationLineItem relationData)
        {
            // Relation items become plain relation expressions when their schema origin is 0 and
            // DSL relation expressions otherwise. Property items become property expressions, and
            // anything else becomes an inline expression.
            ExpressionType expressionType = ExpressionType.relationExpressionSpecification;

            if ((relationData.ClassicName == "关系" || relationData.CriterItemExpType == CriteriaItemType.Relation))
            {
                if (GetCriteriaDataIsStereotype(relationData.SchemaName) == 0)
                {
                    expressionType = ExpressionType.relationExpressionSpecification;
                }
                else
                {
                    expressionType = ExpressionType.dslRelationExpressionSpecification;
                }

            }
            else if ((relationData.ClassicName == "属性" || relationData.CriterItemExpType == CriteriaItemType.Property))
            {
                expressionType = ExpressionType.propertyExpressionSpecification;
            }
            else
            {
                expressionType = ExpressionType.makeInlineExpressionSpecification;
            }

            return expressionType;
        }

        /// <summary>
        /// Returns the Origin, cast to int, of the first schema data whose Name equals the given
        /// name, or 0 when none matches. Duplicate names resolve to the first in list order.
        /// </summary>
        private int GetCriteriaDataIsStereotype(string schemaName)
        {
            int origin = 0;

            List<SchemaDataItem> list = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.FindAll(o => o.Name == schemaName);

            if (list != null && list.Count() > 0)
            {
                origin = (int)list[0].Origin;

            }


            return origin;

        }

        //argument type是references引用schema的时候是 lookupExpressionSpecification
        //type 枚举类型 ([lookupExpressionSpecification,referenceExpressionSpecification])
        private ArgumentType GetArgumentType(RelationLineItem relationData)
        {
            // The argument type is the lookup kind for every item; the item's data is not
            // consulted.
            return ArgumentType.lookupExpressionSpecification;
        }

        private DirectionType GetDirectionType(RelationLineItem relationData)
        {
            // Only the exact "源到目标" text gives DIRECT; any other value, including null or empty,
            // gives OPPOSITE.
            if (relationData.Direction == "源到目标")
            {
                return DirectionType.DIRECT;
            }
            else
            {
                return DirectionType.OPPOSITE;
            }

        }

        //将实列CallDatas转换为符合xmi规范的xml字符串集合
        private List<string> GetXmlStrByCallExpressionDatas(List<callExpressionSpecification> CallDatas)
        {
            // Serializes each call to its own XML string. An item whose serialization throws is
            // logged and left out, so the output can be shorter than the input.
            List<string> CallDataXmls = new List<string>();

            foreach (callExpressionSpecification callExpressionDataItem in CallDatas)
            {
                //指定序列化文档：指定使用空格作为缩进
                var settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = Environment.NewLine,
                    NewLineHandling = NewLineHandling.Replace
                };
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(callExpressionSpecification));//创建实现对象xml序列化和反序列化的串行器


                    using (StringWriter textWriter = new StringWriter(new StringBuilder()))//构建一个用于保存XML的stringbuilder
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings)) // 使用指定的设置创建一个新的XmlWriter实例
                        {
                            xs.Serialize(xmlWriter, callExpressionDataItem);//序列化callExpressionSpecification
                        }

                        // A StringWriter reports UTF-16, so the XML declaration says "utf-16" even
                        // though UTF-8 is requested in the settings.
                        string xmlStr = textWriter.ToString();

                        //UTF-16改为UTF-8
                        xmlStr = xmlStr.Replace("utf-16", "UTF-8");

                        if (XmiDependencyCriteriaService.ReplaceCharDic.Count > 0)
                        {
                            foreach (var pair in XmiDependencyCriteriaService.ReplaceCharDic)
                            {
                                // Each dictionary value is replaced by its key, in the
                                // dictionary's enumeration order.
                                xmlStr = xmlStr.Replace(pair.Value, pair.Key);
                            }
                        }

                        if (!string.IsNullOrEmpty(xmlStr))
                        {
                            CallDataXmls.Add(xmlStr);
                        }

                    }


                }
                catch (Exception e)
                {
                    System.Console.WriteLine("GetXmlStrByCallExpressionDatas异常：" + e.ToString());
                }
            }

            return CallDataXmls;
        }


        /// <summary>
        /// Creates an Actor with its base attributes. In simple mode the id is recorded and only
        /// the base element is returned. Ids that DecideIsFullCreatedData reports also return
        /// without children; otherwise the behaviour classifier children are filled.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.UseCases.Actor CreateActor(DataItem dataItem, bool isSimple = false)
        {

            GARVELIO.MelveRel.UMLSyntax.UseCases.Actor concreateClass = new UMLSyntax.UseCases.Actor();

            SetBaseAttribute(concreateClass, dataItem);


            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return concreateClass;
            }



            // This check keeps an already fully built element from having its children filled a
            // second time.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return concreateClass;
            }

            FillChildItemsForBehaviorClassifier(concreateClass, dataItem);




            return concreateClass;
        }

        /// <summary>
        /// Creates an Extend, or returns null when no extended case can be resolved. The extended
        /// case and the extension are resolved as simple use cases before the simple-mode branch,
        /// so both modes carry them.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.UseCases.Extend CreateExtend(DataItem dataItem, bool isSimple = false)
        {
            GARVELIO.MelveRel.UMLSyntax.UseCases.Extend concreateClass = new GARVELIO.MelveRel.UMLSyntax.UseCases.Extend();

            SetBaseAttribute(concreateClass, dataItem);



          


            // "extendedCase" holds the id of a data item, which is built as a simple UseCase and
            // attached only when the result is a non-null node.
            if (TryGetPropertyDataByDataSpecification(dataItem, "extendedCase", out string data1))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data1, out DataItem dataItem1))
                {
                    GARVELIO.MelveRel.UMLSyntax.UseCases.UseCase? useCase = CreateUseCase(dataItem1, true);

                    if (IsNotNullNodeElement(useCase))
                    {
                        concreateClass.setExtendedCase(useCase);
                    }



                }
            }

            if (TryGetPropertyDataByDataSpecification(dataItem, "extension", out string data2))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data2, out DataItem dataItem2))
                {
                    GARVELIO.MelveRel.UMLSyntax.UseCases.UseCase? useCase = CreateUseCase(dataItem2, true);

                    if (IsNotNullNodeElement(useCase))
                    {
                        concreateClass.setExtension(useCase);
                    }

                }
            }



            // In simple mode the id is recorded only after the use case references have been
            // built.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }



            if (isSimple)
            {
                // A simple Extend without an extended case gives null, so callers must handle a
                // null result.
                if (concreateClass.extendedCase == null) //extendedCase和extension元素不生成xmi
                {
                    concreateClass = null;

                    return concreateClass;
                }


                return concreateClass;
            }


            // For already fully built ids, the Extend returns here with only base attributes and
            // use case references. This return skips the null check at the end.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return concreateClass;
            }

            FillChildItemsForDirectedRelationship(concreateClass, dataItem);

            // The condition is attached only when the "condition" value names an existing data
            // item and CreateConstraint returns a non-null node.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "condition", out DataProperty data) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.Value, out DataItem data3))
            {
                            GARVELIO.MelveRel.UMLSyntax.CommonStructure.Constraint? constraint = CreateConstraint(data3);

                if (IsNotNullNodeElement(constraint))
                {
                    concreateClass.setCondition(constraint);
                }

            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, "extensionLocation", out DataProperty data5))
            {
                // Each ';'-separated id that resolves to a data item is built in full as an
                // ExtensionPoint; ids that do not resolve are skipped.
                foreach (string s in GeneralExtensionClass.ToListBySplit(data5.Value, ';'))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out DataItem data6))
                    {
                        GARVELIO.MelveRel.UMLSyntax.UseCases.ExtensionPoint? extensionPoint = CreateExtensionPoint(data6);

                        if (IsNotNullNodeElement(extensionPoint))
                        {
                            concreateClass.addExtensionLocation(extensionPoint);
                        }
                    }
                }
            }


            // A fully built Extend without an extended case is also discarded, after its children
            // have been built.
            if (concreateClass.extendedCase == null)
            {
                concreateClass = null;
            }
                

            return concreateClass;

        }

        /// <summary>
        /// Creates an ExtensionPoint. In simple mode only base attributes are set and the id is
        /// recorded. Otherwise, unless DecideIsFullCreatedData reports the id, redefinable element
        /// children are filled and the owning use case is attached as a simple UseCase.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.UseCases.ExtensionPoint CreateExtensionPoint(DataItem dataItem, bool isSimple = false)
        {

            GARVELIO.MelveRel.UMLSyntax.UseCases.ExtensionPoint concreateClass = new GARVELIO.MelveRel.UMLSyntax.UseCases.ExtensionPoint();

            SetBaseAttribute(concreateClass, dataItem);



            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }



            if (isSimple)
            {
                return concreateClass;
            }


            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return concreateClass;
            }



            FillChildItemsForRedefinableElement(concreateClass, dataItem);




            // The owning use case is resolved from the "useCase" property and attached only when
            // it exists and builds to a non-null node.
            if (TryGetPropertyDataByDataSpecification(dataItem, "useCase", out string data) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data, out DataItem data4))
            {
                GARVELIO.MelveRel.UMLSyntax.UseCases.UseCase? useCase = CreateUseCase(data4, true);

                if (IsNotNullNodeElement(useCase))
                {
                    concreateClass.setUseCase(useCase);
                }
            }


            
            return concreateClass;
        }
    }
}
