/*
 * Support types for diagram display and persistence. They cover a zoom-level attribute, a
 * tab-separated timing log entry, and table fields that save and load themselves through
 * EntityDefinition collections. Simulation labels cache their brush, pen and formatted text, and
 * line simulations clamp the move count. The file also defines a legend style record, a hit-test
 * result carrying the element, the hit code and cursors, and a set of shared static pens. MapTable
 * writes each field as a child of a single "table" entity, and reads them back by building a fresh
 * TableField from every child it finds.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 显示比例值定义
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ZoomDescAttribute : System.Attribute
    {
        /// <summary>
        /// 比例显示名称
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// 比例值
        /// </summary>
        public readonly float Value;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public ZoomDescAttribute(string name, float value)
        {
            this.Name = name; this.Value = value;
        }
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// 默认值
        /// </summary>
        public static ZoomDescAttribute Default = new ZoomDescAttribute("", 0);
    }
    public class DgmCreatElementLog
    {
        /// <summary>
        /// 图名
        /// </summary>
        public string DgmName { get; set; }
        /// <summary>
        /// 元素名
        /// </summary>
        public string ElementName { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime Start { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime End { get; set; }

        public override string ToString()
        {
            // Tab-separated: diagram name, element name, then Start and End as Unix milliseconds.
            // The DateTime to DateTimeOffset cast uses the local offset for Local or Unspecified
            // values and zero for Utc ones, so End minus Start gives the elapsed milliseconds, for
            // example 1500 minus 1000 gives 500.
            return DgmName + "\t" + ElementName + "\t" + ((DateTimeOffset)Start).ToUnixTimeMilliseconds() + "\t" + ((DateTimeOffset)End).ToUnixTimeMilliseconds();
        }
    }
    /// <summary>
    /// 表格项
    /// </summary>
    public class TableField : IReadWriteEntity
    {
        public class Collection : System.Collections.ObjectModel.Collection<TableField>
        {
        }
        /// <summary>
        /// Column widths default to 50 and are persisted under the keys "nw" and "vs".
        /// </summary>
        internal double NameWidth { get; set; } = 50;
        internal double ValueWidth { get; set; } = 50;
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string FriendName { get; set; }
        private string m_value;
        /// <summary>
        /// 字段当前的值
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
            }
        }
        /// <summary>
        /// 值在data中会变更
        /// </summary>
        public bool RealtimeValue { get; set; }

        private FormattedText m_nameFormattedText = null;
        public FormattedText NameFormattedText => m_nameFormattedText;

        private FormattedText m_valueFormattedText = null;

        public FormattedText ValueFormattedText => m_valueFormattedText;

        /// <summary>
        /// 空构造函数
        /// </summary>
        public TableField()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="friendName"></param>
        /// <param name="realtimeValue"></param>
        public TableField(string name, string friendName, bool realtimeValue = false)
        {
            this.Name = name;
            this.FriendName = friendName;
            this.RealtimeValue = realtimeValue;
        }
        #region IReadWriteEntity

        /// <summary>
        /// 将当前对象的数据保存到实体信息集合
        /// </summary>
        /// <param name="entities">实体信息定义集合</param>
        /// <param name="isTemplate">是否是模板文件的调用</param>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Adds a single "field" entity with six children. Widths are written with the current
            // culture's ToString, and RealtimeValue as "True" or "False".
            var entity = new EntityDefinition("field", "field");
            entities.Add(entity);
            entity.Entities.Add(new EntityDefinition("name", Name));
            entity.Entities.Add(new EntityDefinition("friendName", FriendName));
            entity.Entities.Add(new EntityDefinition("value", Value));
            entity.Entities.Add(new EntityDefinition("nw", NameWidth.ToString()));
            entity.Entities.Add(new EntityDefinition("vs", ValueWidth.ToString()));
            entity.Entities.Add(new EntityDefinition("rtv", RealtimeValue.ToString()));
        }

        /// <summary>
        /// 将实体信息定义集合的数据到当前对象
        /// </summary>
        /// <param name="entities">实体信息定义集合</param>
        /// <param name="isTemplate">是否是模板文件的调用</param>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Every key is read through CommonFun.ReadValueFrom with the negated isTemplate flag
            // as its last argument, the same convention MapTable uses.
            CommonFun.ReadValueFrom(entities, "name", ed => { this.Name = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "friendName", ed => { this.FriendName = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "value", ed => { this.Value = ed.Value; }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "nw", ed =>
            {
                // Widths are parsed as integers, so a saved "50" reads back as 50, while a
                // fractional width written as "50.5" fails TryParse and becomes 0.
                int t = 0;
                int.TryParse(ed.Value, out t);
                NameWidth = t;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "vs", ed =>
            {
                int t = 0;
                int.TryParse(ed.Value, out t);
                ValueWidth = t;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "rtv", ed =>
            {
                // Any text that does not parse as a boolean leaves RealtimeValue false.
                bool t = false;
                bool.TryParse(ed.Value, out t);
                RealtimeValue = t;
            }, !isTemplate);
        }

        #endregion
    }
    /// <summary>
    /// 表格信息
    /// </summary>
    public class MapTable : IReadWriteEntity
    {
        /// <summary>
        /// Created lazily by the Fields getter, so Fields never returns null even after null is
        /// assigned through the setter.
        /// </summary>
        private TableField.Collection m_fields = null;

        #region 属性

        /// <summary>
        /// 表格项集合
        /// </summary>
        public TableField.Collection Fields
        {
            get
            {
                if (m_fields == null)
                {
                    m_fields = new TableField.Collection();
                }
                return m_fields;
            }
            set
            {
                m_fields = value;
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// 添加字段
        /// </summary>
        /// <param name="field">字段</param>
        public void AddField(TableField field)
        {
            Fields.Add(field);
        }
        /// <summary>
        /// 设置字段值
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="value">值</param>
        public void SetValue(string fieldName, string value)
        {
            // Only the first field with a matching Name is updated; if no name matches, the call
            // does nothing.
            TableField tf = Fields.FirstOrDefault(s => s.Name == fieldName);
            if (tf != null)
            {
                tf.Value = value;
            }
        }
        public TableField GetField(string fieldName)
        {
            // Returns the first field with a matching Name, or null when none matches.
            return Fields.FirstOrDefault(s => s.Name == fieldName);
        }
        #endregion
        #region IReadWriteEntity 

        /// <summary>
        /// 将当前对象的数据保存到实体信息集合
        /// </summary>
        /// <param name="entities">实体信息定义集合</param>
        /// <param name="isTemplate">是否是模板文件的调用</param>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Field entities are written as children of the "table" entity in collection order,
            // which is also the order ReadValueFrom appends them back.
            var entity = new EntityDefinition("table", "table");
            entities.Add(entity);
            foreach (var field in Fields)
            {
                field.WriteValueTo(entity.Entities, isTemplate);
            }
        }

        /// <summary>
        /// 将实体信息定义集合的数据到当前对象
        /// </summary>
        /// <param name="entities">实体信息定义集合</param>
        /// <param name="isTemplate">是否是模板文件的调用</param>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Each child of the "table" entity becomes a new TableField read from that child's own
            // entities. Existing fields are not cleared, so the loaded fields are appended after
            // any already present.
            CommonFun.ReadValueFrom(entities, "table", ed =>
            {
                foreach (EntityDefinition fed in ed.Entities)
                {
                    var field = new TableField();
                    field.ReadValueFrom(fed.Entities, isTemplate);
                    this.Fields.Add(field);
                }
            }, !isTemplate);
        }

        #endregion
    }

    public class SimulationInfo
    {
        public string SimName { get; private set; }

        private Color m_simBackColor = Color.FromRgb(255, 200, 0);
        public Color SimNameBackColor
        {
            set
            {
                // Assigning a different color drops the cached brush, so the next SimBrush read
                // rebuilds it with the new color.
                if (m_simBackColor != value)
                {
                    m_simBackColor = value;
                    if (m_simBrush != null)
                    {
                        m_simBrush = null;
                    }
                }
            }
            get
            {
                return m_simBackColor;
            }
        }
        /// <summary>
        /// 边线颜色
        /// </summary>
        private Color m_simLineColor = Color.FromRgb(180, 180, 180);

        private Brush m_simBrush = null;
        internal Brush SimBrush
        {
            get
            {
                if (m_simBrush == null)
                {
                    m_simBrush = new SolidColorBrush(m_simBackColor);
                }
                return m_simBrush;
            }
        }

        private Pen m_simPen = null;

        internal Pen Pen
        {
            get
            {
                if (m_simPen == null)
                {
                    // Created on first access from the fixed line color and then reused.
                    m_simPen = new Pen(m_simLineColor.ToUInt32());
                }
                return m_simPen;
            }
        }

        public SimulationInfo(string simName)
        {
            this.SimName = simName;
        }

        private FormattedText _formattedText = null;
        /// <summary>
        /// The text is built once, from SimName and the font passed on the first call. Later calls
        /// return the cached object whatever font they pass.
        /// </summary>
        public FormattedText GetFormattedText(FontPattern font)
        {
            if (_formattedText == null)
            {
                // Width and height are unbounded, so the name is laid out on a single line without
                // clipping.
                _formattedText = new FormattedText(SimName, System.Globalization.CultureInfo.CurrentCulture, Avalonia.Media.FlowDirection.LeftToRight, new Typeface(font.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal), font.FontSize, Brushes.Black) { MaxTextWidth = Double.PositiveInfinity, MaxTextHeight = Double.PositiveInfinity };
            }
            return _formattedText;
        }
    }


    public class LineSimulationInfo : SimulationInfo
    {
        public int TotalMilliseconds { get; set; }
        private Color m_lineColor = Color.FromRgb(153, 0, 0);
        /// <summary>
        /// Because the private setter clamps the value, MoveCount is always at least 1; for
        /// example, a requested -3 is stored as 1.
        /// </summary>
        public int MoveCount
        {
            get
            {
                return m_count;
            }
            private set
            {
                if (value < 1) value = 1;
                m_count = value;
            }
        }

        public bool FromSrcToTrg { get; set; } = true;

        public bool IsTriangle { get; set; } = true;

        public Color LineColor
        {
            get
            {
                return m_lineColor;
            }
            set
            {
                m_lineColor = value;
            }
        }

        internal int IndexOfSimAnimationFrame { get; set; }
        /// <summary>
        /// Holds the default of 5 until the constructor assigns a value through MoveCount.
        /// </summary>
        private int m_count = 5;
        public LineSimulationInfo(string simName, int totalMilliseconds, int moveCount = 5) : base(simName)
        {
            this.TotalMilliseconds = totalMilliseconds;
            // Maps 0 to 1 before the setter runs; the setter would clamp 0 to 1 anyway, and
            // negative values are handled there too.
            if (moveCount == 0) moveCount = 1;
            this.MoveCount = moveCount;
        }

        /// <summary>
        /// Copies the name, duration, move count, direction, triangle flag and both colors.
        /// IndexOfSimAnimationFrame is not copied, so the clone starts at 0 and builds its own
        /// cached brush and text.
        /// </summary>
        public LineSimulationInfo Clone()
        {
            var lsi = new LineSimulationInfo(this.SimName, this.TotalMilliseconds, this.MoveCount);
            lsi.SimNameBackColor = this.SimNameBackColor;
            lsi.FromSrcToTrg = this.FromSrcToTrg;
            lsi.IsTriangle = this.IsTriangle;
            lsi.LineColor = this.LineColor;
            return lsi;
        }
    }
    public class UsingLegendItem
    {
        public Color FillColor { get; set; }
        public Color BackColor { get; set; }
        public Color PenColor { get; set; }
        public Color TextColor { get; set; }
        public int LineWidth { get; set; }

        public LineDashStyle DashStyle { get; set; }
    }
    /// <summary>
    /// Result of a hit test: the hit point, a code for the part that was hit, optional extra data
    /// in Tag, the element hit, and the cursors to show while hovering and dragging.
    /// </summary>
    public class HitTest
    {
        public Point Point;//点击点位置
        public HitTestCode Code;//点击位置代码
        public object Tag;//高级信息

        /// <summary>
        /// 点击的元素
        /// </summary>
        public IElement Element { get; set; }


        public Avalonia.Input.Cursor HoverCursor { get; set; }
        public Avalonia.Input.Cursor DragCursor { get; set; }
        public MouseState MouseState { get; set; }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elem"></param>
        /// <param name="code"></param>
        /// <param name="tag"></param>
        /// <param name="csHover"></param>
        /// <param name="csDrag"></param>
        public HitTest(Point point, IElement elem, HitTestCode code, Object tag, Avalonia.Input.Cursor csHover, Avalonia.Input.Cursor csDrag)
        {
            // All six arguments are stored as given. The shorter constructors chain here with null
            // for the tag or cursors they leave out.
            this.Point = point; this.Code = code; this.Element = elem;
            this.Tag = tag;
            this.HoverCursor = csHover;
            this.DragCursor = csDrag;
        }

        /// <summary>
        /// 构造（不指定光标：HoverCursor、DragCursor 为 null）
        /// </summary>
        public HitTest(Point point, IElement elem, HitTestCode code, Object tag)
            : this(point, elem, code, tag, null, null)
        {
        }

        /// <summary>
        /// 构造（无高级信息，不指定光标）
        /// </summary>
        public HitTest(Point point, IElement elem, HitTestCode code)
            : this(point, elem, code, null, null, null)
        {
        }
    }

    /// <summary>
    /// Static, publicly assignable Pen instances shared by every caller, so changing one changes
    /// drawing everywhere it is used.
    /// </summary>
    public class Pens
    {

        public static Pen White = new Pen(Brushes.White);
        public static Pen Black = new Pen(Brushes.Black);
        public static Pen Black2 = new Pen(Brushes.Black, 2);
        /// <summary>
        /// A thickness of 2 makes the selection outline wider than the default single-width pens.
        /// </summary>
        public static Pen SelectedPen = new Pen(Color.FromRgb(5, 52, 90).ToUInt32(), 2);
        public static Pen Red = new Pen(Brushes.Red);
        public static Pen Blue = new Pen(Brushes.Blue);
        public static Pen Green = new Pen(Brushes.Green);

        public static Pen SelectedBorderPen = new Pen(ConstantDefine.SelectedMarkBorderColor.ToUInt32());
        public static Pen DarkGray = new Pen(Brushes.DarkGray);
        public static Pen LightBlack = new Pen(Color.FromRgb(100, 100, 100).ToUInt32());
    }
}
