/*
 * Bridges the original relation and meta-chain lookups to their RelationMapContext versions: each
 * wrapper copies the property access field and the caller's list into a new context, runs the
 * context method, then writes the context's list back through the ref parameter.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// GetRelationItems 按原名调用属性关系与元链查找；这里把它们接到 RelationMapContext 版本上。
    /// </summary>
    public partial class RelationMapViewModel
    {
        /// <summary>
        /// 元链查找所用的属性访问服务，GetRelationItems 每次调用时重新获取
        /// </summary>
        private IDataPropertyAccess MetaDataPropertyAccess;

        private void GetDataItemAndRelationItemByProperty(List<DataItem> sourceItems, List<DataItem> targetItems, RelationLineItem property, bool isSourceToTarget, ref List<RelationMapItem> relationMapItems)
        {
            var a = new RelationMapContext { MetaDataPropertyAccess = MetaDataPropertyAccess, relationMapItems = relationMapItems };
            CollectRelationMapItems(sourceItems, targetItems, property, isSourceToTarget, ref a);
            // Only the list is copied back here; the access field is left as it was.
            relationMapItems = a.relationMapItems;
        }

        private List<DataItem> GetMetaChainTargetOrSource(MetaChainItem chainItem, DataItem proData, ref List<RelationMapItem> relationMapItems)
        {
            var a = new RelationMapContext { MetaDataPropertyAccess = MetaDataPropertyAccess, relationMapItems = relationMapItems };
            var result = GetChainDataItems(chainItem, proData, ref a);
            // Unlike the property wrapper, the field takes whatever service the context holds
            // after the chain lookup, so later lookups reuse it.
            MetaDataPropertyAccess = a.MetaDataPropertyAccess;
            relationMapItems = a.relationMapItems;
            return result;
        }
    }
}
