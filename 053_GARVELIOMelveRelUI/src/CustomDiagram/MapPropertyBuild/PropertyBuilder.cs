/*
 * Converts diagram elements into flat, attribute-annotated property objects for display, and
 * writes single edited values back onto those elements. CreateShapeDataByElement and
 * CreateLineDataByElement copy a ShapeMeta or LineMeta into ShapeProperty or LineProperty
 * snapshots. SetShapePropertyByElement and SetLinePropertyByElement take one edited value, pick a
 * setter by its GroupName, and pick the target field from the part of the property name after the
 * first underscore. Those field keys match the member names of the property classes, so the read
 * path and the write path have to agree on naming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Media;
using Newtonsoft.Json;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using AvaloniaColor = Avalonia.Media.Color;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild
{
    /// <summary>
    /// Stateless helper; every member is static and works only on the element passed in.
    /// </summary>
    public class PropertyBuilder
    {
        /// <summary>
        /// Returns an empty ShapeProperty, with null Border, Text, Fill and Stereotype, when the
        /// element is null or is not a ShapeMeta. No exception is thrown in either case.
        /// </summary>
        public static ShapeProperty CreateShapeDataByElement(IElement element)
        {
            ShapeProperty property = new ShapeProperty();

            string name = element?.Name;

            // Only ShapeMeta elements are copied. The helper calls below read sub-objects such as
            // FontPattern without null checks, so BorderPattern, TextMeta, FillPattern and
            // Stereotype must be set on the shape.
            if (element is ShapeMeta shape)
            {
                property.Name = name;
                property.DefaultHeight = shape.DefaultHeight;
                property.DefaultWidth = shape.DefaultWidth;
                property.Border = CreateBorderProperty(shape.BorderPattern);
                property.Text = CreateTextProperty(shape.TextMeta);
                property.Fill = CreateFillProperty(shape.FillPattern);
                property.Stereotype = CreateStereotypeProperty(shape.Stereotype);
            }

            return property;
        }

        /// <summary>
        /// Writes a single edited value onto a ShapeMeta. The call does nothing for other element
        /// types or for group names with no case. The group literals match the Description
        /// attribute values on ShapeProperty and the nested property classes.
        /// </summary>
        public static void SetShapePropertyByElement(IElement element, string name, CustomProperty customData)
        {
            if (element is ShapeMeta shape)
            {
                // customData must be non-null, because GroupName is read before any check.
                string group = customData.GroupName;
                switch (group)
                {
                    case "通用":
                        SetShapeEntityValueByElement(element, name, customData);
                        break;
                    case "边框":
                        SetBorderEntityValue(shape, name, customData);
                        break;
                    case "填充":
                        SetFillEntityValue(shape, name, customData);
                        break;
                    case "文本":
                        SetTextEntityValue(shape, name, customData);
                        break;

                    case "构造型":
                        SetShapeStereotypeValue(shape, name, customData);
                        break;

                    default:
                        break;
                }
            }     
        }

        private static BorderProperty CreateBorderProperty(LinePattern pattern)
        {
            return new BorderProperty()
            {
                IsDraw = pattern.IsDraw,
                LineColor = pattern.LineColor,
                LineWidth = pattern.LineWidth
            };
        }

        private static TextProperty CreateTextProperty(ITextMeta textMeta)
        {
            return new TextProperty()
            {
                Visible = textMeta.Visible,
                FontName = textMeta.FontPattern.FontName,
                FontSize = textMeta.FontPattern.FontSize,
                FontStyle = textMeta.FontPattern.FontStyle,
                FontColor = textMeta.FontPattern.FontColor,
            };
        }

        private static FillProperty CreateFillProperty(FillPattern pattern)
        {
            return new FillProperty()
            {
                IsFill = pattern.IsFill,
                FileColor1 = pattern.FillColor1,
                FileColor2 = pattern.FillColor2,
                FillMode = pattern.FillMode
            };
        }

        private static StereotypeProperty CreateStereotypeProperty(Stereotype stereotype)
        {
            return new StereotypeProperty()
            {
                Names = stereotype.Names,
                VisibleStyle = stereotype.VisibleStyle,
                FontName = stereotype.FontPattern.FontName,
                FontSize = stereotype.FontPattern.FontSize,
                FontStyle = stereotype.FontPattern.FontStyle,
                FontColor = stereotype.FontPattern.FontColor,
            };
        }

       private static void SetShapeEntityValueByElement(IElement element, string name, CustomProperty data)
        {
            var shape = element as ShapeMeta;
            // Takes the segment after the first underscore as the field key, so "X_DefaultWidth"
            // gives "DefaultWidth" and "a_b_c" gives "b". A null name yields a null key, no case
            // matches, and the shape is left unchanged. A non-null name must contain an
            // underscore, or indexing [1] throws.
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "Name":
                    // PropertyValue is copied into both Name and Text, and the formatted text is
                    // then reset to null.
                    shape.Name = data.PropertyValue.ToString();
                    shape.Text = data.PropertyValue.ToString();
                    shape.TextMeta.FormattedText = null;
                    break;

                case "DefaultWidth":
                    // Values that do not parse as an integer, such as "12.5" or "", are ignored,
                    // and the shape keeps its current width.
                    if (int.TryParse(data.PropertyValue.ToString(), out int width))
                    {
                        // Center is read before DefaultWidth changes, so SetBorderPos receives the
                        // center from before the resize. The text border points are reset only
                        // after the border has moved.
                        var point = shape.Center;
                        shape.DefaultWidth = width;
                        shape.SetBorderPos(point);
                        shape.TextMeta.ResetFormBorderPoints(true);
                    }
                    break;

                case "DefaultHeight":
                    if (int.TryParse(data.PropertyValue.ToString(), out int height))
                    {
                        var point = shape.Center;
                        shape.DefaultHeight = height;
                        shape.SetBorderPos(point);
                        shape.TextMeta.ResetFormBorderPoints(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike the shape and text setters, IsDraw is cast straight from PropertyValue, so that
        /// value must be a boxed bool and not a string such as "True".
        /// </summary>
        private static void SetBorderEntityValue(ShapeMeta? element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "IsDraw":
                    element.BorderPattern.IsDraw = (bool)data.PropertyValue;
                    break;

                case "LineColor":
                    // Black is the value stored when PropertyValue is null or empty. Otherwise the
                    // string goes through Color.TryParse, and its out result is stored whether or
                    // not parsing succeeded.
                    AvaloniaColor color = Colors.Black;
                    if (!String.IsNullOrEmpty(data.PropertyValue?.ToString()))
                    {
                        AvaloniaColor.TryParse(data.PropertyValue?.ToString(), out color);
                    }
                    element.BorderPattern.LineColor = color;
                    break;

                case "LineWidth":
                    // Non-integer widths are skipped, leaving the existing line width in place.
                    if (int.TryParse(data.PropertyValue.ToString(), out int lineWidth))
                    {
                        element.BorderPattern.LineWidth = lineWidth;
                    }
                    break;
            }
        }

        /// <summary>
        /// Edits the shape's text font. The value types differ by key: Visible and FontSize are
        /// parsed from strings, while FontColor must already be a boxed Avalonia Color.
        /// </summary>
        private static void SetTextEntityValue(ShapeMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "Visible":
                    // bool.Parse accepts only "True" or "False", case-insensitive. Any other
                    // string throws, unlike the TryParse branches, which fall through silently.
                    element.TextMeta.Visible = bool.Parse(data.PropertyValue.ToString());
                    break;

                case "FontName":
                    element.TextMeta.FontPattern.FontName = data.PropertyValue.ToString();
                    break;

                case "FontSize":
                    if (float.TryParse(data.PropertyValue.ToString(), out float size))
                    {
                        element.TextMeta.FontPattern.FontSize = size;
                    }
                    break;

                case "FontStyle":
                    // The style arrives as a comma-separated list. Entries are compared exactly
                    // with no trimming, so "Italic,Bold" sets italic and bold, but "Italic, Bold"
                    // misses " Bold" and leaves IsBold false.
                    List<string> strs = data.PropertyValue?.ToString().Split(',').ToList();
                    if (strs?.Count > 0)
                    {
                        // Italic and bold are stored separately: italic goes into FontStyle, and
                        // bold only sets the IsBold flag. Any value without "Italic" resets the
                        // style to Normal.
                        element.TextMeta.FontPattern.FontStyle = strs.Contains("Italic") != false ? FontStyle.Italic : FontStyle.Normal;
                        element.TextMeta.FontPattern.IsBold = strs.Contains("Bold");
                    }
                    break;

                case "FontColor":
                    element.TextMeta.FontPattern.FontColor = (AvaloniaColor)data.PropertyValue;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The case labels FileColor1 and FileColor2 match the FillProperty member names, not the
        /// FillPattern names FillColor1 and FillColor2, so the keys follow the display object.
        /// </summary>
        private static void SetFillEntityValue(ShapeMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "IsFill":
                    element.FillPattern.IsFill = bool.Parse(data.PropertyValue.ToString());
                    break;

                // The color is cast directly, so PropertyValue must be a boxed Avalonia Color.
                case "FileColor1":
                    element.FillPattern.FillColor1 = (AvaloniaColor)data.PropertyValue;
                    break;

                case "FileColor2":
                    element.FillPattern.FillColor2 = (AvaloniaColor)data.PropertyValue;
                    break;

                case "FillMode":
                    // Enum.TryParse accepts the RegionFillMode member name, or its numeric value
                    // as text. Unparseable values leave FillMode unchanged.
                    if (Enum.TryParse(data.PropertyValue.ToString(), out FillPattern.RegionFillMode fillMode))
                    {
                        element.FillPattern.FillMode = fillMode;
                    }
                    break;
            }
        }

        /// <summary>
        /// Edits the shape's stereotype. Only Names and VisibleStyle can be written back, although
        /// StereotypeProperty also exposes font fields.
        /// </summary>
        private static void SetShapeStereotypeValue(ShapeMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "Names":
                    // Splits on commas with no trimming, so "A,B" gives ["A","B"], "A, B" gives
                    // ["A"," B"], and an empty string gives one empty entry.
                    string[] names = data.PropertyValue.ToString().Split(',');
                    element.Stereotype.Names = names;
                    break;
                case "VisibleStyle":
                    // VisibleStyle arrives as a position rather than a name. Enum.GetNames lists
                    // members ordered by their underlying value, so "1" selects the member with
                    // the second-smallest value.
                    List<string> names2 = Enum.GetNames(typeof(StereotypeVisibleStyle)).ToList();
                    if (int.TryParse(data.PropertyValue.ToString(), out int visibleStyle))
                    {
                        // visibleStyle must lie between 0 and the number of enum members minus
                        // one. The index is used without a range check, and the chosen name is
                        // then parsed back into the enum value.
                        string strEnum = names2[visibleStyle];
                        StereotypeVisibleStyle enumType = (StereotypeVisibleStyle)Enum.Parse(typeof(StereotypeVisibleStyle), strEnum);
                        element.Stereotype.VisibleStyle = enumType;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors CreateShapeDataByElement for lines. It returns an empty LineProperty when the
        /// element is null or not a LineMeta.
        /// </summary>
        public static LineProperty CreateLineDataByElement(IElement element)
        {
            LineProperty property = new LineProperty();

            string name = element?.Name;

            if (element is LineMeta line)
            {
                property.Name = name;
                property.Style = CreateLineStyleProperty(line);
                // Start and end caps are wrapped in two different property types, LineCapProperty
                // and LineCapPropertyEnd, built from identical fields.
                property.LineCaps = new LineCapProperties()
                {
                    StartLineCap = CreateLineCapProperty(line.StartCap),
                    EndLineCap = CreateLineCapPropertyEx(line.EndCap),
                };
                property.Text = CreateTextProperty(line.TextMeta);
                property.Stereotype = CreateStereotypeProperty(line.Stereotype);
            }

            return property;
        }

        /// <summary>
        /// The Start-cap and End-cap groups share one setter. The trailing 0 or 1 tells it which
        /// cap of the line to modify.
        /// </summary>
        public static void SetLinePropertyByElement(IElement element, string name, CustomProperty customData)
        {
            if (element is LineMeta line)
            {
                string group = customData.GroupName;
                switch (group)
                {
                    case "通用":
                        SetLineEntityValueByElement(element, name, customData);
                        break;
                    case "样式":
                        SetLineStyleEntityValue(line, name, customData);
                        break;
                    case "起始线帽":
                        SetLineCapEntityValue(line, name, customData, 0);
                        break;
                    case "结束线帽":
                        SetLineCapEntityValue(line, name, customData, 1);
                        break;
                    case "文本":
                        SetLineTextEntityValue(line, name, customData);
                        break;

                    case "构造型":
                        SetLineStereotypeValue(line, name, customData);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// DashStyle is reduced to two labels: Solid gets its own label, and every other dash style
        /// gets the other one. Reading a non-solid dash and writing it back therefore produces
        /// LineDashStyle.Custom.
        /// </summary>
        private static LineStyleProperty CreateLineStyleProperty(LineMeta line)
        {
            return new LineStyleProperty()
            {
                LineType = line.LineType,
                LineColor = line.LinePattern.LineColor,
                LineWidth = line.LinePattern.LineWidth,
                DashStyle = line.LinePattern.DashStyle == LineDashStyle.Solid ? "实线" : "虚线"
            };
        }

        /// <summary>
        /// Start and end caps carry the same data; the two builders differ only in the property
        /// type they return.
        /// </summary>
        private static LineCapProperty CreateLineCapProperty(LineCapPattern pattern)
        {
            return new LineCapProperty()
            {
                LineCap = ConvertToLineCap(pattern),
                Width = pattern.Width,
                Height = pattern.Height
            };
        }

        private static LineCapPropertyEnd CreateLineCapPropertyEx(LineCapPattern pattern)
        {
            return new LineCapPropertyEnd()
            {
                LineCap = ConvertToLineCap(pattern),
                Width = pattern.Width,
                Height = pattern.Height
            };
        }

        /// <summary>
        /// Collapses CapType plus IsFill into one LineCap value. For example, Triangle with IsFill
        /// true gives SolidTriangle, and Rhombus with IsFill false gives HollowDiamond. IsFill
        /// matters only for Triangle and Rhombus, and unknown cap types fall back to NoCap.
        /// </summary>
        private static LineCap ConvertToLineCap(LineCapPattern pattern)
        {
            switch (pattern.CapType)
            {
                case LineCapType.None:
                    return LineCap.NoCap;

                case LineCapType.Arrow:
                    return LineCap.Arrow;

                case LineCapType.Triangle:
                    return pattern.IsFill ? LineCap.SolidTriangle : LineCap.HollowTriangle;

                case LineCapType.Rhombus:
                    return pattern.IsFill ? LineCap.SolidDiamond : LineCap.HollowDiamond;

                case LineCapType.CirclePlus:
                    return LineCap.CircledPlus;

                default:
                    return LineCap.NoCap;
            }
        }

        /// <summary>
        /// Line rename also copies the value into Text. Unlike the shape rename, the text
        /// formatting is left untouched.
        /// </summary>
        private static void SetLineEntityValueByElement(IElement element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            var line = element as LineMeta;
            switch (text)
            {
                case "Name":
                    element.Name = data.PropertyValue.ToString();
                    line.Name = data.PropertyValue.ToString();
                    line.Text = data.PropertyValue.ToString();
                    break;

                // bool.Parse throws on any value other than "True" or "False", case-insensitive.
                case "StartEndExChange":
                    line.StartEndExChange = bool.Parse(data.PropertyValue.ToString());
                    break;
            }
        }

        /// <summary>
        /// LineColor is cast directly, so it must be a boxed Color. The other three keys are
        /// converted from the value's string form.
        /// </summary>
        private static void SetLineStyleEntityValue(LineMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "LineType":
                    if (Enum.TryParse(data.PropertyValue.ToString(), out LineType type))
                    {
                        element.LineType = type;
                    }
                    break;

                case "LineColor":
                    element.LinePattern.LineColor = (AvaloniaColor)data.PropertyValue;
                    break;

                case "LineWidth":
                    if (int.TryParse(data.PropertyValue.ToString(), out int lineWidth))
                    {
                        element.LinePattern.LineWidth = lineWidth;
                    }
                    break;

                case "DashStyle":
                    // Only the exact solid label maps back to Solid. Every other string, including
                    // an empty one, becomes Custom.
                    element.LinePattern.DashStyle = data.PropertyValue.ToString() == "实线" ? LineDashStyle.Solid : LineDashStyle.Custom;
                    break;
            }
        }

        /// <summary>
        /// flag 0 targets StartCap and flag 1 targets EndCap. Any other flag parses the value but
        /// changes nothing.
        /// </summary>
        private static void SetLineCapEntityValue(LineMeta element, string name, CustomProperty data, int flag)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "LineCap":
                    bool isFill = false;
                    LineCapType lineCapType;
                    string cap = data.PropertyValue.ToString();
                    // Reverses ConvertToLineCap by matching the Name of each LineCap value. For
                    // example, the SolidDiamond name gives Rhombus with IsFill true. A name that
                    // matches none falls back to None and unfilled.
                    if (LineCap.NoCap.Name == cap)
                    {
                        isFill = false;
                        lineCapType = LineCapType.None;
                    }
                    else if (LineCap.Arrow.Name == cap)
                    {
                        isFill = false;
                        lineCapType = LineCapType.Arrow;
                    }
                    else if (LineCap.HollowTriangle.Name == cap)
                    {
                        isFill = false;
                        lineCapType = LineCapType.Triangle;
                    }
                    else if (LineCap.SolidTriangle.Name == cap)
                    {
                        isFill = true;
                        lineCapType = LineCapType.Triangle;
                    }
                    else if (LineCap.HollowDiamond.Name == cap)
                    {
                        isFill = false;
                        lineCapType = LineCapType.Rhombus;
                    }
                    else if (LineCap.SolidDiamond.Name == cap)
                    {
                        isFill = true;
                        lineCapType = LineCapType.Rhombus;
                    }
                    else if (LineCap.CircledPlus.Name == cap)
                    {
                        isFill = false;
                        lineCapType = LineCapType.CirclePlus;
                    }
                    else
                    {
                        isFill = false;
                        lineCapType = LineCapType.None;
                    }
                    // Fill and type are written together, so the cap matches the LineCap that
                    // ConvertToLineCap will rebuild from it.
                    switch (flag)
                    {
                        case 0:
                            element.StartCap.IsFill = isFill;
                            element.StartCap.CapType = lineCapType;
                            break;
                        case 1:
                            element.EndCap.IsFill = isFill;
                            element.EndCap.CapType = lineCapType;
                            break;
                    }
                    break;

                case "Width":
                    // Non-integer sizes leave the cap width unchanged, and the same holds for
                    // Height below.
                    if (int.TryParse(data.PropertyValue.ToString(), out int width))
                    {
                        switch (flag)
                        {
                            case 0:
                                element.StartCap.Width = width;
                                break;
                            case 1:
                                element.EndCap.Width = width;
                                break;
                        }
                    }
                    break;

                case "Height":
                    if (int.TryParse(data.PropertyValue.ToString(), out int height))
                    {
                        switch (flag)
                        {
                            case 0:
                                element.StartCap.Height = height;
                                break;
                            case 1:
                                element.EndCap.Height = height;
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Differs from SetTextEntityValue in how FontStyle and FontColor are read. Here the style
        /// is OR-ed from parsed enum names, and the color is parsed from a string instead of cast.
        /// </summary>
        private static void SetLineTextEntityValue(LineMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "Visible":
                    element.TextMeta.Visible = bool.Parse(data.PropertyValue.ToString());
                    break;

                case "FontName":
                    element.TextMeta.FontPattern.FontName = data.PropertyValue.ToString();
                    break;

                case "FontSize":
                    if (float.TryParse(data.PropertyValue.ToString(), out float size))
                    {
                        element.TextMeta.FontPattern.FontSize = size;
                    }
                    break;

                case "FontStyle":
                    // Each comma-separated entry that Enum.TryParse accepts as a FontStyle is
                    // OR-ed into the result, and other entries are skipped. For example,
                    // "Italic,Foo" yields Italic, and a list with no valid entries leaves Normal.
                    var strs = data.PropertyValue?.ToString().Split(',').ToList();
                    FontStyle style = FontStyle.Normal;
                    foreach (var item in strs)
                    {
                        if (Enum.TryParse(item, out FontStyle fontStyle))
                        {
                            style |= fontStyle;
                        }
                    }
                    element.TextMeta.FontPattern.FontStyle = style;
                    break;

                case "FontColor":
                    // Black is stored when the value is null or empty. Otherwise the out result of
                    // Color.TryParse is stored.
                    var color = Colors.Black;
                    if (!String.IsNullOrEmpty(data.PropertyValue?.ToString()))
                    {
                        AvaloniaColor.TryParse(data.PropertyValue?.ToString(), out color);
                    }
                    element.TextMeta.FontPattern.FontColor = color;
                    break;
            }
        }

        /// <summary>
        /// Same index-based VisibleStyle handling as SetShapeStereotypeValue, so the integer must
        /// fall within the enum's member count.
        /// </summary>
        private static void SetLineStereotypeValue(LineMeta element, string name, CustomProperty data)
        {
            string text = name?.Split('_')[1];
            switch (text)
            {
                case "Names":
                    string[] names = data.PropertyValue.ToString().Split(',');
                    element.Stereotype.Names = names;
                    break;
                case "VisibleStyle":
                    List<string> names2 = Enum.GetNames(typeof(StereotypeVisibleStyle)).ToList();
                    if (int.TryParse(data.PropertyValue.ToString(), out int visibleStyle))
                    {
                        string strEnum = names2[visibleStyle];
                        StereotypeVisibleStyle enumType = (StereotypeVisibleStyle)Enum.Parse(typeof(StereotypeVisibleStyle), strEnum);
                        element.Stereotype.VisibleStyle = enumType;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Display snapshot of a shape. Category carries an editor-kind string, and Description carries
    /// the same group literal the setters switch on.
    /// </summary>
    public class ShapeProperty
    {
        /// <summary>
        /// Member names here, such as DefaultWidth, are the keys that SetShapeEntityValueByElement
        /// matches after the underscore.
        /// </summary>
        [System.ComponentModel.Category("TextDisplay")]
        [System.ComponentModel.DisplayName("名称")]
        [System.ComponentModel.Description("通用")]
        public string Name { get; set; }

        [System.ComponentModel.Category("TextDisplay")]
        [System.ComponentModel.DisplayName("默认宽度")]
        [System.ComponentModel.Description("通用")]
        public int DefaultWidth { get; set; }

        [System.ComponentModel.Category("TextDisplay")]
        [System.ComponentModel.DisplayName("默认高度")]
        [System.ComponentModel.Description("通用")]
        public int DefaultHeight { get; set; }

        [System.ComponentModel.DisplayName("边框")]
        [System.ComponentModel.Description("通用")]
        public BorderProperty Border { get; set; }

        [System.ComponentModel.DisplayName("文本")]
        [System.ComponentModel.Description("通用")]
        public TextProperty Text { get; set; }

        [System.ComponentModel.DisplayName("填充")]
        [System.ComponentModel.Description("通用")]
        public FillProperty Fill { get; set; }

        [System.ComponentModel.Description("通用")]
        [System.ComponentModel.DisplayName("构造型")]
        public StereotypeProperty Stereotype { get; set; }
    }

    /// <summary>
    /// Stereotype snapshot; its Description values match the stereotype group case in both set
    /// methods.
    /// </summary>
    public class StereotypeProperty
    {
        /// <summary>
        /// Backing field for FontSize, so the clamping setter can keep values at or above 1.
        /// </summary>
        private float m_fontSize;

        [System.ComponentModel.DisplayName("名称")]
        [System.ComponentModel.Description("构造型")]
        [System.ComponentModel.Category("TextDisplay")]
        public string[] Names { get; set; }

        [System.ComponentModel.DisplayName("显示构造型")]
        [System.ComponentModel.Description("构造型")]
        [System.ComponentModel.Category("ComboBoxEdit")]
        public global::MelveRel.DiagramMap.Core.Common.StereotypeVisibleStyle VisibleStyle { get; set; }

        [System.ComponentModel.DisplayName("字体名称")]
        [System.ComponentModel.Description("构造型")]
        public string FontName { get; set; }

        [System.ComponentModel.DisplayName("字体大小")]
        [System.ComponentModel.Description("构造型")]
        public float FontSize
        {
            get { return m_fontSize; }
            // Values below 1 are raised to 1, so 0.5 or -3 becomes 1 while 12 stays 12. The copy
            // can therefore differ from the source pattern's FontSize.
            set { m_fontSize = value >= 1 ? value : 1; }
        }

        [System.ComponentModel.DisplayName("字体样式")]
        [System.ComponentModel.Description("构造型")]
        public FontStyle FontStyle { get; set; }

        [System.ComponentModel.DisplayName("字体颜色")]
        [System.ComponentModel.Description("构造型")]
        public Color FontColor { get; set; }
    }

    /// <summary>
    /// Text snapshot shared by shapes and lines, filled by CreateTextProperty from an ITextMeta.
    /// </summary>
    public class TextProperty
    {
        private float m_fontSize;


        [System.ComponentModel.DisplayName("文本是否显示")]
        [System.ComponentModel.Description("文本")]
        [System.ComponentModel.Category("BooleanCheckEdit")]
        public bool Visible { get; set; }

        [System.ComponentModel.DisplayName("文本字体名称")]
        [System.ComponentModel.Description("文本")]
        [System.ComponentModel.Category("FontConfigEdit")]
        public string FontName { get; set; }

        [System.ComponentModel.DisplayName("文本字体大小")]
        [System.ComponentModel.Description("文本")]
        [System.ComponentModel.Category("TextDisplay")]
        public float FontSize
        {
            get { return m_fontSize; }
            // Same floor of 1 as StereotypeProperty.FontSize. A font size of 0 read from the
            // element shows here as 1.
            set { m_fontSize = value >= 1 ? value : 1; }
        }

        [System.ComponentModel.DisplayName("文本字体样式")]
        [System.ComponentModel.Description("文本")]
        [System.ComponentModel.Category("CheckBoxMultiSelectEdit")]
        public FontStyle FontStyle { get; set; }

        [System.ComponentModel.DisplayName("文本字体颜色")]
        [System.ComponentModel.Description("文本")]
        [System.ComponentModel.Category("ColorSelectEdit")]
        public Color FontColor { get; set; }
    }
}
