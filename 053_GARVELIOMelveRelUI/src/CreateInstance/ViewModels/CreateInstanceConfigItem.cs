using System.Collections.Generic;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.CreateInstance.ViewModels
{
    /// <summary>
    /// 创建实例时一个所选部件的配置：模型数据、类型、上级节点及要写入的属性值
    /// </summary>
    public class CreateInstanceConfigItem
    {
        /// <summary>
        /// 部件树节点对应的模型数据
        /// </summary>
        public DataItem ModelData { get; set; }

        /// <summary>
        /// 部件类型（类）的 Id
        /// </summary>
        public string ClassId { get; set; }

        /// <summary>
        /// 部件树节点的 DataId
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 上级节点的 DataId
        /// </summary>
        public string PEntityId { get; set; } = string.Empty;

        /// <summary>
        /// 名称是否经手工修改
        /// </summary>
        public bool IsModifyName { get; set; }

        /// <summary>
        /// 属性名到属性值
        /// </summary>
        public Dictionary<string, string> PropertyValueDic { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 各子节点自定义的名称、值
        /// </summary>
        public List<PropertyCustomValueEntity> PropertyValueDicList { get; set; } = new List<PropertyCustomValueEntity>();
    }

    /// <summary>
    /// 一个节点自定义的名称、值、类型
    /// </summary>
    public class PropertyCustomValueEntity
    {
        public string EntityDataId { get; set; }

        public string NameVal { get; set; }

        public string ValueVal { get; set; }

        public string TypeVal { get; set; }
    }
}
