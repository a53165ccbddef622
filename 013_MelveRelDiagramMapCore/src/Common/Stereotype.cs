/*
 * Holds the stereotype data of one owning element: its names, how it is shown, its font and its
 * cached rendered text. FriendName, FormattedText and FormattedTexts are built on first read and
 * cached. The Names setter, SetFormattedTextIsNull and the font-change callbacks clear those
 * caches, so the next read rebuilds them from the current names and font. Changes made through the
 * Names and VisibleStyle setters are reported to the owner, while SetStereotype,
 * SetStereotypeVisibleStyle and ReadValueFrom write the fields without any report. WriteValueTo
 * and ReadValueFrom store the names as one comma-joined string and the style as an integer, then
 * pass on to the font pattern.
 */
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 构造型对象
    /// </summary>
    public class Stereotype : IReadWriteEntity, IDisposable, IOwnerElement, IFontPropertyNotify
    {
        #region 内置字段
        /// <summary>
        /// 字符类型
        /// </summary>
        StereotypeVisibleStyle m_visible = StereotypeVisibleStyle.DoNotDisplay;
        /// <summary>
        /// 字体模式
        /// </summary>
        FontPattern m_pattern = null;
        /// <summary>
        /// 构造型
        /// </summary>
        string[] m_names = new string[]{ };
        /// <summary>
        /// 显示名字
        /// </summary>
        string m_friendName = null;

        /// <summary>
        /// 位置类型
        /// </summary>
        StereotypeLocType m_locType = StereotypeLocType.Element;
        /// <summary>
        /// 完整字体渲染
        /// </summary>
        FormattedText m_formattedText = null;

        /// <summary>
        /// 构造型字体渲染集合
        /// </summary>
        FormattedText[] m_formattedTexts = null;
        #endregion

        /// <summary>
        /// Set once by the constructor. The Names setter calls into it without a null check, so an
        /// owner is required before names are assigned through the property.
        /// </summary>
        private IElement m_owner;
        /// <summary>
        /// 所有者
        /// </summary>
        public IElement Owner {  get { return m_owner; } }
        /// <summary>
        /// 构造型名称集合
        /// </summary>
        public string[] Names
        {
            get {  return m_names; }
            set 
            { 
                // This is a reference comparison, so assigning the same array instance again, even
                // after editing its items, neither clears the caches nor notifies the owner.
                if (m_names != value) 
                {
                    // Null on either side is replaced by an empty array, so the owner always
                    // receives non-null old and new arrays and the field never becomes null
                    // through this setter.
                    var oldNames = m_names == null ? Array.Empty<string>() : m_names;
                    m_names = value == null ? Array.Empty<string>() : value;
                    m_friendName = null;
                    m_formattedText = null;
                    m_formattedTexts = null;
                    // The caches are cleared before this call, so an owner that reads FriendName
                    // or FormattedText in its handler already sees the new names.
                    m_owner.OnStereotypeNameChanged(oldNames, m_names);
                }
            }
        }
        /// <summary>
        /// 显示类型
        /// </summary>
        public StereotypeVisibleStyle VisibleStyle
        {
            get { return m_visible; }
            set 
            {
                if (m_visible != value) 
                {
                    m_visible = value;
                    // The new style is always stored, but the owner hears of it only when it
                    // belongs to a diagram that is not replaying an undo command.
                    if(Owner.Diagram!=null&&!Owner.Diagram.IsOperatingUndoCommand)
                        Owner.OnStereotypeVisTypeChanged(m_visible);
                }
            }
        }
        /// <summary>
        /// 字体模式
        /// </summary>
        public FontPattern FontPattern
        {
            get 
            {
                // Created on first access with the owner and this instance; later reads return the
                // same pattern.
                if (m_pattern == null) m_pattern = new FontPattern(m_owner, this);
                return m_pattern; 
            }
        }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string FriendName
        {
            get 
            {
                // A null cache means the name has to be rebuilt. When the names are empty or all
                // blank the result stays null, so the loop runs again on every read.
                if (m_friendName == null)
                {
                    if (Names.IsNotEmpty())
                    {
                        string str = null;
                        foreach (var item in Names)
                        {
                            // Blank names are skipped. For {"A", "", "B"} the loop builds
                            // "«A»\r\n«B»\r\n", and the trim below removes the final CRLF to give
                            // "«A»\r\n«B»".
                            if(!string.IsNullOrEmpty(item))
                                str += "«" + item + "»\r\n";
                        }
                        if(str!=null)
                            str = str.Substring(0, str.Length - 2);
                        m_friendName = str;
                    }
                }
                return m_friendName;
            }
        }
        /// <summary>
        /// 位置类型
        /// </summary>
        public StereotypeLocType LocType
        {
            get { return m_locType; }
            set 
            {
                if (m_locType != value) 
                {
                    m_locType = value;
                    if (Owner != null) 
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 完整字体渲染
        /// </summary>
        public FormattedText FormattedText
        {
            get 
            {
                // Built only when there is a friend name to show, as one multi-line text using the
                // pattern's font name, style, size and brush, normal weight and stretch, invariant
                // culture and left-to-right flow.
                if(m_formattedText==null && FriendName!=null)
                { 
                    Typeface tf = new Typeface(FontPattern.FontName, FontPattern.FontStyle, FontWeight.Normal, FontStretch.Normal);
                    m_formattedText = new FormattedText(FriendName,
                       System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                       tf, FontPattern.FontSize, FontPattern.FontBrush);
                }
                return m_formattedText;
            }
        }

        /// <summary>
        /// 构造型字体渲染集合
        /// </summary>
        public FormattedText[] FormattedTexts
        {
            get 
            {
                if (m_formattedTexts == null)
                {
                    // One text per name, each wrapped in guillemets; unlike FriendName, blank
                    // names are kept here and give "«»".
                    if (Names.IsNotEmpty())
                    {
                        m_formattedTexts = new FormattedText[Names.Length];
                        for (int i = 0; i < Names.Length; i++)
                        {
                            Typeface tf = new Typeface(FontPattern.FontName, FontPattern.FontStyle, FontWeight.Normal, FontStretch.Normal);
                            string text = "«" + Names[i] + "»";
                            m_formattedTexts[i] = new FormattedText(text,
                            System.Globalization.CultureInfo.InvariantCulture,
                             FlowDirection.LeftToRight,
                            tf, FontPattern.FontSize, FontPattern.FontBrush);
                        }
                    }
                    else
                    {
                        // Caching an empty array means the empty result is not rebuilt until the
                        // cache is cleared.
                        m_formattedTexts = Array.Empty<FormattedText>();
                    }
                }
                return m_formattedTexts;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner"></param>
        public Stereotype(IElement owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <returns></returns>
        public Stereotype Clone()
        {
            // The clone shares the owner and the same names array. Setting Names and VisibleStyle
            // through the setters can notify the owner. The font pattern and LocType are not
            // copied, so the clone starts with its defaults.
            Stereotype sp = new Stereotype(m_owner);
            sp.Names = this.Names;
            sp.VisibleStyle = this.VisibleStyle;
            return sp;
        }
        /// <summary>
        /// 加载值至实例
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="isTemplate"></param>
        public void WriteValueTo(EntityDefinition.Collection entities,bool isTemplate =false)
        {
           
            // Names are joined with commas, so {"A","B"} is written as name="A,B", which
            // ReadValueFrom splits on commas again. With no names at all, no "name" entry is
            // written.
            if (Names.IsNotEmpty())
            {
                var names = new List<string>(Names);
                string joinedNames = null;
                foreach (var item in Names)
                {
                    joinedNames += item+",";
                }
                if(!string.IsNullOrEmpty(joinedNames))
                {
                    joinedNames = joinedNames.Substring(0, joinedNames.Length-1);
                    entities.Add(new EntityDefinition("name", joinedNames));
                }
            }
            // The visibility style is always written, as its integer value.
            entities.Add(new EntityDefinition("visibleType", ((int)this.m_visible).ToString()));
            this.FontPattern.WriteValueTo(entities, isTemplate);
        }
        /// <summary>
        /// 从实例读取
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="isTemplate"></param>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate =false)
        {
            // Both readers assign the fields directly, with no owner notification and no clearing
            // of the cached friend name or rendered texts.
            CommonFun.ReadValueFrom(entities, "name", (EntityDefinition ed) => { m_names = ed.Value.Split(','); }, true);
            // If the value does not parse, TryParse sets num to 0, so the stored style becomes the
            // enum's zero value rather than 5.
            CommonFun.ReadValueFrom(entities, "visibleType", (EntityDefinition ed) => { int num = 5; int.TryParse(ed.Value, out num); m_visible = (StereotypeVisibleStyle)num; }, !isTemplate);
            this.FontPattern.ReadValueFrom(entities, isTemplate);
        }
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {

        }
        /// <summary>
        /// 设置类型
        /// </summary>
        /// <param name="style"></param>
        public void SetStereotypeVisibleStyle(StereotypeVisibleStyle style)
        {
            // Unlike the VisibleStyle setter, this changes the style without notifying the owner.
            m_visible = style;
        }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="names"></param>
        public void SetStereotype(string[] names)
        {
            // Sets the field directly and drops the cached friend name: no rendering reset, no
            // notification, and null is kept as null instead of becoming an empty array.
            m_names = names;
            m_friendName = null;
        }
        /// <summary>
        /// 设置渲染文本为空
        /// </summary>
        public void SetFormattedTextIsNull()
        {
            // Drops both rendered-text caches so the next read of FormattedText or FormattedTexts
            // rebuilds them; the friend name cache is kept.
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 是否为空
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Counts as empty when there are no names or when the style hides the stereotype, even
            // if names exist.
            return (Names == null || Names.Length == 0) || (VisibleStyle == StereotypeVisibleStyle.DoNotDisplay);
        }
        /// <summary>
        /// 获取渲染长度
        /// </summary>
        /// <returns></returns>
        public Size GetSize()
        {
            // A size is reported only for the TextOnly, ShapeImageAndText and zero-valued styles.
            // Each dimension is truncated and increased by 1, so 42.6 by 15.2 gives 43 by 16;
            // every other case returns EmptySize.
            if (FormattedText != null &&(VisibleStyle == StereotypeVisibleStyle.TextOnly || VisibleStyle == default(StereotypeVisibleStyle) || VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText))
                return new Size((int)FormattedText.Width + 1, (int)FormattedText.Height + 1);
            else
                return ExtendClass.EmptySize;
        }
        /// <summary>
        /// 字体变化
        /// </summary>
        /// <param name="fontName"></param>
        public void FontNameChanged(string fontName)
        {
            // Each font-change callback clears both rendered-text caches so the next read uses the
            // new font; the friend name is left alone because it does not depend on the font.
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 大小变化
        /// </summary>
        /// <param name="fontSize"></param>
        public void FontSizeChanged(double fontSize)
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 风格变化
        /// </summary>
        /// <param name="fontStyle"></param>
        public void FontStyleChanged(FontStyle fontStyle)
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 下划线变化
        /// </summary>
        /// <param name="isUnderline"></param>
        public void FontUnderlineChanged(bool isUnderline)
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 粗体变化
        /// </summary>
        /// <param name="isBold"></param>
        public void FontBoldChanged(bool isBold)
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 斜体变化
        /// </summary>
        /// <param name="isItalic"></param>
        public void FontItalicChanged(bool isItalic)
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
        /// <summary>
        /// 颜色变化
        /// </summary>
        public void FontColorChanged()
        {
            m_formattedText = null;
            m_formattedTexts = null;
        }
    }
}
