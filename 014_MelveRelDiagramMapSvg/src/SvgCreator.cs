/*
 * Turns diagram markup into one SVG document string. CreateSvgFormatText first prepares a per-user
 * image folder. It then reads diagram-level settings (origin, display size, border, line style,
 * caption) from the diagram mark into this instance's properties, wraps the element marks in a
 * root node, and builds one shape, line or text object per element; shapes and caption texts get a
 * back-reference to this creator plus the image URL and folder. FormSvgFormat joins their
 * fragments in paint order behind a shared defs block, GetCompleteSvg wraps them in an svg element
 * sized from the display size and the Left/Right/Top/Bottom extents, and EmbedBase64ImageInSvg
 * inlines local image files as data URIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Line;
using MelveRel.DiagramMap.Svg.Shape;
using MelveRel.DiagramMap.Svg.Text;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg {
    /// <summary>
    /// Holds per-run state: diagram settings, image paths and user name are written by
    /// CreateSvgFormatText and read by the element objects through their SvgCreateor reference, so
    /// one instance carries the state of the most recent call.
    /// </summary>
    public class SvgCreator {
        /// <summary>
        /// 获取该图的SVG的格式化文本
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="dgmMark"></param>
        /// <param name="marks"></param>
        /// <returns></returns>
        public string CreateSvgFormatText(string userName, string dgmMark, string[]? marks, bool clientRun = true, bool delegateCall = false) {
            // The order matters: the image folder is fixed before any element is built, because
            // shapes copy m_serverImgSavePath when created. The diagram mark is parsed before the
            // element marks, because the frame shape and the view box read DisplaySize,
            // ShowBorder, LineWidth, LineColor and CaptionSize. If dgmMark is null the defaults
            // stay in force: a 1000 by 1000 display with the border shown.
            m_userName = userName;
            this.ClientRun = clientRun;
            this.DelegateCall = delegateCall;
            // A configured path is used as given, so it has to end with a separator for the user
            // name to be appended as a subfolder; the fallback path already ends with one.
            if (string.IsNullOrEmpty(CommonFun.ImageSavePath)) {
                m_serverImgSavePath = AppDomain.CurrentDomain.BaseDirectory + @"ImageFolder\";
            } else {
                m_serverImgSavePath = CommonFun.ImageSavePath;
            }
            var baseImgSavePath = m_serverImgSavePath;
            // Appending null leaves the base path unchanged, so an empty user name writes straight
            // into the base folder.
            m_serverImgSavePath += string.IsNullOrEmpty(userName) ? null : userName + "\\";
            // Example: base "C:\img\" and user "bob" give "C:\img\bob\", which is longer than the
            // base and starts with it, so it passes; any name that resolves outside the base stops
            // the call with ArgumentException before anything is deleted or created.
            if (!string.IsNullOrEmpty(userName) && !IsUserFolderUnderBase(baseImgSavePath, m_serverImgSavePath, userName)) {
                throw new ArgumentException("Invalid user name.", nameof(userName));
            }
            // Every file directly in the folder is deleted at the start of each call, while
            // subfolders are left alone, so images from an earlier call for the same user are gone
            // once a new SVG is built.
            if (Directory.Exists(m_serverImgSavePath)) {
                foreach (var fn in Directory.GetFiles(m_serverImgSavePath)) {
                    File.Delete(fn);
                }
            } else {
                Directory.CreateDirectory(m_serverImgSavePath);
            }
            if (dgmMark != null) {
                var xmlDoc = this.FormXml(new string[] { dgmMark });
                this.AnalysisDgm(xmlDoc);
            }

            string? eleString = null;
            // With no marks, or marks that hold no element nodes, eleString stays null and the
            // method returns null instead of an empty SVG.
            if (marks != null && marks.Length > 0) {
                var xmlDoc = this.FormXml(marks);
                eleString = this.CreateSvgNode(xmlDoc);
            }
            eleString = string.IsNullOrEmpty(eleString) ? null : EmbedBase64ImageInSvg(eleString);
            return eleString;
        }
        /// <summary>
        /// 判断用户图片目录是否为图片根目录下的子目录
        /// </summary>
        private static bool IsUserFolderUnderBase(string basePath, string userPath, string userName) {
            // Rejects "." and "..", and names with any character Path.GetInvalidFileNameChars
            // reports (on Windows this includes both slashes), so the name can only be a single
            // folder name.
            if (userName == "." || userName == ".." || userName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                return false;
            }
            // Both paths go through Path.GetFullPath so that relative segments are resolved before
            // the prefix test.
            var baseFull = Path.GetFullPath(basePath);
            var userFull = Path.GetFullPath(userPath);
            // The strict length test stops the user path from being the base itself; the
            // comparison is ordinal and therefore case-sensitive.
            return userFull.Length > baseFull.Length && userFull.StartsWith(baseFull, StringComparison.Ordinal);
        }
        /// <summary>
        /// Parses the finished SVG and, for every image element whose href names a file that exists
        /// on disk, replaces the href with a base64 data URI, so the output no longer needs the
        /// image folder. Hrefs that are empty or do not name an existing file are left unchanged.
        /// Malformed input makes LoadXml throw XmlException.
        /// </summary>
        public static string EmbedBase64ImageInSvg(string svgText) {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(svgText);

            var imageNodes = xmlDoc.GetElementsByTagName("image");

            foreach (XmlNode imageNode in imageNodes) {
                // The lookup matches only an attribute literally named href; an image whose href
                // sits in a namespace is skipped.
                var hrefAttr = imageNode.Attributes?["href"];
                if (hrefAttr == null || string.IsNullOrEmpty(hrefAttr.Value)) continue;

                string imagePath = hrefAttr.Value;
                if (!System.IO.File.Exists(imagePath)) continue;

                // 推断 MIME 类型
                string mimeType = "application/octet-stream";
                // Extensions other than png, jpg, jpeg and svg fall back to the generic
                // application/octet-stream type; the comparison is case-insensitive because of
                // ToLower.
                string ext = System.IO.Path.GetExtension(imagePath)?.ToLower();
                if (ext == ".png") mimeType = "image/png";
                else if (ext == ".jpg" || ext == ".jpeg") mimeType = "image/jpeg";
                else if (ext == ".svg") mimeType = "image/svg+xml";

                // 读取图片并转为 base64
                byte[] imageBytes = File.ReadAllBytes(imagePath);
                string base64 = Convert.ToBase64String(imageBytes);
                string dataUri = $"data:{mimeType};base64,{base64}";

                // 替换 href
                hrefAttr.Value = dataUri;
            }

            // 返回新 SVG 文本
            using var stringWriter = new StringWriter();
            // The text is taken after Flush, while the writer is still open, so that everything
            // written so far is already in the StringWriter.
            using (var xmlWriter = XmlWriter.Create(stringWriter)) {
                xmlDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
                return stringWriter.ToString();
            }
        }
        /// <summary>		
        /// 分析图文件
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void AnalysisDgm(XmlDocument xmlDoc) {
            // Reads the attributes of root/diagram into this instance. Numeric values that are
            // missing or fail to parse become 0, and booleans that fail to parse leave the current
            // value in place; a missing diagram node changes nothing.
            var dgmNode = xmlDoc.SelectSingleNode("root/diagram") as XmlElement;
            if (dgmNode != null) {
                var loc = dgmNode.GetAttribute("location");
                // Only an "x,y" pair is accepted; for example "10,20" sets Location to (10,20),
                // which later makes the view box start at -10,-20. Any other shape of value keeps
                // the constructor default (5,5).
                var locs = loc.Split(',');
                if (locs.Length == 2) {
                    int.TryParse(locs[0], out var x);
                    int.TryParse(locs[1], out var y);
                    this.Location = new Point(x, y);
                }
                var displayWidth = dgmNode.GetAttribute("displayWidth");
                int.TryParse(displayWidth, out var width);
                string strHeight = dgmNode.GetAttribute("displayHeight");
                int.TryParse(strHeight, out var height);
                // A width or height that is 0 because it was missing or unparsable becomes 1000,
                // matching the property default.
                if (height == 0) height = 1000;
                if (width == 0) width = 1000;
                this.DisplaySize = new Size(width, height);
                var strShowBorder = dgmNode.GetAttribute("showBorder");
                if (bool.TryParse(strShowBorder, out var showBorder)) m_showBorder = showBorder;
                var lineWidth = dgmNode.GetAttribute("lineWidth");
                if (int.TryParse(lineWidth, out var lineWidthValue)) m_lineWidth = lineWidthValue;
                var strLineColor = dgmNode.GetAttribute("lineColor");
                if (!string.IsNullOrEmpty(strLineColor)) {
                    this.LineColor = CommonFun.ColorConverter(strLineColor, Colors.Black);
                }
                var strIsJson = dgmNode.GetAttribute("isJson");
                // The caption is read only when isJson parses as a boolean; otherwise m_dgmName
                // stays null and the frame gets no caption text.
                if (bool.TryParse(strIsJson, out var isJson)) {
                    this.IsJson = isJson;
                    m_dgmName = dgmNode.GetAttribute("caption");
                }
                var capbp = dgmNode.GetAttribute("capbp");
                if (!string.IsNullOrEmpty(capbp)) {
                    this.AnalysisPoints(capbp);
                }
                var captionSize = dgmNode.GetAttribute("captionSize");
                if (!string.IsNullOrEmpty(captionSize)) {
                    // Both parts are parsed with the current culture, and a part that fails
                    // becomes 0.
                    string[] str = captionSize.Split(',');
                    if (str.Length == 2) {
                        double.TryParse(str[0], out var w);
                        double.TryParse(str[1], out var h);
                        this.CaptionSize = new Size(w, h);
                    }
                }
            }
        }
        /// <summary>		
        /// 组合图文件
        /// </summary>
        /// <param name="marks"></param>
        /// <returns></returns>
        private XmlDocument FormXml(string[] marks) {
            // Joins the marks as they are and wraps them in one root element, so several element
            // fragments can be parsed as a single document. An empty array yields an empty root;
            // markup that is not well formed makes LoadXml throw XmlException.
            var doc = new XmlDocument();
            string? eleStr = null;
            foreach (var mark in marks) {
                eleStr += mark;
            }
            doc.LoadXml("<?xml version=\"1.0\"?><root>" + eleStr + "</root>");
            return doc;
        }
        /// <summary>
        /// 创建SVG节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private string? CreateSvgNode(XmlDocument xmlDoc) {
            // Builds element objects from root/element nodes and sorts them by mapType: 1 gives a
            // shape, 2 a line and 5 a free text; any other value is skipped. The fourth argument
            // passed on is baseTypeID in all three cases.
            var elemNodes = xmlDoc.SelectNodes("root/element");
            if (elemNodes.Count == 0) {
                return null;
            }
            var elems = new List<BaseShapeSvgElem>();
            var lines = new List<BaseLineSvgElem>();
            var texts = new List<BaseTextSvgElem>();
            foreach (XmlElement elemNode in elemNodes) {
                var id = elemNode.GetAttribute("id");
                var mapElemType = elemNode.GetAttribute("mapType");
                var baseTypeID = elemNode.GetAttribute("baseTypeID");
                // mapType as the diagrams write it (013 MapType): 1 shape, 2 line, 5 free text.
                switch (mapElemType) {
                    case "1":
                        this.MatchShapeSvg(elems, elemNode, id, baseTypeID);
                        break;
                    case "2":
                        this.MatchLineSvgElem(lines, elemNode, id, baseTypeID);
                        break;
                    case "5":
                        this.MathTextSvgElem(texts, elemNode, id, baseTypeID);
                        break;
                }
            }
            // Drops shapes attached to a parent ID that no shape in the list has; an empty
            // AttachID or "CANVAS" in any letter case counts as unattached. i is stepped back
            // after a removal so the element that moves into slot i is still checked.
            for (int i = 0; i < elems.Count; i++) {
                if (!string.IsNullOrEmpty(elems[i].AttachID) && elems[i].AttachID.ToUpper() != "CANVAS") {
                    var elem = elems.FirstOrDefault(s => s.ID == elems[i].AttachID);
                    if (elem == null) {
                        elems.Remove(elems[i]);
                        i--;
                    }
                }
            }
            string eleStr = this.FormSvgFormat(elems, lines, texts);
            string completeSvg = this.GetCompleteSvg(eleStr);
            return completeSvg;
        }
        /// <summary>
        /// 形成SVG的字符串
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="lines"></param>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        private string FormSvgFormat(List<BaseShapeSvgElem> shapes, List<BaseLineSvgElem> lines, List<BaseTextSvgElem> txtElem) {
            // Paint order follows document order in SVG, so the frame comes first, then shape
            // bodies, then every shape's extra layer, then lines, then texts, each later group
            // drawn over the earlier ones. Each element's defs part is collected separately and
            // emitted in front of all content inside one defs element.
            string svgLimits = "<defs id=\"defs\">\n";
            string svgContent = null;
            // The list is sorted with BaseShapeSvgComparer and then reversed, so shapes are
            // emitted in the opposite of the comparer's order.
            shapes.Sort(new BaseShapeSvgComparer());
            shapes.Reverse();
            if (this.ShowBorder) {
                // The frame goes to index 0 after sorting, so it is always emitted first and lies
                // under every shape.
                var dgmShape = this.GetDgmNode();
                shapes.Insert(0, dgmShape);
                // The caption outline is added only when the border is shown and capbp gave at
                // least one point.
                if (this.CaptionBorderPoints != null && this.CaptionBorderPoints.Length > 0) {
                    var line = this.FormBaseLineSvgElem();
                    if (line != null) {
                        lines.Add(line);
                    }
                }
            }
            for (int i = 0; i < shapes.Count; i++) {
                var elem = shapes[i];
                var svgLimit = elem.GetSvgForamtString(out var lim);
                // A shape whose fragment is null contributes neither content nor defs.
                if (svgLimit != null) {
                    svgContent += svgLimit + "\n\n";
                    if (!string.IsNullOrEmpty(lim)) svgLimits += lim;
                }
            }
            // The second pass over the same list runs after all bodies are written, so each
            // shape's extra layer is drawn above every shape body, not only above its own.
            for (int i = 0; i < shapes.Count; i++) {
                var elem = shapes[i];
                var svg = elem.GetLastOtherSvgFormatString();
                if (string.IsNullOrEmpty(svg)) {
                    continue;
                }
                svgContent += svg + "\n\n";
            }
            foreach (var line in lines) {
                // Unlike shapes, a line or text with a null fragment still adds a blank separator,
                // because null joined with a string is the string.
                var svg = line.GetSvgForamtString(out string lim);
                svgContent += svg + "\n\n";
                if (!string.IsNullOrEmpty(lim)) svgLimits += lim;
            }

            foreach (var txt in txtElem) {
                var svg = txt.GetSvgForamtString(out var lim);
                svgContent += svg + "\n\n";
                if (!string.IsNullOrEmpty(lim)) svgLimits += lim;
            }
            svgLimits += "</defs>\n";
            return svgLimits + svgContent;
        }
        /// <summary>
        /// 获取完整的SVG格式文本
        /// </summary>
        /// <param name="eleString"></param>
        /// <returns></returns>
        private string GetCompleteSvg(string eleString) {
            // Left and Top are clamped to at most 0 before sizing, so a positive value from an
            // element cannot shrink the drawing.
            string header = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
            if (this.Left > 0) this.Left = 0;
            if (this.Top > 0) this.Top = 0;
            var size = this.GetVisibleDgmSize();
            // The view box origin is the negated Location, so the default Location (5,5) leaves a
            // 5-unit margin above and left of the diagram origin; width and height are written
            // with the invariant culture so the decimal separator is always a dot.
            string viewBox = "viewBox=\"" + (-this.Location.X).ToString(CultureInfo.InvariantCulture) + "," + (-this.Location.Y).ToString(CultureInfo.InvariantCulture) + "," + size.Width.ToString(CultureInfo.InvariantCulture) + "," + size.Height.ToString(CultureInfo.InvariantCulture) + "\" ";
            header += "<svg id=\"svg\" " + "width=\"" + size.Width.ToString(CultureInfo.InvariantCulture) + "\" " + "height=\"" + size.Height.ToString(CultureInfo.InvariantCulture) + "\" " + viewBox + " version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" >\n";
            string end = "</svg>";
            return header + eleString + end;
        }
        /// <summary>
        /// 获取可见范围的图大小
        /// </summary>
        /// <returns></returns>
        private Size GetVisibleDgmSize() {
            // Right and Bottom are raised to at least the display size, so the result is never
            // smaller than the display plus one margin. Example with width 1000: Left -50 and
            // Right 1100 span 1150 > 1000, giving 1000 + 50 + 1100 - 1000 + 5 = 1155; Left 0 and
            // Right 800 give Right 1000, no overflow, and 1000 + 2 * 5 = 1010.
            this.Right = Math.Max(this.Right, this.DisplaySize.Width);
            this.Bottom = Math.Max(this.Bottom, this.DisplaySize.Height);
            double width;
            if (this.Right - this.Left > this.DisplaySize.Width) {
                width = this.DisplaySize.Width + Math.Abs(this.Left) + this.Right - this.DisplaySize.Width + m_toEdge;
            } else {
                width = this.DisplaySize.Width + m_toEdge * 2;
            }
            double height;
            if (this.Bottom - this.Top > this.DisplaySize.Height) {
                height = this.DisplaySize.Height + Math.Abs(this.Top) + this.Bottom - this.DisplaySize.Height + m_toEdge;
            } else {
                height = this.DisplaySize.Height + m_toEdge * 2;
            }
            return new Size(width, height);
        }
        /// <summary>
        /// 获取图的节点
        /// </summary>
        /// <returns></returns>
        private BaseShapeSvgElem GetDgmNode() {
            // Builds the diagram frame as a filled white shape at the origin with the display size
            // and the diagram line width and color; the id "dgm" sets it apart from element
            // shapes.
            BaseShapeSvgElem node = new BaseShapeSvgElem();
            node.IsDiagramShape = true;
            node.Location = new Point(0, 0);
            node.Width = this.DisplaySize.Width;
            node.Height = this.DisplaySize.Height;
            node.BorderSize = this.LineWidth;
            node.BorderColor = this.LineColor;
            node.FillBackColor = Colors.White;
            node.ID = "dgm";
            node.IsFill = true;
            node.SvgCreateor = this;
            node.ImageURL = m_imgURL;
            node.ImageSavePath = m_serverImgSavePath;
            var textNodes = GetDgmNameSvgText();
            if (textNodes != null) {
                node.TextElems.AddRange(textNodes);
            }
            return node;
        }
        /// <summary>
        /// Chooses the caption parser from IsJson; with no caption it returns an empty array, so
        /// the caller can add the result without a null case.
        /// </summary>
        private BaseTextSvgElem[] GetDgmNameSvgText() {
            if (!string.IsNullOrEmpty(m_dgmName)) {
                if (this.IsJson) {
                    return DgmNameIsJsonText(m_dgmName);
                } else {
                    return DgmNameIsSimpleText(m_dgmName);
                }
            } else {
                return new BaseTextSvgElem[0];
            }
        }
        /// <summary>
        /// 图的名称（图框里的）
        /// </summary>
        /// <param name="dgmName"></param>
        /// <returns></returns>
        private BaseTextSvgElem[] DgmNameIsSimpleText(string dgmName) {
            // The plain caption is one text placed at the frame origin, as wide as CaptionSize and
            // 20 high, with fixed black normal text at size 9.
            BaseTextSvgElem textSvg = new BaseTextSvgElem();
            textSvg.Text = dgmName;
            textSvg.FontStyle = FontStyle.Normal;
            textSvg.FontColor = Colors.Black;
            textSvg.FontSize = 9;
            textSvg.FontName = "Microsoft YaHei UI";
            textSvg.Location = new Point(0, 0);
            textSvg.Width = this.CaptionSize.Width;
            textSvg.Height = 20;
            textSvg.SvgCreateor = this;

            textSvg.ImageURL = m_imgURL;
            textSvg.ImageSavePath = m_serverImgSavePath;
            return new BaseTextSvgElem[1] { textSvg };
        }
        /// <summary>
        /// 图的名称（图框里的）
        /// </summary>
        /// <param name="dgmName"></param>
        /// <returns></returns>
        private BaseTextSvgElem[] DgmNameIsJsonText(string dgmName) {
            // Each area of the parsed caption becomes its own text element, placed at the area's
            // left offset on the top edge with height 16; font size and name come from the parsed
            // body, while style, color and icon come from each area. If the parser returns null
            // the caption is empty.
            var svgText = SvgTextParser.ToBody(dgmName);
            if (svgText != null) {
                var textElems = new List<BaseTextSvgElem>(svgText.Areas.Count + 1);
                foreach (var area in svgText.Areas) {
                    BaseTextSvgElem txt = new BaseTextSvgElem();
                    txt.Text = area.Text;
                    txt.FontStyle = area.FontStyle;
                    txt.FontColor = area.FontColor;
                    txt.FontSize = svgText.FontSize;
                    txt.FontName = svgText.FontName;
                    txt.IconID = area.IconID;
                    txt.IconFileName = area.IconFileName;
                    txt.ImgRc = area.IconRect;
                    txt.Location = new Point(area.ToLeft, 0);
                    txt.Width = area.Width;
                    txt.Height = 16;
                    txt.SvgCreateor = this;
                    txt.ImageURL = m_imgURL;
                    txt.ImageSavePath = m_serverImgSavePath;
                    textElems.Add(txt);
                }
                return textElems.ToArray();
            } else return new BaseTextSvgElem[0];
        }
        /// <summary>
        /// 图的标题的点位
        /// </summary>
        /// <returns></returns>
        private BaseLineSvgElem GetDgmRegion() {
            // Builds a four-point black polyline around the caption box from CaptionSize; for
            // example 100 by 20 gives w 102 and h 22 and the points (0,22), (100,22), (104,19),
            // (104,0), a bottom edge with a small bevel up to a right edge.
            BaseLineSvgElem line = new BaseLineSvgElem();
            line.LineColor = Colors.Black;
            line.LineSize = 1;
            line.LineStyle = LineDashStyle.Solid;
            double w = this.CaptionSize.Width + 2;
            double h = this.CaptionSize.Height + 2;
            var pt0 = new Point(0, h);
            var pt1 = new Point(w - 2, h);
            var pt2 = new Point(w + 2, h - 3);
            var pt3 = new Point(w + 2, 0);
            line.Points = new Point[4] { pt0, pt1, pt2, pt3 };
            return line;
        }
        /// <summary>
        /// 匹配图元
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="mapElemNode"></param>
        /// <param name="id"></param>
        /// <param name="baseTypeID"></param>
        private void MatchShapeSvg(List<BaseShapeSvgElem> shapes, XmlElement mapElemNode, string id, string baseTypeID) {
            // Picks a shape class from baseTypeID; IDs listed under one case share a class, and
            // any ID not listed falls to BaseShapeSvgElem. Only "813" leaves the shape null, so
            // such elements are not added at all.
            BaseShapeSvgElem? shape = null;
            switch (baseTypeID) {
                case "2":
                    shape = new BaseShapeSvgElem();
                    break;
                case "3":
                case "24":
                case "147":
                case "214":
                case "901":
                    shape = new BaseCircleSvgElem();
                    break;
                case "4":
                    shape = new BaseEllipseSvgElem();
                    break;
                case "5":
                    shape = new BaseEDiamondSvgElem();
                    break;
                case "8":
                case "252":
                case "253":
                    shape = new MetaClassSvgElem();
                    break;
                case "9":
                case "109":
                    shape = new PortSvgElem();
                    break;
                case "10":
                    shape = new DocSvgElem();
                    break;
                case "12":
                    shape = new HorSplitLineSvgElem();
                    break;
                case "13":
                    shape = new VerSplitLineSvgElem();
                    break;
                case "15":
                    shape = new DocGroupSvgElem();
                    break;
                case "16":
                    shape = new ImageSummarySvgElem();
                    break;
                case "17":
                    shape = new TableSvgElem();
                    break;
                case "26":
                    shape = new LegendItemSvgElem();
                    break;
                case "53":
                    shape = new BaseEllipseSvgElem();
                    break;
                case "102":
                    shape = new SendEventActionSvgElem();
                    break;
                case "103":
                    shape = new AcceptEventActionSvgElem();
                    break;
                case "104":
                    shape = new TimeEventSvgElem();
                    break;
                case "106":
                    shape = new FinalNodeSvgElem();
                    break;
                case "107":
                    shape = new FlowFinalSvgElem();
                    break;
                case "112":
                    shape = new VerSwimlaneSvgElem();
                    break;
                case "113":
                    shape = new JoinSvgElem();
                    break;
                case "114":
                    shape = new HorSwimlaneSvgElem();
                    break;
                case "148":
                    shape = new ExpansionRegionPortSvgElem();
                    break;
                case "150":
                case "200":
                case "201":
                    shape = new RegionSvgElem();
                    break;
                case "151":
                    shape = new EndConnectorSvgElem();
                    break;
                case "152":
                    // The flag picks between the two history connector variants that share this
                    // class.
                    shape = new DepthOrShallowHisConnector(true);
                    break;
                case "153":
                    shape = new DepthOrShallowHisConnector(false);
                    break;
                case "158":
                    shape = new ExitPointSvgElem();
                    break;
                case "202":
                    shape = new FragmentSvgElem();
                    break;
                case "203":
                    shape = new LifelineSvgElem();
                    break;
                case "213":
                    shape = new RefSvgElem();
                    break;
                case "220":
                    shape = new DeleteActivationSvgElem();
                    break;
                case "251":
                    shape = new PackageSvgElem();
                    break;
                case "501":
                    shape = new DeploymentNodeSvgElem();
                    break;
                case "813":
                    break;
                case "902":
                    shape = new VersionEndTagSvgElem();
                    break;
                case "904":
                    shape = new VersionLegendSvgElem();
                    break;
                case "11":
                case "22":
                case "25":
                case "101":
                case "108":
                case "111":
                case "122":
                case "149":
                case "811":
                case "821":
                    shape = new BaseShapeSvgElem();
                    break;
                default:
                    shape = new BaseShapeSvgElem();
                    break;
            }
            if (shape != null) {
                // The creator, image URL and save path are set before InitParam runs, so they are
                // already in place while the shape reads its node.
                shape.SvgCreateor = this;

                shape.ImageURL = m_imgURL;
                shape.ImageSavePath = m_serverImgSavePath;

                shape.InitParam(mapElemNode, id, baseTypeID);
                shapes.Add(shape);
            }
        }
        /// <summary>
        /// Every line element becomes a BaseLineSvgElem, whatever ID arrives in the parameter;
        /// unlike shapes, it gets no creator or image settings before InitParam.
        /// </summary>
        private void MatchLineSvgElem(List<BaseLineSvgElem> lines, XmlElement mapElemNode, string id, string mapElemType) {
            BaseLineSvgElem? line = null;
            switch (mapElemType) {
                default:
                    line = new BaseLineSvgElem();
                    break;
            }
            if (line != null) {
                line.InitParam(mapElemNode, id, mapElemType);
                lines.Add(line);
            }
        }
        /// <summary>
        /// Type "6" gives a plain text element; every other ID gives a wrapping text element with
        /// no alignment.
        /// </summary>
        private void MathTextSvgElem(List<BaseTextSvgElem> texts, XmlElement mapElemNode, string id, string mapElemType) {
            BaseTextSvgElem? line = null;
            switch (mapElemType) {
                case "6":
                    line = new BaseTextSvgElem();
                    break;
                default:
                    line = new AutoWrapTextSvgElem(TextAlignStyle.None);
                    break;
            }
            if (line != null) {
                line.InitParam(mapElemNode, id, mapElemType);
                texts.Add(line);
            }
        }
        /// <summary>
        /// 解析图标题的各个点
        /// </summary>
        /// <param name="capbds"></param>
        private void AnalysisPoints(string capbds) {
            // Reads "x,y;x,y;..." into CaptionBorderPoints. Pieces without exactly one comma, such
            // as the empty piece after a trailing semicolon, are skipped, so "0,20;100,20;" gives
            // two points. A coordinate that is not an integer makes Convert.ToInt32 throw
            // FormatException.
            string[] pointStr = capbds.Split(';');
            if (pointStr.Length > 0) {
                var pts = new List<Point>();
                foreach (string str in pointStr) {
                    string[] strXY = str.Split(',');
                    if (strXY.Length == 2) {
                        int mapX = Convert.ToInt32(strXY[0]);
                        int mapY = Convert.ToInt32(strXY[1]);
                        pts.Add(new Point(mapX, mapY));
                    }
                }
                this.CaptionBorderPoints = pts.ToArray();
            }
        }
        /// <summary>
        /// 获取图的标题的点位
        /// </summary>
        /// <returns></returns>
        private BaseLineSvgElem FormBaseLineSvgElem() {
            // Draws the caption outline as a black line of width 1 through the points parsed from
            // capbp, as they stand.
            BaseLineSvgElem line = new BaseLineSvgElem();
            line.Points = this.CaptionBorderPoints;
            line.LineColor = Colors.Black;
            line.LineType = 0;
            line.LineSize = 1;
            line.LineType = 2;
            return line;
        }

        #region 提供给外部调用的参数
        /// <summary>
        /// 图的坐标
        /// </summary>
        public Point Location { get; set; }
        /// <summary>
        /// 图的显示大小

        /// </summary>
        public Size DisplaySize { get; set; } = new Size(1000, 1000);
        /// <summary>
        /// 图的显示左侧距离
        /// </summary>
        public double Left { get; set; }
        /// <summary>
        /// 图的显示右侧距离
        /// </summary>
        public double Right { get; set; }
        /// <summary>
        /// 图的显示上方距离
        /// </summary>
        public double Top { get; set; }
        /// <summary>
        /// 图的显示下方距离
        /// </summary>
        public double Bottom { get; set; }
        /// <summary>
        /// 是否显示边框
        /// </summary>
        public bool ShowBorder {
            // When true, FormSvgFormat adds the diagram frame and, when points exist, the caption
            // outline.
            get { return m_showBorder; }
            set {
                if (m_showBorder != value) m_showBorder = value;
            }
        }
        /// <summary>
        /// 线条的宽度
        /// </summary>
        public int LineWidth {
            get { return m_lineWidth; }
            set {
                if (m_lineWidth != value) m_lineWidth = value;
            }
        }
        /// <summary>
        /// 线条的颜色
        /// </summary>
        public Color LineColor { get; set; } = Colors.Black;
        /// <summary>
        /// 图标题是否为JSON格式
        /// </summary>
        public bool IsJson { get; set; }
        /// <summary>
        /// 图标题的大小
        /// </summary>
        public Size CaptionSize { get; set; }
        /// <summary>
        /// 标题边框的点位
        /// </summary>
        public Point[]? CaptionBorderPoints { get; set; }
        #endregion
        /// <summary>
        /// Raised by OnGetDiagramSvg with the user name and a bound diagram ID; the handler returns
        /// the SVG text for that diagram.
        /// </summary>
        public event Func<string, string, string>? GetDiagramSvgFormat;
        private bool m_showBorder = true;
        private int m_lineWidth = 1;
        /// <summary>
        /// Margin in SVG units: it sets the default Location and is added to the computed width and
        /// height.
        /// </summary>
        private int m_toEdge = 5;
        private string? m_serverImgSavePath = null;
        /// <summary>
        /// Taken from CommonFun.ImagicURL once, at construction, and handed to the frame, caption
        /// texts and every shape.
        /// </summary>
        private string? m_imgURL = null;
        private string? m_dgmName = null;
        public bool ClientRun { get; set; }
        public bool DelegateCall { get; set; }
        private string? m_userName = null;
        public SvgCreator() {
            // Location starts at the margin so that the view box has a left and top margin even
            // when the diagram mark sets no location.
            this.Location = new Point(m_toEdge, m_toEdge);
            m_imgURL = CommonFun.ImagicURL;
        }

        /// <summary>
        /// Lets element objects in this assembly ask the host for the SVG of another diagram;
        /// m_userName holds the value from the last CreateSvgFormatText call, and with no handler
        /// attached the result is null.
        /// </summary>
        internal string? OnGetDiagramSvg(string bindingDgmID) {
            if (this.GetDiagramSvgFormat != null) {
                return this.GetDiagramSvgFormat(m_userName!, bindingDgmID);
            }
            return null;
        }
    }
}
