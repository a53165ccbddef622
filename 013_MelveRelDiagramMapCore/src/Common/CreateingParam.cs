namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形创建参数
    /// </summary>
    public class CreateingParam
    {
        /// <summary>
        /// 获取或设置通知业务层标识
        /// </summary>
        public bool TriggerBusiness { get; set; } = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="typeID">图形类型名</param>
        /// <param name="baseTypeID">基础类型名</param>
        public CreateingParam(string typeID, string baseTypeID) : this(typeID, baseTypeID, null, null)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="typeID">图形类型名</param>
        /// <param name="baseTypeID">基础类型名称</param>
        /// <param name="name">名称</param>
        /// <param name="text">文本内容</param>
        public CreateingParam(string typeID, string baseTypeID, string name, string text)
        {
            // These values can be set only here. Clone is the only other place that copies them.
            this.TypeID = typeID;
            this.BaseTypeID = baseTypeID;
            this.Name = name;
            this.Text = text;
        }



        /// <summary>
        /// 图形类型名
        /// </summary>
        public string TypeID { get; private set; }

        /// <summary>
        /// 基础类型名
        /// </summary>
        public string BaseTypeID { get; private set; }

        /// <summary>
        /// 图形名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 图形文本内容
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 连线是否是特殊连接(连线至本身)
        /// </summary>
        public bool IsSpecialLine { get; set; }

        /// <summary>
        /// 克隆方法
        /// </summary>
        /// <returns></returns>
        public CreateingParam Clone()
        {
            // Copies all six values, so a new property added to this class must also be added
            // here.
            CreateingParam param = new CreateingParam(this.TypeID, this.BaseTypeID, this.Name, this.Text);
            param.TriggerBusiness = this.TriggerBusiness;
            param.IsSpecialLine = this.IsSpecialLine;
            return param;
        }
    }
}
