/*
 * Two plain setting holders, one for region fill and one for border drawing. Their properties
 * carry DisplayName, Description and Category attributes, which PropertyAttribute reads by
 * reflection to build editor rows. In those rows, Description becomes the group and Category
 * becomes the editor control type.
 */
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Media;
using System.ComponentModel;

namespace GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild
{
    /// <summary>
    /// 填充属性
    /// </summary>
    public class FillProperty
    {
        [DisplayName("是否填充")]
        [Description("填充")]
        [Category("BooleanCheckEdit")]
        public bool IsFill { get; set; }

        [DisplayName("填充颜色1")]
        [Description("填充")]
        [Category("ColorSelectEdit")]
        public Color FileColor1 { get; set; }

        [DisplayName("填充颜色2")]
        [Description("填充")]
        [Category("ColorSelectEdit")]
        public Color FileColor2 { get; set; }

        [DisplayName("填充模式")]
        [Description("填充")]
        [Category("ComboBoxEdit")]
        public global::MelveRel.DiagramMap.Core.Common.FillPattern.RegionFillMode FillMode { get; set; }
    }

    /// <summary>
    /// 边框
    /// </summary>
    public class BorderProperty
    {
        [DisplayName("边框是否绘制")]
        [Description("边框")]
        [Category("BooleanCheckEdit")]
        public bool IsDraw { get; set; }

        [DisplayName("边框颜色")]
        [Description("边框")]
        [Category("ColorSelectEdit")]
        public Color LineColor { get; set; }

        [DisplayName("边框宽度")]
        [Description("边框")]
        [Category("TextDisplay")]
        public int LineWidth { get; set; }

        [DisplayName("自定义")]
        [Description("边框")]
        public float[] DashLength { get; set; }
    }
}
