/*
 * Builds display text for model data (stereotype labels, property names, tagged values) and
 * converts between data relations, diagram elements, map sets and their serializable or tree-node
 * forms. Most lookups go through the shared currentService or SingleApp.Instance().CurrentWork.
 * Tagged values are formatted by GetTextOfTaggedValue, which passes resolved text to
 * FormatTextStyleByTermDatas. That method gets the project's glossary terms from
 * GetTermDatasOfProject and splits the text with ProcessStringWithList so term occurrences become
 * underlined runs. Map-set cloning runs CloneSimulationData, then CloneElementItem for each
 * element, then ReplaceDiagramId so each copied XML points at the new diagram id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// Concatenates one «label» per id in the item's semicolon-separated "Applied Stereotype"
        /// property, skipping ids generalized from InvisibleStereotype; for example, two visible
        /// ids resolving to "block" and "part" give "«block»«part»". Returns an empty string when
        /// the property is absent or every id is skipped or unresolved.
        /// </summary>
        private static string GetStereotypeOfText(this DataItem data)
        {
            string result = string.Empty;
            if (TryGetDataProperty(data, "Applied Stereotype", out DataProperty dataProperty))
            {
                string[] strArray = dataProperty.Value.ToListBySplit(';');
                for (int i = 0; i < strArray.Length; ++i)
                {
                    string str = strArray[i];
                    if (!str.IsGeneralizationFrom(CustomizationExtend.ToStereotypeId("InvisibleStereotype"), false, false))
                    {
                        // With Chinese display on, the term's Chinese text is preferred and the
                        // schema's NameAs is the fallback. Otherwise the data item's keyword is
                        // used, falling back to its value. An id that resolves in neither branch
                        // adds nothing.
                        if (LocalConfiger.Instance().IsStereotypeChinese)
                        {
                            StereotypeTerm stereotypeTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Id == str);
                            if (stereotypeTerm != null)
                                result = result + "«" + stereotypeTerm.Chinese + "»";
                            else if (SchemaExtends.TryGetSchemaDataBy(currentService, str, out SchemaDataItem schema01))
                                result += $"«{schema01.NameAs}»";
                        }
                        else if (DataExtends.TryGetDataItem(currentService, str, out DataItem dataItem))
                        {
                            if (currentService.TryGetKeyword(dataItem, out string keyword))
                                result += $"«{keyword}»";
                            else
                                result += $"«{dataItem.Value}»";
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Resolves each semicolon-separated id in the current work and joins the non-empty values
        /// with commas. For "a;b;c" where b is unknown, the result is "valueOfA,valueOfC". Returns
        /// an empty string when nothing resolves.
        /// </summary>
        private static string GetNameOfPropertyValue(this string value)
        {
            string text = string.Empty;
            List<string> strs = new List<string>();
            string[] strArrays = value.ToListBySplit(";");
            if (strArrays != null && strArrays.Length > 0)
            {
                foreach (string str in strArrays)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(str, out DataItem dataItem) && !string.IsNullOrEmpty(dataItem.Value))
                    {
                        strs.Add(dataItem.Value);
                    }
                }
            }
            if (strs.Count > 0)
            {
                text = string.Join<string>(",", strs);
            }
            return text;
        }

        /// <summary>
        /// FeatureDirection：provided、required，使用RebarArea对象中黄色方形对象来绘制显得太小，所以用文本bm来代替bm:RebarArea:provreqd
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetFeatureDirectionSign(string value)
        {
            if (value == "provided")
            {
                return "prov";
            }
            else if (value == "required")
            {
                return "reqd";
            }
            else
            {
                // Any other input, including null or empty, falls through to the combined sign.
                return "provreqd";
            }
        }

        /// <summary>
        /// 根据数据表达树获取属性数据
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="propertyName">属性名称,支持以/为层级表示属性</param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryGetPropertyDataByDataSpecification(this DataItem dataItem, string propertyName, out string result)
        {
            // Returns false with an empty result when the property-access service can't be
            // obtained, and also when the resolved value is empty, so callers can't tell those two
            // cases apart.
            result = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))
            {
                result = dataPropertyAccess.GetRealValueOfProperty(dataItem, propertyName);
            }
            return !string.IsNullOrEmpty(result);
        }

        #region System.DataAccess module

        /// <summary>
        /// The copy gets a fresh Guid id but keeps SourceId, TargetId and RelationType, so it links
        /// the same two endpoints as the original.
        /// </summary>
        public static DataRelation Copy(this DataRelation relation)
        {
            return new DataRelation
            {
                Id = Guid.NewGuid().ToString(),
                OwnerId = relation.OwnerId,
                SchemaId = relation.SchemaId,
                Value = relation.Value,
                Version = relation.Version,
                State = relation.State,
                
                SourceId = relation.SourceId,
                TargetId = relation.TargetId,
                RelationType = relation.RelationType
            };
        }

        
        /// <summary>
        /// Unlike Copy, the serializable form keeps the relation's own Id and carries its
        /// SortIndex.
        /// </summary>
        public static SerializableDataItem TransformSerializable(this DataRelation dataRelation)
        {
            return new SerializableDataItem
            {
                Id = dataRelation.Id,
                OwnerId = dataRelation.OwnerId,
                SchemaId = dataRelation.SchemaId,
                Version = dataRelation.Version,
                Value = dataRelation.Value,
                SourceId = dataRelation.SourceId,
                TargetId = dataRelation.TargetId,
                RelationType = dataRelation.RelationType,
                SortIndex = dataRelation.SortIndex,
            };
        }

        #endregion

        #region DiagramMap.Core Element

        /// <summary>
        /// Produces "name=value", where name is NameAs or Name depending on the Chinese-display
        /// setting. When no schema property matches the SchemaId, the raw stored value is returned
        /// unchanged.
        /// </summary>
        public static string GetTextOfTaggedValue(this DataProperty dataProperty)
        {
            if (SchemaExtends.TryGetSchemaPropertyBy(currentService, dataProperty.SchemaId, out SchemaPropertyItem schemaPropertyItem))
            {
                //如果isStereotypeChinese为true，显示的name是nameAs的值
                string name = LocalConfiger.Instance().IsStereotypeChinese ? schemaPropertyItem.NameAs : schemaPropertyItem.Name;
                string textOfTaggedValue = name + "=" + dataProperty.Value;
                // String-typed properties are quoted as they are, for example Label="abc", and
                // skip both id resolution and term formatting.
                if (schemaPropertyItem.Control.DataSourceType == MetaDataType.String.ToString())
                {
                    textOfTaggedValue = $"{name}=\"" + dataProperty.Value + "\"";
                }
                else
                {
                    string dataSourceValue = string.Empty;
                    var dataSourceArray = dataProperty.Value.ToListBySplit(';');
                    // Each semicolon-separated token is tried in order as a data item (its value),
                    // then a custom diagram (its caption), then, for method-parameter properties,
                    // a quoted literal. Any other token is appended raw.
                    foreach (var dataSourceValueTmp in dataSourceArray)
                    {
                        if (DataExtends.TryGetDataItem(currentService, dataSourceValueTmp, out DataItem dataItem))
                        {
                            dataSourceValue += dataItem.Value + ",";
                        }
                        else if (MetaDiagramExtend.TryGetCustomDiagram(currentService, dataSourceValueTmp, out MetaDiagram diagram))
                        {
                            dataSourceValue += diagram.Caption + ",";
                        }
                        else if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, schemaPropertyItem.Control.DataSourceType) == MetaDataType.MethodParameter)
                        {
                            dataSourceValue += "\"" + dataSourceValueTmp + "\"" + ",";
                        }
                        else
                        {
                            dataSourceValue += dataSourceValueTmp;
                        }
                    }
                    // TrimEnd removes the trailing separator left by the loop, so "A,B," becomes
                    // "name=A,B".
                    textOfTaggedValue = $"{name}=" + dataSourceValue.TrimEnd(',');
                    textOfTaggedValue = FormatTextStyleByTermDatas(name, textOfTaggedValue);
                }
                return textOfTaggedValue;
            }
            return dataProperty.Value;
        }

        /// <summary>
        /// Splits the text into TextArea runs. The first run is the "prefix=" label, or an empty
        /// run when there is no prefix. The remainder is cut by ProcessStringWithList, and pieces
        /// containing a term key are underlined and tagged with that term's id. The text is
        /// returned unchanged when there are no terms, when no key occurs in it, or when formatting
        /// throws.
        /// </summary>
        private static string FormatTextStyleByTermDatas(string prefix, string textStr)
        {
            string newDataSourceValue = textStr;
            var termDatas = GetTermDatasOfProject(out Dictionary<string, DataItem> verifyMatchDic);
            if (termDatas?.Count > 0 && verifyMatchDic.Keys.Any(x => textStr.Contains(x)))
            {
                try
                {
                    TextParser textParser = new TextParser();
                    textParser.FontSize = 11f;
                    var textParseStr = textStr;
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        TextArea textArea = new TextArea(prefix + "=", true);
                        textArea.FontStyle = Avalonia.Media.FontStyle.Normal;
                        textArea.FontColor = Avalonia.Media.Colors.Black;
                        textParser.Areas.Add(textArea);
                        // Only the text after the first '=' is scanned for terms, so the label
                        // part is never underlined.
                        textParseStr = textStr.Substring(textStr.IndexOf('=') + 1);
                    }
                    else
                    {
                        TextArea textArea = new TextArea("", true);
                        textArea.FontStyle = Avalonia.Media.FontStyle.Normal;
                        textArea.FontColor = Avalonia.Media.Colors.Black;
                        textParser.Areas.Add(textArea);
                        textParseStr = textStr;
                    }
                    if (!string.IsNullOrEmpty(textParseStr))
                    {
                        List<string> results = new List<string>();
                        ProcessStringWithList(textParseStr, verifyMatchDic, results); // 调用方法进行处理
                        foreach (string result in results)
                        {
                            TextArea textArea = new TextArea(result, false);
                            textArea.FontColor = Avalonia.Media.Colors.Black;
                            textArea.FontStyle = Avalonia.Media.FontStyle.Normal;
                            textArea.IsUnderline = verifyMatchDic.Keys.Any(o => result.Contains(o));
                            // A piece containing a key always starts with one, because
                            // ProcessStringWithList ends unmatched pieces before the earliest key
                            // occurrence. Both lookups walk the dictionary in the same order, so
                            // the entry found here is the term that started the piece.
                            var dic = verifyMatchDic.FirstOrDefault(o => result.StartsWith(o.Key));
                            if (textArea.IsUnderline)
                            {
                                textArea.IconID = dic.Value.Id;
                            }
                            textParser.Areas.Add(textArea);
                        }
                    }
                    newDataSourceValue = textParser.ToString();
                }
                catch (Exception ex)
                {
                    // Failures are only written to the console, and the unformatted text is
                    // returned.
                    Console.WriteLine("FormatTextStyleByTermDatas异常:" + ex.Message);
                }
            }
            return newDataSourceValue;

        }
        // 获取工程下的term types
        private static List<DataItem> GetTermDatasOfProject(out Dictionary<string, DataItem> verifyMatchDic)
        {
            verifyMatchDic = new Dictionary<string, DataItem>();
            List<DataItem> termDatas = new List<DataItem>();
            string modelId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                string termtype = CustomizationExtend.ToSchemaId("Term");
                var termDataList = dataItemAccess.GetAllDataItemsByGeneralSchemaId(modelId, termtype);
                if (termDataList.Count > 0)
                {
                    termDatas = termDataList;
                    foreach (var term in termDataList)
                    {
                        string termValue = term.Value;
                        if (termValue.Contains("$1"))
                        {
                            termValue = term.Value.Replace("$1", "");
                        }
                        if (string.IsNullOrEmpty(termValue))
                            continue;
                        verifyMatchDic[termValue] = term;
                    }
                }

            }
            return termDatas;
        }

        // A字符串，B字典，C输出结果，C先添加A中的字符，在添加B中的字符
        private static void ProcessStringWithList(string A, Dictionary<string, DataItem> BDic,
                                              List<string> C)
        {
            while (A.Length > 0)
            {
                bool matched = false;
                foreach (KeyValuePair<string, DataItem> item in BDic)
                {
                    if (A.StartsWith(item.Key))
                    {
                        string newItemKey = item.Key;
                        // The original term value is checked, so a "$1" term matches its key plus
                        // any digits that follow, such as "R12".
                        if (item.Value.Value.Contains("$1"))
                        {
                            string pattern = "^" + item.Key + @"\d+"; // 匹配任意数字
                                                                      // 使用Regex类进行匹配
                            Match match = Regex.Match(A, pattern);
                            // 检查是否找到匹配
                            if (match.Success)
                            {
                                // 输出匹配的字符串
                                newItemKey = match.Value;
                            }
                        }
                        C.Add(newItemKey);
                        // Every pass removes at least one character from A: a matched key is
                        // non-empty here because empty term keys are left out of the dictionary.
                        A = A.Substring(newItemKey.Length); // 移除已匹配的前缀
                        matched = true;
                        break;
                    }
                }
                // In this branch no key starts at position 0, so minIndex is above zero and the
                // loop still consumes text.
                if (!matched)
                {
                    // 如果A的开头没有匹配到列表B中的任何字符串，则判断A中是否还存在列表B中存在的字符串
                    int minIndex = A.Length;
                    foreach (KeyValuePair<string, DataItem> item in BDic)
                    { // 遍历列表B中的每个字符
                        int index = A.IndexOf(item.Key); // 查找字符串A中第一个匹配到的字符的索引
                        if (index != -1 && index < minIndex)
                        {
                            minIndex = index; // 更新最小索引
                        }
                    }
                    if (minIndex == A.Length)
                    {
                        // 如果没有匹配到列表B中的任何字符，则将整个A作为一个项添加到C中
                        C.Add(A);
                        A = "";
                    }
                    else
                    {
                        // 添加匹配到的子字符串到C中，结合之前的字符串结果
                        C.Add(A.Substring(0, minIndex));
                        // 移除已匹配的部分
                        A = A.Substring(minIndex);
                    }
                }
            }
        }


        /// <summary>
        /// Finds the data item behind a diagram element by taking the first relation that targets
        /// the element's id and loading that relation's SourceId. Returns false when there is no
        /// relation or the source item is missing.
        /// </summary>
        public static bool TryGetDataItem(this ElementItem element, out DataItem dataItem)
        {
            dataItem = null;
            if (DataExtends.TryGetDataRelationByTarget(currentService, element.Id, out List<DataRelation> relations)
                && DataExtends.TryGetDataItem(currentService, relations[0].SourceId, out DataItem data))
            {
                dataItem = data;
                return true;
            }
            return false;
        }
        #endregion



        /// <summary>
        /// The element's Mark dictionary is flattened into a list of key/value entries, since the
        /// serializable form holds a list rather than a dictionary.
        /// </summary>
        public static SerializableElementItem TransformSerializable(this ElementItem elementItem)
        {
            var element = new SerializableElementItem
            {
                Id = elementItem.Id,
                Name = elementItem.Name,
                OwnerId = elementItem.OwnerId,
                AttachId = elementItem.AttachId,
                DependId = elementItem.DependId,
                ElementType = elementItem.ElementType,
                BaseType = elementItem.BaseType,
                BusinessId = elementItem.BusinessId,
                Version = elementItem.Version,
                Caption = elementItem.Caption,
                ElementInfo = elementItem.ElementInfo,
                Mark = new List<SerializableDictionary>(),
            };
            foreach (var kvp in elementItem.Mark)
            {
                element.Mark.Add(new SerializableDictionary { key = kvp.Key, Value = kvp.Value });
            }
            return element;
        }

        /// <summary>
        /// Rebuilds a live element from its type id and stored ElementInfo through the
        /// customization cache.
        /// </summary>
        public static IElement Transform(this ElementItem element)
        {
            return CustomizationCache.CreateElement(element.ElementType, element.ElementInfo);
        }

        /// <summary>
        /// The element id is kept and the owner becomes the given map set id. AttachId is set only
        /// for shapes, DependId and Mark start empty, ElementInfo comes from GetMark, and Version
        /// is fixed to "3.0".
        /// </summary>
        public static ElementItem Transform(this IElement element, string mapsetId)
        {
            var item = new ElementItem
            {
                Name = element.Name,
                OwnerId = mapsetId,
                Id = element.ID,
            };
            if (element is IShape shape)
                item.AttachId = shape.AttachID;
            else
                item.AttachId = string.Empty;
            item.DependId = string.Empty;
            item.ElementType = element.TypeID;
            item.BaseType = element.BaseTypeID;
            item.Caption = element.Text;
            item.BusinessId = element.BusinessID;
            item.Mark = new Dictionary<string, string>();

            item.ElementInfo = element.GetMark();
            item.Version = "3.0";

            return item;
        }

        /// <summary>
        /// 刷新元素和数据项的标签文本值
        /// </summary>
        /// <param name="data"></param>
        public static void ReSetCaptions(this DataItem data)
        {
            SingleApp.RefreshModifyDataItemAction?.Invoke(data);
            // 查询被引用次数
            if (DataExtends.TryGetReferenceElements(SingleApp.Instance().CurrentWork, data.Id, out ElementItem[] eles))
            {
                foreach (var ele in eles)
                {
                    ele.Caption = data.Value;
                    SingleApp.RefreshModifyMapElementAction?.Invoke(ele);
                }
            }
        }

        #region Layer 相关

        /// <summary>
        /// 根据当前地图集元素Id查询数据项ID
        /// </summary>
        /// <param name="mapElement"></param>
        /// <param name="dataItem"></param>
        /// <returns>查询失败返回false</returns>
        public static bool TryGetDataItem(this IElement mapElement, out DataItem dataItem)
        {
            // Same lookup as the ElementItem overload, but a null element returns false instead of
            // being dereferenced.
            dataItem = null;
            if (mapElement == null)
                return false;

            if (DataExtends.TryGetDataRelationByTarget(currentService, mapElement.ID, out List<DataRelation> relations)
                && DataExtends.TryGetDataItem(currentService, relations[0].SourceId, out DataItem data))
            {
                dataItem = data;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the stored ElementItem that has the same id as the live element.
        /// </summary>
        public static bool TryGetElementItem(this IElement mapElement, out ElementItem element)
        {
            element = null;
            if (DataExtends.TryGetElementItem(currentService, mapElement.ID, out ElementItem item))
            {
                element = item;
                return true;
            }
            return false;
        }

        #endregion

        #region Clone SimulationData data

        /// <summary>
        /// The clone gets a new map set id, and the diagramID inside MapSetInfo is rewritten to
        /// match it. SourceId records where the clone came from: with contextId "c1" and model id
        /// "m" it is "c1_m", and with no context it is just "m".
        /// </summary>
        public static MapSetModel CloneSimulationData(this MapSetModel model, string contextId = "")
        {
            string newMapSetId = Guid.NewGuid().ToString();
            MapSetModel result = new()
            {
                Id = newMapSetId,
                OwnerId = model.OwnerId,
                Value = model.Value,
                SchemaId = model.SchemaId,
                MapSetInfo = ReplaceDiagramId(model.MapSetInfo, newMapSetId), //特殊处理MapSetInfo的diagramID
                SourceId = string.IsNullOrEmpty(contextId) ? model.Id : $"{contextId}_{model.Id}", //特殊处理SourceId用来查graphelement集合
                Mark = model.Mark,
            };
            foreach (ElementItem item in model.ElementModels.Values)
            {
                ElementItem ele = CloneElementItem(item, result.Id, newMapSetId);
                // CloneElementItem issues a fresh Guid, so the original id is put back here. That
                // keeps element ids, and the dictionary keys, identical to the source; only the
                // owner and diagram id change.
                ele.Id = item.Id;
                result.ElementModels[item.Id] = ele;
            }

            return result;
        }

        /// <summary>
        /// The copy gets a new id and a fresh Mark dictionary filled entry by entry, so later edits
        /// to its Mark don't reach the source. An empty newOwnerId keeps the original owner.
        /// </summary>
        public static ElementItem CloneElementItem(this ElementItem ele, string newOwnerId, string diagramId)
        {
            ElementItem result = new()
            {
                Id = Guid.NewGuid().ToString(),
                OwnerId = newOwnerId,
                BusinessId = ele.BusinessId,
                Caption = ele.Caption,
                ElementType = ele.ElementType,
                Version = ele.Version,
                DependId = ele.DependId,
                AttachId = ele.AttachId,
                ElementInfo = ReplaceDiagramId(ele.ElementInfo, diagramId),
                Mark = new Dictionary<string, string>(),
            };
            if (string.IsNullOrEmpty(newOwnerId))
            {
                result.OwnerId = ele.OwnerId;
            }
            foreach (string key in ele.Mark.Keys)
                result.Mark[key] = ele.Mark[key];

            return result;
        }

        /// <summary>
        /// Rewrites the diagramID attribute on the first &lt;element&gt; in the XML. Only when
        /// there is no &lt;element&gt; does it fall back to the first &lt;diagram&gt;'s diagramID,
        /// and if the chosen node lacks the attribute nothing changes. Null passes through. Other
        /// input must be well-formed XML, since XDocument.Parse throws on anything else, including
        /// an empty string.
        /// </summary>
        private static string ReplaceDiagramId(string str, string diagramId)
        {
            if (str == null) return str;

            var xml = System.Xml.Linq.XDocument.Parse(str);
            var elementNode = xml.Descendants("element").FirstOrDefault();
            if (elementNode == null)
            {
                var diagramNode = xml.Descendants("diagram").Attributes("diagramID").FirstOrDefault();
                if (diagramNode != null)
                    diagramNode.Value = diagramId;
            }
            else
            {
                var attributes = elementNode.Attributes("diagramID").FirstOrDefault();
                if (attributes != null)
                {
                    attributes.Value = diagramId;
                }
            }
            // The document's first node is serialized on its own. An XML declaration is not a node
            // in XDocument, so it is not emitted.
            return xml.FirstNode.ToString();
        }
        #endregion

        #region 序列化反序列化相关

        /// <summary>
        /// Data properties are copied field by field, elements are converted through
        /// ElementItem.TransformSerializable and keyed by their dictionary key, and Mark is
        /// flattened into key/value entries.
        /// </summary>
        public static SerializableMapsetModel TransformSerializable(this MapSetModel mapsetModel)
        {
            SerializableMapsetModel _mapset = new SerializableMapsetModel
            {
                Id = mapsetModel.Id,
                OwnerId = mapsetModel.OwnerId,
                SchemaId = mapsetModel.SchemaId,
                Version = mapsetModel.Version,
                Value = mapsetModel.Value,
                SortIndex = mapsetModel.SortIndex,
                MapSetInfo = mapsetModel.MapSetInfo,
                ElementModels = new List<SerializableElementModel>(),
                DataProperties = new List<SerializableDataProperty>(),
                Mark = new List<SerializableDictionary>(),
            };
            foreach (DataProperty property in mapsetModel.DataProperties)
            {
                _mapset.DataProperties.Add(new SerializableDataProperty
                {
                    Id = property.Id,
                    OwnerId = property.OwnerId,
                    SchemaId = property.SchemaId,
                    Version = property.Version,
                    Value = property.Value,
                    SortIndex = property.SortIndex,
                    State = property.State,

                });
            }
            foreach (var kvp in mapsetModel.ElementModels)
            {
                _mapset.ElementModels.Add(new SerializableElementModel { ElementId = kvp.Key, ElementItem = kvp.Value.TransformSerializable() });
            }
            foreach (var kvp in mapsetModel.Mark)
            {
                _mapset.Mark.Add(new SerializableDictionary { key = kvp.Key, Value = kvp.Value });
            }
            return _mapset;
        }

        /// <summary>
        /// Each call creates a new node id. When the project key resolves to a data item, the node
        /// takes that item's owner, schema and state. Otherwise it is typed as a Package with an
        /// empty owner.
        /// </summary>
        public static MTreeNodeEntity ParseToNode(this ProjectServiceNode projectService, string pid = "")
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(projectService.Key, out DataItem data))
            {
                return new MTreeNodeEntity
                {
                    Id = Guid.NewGuid().ToString(),
                    Pid = pid,
                    OwnerId = data.OwnerId,
                    DataId = projectService.Key,
                    Name = projectService.ProjectName,
                    KindID = data.SchemaId,
                    State = data.State
                };
            }
            else
            {
                return new MTreeNodeEntity
                {
                    Id = Guid.NewGuid().ToString(),
                    Pid = pid,
                    OwnerId = string.Empty,
                    DataId = projectService.Key,
                    Name = projectService.ProjectName,
                    KindID = CustomizationExtend.ToSchemaId("Package"),
                };
            }
        }

        /// <summary>
        /// For a file "Demo.ext" in folder D, the record is named "Demo" with FullPath D/Demo plus
        /// Global.Suffix, and OpenTime is the current local time as text. Any exception along the
        /// way makes the method return null.
        /// </summary>
        public static ProjectRecord TransformProjectRecord(this ProjectServiceNode projectService, string mdlzipPath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(mdlzipPath);
                ProjectRecord result = new ProjectRecord();
                result.ID = projectService.Key;
                result.Name = fileInfo.Name.Replace(fileInfo.Extension, "");
                // DirectoryName is null for a root path, and in that case FullPath is left unset.
                if (!string.IsNullOrEmpty(fileInfo.DirectoryName))
                    result.FullPath = Path.Combine(fileInfo.DirectoryName, result.Name + Global.Suffix);
                result.ProjectType = GetProjectType(projectService.ProjectPerspective);
                result.Version = projectService.Version;
                result.OpenTime = DateTime.Now.ToString();
                result.WorkDir = fileInfo.DirectoryName;
                result.CreateTime = projectService.CreateTime;
                result.Creater = projectService.Creater;
                result.ModifyTime = projectService.ModifyTime;
                result.Modifier = projectService.Modifier;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

      

        /// <summary>
        /// 获取项目类型
        /// </summary>
        /// <param name="perspective"></param>
        /// <returns></returns>
        private static string GetProjectType(ProjectPerspective perspective)
        {
            // Each versioned label covers two perspectives, and any perspective not listed falls
            // back to "UML".
            switch (perspective)
            {
                case ProjectPerspective.UAF:
                case ProjectPerspective.ViewModel:
                    return "UAF 1.2";
                case ProjectPerspective.SysML:
                case ProjectPerspective.ObjectModel:
                    return "SysML 1.6";
                case ProjectPerspective.DoDAF:
                    return "DoDAF 2.0";
                default:
                    return "UML";
            }
        }


        #endregion
    }

}
