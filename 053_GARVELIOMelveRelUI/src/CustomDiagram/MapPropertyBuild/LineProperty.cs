/*
 * Models the editable settings of a diagram line. LineProperty groups a name, an end-swap flag and
 * nested style, cap, text and stereotype objects, and LineCap is a closed set of seven cap shapes
 * compared by their integer Value. The two cap-setting classes use their setters to keep the cap
 * non-null and the width and height at least 2. When PropertyAttribute walks a LineProperty,
 * nested objects without a Category are not listed themselves, but their Category-marked members
 * are, so style and cap fields appear as individual editor rows.
 */
using MelveRel.DiagramMap.Core.Common;
using System.Collections.Generic;
using System.ComponentModel;

namespace GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild
{
    /// <summary>
    /// 线属性
    /// </summary>
    public class LineProperty
    {
        [DisplayName("名称")]
        [Description("通用")]
        [Category("TextDisplay")]
        public string Name { get; set; }

        [DisplayName("首尾交换")]
        [Description("通用")]
        public bool StartEndExChange { get; set; }

        /// <summary>
        /// Style has no Category, so it yields no row of its own. PropertyAttribute recurses into
        /// it instead and lists its non-null Category-marked members, such as LineColor and
        /// LineWidth, as long as Style itself is not null.
        /// </summary>
        [DisplayName("样式")]
        [Description("通用")]
        public LineStyleProperty Style { get; set; }

        [DisplayName("线帽")]
        [Description("通用")]
        public LineCapProperties LineCaps { get; set; }

        [DisplayName("文本")]
        [Description("通用")]
        public TextProperty Text { get; set; }

        [DisplayName("构造型")]
        [Description("构造型")]
        public StereotypeProperty Stereotype { get; set; }
    }
    /// <summary>
    /// 线帽
    /// </summary>
    public class LineCapProperties
    {
        [DisplayName("起始线帽")]
        [Description("起始线帽")]
        public LineCapProperty StartLineCap { get; set; }
        /// <summary>
        /// The end cap uses a separate class whose members differ from LineCapProperty only in
        /// their display texts, so the two caps appear under distinct labels and groups.
        /// </summary>
        [DisplayName("结束线帽")]
        [Description("结束线帽")]
        public LineCapPropertyEnd EndLineCap { get; set; }
    }

    /// <summary>
    /// 线帽样式
    /// </summary>
    public class LineCap
    {
        /// <summary>
        /// Value is the identity of a cap: Parse, Equals and both operators compare by it. The
        /// seven values run from 0 to 6, in the same order as the Values list.
        /// </summary>
        public static LineCap NoCap { get; } = new LineCap("无线帽", 0);
        public static LineCap Arrow { get; } = new LineCap("箭头", 1);
        public static LineCap HollowTriangle { get; } = new LineCap("空心三角形", 2);
        public static LineCap SolidTriangle { get; } = new LineCap("实心三角形", 3);
        public static LineCap HollowDiamond { get; } = new LineCap("空心菱形", 4);
        public static LineCap SolidDiamond { get; } = new LineCap("实心菱形", 5);
        public static LineCap CircledPlus { get; } = new LineCap("带圆圈的加号", 6);
        private LineCap(string name, int value)
        {
            Name = name;
            Value = value;
        }
        public string Name { get; }
        public int Value { get; }

        public static List<LineCap> Values { get; } = new List<LineCap>()
        {
            NoCap, Arrow, HollowTriangle, SolidTriangle, HollowDiamond, SolidDiamond, CircledPlus
        };

        /// <summary>
        /// A LineCap passes through unchanged, and a string or boxed int goes to the matching
        /// overload. Null or any other type gives NoCap; for example, a boxed 3 yields
        /// SolidTriangle, while the string "abc" yields null through the string overload.
        /// </summary>
        public static LineCap Parse(object objValue)
        {
            if (objValue != null)
            {
                if (objValue is LineCap l) return l;
                else if (objValue is string s) return Parse(s);
                else if (objValue is int i) return Parse(i);
            }

            return NoCap;
        }

        public static LineCap Parse(string strValue)
        {
            // Only text that int.TryParse accepts is mapped, so "4" gives HollowDiamond, while
            // null or "abc" gives null rather than NoCap.
            if (strValue != null && int.TryParse(strValue, out int value))
                return Parse(value);

            return null;
        }

        public static LineCap Parse(int value)
        {
            if (NoCap.Value == value) return NoCap;
            if (Arrow.Value == value) return Arrow;
            if (HollowTriangle.Value == value) return HollowTriangle;
            if (SolidTriangle.Value == value) return SolidTriangle;
            if (HollowDiamond.Value == value) return HollowDiamond;
            if (SolidDiamond.Value == value) return SolidDiamond;
            if (CircledPlus.Value == value) return CircledPlus;

            // Numbers outside 0 to 6, such as 9 or -1, fall back to NoCap.
            return NoCap;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            LineCap other = obj as LineCap;
            return other != null && Value == other.Value;
        }
        /// <summary>
        /// Hashes the type name plus Name. Each Value belongs to exactly one Name among the fixed
        /// instances, so caps that Equals treats as equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (GetType().FullName + "[" + Name + "]").GetHashCode();
        }


        public static bool operator ==(LineCap a, LineCap b)
        {
            // Casting to object compares references, which keeps these null checks from calling
            // this operator again. Two nulls are equal; one null and one cap are not.
            if ((object)a != null && (object)b != null) return a.Value == b.Value;
            if ((object)a == null && (object)b == null) return true;
            return false;
        }

        public static bool operator !=(LineCap a, LineCap b)
        {
            if ((object)a != null && (object)b != null) return a.Value != b.Value;
            if ((object)a == null && (object)b == null) return false;
            return true;
        }
    }

    /// <summary>
    /// 线帽
    /// </summary>
    public class LineCapProperty
    {
        /// <summary>
        /// Lower bound for Width and Height: a set value below 2, such as 0 or -5, is stored as 2,
        /// and both fields also start at 2.
        /// </summary>
        const int MIN = 2;
        [DisplayName("起始线帽样式")]
        [Description("起始线帽")]
        [Category("ComboBoxEdit")]
        public LineCap LineCap
        {
            get
            {
                return m_lineCap;
            }
            set
            {
                // Assigning null stores NoCap, so the getter never returns null.
                m_lineCap = value ?? LineCap.NoCap;
            }
        }

        [DisplayName("起始线帽宽度")]
        [Description("起始线帽")]
        [Category("TextDisplay")]
        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value >= MIN ? value : MIN;
            }
        }

        [DisplayName("起始线帽高度")]
        [Description("起始线帽")]
        [Category("TextDisplay")]
        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value >= MIN ? value : MIN;
            }
        }

        private LineCap m_lineCap = LineCap.NoCap;
        private int m_width = MIN;
        private int m_height = MIN;
    }

    //结束线帽
    public class LineCapPropertyEnd
    {
        /// <summary>
        /// Same bound and defaults as LineCapProperty: values below 2 become 2, and a null cap
        /// becomes NoCap.
        /// </summary>
        const int MIN = 2;
        [DisplayName("结束线帽样式")]
        [Description("结束线帽")]
        [Category("ComboBoxEdit")]
        public LineCap LineCap
        {
            get
            {
                return m_lineCap;
            }
            set
            {
                m_lineCap = value ?? LineCap.NoCap;
            }
        }
        [DisplayName("结束线帽宽度")]
        [Description("结束线帽")]
        [Category("TextDisplay")]
        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value >= MIN ? value : MIN;
            }
        }

        [DisplayName("结束线帽高度")]
        [Description("结束线帽")]
        [Category("TextDisplay")]
        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value >= MIN ? value : MIN;
            }
        }

        private LineCap m_lineCap = LineCap.NoCap;
        private int m_width = MIN;
        private int m_height = MIN;
    }


    //线样式
    public class LineStyleProperty
    {
        [DisplayName("样式线型")]
        [Description("样式")]
        [Category("ComboBoxEdit")]
        public LineType LineType { get; set; }

        [DisplayName("样式颜色")]
        [Description("样式")]
        [Category("ColorSelectEdit")]
        public Avalonia.Media.Color LineColor { get; set; }

        /// <summary>
        /// Unlike the cap sizes, LineWidth is not clamped, so zero or negative widths are stored as
        /// given.
        /// </summary>
        [DisplayName("样式宽度")]
        [Description("样式")]
        [Category("TextDisplay")]
        public int LineWidth { get; set; }

        [DisplayName("样式")]
        [Description("样式")]
        [Category("ComboBoxEdit")]
        public string DashStyle { get; set; }
    }

}
