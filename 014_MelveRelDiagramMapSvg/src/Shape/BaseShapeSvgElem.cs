/*
 * Reads a diagram shape's geometry, border, fill, image, stereotype and text settings from its XML
 * node, and turns them into SVG markup. Split runs the parsing steps in a fixed order and ends
 * with the SplitComplete hook. Subclasses change the outline through GetSvgShapeString,
 * FormOtherAttribute, FormOtherNode and the virtual Analysis methods. GetSvgForamtString then
 * joins the outline element, an optional image, the text, any extra node and a tips frame
 * rectangle, and passes gradient definitions out through defs. Each shape string is left open (for
 * example "<rect x=... "), so fill, stroke, extra attributes and the id can be appended before
 * "/>" closes it.
 */
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Xml;
using static MelveRel.DiagramMap.Svg.Base.ExtendClass;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 添加的目的：有些图元（至少有一些所谓的装饰图元）只有形状，没有文字，之前无法识别出
    /// </summary>
    public class BaseShapeSvgElem : MultipleTextSvgElem
    {
        /// <summary>
        /// When this is true and SvgCreateor.DelegateCall is set, GetBaseElementSvgForamtString
        /// returns an empty outline. In that case SvgCreateor must be non-null, because it is read
        /// only after this flag passes.
        /// </summary>
        public bool IsDiagramShape { get; set; }

        /// <summary>
        /// 不在配置文件中的自带图元中，而在用户图形库的Icons下，新建文件夹后，相应层级目录
        /// </summary>
        public string ImageSavePath { get; set; } = null;

        /// <summary>
        /// This is the prefix ConvertPathToURLPath swaps in for everything up to the "Images"
        /// folder. It has to be set before Split, or icon paths stay unchanged.
        /// </summary>
        public string ImageURL { get; set; }

        public SvgCreator SvgCreateor { get; set; }

        /// <summary>
        /// This is the top-left corner set by AnalysisRange. The outline, the border points and the
        /// tips frame are all measured from it.
        /// </summary>
        public Point Location { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// 矩形圆角
        /// </summary>
        public int Radius { get; private set; }

        private bool m_isDrawBorder = true;
        /// <summary>
        /// This hides the base member, so code that holds a base-class reference reads the base
        /// property instead. For every type except ImageSummarySvgElem, the border is off when
        /// StereotypeVisType is 3 or 4, whatever flag is stored.
        /// </summary>
        public new bool IsDrawBorder
        {
            get
            {
                if (this is ImageSummarySvgElem)
                {
                    return m_isDrawBorder;
                }
                else
                {
                    return m_isDrawBorder && (StereotypeVisType != 3 && StereotypeVisType != 4);
                }
            }
            // Only the raw flag is stored. The getter can still report false because of
            // StereotypeVisType.
            protected set { m_isDrawBorder = value; }
        }

        /// <summary>
        /// 线型枚举
        /// </summary>
        public LineDashStyle BorderDashStyle { get; set; }

        public int[] DashPattern { get; protected set; }

        private bool m_isFill = true;
        /// <summary>
        /// 绘制时是否需要填充颜色
        /// </summary>
        public new bool IsFill
        {
            get
            {
                return m_isFill && (StereotypeVisType != 3 && StereotypeVisType != 4);
            }
            set { m_isFill = value; }
        }

        /// <summary>
        /// If this equals FillColor2, GetFillStyle writes a solid fill; otherwise it writes a
        /// gradient. With no fillPattern both keep their default all-zero value, so the fill
        /// becomes "none".
        /// </summary>
        public Color FillColor1 { get; private set; }

        public Color FillColor2 { get; private set; }

        /// <summary>
        /// Only Vertical gives a top-to-bottom gradient. Any other value, including unlisted
        /// numbers cast from fillMode, gives left-to-right.
        /// </summary>
        public LinearGradientMode LinearMode { get; set; } = LinearGradientMode.Vertical;

        /// <summary>
        /// 弯曲系数，根据不同的角度会有所不同；默认为0
        /// </summary>
        public Point DeltePtWhenRotate { get; set; } = EmptyPoint;

        /// <summary>
        /// 矩形圆角度
        /// </summary>
        public int CornerRadius { get; private set; }

        /// <summary>
        /// 绘制度量距离时用到的依附的图元ID
        /// 旋转后依然放在第一个子节点上，可能造成解析错误
        /// </summary>
        public string AttachID { get; set; }

        /// <summary>
        /// 绘制度量距离时用到，当绘制水平或垂直两种度量距离图元时，这里的坐标是相对于父母图元的左上角，
        /// 其他图元类型时是图元的宽高大小，参照向导中图元的宽度和高度
        /// </summary>
        public virtual Size AreaSize { get; set; }

        public BaseTextSvgElem StereotypeTextSvgElem { get; set; }

        /// <summary>
        /// 可见性类型（0，可见；3，只显示图片；4：只显示文本）
        /// </summary>
        public int StereotypeVisType { get; set; }

        /// <summary>
        /// 图标编号
        /// </summary>
        public string IconID { get; set; } = null;

        public string IconFileName { get; set; } = null;

        public string ImageName { get; set; } = null;

        public string ImageBase64 { get; set; } = null;

        /// <summary>
        /// This is where the image is placed. With no imgRc attribute it stays an all-zero
        /// rectangle, so the image is written with width and height 0.
        /// </summary>
        public Rect ImgRc { get; set; }

        public string ImageFileName { get; set; } = null;

        public bool FillUsinglegend { get; set; }

        public Color FillBackColor { get; set; }

        public bool BorderUsingLegend { get; set; } = false;

        /// <summary>
        /// The attribute is read again on every access. A missing value or any text other than
        /// "true" or "false" gives false.
        /// </summary>
        public bool AutoSize
        {
            get
            {
                string value = Node.GetAttribute("autoResize");
                bool.TryParse(value, out bool rt);
                return rt;
            }
        }

        public bool AutoWrap
        {
            get
            {
                string value = Node.GetAttribute("autoWrap");
                bool.TryParse(value, out bool rt);
                return rt;
            }
        }

        protected override string GetTextMapType()
        {
            return "3";
        }

        /// <summary>
        /// The order matters. AnalysisRange must run before AnalysisAreaSize, whose fallback uses
        /// Width and Height. The border and fill steps run before AnalysisStereotype, so their
        /// IsDrawBorder and IsFill checks see StereotypeVisType before the stereotype node is read.
        /// </summary>
        protected override void Split()
        {
            AnalysisTipsFrameType();
            AnalysisRange();
            AnalysisRadius();
            AnalysisVisible();
            AnalysisAttachID();
            AnalysisAreaSize();
            AnalysisIconID();
            AnalysisIconPath();
            
            AnalysisImage();
            AnalysisImgRc();
            AnalysisImageFileName();

            AnalysisBorderPattern();
            AnalysisFillPattern();

            AnalysisStereotype();
            AnalysisMainBodyOther();
            AnalysisTextSvgElem(AutoSize, AutoWrap);

            // This runs last, so overrides can use every value parsed above.
            SplitComplete();
        }

        protected virtual void AnalysisMainBodyOther()
        {

        }

        protected virtual void SplitComplete()
        {

        }

        /// <summary>
        /// If the node's rectangle comes back as EmptyRect, Location, Width and Height keep their
        /// previous values, which are zero by default.
        /// </summary>
        protected virtual void AnalysisRange()
        {
            Rect rect = AnalysisRect(Node);
            if (rect != EmptyRect)
            {
                Location = rect.TopLeft;
                Width = rect.Width;
                Height = rect.Height;
            }
        }

        protected void AnalysisRadius()
        {
            // A value that is not a whole number, such as "4.5", sets Radius to 0 because TryParse
            // fails. GetRadiusString then writes no corner attributes.
            string radius = Node.GetAttribute("cornerRadius");
            if (!string.IsNullOrEmpty(radius))
            {
                int.TryParse(radius, out int result);
                Radius = result;
            }
        }

        protected virtual void AnalysisAttachID()
        {
            AttachID = Node.GetAttribute("attachID");
        }

        /// <summary>
        /// The area attribute is read as "w,h", and any other number of parts is ignored. For
        /// example "120,40" gives 120×40. If AreaSize still equals EmptySize afterwards, it falls
        /// back to the shape's Width×Height.
        /// </summary>
        private void AnalysisAreaSize()
        {
            string area = Node.GetAttribute("area");
            if (!string.IsNullOrEmpty(area))
            {
                string[] info = area.Split(',');
                if (info.Length == 2)
                {
                    double.TryParse(info[0], out double w);
                    double.TryParse(info[1], out double h);
                    AreaSize = new Size(w, h);
                }
            }

            if (AreaSize == EmptySize)
            {
                AreaSize = new Size(Width, Height);
            }
        }
        /// <summary>
        /// 解析图标编号
        /// </summary>
        private void AnalysisIconID()
        {
            IconID = Node.GetAttribute("iconID");
        }

        private void AnalysisIconPath()
        {
            string iconFileName = Node.GetAttribute("iconPath");
            // ConvertPathToURLPath is given an empty string, not null, when iconPath is missing,
            // because XmlElement.GetAttribute returns String.Empty.
            IconFileName = ConvertPathToURLPath(iconFileName);
        }

        /// <summary>
        /// If ImageURL is set and "Images" appears after the start of the path, everything up to
        /// and including "Images" and the next character is replaced by ImageURL. For example,
        /// "/img/" with "C:\lib\Images\a\b.png" finds "Images" at 7, keeps the text from 14 on, and
        /// returns "/img/a\b.png". A path that starts with "Images" is returned unchanged. While
        /// ImageURL is set, iconFileName must be non-null.
        /// </summary>
        protected string ConvertPathToURLPath(string iconFileName)
        {
            if (!string.IsNullOrEmpty(ImageURL))
            {
                // 自动获取图片路径，只会获取是有路径的图片，如果是用户上传的图片则没有路径
                // 比如Icons图标路径在 D:\数字地图\配置文件备份\DataTmp\SimpleApp\Gallery\Icons
                int begn = iconFileName.IndexOf("Images");
                if (begn > 0)
                {
                    string sName = iconFileName.Substring(begn + 7, iconFileName.Length - begn - 7);
                    iconFileName = ImageURL + sName;
                    return iconFileName;
                }
            }
            return iconFileName;
        }
        // 图标绘制范围
        private void AnalysisImgRc()
        {
            // Expects "x,y,w,h". Any other number of parts leaves ImgRc unchanged, and a part that
            // fails to parse becomes 0.
            string rect = Node.GetAttribute("imgRc");
            if (!string.IsNullOrEmpty(rect))
            {
                string[] info = rect.Split(',');
                if (info.Length == 4)
                {
                    double.TryParse(info[0], out double x);
                    double.TryParse(info[1], out double y);
                    double.TryParse(info[2], out double w);
                    double.TryParse(info[3], out double h);
                    ImgRc = new Rect(x, y, w, h);
                }
            }

        }
        /// <summary>
        /// 解析图片
        /// </summary>
        private void AnalysisImage()
        {
            // Inline image data from summaryImg is used first. The image attribute is read only
            // when summaryImg is missing or empty.
            ImageBase64 = Node.GetAttribute("summaryImg");
            if (!string.IsNullOrEmpty(ImageBase64))
            {
                
            }
            else
            {
                ImageBase64 = Node.GetAttribute("image");
            }

        }

        /// <summary>
        /// 解析图片文件名
        /// </summary>
        private void AnalysisImageFileName()
        {
            ImageFileName = Node.GetAttribute("imageFileName");
        }
        /// <summary>
        /// 解析边框信息
        /// <borderPattern>
        /// <borderPattern> >s
        ///     <isDraw>true</isDraw>
        ///     <UsingLegend>false</UsingLegend>
        ///     <lineWidth>2</lineWidth>
        ///     <lineColor>255,0,0</lineColor>
        ///     <dashStyle>3</dashStyle>
        ///     <dashLength>5,10,15,20</dashLength>
        /// </borderPattern> >
        /// </summary>
        private void AnalysisBorderPattern()
        {
            // The border settings are read as attributes of the borderPattern element. UsingLegend
            // is read before the size, color and dash so that those steps can prefer the legend
            // values. If neither drawing nor legend is on, BorderSize stays 1 and BorderColor
            // stays black.
            XmlElement borderPattern = Node.SelectSingleNode("borderPattern") as XmlElement;
            if (borderPattern != null)
            {
                AnalysisDrawBorder(borderPattern);
                AnalysisBorderUsingLegend(borderPattern);
                if (IsDrawBorder || BorderUsingLegend)
                {
                    AnalysisBorderSize(borderPattern);
                    AnalysisBorderColor(borderPattern);
                    AnalysisBorderDashStyle(borderPattern);
                    AnalysisDashPattern(borderPattern);
                }
            }

        }
        protected virtual void AnalysisDrawBorder(XmlElement node)
        {
            //是否绘制边框
            string isDraw = node.GetAttribute("isDraw");
            if (!string.IsNullOrEmpty(isDraw))
            {
                if (bool.TryParse(isDraw, out bool v))
                {
                    IsDrawBorder = v;
                }
            }
        }
        protected void AnalysisBorderSize(XmlElement node)
        {
            // In legend mode legdLineWidth wins, and lineWidth is the fallback when it is missing.
            // A non-integer value such as "1.5" leaves BorderSize unchanged.
            string borderSize = null;
            if (BorderUsingLegend)
                borderSize = node.GetAttribute("legdLineWidth");
            if (string.IsNullOrEmpty(borderSize))
                borderSize = node.GetAttribute("lineWidth");

            if (!string.IsNullOrEmpty(borderSize))
            {
                if (int.TryParse(borderSize, out int w))
                {
                    BorderSize = w;
                }
            }

        }

        protected virtual void AnalysisBorderColor(XmlElement node)
        {
            string color = null;
            // A legend color of "0" counts as unset, so lineColor is used instead.
            if (BorderUsingLegend)
                color = node.GetAttribute("legdLineColor");
            if (string.IsNullOrEmpty(color) || color == "0")
                color = node.GetAttribute("lineColor");
            if (!string.IsNullOrEmpty(color))
            {
                BorderColor = CommonFun.ColorConverter(color, Colors.Black);
            }
        }

        protected virtual void AnalysisBorderDashStyle(XmlElement node)
        {
            string borderDashStyle = null;
            if (BorderUsingLegend)
                borderDashStyle = node.GetAttribute("legdDashStyle");
            if (string.IsNullOrEmpty(borderDashStyle))
                borderDashStyle = node.GetAttribute("dashStyle");
            if (!string.IsNullOrEmpty(borderDashStyle))
            {
                // The number is cast straight to LineDashStyle, and C# allows the cast even for
                // values that are not named members.
                if (int.TryParse(borderDashStyle, out int result))
                {
                    BorderDashStyle = (LineDashStyle)result;
                }
            }

        }

        /// <summary>
        /// The dashLength list is split on commas. A piece that fails to parse is stored as 0, so
        /// "5,x,15" gives {5,0,15}.
        /// </summary>
        protected void AnalysisDashPattern(XmlElement node)
        {
            string dashPattern = node.GetAttribute("dashLength");
            if (!string.IsNullOrEmpty(dashPattern))
            {
                List<int> pattern = new List<int>();
                string[] array = dashPattern.Split(',');
                foreach (string str in array)
                {
                    int.TryParse(str, out int number);
                    pattern.Add(number);
                }
                DashPattern = pattern.ToArray();
            }
        }

        private void AnalysisBorderUsingLegend(XmlElement node)
        {
            // If the text is not a valid boolean, BorderUsingLegend keeps its previous value.
            // AnalysisFillUsingLegend instead resets to false in that case.
            string valueStr = node.GetAttribute("UsingLegend");
            if (!string.IsNullOrEmpty(valueStr))
            {
                if (bool.TryParse(valueStr, out bool value))
                {
                    BorderUsingLegend = value;
                }
            }
        }
        /// <summary>
        /// <fillPattern>s
        ///     <isFill>true</isFill>
        ///     <UsingLegend>false</UsingLegend>
        ///     <fillColor1>255,255,255</fillColor1>
        ///     <fillColor2>255,200,200</fillColor2>
        ///     <fillMode>1</fillMode>
        /// </fillPattern>
        /// </summary>
        private void AnalysisFillPattern()
        {
            // The fill settings are read as attributes of the fillPattern element. The back color
            // is read whether or not the shape is filled, but colors and the gradient mode are
            // read only when filling or when the legend is on.
            XmlElement fillPattern = Node.SelectSingleNode("fillPattern") as XmlElement;
            if (fillPattern != null)
            {
                AnalysisIsFill(fillPattern);
                AnalysisFillUsingLegend(fillPattern);
                AnalysisFillBackColor(fillPattern);
                if (IsFill || FillUsinglegend)
                {
                    AnalysisFillColor1(fillPattern);
                    AnalysisFillColor2(fillPattern);
                    AnalysisLinearMode(fillPattern);
                }
            }

        }
        protected void AnalysisIsFill(XmlElement node)
        {
            //是否绘制填充颜色
            string isFill = node.GetAttribute("isFill");
            if (!string.IsNullOrEmpty(isFill))
            {
                if (bool.TryParse(isFill, out bool v))
                {
                    IsFill = v;
                }
            }
        }
        protected virtual void AnalysisFillColor1(XmlElement node)
        {
            string color = null;
            // In legend mode both FillColor1 and FillColor2 take legdFillColor, so they come out
            // equal and GetFillStyle writes a solid fill instead of a gradient.
            if (FillUsinglegend)
                color = node.GetAttribute("legdFillColor");
            if (string.IsNullOrEmpty(color) || color == "0")
                color = node.GetAttribute("fillColor1");
            if (!string.IsNullOrEmpty(color))
            {
                FillColor1 = CommonFun.ColorConverter(color, Colors.White);
            }
        }

        protected virtual void AnalysisFillColor2(XmlElement node)
        {
            string color = null;
            if (FillUsinglegend)
                color = node.GetAttribute("legdFillColor");
            if (string.IsNullOrEmpty(color) || color == "0")
                color = node.GetAttribute("fillColor2");
            if (!string.IsNullOrEmpty(color))
            {
                FillColor2 = CommonFun.ColorConverter(color, Colors.White);
            }
        }

        protected virtual void AnalysisLinearMode(XmlElement node)
        {
            string fillMode = node.GetAttribute("fillMode");
            if (!string.IsNullOrEmpty(fillMode))
            {
                if (int.TryParse(fillMode, out int result))
                {
                    LinearMode = (LinearGradientMode)result;
                }
            }

        }
        private void AnalysisFillUsingLegend(XmlElement node)
        {
            string usingLegend = node.GetAttribute("UsingLegend");
            if (!string.IsNullOrEmpty(usingLegend))
            {
                // A failed parse sets FillUsinglegend to false rather than keeping its old value.
                bool.TryParse(usingLegend, out bool result);
                FillUsinglegend = result;
            }
        }
        private void AnalysisFillBackColor(XmlElement node)
        {
            // The value is an unsigned decimal ARGB number passed to Color.FromUInt32. For
            // example, 4294901760 (0xFFFF0000) is opaque red. "0" and negative numbers leave
            // FillBackColor unchanged.
            string backColor = node.GetAttribute("backColor");
            if (!string.IsNullOrEmpty(backColor) && backColor != "0")
            {
                if (uint.TryParse(backColor, out uint result))
                {
                    FillBackColor = Color.FromUInt32(result);
                }
            }
        }
        private void AnalysisStereotype()
        {
            // The stereotype text element is kept only if it has text, but its VisibleType is
            // always copied. So a stereotype with empty text can still set 3 or 4 and hide the
            // border and fill.
            XmlElement stereotype = Node.SelectSingleNode("stereotype") as XmlElement;
            if (stereotype != null)
            {
                ShapeSterotypeTextElem textElem = new ShapeSterotypeTextElem();
                textElem.InitParam(stereotype, null, null);
                if (!string.IsNullOrEmpty(textElem.Text))
                {
                    StereotypeTextSvgElem = textElem;
                }
                StereotypeVisType = textElem.VisibleType;
            }
        }

        /// <summary>
        /// The parts are joined in order: outline, image (which starts with its own newline), text,
        /// extra node, then tips frame. When the outline and image are empty, the text is placed
        /// without a leading newline.
        /// </summary>
        public override string GetSvgForamtString(out string defs)
        {
            string baseSvgStr = GetBaseElementSvgForamtString(out defs);
            string imageStr = GetImageString();
            baseSvgStr += imageStr;

            string textSvgStr = GetAllTextSvgString();
            if (!string.IsNullOrEmpty(textSvgStr))
                if (!string.IsNullOrEmpty(baseSvgStr))
                    baseSvgStr += "\n" + textSvgStr;
                else
                    baseSvgStr = textSvgStr;
            string defs1 = null;
            string tmp = FormOtherNode(out defs1);
            if (!string.IsNullOrEmpty(tmp))
                baseSvgStr += "\n" + tmp;
            // Gradient definitions from the fill and from FormOtherNode are both passed back to
            // the caller through defs.
            defs += defs1;

            string tipsFrameStr = GetTipFrameType();
            baseSvgStr += tipsFrameStr;

            return baseSvgStr;
        }

        /// <summary>
        /// 总元素svg格式集合，和其它具体图元区分开来，显得格式更明显
        /// 解决问题：Svg生成的图片大小设置纯粹靠web前台控件，也就是使用了前台控件的widht和height属性对后台的图片进行拉伸缩放操作，
        /// 由于没有保存比例，图片会变得极其难看 
        /// </summary>
        /// <param name="defs"></param>
        /// <returns></returns>
        protected virtual string GetBaseElementSvgForamtString(out string defs)
        {
            defs = string.Empty;
            // An empty string means the outline is left out. A null from GetSvgShapeString lets a
            // subclass drop the outline element entirely.
            string svgStr = string.Empty; if (IsDiagramShape && SvgCreateor.DelegateCall) return svgStr;

            svgStr = GetSvgShapeString();
            if (svgStr == null)
            {
                return null;
            }
            // Fill comes before stroke. A shape with no border gets an explicit stroke="none", so
            // SVG does not fall back to an inherited stroke.
            svgStr += GetFillStyle(out defs);
            if (IsDrawBorder) svgStr += GetBorderStyle();
            else svgStr += "stroke=\"none\" ";
            string defs1;
            svgStr += FormOtherAttribute(out defs1);
            defs += defs1;

            // The id and "/>" close the element that GetSvgShapeString opened and the style steps
            // extended.
            if (!string.IsNullOrEmpty(svgStr)) svgStr += GetIDString() + "/>";

            return svgStr;
        }

        public virtual string GetLastOtherSvgFormatString()
        {
            return null;
        }

        protected virtual string GetAllTextSvgString()
        {
            // The stereotype text always comes after the shape's own text.
            string textSvgStr = GetTextSvgString();
            textSvgStr += GetStereotypeString();

            return textSvgStr;
        }

        /// <summary>
        /// 获取图元注解
        /// </summary>
        /// <returns></returns>
        protected string GetStereotypeString()
        {
            string strStereotype = null;
            // Nothing is written unless the stereotype has text and a nonzero width and height.
            // Any definitions it produces are discarded.
            if (StereotypeTextSvgElem != null && !string.IsNullOrEmpty(StereotypeTextSvgElem.Text))
            {
                if (StereotypeTextSvgElem.Width != 0 && StereotypeTextSvgElem.Height != 0)
                {
                    strStereotype += "\n" + StereotypeTextSvgElem.GetSvgForamtString(out string defs);
                }
            }
            return strStereotype;
        }

        protected virtual string FormLinearGradientColor(string id)
        {
            // The gradient runs from FillColor1 to FillColor2, and it is vertical only for
            // LinearGradientMode.Vertical.
            return FormLinearGradientColor(id, FillColor1, FillColor2, LinearMode == LinearGradientMode.Vertical);
        }

        protected string FormLinearGradientColor(string id, Color c1, Color c2, bool isVer)
        {
            //<defs>
            //<linearGradient id = "1"
            //    x1 = "0%"
            //    y1 = "0%"
            //    x2 = "100%"
            //    y2 = "0%" >
            //    <stop
            //    offset="0%"
            //    style="stop-color:rgb(255,255,255);"/>
            //    <stop
            //    offset = "100%"
            //    style="stop-color:rgb(0,0,255);"/>
            //</linearGradient>
            //</defs>

            string direction = null;
            // A vertical gradient goes from c1 at the top to c2 at the bottom; otherwise it goes
            // from c1 at the left to c2 at the right. The alpha of both colors is ignored, and
            // each stop is written fully opaque. Only the linearGradient element is returned, with
            // no defs tag around it.
            if (isVer)
                direction = "x1=\"0%\" y1=\"0%\" x2=\"0%\" y2=\"100%\"";
            else
                direction = "x1=\"0%\" y1=\"0%\" x2=\"100%\" y2=\"0%\"";

            string defs = "  <linearGradient id=\"" + id + "\" " + direction + ">\n";
            defs += "    <stop offset=\"0%\" style=\"stop-color:rgb(" + c1.R.ToString() + "," + c1.G.ToString() + "," + c1.B.ToString() + "); stop-opacity:1\" />\n";
            defs += "    <stop offset=\"100%\" style=\"stop-color:rgb(" + c2.R.ToString() + "," + c2.G.ToString() + "," + c2.B.ToString() + "); stop-opacity:1\" />\n";
            defs += "  </linearGradient>\n";

            return defs;
        }

        protected virtual string FormOtherAttribute(out string defs)
        {
            // A null result adds nothing to the element, and a null defs leaves the collected
            // definitions unchanged.
            defs = null;
            return null;
        }

        protected virtual string FormOtherNode(out string defs)
        {
            // A null or empty result here means GetSvgForamtString adds no extra node.
            defs = null;
            return null;
        }

        /// <summary>
        /// By default the outline is a rect, with the optional corner attributes between position
        /// and size, left open for the style steps.
        /// </summary>
        protected virtual string GetSvgShapeString()
        {
            string svgStr = null;
            svgStr += "<rect ";
            svgStr += GetLocationString(Location);
            svgStr += GetRadiusString();
            svgStr += GetWidthHeightString(Width, Height);
            return svgStr;
        }

        protected virtual string GetLocationString(Point point)
        {
            return "x=\"" + point.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + point.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
        }

        protected virtual string GetWidthHeightString(double w, double h)
        {
            return "width=\"" + w.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + h.ToString(CultureInfo.InvariantCulture) + "\" ";
        }

        protected virtual string GetRadiusString()
        {
            // The same Radius is written for rx and ry, so corners are circular. For Radius 0
            // nothing is written and the corners stay square.
            if (Radius != 0)
            {
                return "rx=\"" + Radius.ToString(CultureInfo.InvariantCulture) + "\" ry=\"" + Radius.ToString(CultureInfo.InvariantCulture) + "\" ";
            }
            else
            {
                return null;
            }
        }

        protected virtual string GetBorderStyle()
        {
            string borderStr = GetBorderSizeString();
            borderStr += GetBorderColorString(BorderColor);
            borderStr += GetBorderDashStyleString();
            borderStr += GetDashPatternString();

            return borderStr;
        }

        protected virtual string GetBorderSizeString()
        {
            return "stroke-width=\"" + BorderSize.ToString() + "\" ";
        }

        protected virtual string GetBorderColorString(Color color)
        {
            // Only red, green and blue are written, so the color's alpha does not affect the
            // stroke.
            return "stroke=\"rgb(" + color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString() + ")\" ";
        }

        /// <summary>
        /// These defaults apply when there is no borderPattern, or when neither drawing nor legend
        /// turned on border parsing.
        /// </summary>
        public int BorderSize { get; set; } = 1;

        public Color BorderColor { get; set; } = Colors.Black;

        protected virtual string GetBorderDashStyleString()
        {
            return null;
        }

        protected virtual string GetDashPatternString()
        {
            // The dash output depends only on BorderDashStyle, passed through
            // GetLineDashStyleString.
            return GetLineDashStyleString(BorderDashStyle);
        }

        protected virtual string GetFillStyle(out string defs)
        {
            defs = null;
            string fillStr = null;
            // An element whose ID is "dgm" is never filled. When the fill is off and
            // AllowWriteFillIsWhenIsFillFalse is false, no fill attribute is written, and SVG then
            // uses its default black fill.
            if (IsFill && ID != "dgm")
            {
                if (FillColor1 == FillColor2)
                {
                    fillStr += GetFillColorString(FillColor1);
                }
                else
                {
                    // Each call makes a new GUID and a new gradient definition. The returned defs
                    // must reach the SVG document's definitions, or the url(#id) reference will
                    // point at nothing.
                    string id_1 = System.Guid.NewGuid().ToString();
                    defs = FormLinearGradientColor(id_1);
                    fillStr += "fill=\"url(#" + id_1 + ")\" ";
                }
            }
            else
            {
                //解决问题：当是matlab导入的图元，并且再在解密狗编辑一次，这个时候就会丢失填充信息
                if (AllowWriteFillIsWhenIsFillFalse)
                    fillStr += "fill=\"transparent\" ";
            }
            return fillStr;
        }

        protected virtual string GetFillColorString(Color color)
        {
            // Only an all-zero color, which is the default value, becomes "none". Any other color
            // is written as rgb with its alpha dropped, so a transparent white becomes solid
            // white.
            if (color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0)
                return "fill=\"none\" ";
            else
                return "fill=\"rgb(" + color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString() + ")\" ";
        }

        /// <summary>
        /// 获取图片字符转
        /// </summary>
        /// <returns></returns>
        protected virtual string GetImageString1()
        {
            // Visibility types 2 and 5 turn off the image. An ImageName joined to ImageSavePath
            // takes priority over the icon path, and only the icon path gets its backslashes
            // changed to slashes.
            if (StereotypeVisType == 2 || StereotypeVisType == 5) return null;

            //vue的html页面在wwwroot中，绝对路径直接用是访问不到的
            //解决方案：路径隐射：绝对路径转换为虚拟相对路径
            //新建图片库，后台指定路径，前台绘制指定路径，两者统一

            string xlinkHref;
            if (!string.IsNullOrEmpty(ImageName))
            {
                xlinkHref = ConvertPathToURLPath(ImageSavePath + ImageName);
            }
            else if (!string.IsNullOrEmpty(IconFileName))
            {
                xlinkHref = IconFileName;
                //传递斜杠，会导致访问浏览器字符串增多转%2
                xlinkHref = xlinkHref.Replace('\\', '/');
            }
            else
            {
                return null;
            }

            // SecurityElement.Escape turns &, <, >, and quote characters into entities, so the
            // path can sit safely inside the attribute.
            string svgStr = "<image href=\"" + System.Security.SecurityElement.Escape(xlinkHref) +
                "\" x=\"" + ImgRc.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + ImgRc.Y.ToString(CultureInfo.InvariantCulture) + "\"" +
                " width=\"" + ImgRc.Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + ImgRc.Height.ToString(CultureInfo.InvariantCulture) + "\" />";

            if (string.IsNullOrEmpty(svgStr)) return null; else return "\n" + svgStr;
        }
        /// <summary>
        /// 获取图片字符转
        /// </summary>
        /// <returns></returns>
        protected virtual string GetImageString()
        {
            // Visibility types 2 and 5 turn off the image. Inline data is preferred over an icon
            // path and is always labelled as PNG, whatever its real format.
            if (StereotypeVisType == 2 || StereotypeVisType == 5) return null;

            string xlinkHref;
            if (!string.IsNullOrEmpty(ImageBase64))
            {
                //base64图片
                xlinkHref = "data:image/png;base64," + this.ImageBase64;
            }
            else if (!string.IsNullOrEmpty(IconFileName))
            {
                //本地地址
                xlinkHref = IconFileName;
                //传递斜杠，会导致访问浏览器字符串增多转%2
                xlinkHref = xlinkHref.Replace('\\', '/');
            }
            else
            {
                return null;
            }

            // The leading newline below keeps the image on its own line after the outline element.
            string svgStr = "<image href=\"" + System.Security.SecurityElement.Escape(xlinkHref) +
                "\" x=\"" + ImgRc.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + ImgRc.Y.ToString(CultureInfo.InvariantCulture) + "\"" +
                " width=\"" + ImgRc.Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + ImgRc.Height.ToString(CultureInfo.InvariantCulture) + "\" />";

            if (string.IsNullOrEmpty(svgStr)) return null; else return "\n" + svgStr;
        }
        protected string GetName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // This returns the text after the last backslash, so "C:\a\b.png" gives "b.png".
                // With no backslash, LastIndexOf returns -1 and the whole string is returned.
                int index = fileName.LastIndexOf('\\');
                string name = fileName.Substring(index + 1, fileName.Length - index - 1);
                return name;
            }
            else
                return null;
        }

        protected Point[] GetBorderPoints()
        {
            // The corners go top-left, top-right, bottom-right, bottom-left, which is clockwise in
            // SVG's y-down coordinates.
            Point pt1 = Location;
            Point pt2 = new Point(pt1.X + Width, pt1.Y);
            Point pt3 = new Point(pt2.X, pt1.Y + Height);
            Point pt4 = new Point(pt1.X, pt3.Y);
            return new Point[] { pt1, pt2, pt3, pt4 };
        }

        #region 通用图元Svg格式

        /// <summary>
        /// p is the center, and the element is left open for styling and closing.
        /// </summary>
        protected string GetCircleSvgFormat(Point p, double r)
        {
            double x = p.X;
            double y = p.Y;
            string circleStr = "<circle ";
            circleStr = circleStr + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";

            return circleStr;
        }

        protected string GetPolygonSvgFormat(Point[] ps)
        {
            string value = null;
            for (int index = 0; index < ps.Length; index++)
            {
                // The last point closes the quote of the points attribute. For {(0,0),(10,5)} the
                // result is <polygon points = "0,0 10,5" followed by a space.
                if (index == ps.Length - 1)
                    value = value + ps[index].X.ToString(CultureInfo.InvariantCulture) + "," + ps[index].Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                else
                    value = value + ps[index].X.ToString(CultureInfo.InvariantCulture) + "," + ps[index].Y.ToString(CultureInfo.InvariantCulture) + " ";
            }

            return "<polygon points = \"" + value;
        }

        protected string GetRectSvgFormat(Rect rc)
        {
            return "<rect x=\"" + rc.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + rc.Y.ToString(CultureInfo.InvariantCulture) + "\"" +
                "  width=\"" + rc.Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + rc.Height.ToString(CultureInfo.InvariantCulture) + "\" ";
        }

        #endregion

        /// <summary>
        /// 获取图元边框格式（虚线零件用到）
        /// </summary>
        /// <returns></returns>
        private string GetTipFrameType()
        {
            // With no tips frame type nothing is added. Otherwise an unfilled rectangle with a
            // 2-wide stroke is drawn around the shape.
            if (TipsFrameType == TipsFrameType.None)
                return null;
            Color color = CommonFun.GetTipsFrameColor(TipsFrameType);
            // The frame is pushed out by 1 on each side for text elements and by 5 for others. For
            // Location (10,20) at 100×50, a non-text shape gets x 5, y 15, width 110, height 60.
            int pntDelta = this is BaseTextSvgElem ? 1 : 5;
            Rect rect = new Rect(Location.X - pntDelta, Location.Y - pntDelta, Width + 2 * pntDelta, Height + 2 * pntDelta);
            string value = "\n";
            value += "<rect ";
            value += GetLocationString(rect.TopLeft);
            value += GetWidthHeightString(rect.Width, rect.Height);
            value += "fill=\"none\" " + "stroke-width=\"2\" " + GetBorderColorString(color) + "/>\n";
            return value;
        }

    }
}
