/*
 * Converts map elements from another diagram format into MD diagram elements (shapes, text boxes,
 * lines and swimlanes), reading each element's geometry and attributes from its ElementInfo XML.
 * GetSpecClassName maps metaclass names onto target class names, and ConvertToShape, ConvertToText
 * and GetNoBusShapeElementData fill the element objects. The Fill methods pick maps from the
 * shared AllMaps list that have no AttachId and a listed element type, add the converted elements
 * to the diagram, and record handled ids and types in SpeciRemoveMapIds and RemoveSpeElementType.
 * The swimlane methods find partitions with no "prev" link, follow each "next" chain, and rebuild
 * the shared MainSwimWidth and ElementsOfSwim state for each chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using System.Xml;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser.MDElement;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 计算元素归到什么类型
        /// </summary>
        /// <param name="metaClass"></param>
        /// <param name="data"></param>
        /// <param name="IsLineEle"></param>
        /// <returns></returns>
        private string GetSpecClassName(string metaClass,DataItem data,bool IsLineEle=true)
        {
            // Starts from the incoming name, so any name without a case below passes through
            // unchanged; for example "State" returns "State", and a Pseudostate with no usable
            // kind stays "Pseudostate".
            string specClassName = metaClass;
            switch (metaClass)
            {
                case "Pseudostate":
                    // Of the parsed kinds only junction is renamed, to "Decision". Enum.TryParse
                    // here is case-sensitive, so a kind of "Junction" fails to parse and leaves
                    // the name as "Pseudostate".
                    if (ExtendMethodService.TryGetDataProperty(data, "kind", out var kindProperty))
                    {
                        if (!Enum.TryParse<PseudoStateKindType>(kindProperty.Value, out var psetype))
                        {
                            break;
                        }
                        switch (psetype)
                        {
                            case PseudoStateKindType.choice:
                            case PseudoStateKindType.deepHistory:
                            case PseudoStateKindType.entryPoint:
                            case PseudoStateKindType.exitPoint:
                            case PseudoStateKindType.initial:
                            case PseudoStateKindType.join:
                            case PseudoStateKindType.shallowHistory:
                            case PseudoStateKindType.terminate:
                            case PseudoStateKindType.fork:
                                break;
                            case PseudoStateKindType.junction:
                                specClassName = "Decision";
                                break;
                        }
                    }
                    break;
                case "FinalState":
                    // The target spelling is "PseudoState", with a capital S.
                    specClassName = "PseudoState";
                    break;
                case "InitialNode":
                case "ActivityFinalNode":
                    specClassName = "PseudoNode";
                    break;

                case "InputPin":
                case "OutputPin":
                    specClassName = "Pin";
                        break;
                // Becomes "Link" only when IsLineEle is true, which is the default. ConvertToShape
                // passes false, so shapes keep "InstanceSpecification".
                case "InstanceSpecification":
                    if (!IsLineEle)
                    {
                        break;
                    }
                    specClassName = "Link";
                    break;
                case "ForkNode":
                case "JoinNode":
                case "bar":
                    specClassName = "Bar";
                    break;
                // Only behaviors whose schema generalizes from the TestCase schema become "Class";
                // the cast assumes data is a DataProperty.
                case "Behavior":if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TestCase")))
                    {
                        specClassName = "Class";
                    }
                    break;
                case "ProtocolTransition":
                    specClassName = "Transition";
                    break;
                case "AcceptEventAction":
                case "SendSignalAction":
                    specClassName = "SignalAction";
                    break;
                case "CentralBufferNode":
                case "ActivityParameterNode":
                case "ExpansionNode":
                    specClassName = "ObjectNode";
                    break;
                case "Composition":
                case "Aggregation":
                case "Direct Association":
                case "Direct Composition":
                case "Direct Aggregation":
                    specClassName = "Association";
                    break;
                case "Abstraction":
                    // Becomes "Dependency" if the schema generalizes from any of the six listed
                    // stereotypes; any other abstraction keeps "Abstraction".
                    if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DeriveReqt")) ||
                        ((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Verify")) ||
                        ((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Refine")) ||
                        ((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Satisfy")) ||
                        ((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Copy")) ||
                        ((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trace"))
                        )
                    {
                        specClassName = "Dependency";
                    }
                    break;
            }
            return specClassName;
        }
        /// <summary>
        /// 其他图源 转成MD图源
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        private MDShapeElement ConvertToShape(ElementItem shape)
        {
            // The id is set before the try block, so a shape that fails to parse still comes back
            // carrying its id.
            var mDShape = new MDShapeElement()
            {
                id = shape.Id,
            };
            // An exception, such as malformed ElementInfo XML, is only written to the console. The
            // shape filled up to that point is then returned, and its remaining fields keep their
            // defaults.
            try
            {
                //获取数据类型
                if (ExtendMethodService.TryGetDataItem(shape, out var data))
                {
                    //关联数据的Elementid
                    mDShape.elementID=((DataProperty)data)?.Id;
                    // The metaclass is resolved against the current work; if none is found,
                    // elementClass stays unset unless the activation check below sets it.
                    if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ((DataProperty)data)?.SchemaId, out var metaClazz, out var stereotypes) && metaClazz != null)
                    {
                        mDShape.elementClass = metaClazz.Name;

                        // The stored class is the mapped name, computed with IsLineEle false, so
                        // it replaces the raw metaclass name set just above.
                        mDShape.elementClass = GetSpecClassName(metaClazz.Name, data,false);

                    }
                }
                // Activation shapes are always given the class "Activation". When they carry no
                // data id of their own, GetActivationElementData climbs their AttachId chain to
                // borrow one.
                if (ExtendMethodService.Transform(shape) is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation)
                {
                    mDShape.elementClass = "Activation";
                    if (string.IsNullOrEmpty(mDShape.elementID))
                    {
                        //变成寻找前面一个map
                        mDShape.elementID = ((DataProperty)GetActivationElementData(shape))?.Id;
                    }
                }
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(shape.ElementInfo);
                XmlNode node = xml.DocumentElement;
                if (node != null)
                {
                    
                    mDShape.geometry = CovertGeoData(node.Attributes["rect"]?.Value);
                    // Bar orientation comes from the "rotated" attribute: "true" gives "VERTICAL"
                    // and "false" gives "HORIZONTAL". A missing or unparsable value leaves "type"
                    // unset.
                    if(mDShape.elementClass=="Bar")
                    {
                        var rototted=node.Attributes["rotated"]?.Value;
                        if (!string.IsNullOrEmpty(rototted)&& bool.TryParse(rototted,out var isrotate))
                        {
                            mDShape.extProperties["type"] = isrotate?"VERTICAL":"HORIZONTAL";
                        }
                    }
                    //端口
                    if (data is not null )
                    {
                        // Ports, pins and anything derived from them record the side they sit on
                        // under "edge", copied from the "borderNo" attribute. The dictionary is
                        // created first if it is null.
                        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")) || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin")))
                        {
                            if (mDShape.extProperties == null)
                            {
                                mDShape.extProperties = new Dictionary<string, string>();
                            }
                            var bordNote = node.Attributes["borderNo"]?.Value;
                            if (bordNote != null)
                            {
                                mDShape.extProperties["edge"] = bordNote;
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConvertToShape异常:" + ex.Message);
            }
            return mDShape;

        }

        /// <summary>
        /// 文字转成md文字元素
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="mDElement">文字依附的元素</param>
        /// <returns></returns>
        private MDTextElement ConvertToText(ElementItem txt, MDElement mDElement)
        {
            // Builds a text box whose geometry is placed relative to the owning element's
            // geometry, in the form "x,y,width,height".
            MDTextElement mDText = new MDTextElement();
            mDText.id = txt.Id;
            mDText.elementClass = "TextBox";
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(txt.ElementInfo);
            XmlNode node = xml.DocumentElement;
            //使用txt原本的文字
            if (node != null)
            {
                mDText.text = node.Attributes["text"]?.Value;
                if (mDElement.geometry != null)
                {
                    string[] geoInfo = mDElement.geometry?.ToListBySplit(',');
                    // Text geometry is produced only when the owner's geometry has exactly four
                    // comma-separated parts; otherwise mDText.geometry stays null.
                    if (geoInfo.Length == 4)
                    {
                        if (node.Attributes["LenX"] != null)
                        {
                            // x is the owner's x plus LenX when that attribute exists; for
                            // example, an owner at "100,200,80,40" with LenX "10" gives "110,".
                            mDText.geometry = (geoInfo[0].StringToInt() + node.Attributes["LenX"].Value?.StringToInt())?.ToString() + ',';
                        }
                        else
                        {
                            mDText.geometry = geoInfo[0] + ',';
                        }
                        if (node.Attributes["LenY"] != null)
                        {

                            mDText.geometry += ((geoInfo[1].StringToInt() + node.Attributes["LenY"].Value?.StringToInt())?.ToString()) + ',';
                        }
                        else
                        {

                            // Without LenY the text sits 5 above the owner's y, so 200 becomes
                            // 195.
                            mDText.geometry += (geoInfo[1].StringToInt() - 5) + ",";
                        }
                        // Width is estimated at 12 per character, so "Start" (5 characters) gives
                        // 60, and empty text gives 0.
                        mDText.geometry += !string.IsNullOrEmpty(mDText.text) ? (mDText.text.Length * 12) + "," : "0,";
                        // Height is fontSize plus 3, so 12 gives 15. With the figures above the
                        // full result is "110,195,60,15".
                        mDText.geometry += (node.Attributes["fontSize"].Value.StringToInt() + 3) + "";
                    }
                }


            }
            return mDText;
        }

        /// <summary>
        /// 补充，没有关联数据的map图源元素
        /// </summary>
        /// <param name="diagram"></param>
        private void FillCommonGroupShapeElement(Diagram diagram)
        {
            // Selects maps that have no AttachId and whose ElementType is one of the no-business
            // shape types.
            var noBusShapeEles = AllMaps.FindAll(o => string.IsNullOrEmpty(o.AttachId) && NoBusinessShapMapElementType.Contains(o.ElementType));
            if (noBusShapeEles?.Count > 0)
            {
                foreach (var item in noBusShapeEles)
                {
                    // Maps of base type "16" are added only if GetNoBusShapeElementData sets an
                    // elementID, and only its "10625" case does that, when the map has data. Lines
                    // in MDLineEles whose first end is this map are added along with it.
                    if (item.BaseType == "16")
                    {
                        var mdele = GetNoBusShapeElementData(item);
                        if (!string.IsNullOrEmpty(mdele.elementID))
                        {
                            diagram.mdOwnedViews.mdElement.Add(mdele);
                            //获取相关联的线元素
                            var mdLines = MDLineEles.FindAll(o => o.linkFirstEndID == item.Id);
                            diagram.mdOwnedViews.mdElement.AddRange(mdLines);
                        }
                        // Base-type "16" maps always skip the branch below, even when they were
                        // not added.
                        continue;
                    }
                    // The remaining maps are added only when they have no data item; maps that do
                    // have data are left out of this pass.
                    if (!ExtendMethodService.TryGetDataItem(item, out var data))
                    {
                        var mdele = GetNoBusShapeElementData(item);
                        diagram.mdOwnedViews.mdElement.Add(mdele);
                        var mdLines = MDLineEles.FindAll(o => o.linkFirstEndID == item.Id);
                        diagram.mdOwnedViews.mdElement.AddRange(mdLines);
                    }
                }
                // Runs only when at least one map matched, and appends all no-business shape types
                // to the shared RemoveSpeElementType list.
                RemoveSpeElementType.AddRange(NoBusinessShapMapElementType);

            }
        }

        /// <summary>
        /// 补充，没有关联数据的map图源元素
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        private MDShapeElement GetNoBusShapeElementData(ElementItem map)
        {
            // The element's class follows ElementType; an unlisted type leaves elementClass as an
            // empty string, though the geometry is still read.
            var ele = new MDShapeElement()
            {
                id = map.Id
            };
            string txt = map.Caption;

            try
            {
                string clazz = string.Empty;
                switch (map.ElementType)
                {
                    // Among these cases, only notes also add their map id to SpeciRemoveMapIds.
                    case "10620":
                        clazz = "Note";
                        ele.extProperties["text"] = txt;
                        SpeciRemoveMapIds.Add(map.Id);
                        break;
                    
                    // Both separator types share this case, and only "10627" adds "vertical" with
                    // the value "True", which is what true.ToString() returns.
                    case "10626":
                        // 普通分割线
                    case "10627":  // 竖向分割线
                        clazz = "Separator";
                        ele.extProperties["text"] = txt;
                        if (map.ElementType == "10627")
                        {
                            ele.extProperties["vertical"] = true.ToString();
                        }
                        break;
                    case "10628":  // BoundRectangle=10628, 边框矩形
                        clazz = "RectangularShape";
                        ele.extProperties["text"] = txt;
                        break;

                    case "10625":  // DiagramShapeName=10625, 引用视图作为噢图形 采用DiagramShape
                        // This is the only case that sets elementID, and
                        // FillCommonGroupShapeElement depends on it for base-type "16" maps.
                        if (ExtendMethodService.TryGetDataItem(map, out var data))
                        {
                            //关联input
                            ele.elementID = ((DataProperty)data).Id;
                        }
                        clazz = "DiagramShape";
                        break;
                    case "10621":  // TextBox=10621 文本框
                        clazz = "TextBox";
                        ele.extProperties["text"] = txt;
                        break;

                    case "10624":  // ImageShapeName=10624, 图形图像 采用ImageShape名称 没有关联数据 有id  
                        clazz = "ImageShape";
                        ele.extProperties["text"] = txt;
                        break;
                    case "10663":  // ContentShapeName=10663,内容地图  从表格或者指导书到一人多景中
                        clazz = "ContentShape";
                        //填入text,内部处理把 文件id填进去
                        ele.extProperties["text"] = GetContentShapeText(map,out var packageId);
                        ele.extProperties["packageId"] = packageId;
                        break;
                }
                ele.elementClass = clazz;
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(map.ElementInfo);
                XmlNode node = xml.DocumentElement;
                if (node != null)
                {
                    // The raw "rect" string is stored as is, whereas ConvertToShape passes the
                    // same attribute through CovertGeoData.
                    ele.geometry = node.Attributes["rect"]?.Value;
                }
            }
            catch (Exception ex)
            {
                // If any step fails, the exception is printed and the element is returned with
                // whatever was filled before the failure.
                Console.WriteLine(ex);
            }
            return ele;
        }

        /// <summary>
        /// 内容地图 Markdown格式
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        private string GetContentShapeText(ElementItem map,out string packageId)
        {
            // packageId stays empty unless a relation target is a package.
            packageId = string.Empty;
            string sb = "<html>\r\n";
            //第一种方式，以上认为的 在xml不知道位置
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork,map.Id,out var relations))
            {
                // When the map has source relations, each target that generalizes from Package
                // adds an h2 heading, and packageId ends up as the last such target. If no target
                // is a package, the result is just "<html>\r\n</html>".
                foreach (var rel in relations)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rel.TargetId, out var target))
                    {
                        //一人多景的包
                        if (target.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package")))
                        {
                            packageId = rel.TargetId;
                            string rowTxt = "<h2>" +target.Value+ "的内容</h2>\r\n";
                            sb += rowTxt;
                        }
                    }
                }
            }
            //第二种方式，已经知道XML 格式知道 图源
            else
            {
                // Without relations, the heading uses the map's caption, and each diagramGroup
                // found anywhere in the XML is listed. The list is written only when the root has
                // a direct "diagramGroups" child.
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(map.ElementInfo);
                XmlElement element = xml.DocumentElement;

                string rowTxt = "<h2>" + map.Caption+ "的内容</h2>\r\n";
                sb += rowTxt;

                if (element.SelectSingleNode("diagramGroups") != null)
                {
                    XmlNodeList mapGroupList = xml.SelectNodes("//diagramGroup");
                    foreach (XmlNode node in mapGroupList)
                    {
                        string viewTxt1 = string.Empty;
                        // The group's businessID is looked up among the current work's diagram
                        // items; a group with no match gets no h3 heading but still lists its
                        // images.
                        var businessID = node.Attributes["businessID"].Value;
                        var diagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.Id == businessID);
                        if (diagram != null)
                        {
                            viewTxt1 = "<h3>" + diagram.Caption + "</h3>\r\n";
                        }

                        XmlNodeList mapList = node.SelectNodes("diagramItems/diagramItem");
                        foreach (XmlNode node1 in mapList)
                        {
                            var imageId = node1.Attributes["imageId"].Value;
                            // Each item opens a paragraph with its image. The link and the closing
                            // </p> are added only when the item's businessID resolves to a data
                            // item.
                            var imageTxt = "<p>" + $"<img src=\"{imageId}\">" + "\r\n";
                            viewTxt1 += imageTxt;
                            var businessID1 = node1.Attributes["businessID"].Value;
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, businessID1, out var b1))
                            {
                                var txt = $"<a href=\"mdel://{businessID1}\">{b1.Value}</a></p>" + "\r\n";
                                viewTxt1 += txt;
                            }
                        }
                        sb += viewTxt1;
                    }

                }
            }
            sb +=  "</html>";
            return sb;
        }
        /// <summary>
        /// 补充，没有关联数据的线图源元素
        /// </summary>
        /// <param name="diagram"></param>
        private void FillCommonGroupLineElement(Diagram diagram)
        {
            // Uses the same selection as the shape pass, but with the no-business line types.
            var noBusShapeEles = AllMaps.FindAll(o => string.IsNullOrEmpty(o.AttachId) && NoBusinessLineMapElementType.Contains(o.ElementType));
            if (noBusShapeEles?.Count > 0)
            {
                foreach (var item in noBusShapeEles)
                {
                    if (!ExtendMethodService.TryGetDataItem(item, out var data))
                    {
                        // Each map without data is converted by ConvertToLine against all maps.
                        // "10622" and "10629" then get their fixed classes, and other types keep
                        // the class that ConvertToLine gave them.
                        var mdele = ConvertToLine(item,AllMaps);
                        switch (item.ElementType)
                        {
                            case "10622":
                                mdele.elementClass= "NoteAnchor";
                                break;
                            case "10629":
                                mdele.elementClass = "ContainmentLink";
                                break;

                        }
                        // The converted map's id is recorded in SpeciRemoveMapIds, and the line is
                        // added to the diagram.
                        SpeciRemoveMapIds.Add(item.Id);
                        diagram.mdOwnedViews.mdElement.Add(mdele);
                    }
                }
                RemoveSpeElementType.AddRange(NoBusinessLineMapElementType);
            }

        }
        /// <summary>
        /// 获取元素的类型
        /// </summary>
        /// <param name="map"></param>
        /// <param name="typeId"></param>
        /// <param name="baseTypeId"></param>
        private void GetElementTypeId(ElementItem map, out string typeId, out string baseTypeId)
        {
            // Both outputs stay empty when ElementInfo is empty or the root is not an "element"
            // node; otherwise they take the "typeID" and "baseTypeID" attributes.
            typeId = "";
            baseTypeId = "";
            XmlDocument xml = new XmlDocument();
            if (!string.IsNullOrEmpty(map.ElementInfo))
            {
                xml.LoadXml(map.ElementInfo);//数据关系-类型不为此-理解InformationFlow连接的就是abstraction
                XmlNode ele = xml.SelectSingleNode("/element");
                if (ele != null)
                {

                    typeId = ele.Attributes["typeID"].Value;
                    baseTypeId = ele.Attributes["baseTypeID"].Value;
                }
            }

        }
        /// <summary>
        /// 特殊处理消息类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private string GetMessageElementClass(string typeId)
        {
            // Any type id not listed falls back to "SeqMessage"; for example "10613" gives
            // "LostMessage" and "99999" gives "SeqMessage".
            string elementClass = "SeqMessage";
            switch (typeId)
            {
                case "10611":
                    elementClass = "CreateMessage";
                    break;
                case "10612":
                    elementClass = "DeleteMessage";
                    break;
                case "10632":
                    elementClass = "SeqSelfMessage";
                    break;
                case "10613":
                    elementClass = "LostMessage";
                    break;

                case "10614":
                    elementClass = "FoundMessage";
                    break;
                default:
                    elementClass = "SeqMessage";
                    break;

            }
            return elementClass;
        }

        /// <summary>
        /// 获取激活图源 的数据（用来关联数据）
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private DataItem GetActivationElementData(ElementItem element)
        {
            // Walks up the AttachId chain recursively and returns the first ancestor map that has
            // a data item. It returns null once an AttachId matches no map in AllMaps.
            var ele = AllMaps.Find(o => o.Id == element.AttachId);
            if (ele != null)
            {
                if (ExtendMethodService.TryGetDataItem(ele, out var data))
                {
                    return data;
                }
                else
                {
                    return GetActivationElementData(ele);
                }
            }
            return null;
        }

        /// <summary>
        /// 获取入口的泳道图
        /// </summary>
        /// <param name="partitions"></param>
        /// <returns></returns>
        private List<ElementItem> GetFirstPatitionOfSwim(List<ElementItem> partitions)
        {
            // Chain heads are the partitions whose "prev" attribute is missing or empty; they are
            // returned in input order.
            var firstEles = new List<ElementItem>();
            foreach (var ele in partitions)
            {

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(ele.ElementInfo);
                XmlNode node = xml.DocumentElement;
                if (node != null)
                {
                    if (string.IsNullOrEmpty(node.Attributes["prev"]?.Value))
                    {
                        firstEles.Add(ele);
                    }
                }
            }
            return firstEles;
        }

        /// <summary>
        /// 获取泳道的Element
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="firstEles"></param>
        private void GetSwimlaneElement(Diagram diagram, List<ElementItem> firstEles)
        {
            foreach (var item in firstEles)
            {
                // The shared width and partition list are reset for each head, so they only ever
                // describe one chain at a time.
                MainSwimWidth = 0;
                ElementsOfSwim.Clear();
                // For base type "112", the partition widths are summed along the "next" chain, a
                // vertical main swimlane is built, and every collected partition is added into it.
                if (item.BaseType == "112")
                {
                    GetMainSwimWidth(item);
                    var mainSwim = GetMainVerSwim(item, MainSwimWidth);
                    foreach (var ele in ElementsOfSwim)
                    {
                        AddVerActivityPartition(ele, mainSwim, mainSwim);
                    }
                    diagram.mdOwnedViews.mdElement.Add(mainSwim);
                }
                // For base type "114", GetMainSwimHeight collects the chain, and the list is
                // reversed so partitions are added in the opposite order; heads of any other base
                // type add nothing.
                if (item.BaseType == "114")
                {
                    GetMainSwimHeight(item);
                    var mainSwim = GetMainHorSwim(item, MainSwimWidth);
                    ElementsOfSwim.Reverse();
                    foreach (var ele in ElementsOfSwim)
                    {
                        AddHorActivityPartition(ele, mainSwim, mainSwim);
                    }
                    diagram.mdOwnedViews.mdElement.Add(mainSwim);
                }
            }
        }

        /// <summary>
        /// Recursively follows the "next" links from a partition, adding each one to ElementsOfSwim
        /// and adding its width to MainSwimWidth.
        /// </summary>
        private void GetMainSwimWidth(ElementItem firstEle)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(firstEle.ElementInfo);
            XmlNode node = xml.DocumentElement;
            if (node != null)
            {
                ElementsOfSwim.Add(firstEle);
                var geo = node.Attributes["rect"]?.Value;
                // Width is the third field of "rect"; for example, "0,0,200,600" followed by
                // "200,0,150,600" sums to 350.
                MainSwimWidth += geo.Split(',')[2].StringToInt();

                string next = node.Attributes["next"]?.Value;

                // The walk stops when "next" is missing or names no map in AllMaps.
                if (next != null)
                {
                    var nextele = AllMaps.Find(o => o.Id == next);
                    if (nextele != null)
                    {
                        GetMainSwimWidth(nextele);
                    }
                }
            }

        }
    }
}
