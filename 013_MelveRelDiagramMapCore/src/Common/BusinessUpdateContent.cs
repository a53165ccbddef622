/*
 * Carries one business update to diagram elements: a numeric type and subtype that receivers
 * dispatch on, plus property items, a visibility flag for show/hide updates, or business IDs used
 * to order texts. BusinessCode holds the codes the diagram itself raises.
 */
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 业务对图元的一次更新：更新类型（数字编码，各图元按编码处理）、次级类型和属性项
    /// </summary>
    public class BusinessUpdateContent
    {
        public BusinessUpdateContent(int updateType, params PropertyItem[] items)
        {
            UpdateType = updateType;
            // The null check covers an explicit null argument; calling with no items gives an
            // empty params array, and Items starts empty either way.
            if (items != null) Items.AddRange(items);
        }

        public BusinessUpdateContent(int updateType, int updateSecType, params PropertyItem[] items)
            : this(updateType, items)
        {
            UpdateSecType = updateSecType;
        }

        /// <summary>
        /// This overload adds no property items, so Items stays empty and SortedBusinessIDs stays
        /// null.
        /// </summary>
        public BusinessUpdateContent(int updateType, int updateSecType, bool visible)
        {
            UpdateType = updateType;
            UpdateSecType = updateSecType;
            Visible = visible;
        }

        /// <summary>
        /// 更新类型
        /// </summary>
        public int UpdateType { get; set; }
        /// <summary>
        /// 次级更新类型
        /// </summary>
        public int UpdateSecType { get; set; }
        /// <summary>
        /// 显示或隐藏（用于显隐类的更新）
        /// </summary>
        public bool Visible { get; set; }
        /// <summary>
        /// 属性项
        /// </summary>
        public List<PropertyItem> Items { get; } = new List<PropertyItem>();
        /// <summary>
        /// 按业务顺序排好的业务对象ID，用于给文字排序
        /// </summary>
        public string[] SortedBusinessIDs { get; set; }
    }

    /// <summary>
    /// 图表自身发出的业务更新编码
    /// </summary>
    public static class BusinessCode
    {
        /// <summary>
        /// 在泛化线上创建泛化集名称文字
        /// </summary>
        public const int CreateGenSetMetaText = 33;
    }
}
