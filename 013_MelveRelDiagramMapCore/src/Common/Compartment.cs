/*
 * Describes one compartment of a diagram element: its name, type, visibility flags, property
 * items, font and layout rectangle. It can be cloned, written to and read back from an
 * EntityDefinition collection, and measured by building Avalonia FormattedText from its name. The
 * nested Collection is the owner-bound list. Each inserted compartment gets the collection's
 * BaseMetaClass as Owner and is registered with it through AddCompartment. After every insert of
 * another type, the first compartment of TypeID 262145 is moved back to the end of the list.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 组合
    /// </summary>
    public class Compartment : IReadWriteEntity, IOwnerElement
    {
        #region 属性成员

        /// <summary>
        /// 大类
        /// </summary>
        private IElement m_owner = null;
        /// <summary>
        /// 大类
        /// </summary>
        public IElement Owner
        {
            get
            {
                // When no owner has been assigned, a default BaseMetaClass is created on first
                // access, so this getter never returns null.
                if ( m_owner == null ) m_owner = new BaseMetaClass();
                return m_owner;
            }
            private set
            {
                m_owner = value;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 类型
        /// </summary>
        public int TypeID { get; set; }

        /// <summary>
        /// 字体的格式
        /// </summary>
        public FontPattern FontPattern { get; set; }

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool Visible { get; set; } = true;
        /// <summary>
        /// 属性
        /// </summary>
        private PropertyItem.Collection m_items = null;
        /// <summary>
        /// 属性
        /// </summary>
        public PropertyItem.Collection Items
        {
            get
            {
                // Created on first access, so callers can add to Items without a null check.
                if ( m_items == null ) m_items = new PropertyItem.Collection();
                return m_items;
            }
        }
        /// <summary>
        /// 是否显示名称
        /// </summary>
        public bool VisibleName { get; set; } = true;
        /// <summary>
        /// 是否是结构面板
        /// </summary>
        public bool IsStructpartment
        {
            get
            {
                // This is the same TypeID test the nested Collection uses to keep such a
                // compartment at the end of the list.
                return TypeID == 262145;
            }
        }

        /// <summary>
        /// 排序后的ID
        /// </summary>
        internal string[] SortedBusinessIDs
        {
            get; set;
        }
        /// <summary>
        /// 上浮高度
        /// </summary>
        public int ToTop { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public Rect Rect { get; set; }

        public Rect BigRect { get; set; }

        public string PropertyName { get; set; } = "Compartment";
        #endregion

        public Compartment( string name, int typeID )
        {
            Name = name;
            TypeID = typeID;
        }
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The copy gets Name, TypeID, flags, sorted IDs, PropertyName, ToTop and Rect. Items,
        /// BigRect and Owner are not carried over, so the clone lazily creates its own empty items
        /// and default owner.
        /// </summary>
        public Compartment Clone()
        {
            Compartment compartment = new Compartment( Name, TypeID );
            compartment.Visible = Visible;
            compartment.VisibleName = VisibleName;
            if ( SortedBusinessIDs != null )
            {
                // The array is copied so that reordering one compartment's IDs does not affect the
                // other.
                compartment.SortedBusinessIDs = (string[])SortedBusinessIDs.Clone();
            }
            compartment.PropertyName = PropertyName;
            compartment.ToTop = ToTop;
            compartment.Rect = Rect;
            if ( FontPattern != null )
            {
                compartment.FontPattern = FontPattern.Clone();
                // The cloned font pattern is detached from the source's owner so the two
                // compartments do not share it.
                compartment.FontPattern.SetOwner( null );
            }
            return compartment;
        }
        /// <summary>
        /// 写实体值
        /// </summary>
        /// <param name="entities"></param>
        public void WriteValueTo( EntityDefinition.Collection entities, bool isTemplate = false )
        {
            entities.Add( new EntityDefinition( "name", Name ) );
            entities.Add( new EntityDefinition( "typeID", TypeID.ToString() ) );
            entities.Add( new EntityDefinition( "visible", Visible.ToString() ) );
            entities.Add( new EntityDefinition( "visName", VisibleName.ToString() ) );
            // This checks m_owner rather than Owner so that writing does not create a default
            // BaseMetaClass. A FontPattern is made only when a real owner exists.
            if ( FontPattern == null && m_owner != null ) FontPattern = new FontPattern( m_owner, null );
            if ( FontPattern != null ) FontPattern.WriteValueTo( entities, isTemplate );
            // Each property is written as an "item" child nested under a single "items" entry.
            // Nothing is added when the list is empty.
            if ( Items.Count > 0 )
            {
                EntityDefinition items = new EntityDefinition( "items", "items" );
                entities.Add( items );
                foreach ( PropertyItem pi in Items )
                {
                    EntityDefinition item = new EntityDefinition( "item", "item" );
                    items.Entities.Add( item );
                    pi.WriteValueTo( item.Entities, isTemplate );
                }
            }
            // ToTop and Rect are written only when they differ from their defaults, so a missing
            // key on read leaves the current value as it is.
            if ( ToTop != 0 ) entities.Add( new EntityDefinition( "toTop", ToTop.ToString() ) );
            // Serialized as "X,Y,Width,Height" using each double's default ToString. For example,
            // a Rect of 10,20,30,40 becomes "10,20,30,40".
            if ( Rect != ExtendClass.EmptyRect ) entities.Add( new EntityDefinition( "rect", Rect.X.ToString() + "," + Rect.Y.ToString() + "," + Rect.Width.ToString() + "," + Rect.Height.ToString() ) );
        }

        public void ReadValueFrom( EntityDefinition.Collection entities, bool isTemplate = false )
        {
            // The final argument is true for "name" and follows !isTemplate for every other key.
            CommonFun.ReadValueFrom( entities, "name", ed =>
            {
                Name = ed.Value;
            }, true );
            CommonFun.ReadValueFrom( entities, "typeID", ed =>
            {
                int typeID = 0;
                // On a parse failure TryParse sets typeID to 0, so an unreadable value yields
                // TypeID 0.
                int.TryParse( ed.Value, out typeID );
                TypeID = typeID;
            }, !isTemplate );
            CommonFun.ReadValueFrom( entities, "visible", ( ed ) =>
            {
                bool v = true;
                // bool.TryParse overwrites the initial true with false when the text does not
                // parse, so malformed input hides the compartment.
                bool.TryParse( ed.Value, out v );
                Visible = v;
            }, !isTemplate );
            CommonFun.ReadValueFrom( entities, "visName", ( ed ) =>
            {
                bool v = true;
                bool.TryParse( ed.Value, out v );
                VisibleName = v;
            }, !isTemplate );
            CommonFun.ReadValueFrom( entities, "toTop", ( ed ) =>
            {
                int v = 0;
                int.TryParse( ed.Value, out v );
                ToTop = v;
            }, !isTemplate );
            CommonFun.ReadValueFrom( entities, "rect", ( ed ) =>
            {
                // Only a value with exactly four comma-separated parts is applied; anything else
                // leaves Rect unchanged.
                string[] v = ed.Value.Split( ',' );
                if ( v.Length == 4 )
                {
                    int x = 0;
                    int y = 0;
                    int width = 0;
                    int height = 0;
                    // The parts are parsed as int, so a fractional value such as "10.5" fails and
                    // becomes 0. For example, "10.5,20,30,40" gives Rect(0,20,30,40).
                    int.TryParse( v[ 0 ], out x );
                    int.TryParse( v[ 1 ], out y );
                    int.TryParse( v[ 2 ], out width );
                    int.TryParse( v[ 3 ], out height );
                    Rect = new Rect( x, y, width, height );
                }
            }, !isTemplate );
        }
        /// <summary>
        /// 获取格式化的文字
        /// </summary>
        /// <param name="fontPattern"></param>
        /// <returns></returns>
        public FormattedText GetFormattedText( FontPattern fontPattern )
        {
            // The text is built once and cached. Later calls return it regardless of the
            // fontPattern passed or of later changes to Name.
            if ( m_formattedText == null )
            {
                // An empty Name leaves the cache null, so the method returns null and another
                // attempt is made on the next call.
                if ( string.IsNullOrEmpty( Name ) == false )
                {
                    Typeface tf = new Typeface( new FontFamily( fontPattern.FontName ), fontPattern.FontStyle, FontWeight.Normal, FontStretch.Normal );

                    m_formattedText = new FormattedText( Name, m_culture, FlowDirection.LeftToRight, tf, fontPattern.FontSize, fontPattern.FontBrush )
                    {
                        MaxTextWidth = double.PositiveInfinity,
                        MaxTextHeight = double.PositiveInfinity
                    };
                }
            }
            return m_formattedText;
        }

        private CultureInfo m_culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// 存储的Text
        /// </summary>
        private FormattedText m_formattedText = null;
        /// <summary>
        /// 获取宽度和高度
        /// </summary>
        /// <param name="fontPattern"></param>
        /// <returns></returns>
        public Size GetSize(FontPattern fontPattern)
        {
            FormattedText formattedText = GetFormattedText( fontPattern );
            // Each dimension is truncated and padded by one. For example, a text 42.7 wide and
            // 15.2 high gives Size(43, 16). A null text (empty Name) gives EmptySize.
            if ( formattedText != null ) return new Size( (int)formattedText.Width + 1,(int)formattedText.Height + 1 );
            else return ExtendClass.EmptySize;
        }
        /// <summary>
        /// 集合
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<Compartment>, IOwnerElement
        {
            /// <summary>
            /// 大类
            /// </summary>
            private BaseMetaClass m_owner = null;
            /// <summary>
            /// 大类
            /// </summary>
            public IElement Owner
            {
                get { return m_owner; }
            }

            public string PropertyName { get; set; } = "Compartments";

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="owner"></param>
            public Collection( BaseMetaClass owner )
            {
                m_owner = owner;
            }
            /// <summary>
            /// 批量添加
            /// </summary>
            /// <param name="metas"></param>
            public void AddRange( Compartment[] metas )
            {
                if ( metas.IsEmpty() == false )
                {
                    // Each element goes through Add and so through InsertItem, so ownership and
                    // the ordering rule apply per element.
                    foreach ( var v in metas ) Add( v );
                }
            }
            protected override void InsertItem( int index, Compartment item )
            {
                // Owner's setter is private to Compartment but reachable here because Collection
                // is nested inside it.
                item.Owner = m_owner;
                base.InsertItem( index, item );
                m_owner.AddCompartment( item );
                if ( item.TypeID != 262145 )
                {
                    // When a compartment of TypeID 262145 is present, it is taken out and re-added
                    // so it sits last. For example, [A, S] plus B becomes [A, S, B], then [A, B,
                    // S].
                    Compartment last = this.FirstOrDefault( s => s.TypeID == 262145 );
                    if ( last != null )
                    {
                        Remove( last );
                        // This Add re-enters InsertItem with S itself. Because S has TypeID
                        // 262145, that inner call skips this block, so the recursion stops after
                        // one level.
                        Add( last );
                        m_owner.AddCompartment( last );
                    }
                }
            }
        }
    }
}
