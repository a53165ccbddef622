/*
 * Converts requirement and relation models to and from ReqIF XML. The writer builds one
 * XmlDocument from the top down: a header, a string and an XHTML datatype, spec types created the
 * first time each schema id is met, one SPEC-OBJECT per requirement, one SPEC-RELATION per other
 * model, and optionally SPECIFICATIONS trees built from PId links; it then saves the document. The
 * reader loads a file and first indexes the object and relation types. It then reads objects,
 * relations and specification hierarchies into a flat model list, fills in parent ids through
 * SetPid and sorts the list by ID using Number. Both public methods swallow every exception and
 * report success only through their bool result.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Reqif
{
    /// <summary>
    /// Holds no state; each call builds or loads its own XmlDocument, and only the writer reads the
    /// open project and workspace through singletons.
    /// </summary>
    public class ReqifHelper
    {
        /// <summary>
        /// Writes dataModels as a ReqIF file at fileName and returns true only after doc.Save
        /// succeeds. Models whose Type is "Requirement" become SPEC-OBJECTs, and every other model
        /// becomes a SPEC-RELATION from its SourceId to its TargetId. When writeChildrenNode is
        /// true, each pkgs entry becomes a SPECIFICATION with the key as IDENTIFIER and the value
        /// as LONG-NAME, and its tree follows the models' PId links. Any exception, including a
        /// failed save, leaves the result false.
        /// </summary>
        public static bool WriteRequrimentToReqif(string fileName, ReqifDataModel[] dataModels, bool writeChildrenNode = false, Dictionary<string, string> pkgs = null)
        {
            bool isOk = false;
            try
            {
                XmlDocument doc = new XmlDocument();

                string schemaId = string.Empty;
                // Schema ids of relation types already written, so each SPEC-RELATION-TYPE appears
                // once however many relations share it.
                List<string> relationNames = new List<string>();
                // Per requirement SchemaId, the generated attribute-definition ids that every
                // SPEC-OBJECT of that schema references in its values; an entry is added when the
                // schema is first met.
                Dictionary<string, ReqSchemaProperty> reqSchemaPropertys = new Dictionary<string, ReqSchemaProperty>();

                XmlDeclaration xmldecl;
                XmlElement root;
                // parentEle and childEle are shared with the local helpers below, which reassign
                // them, so every block that follows a helper call sets parentEle again before
                // appending.
                XmlElement parentEle = null;
                XmlElement childEle;
                XmlElement coreContentElement;
                XmlElement reqIFContentElement;
                XmlElement specTypesElement;
                XmlElement specObjectsElement;
                XmlElement specRelationsElement;
                XmlElement pacegroupsElement;
                string datatypesId;

                //创建首行
                xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                //在root元素前添加xml声明
                root = doc.DocumentElement;
                // The document has no element yet, so DocumentElement is null, and InsertBefore
                // with a null reference node appends the declaration as the first child.
                doc.InsertBefore(xmldecl, root);
                //创建根节点
                root = doc.CreateElement("REQ-IF");
                root.SetAttribute("xmlns", "http://www.omg.org/spec/ReqIF/20110401/reqif.xsd");
                root.SetAttribute("xmlns:ns2", "http://www.w3.org/1999/xhtml");
                doc.AppendChild(root);

                childEle = doc.CreateElement("THE-HEADER");
                root.AppendChild(childEle);
                parentEle = childEle;
                childEle = doc.CreateElement("REQ-IF-HEADER");
                XmlElement headerELe = childEle;
                // A fixed literal, so every exported file carries the same header IDENTIFIER.
                childEle.SetAttribute("IDENTIFIER", "MDReqIF_1614225004910_163443_0");
                parentEle.AppendChild(childEle);
                //创建子元素
                childEle = doc.CreateElement("CREATION-TIME");
                // The local date in the current culture's short date format, then hour, minute and
                // second without zero padding, so 09:05:03 is written as 9:5:3. Every LAST-CHANGE
                // below uses the same expression and reads the clock again.
                childEle.InnerText = DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
                headerELe.AppendChild(childEle);
                childEle = doc.CreateElement("REPOSITORY-ID");

                // Taken from the project that the data storage singleton currently holds.
                childEle.InnerText = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
                headerELe.AppendChild(childEle);
                childEle = doc.CreateElement("REQ-IF-TOOL-ID");
                // GetRequrimentFromReqif compares REQ-IF-TOOL-ID with this same literal to
                // recognise files from this writer; in such files a "Section" value is not used as
                // the ID.
                childEle.InnerText = "Qualera";
                headerELe.AppendChild(childEle);
                childEle = doc.CreateElement("REQ-IF-VERSION");
                childEle.InnerText = "1.0";
                headerELe.AppendChild(childEle);
                childEle = doc.CreateElement("SOURCE-TOOL-ID");
                childEle.InnerText = "Qualera";
                headerELe.AppendChild(childEle);
                childEle = doc.CreateElement("CORE-CONTENT");
                root.AppendChild(childEle);
                parentEle = childEle;
                reqIFContentElement = doc.CreateElement("REQ-IF-CONTENT");
                parentEle.AppendChild(reqIFContentElement);

                childEle = doc.CreateElement("DATATYPES");
                reqIFContentElement.AppendChild(childEle);
                // A fresh GUID per export; only the DATATYPE-DEFINITION-STRING element below
                // carries it.
                datatypesId = Guid.NewGuid().ToString();
                parentEle = childEle;
                childEle = doc.CreateElement("DATATYPE-DEFINITION-STRING");
                // 2147483647 equals int.MaxValue.
                childEle.SetAttribute("MAX-LENGTH", "2147483647");
                childEle.SetAttribute("IDENTIFIER", datatypesId);
                childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                childEle.SetAttribute("LONG-NAME", "String");
                parentEle.AppendChild(childEle);

                // Identifier of the XHTML datatype. It is declared before the local helpers
                // because both definition helpers write it into their TYPE reference.
                string xhtmlId = Guid.NewGuid().ToString();

                // 写子层级方法
                void WriteChildren(ReqifDataModel rootModel, XmlElement rootElement)
                {
                    // Writes one SPEC-HIERARCHY under rootElement that points at rootModel.dataId.
                    // It then recurses for each model whose PId equals that dataId, nesting those
                    // models in a CHILDREN element that is created only when such children exist.
                    // Each level rescans all of dataModels, and the PId links must form a tree,
                    // because a model that is its own ancestor would recurse without end.
                    XmlElement specHierarchy = doc.CreateElement("SPEC-HIERARCHY");
                    rootElement.AppendChild(specHierarchy);
                    specHierarchy.SetAttribute("IDENTIFIER", Guid.NewGuid().ToString());
                    specHierarchy.SetAttribute("IS-EDITABLE", true.ToString());
                    specHierarchy.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);

                    XmlElement objectElement = doc.CreateElement("OBJECT");
                    specHierarchy.AppendChild(objectElement);
                    XmlElement specObjRefEle = doc.CreateElement("SPEC-OBJECT-REF");
                    specObjRefEle.InnerText = rootModel.dataId;
                    objectElement.AppendChild(specObjRefEle);

                    List<ReqifDataModel> childrenDatas = dataModels.ToList().FindAll(e => e.PId == rootModel.dataId);
                    if (childrenDatas != null && childrenDatas.Count > 0)
                    {
                        XmlElement childrenEle = doc.CreateElement("CHILDREN");
                        specHierarchy.AppendChild(childrenEle);
                        foreach (var item in childrenDatas)
                        {
                            WriteChildren(item, childrenEle);
                        }
                    }
                }

                // Appends an ATTRIBUTE-DEFINITION-XHTML with the given IDENTIFIER and LONG-NAME to
                // pNode, with a TYPE that refers to xhtmlId. Its childEle is local, but it
                // reassigns the shared parentEle and leaves it on the TYPE element.
                void CreateAttributeDefinitionXHtmlNode(string identifier, string longName, XmlElement pNode)
                {
                    XmlElement childEle = doc.CreateElement("ATTRIBUTE-DEFINITION-XHTML");
                    childEle.SetAttribute("IDENTIFIER", identifier);
                    childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                    childEle.SetAttribute("LONG-NAME", longName);
                    childEle.SetAttribute("IS-EDITABLE", "true");
                    pNode.AppendChild(childEle);
                    parentEle = childEle;
                    childEle = doc.CreateElement("TYPE");
                    parentEle.AppendChild(childEle);
                    parentEle = childEle;
                    childEle = doc.CreateElement("DATATYPE-DEFINITION-XHTML-REF");
                    childEle.InnerText = xhtmlId;
                    parentEle.AppendChild(childEle);
                }

                // Same shape as the XHTML definition helper, but it emits
                // ATTRIBUTE-DEFINITION-STRING with a DATATYPE-DEFINITION-STRING-REF. It also
                // leaves the shared parentEle on its TYPE element.
                void CreateAttributeDefinitionStringNode(string identifier, string longName, XmlElement pNode)
                {
                    XmlElement childEle = doc.CreateElement("ATTRIBUTE-DEFINITION-STRING");
                    childEle.SetAttribute("IDENTIFIER", identifier);
                    childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                    childEle.SetAttribute("LONG-NAME", longName);
                    childEle.SetAttribute("IS-EDITABLE", "true");
                    pNode.AppendChild(childEle);
                    parentEle = childEle;
                    childEle = doc.CreateElement("TYPE");
                    parentEle.AppendChild(childEle);
                    parentEle = childEle;
                    childEle = doc.CreateElement("DATATYPE-DEFINITION-STRING-REF");
                    childEle.InnerText = xhtmlId;
                    parentEle.AppendChild(childEle);
                }

                // Appends an ATTRIBUTE-VALUE-XHTML to pNode, with the value as the text of an
                // ns2:div inside THE-VALUE, followed by a DEFINITION that names the attribute
                // definition id. Setting InnerText escapes markup characters, so the value is
                // stored as text and not as XHTML. Unlike the definition helpers, this helper also
                // overwrites the shared childEle.
                void CreateAttributeValueXHtmlNode(string attributeDefinitionXhtml, string value, XmlElement pNode)
                {
                    XmlElement valueEle = doc.CreateElement("ATTRIBUTE-VALUE-XHTML");
                    valueEle.SetAttribute("IS-SIMPLIFIED", "false");
                    pNode.AppendChild(valueEle);

                    childEle = doc.CreateElement("THE-VALUE");
                    valueEle.AppendChild(childEle);
                    parentEle = childEle;

                    // A prefix plus a namespace gives ns2:div in the XHTML namespace, matching the
                    // xmlns:ns2 set on the root.
                    childEle = doc.CreateElement("ns2", "div", "http://www.w3.org/1999/xhtml");
                    childEle.InnerText = value;
                    parentEle.AppendChild(childEle);

                    childEle = doc.CreateElement("DEFINITION");
                    valueEle.AppendChild(childEle);
                    parentEle = childEle;

                    childEle = doc.CreateElement("ATTRIBUTE-DEFINITION-XHTML-REF");
                    childEle.InnerText = attributeDefinitionXhtml;
                    parentEle.AppendChild(childEle);
                }

                // A string value goes into a THE-VALUE attribute rather than a child element, so
                // DEFINITION is the only child; this lets the reader take ChildNodes[0] as the
                // definition reference.
                void CreateAttributeValueStringNode(string attributeDefinitionXhtml, string value, XmlElement pNode)
                {
                    XmlElement valueEle = doc.CreateElement("ATTRIBUTE-VALUE-STRING");
                    valueEle.SetAttribute("THE-VALUE", value);
                    pNode.AppendChild(valueEle);

                    childEle = doc.CreateElement("DEFINITION");
                    valueEle.AppendChild(childEle);
                    parentEle = childEle;

                    childEle = doc.CreateElement("ATTRIBUTE-DEFINITION-STRING-REF");
                    childEle.InnerText = attributeDefinitionXhtml;
                    parentEle.AppendChild(childEle);
                }

                // parentEle still points at DATATYPES here because the helpers above are only
                // declared, not run. This must stay before the first helper call, which moves
                // parentEle.
                childEle = doc.CreateElement("DATATYPE-DEFINITION-XHTML");
                childEle.SetAttribute("IDENTIFIER", xhtmlId);
                childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                childEle.SetAttribute("LONG-NAME", "XHTML");
                parentEle.AppendChild(childEle);

                specTypesElement = doc.CreateElement("SPEC-TYPES");
                reqIFContentElement.AppendChild(specTypesElement);

                // 写入包节点
                string packSchemaId = Guid.NewGuid().ToString();
                // Both ids exist even without packages. packSchemaId identifies the Package
                // SPECIFICATION-TYPE, and nameXhtmlId its Name definition, which every
                // SPECIFICATION value refers to.
                string nameXhtmlId = Guid.NewGuid().ToString();
                // The Package type is declared only when pkgs has entries, and only those entries
                // produce the SPECIFICATION blocks written at the end.
                if (pkgs != null && pkgs.Count > 0)
                {
                    // 写类型节点
                    XmlElement packageEle = doc.CreateElement("SPECIFICATION-TYPE");
                    packageEle.SetAttribute("IDENTIFIER", packSchemaId);
                    packageEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                    packageEle.SetAttribute("LONG-NAME", "Package");
                    specTypesElement.AppendChild(packageEle);
                    var packPropertiesEle = doc.CreateElement("SPEC-ATTRIBUTES");
                    packageEle.AppendChild(packPropertiesEle);

                    // Name
                    CreateAttributeDefinitionXHtmlNode(nameXhtmlId, "ReqIF.Name", packPropertiesEle);
                }

                // The containers are appended in a fixed order and filled later through these
                // variables, so objects and relations land in their own sections whatever order
                // dataModels has.
                specObjectsElement = doc.CreateElement("SPEC-OBJECTS");
                reqIFContentElement.AppendChild(specObjectsElement);

                specRelationsElement = doc.CreateElement("SPEC-RELATIONS");
                reqIFContentElement.AppendChild(specRelationsElement);

                pacegroupsElement = doc.CreateElement("PEC-RELATION-GROUPS");
                reqIFContentElement.AppendChild(pacegroupsElement);

                // A null or empty dataModels skips everything below, including SPECIFICATIONS, and
                // the skeleton is still saved.
                if (dataModels != null && dataModels.Length > 0)
                {
                    foreach (var dataItem in dataModels)
                    {
                        // Compared exactly; any other value, even "requirement" in lower case,
                        // takes the relation branch.
                        if (dataItem.Type == "Requirement")
                        {
                            // Only the first model met for each SchemaId writes the
                            // SPEC-OBJECT-TYPE; later models of that schema reuse the stored ids.
                            if (!reqSchemaPropertys.ContainsKey(dataItem.SchemaId))
                            {
                                // Overwritten for each new schema and used only as the IDENTIFIER
                                // just below.
                                schemaId = dataItem.SchemaId;

                                // Each id is a new GUID, so two schemas never share attribute
                                // definitions.
                                ReqSchemaProperty reqProperty = new ReqSchemaProperty
                                {
                                    ELEMENT_IDId = Guid.NewGuid().ToString(),
                                    ForeignIDId = Guid.NewGuid().ToString(),
                                    NameId = Guid.NewGuid().ToString(),
                                    TextId = Guid.NewGuid().ToString(),
                                    BoundsId = Guid.NewGuid().ToString()
                                };

                                reqSchemaPropertys[dataItem.SchemaId] = reqProperty;

                                //创建类型节点
                                parentEle = specTypesElement;
                                childEle = doc.CreateElement("SPEC-OBJECT-TYPE");
                                childEle.SetAttribute("IDENTIFIER", schemaId);
                                childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                                childEle.SetAttribute("LONG-NAME", "Requirement");
                                // LONG-NAME starts as "Requirement" and is replaced only when both
                                // the customization and the UML schema of its first target
                                // resolve.
                                CustomizationItem schema = default;
                                SchemaDataItem schemaItem = default;
                                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out schema))
                                {
                                    if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, schema.CustomizationTarget[0], out schemaItem, SchemaOrigin.UML))
                                    {
                                        // Inserts a space before the first 'R' and capitalises the
                                        // name, for example "businessRequirement" becomes
                                        // "Business Requirement". A name without 'R' is only
                                        // capitalised. An empty CustomizationTarget throws.
                                        string name = schemaItem.Name.Insert(Math.Max(schemaItem.Name.IndexOf('R'), 0), " ").Trim();
                                        childEle.SetAttribute("LONG-NAME", name.Substring(0, 1).ToUpper() + name.Substring(1));
                                    }
                                }

                                parentEle.AppendChild(childEle);
                                parentEle = childEle;
                                //创建类型属性节点
                                XmlElement schemaPropertyEle = doc.CreateElement("SPEC-ATTRIBUTES");
                                parentEle.AppendChild(schemaPropertyEle);

                                // Name
                                CreateAttributeDefinitionXHtmlNode(reqProperty.NameId, "ReqIF.Name", schemaPropertyEle);

                                // ForeignID
                                CreateAttributeDefinitionStringNode(reqProperty.ForeignIDId, "ReqIF.ForeignID", schemaPropertyEle);

                                // Text
                                if (dataModels.Where(a => a.SchemaId == dataItem.SchemaId).Where(a => !string.IsNullOrEmpty(a.Text)).Count() > 0)
                                {
                                    // The Text definition is declared only if some model of this
                                    // schema anywhere in dataModels has non-empty Text. Otherwise
                                    // TextId is cleared, and that empty id makes every object of
                                    // the schema skip its Text value below.
                                    CreateAttributeDefinitionXHtmlNode(reqProperty.TextId, "ReqIF.Text", schemaPropertyEle);
                                }
                                else
                                {
                                    reqProperty.TextId = string.Empty;
                                }

                                // 几何位置
                                if (dataModels.Where(a => a.SchemaId == dataItem.SchemaId).Where(a => !string.IsNullOrEmpty(a.Bounds)).Count() > 0)
                                {
                                    // Bounds follows the same rule, judged on the models' Bounds
                                    // field. The value written later comes from the workspace
                                    // data's Bounds property, not from that field.
                                    CreateAttributeDefinitionXHtmlNode(reqProperty.BoundsId, "Bounds", schemaPropertyEle);
                                }
                                else
                                {
                                    reqProperty.BoundsId = string.Empty;
                                }
                            }

                            //创建数据元素
                            XmlElement objEle = doc.CreateElement("SPEC-OBJECT");
                            // With an ORMId the identifier becomes ORMId_dataId; for example "A"
                            // and "42" give "A_42", which the reader splits at the underscore to
                            // recover both.
                            objEle.SetAttribute("IDENTIFIER", dataItem.dataId);
                            if (!string.IsNullOrEmpty(dataItem.ORMId))
                            {
                                objEle.SetAttribute("IDENTIFIER", dataItem.ORMId + "_" + dataItem.dataId);
                            }
                            objEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                            objEle.SetAttribute("LONG-NAME", dataItem.Name);
                            specObjectsElement.AppendChild(objEle);

                            // The values hold Name as XHTML and ForeignID as a string, each
                            // pointing at the definitions of this object's schema. ForeignID
                            // carries the model's ID, which the reader reads back into ID.
                            XmlElement valuesEle = doc.CreateElement("VALUES");
                            objEle.AppendChild(valuesEle);

                            // Name
                            CreateAttributeValueXHtmlNode(reqSchemaPropertys[dataItem.SchemaId].NameId, dataItem.Name, valuesEle);

                            // ForeignID
                            CreateAttributeValueStringNode(reqSchemaPropertys[dataItem.SchemaId].ForeignIDId, dataItem.ID, valuesEle);

                            // Text
                            if (!string.IsNullOrEmpty(reqSchemaPropertys[dataItem.SchemaId].TextId))
                            {
                                // Written even when this model's own Text is empty, as long as
                                // some model of the same schema has text.
                                CreateAttributeValueXHtmlNode(reqSchemaPropertys[dataItem.SchemaId].TextId, dataItem.Text, valuesEle);
                            }

                            // 几何位置
                            if (!string.IsNullOrEmpty(reqSchemaPropertys[dataItem.SchemaId].BoundsId) &&
                                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.dataId, out var data)
                                && DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, data, CustomizationExtend.ToStereotypeId("ObjectProperties", SchemaOrigin.TaggerValue)) &&
                                ExtendMethodService.TryGetDataProperty(data, "Bounds", out var boundsProperty))
                            {
                                // The value is looked up in the current workspace by dataId. It is
                                // written only if that data item has the stereotype from
                                // ToStereotypeId("ObjectProperties", ...) applied and has a Bounds
                                // property; otherwise the object gets no Bounds value.
                                CreateAttributeValueXHtmlNode(reqSchemaPropertys[dataItem.SchemaId].BoundsId, boundsProperty.Value, valuesEle);
                            }

                            // 写入节节点Type
                            childEle = doc.CreateElement("TYPE");
                            objEle.AppendChild(childEle);
                            parentEle = childEle;
                            childEle = doc.CreateElement("SPEC-OBJECT-TYPE-REF");
                            // The raw SchemaId, which equals the IDENTIFIER of the
                            // SPEC-OBJECT-TYPE written for this schema.
                            childEle.InnerText = dataItem.SchemaId;
                            parentEle.AppendChild(childEle);

                        }
                        else
                        {
                            // Every non-requirement model is written as a relation typed by its
                            // SchemaId.
                            string connectorSpecId = dataItem.SchemaId;
                            // 创建元素关系类型节点
                            if (!relationNames.Contains(connectorSpecId))
                            {
                                parentEle = specTypesElement;
                                childEle = doc.CreateElement("SPEC-RELATION-TYPE");
                                childEle.SetAttribute("IDENTIFIER", dataItem.SchemaId);
                                childEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                                // The relation type's LONG-NAME is the Type of the first model
                                // with this SchemaId; the reader turns that name back into each
                                // relation's Type.
                                childEle.SetAttribute("LONG-NAME", dataItem.Type);
                                parentEle.AppendChild(childEle);
                                parentEle = childEle;
                                childEle = doc.CreateElement("SPEC-ATTRIBUTES");
                                // The relation type gets an empty SPEC-ATTRIBUTES and each
                                // relation an empty VALUES, so a relation exports only its name
                                // and its ends.
                                parentEle.AppendChild(childEle);

                                relationNames.Add(connectorSpecId);
                            }

                            ReqifDataModel connector = dataItem;
                            XmlElement specRelationEle = doc.CreateElement("SPEC-RELATION");
                            specRelationEle.SetAttribute("IDENTIFIER", dataItem.dataId);
                            specRelationEle.SetAttribute("LAST-CHANGE", DateTime.Now.Date.ToShortDateString() + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                            specRelationEle.SetAttribute("LONG-NAME", dataItem.Name);
                            specRelationsElement.AppendChild(specRelationEle);
                            XmlElement specRelationValuesEle = doc.CreateElement("VALUES");
                            specRelationEle.AppendChild(specRelationValuesEle);

                            childEle = doc.CreateElement("TYPE");
                            specRelationEle.AppendChild(childEle);
                            parentEle = childEle;
                            childEle = doc.CreateElement("SPEC-RELATION-TYPE-REF");
                            childEle.InnerText = dataItem.SchemaId;
                            parentEle.AppendChild(childEle);

                            childEle = doc.CreateElement("TARGET");
                            specRelationEle.AppendChild(childEle);
                            parentEle = childEle;
                            childEle = doc.CreateElement("SPEC-OBJECT-REF");
                            // TARGET is written before SOURCE; the reader finds both by element
                            // name, so their order does not matter to it.
                            childEle.InnerText = connector.TargetId;
                            parentEle.AppendChild(childEle);

                            childEle = doc.CreateElement("SOURCE");
                            specRelationEle.AppendChild(childEle);
                            parentEle = childEle;
                            childEle = doc.CreateElement("SPEC-OBJECT-REF");
                            childEle.InnerText = connector.SourceId;
                            parentEle.AppendChild(childEle);
                        }
                    }

                    // 写入层级
                    if (writeChildrenNode)
                    {
                        // pkgs must not be null when writeChildrenNode is true, because a null
                        // throws here; the catch then returns false and no file is saved. Each
                        // package gets its own SPECIFICATIONS element holding one SPECIFICATION.
                        foreach (KeyValuePair<string, string> pkg in pkgs)
                        {
                            // The same list of all models with a parent is rebuilt for every
                            // package; when no model has a PId, no package is written at all.
                            List<ReqifDataModel> childrenDatas = dataModels.ToList().FindAll(a => !string.IsNullOrEmpty(a.PId));
                            if (childrenDatas != null && childrenDatas.Count() > 0)
                            {
                                // 创建子元素
                                XmlElement specificationsEle = doc.CreateElement("SPECIFICATIONS");
                                reqIFContentElement.AppendChild(specificationsEle);
                                XmlElement specificationEle = doc.CreateElement("SPECIFICATION");
                                specificationsEle.AppendChild(specificationEle);
                                specificationEle.SetAttribute("IDENTIFIER", pkg.Key);
                                specificationEle.SetAttribute("LONG-NAME", pkg.Value);
                                // The top-level children are the models whose PId is the package
                                // key, and WriteChildren descends through models whose PId is
                                // another model's dataId. For example, model 1 with PId P and
                                // model 2 with PId 1 give P, then 1, then 2 nested inside it.
                                List<ReqifDataModel> children = dataModels.ToList().FindAll(a => a.PId == pkg.Key && childrenDatas.ToList().Select(b => b.dataId).Contains(a.dataId));
                                XmlElement childrenEle = doc.CreateElement("CHILDREN");
                                specificationEle.AppendChild(childrenEle);
                                foreach (var item in children)
                                {
                                    WriteChildren(item, childrenEle);
                                }

                                // The package name is stored as an XHTML value bound to
                                // nameXhtmlId, the Name definition of the Package type declared
                                // above.
                                XmlElement valuesEle = doc.CreateElement("VALUES");
                                specificationEle.AppendChild(valuesEle);
                                XmlElement attributeValueXHtmlElement = doc.CreateElement("ATTRIBUTE-VALUE-XHTML");
                                attributeValueXHtmlElement.SetAttribute("IS-SIMPLIFIED", "false");
                                valuesEle.AppendChild(attributeValueXHtmlElement);

                                childEle = doc.CreateElement("THE-VALUE");
                                attributeValueXHtmlElement.AppendChild(childEle);
                                parentEle = childEle;
                                childEle = doc.CreateElement("ns2", "div", "http://www.w3.org/1999/xhtml");
                                childEle.InnerText = pkg.Value;
                                parentEle.AppendChild(childEle);

                                childEle = doc.CreateElement("DEFINITION");
                                attributeValueXHtmlElement.AppendChild(childEle);
                                parentEle = childEle;
                                childEle = doc.CreateElement("ATTRIBUTE-DEFINITION-XHTML-REF");
                                childEle.InnerText = nameXhtmlId;
                                parentEle.AppendChild(childEle);

                                XmlElement typeEle = doc.CreateElement("TYPE");
                                specificationEle.AppendChild(typeEle);
                                XmlElement specificationTypeRefEle = doc.CreateElement("SPECIFICATION-TYPE-REF");
                                // Links the SPECIFICATION to the Package type declared earlier
                                // under packSchemaId.
                                specificationTypeRefEle.InnerText = packSchemaId;
                                typeEle.AppendChild(specificationTypeRefEle);
                            }
                        }
                    }
                }

                // The file is saved only after the whole tree is built, so an exception anywhere
                // before this line writes no file.
                doc.Save(fileName);
                isOk = true;
            }
            catch (Exception ex)
            {
            }
            // False when any step threw; the exception itself is dropped.
            return isOk;
        }

        /// <summary>
        /// Reads a ReqIF file into a flat array of models: SPEC-OBJECTs whose type is a known
        /// object type, and SPEC-RELATIONs whose type is a known relation type. PId is filled from
        /// SPECIFICATION hierarchies and the result is sorted by ID. When pkgs is supplied, it
        /// receives each SPECIFICATION's IDENTIFIER and LONG-NAME. On any exception dataModels
        /// stays null and the result is false.
        /// </summary>
        public static bool GetRequrimentFromReqif(string fileName, out ReqifDataModel[] dataModels, bool isORM = false, Dictionary<string, string> pkgs = null)
        {
            // Stays true for files from other tools and turns false when the header carries the
            // same tool id that the writer emits; only while it is true does a "Section" value set
            // the ID.
            bool flag = true;
            bool isOk = false;
            dataModels = null;
            // Maps an object type IDENTIFIER to a map from that type's attribute-definition
            // IDENTIFIERs to their LONG-NAMEs, plus the type's own name under the key "LONG-NAME".
            Dictionary<string, Dictionary<string, string>> schemaDic
                = new Dictionary<string, Dictionary<string, string>>();
            // Maps a relation type IDENTIFIER to its LONG-NAME.
            Dictionary<string, string> relationDic = new Dictionary<string, string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNodeList toolNodes = doc.GetElementsByTagName("REQ-IF-HEADER");
                if (toolNodes != null && toolNodes.Count > 0)
                {
                    // Only the first REQ-IF-HEADER is examined, and only its direct children.
                    foreach (XmlNode item in toolNodes[0].ChildNodes)
                    {
                        if (item.Name == "REQ-IF-TOOL-ID" && item.InnerText == "Qualera")
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                XmlNodeList specNodes = doc.GetElementsByTagName("SPEC-OBJECT-TYPE");
                if (specNodes != null && specNodes.Count > 0)
                {
                    foreach (XmlNode node in specNodes)
                    {
                        // A type without an IDENTIFIER attribute makes the indexer return null,
                        // which throws and fails the whole import.
                        string schemaId = node.Attributes["IDENTIFIER"].Value;
                        if (node.ChildNodes.Count > 0)
                        {
                            // The type's first child node is read as its attribute list, matching
                            // the writer, which places SPEC-ATTRIBUTES first.
                            var childrenNodes = node.ChildNodes[0].ChildNodes;
                            Dictionary<string, string> datas = new Dictionary<string, string>();
                            foreach (XmlNode item in childrenNodes)
                            {
                                string id = item.Attributes["IDENTIFIER"].Value;
                                // Definitions with an empty IDENTIFIER are skipped, while a
                                // missing IDENTIFIER or LONG-NAME attribute throws.
                                if (string.IsNullOrEmpty(id))
                                {
                                    continue;
                                }
                                datas[id] = item.Attributes["LONG-NAME"].Value;
                            }
                            // The type name defaults to "Requirement" and later becomes the Type
                            // of every object of this type.
                            if ((node as XmlElement).HasAttribute("LONG-NAME"))
                            {
                                datas["LONG-NAME"] = node.Attributes["LONG-NAME"].Value.Trim();
                            }
                            else
                            {
                                datas["LONG-NAME"] = "Requirement";
                            }
                            schemaDic[schemaId] = datas;
                        }
                    }
                }
                XmlNodeList relations = doc.GetElementsByTagName("SPEC-RELATION-TYPE");
                if (relations != null && relations.Count > 0)
                {
                    foreach (XmlNode node in relations)
                    {
                        string schemaId = node.Attributes["IDENTIFIER"].Value;
                        if (!string.IsNullOrEmpty(schemaId))
                        {
                            // Relation types without a LONG-NAME are left out, and relations of
                            // those types are skipped below.
                            if (!string.IsNullOrEmpty(node.Attributes["LONG-NAME"]?.Value))
                            {
                                relationDic[schemaId] = node.Attributes["LONG-NAME"]?.Value;
                            }
                        }
                    }
                }

                List<ReqifDataModel> list = new List<ReqifDataModel>();

                // GetElementsByTagName matches the whole name, so SPEC-OBJECT-TYPE and
                // SPEC-OBJECT-REF elements are not included.
                XmlNodeList shapeElementXmlNodes = doc.GetElementsByTagName("SPEC-OBJECT");
                if (shapeElementXmlNodes != null && shapeElementXmlNodes.Count > 0)
                {
                    foreach (XmlNode item in shapeElementXmlNodes)
                    {
                        ReqifDataModel reqifDataModel = new ReqifDataModel();
                        reqifDataModel.dataId = item.Attributes["IDENTIFIER"]?.Value;
                        // An underscore after the first character splits the identifier: "A_42"
                        // gives ORMId "A" and dataId "42", and "A_42_7" gives dataId "42" with "7"
                        // dropped. A leading underscore keeps the identifier whole, and a missing
                        // IDENTIFIER leaves dataId null, which throws here.
                        if (reqifDataModel.dataId.Contains("_") && reqifDataModel.dataId.IndexOf('_') != 0)
                        {
                            string[] ids = reqifDataModel.dataId.Split('_');
                            reqifDataModel.dataId = ids[1];
                            reqifDataModel.ORMId = ids[0];
                        }

                        if (reqifDataModel != null)
                        {
                            // noExists turns true once the object's TYPE reference resolves;
                            // objects without a TYPE child are not added to the list.
                            bool noExists = false;
                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            foreach (XmlNode child in item.ChildNodes)
                            {
                                if (child.Name == "TYPE" && child.ChildNodes.Count > 0)
                                {
                                    string schemaId = child.ChildNodes[0].InnerText;
                                    // The indexer throws for a type id not read above, which
                                    // aborts the whole import.
                                    dic = schemaDic[schemaId];
                                    if (dic != null)
                                    {
                                        reqifDataModel.Type = schemaDic[schemaId]?["LONG-NAME"];
                                        noExists = true;
                                        break;
                                    }
                                }
                            }

                            if (noExists)
                            {
                                foreach (XmlNode child in item.ChildNodes)
                                {
                                    if (child.Name == "VALUES")
                                    {
                                        foreach (XmlNode node in child.ChildNodes)
                                        {
                                            // For string and integer values the first child is
                                            // expected to be DEFINITION, whose text is the
                                            // definition id. Only a definition named
                                            // ReqIF.ForeignID is read, taken from the THE-VALUE
                                            // attribute into ID.
                                            if (node.Name == "ATTRIBUTE-VALUE-STRING" || node.Name == "ATTRIBUTE-VALUE-INTEGER")
                                            {
                                                if (node.ChildNodes.Count > 0 && dic.ContainsKey(node.ChildNodes[0].InnerText)
                                                    && dic[node.ChildNodes[0].InnerText] == "ReqIF.ForeignID")
                                                {
                                                    reqifDataModel.ID = node.Attributes["THE-VALUE"].InnerText;
                                                }
                                            }
                                            else if (node.Name == "ATTRIBUTE-VALUE-XHTML")
                                            {
                                                string propertyName = string.Empty;
                                                if (node.ChildNodes.Count > 0)
                                                {
                                                    // DEFINITION and THE-VALUE are found by name, so
                                                    // either order works; the writer puts THE-VALUE
                                                    // first.
                                                    for (int i = 0; i < node.ChildNodes.Count; i++)
                                                    {
                                                        if (node.ChildNodes[i].Name == "DEFINITION" && dic.ContainsKey(node.ChildNodes[i].InnerText))
                                                        {
                                                            propertyName = dic[node.ChildNodes[i].InnerText];
                                                            break;
                                                        }
                                                    }

                                                    if (!string.IsNullOrEmpty(propertyName))
                                                    {
                                                        for (int i = 0; i < node.ChildNodes.Count; i++)
                                                        {
                                                            if (node.ChildNodes[i].Name == "THE-VALUE" && node.ChildNodes[i].ChildNodes.Count > 0)
                                                            {
                                                                // The text of THE-VALUE's first child, which in the
                                                                // writer's files is the div; InnerText flattens any
                                                                // nested markup to plain text.
                                                                string value = node.ChildNodes[i].ChildNodes[0].InnerText;
                                                                // Property names not listed here are ignored.
                                                                switch (propertyName)
                                                                {
                                                                    case "ReqIF.Name":
                                                                        reqifDataModel.Name = value;
                                                                        break;
                                                                    case "ELEMENT_ID":
                                                                        // An ELEMENT_ID value replaces the dataId taken from
                                                                        // the identifier unless isORM is set.
                                                                        if (!isORM)
                                                                        {
                                                                            reqifDataModel.dataId = value;
                                                                        }
                                                                        break;
                                                                    case "ReqIF.Text":
                                                                        reqifDataModel.Text = value;
                                                                        break;
                                                                    case "Section":
                                                                        // Section fills ID only for files from other tools;
                                                                        // in the writer's own files, ID comes from
                                                                        // ReqIF.ForeignID.
                                                                        if (flag)
                                                                        {
                                                                            reqifDataModel.ID = value;
                                                                        }
                                                                        break;
                                                                    case "Bounds":
                                                                        reqifDataModel.Bounds = value;
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Objects are added in document order, before any relation.
                                list.Add(reqifDataModel);
                            }
                        }
                    }
                }

                #region 获取连接器
                XmlNodeList connectorXmlNodes = doc.GetElementsByTagName("SPEC-RELATION");
                if (connectorXmlNodes != null && connectorXmlNodes.Count > 0)
                {
                    foreach (XmlNode item in connectorXmlNodes)
                    {
                        string schemaId = string.Empty;
                        foreach (XmlNode child in item.ChildNodes)
                        {
                            if (child.Name == "TYPE" && child.ChildNodes.Count > 0)
                            {
                                // The relation's type is the text of the first child of its first
                                // TYPE element; relations whose type is not in relationDic are
                                // skipped.
                                schemaId = child.ChildNodes[0].InnerText;
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(schemaId) && relationDic.ContainsKey(schemaId))
                        {
                            ReqifDataModel reqifDataModel = new ReqifDataModel();
                            reqifDataModel.dataId = item.Attributes["IDENTIFIER"]?.Value;
                            reqifDataModel.Type = relationDic[schemaId];
                            if (reqifDataModel != null)
                            {
                                foreach (XmlNode child in item.ChildNodes)
                                {
                                    string datId = string.Empty;
                                    if (child.Name == "TARGET" || child.Name == "SOURCE")
                                    {
                                        if (child.ChildNodes.Count > 0)
                                        {
                                            // Each end is the text of the first child, a
                                            // SPEC-OBJECT-REF in the writer's files. Relation ends
                                            // keep the raw identifiers and are not split at '_' as
                                            // object identifiers are.
                                            datId = child.ChildNodes[0].InnerText;
                                            if (child.Name == "TARGET")
                                            {
                                                reqifDataModel.TargetId = datId;
                                            }
                                            else if (child.Name == "SOURCE")
                                            {
                                                reqifDataModel.SourceId = datId;
                                            }
                                        }

                                    }
                                }
                                // A relation without a LONG-NAME attribute throws here and fails
                                // the import.
                                reqifDataModel.Name = item.Attributes["LONG-NAME"].Value;

                                // Relations are never given an ID, which keeps them after the
                                // objects once the list is sorted.
                                list.Add(reqifDataModel);
                            }
                        }
                    }
                }
                #endregion

                XmlNodeList pkgXmlNodes = doc.GetElementsByTagName("SPECIFICATION");
                if (pkgXmlNodes != null && pkgXmlNodes.Count > 0)
                {
                    foreach (XmlNode item in pkgXmlNodes)
                    {
                        string pid = item.Attributes["IDENTIFIER"].Value;
                        // Recorded only when the caller passed a dictionary, and existing keys are
                        // overwritten.
                        if (pkgs != null)
                        {
                            pkgs[pid] = item.Attributes["LONG-NAME"].Value;
                        }
                        foreach (XmlNode child in item.ChildNodes)
                        {
                            if (child.Name == "CHILDREN")
                            {
                                // Top-level hierarchy entries get this SPECIFICATION's id as their
                                // PId.
                                SetPid(list, pid, child);
                            }
                        }
                    }
                }

                // 排序
                for (int i = 0; i < list.Count - 1; i++)
                {
                    // A bubble sort over adjacent pairs that swaps only when both IDs give a
                    // Version and the left one is greater; for example "1.10" before "1.9" becomes
                    // "1.9" then "1.10". An item whose ID gives null is never swapped, so nothing
                    // moves past it and only the runs between such items get ordered. Equal
                    // versions keep their order, and relations, which have no ID, stay at the end.
                    for (int j = 0; j < list.Count - 1 - i; j++)
                    {
                        Version objA = Number(list[j].ID);
                        Version objB = Number(list[j + 1].ID);
                        if (objA != null && objB != null && objA.CompareTo(objB) > 0)
                        {
                            var temp = list[j];
                            list[j] = list[j + 1];
                            list[j + 1] = temp;
                        }
                    }
                }
                // Set only after every step succeeded, so a failed import leaves the out parameter
                // null.
                dataModels = list.ToArray();
                isOk = true;
            }
            catch (Exception)
            {
            }
            return isOk;
        }
        /// <summary>
        /// The number an ID is sorted by: the ID reduced to digits and dots, read as a Version, so "REQ-3"
        /// gives 3.0 and "1.10" sorts after "1.9" rather than before it as a string would (a bare number such
        /// as "7" is padded to "7.0"). An ID that gives none (none at all, as relations have, no digits, more
        /// than four parts) gives null and keeps its place.
        /// </summary>
        private static Version Number(string id)
        {
            // A null ID is treated as empty, which becomes ".0", fails to parse and gives null.
            string no = id ?? string.Empty;
            // The dot is checked before non-digits are stripped, so "2-1" becomes "2-1.0" and then
            // "21.0": separate digit groups merge into one number.
            if (!no.Contains('.'))
            {
                no = no + ".0";
            }
            return Version.TryParse(Regex.Replace(no, @"[^0-9.]+", ""), out Version number) ? number : null;
        }

        /// <summary>
        /// Walks a CHILDREN element whose children are SPEC-HIERARCHY entries. The model referenced
        /// by each entry's OBJECT gets pid as its PId, and the method then recurses into that
        /// entry's nested CHILDREN with the referenced id as the new pid. Models are matched by
        /// dataId with List.Find, so only the first of any duplicates is updated, and references to
        /// unknown ids are passed over.
        /// </summary>
        private static void SetPid(List<ReqifDataModel> list, string pid, XmlNode childrenNode)
        {
            foreach (XmlNode item in childrenNode.ChildNodes)
            {
                string dataId = string.Empty;
                foreach (XmlNode cItem in item.ChildNodes)
                {
                    if (cItem.Name == "OBJECT")
                    {
                        // The OBJECT's first child, a SPEC-OBJECT-REF in the writer's files, holds
                        // the id; an OBJECT with no children throws and fails the whole import.
                        dataId = cItem.ChildNodes[0].InnerText;
                        ReqifDataModel reqifDataModel = list.Find(a => a.dataId == dataId);
                        if (reqifDataModel != null && !string.IsNullOrEmpty(pid))
                        {
                            reqifDataModel.PId = pid;
                        }
                        break;
                    }
                }

                foreach (XmlNode cItem in item.ChildNodes)
                {
                    if (cItem.Name == "CHILDREN")
                    {
                        // If this entry had no OBJECT, dataId is still empty, and that empty pid
                        // leaves its descendants' PId unset.
                        SetPid(list, dataId, cItem);
                        break;
                    }
                }
            }
        }
    }
}
