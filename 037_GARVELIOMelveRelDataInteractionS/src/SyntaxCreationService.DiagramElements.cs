using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Core;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser.MDElement;
using Message = MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 图面导出：连线与图形的生成。
    /// </summary>
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 没有业务数据的图形类型（注释、文本框、图像、分隔线、边框矩形、引用视图、内容地图）。
        /// </summary>
        private static readonly List<string> NoBusinessShapMapElementType = new() { "10620", "10621", "10624", "10625", "10626", "10627", "10628", "10663" };

        /// <summary>
        /// 没有业务数据的连线类型（注释连线、包含连线）。
        /// </summary>
        private static readonly List<string> NoBusinessLineMapElementType = new() { "10622", "10629" };

        /// <summary>
        /// SysML stereotypes that MagicDraw keeps in its "MD Customization for SysML::additional
        /// stereotypes" profile rather than in the SysML profile.
        /// </summary>
        private static readonly List<string> extraStereotypes = new() { "PartProperty", "ReferenceProperty", "ValueProperty", "ConstraintProperty" };

        /// <summary>
        /// 本系统的 SysML 图类型名 → MagicDraw 图类型名；其他名称原样导出。
        /// </summary>
        private static readonly Dictionary<string, string> DiagramTypeNameDic = new()
        {
            { "Block Definition Diagram", "SysML Block Definition Diagram" },
            { "Internal Block Diagram", "SysML Internal Block Diagram" },
            { "Parametric Diagram", "SysML Parametric Diagram" },
        };

        /// <summary>
        /// Ids of maps already written by a special fill (notes, anchors), so the general pass
        /// skips them. Cleared at the start of each diagram's shape generation.
        /// </summary>
        private readonly List<string> SpeciRemoveMapIds = new();

        private List<string> msgBaseTypeIds;

        /// <summary>
        /// 消息的基础类型标识：图形类型表中类为顺序图消息（及其子类）的类型。
        /// Read from the diagram element type registry on first use.
        /// </summary>
        private List<string> MsgBaseTypeIds
        {
            get
            {
                if (msgBaseTypeIds == null || msgBaseTypeIds.Count == 0)
                {
                    msgBaseTypeIds = CustomizationCache.ElementTypeSet.GetElementTypes()
                        .Where(o => o.Type != null && typeof(Message).IsAssignableFrom(o.Type))
                        .Select(o => o.TypeID)
                        .ToList();
                }
                return msgBaseTypeIds;
            }
        }

        /// <summary>
        /// 图类型名称转换为 MagicDraw 的名称，未列出的原样返回。
        /// </summary>
        private string ConvertDiagramTypeName(string diagramTypeName)
        {
            if (!string.IsNullOrEmpty(diagramTypeName) && DiagramTypeNameDic.TryGetValue(diagramTypeName, out string mdName))
            {
                return mdName;
            }
            return diagramTypeName;
        }

        /// <summary>
        /// A map is a line when its markup has a start end point (sEndPoint); malformed or empty
        /// markup is not a line.
        /// </summary>
        private static bool IsLineMap(ElementItem map)
        {
            if (string.IsNullOrEmpty(map?.ElementInfo))
            {
                return false;
            }
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(map.ElementInfo);
                return xml.DocumentElement?.SelectSingleNode("sEndPoint") != null;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// 生成当前图（AllMaps）的所有连线。Messages, duration constraints and lines without
        /// business data are left to their own fills.
        /// </summary>
        private List<MDLineElement> GenerateLineElements()
        {
            List<MDLineElement> lines = new List<MDLineElement>();
            foreach (var map in AllMaps)
            {
                if (!IsLineMap(map))
                {
                    continue;
                }
                if (MsgBaseTypeIds.Contains(map.BaseType) || map.BaseType == "215" || NoBusinessLineMapElementType.Contains(map.ElementType))
                {
                    continue;
                }
                lines.Add(ConvertToLine(map, AllMaps));
            }
            return lines;
        }

        /// <summary>
        /// 连线转成MD连线。
        /// As for duration constraints, the ends are reversed: srcID (or the sEndPoint attach) is
        /// the second end and trgID (or eEndPoint) the first; the geometry runs end, bends in
        /// reverse, start, each point rounded, and ends with ';'. The element class is the
        /// metaclass, remapped for lines by GetSpecClassName. The first text attached to the line
        /// becomes its name label. Errors are logged and the partly filled line is returned.
        /// </summary>
        private MDLineElement ConvertToLine(ElementItem line, List<ElementItem> allMaps)
        {
            var mdLine = new MDLineElement()
            {
                id = line.Id,
            };
            try
            {
                if (ExtendMethodService.TryGetDataItem(line, out var data))
                {
                    mdLine.elementID = ((DataProperty)data).Id;
                    if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ((DataProperty)data).SchemaId, out var metaClazz, out var stereotypes) && metaClazz != null)
                    {
                        mdLine.elementClass = GetSpecClassName(metaClazz.Name, data);
                    }
                }

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(line.ElementInfo);
                XmlNode root = xml.DocumentElement;
                if (root != null)
                {
                    mdLine.linkSecondEndID = root.Attributes["srcID"]?.Value;
                    mdLine.linkFirstEndID = root.Attributes["trgID"]?.Value;
                    if (string.IsNullOrEmpty(mdLine.linkSecondEndID))
                    {
                        mdLine.linkSecondEndID = root.SelectSingleNode("sEndPoint")?.Attributes?["attachID"]?.Value;
                    }
                    if (string.IsNullOrEmpty(mdLine.linkFirstEndID))
                    {
                        mdLine.linkFirstEndID = root.SelectSingleNode("eEndPoint")?.Attributes?["attachID"]?.Value;
                    }

                    List<string> points = new List<string>();
                    string end = root.Attributes["end"]?.Value;
                    if (!string.IsNullOrEmpty(end))
                    {
                        points.Add(CovertGeoData(end));
                    }
                    string bends = root.Attributes["points"]?.Value;
                    if (!string.IsNullOrEmpty(bends))
                    {
                        points.AddRange(bends.Split(';', StringSplitOptions.RemoveEmptyEntries).Reverse().Select(CovertGeoData));
                    }
                    string start = root.Attributes["start"]?.Value;
                    if (!string.IsNullOrEmpty(start))
                    {
                        points.Add(CovertGeoData(start));
                    }
                    mdLine.geometry = string.Join(";", points) + ";";
                }

                ElementItem label = allMaps?.Find(o => o.AttachId == line.Id && string.IsNullOrEmpty(o.BaseType));
                if (label != null)
                {
                    var text = ConvertToTimeConstraintText(label);
                    if (!string.IsNullOrEmpty(text.text))
                    {
                        mdLine.nameVisible = true;
                        mdLine.extProperties["linkNameID"] = text.id;
                        mdLine.mdOwnedViews.mdElement.Add(text);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConvertToLine异常:" + ex.Message);
            }
            return mdLine;
        }

        /// <summary>
        /// 生成图面上的图形（含嵌套元素）并挂上连线。
        /// Special kinds go first, each through its own fill: shapes and lines without business
        /// data, swimlanes (112/114), loop and condition nodes (110/111), states (a shape with a
        /// region, base type 200, attached) and lifelines (203, with their messages, constraints and
        /// fragments). Every other top-level shape is converted with its nested views, followed by
        /// the lines that end at it. Lines whose second end is on no map of the diagram go straight
        /// under the diagram.
        /// </summary>
        private void GenerateShapeElements(Diagram diagram, List<MDLineElement> lines)
        {
            SpeciRemoveMapIds.Clear();
            FillCommonGroupShapeElement(diagram);
            FillCommonGroupLineElement(diagram);

            var firstLevel = AllMaps.FindAll(o => string.IsNullOrEmpty(o.AttachId));

            var partitions = firstLevel.FindAll(o => o.BaseType == "112" || o.BaseType == "114");
            if (partitions.Count > 0)
            {
                GetSwimlaneElement(diagram, GetFirstPatitionOfSwim(partitions));
                RemoveSpeBaseType.Add("112");
                RemoveSpeBaseType.Add("114");
            }

            var nodes = firstLevel.FindAll(o => o.BaseType == "110" || o.BaseType == "111");
            if (nodes.Count > 0)
            {
                FillNodeElement(diagram, nodes);
                RemoveSpeBaseType.Add("110");
                RemoveSpeBaseType.Add("111");
            }

            var states = firstLevel.FindAll(o => !string.IsNullOrEmpty(o.BaseType) && AllMaps.Exists(c => c.AttachId == o.Id && c.BaseType == "200"));
            FillStateElement(diagram, states);
            SpeciRemoveMapIds.AddRange(states.Select(o => o.Id));

            if (firstLevel.Exists(o => o.BaseType == "203"))
            {
                FillSeqLifelineElement(diagram, firstLevel);
                RemoveSpeBaseType.Add("203");
            }

            foreach (var map in firstLevel)
            {
                if (string.IsNullOrEmpty(map.BaseType) || IsLineMap(map)
                    || RemoveSpeBaseType.Contains(map.BaseType)
                    || RemoveSpeElementType.Contains(map.ElementType)
                    || SpeciRemoveMapIds.Contains(map.Id))
                {
                    continue;
                }
                var shape = ConvertToShape(map);
                diagram.mdOwnedViews.mdElement.Add(shape);
                FillMDOwnedView(map, shape, AllMaps, lines);
                diagram.mdOwnedViews.mdElement.AddRange(lines.FindAll(o => o.linkSecondEndID == map.Id));
            }

            var mapIds = AllMaps.Select(o => o.Id).ToHashSet();
            diagram.mdOwnedViews.mdElement.AddRange(lines.FindAll(o => string.IsNullOrEmpty(o.linkSecondEndID) || !mapIds.Contains(o.linkSecondEndID)));
        }
    }
}
