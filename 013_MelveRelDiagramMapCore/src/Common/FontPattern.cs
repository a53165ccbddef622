/*
 * Holds the font settings of a diagram element and caches a brush and pen built from them. Setters
 * act only on a real change. Size is clamped to 5–72, colour and legend changes drop the cached
 * brush and pen, and most changes are reported to the optional IFontPropertyNotify. WriteValueTo
 * and ReadValueFrom persist the settings as named EntityDefinition entries. Reading assigns fields
 * directly, without clamping or notifications. Clone copies the settings into a new instance
 * sharing the owner and notifier.
 */
using MelveRel.DiagramMap.Core.Interface;
using DynamicData;

using System;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;

using SkiaSharp;

using SVG = Svg.Skia;
using Svg.Model;
using Svg.Model.Drawables;
using Svg.Model.Drawables.Elements;

using Svg.Skia;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 字体样式
    /// </summary>
    public class FontPattern : IReadWriteEntity, IDisposable, IOwnerElement
    {
        string m_fontName = "Microsoft YaHei UI";
        float m_fontSize = 11;
        Color m_fontColor = ConstantDefine.FONT_COLOR;
        FontStyle m_fontStyle = new FontStyle();

        /// <summary>
        /// Built lazily by FontBrush and Pen, and set back to null by DisposeBrush so the next get
        /// rebuilds them from current colours.
        /// </summary>
        Brush  m_fontBrush = null;
        Pen m_pen = null;

        Color m_legendFontColor = ConstantDefine.FONT_COLOR;

        /// <summary>
        /// When true, FontBrush uses m_legendFontColor instead of m_fontColor.
        /// </summary>
        bool m_usingLegend = false;

        bool m_isUnderline = false;
        bool m_isBold = false;
        IFontPropertyNotify m_childOwner = null;
        IElement m_owner = null;


        public bool UsingLegend
        {
            get
            {
                return m_usingLegend;
            }
            set
            {
                if( m_usingLegend != value )
                {
                    m_usingLegend = value;
                    // The brush colour depends on this flag, so the cache is dropped.
                    DisposeBrush();
                }
            }
        }

        #region IOwnerElement
        public IElement Owner
        {  
            get
            {
                return m_owner;
            }
        }
        #endregion



        /// <summary>
        /// childOwner is optional; when it is null, setters skip notifications.
        /// </summary>
        public FontPattern( IElement owner , IFontPropertyNotify childOwner = null )
        {
            m_childOwner = childOwner;
            m_owner = owner;
        }

        public string FontName
        {
            get
            {
                return m_fontName;
            }
            set
            {
                if( m_fontName != value )
                {
                    m_fontName = value;

                    ResetOrgFont();

                    if( m_childOwner != null )
                        m_childOwner.FontNameChanged(m_fontName);
                }
            }
        }

        public Color FontColor
        {
            get
            {
                return m_fontColor;
            }
            set
            {
                if( m_fontColor != value )
                {
                    m_fontColor = value;

                    DisposeBrush();

                    if( m_childOwner != null )
                        m_childOwner.FontColorChanged();
                }
            }
        }


        public Color LegendFontColor
        {
            get
            {
                return m_legendFontColor;
            }
            set
            {
                if( m_legendFontColor != value )
                {
                    m_legendFontColor = value;
                    DisposeBrush();
                }
            }
        }



        public float FontSize
        {
            get
            {
                return m_fontSize;
            }
            set
            {
                if( m_fontSize != value )
                {
                    m_fontSize = value;

                    // Clamped after assignment: 3 becomes 5 and 90 becomes 72, and the notifier
                    // receives the clamped value.
                    if( m_fontSize < 5 )
                        m_fontSize = 5;

                    if( m_fontSize > 72 )
                        m_fontSize = 72;

                    ResetOrgFont();

                    if( m_childOwner != null )
                        m_childOwner.FontSizeChanged(m_fontSize);
                }
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return m_fontStyle;
            }
            set
            {
                if( m_fontStyle != value )
                {
                    m_fontStyle = value;

                    ResetOrgFont();

                    // Any style other than Normal, oblique included, is reported as italic.
                    if( m_childOwner != null )
                        m_childOwner.FontItalicChanged(m_fontStyle != 0);
                }
            }
        }



        public bool IsUnderline
        {
            get
            {
                return m_isUnderline;
            }
            set
            {
                if( m_isUnderline != value )
                {
                    // Underline and bold leave the cached brush and pen untouched.
                    m_isUnderline = value;

                    if( m_childOwner != null )
                        m_childOwner.FontUnderlineChanged(m_isUnderline);
                }
            }
        }


        public bool IsBold
        {
            get
            {
                return m_isBold;
            }
            set
            {
                if( m_isBold != value )
                {
                    m_isBold = value;

                    if( m_childOwner != null )
                        m_childOwner.FontBoldChanged(m_isBold);
                }
            }
        }


        public Brush FontBrush
        {
            get
            {
                if( m_fontBrush == null )
                {
                    // Uses the legend colour when UsingLegend is set, else FontColor, at full
                    // opacity.
                    m_fontBrush = new SolidColorBrush( UsingLegend ? m_legendFontColor : FontColor , 1);
                }

                return m_fontBrush;
            }
        }



        public Pen Pen
        {
            get
            {
                // The pen follows FontColor even when the legend colour is in use, with thickness
                // 1.
                if( m_pen == null )
                    m_pen = new Pen(FontColor.ToUInt32() , 1);

                return m_pen;
            }
        }



        void ResetOrgFont()
        {
        }

        void DisposeBrush()
        {
            if( m_fontBrush != null )
            {
                m_fontBrush = null;
            }

            if( m_pen != null )
                m_pen = null;
        }


        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public FontPattern Clone()
        {
            // The copy shares owner and notifier. Its setters start from the defaults, so copying
            // a value that differs from a default fires the matching notification on that shared
            // notifier.
            FontPattern fp = new FontPattern(m_owner , m_childOwner);

            fp.FontName = this.FontName;
            fp.FontColor = this.FontColor;
            fp.FontSize = this.FontSize;
            fp.FontStyle = this.FontStyle;
            fp.IsUnderline = this.IsUnderline;
            fp.IsBold = this.IsBold;

            // Legend settings go straight into the fields, bypassing the setters.
            fp.m_usingLegend = m_usingLegend;
            fp.m_legendFontColor = m_legendFontColor;

            return fp;
        }

        public void WriteValueTo(EntityDefinition.Collection entities , bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("fontName", m_fontName));
            // Colours are stored as the decimal form of ToUInt32, which packs alpha together with
            // RGB.
            entities.Add(new EntityDefinition("fontColor" , m_fontColor.ToUInt32().ToString()));
            
            entities.Add(new EntityDefinition("fontSize" , m_fontSize.ToString()));
            entities.Add(new EntityDefinition("fontStyle" , ((int)m_fontStyle).ToString()));

            entities.Add(new EntityDefinition("underline" , IsUnderline.ToString()));
            entities.Add(new EntityDefinition("bold" , IsBold.ToString()));

            // Legend entries are written only while UsingLegend is true.
            if( UsingLegend )
            {
                entities.Add(new EntityDefinition("UsingLegend" , m_usingLegend.ToString()));

                entities.Add(new EntityDefinition("legdColor" , m_legendFontColor.ToUInt32().ToString()));
            }

        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // The cache is cleared first because the fields below are assigned directly, bypassing
            // the setters that would otherwise clear it.
            Dispose();
            DisposeBrush();

            // Each entry goes through CommonFun.ReadValueFrom with its key and !isTemplate; no
            // setter runs, so nothing is clamped or reported to the notifier.
            CommonFun.ReadValueFrom(entities , "fontName" , 
                (EntityDefinition ed)=>{
                    m_fontName = ed.Value;
                } ,
                !isTemplate);

            CommonFun.ReadValueFrom(entities , "fontColor" ,
                (EntityDefinition ed)=>{
                    m_fontColor = CommonFun.ColorConverter(ed.Value , m_fontColor);
                } ,
                !isTemplate);
                
            CommonFun.ReadValueFrom(entities, "fontSize" ,
                (EntityDefinition ed)=>{
                    float r = 0;
                    // A failed parse leaves r at 0, and with the setter bypassed the 5–72 clamp
                    // does not apply.
                    float.TryParse(ed.Value , out r );
                    m_fontSize = r;
                } , 
                !isTemplate);

            CommonFun.ReadValueFrom(entities, "fontStyle" , 
                (EntityDefinition ed)=>{
                    int r = 0;
                    int.TryParse(ed.Value , out r );
                    m_fontStyle = (FontStyle)r;
                },
                !isTemplate);
            
            CommonFun.ReadValueFrom(entities, "underline" , 
                (EntityDefinition ed)=>{
                    bool r = false;
                    // Underline, bold and the legend flag change only when the text parses as a
                    // bool; otherwise they keep their current value.
                    if( bool.TryParse(ed.Value , out r ) )
                        m_isUnderline = r;
                } , 
                !isTemplate);

            CommonFun.ReadValueFrom(entities, "bold" , 
                (EntityDefinition ed)=>{
                    bool r = false;
                    if( bool.TryParse(ed.Value , out r ) )
                        m_isBold = r;
                } , 
                !isTemplate);

            //判断是否 加载图例
            CommonFun.ReadValueFrom(entities, "UsingLegend" , 
                (EntityDefinition ed)=>{
                    bool r = false;
                    if( bool.TryParse(ed.Value , out r ) )
                        m_usingLegend = r;
                } , 
                !isTemplate);

            CommonFun.ReadValueFrom(entities , "legdColor" ,
                (EntityDefinition ed)=>{
                    m_legendFontColor = CommonFun.ColorConverter(ed.Value , m_legendFontColor);
                } ,
                !isTemplate);
                
        }

        public void SetOwner(IElement owner)
        {
            m_owner = owner;
        }

        public void Dispose()
        {
            ResetOrgFont();
        }
    }
}
