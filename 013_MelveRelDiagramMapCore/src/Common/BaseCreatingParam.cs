using System;
using System.Collections.Generic;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// script的字段信息
    /// </summary>
    public class BaseCreatingParam
    {
        /// <summary>
        /// script ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 业务层ID
        /// </summary>
        public string BusinessID { get; set; }

        /// <summary>
        /// script Name
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// script Text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public string TypeID { get; set; }

        /// <summary>
        /// BaseTypeID
        /// </summary>
        public string BaseTypeID { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// 额外的信息
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 命令ID
        /// </summary>
        public string CmdID { get; set; }

        /// <summary>
        /// 初始化属性
        /// </summary>
        private Dictionary<string, object> m_initProperty;

        /// <summary>
        /// 初始化属性
        /// </summary>
        public Dictionary<string, object> InitProperty
        {
            get
            {
                // Created lazily on read. Setting null makes the next read return a new, empty
                // dictionary.
                if (m_initProperty == null) m_initProperty = new Dictionary<string, object>();
                return m_initProperty;
            }
            set { m_initProperty = value; }
        }

        /// <summary>
        /// 获取或设置通知业务层标识
        /// </summary>
        public bool TriggerBusiness { get; set; } = true;

        /// <summary>
        /// 获取或设置是否生成创建参数标识
        /// </summary>
        public bool GenCreatingParam { get; set; } = true;

        /// <summary>
        /// 主文本标识
        /// </summary>
        public string MainTextID { get; set; } = "";

        /// <summary>
        /// ctor
        /// </summary>
        public BaseCreatingParam()
        { }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="id">script ID</param>
        /// <param name="name">script 名称</param>
        /// <param name="text">script 文本内容</param>
        /// <param name="type">script 类型</param>
        public BaseCreatingParam(string id, string name, string text, Type type)
        {
            // This overload sets Type and leaves TypeID and BaseTypeID null.
            this.ID = id;
            this.Name = name;
            this.Text = text;
            this.Type = type;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="id">script ID</param>
        /// <param name="name">script 名称</param>
        /// <param name="text">script 文本内容</param>
        /// <param name="typeID">script 类型名称</param>
        public BaseCreatingParam(string id, string name, string text, string typeID)
        {
            // This overload sets TypeID and leaves Type and BaseTypeID null.
            this.ID = id;
            this.Name = name;
            this.Text = text;
            this.TypeID = typeID;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="id">script ID</param>
        /// <param name="name">script 名称</param>
        /// <param name="text">script 文本内容</param>
        /// <param name="typeID">script 类型名称</param>
        /// <param name="baseTypeID">基础类型名称</param>
        public BaseCreatingParam(string id, string name, string text, string typeID, string baseTypeID)
        {
            // Sets both type names, but Type stays null.
            this.ID = id;
            this.Name = name;
            this.Text = text;
            this.TypeID = typeID;
            this.BaseTypeID = baseTypeID;
        }
    }
}
