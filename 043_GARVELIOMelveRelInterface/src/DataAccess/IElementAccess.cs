using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Interface.DataAccess
{
    /// <summary>
    /// Queries for diagram elements.
    /// </summary>
    public interface IElementAccess
    {
        /// <summary>
        /// 根据业务数据ID获取图形业务元素集合
        /// 只返回已经展开的元素
        /// </summary>
        /// <param name="dataItemId">业务数据ID</param>
        /// <returns>图形业务元素集合</returns>
        List<ElementItem> GetAllElementItems(string dataItemId);

        /// <summary>
        /// 获取主体图形元素
        /// </summary>
        /// <param name="dataItemId">业务数据ID</param>
        /// <returns>图形业务元素集合</returns>
        List<ElementItem> GetMainElementItems(string dataItemId);

        /// <summary>
        /// 获取连接线的源端或者尾端对象
        /// </summary>
        /// <param name="line">连接线对象</param>
        /// <param name="isSource">是否为源端元素，默认为True，否则为目标端元素</param>
        /// <returns>连接线对象</returns>
        ElementItem GetEndElementByLine(ElementItem line, bool isSource = true);

        /// <summary>
        /// 获取文字类型元素集合
        /// </summary>
        /// <param name="dataItemId">业务数据ID</param>
        /// <returns>图形业务元素集合</returns>
        List<ElementItem> GetTextElementItems(string dataItemId);

        /// <summary>
        /// 特定类型图形元素集合
        /// </summary>
        /// <param name="dataItemId">业务数据ID</param>
        List<ElementItem> GetSpecialElementItems(string dataItemId);

        /// <summary>
        /// 获取附着类型的元素集合
        /// </summary>
        /// <param name="element">当前元素</param>
        /// <param name="isText">是否只获取文字类型的附着元素，默认false</param>
        /// <returns>附着地图元素的集合</returns>
        List<ElementItem> GetAdhereElementItems(ElementItem element, bool isText = false);

        /// <summary>
        /// 获取地图所有的线
        /// </summary>
        /// <param name="direction">0 源端连接  1 尾端连接  2 （不分方向）源端或尾端都链接的线</param>
        List<ElementItem> GetAllLineByElement(ElementItem element, int direction = 2);
    }
}
