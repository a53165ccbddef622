using MelveRel.DiagramMap.Core;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 文本创建参数
    /// </summary>
    public class TextCreatingParam : BaseCreatingParam
    {   /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="baseTypeID">基础类型名称</param>
        public TextCreatingParam(string id, string name, string text, string typeID, string baseTypeID) : base(id, name, text, typeID, baseTypeID)
        {
        }
    }
}
