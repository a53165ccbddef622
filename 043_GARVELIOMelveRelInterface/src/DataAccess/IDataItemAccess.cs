using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.DataAccess
{
    /// <summary>
    /// Queries that read model items by id.
    /// </summary>
    public interface IDataItemAccess
    {
        /// <summary>
        /// 获取超链接
        /// </summary>
        /// <param name="dataItemId">业务数据ID</param>
        List<DataItem> GetHyperlinks(string dataItemId);

        /// <summary>
        /// 根据子元素SchemaId获取子元素列表
        /// </summary>
        /// <param name="dataItemId">父元素ID</param>
        /// <param name="schemaId">子元素SchemaId，支持泛侧化查询</param>
        /// <returns>返回子元素列表</returns>
        List<DataItem> GetChildDataBySchemaId(string dataItemId, string schemaId);

        /// <summary>
        /// 根据数据源ID获取所有与之关联的元素
        /// </summary>
        /// <param name="dataItemId">数据源ID</param>
        /// <returns>所有相关元素</returns>
        List<DataItem> GetAssociatedDataItemBySource(string dataItemId, 
            string dataRelationType = "", string refMark = "");

        /// <summary>
        /// 根据数据源ID获取所有与之关联的元素（当前元素是目标）
        /// </summary>
        /// <param name="dataItemId">数据源ID</param>
        /// <returns>所有相关元素</returns>
        List<DataItem> GetAssociatedDataItemByTarget(string dataItemId, string dataRelationType = "");

        /// <summary>
        /// 获取当前元素拥有的约束
        /// </summary>
        /// <param name="dataItemId">元素ID</param>
        /// <returns>约束集合</returns>
        List<DataItem> GetContraintsBy(string dataItemId);

        /// <summary>
        /// 根据给定的元素，获取与此元素SchemaId一致的，最近一个被删除的同名同类型的数据
        /// </summary>
        /// <param name="target">给定的元素</param>
        /// <returns>数据是否知道，如果有则返回之前被删除的数据，找不到则返回NULL</returns>
        DataItem GetRealDeletedDataItemBy(DataItem target);

        /// <summary>
        /// 通过同一命名空间下的slot查找同名定型器的slot集合
        /// </summary>
        /// <param name="slot">slot</param>
        /// <param name="classifier">定型器名称</param>
        /// <returns>同定型器名称的slot集合，包含自身</returns>
        List<DataItem> GetSlotsInSameClassiferBySlot(DataItem slot, out string classifier);

        /// <summary>
        /// 获取在某个状态下的所有internal类型转移
        /// </summary>
        /// <param name="state">State</param>
        /// <returns>在this状态下的所有internal类型转移</returns>
        List<DataItem> GetInternalTransitionsBy(DataItem state);

        /// <summary>
        /// 获取指定实例规格下的所有槽
        /// </summary>
        /// <param name="dataItem">InstanceSpe</param>
        /// <returns>某个实例规格下的所有槽</returns>
        List<DataItem> GetSlotsByInstanceSpe(DataItem dataItem);

        /// <summary>
        /// 根据一个数据的ID获取关联的值定义
        /// </summary>
        /// <param name="dataItemId">数据的ID</param>
        /// <returns>值定义</returns>
        DataItem GetValueSpecificationBy(string dataItemId);

        /// <summary>
        /// 根据一个数据的ID获取指定泛化关系的数据
        /// </summary>
        /// <param name="dataItemId">数据的ID</param>
        /// <param name="isSpecific">遍历范围是否为特化关系，True是</param>
        /// <param name="isFirstMetaClass">是否首先查找元类，如果是，第一次查找结果出来后将退出查找</param>
        /// <returns>查找结果</returns>
        List<DataItem> GetChildDataItemsByGeneralSchemaId(string dataItemId, string schemaId, bool isSpecific = false, bool isFirstMetaClass = false);

        /// <summary>
        /// 根据一个数据的ID获取指定泛化关系的数据（与其它关系的数据）。（支持泛化查询）
        /// 先根据baseDataId找到其它关系的源端id，然后在根据源端id找到特化关系的数据
        /// </summary>
        /// <param name="schemaId">要查询数据的SchemaId</param>
        /// <param name="isSpecific">遍历范围是否为特化关系，True是</param>
        /// <param name="isFirstMetaClass">是否首先查找元类，如果是，第一次查找结果出来后将退出查找</param>
        /// <returns>查找结果</returns>
        List<DataItem> GetAllDataItemsByGeneralSchemaId(string dataItemId, string schemaId, bool isSpecific = false, bool isFirstMetaClass = false);

        /// <summary>
        /// 通过当前元素的ID获取直接和间接引用的元素
        /// </summary>
        List<DataItem> GetAllDataItemByAppliedStereotype(string dataItemId, params string[] stereotype);

        /// <summary>
        /// 通过当前元素的ID获取直接和间接泛化的元素
        /// </summary>
        List<DataItem> GetInheritedDataItemsByGeneralization(string dataItemId);

        /// <summary>
        /// 获取行为图
        /// </summary>
        DataItem GetFirstBehaviorDiagram(string dataItemId);

        /// <summary>
        /// isSource defaults to true, returning the source end; false returns the target end.
        /// </summary>
        DataItem GetConnectorEnd(string dataItemId, bool isSource = true);

        /// <summary>
        /// 获取当前元素可以拥有的所有的图的集合
        /// </summary>
        /// <returns>当前元素能拥有的所有的图</returns>
        List<DataItem> TryGetOwnedDiagrams(DataItem dataItem);

        /// <summary>
        /// 获取当前元素所属的图的ID
        /// </summary>
        /// <returns>当前元素所属的图的ID</returns>
        string GetMountedOwnerId(DataItem dataItemId);

        /// <summary>
        /// 查找因ReferencedPropertyName属性变化而受影响的数据
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="filterSchema">过滤条件</param>
        /// <returns>数据集合</returns>
        List<DataItem> TryGetDatasReferencedByProperty(string propertyName, string dataId, params string[] filterSchema);
    }
}
