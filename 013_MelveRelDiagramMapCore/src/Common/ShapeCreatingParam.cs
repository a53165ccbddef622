using System;
using MelveRel.DiagramMap.Core;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形创建参数
    /// </summary>
    public class ShapeCreatingParam : BaseCreatingParam
    {
        /// <summary>
        /// 附着图形ID
        /// </summary>
        public string AttachID { get; set; }

        /// <summary>
        /// 附着图形ID2
        /// </summary>
        public string AttachIDSec { get; set; }

        /// <summary>
        /// 附着中心坐标
        /// </summary>
        public Point CenterPt { get; set; }

        /// <summary>
        /// 图形坐标
        /// </summary>
        public Point[] Points
        {
            get
            {
                // A null value is stored as given, but it reads back as an empty array.
                if (m_ps == null) m_ps = new Point[] { };
                return m_ps;
            }
            set { m_ps = value; }
        }
        /// <summary>
        /// 大小
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// 坐标点
        /// </summary>
        private Point[] m_ps = new Point[] { };

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ShapeCreatingParam()
        {

        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型ID</param>
        /// <param name="centerPt">图形中心点坐标</param>
        public ShapeCreatingParam(string id, string name, string text, string typeID, Point centerPt): this(id, name, text, typeID, string.Empty, centerPt)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="type">图形类型</param>
        /// <param name="centerPt">图形中心点坐标</param>
        public ShapeCreatingParam(string id, string name, string text, Type type, Point centerPt) : base(id, name, text, type)
        {
            // The Type overload leaves TypeID and BaseTypeID null.
            this.CenterPt = centerPt;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="baseTypeID">基础类型名称</param>
        /// <param name="centerPt">图形中心点坐标</param>
        public ShapeCreatingParam(string id, string name, string text, string typeID, string baseTypeID, Point centerPt) : base(id, name, text, typeID, baseTypeID)
        {
            // The overload without a base type passes string.Empty here, not null.
            this.CenterPt = centerPt;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="ps">坐标信息</param>
        public ShapeCreatingParam(string id, string name, string text, string typeID, Point[] ps) : base(id, name, text, typeID)
        {
            // Stored without a check. A null ps reads back as an empty array through Points.
            this.m_ps = ps;
        }
    }
}
