/*
 * Contract for looking up, by data item id, both the diagrams an element belongs to and the
 * diagrams it owns, each as a MapSetModel list.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Interface.DataAccess
{
    public interface IMapSetAccess
    {
        /// <summary>
        /// 通过元素获取直接或间接隶属的图
        /// </summary>
        List<MapSetModel> GetBelongDiagram(string dataItemId);

        /// <summary>
        /// 通过元素获取直接或间接隶属的图
        /// </summary>
        List<MapSetModel> GetOwnedDiagrams(string dataItemId);
    }
}
