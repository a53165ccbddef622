/*
 * Reads a text element's attributes from its XML node into properties, then writes them out as an
 * SVG text element. Split runs the Analysis methods in a fixed order before handing over to the
 * base class. GetSvgForamtString then builds the output in this order: the FormStringStart prefix,
 * the position from GetCenterPointString, the font and alignment attributes from GetFontString,
 * the compartment info, and the escaped text or per-line tspans, followed by an optional image
 * tag. UsingName, IsVer, the alignments and the compartment fields are not read from the node, so
 * the caller must set them, and UsingName must be set before Split.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using System;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Text
{
    /// <summary>
    /// Svg文字对象
    /// </summary>
    public class BaseTextSvgElem : Shape.BaseShapeSvgElem
    {
        #region 属性
        /// <summary>
        /// 文本内容
        /// </summary>
        public string Text { get { return m_text; } set { m_text = value; } }
        /// <summary>
        /// 文本字体名称
        /// </summary>
        public string FontName { get; set; }
        /// <summary>
        /// 文本字体大小
        /// </summary>
        public float FontSize { get; set; }
        /// <summary>
        /// 文本样式(正常，斜体）
        /// </summary>
        public FontStyle FontStyle { get; set; }
        /// <summary>
        /// 文本下划线
        /// </summary>
        public bool IsUnderline { get; set; }
        /// <summary>
        /// 文本加粗
        /// </summary>
        public bool IsBold { get; set; }
        /// <summary>
        /// 文字颜色
        /// </summary>
        public Color FontColor { get; set; }
        /// <summary>
        /// 绘制名称而非 Text属性
        /// </summary>
        public bool UsingName { get; set; }
        /// <summary>
        /// 是否垂直
        /// </summary>
        public bool IsVer { get; set; }
        /// <summary>
        /// 首要属性
        /// </summary>
        public int Index { get { return m_index; } set { m_index = value; } }
        /// <summary>
        /// 是否是部件文本
        /// </summary>
        public bool IsCompartText { get; set; }
        /// <summary>
        /// 如果是部件文字，那么是否是第一行
        /// </summary>
        public bool IsFirstCompartText { get; set; }
        /// <summary>
        /// 如果是部件文字，那么部件的Rect
        /// </summary>
        public Rect CompartTextRc { get; set; }
        /// <summary>
        /// 是否旋转
        /// </summary>
        public bool IsRotate { get; set; }
        /// <summary>
        /// 旋转角度
        /// </summary>
        public double RotateAngle { get; set; }
        /// <summary>
        /// 旋转中心点
        /// </summary>
        public Point RotatePoint { get; set; }
        /// <summary>
        /// 文本在横向的对齐方式
        /// </summary>
        public StringAlignment HorAlign { get; set; } = StringAlignment.Center;
        /// <summary>
        /// 文本在纵向的对齐方式
        /// </summary>
        public StringAlignment VerAlign { get; set; } = StringAlignment.Center;
        #endregion
        #region 字段
        /// <summary>
        /// Stays null unless the node supplies text, prefix or suffix; in that case
        /// GetSvgForamtString returns null and emits no element.
        /// </summary>
        private string m_text = null;
        private int m_index = 0;
        private string m_svgText = null;
        #endregion

        #region 虚函数
        /// <summary>
        /// The Analysis calls run before base.Split. Each one only assigns its own properties, so
        /// their order matters only where a subclass override reads a property that an earlier call
        /// set.
        /// </summary>
        protected override void Split()
        {
            AnalysisText();
            AnalysisFontName();
            AnalysisFontSize();
            AnalysisFontStyle();
            AnalysisUnderline();
            AnalysisBold();
            AnalysisFontColor();
            AnalysisIndex();
            AnalysisRotate();
            base.Split();
        }

        /// <summary>
        /// 解析文字
        /// </summary>
        protected virtual void AnalysisText()
        {
            string prefix = Node.GetAttribute("prefix");
            string suffix = Node.GetAttribute("suffix");
            // UsingName switches the source from the "text" attribute to the "name" attribute.
            string text = UsingName ? Node.GetAttribute("name") : Node.GetAttribute("text");
            // Text is replaced only when at least one of the three parts is non-empty, so
            // otherwise any earlier value stays. Null parts concatenate as nothing: prefix "["
            // with text "A" and no suffix gives "[A".
            if ((!string.IsNullOrEmpty(prefix)) || (!string.IsNullOrEmpty(suffix)) || (!string.IsNullOrEmpty(text)))
            {
                Text = prefix + text + suffix;
            }
        }

        /// <summary>
        /// svg规范，会把一些特殊字符转译
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string XmlEscape(string s)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(s))
                return s;
            // The ampersand must be replaced first; otherwise the "&" inside the entities added by
            // the later replacements would be escaped a second time. For example, "<" becomes
            // "&lt;" and not "&amp;lt;".
            return s.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        /// <summary>
        /// 解析字体名称
        /// </summary>
        protected virtual void AnalysisFontName()
        {
            FontName = Node.GetAttribute("fontName");
        }

        /// <summary>
        /// 解析字体大小
        /// </summary>
        protected virtual void AnalysisFontSize()
        {
            string strValue = Node.GetAttribute("fontSize");
            if (!string.IsNullOrEmpty(strValue))
            {
                // Parses with the current culture. A non-empty value that fails to parse yields 0,
                // and 0 is then stored.
                float.TryParse(strValue, out float value);
                FontSize = value;
            }
        }

        /// <summary>
        /// 解析字体风格
        /// </summary>
        protected virtual void AnalysisFontStyle()
        {
            string strValue = Node.GetAttribute("fontStyle");
            if (!string.IsNullOrEmpty(strValue))
            {
                // Only 0 (normal) and 1 (italic) are recognised; any other number, or text that is
                // not a number, leaves FontStyle as it was.
                if (Int32.TryParse(strValue, out int style))
                {
                    switch (style)
                    {
                        case 0:
                            FontStyle = FontStyle.Normal;
                            break;
                        case 1:
                            FontStyle = FontStyle.Italic;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 是否有下划线
        /// </summary>
        protected virtual void AnalysisUnderline()
        {
            string strValue = Node.GetAttribute("underline");
            if (!string.IsNullOrEmpty(strValue))
            {
                // Case- and whitespace-insensitive; any value other than "true", such as "1" or
                // "yes", sets false.
                IsUnderline = strValue.ToLower().Trim() == "true";
            }
        }

        /// <summary>
        /// 是否加粗
        /// </summary>
        protected virtual void AnalysisBold()
        {
            string strValue = Node.GetAttribute("bold");
            if (!string.IsNullOrEmpty(strValue))
            {
                IsBold = strValue.ToLower().Trim() == "true";
            }
        }

        /// <summary>
        /// 解析字体颜色
        /// </summary>
        protected virtual void AnalysisFontColor()
        {
            // When UsingLegend parses as true, legdColor is tried first. A blank legend colour or
            // "0" falls back to fontColor, and if both are empty FontColor is left unchanged.
            string strValue = Node.GetAttribute("UsingLegend");
            bool b = false;
            bool.TryParse(strValue, out b);
            string color = null;
            if (b)
                color = Node.GetAttribute("legdColor");
            if (string.IsNullOrWhiteSpace(color) || color == "0")
                color = Node.GetAttribute("fontColor");
            if (!string.IsNullOrEmpty(color))
            {
                // Black is passed as the fallback colour for the converter.
                FontColor = Common.CommonFun.ColorConverter(color, Colors.Black);
            }
        }

        /// <summary>
        /// 性能优化属性
        /// </summary>
        protected virtual void AnalysisIndex()
        {
            string strValue = Node.GetAttribute("index");
            // TryParse writes 0 on failure, so a missing or invalid index resets m_index to 0
            // rather than keeping an earlier value.
            Int32.TryParse(strValue, out m_index);
        }

        /// <summary>
        /// 文字是否旋转
        /// </summary>
        protected virtual void AnalysisRotate()
        {
            string strValue = Node.GetAttribute("isRotate");
            if (!string.IsNullOrEmpty(strValue))
            {
                // Only a value that parses as true changes anything; IsRotate is never reset to
                // false here.
                bool.TryParse(strValue, out bool b);
                if (b)
                {
                    IsRotate = true;
                    string rotateAngle = Node.GetAttribute("rotateAngle");
                    // An unparsable or missing angle becomes 0.
                    double.TryParse(rotateAngle, out double dValue);
                    RotateAngle = dValue;
                    RotatePoint = AnalysisPoint(Node.GetAttribute("rotatePoint"));
                }
            }
        }

        /// <summary>
        /// 获取svg格式的字符串
        /// </summary>
        /// <param name="defs"></param>
        /// <returns></returns>
        public override string GetSvgForamtString(out string defs)
        {
            // Empty or null text produces no SVG at all, and both outputs are null.
            if (string.IsNullOrEmpty(Text))
            {
                defs = null;
                return null;
            }

            // The base hook returns null, and appending to null starts the string cleanly, so def
            // begins with "<text " unless a subclass adds a prefix and defs.
            string def = FormStringStart(out defs);
            string text = GetTextString();
            def += "<text ";
            def += GetCenterPointString(Location, Width, Height);
            def += GetFontString();

            // A null attach string adds nothing. For text "A" the result has the form <text x=".."
            // y=".." font-family=.. ...>A</text>.
            def += GetAttachInfo() + ">" + text + "</text>";
            // 如果指定了图标属性，则输出图标路径
            if (!string.IsNullOrEmpty(IconID) && ImgRc != ExtendClass.EmptyRect)
            {
                // Backslashes in the converted path become forward slashes, so the URL is valid in
                // SVG.
                string strPath = ConvertPathToURLPath(IconFileName).Replace("\\", "/");
                // 使用href属性而不是xlink:href属性以与svg2.0规范保持一致
                string imgUrl = "<image href=\"" + strPath + "\" x=\"" + ImgRc.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + ImgRc.Y.ToString(CultureInfo.InvariantCulture) + "\" width=\"" + ImgRc.Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + ImgRc.Height.ToString(CultureInfo.InvariantCulture) + "\" />";
                def = def + "\n" + imgUrl;
            }
            return def;
        }

        /// <summary>
        /// Extension point for subclasses to emit markup before the text element and any shared
        /// definitions through defs.
        /// </summary>
        protected virtual string FormStringStart(out string defs)
        {
            defs = null;
            return null;
        }

        /// <summary>
        /// Same empty default as FormStringStart, kept as an override point.
        /// </summary>
        protected virtual string FormOther(out string defs)
        {
            defs = null;
            return null;
        }

        /// <summary>
        /// 文本附属属性
        /// </summary>
        /// <returns></returns>
        private string GetAttachInfo()
        {
            // Non-compartment text returns null and adds no attributes. The first compartment line
            // carries the compartment rect as "x,y,w,h" together with its own ID and attachid;
            // later lines only point back to the owner through GetBelongIDString(ID).
            string attachInfo = null;
            if (IsCompartText)
            {
                attachInfo = "stroke=\"none\" ";
                if (IsFirstCompartText)
                    attachInfo += "rect=\"" + CompartTextRc.X.ToString(CultureInfo.InvariantCulture) + "," + CompartTextRc.Y.ToString(CultureInfo.InvariantCulture) + "," + CompartTextRc.Width.ToString(CultureInfo.InvariantCulture) + "," + CompartTextRc.Height.ToString(CultureInfo.InvariantCulture) + "\" " + GetIDString() + "attachid=\"" + AttachID + "\"";
                else
                    attachInfo += GetBelongIDString(ID);
            }
            return attachInfo;
        }

        /// <summary>
        /// 获取中心点的字符串
        /// </summary>
        public virtual string GetCenterPointString(Point location, double width, double height)
        {
            // Starts from the raw location, which is used unchanged for rotated text and for any
            // alignment pair not handled below, such as Far.
            double x = location.X;
            double y = location.Y;
            if (!IsRotate)
            {
                // 横纵都在中心位置的中心位置
                if (HorAlign == StringAlignment.Center && VerAlign == StringAlignment.Center)
                {
                    // Example: location (10,20), width 100, height 40 gives x=60, y=40, which
                    // matches the "middle" anchor and baseline set in GetFontString.
                    x = location.X + width / 2.0;
                    y = location.Y + height / 2.0;
                }
                // 横坐标在最左侧，纵坐标不在中心位置（未旋转）
                else if (HorAlign == StringAlignment.Near && VerAlign == StringAlignment.Near)
                {
                    // With the "start" anchor and "hanging" baseline the top-left corner is the
                    // anchor. For vertical text, x moves to the horizontal centre: 10+50=60 in the
                    // example above.
                    x = location.X;
                    y = location.Y;
                    // 纵向的话横坐标要偏移宽度一半
                    if (IsVer)
                        x += width / 2.0;
                }
                // 横坐标在最左侧，纵坐标在中心位置（未旋转）
                else if (HorAlign == StringAlignment.Near && VerAlign == StringAlignment.Center)
                {
                    x = location.X;
                    y = location.Y + height / 2.0;
                }
            }
            // The invariant culture keeps the decimal point as "." whatever the machine locale,
            // which SVG requires.
            return "x=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" ";
        }

        protected virtual string GetTextString()
        {
            // Text wrapped in «…» is treated as possibly several guillemet-wrapped lines, each of
            // which becomes its own tspan.
            string leftPostfix = "«";
            string rightPost = "»";
            string text = XmlEscape(Text);
            if (!string.IsNullOrEmpty(text) && text.StartsWith(leftPostfix) && text.EndsWith(rightPost))
            {
                // A single «…» block splits into one piece and is output as plain escaped text.
                if (text.Split(new string[] { leftPostfix }, StringSplitOptions.RemoveEmptyEntries).Length == 1)
                {
                    return XmlEscape(Text);
                }
                // Example: "«a»\r\n«b»" splits on « into two pieces, so it is split again on CRLF
                // into "«a»" and "«b»". Escaping happens before this split, and escaping does not
                // touch « » or CR/LF.
                string[] strs = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                return FormTspanTextString(strs);
            }
            else
            {
                return XmlEscape(Text);
            }
        }

        protected string FormTspanTextString(string[] stes)
        {
            // The lines share the element height equally and each one is centred in its slot. With
            // Location.Y=0, Height=40 and two lines, the slot height is 20 and the y values are 10
            // and 30. Each x is centred horizontally.
            double x = Location.X + Width / 2;
            double singleHeihgt = Height / stes.Length;
            double y = Location.Y + singleHeihgt / 2;
            string svgText = null;
            for (int i = 0; i < stes.Length; i++)
            {
                svgText += "<tspan x=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + (y + singleHeihgt * i).ToString(CultureInfo.InvariantCulture) + "\">" + stes[i] + "</tspan>";
            }
            return svgText;
        }

        /// <summary>
        /// 获取字体的字符串（字体名称、字体大小、字体颜色）
        /// </summary>
        /// <returns></returns>
        public virtual string GetFontString(bool isVer = false)
        {
            // Builds the attributes in this order: family, style, underline, weight, fill, size,
            // alignment, and finally the rotation transform.
            string txt = GetFontNamestring();
            txt += GetFontStyleString();
            txt += GetFontUnderlineString();
            txt += GetFontBoldString();
            txt += GetFontColorString();
            txt += GetFontSizeString();
            string textAnchor = null;
            // The horizontal alignment maps to the SVG text-anchor: Center to middle, Near to
            // start, Far to end.
            if (HorAlign == StringAlignment.Center)
                textAnchor = "middle";
            else if (HorAlign == StringAlignment.Near)
                textAnchor = "start";
            else if (HorAlign == StringAlignment.Far)
                textAnchor = "end";
            string dominantBaseline = null;
            // The vertical alignment maps to dominant-baseline: Center to middle, Near to hanging,
            // Far to text-top.
            if (VerAlign == StringAlignment.Center)
                dominantBaseline = "middle";
            else if (VerAlign == StringAlignment.Near)
                dominantBaseline = "hanging";
            else if (VerAlign == StringAlignment.Far)
                dominantBaseline = "text-top";
            txt += GetAlignString(textAnchor, dominantBaseline);
            txt += GetFontLayoutString();
            return txt;
        }

        /// <summary>
        /// 获取字体名称字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontNamestring()
        {
            // The font name is escaped because it is written inside a quoted attribute.
            return "font-family=\"" + XmlEscape(FontName) + "\" ";
        }

        /// <summary>
        /// 获取文字样式字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontStyleString()
        {
            string txt = string.Empty;
            // Tests the italic bit and writes it as the SVG "oblique" style; everything else is
            // written as normal.
            if (((int)FontStyle & (int)FontStyle.Italic) == (int)FontStyle.Italic)
                txt += "font-style=\"oblique\" ";
            else
                txt += "font-style=\"normal\" ";
            return txt;
        }

        /// <summary>
        /// 获取是否有下划线的字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontUnderlineString()
        {
            string txt = string.Empty;
            if (IsUnderline)
            {
                return "text-decoration=\"underline\" ";
            }
            return txt;
        }

        /// <summary>
        /// 获取文字是否加粗的字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontBoldString()
        {
            string txt = string.Empty;
            if (IsBold)
            {
                return "font-weight=\"bold\" ";
            }
            return txt;
        }

        /// <summary>
        /// 获取字体大小字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontSizeString()
        {
            // The output is three points below the stored size: FontSize 12 gives font-size="9pt".
            return "font-size=\"" + (FontSize- 3).ToString(CultureInfo.InvariantCulture) + "pt\" ";
        }

        /// <summary>
        /// 获取字体颜色字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontColorString() 
        {
            // Only the RGB channels are written, so alpha is dropped; a red FontColor gives
            // fill="rgb(255,0,0)".
            return "fill=\"rgb(" + FontColor.R.ToString() + "," + FontColor.G.ToString() + "," + FontColor.B.ToString() + ")\" ";
        }

        /// <summary>
        /// 获取各种对齐方式的字符串
        /// </summary>
        /// <param name="textanchor"></param>
        /// <param name="baseline"></param>
        /// <returns></returns>
        protected virtual string GetAlignString(string textanchor = "middle", string baseline = "middle")
        {
            // The defaults apply only when an argument is omitted. GetFontString always passes
            // both values, so those are used.
            return "text-anchor=\"" + textanchor + "\" dominant-baseline=\"" + baseline + "\" "; 
        }

        /// <summary>
        /// 获取旋转字体属性
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFontLayoutString()
        {
            // A transform is written only when the text is both vertical and rotated. SVG applies
            // the list right to left, so the text is first rotated by RotateAngle about
            // RotatePoint and then shifted by DeltePtWhenRotate.
            if(IsVer && IsRotate)
            {
                return "transform=\"translate(" + DeltePtWhenRotate.X.ToString(CultureInfo.InvariantCulture) + "," + DeltePtWhenRotate.Y.ToString(CultureInfo.InvariantCulture) + ") rotate(" + RotateAngle.ToString(CultureInfo.InvariantCulture) + "," + RotatePoint.X.ToString(CultureInfo.InvariantCulture) + "," + RotatePoint.Y.ToString(CultureInfo.InvariantCulture) + ")\" "; 
            }
            return string.Empty;
        }
        #endregion

        #region 辅助函数
        /// <summary>
        /// 文本内容
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the raw, unescaped text, which may be null.
            return Text;
        }
        #endregion
    }
}
