/*
 * Defines two plain data types for the diagram map. ElementType holds a category, display name,
 * type ID and an optional runtime Type, and writes them to or reads them back from an
 * EntityDefinition collection by fixed keys. RayLine is a start and end point tagged with a border
 * number, plus a settable crossing point, with value-based equality and a shared Empty instance
 * whose border number is -1.
 */
using System;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
namespace MelveRel.DiagramMap.Core.Common {

    public class ElementType : Interface.IReadWriteEntity {

        #region 属性

        /// <summary>
        /// 分类
        /// </summary>
        public string Category {
            get; private set;
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name {
            get; private set;
        }

        /// <summary>
        /// 唯一TypeID
        /// </summary>
        public string TypeID {
            get; private set;
        }

        /// <summary>
        /// 类型
        /// </summary>
        public Type? Type {
            get; private set;
        }

        #endregion 属性

        #region 构造函数

        public ElementType( string category, string name, string typeID, Type? type ) {
            Category = category;
            Name = name;
            TypeID = typeID;
            Type = type;
        }

        #endregion 构造函数

        #region 公共方法

        public override string ToString( ) {
            return this.Name;
        }

        #endregion 公共方法

        #region IReadWriteEntity

        /// <summary>
        /// The key "type" is written only when Type is non-null, so ReadValueFrom may find no entry
        /// for it.
        /// </summary>
        public void WriteValueTo( EntityDefinition.Collection entities, bool isTemplate = false ) {
            entities.Add( new EntityDefinition( "category", this.Category ) );
            entities.Add( new EntityDefinition( "name", this.Name ) );
            entities.Add( new EntityDefinition( "typeID", this.TypeID ) );

            if ( this.Type != null )
                entities.Add( new EntityDefinition( "type", this.Type.ToString( ) ) );
        }

        /// <summary>
        /// Each key is read through CommonFun.ReadValueFrom, and the final argument is true only
        /// when isTemplate is false.
        /// </summary>
        public void ReadValueFrom( EntityDefinition.Collection entities, bool isTemplate = false ) {
            CommonFun.ReadValueFrom( entities, "category",
                ( ed ) => { Category = ed.Value; },
                isTemplate == false );

            CommonFun.ReadValueFrom( entities, "name",
                ( ed ) => { Name = ed.Value; },
                isTemplate == false );

            CommonFun.ReadValueFrom( entities, "typeID",
                ( ed ) => TypeID = ed.Value,
                isTemplate == false );

            CommonFun.ReadValueFrom( entities, "type",
                ( ed ) => {
                    // Type.ToString() gives the namespace-qualified name without the assembly, so
                    // Type.GetType alone can fail for types outside the calling assembly and core
                    // library; the loop below then tries every loaded assembly in turn.
                    var type =Type.GetType( ed.Value);
                    if ( type == null )
                        foreach ( var asm in AppDomain.CurrentDomain.GetAssemblies( ) ) {
                            type = asm.GetType( ed.Value );
                            if ( type != null )
                                break;
                        }
                    // If no assembly resolves the name, Type keeps its previous value instead of
                    // being cleared.
                    if ( type != null )
                        Type = type;
                },
                isTemplate == false );
        }

        #endregion IReadWriteEntity
    }


    public class RayLine {
        public Point StartPoint {
            get; set;
        }

        public Point EndPoint {
            get; set;
        }

        /// <summary>
        /// 射线方向
        /// </summary>
        public int BorderNo {
            get; private set;
        }

        /// <summary>
        /// 交点
        /// </summary>
        public Point CrossPt {
            get;  set;
        }

        public RayLine( int borderNo, Point startPt, Point endPt ) {
            this.BorderNo = borderNo;
            this.StartPoint = startPt;
            this.EndPoint = endPt;
        }

        public override string ToString( ) {
            switch ( BorderNo ) {
                case 0:
                    return "上";

                case 1:
                    return "右";

                case 2:
                    return "下";

                case 3:
                    return "左";

                default:
                    var str = base.ToString( );
                    return String.IsNullOrEmpty( str ) ? "" : str;
            }
        }

        public override bool Equals( object? obj ) {
            var temp = obj as RayLine;
            if ( temp != null ) {
                // Points compare by their X and Y values, and CrossPt is not part of equality, so
                // two rays with different crossing points can still be equal.
                return this.BorderNo == temp.BorderNo &&
                    this.StartPoint == temp.StartPoint &&
                    this.EndPoint == temp.EndPoint;
            }
            return false;
        }

        public override int GetHashCode( ) {
            return base.GetHashCode( );
        }


        /// <summary>
        /// Border number -1 matches no direction case, so ToString on Empty uses the default
        /// branch.
        /// </summary>
        public static RayLine Empty = new RayLine( -1, ExtendClass.EmptyPoint, ExtendClass.EmptyPoint );

    }
}
