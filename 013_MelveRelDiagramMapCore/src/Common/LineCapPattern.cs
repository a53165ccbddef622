/*
 * Describes the end cap of a line: a cap type, a fill flag, and a width and height that default to
 * 12, bound to the owning line. Clone copies these into a new pattern with the same owner.
 * WriteValueTo and ReadValueFrom store them as strings under the keys isFill, width, height and
 * capType, with the cap type as its integer value.
 */
using MelveRel.DiagramMap.Core.Interface;


using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;

using SkiaSharp;

namespace MelveRel.DiagramMap.Core.Common
{
    public class LineCapPattern : IReadWriteEntity , IOwnerElement
    {
        IElement m_owner = null;
        public IElement Owner
        {  
            get{ return m_owner; }
            // Only code in this assembly can rebind the owner.
            internal set{ m_owner = value; }
        }

        public bool IsFill { get; set; } = false;

        private int m_width = 12;
        private int m_height = 12;
        private LineCapType m_capType = LineCapType.None;

        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                if (m_width != value)
                {
                    m_width = value;
                }
            }
        }


        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                if (m_height != value)
                {
                    m_height = value;
                }
            }
        }

        /// <summary>
        /// 箭头类型
        /// </summary>
        public LineCapType CapType
        {
            get
            {
                return m_capType;
            }
            set
            {
                if (m_capType != value)
                    m_capType = value;
            }
        }

        public LineCapPattern(ILine owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public LineCapPattern Clone()
        {
            // The owner is cast back to ILine for the constructor, so it must still be a line or
            // the cast throws.
            LineCapPattern cap = new LineCapPattern((ILine)m_owner);

            cap.IsFill = IsFill;
            cap.Width = Width;
            cap.Height = Height;
            cap.CapType = CapType;

            return cap;
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            CommonFun.ReadValueFrom(entities , "isFill" ,
                (EntityDefinition ed)=>{
                    bool r = false;
                    bool.TryParse(ed.Value , out r );
                    IsFill = r;
                } ,
                !isTemplate);
            
            CommonFun.ReadValueFrom(entities , "width" ,
                (EntityDefinition ed)=>{
                    int r = 10;
                    // Although r starts at 10, int.TryParse sets it to 0 on failure, so unreadable
                    // width or height text is stored as 0. Values go to the fields directly, not
                    // through the setters.
                    int.TryParse(ed.Value , out r );
                    m_width = r;
                } , 
                !isTemplate);
        
            CommonFun.ReadValueFrom(entities , "height" , 
                (EntityDefinition ed)=>{
                    int r = 10;
                    int.TryParse(ed.Value , out r );
                    m_height = r;
                } ,
                !isTemplate);

            CommonFun.ReadValueFrom(entities , "capType" ,
                (EntityDefinition ed)=>{
                    int r = 0;
                    // Any parsed integer is cast to LineCapType; unparsable text gives 0.
                    int.TryParse(ed.Value , out r );
                    CapType = (LineCapType)r;
                } , 
                !isTemplate);
        }

        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add( new EntityDefinition("isFill",IsFill.ToString()));
            entities.Add( new EntityDefinition("width",m_width.ToString()));
            entities.Add( new EntityDefinition("height",m_height.ToString()));
            entities.Add( new EntityDefinition("capType",((int)CapType).ToString()));
        }
    }
}
