/*
 * Converts the editor's sequence-diagram items into the MD export tree: lifelines, the shapes and
 * texts attached to them, messages, and time and duration constraints. Each item's geometry is
 * read from the XML in its ElementInfo and reshaped into comma- or semicolon-joined coordinate
 * strings. A lifeline becomes a box plus a vertical line child. Attached shapes hang under line
 * elements, and each shape's Tag stores the id of the line that owns it. Messages are then placed
 * on the line recorded in the Tag of the element their start end attaches to, and time constraints
 * under their message. These steps share MDExportElements, AllMaps and CurrentDiagramMD, so
 * lifelines must be filled before their children, those before messages, and messages before time
 * constraints.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.Extend;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using static GARVELIO.MelveRel.UMLParser.MDElement.MDElement;
using GARVELIO.MelveRel.UMLSyntax;
using MelveRel.AppFrame.Core.Extends;
using System.Linq;
using MelveRel.AppFrame.UI;
using Avalonia;

#endregion

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
/// <summary>
/// 生成生命线元素：
///生命线矩形框及其下方的生命线竖线
///</summary>
    MDElement GetLifelineElement(ElementItem shape)
    {
        // The box keeps the shape's own id so that children and messages can later find it by
        // AttachId or attach id.
        var lifeLine = new MDShapeElement
        {
            ElementType = MDElementType.MDShape,
            id = shape.Id
        };
        // Without a data item, elementID stays unset and elementClass is not set to
        // SequenceLifeline, so RecursionFillElementsByLifeline treats the element as a nested
        // shape rather than a lifeline.
        if (shape.TryGetDataItem(out DataItem? dataItem))
        {
            lifeLine.elementID = dataItem.Id;

            // Only an inherent metaclass named Lifeline marks the box as SequenceLifeline;
            // RecursionFillElementsByLifeline depends on that class to reuse the line child made
            // below.
            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(
                    dataItem.SchemaId, out var umlClass, out var stereotypes))
            {
                if (umlClass?.Name == "Lifeline")
                {
                    lifeLine.elementClass = "SequenceLifeline";
                }
            }
        }

        // Any parse or format error is only written to the console, and the lifeline is still
        // returned, possibly without geometry, registration or its line child.
        try
        {
            var xmlDoc = new XmlDocument();
            // ElementInfo must be well-formed XML; otherwise LoadXml throws and the catch block
            // skips all later steps.
            xmlDoc.LoadXml(shape.ElementInfo);
            var xmlNode = xmlDoc.DocumentElement;
            if (xmlNode != null)
            {
                var rect = xmlNode.Attributes?["rect"]?.Value;
                if (rect != null)
                {
                    var rects = rect.Split(',');
                    // The rect is expected to be six points separated by commas, each written as
                    // "x y"; any other count leaves the geometry empty.
                    if (rects.Length == 6)
                    {
                        var geometry = new List<string>();
                        // The first point gives the box origin, e.g. "10 20" becomes two entries
                        // after CovertGeoData.
                        foreach (var xy in rects[0].Split(' ').ToList())
                        {
                            geometry.Add(CovertGeoData(xy));
                        }

                        //整体宽度
                        var width = Convert.ToInt32(Math.Round(double.Parse(rects[1].Split(' ')[0]) - double.Parse(rects[0].Split(' ')[0])));
                        // Width is the x of point 1 minus the x of point 0, and height the y of
                        // point 2 minus the y of point 1, each rounded; e.g. points "10 20", "110
                        // 20", "110 60" give "…,100,40".
                        geometry.Add("" + width);
                        //高
                        var height = Convert.ToInt32(Math.Round(double.Parse(rects[2].Split(' ')[1]) - double.Parse(rects[1].Split(' ')[1])));
                        geometry.Add("" + height);
                        lifeLine.geometry = string.Join(",", geometry);
                    }
                }
            }

            // The box is registered before its line so the line can be registered with the box id
            // as its owner.
            AddMDElementToList(lifeLine);

            //新建生命线竖线
            lifeLine.mdOwnedViews.mdElement = new List<MDElement>();
            // The vertical line gets a fresh GUID but shares the lifeline's elementID, and
            // RecursionFillElementsByLifeline finds it later by its LifeLineLine class.
            var tailEle = new MDShapeElement
            {
                id = System.Guid.NewGuid().ToString(),
                elementID = dataItem?.Id,
                elementClass = "LifeLineLine"
            };
            if (xmlNode != null)
            {
                var rect = xmlNode.Attributes?["rect"]?.Value;
                if (rect != null)
                {
                    var rects = rect.Split(',');
                    if (rects.Length == 6)
                    {
                        var geometry = new List<string>();
                        // The line starts at point 4; its width is fixed at 0 and its height is
                        // the y of point 5 minus the y of point 4, e.g. "60 60" and "60 400" give
                        // "…,0,340".
                        foreach (var xy in rects[4].Split(' ').ToList())
                        {
                            geometry.Add(CovertGeoData(xy));
                        }

                        var width = 0;
                        geometry.Add("" + width);
                        //高
                        var height = Convert.ToInt32(Math.Round(double.Parse(rects[5].Split(' ')[1]) - double.Parse(rects[4].Split(' ')[1])));
                        geometry.Add("" + height);
                        tailEle.geometry = string.Join(",", geometry);
                    }
                }
            }

            AddMDElementToList(tailEle, lifeLine.id);

            lifeLine.mdOwnedViews.mdElement.Add(tailEle);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }

        return lifeLine;
    }

    /// <summary>
    /// 递归向UML语法元素中 填充 非shape类型的元素
    /// </summary>
    private void RecursionFillElementsByLifeline(
        ElementItem map, MDElement lifeEle, List<ElementItem> allMaps,
        List<MDLineElement> lines = null)
    {
        // Children are every item whose AttachId is this item's id; plain items become texts, and
        // items with a BaseType become shapes handled recursively.
        var elements = allMaps.FindAll(o => o.AttachId == map.Id);
        if (elements?.Count > 0)
        {
            foreach (var ele in elements)
            {
                //处理生命线下子元素，有几种情况：
                //1、直接在生命线上是文本类型元素
                //2、在生命线矩形条上，有shape类型元素
                if (string.IsNullOrEmpty(ele.BaseType))
                {
                    // Texts marked allowMove="False" in their XML are skipped entirely.
                    if (ele.ElementInfo.Contains("allowMove=\"False\""))
                    {
                        continue;
                    }

                    // Texts with empty content are dropped instead of added to the parent's views.
                    var txt = ConvertToText(ele, lifeEle);
                    if (!string.IsNullOrEmpty(txt.text))
                    {
                        lifeEle.mdOwnedViews.mdElement.Add(txt);
                    }
                }
                else
                {
                    // Each shape is registered with the id of the item it is attached to.
                    var cle = ConvertToShape(ele);
                    AddMDElementToList(cle, map.Id);
                    MDElement subEle = null;
                    // A direct child of a lifeline reuses the LifeLineLine that GetLifelineElement
                    // made, so that method must have produced this lifeline first.
                    if (lifeEle.elementClass == "SequenceLifeline")
                    {
                        subEle = lifeEle.mdOwnedViews?.mdElement.Find(o => o.elementClass == "LifeLineLine");
                        cle.Tag = subEle.id;
                    }
                    else
                    {
                        // A shape nested in another shape gets its own new line, sharing the
                        // parent shape's elementID.
                        subEle = new MDShapeElement
                        {
                            id = System.Guid.NewGuid().ToString(),
                            elementID = lifeEle.elementID,
                            elementClass = "LifeLineLine"
                        };
                        var geometry = new List<string>();
                        try
                        {
                            if (!string.IsNullOrEmpty(cle.geometry))
                            {
                                // The new line copies the shape's x and y, uses half its width
                                // with integer division, and keeps the last value as height; e.g.
                                // "100,200,10,80" becomes "100,200,5,80".
                                var mainGeometry = cle.geometry.Split(',');

                                geometry.AddRange(new List<string>
                                    { mainGeometry[0], mainGeometry[1] });
                                var width = (int.Parse(mainGeometry[2]) / 2).ToString();
                                geometry.Add(width);
                                geometry.Add(mainGeometry.Last());
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }

                        subEle.geometry = string.Join(",", geometry);
                        // Tag records which line owns this shape; its own nested children use it
                        // below to find where their new line belongs.
                        cle.Tag = subEle.id;

                        //找到生命线拆分条的 管理元素（父元素）
                        var parEle = MDExportElements.Find(o => o.id == lifeEle.Tag?.ToString());
                        // The parent shape's Tag points to the line that holds it, so the new line
                        // is added beside the parent shape under that same line; if none is found,
                        // the new line is not attached or registered.
                        if (parEle != null)
                        {
                            parEle.mdOwnedViews.mdElement.Add(subEle);
                            AddMDElementToList(subEle, parEle.id);
                        }
                    }

                    //管理元素继续添加新shape
                    subEle.mdOwnedViews.mdElement.Add(cle);
                    // Recursion uses the child shape as the new parent, so deeper attachments nest
                    // one line level per shape.
                    RecursionFillElementsByLifeline(ele, cle, allMaps);
                }
            }
        }
    }

    /// <summary>
    /// Builds one line element per message, sets its class from its type id, collects its points,
    /// and places it on the line that owns the element its start end attaches to.
    /// </summary>
    private void FillMessageToLifeline(List<ElementItem> maps)
    {
        foreach (var map in maps)
        {
            var ele = new MDLineElement
            {
                id = map.Id,
                nameVisible = true
            };
            if (map.TryGetDataItem(out var data))
            {
                ele.elementID = data.Id;
            }

            //根据判断获取线ID，类 SendSignalAction ReceiveSignalAction
            GetElementTypeId(map, out var typeId, out _);
            ele.elementClass = GetMessageElementClass(typeId);

            //处理geometry
            var geometry = GetMessagePoints(map, ele);
            if (geometry.Count == 2)
            {
                // With exactly two points the order is swapped, e.g. start "5,40" and end "200,40"
                // become "200,40;5,40"; longer lists keep their order.
                ele.geometry = geometry[1] + ";" + geometry[0];
            }
            else
            {
                ele.geometry = string.Join(";", geometry);
            }

            //获取消息挂在生命线上
            var msgLifeLine = MDExportElements.Find(o => o.id == ele.linkSecondEndID);
            if (msgLifeLine != null)
            {
                //用来存储 消息 *生命线 线 ID的 生命线图像ID
                var msgLine = MDExportElements.Find(o => o.id == msgLifeLine.Tag?.ToString());
                // The attached element's Tag holds its owning line's id; if that line is not in
                // MDExportElements, the message is added to no view.
                if (msgLine != null)
                {
                    msgLine.mdOwnedViews.mdElement.Add(ele);
                    AddMDElementToList(ele, msgLine.id);
                }
            }
            else
            {
                // Messages whose start element is not exported go straight under the current
                // diagram and are not registered with AddMDElementToList.
                CurrentDiagramMD.mdOwnedViews.mdElement.Add(ele);
            }

            //txtEle为该线元素的，名称显示元素
            var txtEle = AllMaps.Find(o => o.AttachId == map.Id);
            // Only the first item attached to the message is used as its label; its id is stored
            // even if the label is not added as a view.
            if (txtEle != null)
            {
                ele.extProperties["linkNameID"] = txtEle.Id;
                if (string.IsNullOrEmpty(txtEle.BaseType))
                {
                    if (!txtEle.ElementInfo.Contains("allowMove=\"False\""))
                    {
                        ele.mdOwnedViews.mdElement.Add(ConvertToMsgText(txtEle, ele));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the message's points as "x,y" strings and, as a side effect, sets both link end ids,
    /// with Canvas replaced by the diagram frame's id.
    /// </summary>
    private List<string> GetMessagePoints(ElementItem map, MDLineElement ele)
    {
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(map.ElementInfo);
        XmlNode xmlNode = xmlDoc.DocumentElement;
        var end = new List<string>();

        // The DiagramFrame supplies the geometry and id that replace any end attached to "Canvas".
        var sDataEle = CurrentDiagramMD.mdOwnedViews.mdElement.Find(o =>
            o.elementClass == "DiagramFrame");

        // The start end feeds linkSecondEndID and the end end feeds linkFirstEndID; both nodes and
        // their attachID attributes must exist or this throws.
        var sPointNode = xmlDoc.SelectSingleNode("/element/sEndPoint");
        ele.linkSecondEndID = sPointNode.Attributes["attachID"].Value;

        var ePointNode = xmlDoc.SelectSingleNode("/element/eEndPoint");
        ele.linkFirstEndID = ePointNode.Attributes["attachID"].Value;

        // The list is empty here, so key points are always tried first when the item transforms to
        // an ILine.
        if (end.Count <= 1)
        {
            //在这里通过线对象方式获取
            if (map.Transform() is ILine ele2)
            {
                var pts = ele2.GetKeyPoints();
                if (pts is { Length: not 0 })
                {
                    end.Clear();
                    foreach (var pt in pts)
                    {
                        end.Add(CovertGeoData(pt.X.ToString()) + "," + CovertGeoData(pt.Y.ToString()));
                    }
                }
            }
        }


        // An explicit start attribute is put in front of any key points; zero coordinates become 5
        // and values are rounded, e.g. "0,12.6" becomes "5,13".
        if (xmlNode.Attributes?["start"] != null)
        {
            string jsdata = xmlNode.Attributes?["start"]?.Value;
            if (!string.IsNullOrEmpty(jsdata))
            {
                string stwz = string.Empty;
                string[] values = jsdata.Split(',');
                if (values.Length != 0)
                {
                    // Both indexes are read, so the attribute needs at least two comma parts.
                    if (values[0] == "0") values[0] = "5";
                    if (values[1] == "0") values[1] = "5";
                    double y;
                    if (double.TryParse(values.First(), out y))
                        values[0] = Convert.ToInt32(Math.Round(y)).ToString();
                    double y2;
                    if (double.TryParse(values.Last(), out y2))
                        values[1] = Convert.ToInt32(Math.Round(y2)).ToString();
                }

                stwz = string.Join(",", values);
                end.Insert(0, stwz);
            }
        }

        if (xmlNode.Attributes?["end"] != null)
        {
            string jsdata = xmlNode.Attributes?["end"]?.Value;
            if (!string.IsNullOrEmpty(jsdata))
            {
                string stwz = string.Empty;
                string[] values = jsdata.Split(',');
                if (values.Length != 0)
                {
                    if (values[0] == "0") values[0] = "5";
                    if (values[1] == "0") values[1] = "5";
                    double y;
                    if (double.TryParse(values.First(), out y))
                        values[0] = Convert.ToInt32(Math.Round(y)).ToString();
                    double y2;
                    if (double.TryParse(values.Last(), out y2))
                        values[1] = Convert.ToInt32(Math.Round(y2)).ToString();
                }

                stwz = string.Join(",", values);
                // An explicit end attribute is appended after the points gathered so far, with the
                // same zero and rounding rules.
                end.Add(stwz);
            }
        }

        // Only when at most one point was found are the ends rebuilt from the borders of the
        // rectangles they attach to.
        if (end.Count <= 1)
        {
            if (sPointNode != null)
            {
                ele.linkSecondEndID = sPointNode.Attributes["attachID"].Value;
                var mapParent =
                    AllMaps.Find(o => o.Id == ele.linkSecondEndID);
                // An end attached to Canvas uses the frame geometry; otherwise the parent's rect
                // is cut from its ElementInfo text.
                if (mapParent != null || ele.linkSecondEndID == "Canvas")
                {
                    string? str = string.Empty;
                    string[] rects;
                    if (ele.linkSecondEndID == "Canvas")
                    {
                        str = sDataEle.geometry;
                    }
                    else
                    {
                        // The offset 6 skips the five characters of rect= plus the opening quote,
                        // and the value ends at the next quote.
                        var rectindex = mapParent.ElementInfo.IndexOf("rect=") + 6;
                        str = mapParent.ElementInfo.Substring(rectindex,
                            mapParent.ElementInfo.IndexOf("\"", rectindex) - rectindex);
                    }

                    rects = str.ToListBySplit(',');
                    // The rectangle must have four parts, x, y, width and height; anything else
                    // adds no point.
                    if (rects.Length == 4)
                    {
                        //x,y,width,height
                        var distance = sPointNode.Attributes["distance"].Value.StringToInt();
                        // borderNo picks the edge and distance the offset along it: 0 top, 1
                        // right, 2 bottom, 3 left; e.g. rect "100,50,40,20" with distance 10 on
                        // border 1 gives "140,60".
                        if (sPointNode.Attributes["borderNo"].Value == "0")
                        {
                            end.Add(rects[0].StringToInt() + distance + "," + rects[1]);
                        }
                        else if (sPointNode.Attributes["borderNo"].Value == "1")
                        {
                            end.Add(rects[0].StringToInt() + rects[2].StringToInt() + ","
                                    + (rects[1].StringToInt() + distance));
                        }
                        else if (sPointNode.Attributes["borderNo"].Value == "2")
                        {
                            end.Add($"{rects[0].StringToInt() + distance}" +
                                    $",{rects[1].StringToInt() + rects[3].StringToInt()}");
                        }
                        else if (sPointNode.Attributes["borderNo"].Value == "3")
                        {
                            end.Add(rects[0] + "," +
                                    (rects[1].StringToInt() + distance));
                        }
                    }
                }
            }

            //通用属性的 拐点数据 自动判断，非中续点部分：如自动计算的起终点，附加到geo上的属性数据
            if (xmlNode != null)
            {
                // A points attribute is appended verbatim between the start and end points, so it
                // must already use the same "x,y" format.
                var items = xmlNode.Attributes?["points"];
                if (items != null)
                {
                    if (xmlNode.Attributes?["points"] != null)
                    {
                        end.Add(xmlNode.Attributes?["points"].Value);
                    }
                }
            }

            // The end point is computed the same way as the start point and appended last.
            if (ePointNode != null)
            {
                ele.linkFirstEndID = ePointNode.Attributes["attachID"].Value;
                var mapParent = AllMaps.Find(o => o.Id == ele.linkFirstEndID);
                if (mapParent != null || ele.linkFirstEndID == "Canvas")
                {
                    string? str = string.Empty;
                    string[] rects;
                    if (ele.linkFirstEndID == "Canvas")
                    {
                        str = sDataEle.geometry;
                    }
                    else
                    {
                        var rectindex = mapParent.ElementInfo.IndexOf("rect=") + 6;
                        str = mapParent.ElementInfo.Substring(rectindex,
                            mapParent.ElementInfo.IndexOf("\"", rectindex) - rectindex);
                    }

                    rects = str.ToListBySplit(',');
                    if (rects.Length == 4)
                    {
                        //x,y,width,height
                        var distance = ePointNode.Attributes["distance"].Value.StringToInt();
                        if (ePointNode.Attributes["borderNo"].Value == "0")
                        {
                            end.Add(rects[0].StringToInt() + distance + "," + rects[1]);
                        }
                        else if (ePointNode.Attributes["borderNo"].Value == "1")
                        {
                            end.Add(rects[0].StringToInt() + rects[2].StringToInt() + ","
                                    + (rects[1].StringToInt() + distance));
                        }
                        else if (ePointNode.Attributes["borderNo"].Value == "2")
                        {
                            end.Add($"{rects[0].StringToInt() + distance}" +
                                    $",{rects[1].StringToInt() + rects[3].StringToInt()}");
                        }
                        else if (ePointNode.Attributes["borderNo"].Value == "3")
                        {
                            end.Add(rects[0] + "," +
                                    (rects[1].StringToInt() + distance));
                        }
                    }
                }
            }
        }

        // Replacing Canvas with the frame id happens after all geometry work, because the branches
        // above compare against the literal Canvas.
        if (ele.linkFirstEndID == "Canvas")
        {
            ele.linkFirstEndID = sDataEle.id;
        }

        if (ele.linkSecondEndID == "Canvas")
        {
            ele.linkSecondEndID = sDataEle.id;
        }

        return end;
    }

    /// <summary>
    /// Builds the message label as a MessageSignature text with the label item's own id.
    /// </summary>
    private MDTextElement ConvertToMsgText(ElementItem txt, MDElement mDElement)
    {
        var mdTextEle = new MDTextElement();
        mdTextEle.id = txt.Id;
        mdTextEle.elementClass = "MessageSignature";
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(txt.ElementInfo);
        XmlNode xmlNode = xmlDoc.DocumentElement;
        if (xmlNode != null)
        {
            mdTextEle.text = xmlNode.Attributes?["text"]?.Value;
            var rect = xmlNode.Attributes?["rect"]?.Value;
            var geos = new List<string>();
            if (!string.IsNullOrEmpty(rect))
            {
                foreach (var rl in rect.ToListBySplit(',').ToList())
                {
                    double y;
                    // Each rect part is rounded to an integer and parts that fail to parse are
                    // dropped, e.g. "10.4,20.6,30,12" becomes "10,21,30,12".
                    if (double.TryParse(rl, out y))
                    {
                        geos.Add(Convert.ToInt32(Math.Round(y)).ToString());
                    }
                }
            }

            mdTextEle.geometry = string.Join(",", geos);
        }

        return mdTextEle;
    }


    /// <summary>
    /// Builds a time constraint shape, gives it its label text, and places it under the message
    /// named by its msgID attribute.
    /// </summary>
    private void FillTimeConstraintElement(ElementItem map)
    {
        var conEle = ConvertToShape(map);

        //找到时间约束文字
        var txtMap = AllMaps.Find(o => o.AttachId == map.Id);
        // Expects a text item attached to the constraint; its id becomes the constraint's nameID.
        var conText = ConvertToTimeConstraintText(txtMap);

        conEle.extProperties["nameID"] = conText.id;
        conEle.mdOwnedViews.mdElement.Add(conText);

        //约束有特殊属性
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(map.ElementInfo);
        var xmlNode = xmlDoc.DocumentElement;

        // The message is looked up in MDExportElements, so messages must be filled first; with no
        // msgID or no match, the constraint is placed under no element.
        var msgId = xmlNode.Attributes["msgID"]?.Value;

        if (!string.IsNullOrEmpty(msgId))
        {
            var msg = MDExportElements.Find(o => o.id == msgId);
            if (msg != null)
            {
                msg.mdOwnedViews.mdElement.Add(conEle);
            }
        }
    }

    /// <summary>
    /// Builds a constraint label as a TextBox text with the label item's own id.
    /// </summary>
    private MDTextElement ConvertToTimeConstraintText(ElementItem txt)
    {
        var mdTextEle = new MDTextElement();
        mdTextEle.id = txt.Id;
        mdTextEle.elementClass = "TextBox";
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(txt.ElementInfo);
        XmlNode xmlNode = xmlDoc.DocumentElement;
        if (xmlNode != null)
        {
            mdTextEle.text = xmlNode.Attributes?["text"]?.Value;
            // Unlike ConvertToMsgText, the rect is copied as written, without rounding or dropping
            // parts.
            mdTextEle.geometry = xmlNode.Attributes?["rect"]?.Value;
        }

        return mdTextEle;
    }

    private void FillDurationConstraintElement(ElementItem map, Diagram diagram)
    {
        var ele = ConvertToDurationConLine(map);
        // Duration constraints go directly under the given diagram and are not registered with
        // AddMDElementToList.
        diagram.mdOwnedViews.mdElement.Add(ele);
    }
}
