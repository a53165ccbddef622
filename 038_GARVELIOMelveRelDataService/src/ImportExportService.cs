/*
 * Moves model data between the current work and external files or view objects. Export methods
 * read items, map sets and their properties through DataExtends and ExtendMethodService, then
 * write XML through XmlService or return view objects built from the project tree. Import methods
 * read a diagram view, an M-file, a customization file, a schema file or a JSON file, create items
 * with DataExtends.CreateInstance, register them through AddNew or DataStorageService.AddNewData,
 * and show them through ProductTreeServiceProxyer. Every method works on
 * SingleApp.Instance().CurrentWork, so a work must be open before any call. Most public methods
 * catch exceptions and report a failure as false, null or a log entry.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using System.Xml.XPath;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.Proxyer;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// Holds no fields. Every method reads and writes the current work obtained through
    /// SingleApp.Instance(), so a change made by an import is visible to any later export.
    /// </summary>
    public class ImportExportService
    {
        /// <summary>
        /// 导出Block模型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="fullPath"></param>
        public void ExportXML(DataItem dataItem, string fullPath)
        {
            // Writes one item and its direct children to an XML file as an ElementPackage holding
            // a single element whose attributes are the children. Any failure in the lookups or in
            // serialization is only written to the console, so the caller gets no signal.
            try
            {
                ElementPackage elementPackage = new();

                // The element takes the item's id, its display value as Name, and the caption of
                // its model kind as Type.
                PackagedElement packagedElement = new()
                {
                    Id = dataItem.Id,
                    Name = dataItem.Value,
                    Type = ExtendMethodService.GetModelCaption(dataItem)
                };

                // Attributes come only from the item's direct children. When that lookup fails,
                // Attributes is not assigned here.
                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> dataList))
                {
                    List<OwnedAttribute> attributes = new List<OwnedAttribute>();

                    foreach (var item in dataList)
                    {
                        // Every child becomes an attribute with Visibility fixed to public.
                        // DefaultValue starts empty and is filled below from the child's own
                        // properties.
                        OwnedAttribute attrib = new OwnedAttribute
                        {
                            Id = item.Id,
                            Name = item.Value,
                            Type = ExtendMethodService.GetModelCaption(item),
                            Visibility = "public",
                            DefaultValue = new DefaultValue()
                        };

                        // The child's "type" property goes into DefaultValue.Type, not into the
                        // attribute's Type, which already holds the caption.
                        if (ExtendMethodService.TryGetDataProperty(item, "type", out var type))
                        {
                            attrib.DefaultValue.Type = type.Value;

                        }
                        // A child without a "type" or "defaultValue" property leaves that
                        // DefaultValue field unset and is still exported.
                        if (ExtendMethodService.TryGetDataProperty(item, "defaultValue", out var defaultValue))
                        {
                            attrib.DefaultValue.Value = defaultValue.Value;
                        }

                        attributes.Add(attrib);
                    }
                    packagedElement.Attributes = attributes;
                }

                // The package holds exactly one element: the exported item itself.
                elementPackage.Elements.Add(packagedElement);

                //序列化
                XmlService.Instance().SerializeToXml(fullPath, elementPackage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Writes a map set and the items bound to its shapes as a DiagramView XML file. This is
        /// the layout ImportDiagram reads back: Diagram holds the map set's header, Graphics its
        /// elements, DataRelations one relation per bound element, and DataItems the source items
        /// of those relations.
        /// </summary>
        public void ExportDiagram(DataItem dataItem, string fullPath)
        {
            try
            {
                // The view is filled from the current work. The passed item is used only for its
                // id.
                DiagramView view = new DiagramView();

                // When dataItem.Id is not a map set, the view is still written but has no Diagram,
                // which ImportDiagram treats as nothing to create.
                if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, dataItem.Id, out MapSetModel mapSet))
                {
                    view.Diagram = new SerializableDataItem
                    {
                        Id = mapSet.Id,
                        Value = mapSet.Value,
                        SchemaId = mapSet.SchemaId,
                        OwnerId = mapSet.OwnerId,
                        Version = mapSet.Version,
                    };
                    // ToList takes a snapshot of the element dictionary's values before the loop
                    // runs.
                    foreach (var element in mapSet.ElementModels.Values.ToList())
                    {
                        view.Graphics.Add(element.TransformSerializable());

                        // Only the first relation that targets the element is exported; any others
                        // targeting it are not written.
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, element.Id, out var dataRelations))
                        {
                            view.DataRelations.Add(dataRelations[0].TransformSerializable());

                            //添加关系条目中的关联源条目
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataRelations[0].SourceId, out var sourceData) &&
                                !view.DataItems.Exists(o => o.Id == sourceData.Id))
                            {
                                // The Exists check keeps a single copy of a source item that is
                                // bound to several shapes. ImportDiagram later maps each exported
                                // id to exactly one new id.
                                view.DataItems.Add(sourceData.TransformSerializable());
                            }

                        }
                    }
                }

                // Exceptions in this method are caught and dropped, so a failed export does not
                // reach the caller.
                XmlService.Instance().SerializeToXml(fullPath, view);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 数据反序列化
        /// </summary>
        /// <param name="fullPath"></param>
        public DiagramView TransformToDiagramView(string fullPath)
        {
            // Any error, such as a missing file or XML that does not fit DiagramView, returns
            // null. Callers must check the result before passing it to ImportDiagram.
            try
            {
                DiagramView view = null;
                using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    // A new XmlSerializer is built on each call. The using block already closes
                    // the stream; the explicit Close only ends it earlier.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(DiagramView));
                    view = (DiagramView)xmlSerializer.Deserialize(fs);
                    fs.Close();
                }
                return view;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Recreates a DiagramView as a new map set under ownerId, named newName. Every shape and
        /// data item gets a fresh GUID, so the copy never reuses the ids it was exported with. The
        /// method returns true when view.Diagram is null, without creating anything. It logs any
        /// exception and returns false. The progress window is closed on both paths.
        /// </summary>
        public bool ImportDiagram(DiagramView view, string ownerId, string newName)
        {
            try
            {
                ProgressService.Instance().Show("正在生成数据，请稍等...");
                // A view without a Diagram skips all creation but still returns true.
                if (view.Diagram != null)
                {
                    string packageId = string.Empty;
                    // The new map set is created from the exported diagram's schema, not from its
                    // id. Its own id comes from CreateInstance.
                    var mapSet = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, view.Diagram.SchemaId, ownerId);
                    mapSet.Value = newName;

                    // packageId stays empty when ownerId has no package owner, and AddNewData and
                    // AddNew then receive the empty string.
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var packageModel))
                    {
                        packageId = packageModel.Id;
                    }
                    DataStorageService.Instance().AddNewData(mapSet, packageId);

                    // These are the working lists: translated shapes, translated data items,
                    // translated relation ends, and the items handed to the tree at the end.
                    List<SerializableElementItem> views = new List<SerializableElementItem>();
                    List<SerializableDataItem> datas = new List<SerializableDataItem>();
                    List<SerializableDataItem> relation = new List<SerializableDataItem>();
                    List<DataItem> newAddDataProcess = new List<DataItem>();

                    // keyValues maps each exported id to a new GUID. Shape ids are entered first,
                    // then data item ids. A repeated id keeps the GUID it received first, so every
                    // reference to it points at the same new item.
                    Dictionary<string, string> keyValues = new Dictionary<string, string>();

                    foreach (var elementView in view.Graphics)
                    {
                        if (!keyValues.ContainsKey(elementView.Id))
                        {
                            keyValues.Add(elementView.Id, Guid.NewGuid().ToString());
                        }
                    }

                    foreach (var data in view.DataItems)
                    {
                        if (!keyValues.ContainsKey(data.Id))
                        {
                            keyValues.Add(data.Id, Guid.NewGuid().ToString());
                        }
                    }

                    // Each shape is copied with Id, OwnerId, AttachId and DependId translated
                    // through keyValues. All other fields are copied as they are.
                    foreach (var elementView in view.Graphics)
                    {
                        SerializableElementItem newElement = new()
                        {
                            Id = keyValues.GetValueOrEmpty(elementView.Id),
                            OwnerId = keyValues.GetValueOrEmpty(elementView.OwnerId),
                            AttachId = keyValues.GetValueOrEmpty(elementView.AttachId),
                            DependId = keyValues.GetValueOrEmpty(elementView.DependId),
                            ElementType = elementView.ElementType,
                            Name = elementView.Name,
                            BusinessId = elementView.BusinessId,
                            ElementInfo = elementView.ElementInfo,
                            Version = elementView.Version,
                            Caption = elementView.Caption,
                            Mark = new List<SerializableDictionary>(),
                        };
                        // A Mark value that is one of the exported ids is replaced by its new
                        // GUID, so marks pointing at other shapes or items follow the copy; any
                        // other value is kept as text. Example: when keyValues maps g1 to N1, a
                        // mark whose Value is g1 becomes N1.
                        foreach (var item in elementView.Mark)
                        {
                            if (keyValues.ContainsKey(item.Value))
                            {
                                newElement.Mark.Add(new SerializableDictionary() { key = item.key, Value = keyValues[item.Value] });
                            }
                            else
                            {
                                newElement.Mark.Add(new SerializableDictionary() { key = item.key, Value = item.Value });
                            }
                        }
                        views.Add(newElement);
                    }

                    // Data items get the same translation for their own id, owner, SourceId and
                    // TargetId, so relation-type items keep pointing at the copied ends.
                    foreach (var dataItem in view.DataItems)
                    {
                        SerializableDataItem newDataItem = new()
                        {
                            Id = keyValues.GetValueOrEmpty(dataItem.Id),
                            OwnerId = keyValues.GetValueOrEmpty(dataItem.OwnerId),
                            Value = dataItem.Value,
                            Version = dataItem.Version,
                            SchemaId = dataItem.SchemaId,
                            SourceId = keyValues.GetValueOrEmpty(dataItem.SourceId),
                            TargetId = keyValues.GetValueOrEmpty(dataItem.TargetId),
                            RelationType = dataItem?.RelationType,
                            DataProperties = new List<SerializableDataProperty>(),
                        };

                        // Properties receive brand new ids that are not recorded in keyValues, and
                        // they are attached to the data item's new id.
                        foreach (var Property in dataItem.DataProperties)
                        {
                            newDataItem.DataProperties.Add(new SerializableDataProperty
                            {
                                Id = Guid.NewGuid().ToString(),
                                Value = Property.Value,
                                SchemaId = Property.SchemaId,
                                Version = Property.Version,
                                OwnerId = newDataItem.Id,
                            });
                        }

                        datas.Add(newDataItem);
                    }

                    // Only the two ends of each exported relation are kept, as new ids. These
                    // pairs decide below which data item is bound to which shape.
                    foreach (var mapSetRelation in view.DataRelations)
                    {
                        relation.Add(new SerializableDataItem()
                        {
                            SourceId = keyValues.GetValueOrEmpty(mapSetRelation.SourceId),
                            TargetId = keyValues.GetValueOrEmpty(mapSetRelation.TargetId)
                        });
                    }

                    //节点添加关联关系（输入与架构信号）  
                    Dictionary<string, string> dicGuids = new Dictionary<string, string>();
                    //boundarys
                    foreach (var element in views)
                    {
                        // Worked case: Graphics g1 and g2, DataItems d1 and a relation d1→g1
                        // become N1, N2, N3 and N3→N1. Shape N1 finds relation N3→N1, so data N3
                        // is stored, dicGuids[N1] is set to N3, and a relation N3→N1 is added. N2
                        // has no relation and is only added as a shape.
                        var currentElement = element.Transform();
                        // Shapes are always re-owned by the new map set, whatever their OwnerId
                        // was translated to above.
                        currentElement.OwnerId = mapSet.Id;
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentElement);

                        // Find returns the first pair whose target is this shape, which matches
                        // ExportDiagram writing one relation per shape.
                        var bindRelation = relation.Find(o => o.TargetId == element.Id);

                        if (bindRelation != null)
                        {
                            var data = datas.Find(o => o.Id == bindRelation.SourceId);
                            if (data != null)
                            {
                                // A data item left without an owner after translation is placed
                                // under the new map set.
                                if (string.IsNullOrEmpty(data.OwnerId))
                                {
                                    data.OwnerId = mapSet.Id;
                                }

                                // dicGuids records the shape id and the id of the data bound to
                                // it. The second pass reads it to place items under the data of
                                // the shape they are attached to.
                                dicGuids.Add(currentElement.Id, data.Id);

                                var dataItem = data.Transform();

                                // The data item is stored through DataStorageService under the
                                // package id. The relation from the data to the shape is added
                                // under the same package.
                                DataStorageService.Instance().AddNewData(dataItem, packageId);

                                var dataRelation = new global::MelveRel.AppFrame.Interface.DataRelation
                                {
                                    SourceId = data.Id,
                                    TargetId = currentElement.Id,
                                };

                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageId, dataRelation);
                                // Only items added in this first pass are collected for the tree
                                // refresh at the end.
                                newAddDataProcess.Add(dataItem);
                            }
                        }
                    }

                    //庞加莱图绑定架构信号
                    foreach (var element in views)
                    {
                        // The second pass handles only shapes whose Mark has a non-empty
                        // BusinessID entry.
                        var currentElement = element.Transform();
                        currentElement.OwnerId = mapSet.Id;
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentElement);
                        if (currentElement.Mark.ContainsKey("BusinessID") && !string.IsNullOrEmpty(currentElement.Mark["BusinessID"]))
                        {
                            // The bound data item is owned by the data of the shape named in
                            // AttachId, if that shape was bound in the first pass; otherwise it is
                            // owned by the new map set. Example: a shape attached to N1 in the
                            // worked case gets owner N3.
                            string packageIdStr = dicGuids.ContainsKey(currentElement.AttachId) ? dicGuids[currentElement.AttachId] : mapSet.Id;
                            var bindRelation = relation.Find(o => o.TargetId == element.Id);
                            if (bindRelation != null)
                            {
                                var data = datas.Find(o => o.Id == bindRelation.SourceId);
                                if (data != null)
                                {
                                    data.OwnerId = packageIdStr;
                                    var dataItem = data.Transform();
                                    // Assigning through the indexer instead of Add means a shape
                                    // already bound in the first pass is overwritten without an
                                    // exception.
                                    dicGuids[currentElement.Id] = data.Id;
                                    // The item is stored only when no item with that id exists
                                    // yet. The relation below is added in either case.
                                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.Id, out var dataTmp))
                                    {
                                        DataStorageService.Instance().AddNewData(dataItem, packageId);
                                    }
                                    var dataRelation = new global::MelveRel.AppFrame.Interface.DataRelation
                                    {
                                        SourceId = data.Id,
                                        TargetId = currentElement.Id,
                                    };

                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageId, dataRelation);
                                }
                            }
                        }
                    }
                    // The tree receives the map set and the items collected in the first pass.
                    ProductTreeServiceProxyer.Instance().AddTreeNode(mapSet);
                    ProductTreeServiceProxyer.Instance().AddTreeNodes(newAddDataProcess);

                }
                ProgressService.Instance().Close();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false. Items added before the exception
                // are not removed.
                Log.Error(ex.Message, ex);
                ProgressService.Instance().Close();
                return false;
            }
        }

        public bool TryImportXMLFile(string ownerID, string filePath)
        {
            return true;
        }

        /// <summary>
        /// 接入信号
        /// </summary>
        /// <param name="ownerID"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool TryImportMFile(string ownerID, string filePath, out DataItem newDataItem)
        {
            // Builds a constraint block from the file parsed by SloverModel.ParsingMFile. It
            // creates the block under ownerID, a Constraint child pointing back at the block, an
            // OpaqueExpression holding the function name and body, and one ConstraintParameter per
            // data port. It then copies the file into the project under the block's id. Each new
            // item is registered under the package owner of ownerID and shown in the product tree.
            try
            {
                newDataItem = null;
                #region 创建约束块

                // When CreateInstance yields null, all work is skipped and true is still returned,
                // with newDataItem null.
                DataItem newConstraintBlock = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "ConstraintBlock".ToSchemaId(), ownerID);
                if (newConstraintBlock != null)
                {
                    // Without a package owner the block is never added and false is returned,
                    // while newDataItem is still null.
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerID, out BusinessModel bm))
                    {
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, newConstraintBlock);
                    }
                    else
                    {
                        return false;
                    }

                    // Parsing happens after the block has been added. If parsing throws, the catch
                    // returns false and the added block stays in the work.
                    var sloverModel = SloverModel.ParsingMFile(filePath);

                    newConstraintBlock.Value = sloverModel.NameAs;

                    //add tree node
                    ProductTreeServiceProxyer.Instance().AddTreeNode(newConstraintBlock);

                    // newDataItem is set here, but the catch resets it to null. The caller
                    // therefore sees the block only when the whole import succeeds.
                    newDataItem = newConstraintBlock;

                    DataItem constraint = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                                            "Constraint".ToSchemaId(),
                                            newConstraintBlock.Id);

                    if (constraint != null)
                    {
                        // constrainedElement ties the constraint to its block. The constraint's
                        // owner from CreateInstance is the block, but it is registered under the
                        // package id.
                        ExtendMethodService.TrySetDataPropertyValue(constraint, "constrainedElement", newConstraintBlock.Id);
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, constraint);

                        DataItem opaqueExpression = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                                            "OpaqueExpression".ToSchemaId(),
                                            constraint.Id);

                        if (opaqueExpression != null)
                        {
                            // FuncName goes into body and Body into nameExpression, and language
                            // is fixed to matlab. specification is set only after the expression
                            // is added, so it refers to an item that exists.
                            ExtendMethodService.TrySetDataPropertyValue(opaqueExpression, "body", sloverModel.FuncName);
                            ExtendMethodService.TrySetDataPropertyValue(opaqueExpression, "nameExpression", sloverModel.Body);
                            ExtendMethodService.TrySetDataPropertyValue(opaqueExpression, "language", "matlab");

                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, opaqueExpression);

                            ExtendMethodService.TrySetDataPropertyValue(constraint, "specification", opaqueExpression.Id);

                            ProductTreeServiceProxyer.Instance().AddTreeNode(constraint);

                            ProductTreeServiceProxyer.Instance().AddTreeNode(opaqueExpression);
                        }

                    }

                    // Each data port becomes a ConstraintParameter under the block, named after
                    // the port.
                    foreach (var item in sloverModel.DataPorts)
                    {
                        var schemaId = string.Empty;

                        DataItem constraintParameter = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                                                    "ConstraintParameter".ToSchemaId(),
                                                    newConstraintBlock.Id);

                        if (constraintParameter != null)
                        {
                            // The port's DataTypes is compared as lowercase text. bool maps to the
                            // Boolean type with LiteralBoolean values, and int maps to Integer
                            // with LiteralInteger. Anything else maps to Real with LiteralReal;
                            // for example, a value whose text is Double lowercases to double and
                            // falls to the default case.
                            var type = item.DataTypes.ToString().ToLower();

                            switch (type)
                            {
                                case "bool":
                                    type = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Boolean", false);
                                    schemaId = "LiteralBoolean".ToSchemaId();
                                    break;
                                case "int":
                                    type = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Integer", false);
                                    schemaId = "LiteralInteger".ToSchemaId();
                                    break;
                                default:
                                    type = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Real", false);
                                    schemaId = "LiteralReal".ToSchemaId();
                                    break;
                            }

                            ExtendMethodService.TrySetDataPropertyValue(constraintParameter, "type", type);
                            // The port description is stored in the property named "To Do".
                            ExtendMethodService.TrySetDataPropertyValue(constraintParameter, "To Do", item.Description);

                            constraintParameter.Value = item.Name;

                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, constraintParameter);

                            //add tree node
                            ProductTreeServiceProxyer.Instance().AddTreeNode(constraintParameter);

                            // A default literal is created only for ports with a non-empty Value.
                            // Its kind is the schemaId chosen in the switch, and the parameter's
                            // defaultValue refers to it by id.
                            if (!String.IsNullOrEmpty(item.Value))
                            {
                                var literalValue = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                                schemaId,
                                constraintParameter.Id);

                                ExtendMethodService.TrySetDataPropertyValue(literalValue, "value", item.Value);
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, literalValue);

                                ExtendMethodService.TrySetDataPropertyValue(constraintParameter, "defaultValue", literalValue.Id);


                                //add tree node
                                ProductTreeServiceProxyer.Instance().AddTreeNode(literalValue);
                            }
                            // The tree node name is refreshed last, after the type and default
                            // value have been set on the parameter.
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(constraintParameter);
                        }


                    }

                    ////复制模型文件到工程目录
                    FileOperationService.Instance().CopyFileToProject(FileType.MatlabFile, filePath, newConstraintBlock.Id);
                    #endregion
                }

                return true;
            }
            catch (Exception ex)
            {
                // On failure the out value is cleared. Nothing added before the exception is
                // undone.
                newDataItem = null;
                return false;
            }
        }

        /// <summary>
        /// Reads a text model file line by line. It takes the model name from the line starting
        /// with model and one ModelicaParameter per declaration line, then sets Direct on
        /// parameters named in equation lines. It returns true only when a name and at least one
        /// parameter were found; both out values are assigned even when it returns false.
        /// </summary>
        private bool TryParseMOFile(string filePath, out string modelName, out List<ModelicaParameter> parameters)
        {
            // isEquation turns on at the equation line and stays on for the rest of the file.
            bool isEquation = false;
            modelName = string.Empty;
            parameters = new List<ModelicaParameter>();
            using (StreamReader reader = new StreamReader(filePath))
            {
                string lineStr;
                // Each line is trimmed before matching. ReadLine returns null at the end of the
                // file, which ends the loop.
                while ((lineStr = reader.ReadLine()?.Trim()) != null)
                {
                    // The keyword tests run before the isEquation branch. Inside the equation
                    // section, a line starting with one of these words is still read as a
                    // declaration, not as an equation. A later model line replaces the name.
                    if (lineStr.StartsWith("model"))
                    {
                        modelName = lineStr.Replace("model", "").Trim();
                    }
                    else if (lineStr.StartsWith("parameter"))
                    {
                        parameters.Add(CreatePara(lineStr));
                    }
                    else if (lineStr.StartsWith("Real"))
                    {
                        parameters.Add(CreatePara(lineStr));
                    }
                    else if (lineStr.StartsWith("Integer"))
                    {
                        parameters.Add(CreatePara(lineStr));
                    }
                    else if (lineStr.StartsWith("Bool"))
                    {
                        parameters.Add(CreatePara(lineStr));
                    }
                    else if (lineStr.StartsWith("String"))
                    {
                        parameters.Add(CreatePara(lineStr));
                    }
                    else if (lineStr.StartsWith("equation"))
                    {
                        isEquation = true;
                    }
                    else if (isEquation)
                    {
                        // Only lines with exactly one = are used. A second = makes datas.Length 3
                        // or more, and such lines are skipped.
                        if (lineStr.Contains("="))
                        {
                            var datas = lineStr.Split('=');
                            if (datas.Length == 2)
                            {
                                // Each side is split on brackets, the four arithmetic operators
                                // and ';', with empty pieces dropped. A side holding one name sets
                                // that parameter's Direct to 1; a side holding several names sets
                                // each to 0. Example: y=k*x; gives a left side of [y], so y gets
                                // 1, and a right side of [k, x], so k and x get 0.
                                var inputs = datas[0].Split(new char[] { '(', ')', '+', '-', '*', '/', ';' }, StringSplitOptions.RemoveEmptyEntries);
                                if (inputs.Length == 1)
                                {
                                    var e = parameters.Find(o => o.Name == inputs[0]);
                                    if (e != null)
                                    {
                                        e.Direct = 1;
                                    }
                                }
                                else if (inputs.Length > 1)
                                {
                                    foreach (var item in inputs)
                                    {
                                        var e = parameters.Find(o => o.Name == item);
                                        if (e != null)
                                        {
                                            e.Direct = 0;
                                        }
                                    }
                                }

                                // The right side follows the same rule, so a=b; sets both a and b
                                // to 1. A later equation line can overwrite a Direct value set
                                // earlier.
                                var outputs = datas[1].Split(new char[] { '(', ')', '+', '-', '*', '/', ';' }, StringSplitOptions.RemoveEmptyEntries);
                                if (outputs.Length == 1)
                                {
                                    var e = parameters.Find(o => o.Name == outputs[0]);
                                    if (e != null)
                                    {
                                        e.Direct = 1;
                                    }
                                }
                                else if (outputs.Length > 1)
                                {
                                    foreach (var item in outputs)
                                    {
                                        var e = parameters.Find(o => o.Name == item);
                                        if (e != null)
                                        {
                                            e.Direct = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(modelName) && parameters.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits a declaration on spaces and picks fields by position. With a leading parameter
        /// keyword, type, name and value sit at positions 1, 2 and 4: parameter Real k = 2; gives
        /// Real, k and 2. Otherwise they sit at positions 0, 1 and 3: Real x = 3; gives Real, x and
        /// 3. Real y; leaves Value unset. The trailing ';' is removed from the name and the value.
        /// </summary>
        private ModelicaParameter CreatePara(string str)
        {
            ModelicaParameter modelicaParameter = new ModelicaParameter();
            if (str.StartsWith("parameter"))
            {
                string[] strArray = str.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (i == 1)
                    {
                        modelicaParameter.Type = strArray[i];
                    }
                    else if (i == 2)
                    {
                        modelicaParameter.Name = strArray[i].TrimEnd(';');
                    }
                    else if (i == 4)
                    {
                        modelicaParameter.Value = strArray[i].TrimEnd(';');
                    }
                }
            }
            else
            {
                string[] strArray = str.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (i == 0)
                    {
                        modelicaParameter.Type = strArray[i];
                    }
                    else if (i == 1)
                    {
                        modelicaParameter.Name = strArray[i].TrimEnd(';');
                    }
                    else if (i == 3)
                    {
                        modelicaParameter.Value = strArray[i].TrimEnd(';');
                    }
                }
            }

            return modelicaParameter;

        }

        /// <summary>
        /// Flattens the cached tree list into a JHModelView and writes it as XML to filePath. Each
        /// node that is not virtual and whose State is not 1 becomes one JHDataModel, built from
        /// its data item or, failing that, from its map set. The method has no exception handling,
        /// so errors reach the caller; otherwise it returns true.
        /// </summary>
        public bool TryExportJHModelView(string filePath)
        {
            // TreeListAllDataSource is iterated as given, without recursing into sub nodes.
            var allNodeList = TreeListDataCacheService.Instance().TreeListAllDataSource;
            JHModelView modelView = new JHModelView();
            modelView.JHDataModels = new List<JHDataModel>();
            foreach (var node in allNodeList)
            {
                // Virtual nodes and nodes with State 1 are left out. A node that is neither a data
                // item nor a map set is skipped without notice.
                if (!node.VirtualNode && node.State != 1)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out var dataItem))
                    {
                        // type is used only further down, to override Type for tables and
                        // matrices.
                        var type = ExtendMethodService.GetDataType(dataItem);
                        JHDataModel dataModel = new JHDataModel
                        {
                            Id = dataItem.Id,
                            Name = dataItem.Value,
                            OwnerId = dataItem.OwnerId,
                            SourceId = dataItem.SourceId,
                            TargetId = dataItem.TargetId,
                        };
                        // Type starts as the name of the schema's inherent meta class, when one is
                        // found.
                        if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var metaClass, out var stereotypes) && metaClass != null)
                        {
                            dataModel.Type = metaClass.Name;
                        }

                        // Any item with both ends set is marked as a relation.
                        if (!String.IsNullOrEmpty(dataModel.SourceId) && !String.IsNullOrEmpty(dataModel.TargetId))
                        {
                            dataModel.IsRelation = true;
                        }

                        // Applied Stereotype holds ';'-separated ids. Each id that resolves is
                        // replaced by its item's name, and the names are joined with ','. Example:
                        // s1;s2 naming A and B gives A,B. An id that does not resolve is dropped.
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "Applied Stereotype", out var appliedStereotype))
                        {
                            string ids = string.Empty;
                            var strList = appliedStereotype.Value.ToListBySplit(';');
                            foreach (var str in strList)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, str, out var stereotypeData))
                                {
                                    ids = ids + stereotypeData.Value + ",";
                                }
                            }
                            dataModel.ApplyStereotypes = ids.TrimEnd(',');
                        }

                        // Table and Matrix replace the meta class name set above.
                        if(type == EnumDataType.Table)
                        {
                            dataModel.Type = "Table";
                        }
                        else if (type == EnumDataType.Matrix)
                        {
                            dataModel.Type = "Matrix";
                        }

                        // Only properties whose schema definition is found are exported. Of those,
                        // only non-empty values that differ from the schema default are kept.
                        // Applied Stereotype is skipped because it is already in ApplyStereotypes.
                        foreach (var property in dataItem.DataProperties)
                        {
                            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, property.SchemaId, out var schemaPropertyItem))
                            {
                                if (property.Value == schemaPropertyItem.DefaultValue || string.IsNullOrEmpty(property.Value))
                                {
                                    continue;
                                }

                                if (schemaPropertyItem.Name == "Applied Stereotype")
                                {
                                    continue;
                                }

                                JHPropertyModel propertyModel = new JHPropertyModel();
                                propertyModel.Name = schemaPropertyItem.Name;
                                propertyModel.Value = property.Value;

                                dataModel.JHPropertyModels.Add(propertyModel);
                            }
                        }

                        modelView.JHDataModels.Add(dataModel);
                    }
                    else if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, node.DataId, out var mapSet))
                    {
                        // Map sets get the fixed type Diagram and carry only stereotype names, no
                        // properties.
                        JHDataModel dataModel = new JHDataModel
                        {
                            Id = mapSet.Id,
                            Name = mapSet.Value,
                            OwnerId = mapSet.OwnerId,
                            Type = "Diagram",
                        };


                        if (ExtendMethodService.TryGetDataProperty(mapSet, "Applied Stereotype", out var appliedStereotype))
                        {
                            string ids = string.Empty;
                            var strList = appliedStereotype.Value.ToListBySplit(';');
                            foreach (var str in strList)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, str, out var stereotypeData))
                                {
                                    ids = ids + stereotypeData.Value + ",";
                                }
                            }
                            dataModel.ApplyStereotypes = ids.TrimEnd(',');
                        }
                        modelView.JHDataModels.Add(dataModel);
                    }
                }
            }

            //序列化
            XmlService.Instance().SerializeToXml(filePath, modelView);
            return true;
        }

        /// <summary>
        /// Walks the whole project tree and returns a ModelView with one DataModel per exported
        /// item or map set, without writing a file.
        /// </summary>
        public ModelView TryExportModelViewForORM()
        {
            // Pre-order depth-first walk: a node is processed before its SubNodes, so each owner
            // appears in DataModels before its descendants. A null list ends that branch of the
            // recursion.
            void TraverseTree(IEnumerable<MTreeNodeEntity> nodes, Action<MTreeNodeEntity> processAction)
            {
                if (nodes == null) return;
                foreach (var node in nodes)
                {
                    processAction(node);
                    TraverseTree(node.SubNodes, processAction);
                }
            }

            // The tree is built by GenerateTreeDataSourceBy from the project instance, not read
            // from TreeListAllDataSource as in the JH export.
            var treeNodeList = TreeListDataCacheService.Instance().GenerateTreeDataSourceBy(DataStorageService.Instance().ProjectInstance);



            ModelView modelView = new ModelView();
            modelView.DataModels = new List<DataModel>();
            TraverseTree(treeNodeList, (MTreeNodeEntity entity) =>
            {
                // return leaves only the lambda for this node. Its children are still visited,
                // because TraverseTree recurses regardless.
                if (entity.VirtualNode || entity.State == 1) return;

                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
                {
                    var type = ExtendMethodService.GetDataType(dataItem);
                    // Every item model carries the current project mode's key as ProjectId. Map
                    // set entries below do not.
                    DataModel dataModel = new DataModel
                    {
                        Id = dataItem.Id,
                        Name = dataItem.Value,
                        OwnerId = dataItem.OwnerId,
                        SourceId = dataItem.SourceId,
                        TargetId = dataItem.TargetId,
                        ProjectId = SingleApp.Instance().CurrentWork.ProjectMode.Key,
                    };



                    // Customized elements take their type name and icon from the schema of their
                    // first customization target. Custom diagrams take caption and icon from the
                    // diagram definition and are flagged IsDiagram. Other items keep Type unset.
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customizationItem))
                    {
                        if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, customizationItem.CustomizationTarget[0], out var schemaDataItem) && schemaDataItem != null)
                        {
                            var schemaData = schemaDataItem;
                            if (!string.IsNullOrEmpty(schemaData.Icon))
                            {
                                dataModel.Icon = schemaData.Icon;
                            }
                            dataModel.Type = schemaData.NameAs;
                            dataModel.IsDiagram = false;
                        }
                    }
                    else if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var metaDiagram))
                    {
                        dataModel.IsDiagram = true;
                        dataModel.Type = metaDiagram.Caption;
                        dataModel.Icon = metaDiagram.Icon;
                    }


                    if (!String.IsNullOrEmpty(dataModel.SourceId) && !String.IsNullOrEmpty(dataModel.TargetId))
                    {
                        dataModel.IsRelation = true;
                    }

                    // For items derived from Requirement, the id and text values are added as
                    // properties when they are non-empty, known to the schema and different from
                    // its default.
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Requirement".ToSchemaId()))
                    {
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "id", out var reqId))
                        {
                            if (!string.IsNullOrEmpty(reqId.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqId.SchemaId, out var reqIdKeyValuePairs))
                            {
                                if (reqId.Value == reqIdKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqId.Value))
                                {
                                    // This return ends the lambda for the whole node, so a
                                    // requirement whose id equals the schema default is not added
                                    // to DataModels at all.
                                    return;
                                }

                                if (reqIdKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    return;
                                }
                                PropertyModel propertyModel = new PropertyModel();
                                propertyModel.Name = reqIdKeyValuePairs.Name;
                                propertyModel.Value = reqId.Value;

                                dataModel.PropertyModels.Add(propertyModel);
                            }
                        }
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "text", out var reqText))
                        {
                            if (!string.IsNullOrEmpty(reqText.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqText.SchemaId, out var reqTextKeyValuePairs))
                            {
                                if (reqText.Value == reqTextKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqText.Value))
                                {
                                    // The same early return applies to text: a value equal to the
                                    // default drops the whole node, not just the property.
                                    return;
                                }

                                if (reqTextKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    return;
                                }
                                PropertyModel propertyModel2 = new PropertyModel();
                                propertyModel2.Name = reqTextKeyValuePairs.Name;
                                propertyModel2.Value = reqText.Value;

                                dataModel.PropertyModels.Add(propertyModel2);
                            }
                        }
                    }

                    // A non-empty reqID is copied to ReqId for any item, whether it is a
                    // requirement or not.
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "reqID", out var reqGarvelioID))
                    {
                        if (!string.IsNullOrEmpty(reqGarvelioID.Value))
                        {
                            dataModel.ReqId = reqGarvelioID.Value;
                        }
                    }

                    modelView.DataModels.Add(dataModel);

                }
                else if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, entity.DataId, out var mapSet))
                {
                    // Map sets get the fixed type Diagram, with no project id or icon.
                    DataModel dataModel = new DataModel
                    {
                        Id = mapSet.Id,
                        Name = mapSet.Value,
                        OwnerId = mapSet.OwnerId,
                        Type = "Diagram",
                    };

                    modelView.DataModels.Add(dataModel);
                }
            });

            return modelView;
        }
        
        /// <summary>
        /// Builds an SYSDMModelView from the project tree. It follows the ORM export but adds type
        /// ids, matrix and requirement flags, and document properties for packages.
        /// </summary>
        public SYSDMModelView TryExportModelViewForSYSDM()
        {
            var treeNodeList = TreeListDataCacheService.Instance().GenerateTreeDataSourceBy(DataStorageService.Instance().ProjectInstance);
            SYSDMModelView modelView = new SYSDMModelView();
            modelView.DataModels = new List<SYSDMDataModel>();

            // Only the top-level entries of treeNodeList are visited. SubNodes are not walked
            // here, unlike the ORM export.
            foreach (var entity in treeNodeList)
            {
                if (entity.VirtualNode || entity.State == 1) continue;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
                {
                    var  type = ExtendMethodService.GetDataType(dataItem);
                    // Name comes from the tree entry's display name, not from dataItem.Value as in
                    // the other exports.
                    SYSDMDataModel dataModel = new SYSDMDataModel
                    {
                        Id = dataItem.Id,
                        Name = entity.Name,
                        OwnerId = dataItem.OwnerId,
                        SourceId = dataItem.SourceId,
                        TargetId = dataItem.TargetId,
                        ProjectId = SingleApp.Instance().CurrentWork.ProjectMode.Key,
                    };



                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customizationItem))
                    {
                        if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, customizationItem.CustomizationTarget[0], out var schemaDataItem) && schemaDataItem != null)
                        {
                            var schemaData = schemaDataItem;
                            if (!string.IsNullOrEmpty(schemaData.Icon))
                            {
                                dataModel.Icon = schemaData.Icon;
                            }
                            dataModel.Type = schemaData.NameAs;
                            dataModel.TypeId = schemaData.Id;
                            dataModel.IsDiagram = false;
                        }
                    }
                    else if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var metaDiagram))
                    {
                        // A custom diagram whose data type is Matrix is flagged IsMatrix instead
                        // of IsDiagram.
                        if (type != EnumDataType.Matrix)
                            dataModel.IsDiagram = true;
                        else
                            dataModel.IsMatrix = true;

                        dataModel.Type = metaDiagram.Caption;
                        dataModel.TypeId = metaDiagram.Id;
                        dataModel.Icon = metaDiagram.Icon;
                    }


                    if (!String.IsNullOrEmpty(dataModel.SourceId) && !String.IsNullOrEmpty(dataModel.TargetId))
                    {
                        dataModel.IsRelation = true;
                    }

                    // Items derived from Package add DocumentID and DocumentVersion under the same
                    // filter used for requirement properties.
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Package".ToSchemaId()))
                    {
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "DocumentID", out var reqId))
                        {
                            if (!string.IsNullOrEmpty(reqId.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqId.SchemaId, out var reqIdKeyValuePairs))
                            {
                                if (reqId.Value == reqIdKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqId.Value))
                                {
                                    // continue skips the rest of this entity, so its model is
                                    // never added to DataModels when such a value equals its
                                    // schema default. The same applies to every continue below.
                                    continue;
                                }

                                if (reqIdKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    continue;
                                }
                                PropertyModel propertyModel = new PropertyModel();
                                propertyModel.Name = reqIdKeyValuePairs.Name;
                                propertyModel.Value = reqId.Value;

                                dataModel.PropertyModels.Add(propertyModel);
                            }
                        }

                        if (ExtendMethodService.TryGetDataProperty(dataItem, "DocumentVersion", out var reqVersion))
                        {
                            if (!string.IsNullOrEmpty(reqVersion.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqVersion.SchemaId, out var reqTextKeyValuePairs))
                            {
                                if (reqVersion.Value == reqTextKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqVersion.Value))
                                {
                                    continue;
                                }

                                if (reqTextKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    continue;
                                }
                                PropertyModel propertyModel2 = new PropertyModel();
                                propertyModel2.Name = reqTextKeyValuePairs.Name;
                                propertyModel2.Value = reqVersion.Value;

                                dataModel.PropertyModels.Add(propertyModel2);
                            }
                        }
                    }

                    // Requirements are flagged and export id, text and reqID as properties. Unlike
                    // the ORM export, reqID becomes a property here and ReqId is not set.
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Requirement".ToSchemaId()))
                    {
                        dataModel.IsRequirement = true;
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "id", out var reqId))
                        {
                            if (!string.IsNullOrEmpty(reqId.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqId.SchemaId, out var reqIdKeyValuePairs))
                            {
                                if (reqId.Value == reqIdKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqId.Value))
                                {
                                    continue;
                                }

                                if (reqIdKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    continue;
                                }
                                PropertyModel propertyModel = new PropertyModel();
                                propertyModel.Name = reqIdKeyValuePairs.Name;
                                propertyModel.Value = reqId.Value;

                                dataModel.PropertyModels.Add(propertyModel);
                            }
                        }
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "text", out var reqText))
                        {
                            if (!string.IsNullOrEmpty(reqText.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqText.SchemaId, out var reqTextKeyValuePairs))
                            {
                                if (reqText.Value == reqTextKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqText.Value))
                                {
                                    continue;
                                }

                                if (reqTextKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    continue;
                                }
                                PropertyModel propertyModel2 = new PropertyModel();
                                propertyModel2.Name = reqTextKeyValuePairs.Name;
                                propertyModel2.Value = reqText.Value;

                                dataModel.PropertyModels.Add(propertyModel2);
                            }
                        }

                        if (ExtendMethodService.TryGetDataProperty(dataItem, "reqID", out var reqGarvelioID))
                        {
                            if (!string.IsNullOrEmpty(reqGarvelioID.Value) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reqGarvelioID.SchemaId, out var reqTextKeyValuePairs))
                            {
                                if (reqGarvelioID.Value == reqTextKeyValuePairs.DefaultValue || string.IsNullOrEmpty(reqGarvelioID.Value))
                                {
                                    continue;
                                }

                                if (reqTextKeyValuePairs.Name == "Applied Stereotype")
                                {
                                    continue;
                                }
                                PropertyModel propertyModel2 = new PropertyModel();
                                propertyModel2.Name = reqTextKeyValuePairs.Name;
                                propertyModel2.Value = reqGarvelioID.Value;

                                dataModel.PropertyModels.Add(propertyModel2);
                            }
                        }

                    }

                    modelView.DataModels.Add(dataModel);

                }
                else if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, entity.DataId, out var mapSet))
                {
                    // Map set entries carry their schema id as TypeId.
                    SYSDMDataModel dataModel = new SYSDMDataModel
                    {
                        Id = mapSet.Id,
                        Name = mapSet.Value,
                        OwnerId = mapSet.OwnerId,
                        Type = "Diagram",
                        TypeId= mapSet.SchemaId,
                    };

                    modelView.DataModels.Add(dataModel);
                }
            }

            return modelView;
        }

        /// <summary>
        /// 构建IDE包
        /// </summary>
        /// <param name="pkgName"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool TryExportIDESystemModel(string pkgName, string filePath)
        {
            // Exports the Block-derived items under the package named pkgName as an IDESystemModel
            // XML file. Each block becomes a system, with its value properties as parameters and
            // its block-typed part or reference properties as subsystem references.
            IDESystemModel iDESystemModel = new IDESystemModel();
            string packageId = string.Empty;
            // The first project business entry whose value name equals pkgName gives the package
            // id. With no match, nothing is written and false is returned.
            foreach (var module in SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness)
            {
                if (module.Value.Value == pkgName)
                {
                    packageId = module.Key;
                    break;
                }
            }
            if (string.IsNullOrEmpty(packageId))
            {
                return false;
            }

            // When the lookup under the package fails, the model is still written, with no systems
            // added.
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, packageId, out var dataList))
            {
                foreach (var node in dataList)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(node.SchemaId, "Block".ToSchemaId()))
                    {
                        iDESystemModel.Systems.Add(CreateIDESystem(node));
                    }
                }
            }

            XmlService.Instance().SerializeToXml(filePath, iDESystemModel);
            return true;
        }

        /// <summary>
        /// Builds one system from a block's direct children. ValueProperty children become
        /// parameters. PartProperty or ReferenceProperty children whose "type" property names a
        /// Block become subsystems holding that block's id. Other children are ignored.
        /// </summary>
        private IDESystem CreateIDESystem(DataItem dataItem)
        {
            IDESystem iDESystem = new IDESystem();
            iDESystem.Id = dataItem.Id;
            iDESystem.Name = dataItem.Value;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var dataList))
            {
                foreach (var data in dataList)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "ValueProperty".ToSchemaId()))
                    {
                        iDESystem.Parameters.Add(CreateIDEParameter(data));
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "PartProperty".ToSchemaId()) || CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "ReferenceProperty".ToSchemaId()))
                    {
                        if (ExtendMethodService.TryGetDataProperty(data, "type", out var dataProperty) &&
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataTypeValue) &&
                        CustomizationExtend.IsGeneralizationFrom(dataTypeValue.SchemaId, "Block".ToSchemaId())
                        )
                        {
                            IDESubSystem system = new IDESubSystem();
                            system.RefId = dataTypeValue.Id;

                            iDESystem.SubSystems.Add(system);
                        }
                    }
                }
            }

            return iDESystem;
        }

        /// <summary>
        /// Fills a parameter from a value property. Type is the type item's name for the Bool, Int,
        /// Real and String meta types, and the type item's id for any other type. Value is the
        /// displayed default value when one can be read.
        /// </summary>
        private IDEParameter CreateIDEParameter(DataItem dataItem)
        {
            IDEParameter iDEParameter = new IDEParameter();
            iDEParameter.Id = dataItem.Id;
            iDEParameter.Name = dataItem.Value;

            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var dataProperty) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataTypeValue))
            {
                var type = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, dataTypeValue.Id);
                switch (type)
                {
                    case MetaDataType.Bool:
                    case MetaDataType.Int:
                    case MetaDataType.Real:
                    case MetaDataType.String:
                        iDEParameter.Type = dataTypeValue.Value;
                        break;
                    default:
                        iDEParameter.Type = dataTypeValue.Id;
                        break;
                }
            }

            if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "defaultValue", out string valueStr, out ValueCategory category))
            {
                iDEParameter.Value = valueStr;
            }

            return iDEParameter;
        }

        /// <summary>
        /// Reads an IDESystemModel file and writes each parameter's Value into the first
        /// ValueSpecification child of the item whose id matches the parameter.
        /// TryExportIDESystemModel set that id to the value property's id. Systems, subsystems and
        /// names in the file are not read back.
        /// </summary>
        public void UpdateIDESystemParameter(string filePath)
        {
            try
            {
                    // A missing file skips everything, including the save below.
                    if (System.IO.File.Exists(filePath))
                    {
                        var iDESystemModel = XmlService.Instance().DeserializeFromXml<IDESystemModel>(filePath);
                        if (iDESystemModel != null)
                        {
                            foreach (var system in iDESystemModel.Systems)
                            {
                                foreach (var para in system.Parameters)
                                {
                                    // Parameters whose id no longer exists in the work are
                                    // skipped.
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, para.Id, out var existData))
                                    {
                                        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, existData.Id, out var childDataList))
                                        {
                                            foreach (var data in childDataList)
                                            {
                                                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "ValueSpecification".ToSchemaId()))
                                                {
                                                    data.TrySetValueSpecificationValue(para.Value, false);
                                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(data, existData);
                                                    existData.ModifyElementItem();
                                                    // break stops after the first ValueSpecification
                                                    // child, so at most one value is written per
                                                    // parameter.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    // The project is saved once after all parameters, and only when the file
                    // existed.
                    DataStorageService.Instance().SaveProjectData();
                }
            }
            catch (Exception ex)
            {
                Log.Error("更新IDE系统参数", ex);
            }
        }

        /// <summary>
        /// Imports customization definitions read by the customization service. For each one, it
        /// makes sure the package path in MarkId exists under ownerID, then creates a Customization
        /// item there with its settings, meta properties, derived property specifications and
        /// property groups. It returns false when the file yields no customizations or on any
        /// exception. The progress window is closed in finally either way.
        /// </summary>
        public bool TryImportCMCFile(string ownerID, string filePath)
        {
            try
            {
                ProgressService.Instance().Show("正在导入，请稍等...");
                var mode = SingleApp.Instance().ResourceManager.CustomizaitonService.ReadFrom(filePath);
                if (mode != null && mode.Customizations != null)
                {
                    foreach (var item in mode.Customizations)
                    {
                        //创建个性化自定义规则中的包层级
                        string currentOwnerId = ownerID;
                        if (!string.IsNullOrEmpty(item.MarkId))
                        {
                            // MarkId is a '-'-separated path of package names walked down from
                            // ownerID. An existing child package with the same name is reused and
                            // descended into.
                            var strList = item.MarkId.ToListBySplit('-');
                            int i = 0;
                            foreach (string pkgName in strList)
                            {
                                bool isNew = false;
                                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, currentOwnerId, out var packageList))
                                {
                                    if (!packageList.Exists(o => o.Value == pkgName))
                                    {
                                        isNew = true;
                                    }
                                    else
                                    {
                                        // Find uses the same predicate as Exists, so it finds a
                                        // package here.
                                        currentOwnerId = packageList.Find(o => o.Value == pkgName).Id;
                                    }
                                }
                                else
                                {
                                    // When the owner's children cannot be read, the package is
                                    // treated as missing and created.
                                    isNew = true;
                                }

                                // A missing package gets a deterministic id from GetKey over the
                                // path up to this level. Example: MarkId Sys-Sub with neither
                                // package present gives keys from Customization_Sys_ and
                                // Customization_Sys_Sub_, so the same path always yields the same
                                // ids.
                                if (isNew)
                                {
                                    string str = string.Empty;
                                    for(int j = 0;j <= i; j++)
                                    {
                                        str = str + strList[j] + "_";
                                    }
                                    var key = GetKey("Customization_" + str);

                                    var packageModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Package".ToSchemaId(), currentOwnerId, key);
                                    if (packageModel != null)
                                    {
                                        packageModel.Value = pkgName;
                                        // The next level is looked up under key, the id passed to
                                        // CreateInstance for the new package.
                                        currentOwnerId = key;
                                        DataStorageService.Instance().AddNewData(packageModel, "");
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(packageModel);
                                    }
                                }
                                i++;
                            }
                        }
                        // The customization item takes its id from the file's item.Id.
                        var itemModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Customization".ToSchemaId(), currentOwnerId, item.Id);
                        if (itemModel != null)
                        {
                            itemModel.Value = item.Name;
                            // Text settings are stored as given. List settings are joined with
                            // ';', the separator TryExportCustomizationMode splits on when reading
                            // them back. Null settings are left untouched.
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentOwnerId, itemModel);
                            if (item.Caption != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("Caption", item.Caption);
                            }
                            if (item.Abbreviation != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("Abbreviation", item.Abbreviation);
                            }
                            if (item.CustomizationTarget != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("CustomizationTarget", String.Join(";", item.CustomizationTarget));
                            }
                            if (item.Category != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("Category", item.Category);
                            }
                            if (item.ApplyToSource != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("ApplyToSource", String.Join(";", item.ApplyToSource));
                            }
                            if (item.ApplyToTarget != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("ApplyToTarget", String.Join(";", item.ApplyToTarget));
                            }
                            if (item.AllowedRelationships != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("AllowedRelationships", String.Join(";", item.AllowedRelationships));
                            }
                            if (item.DisallowedRelationships != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("DisallowedRelationships", String.Join(";", item.DisallowedRelationships));
                            }
                            if (item.HiddenOwnedDiagrams != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("HiddenOwnedDiagrams", String.Join(";", item.HiddenOwnedDiagrams));
                            }
                            if (item.HiddenOwnedTypes != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("HiddenOwnedTypes", String.Join(";", item.HiddenOwnedTypes));
                            }
                            if (item.SuggestedOwnedDiagrams != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("SuggestedOwnedDiagrams", String.Join(";", item.SuggestedOwnedDiagrams));
                            }
                            if (item.SuggestedOwnedTypes != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("SuggestedOwnedTypes", String.Join(";", item.SuggestedOwnedTypes));
                            }
                            if (item.TypesForSource != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("TypesForSource", String.Join(";", item.TypesForSource));
                            }
                            if (item.TypesForTarget != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("TypesForTarget", String.Join(";", item.TypesForTarget));
                            }
                            if (item.PossibleOwners != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("PossibleOwners", String.Join(";", item.PossibleOwners));
                            }
                            if (item.StandardExpertConfiguration != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("StandardExpertConfiguration", item.StandardExpertConfiguration);
                            }
                            if (item.NotUsedUMLProperties != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("NotUsedUMLProperties", item.NotUsedUMLProperties);
                            }
                            if (item.ParticipantEndType != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("ParticipantEndType", item.ParticipantEndType);
                            }
                            if (item.NodeDisplayFormat != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("NodeDisplayFormat", item.NodeDisplayFormat);
                            }
                            if (item.MapDisplayFormat != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("MapDisplayFormat", item.MapDisplayFormat);
                            }
                            if (item.TextDisplayFormat != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("TextDisplayFormat", item.TextDisplayFormat);
                            }
                            if (item.QuickCreateByDrag != null)
                            {
                                itemModel.TrySetInherentDataPropertyValue("QuickCreateByDrag", String.Join(";", item.QuickCreateByDrag));
                            }
                            ProductTreeServiceProxyer.Instance().AddTreeNode(itemModel);

                            // Meta properties are created as children of the customization but
                            // registered with AddNew under the original ownerID, not under the
                            // package path. Derived property specifications and property groups
                            // below are handled the same way.
                            if (item.MetaProperties != null)
                            {
                                foreach (var metaProperty in item.MetaProperties)
                                {
                                    var metaPropertyModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "MetaProperty".ToSchemaId(), itemModel.Id, metaProperty.Id);
                                    if (metaPropertyModel != null)
                                    {
                                        metaPropertyModel.Value = metaProperty.NewName;
                                        if (!string.IsNullOrEmpty(metaProperty.OriginProperty))
                                        {
                                            metaPropertyModel.TrySetInherentDataPropertyValue("originProperty", metaProperty.OriginProperty);
                                        }
                                        if (!string.IsNullOrEmpty(metaProperty.NewName))
                                        {
                                            metaPropertyModel.TrySetInherentDataPropertyValue("newName", metaProperty.NewName);
                                        }
                                        // newTypes is written only when the array has at least one
                                        // entry.
                                        if (metaProperty.NewTypes != null && metaProperty.NewTypes.Length > 0)
                                        {
                                            metaPropertyModel.TrySetInherentDataPropertyValue("newTypes", string.Join(";", metaProperty.NewTypes));
                                        }

                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, metaPropertyModel);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(metaPropertyModel);
                                    }
                                }
                            }

                            if (item.DerivedPropertySpecifications != null)
                            {
                                foreach (var derivedPropertySpecification in item.DerivedPropertySpecifications)
                                {
                                    var derivedPropertySpecificationModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "DerivedPropertySpecification".ToSchemaId(), itemModel.Id, derivedPropertySpecification.Id);
                                    if (derivedPropertySpecificationModel != null)
                                    {
                                        derivedPropertySpecificationModel.Value = derivedPropertySpecification.Name;

                                        if (!string.IsNullOrEmpty(derivedPropertySpecification.Caption))
                                        {
                                            derivedPropertySpecificationModel.TrySetInherentDataPropertyValue("caption", derivedPropertySpecification.Caption);
                                        }
                                        if (!string.IsNullOrEmpty(derivedPropertySpecification.Expression))
                                        {
                                            derivedPropertySpecificationModel.TrySetInherentDataPropertyValue("express", derivedPropertySpecification.Expression);
                                        }

                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, derivedPropertySpecificationModel);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(derivedPropertySpecificationModel);
                                    }
                                }
                            }

                            if (item.PropertyGroups != null)
                            {
                                foreach (var propertyGroup in item.PropertyGroups)
                                {
                                    var propertyGroupModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "PropertyGroup".ToSchemaId(), itemModel.Id, propertyGroup.Id);
                                    if (propertyGroupModel != null)
                                    {
                                        propertyGroupModel.Value = propertyGroup.TitleBarName;
                                        if (propertyGroup.Properties != null)
                                        {
                                            propertyGroupModel.TrySetInherentDataPropertyValue("properties", String.Join(";", propertyGroup.Properties));
                                        }
                                        if (propertyGroup.Columns != null)
                                        {
                                            propertyGroupModel.TrySetInherentDataPropertyValue("columns", String.Join(";", propertyGroup.Columns));
                                        }
                                        // The three flags are always written, as their ToString
                                        // text, True or False.
                                        propertyGroupModel.TrySetInherentDataPropertyValue("useAsNode", propertyGroup.UseAsNode.ToString());
                                        propertyGroupModel.TrySetInherentDataPropertyValue("showGroupInElementSpecification", propertyGroup.ShowGroupInElementSpecification.ToString());
                                        propertyGroupModel.TrySetInherentDataPropertyValue("showGroupInQuickProperties", propertyGroup.ShowGroupInQuickProperties.ToString());
                                        propertyGroupModel.TrySetInherentDataPropertyValue("titleBarName", propertyGroup.TitleBarName);
                                        propertyGroupModel.TrySetInherentDataPropertyValue("titleBarDescription", propertyGroup.TitleBarDescription);

                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, propertyGroupModel);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(propertyGroupModel);
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                // Any exception turns into false. Items created before it remain in the work.
                return false;
            }
            finally
            {
                ProgressService.Instance().Close();
            }
        }

        /// <summary>
        /// Reads the Customization items of ownerDataItem back into a CustomizationMode, reversing
        /// the settings written by TryImportCMCFile. Text properties are copied as they are, and
        /// ';'-joined ones are split back into arrays.
        /// </summary>
        public bool TryExportCustomizationMode(DataItem ownerDataItem,out CustomizationMode customizationMode)
        {
            customizationMode = null;
            try
            {
                customizationMode = new CustomizationMode();

                // Without an IDataItemAccess service the method returns false, but
                // customizationMode is already a new, empty instance, not null.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var iDataItemAccess))
                {

                    var customizationDataItems = iDataItemAccess.GetChildDataBySchemaId(ownerDataItem.Id, "Customization".ToSchemaId());
                    foreach (var customizeItem in customizationDataItems)
                    {
                        CustomizationItem newCustomizeItem = new CustomizationItem();
                        newCustomizeItem.Name = customizeItem.Value;
                        newCustomizeItem.Id = customizeItem.Id;
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "Abbreviation", out var abbreviationDataProperty))
                        {
                            newCustomizeItem.Abbreviation = abbreviationDataProperty.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "AllowedRelationships", out var allowedRelationshipsDataProperty))
                        {
                            // Split keeps empty entries, so an empty stored value becomes an array
                            // holding one empty string.
                            newCustomizeItem.AllowedRelationships= allowedRelationshipsDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "ApplyToSource", out var applyToSourceProperty))
                        {
                            newCustomizeItem.ApplyToSource = applyToSourceProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "ApplyToTarget", out var applyToTargetProperty))
                        {
                            newCustomizeItem.ApplyToTarget = applyToTargetProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "Caption", out var captionProperty))
                        {
                            newCustomizeItem.Caption = captionProperty.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "Category", out var categoryDataProperty))
                        {
                            newCustomizeItem.Category = categoryDataProperty.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "CustomizationTarget", out var customizationTargetDataProperty))
                        {
                            newCustomizeItem.CustomizationTarget = customizationTargetDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "DisallowedRelationships", out var disallowedRelationshipsDataProperty))
                        {
                            newCustomizeItem.DisallowedRelationships = disallowedRelationshipsDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "BindingElementType", out var bindingElementTypesDataProperty))
                        {
                            newCustomizeItem.BindingElementType = bindingElementTypesDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "HiddenOwnedDiagrams", out var hiddenOwnedDiagramsDataProperty))
                        {
                            newCustomizeItem.HiddenOwnedDiagrams = hiddenOwnedDiagramsDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "HiddenOwnedTypes", out var hiddenOwnedTypesDataProperty))
                        {
                            newCustomizeItem.HiddenOwnedTypes= hiddenOwnedTypesDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "ParticipantEndType", out var participantEndTypeDataProperty))
                        {
                            newCustomizeItem.ParticipantEndType = participantEndTypeDataProperty.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "PossibleOwners", out var possibleOwnersDataProperty))
                        {
                            newCustomizeItem.PossibleOwners = possibleOwnersDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "StandardExpertConfiguration", out var standardExpertConfigurationDataProperty))
                        {
                            newCustomizeItem.StandardExpertConfiguration = standardExpertConfigurationDataProperty.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "SuggestedOwnedDiagrams", out var suggestedOwnedDiagramsDataProperty))
                        {
                            newCustomizeItem.SuggestedOwnedDiagrams= suggestedOwnedDiagramsDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "SuggestedOwnedTypes", out var suggestedOwnedTypesDataProperty))
                        {
                            newCustomizeItem.SuggestedOwnedTypes = suggestedOwnedTypesDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "TypesForSource", out var typesForSourcesDataProperty))
                        {
                            newCustomizeItem.TypesForSource = typesForSourcesDataProperty.Value.Split(';');
                        }
                        if (ExtendMethodService.TryGetDataProperty(customizeItem, "TypesForTarget", out var typesForTargetsDataProperty))
                        {
                            newCustomizeItem.TypesForTarget = typesForTargetsDataProperty.Value.Split(';');
                        }
                        customizationMode.Customizations.Add(newCustomizeItem);
                    }
                    return  true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                // After an exception, customizationMode may hold a partly filled instance while
                // false is returned.
                return false;
            }
        }

        /// <summary>
        /// Imports a schema file as stereotypes with properties, or as enumerations with literals,
        /// each placed in a package named after its MarkId under owner. It then adds Extension or
        /// Generalization relations between them. Ids from the file are reused for the created
        /// items.
        /// </summary>
        public bool TryImportQualeraSchemaFile(string owner,string filePath)
        {
            try
            {
                var mode = SingleApp.Instance().ResourceManager.SchemaService.ReadFrom(filePath);
                if (mode != null && mode.SchemaDatas!=null)
                {
                    var currentOwnerId = owner;
                    // isNew becomes true when a direct child of owner already has the MarkId as
                    // its name; that child then becomes the owner. Otherwise a new package named
                    // MarkId is created under owner. An empty MarkId also takes the create branch.
                    var isNew = false;
                    //匹配规则
                    foreach (var schemaData in mode.SchemaDatas)
                    {
                        isNew = false;
                        if (!string.IsNullOrEmpty(schemaData.MarkId))
                        {
                            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, owner, out var dataItems))
                            {
                                foreach (var dataItem in dataItems)
                                {
                                    if (dataItem.Value == schemaData.MarkId)
                                    {
                                        isNew = true;
                                        currentOwnerId = dataItem.Id;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isNew)
                        {
                            var packageModel = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Package".ToSchemaId(), owner);
                            if (packageModel != null)
                            {
                                packageModel.Value = schemaData.MarkId;
                                DataStorageService.Instance().AddNewData(packageModel, "");
                                ProductTreeServiceProxyer.Instance().AddTreeNode(packageModel);
                                currentOwnerId = packageModel.Id;
                            }
                        }
                        if (schemaData != null)
                        {
                            var data = schemaData;
                            // Entries whose Origin is 6 become enumerations with one literal per
                            // property. All others become stereotypes with one Property per
                            // property.
                            if (data.Origin != 6)
                            {
                                var stereotype = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Stereotype".ToSchemaId(), currentOwnerId, data.Id);
                                if (stereotype != null)
                                {
                                    stereotype.Value = data.Name;
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentOwnerId, stereotype);
                                    ProductTreeServiceProxyer.Instance().AddTreeNode(stereotype);

                                    if (data.Properties != null)
                                    {
                                        foreach (var dataProperty in data.Properties)
                                        {
                                            var property = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Property".ToSchemaId(), stereotype.Id, dataProperty.Id);
                                            if (property != null)
                                            {
                                                property.Id = dataProperty.Id;
                                                property.Value = dataProperty.Name;
                                                if (dataProperty.Control != null && dataProperty.Control.DataSourceType != null)
                                                {
                                                    // A property's type is set only when its Control
                                                    // supplies a data source type.
                                                    ExtendMethodService.TrySetDataPropertyValue(property, "type", dataProperty.Control.DataSourceType);
                                                }

                                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentOwnerId, property);
                                                ProductTreeServiceProxyer.Instance().AddTreeNode(property);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var enumeration = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Enumeration".ToSchemaId(), currentOwnerId, data.Id);
                                if (enumeration != null)
                                {
                                    enumeration.Value = data.Name;
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentOwnerId, enumeration);
                                    ProductTreeServiceProxyer.Instance().AddTreeNode(enumeration);

                                    if (data.Properties != null)
                                    {
                                        foreach (var dataProperty in data.Properties)
                                        {
                                            var enumerationLiteral = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "EnumerationLiteral".ToSchemaId(), enumeration.Id, dataProperty.Id);
                                            if (enumerationLiteral != null)
                                            {
                                                enumerationLiteral.Id = dataProperty.Id;
                                                enumerationLiteral.Value = dataProperty.Name;
                                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, currentOwnerId, enumerationLiteral);
                                                ProductTreeServiceProxyer.Instance().AddTreeNode(enumerationLiteral);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //匹配规则
                    foreach (var relation in mode.SchemaRelations)
                    {
                        var isGeneralization = false;
                        var key = string.Empty;
                        // extension maps to an Extension and generalization to a Generalization.
                        // Any other RelationType leaves key empty, and that empty key is passed to
                        // CreateInstance as it is.
                        if (relation.RelationType == "extension")
                        {
                            key = "Extension".ToSchemaId();
                            isGeneralization = false;
                        }
                        else if(relation.RelationType == "Generalization".ToLower())
                        {
                            key = "Generalization".ToSchemaId();
                            isGeneralization = true;
                        }
                        // The relation goes into the owner of its source item when that source
                        // exists. Otherwise currentOwnerId keeps the value left by the last schema
                        // entry.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.SourceId, out var sourceModel))
                        {
                            currentOwnerId = sourceModel.OwnerId;
                        }
                        var relationNode = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, key, currentOwnerId, relation.Id);
                        relationNode.SourceId = relation.SourceId;
                        relationNode.TargetId = relation.TargetId;
                        if (relation.Name != null)
                        {
                            relationNode.Value = relation.Name;
                        }
                        // A generalization is owned by its source item, and an extension by the
                        // owner found above.
                        relationNode.OwnerId = isGeneralization ? relation.SourceId : currentOwnerId;
                        // The relation is added to the package owning currentOwnerId when there is
                        // one. The tree node is added in every case.
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, currentOwnerId, out var packageOwner))
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageOwner.Id, relationNode);
                        }
                        ProductTreeServiceProxyer.Instance().AddTreeNode(relationNode);
                    }
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Merges a schema file into the work by id, placing everything under ownerID. Stereotypes,
        /// properties, enumerations and relations whose ids are already present are left as they
        /// are; only missing ones are created. Unlike the import above, no MarkId packages are
        /// made.
        /// </summary>
        public bool TryUpdateQualeraSchemaFile(string ownerID, string filePath)
        {
            try
            {
                var mode = SingleApp.Instance().ResourceManager.SchemaService.ReadFrom(filePath);
                if (mode != null && mode.SchemaDatas!=null)
                {
                    foreach (var schemaData in mode.SchemaDatas)
                    {
                        if (schemaData != null)
                        {
                            var data = schemaData;
                            if (data.Origin != 6)
                            {

                                DataItem stereotype = null;
                                // An existing stereotype is reused, and its missing properties are
                                // still added below.
                                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, schemaData.Id, out stereotype))
                                {
                                    //新增
                                    stereotype = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Stereotype".ToSchemaId(), ownerID, schemaData.Id);
                                    stereotype.Value = schemaData.Name;
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, stereotype);
                                    ProductTreeServiceProxyer.Instance().AddTreeNode(stereotype);
                                }
                                if (stereotype != null && schemaData.Properties != null)
                                {
                                    foreach (var dataProperty in schemaData.Properties)
                                    {
                                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Id, out var dataItem))
                                        {
                                            //新增
                                            var property = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Property".ToSchemaId(), stereotype.Id, dataProperty.Id);
                                            if (property != null)
                                            {
                                                property.Id = dataProperty.Id;
                                                property.Value = dataProperty.Name;
                                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, property);

                                                if (dataProperty.Control != null && dataProperty.Control.DataSourceType != null)
                                                {
                                                    ExtendMethodService.TrySetDataPropertyValue(property, "type", dataProperty.Control.DataSourceType);
                                                }
                                                ProductTreeServiceProxyer.Instance().AddTreeNode(property);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //is enum
                                DataItem enumeration = null;
                                // Literals are created only together with a new enumeration; an
                                // existing enumeration gets no new literals.
                                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, schemaData.Id, out enumeration))
                                {
                                    //新增
                                    enumeration = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Enumeration".ToSchemaId(), ownerID, schemaData.Id);
                                    if (enumeration != null)
                                    {
                                        enumeration.Value = schemaData.Name;
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, enumeration);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(enumeration);

                                        if (schemaData.Properties != null)
                                        {
                                            foreach (var dataProperty in schemaData.Properties)
                                            {
                                                var enumerationLiteral = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "EnumerationLiteral".ToSchemaId(), enumeration.Id, dataProperty.Id);
                                                if (enumerationLiteral != null)
                                                {
                                                    enumerationLiteral.Id = dataProperty.Id;
                                                    enumerationLiteral.Value = dataProperty.Name;

                                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerID, enumerationLiteral);
                                                    ProductTreeServiceProxyer.Instance().AddTreeNode(enumerationLiteral);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //匹配规则
                    foreach (var relation in mode.SchemaRelations)
                    {
                        // Relations are matched by id alone, so existing ones keep their type,
                        // ends and name.
                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.Id, out var relationNode))
                        {
                            //新增
                            var key = string.Empty;
                            if (relation.RelationType == "extension")
                            {
                                key = "Extension".ToSchemaId();
                            }
                            else if (relation.RelationType == "Generalization".ToLower())
                            {
                                key = "Generalization".ToSchemaId();
                            }
                            var relationNodeNew = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, key, ownerID, relation.Id);
                            relationNodeNew.SourceId = relation.SourceId;
                            relationNodeNew.TargetId = relation.TargetId;
                            if (relation.Name != null)
                            {
                                relationNodeNew.Value = relation.Name;
                            }
                            relationNodeNew.OwnerId = ownerID;
                            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerID, out var packageOwner))
                            {
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageOwner.Id, relationNodeNew);
                            }
                            ProductTreeServiceProxyer.Instance().AddTreeNode(relationNodeNew);
                        }
                    }

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a string into a GUID that is the same on every run. It computes MD5 over the UTF-8
        /// bytes of a fixed prefix plus str, and removes the dashes from BitConverter's output to
        /// leave 32 hex digits, a form Guid.TryParse accepts. The same package path therefore
        /// always maps to the same id.
        /// </summary>
        private string GetKey(string str)
        {
            Guid guid;
            Guid.TryParse(BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Sydevik_" + str))).Replace("-", ""), out guid);
            return guid.ToString();
        }

        /// <summary>
        /// Creates one ValueProperty under ownerId for each top-level entry of a JSON object. Each
        /// property is named after its key and takes its type and default value from the entry's
        /// value. There is no exception handling, so file and JSON errors reach the caller.
        /// </summary>
        public void ImportJsonFileToValueProperty(string ownerId, string filePath)
        {
            // 读取JSON文件内容
            string jsonContent = File.ReadAllText(filePath);

            // 反序列化JSON到对象
            var jsonDatas = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonContent);

            // When values are read into object, Json.NET returns whole numbers as long, other
            // numbers as double, and true or false as bool. The switch below chooses the type from
            // that runtime type.
            foreach (var item in jsonDatas)
            {
                var property = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "ValueProperty".ToSchemaId(), ownerId);
                // Without a package owner, the property is created but never added, and the entry
                // is skipped.
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var bm))
                {
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, property);
                    string typeValue = string.Empty;
                    string typeKey;
                    switch (item.Value)
                    {
                        // Example: true gives Boolean with a LiteralBoolean holding True; 42 gives
                        // Integer with a LiteralInteger holding 42; 2.5 gives Real with a
                        // LiteralReal.
                        case bool:
                            typeValue = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Boolean", false);
                            typeKey = "LiteralBoolean".ToSchemaId();

                            break;
                        case int:
                        case long:
                            typeValue = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Integer", false);
                            typeKey = "LiteralInteger".ToSchemaId();

                            break;

                        case double:
                        case float:
                        case decimal:
                            typeValue = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "Real", false);
                            typeKey = "LiteralReal".ToSchemaId();

                            break;
                        default:
                            // Any other value is read as text and split on ','. When at least one
                            // piece remains, it becomes an enumeration. Example: mode set to
                            // "auto,manual" creates mode_Enum with literals auto and manual, types
                            // the property by it, and sets the default to an InstanceValue
                            // pointing at auto. A plain word without commas makes a one-literal
                            // enumeration.
                            string[] strList = item.Value.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (strList.Length > 0)
                            {
                                typeKey = "Enumeration".ToSchemaId();
                                var enumeration = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Enumeration".ToSchemaId(), ownerId);
                                enumeration.Value = item.Key + "_Enum";
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, enumeration);
                                ProductTreeServiceProxyer.Instance().AddTreeNode(enumeration);
                                List<DataItem> enumerationLiterals = new List<DataItem>();
                                foreach (var value in strList)
                                {
                                    var literal = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "EnumerationLiteral".ToSchemaId(), enumeration.Id);
                                    literal.Value = value;
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, literal);
                                    ProductTreeServiceProxyer.Instance().AddTreeNode(literal);
                                    enumerationLiterals.Add(literal);
                                }
                                typeValue = enumeration.Id;

                                property.Value = item.Key;
                                property.TrySetDataPropertyValue("type", typeValue);

                                // A node of the Enumeration schema is also created under the
                                // property, next to the InstanceValue.
                                var literalNode = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, typeKey, property.Id);
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, literalNode);
                                ProductTreeServiceProxyer.Instance().AddTreeNode(property);

                                var instanceValue = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "InstanceValue".ToSchemaId(), property.Id);
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, instanceValue);

                                instanceValue.TrySetDataPropertyValue("instance", enumerationLiterals.FirstOrDefault()?.Id);

                                property.TrySetDataPropertyValue("defaultValue", instanceValue.Id);
                                ProductTreeServiceProxyer.Instance().AddTreeNode(instanceValue);
                                // continue skips the common tail below, which would otherwise add
                                // a second default literal.
                                continue;
                            }
                            else
                            {
                                // Only text that splits into nothing, such as an empty string or
                                // only commas, becomes a String with a LiteralString.
                                typeValue = SchemaExtends.GetTypeValueByName(SingleApp.Instance().CurrentWork, "String", false);
                                typeKey = "LiteralString".ToSchemaId();
                            }

                            break;
                    }


                    // This tail handles every value that is not an enumeration. The property gets
                    // its name and type, and a literal of the chosen kind holding the value's text
                    // becomes its default through defaultValue.
                    property.Value = item.Key;
                    property.TrySetDataPropertyValue("type", typeValue);

                    var literalString = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, typeKey, property.Id);
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, bm.Id, literalString);
                    literalString.TrySetDataPropertyValue("value", item.Value.ToString());

                    property.TrySetDataPropertyValue("defaultValue", literalString.Id);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(property);
                }
            }
        }
    }
}
