using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Models
{
    /// <summary>
    /// 关系图设定的组的属性信息类
    /// </summary>
    public class CustomToolbarGroup
    {
        /// <summary>
        /// 相应模板的Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 组名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 组初始是否展开
        /// </summary>
        public int IsOpen { get; set; }
        /// <summary>
        /// 组里的按钮集合
        /// </summary>
        public List<CustomToolbarButton> Buttons { get; set; }
    }

    /// <summary>
    /// 关系图设定的组里的按钮的属性信息类
    /// </summary>
    public class CustomToolbarButton: ViewModelBase
    {
        /// <summary>
        /// 按钮相关联的模板和重控制图中的建模类型（重控制图页面：Srl.SysMgt.Model）
        /// </summary>
        public string ButtonId { get; set; }
        /// <summary>
        /// 该按钮的目录关系、图表关系名称。例如：追溯目标探查、分配追溯探查。
        /// </summary>
        public string ButtonName { get; set; }
        /// <summary>
        /// 标识，是按钮还是组名
        /// 0是组名；1是按钮
        /// </summary>
        public bool IsGroup { get; set; }
        /// <summary>
        /// 对应的父节点的Id
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 对应的主元素类型的Id
        /// </summary>
        public string ElementType { get; set; }
    }
}
