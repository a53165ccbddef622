/*
 * Batch version of relation creation. It keeps a cloned list of relations and the business id.
 * Execute adds a fresh clone of each relation, and Revert removes each one by id. The business is
 * looked up once per Execute: when it exists, every relation in the batch goes under it. Otherwise
 * each relation goes to the package owner of its own source. IsTriggerCommand is cleared for the
 * duration of each method and set again at the end.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 创建业务关系命令
    /// </summary>
    public class CreateBusinessRelationsCommand : BusinessCommand
    {
        private List<DataRelation> _relations;
        private string _businessId;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="relations">关系集合</param>
        /// <param name="business">关系所属的业务对象</param>
        public CreateBusinessRelationsCommand(List<DataRelation> relations, BusinessModel business) : base("批量创建关系")
        {
            _relations = relations.Clone<List<DataRelation>>();
            _businessId = business.Id;
            description = "批量创建关系";
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            if (_relations != null)
            {
                // Looked up once before the loop. When the business is not found, business stays
                // null and every relation takes the source-owner branch.
                SingleApp.Instance().CurrentWork.TryGetDataItem(_businessId, out DataItem business);
                foreach (var reyRelation in _relations)
                {
                    // Each relation is cloned again, so the stored list can be re-added on a later
                    // redo.
                    DataRelation nRelation = reyRelation.Clone<DataRelation>();
                    if (business != null)
                    {
                        SingleApp.Instance().CurrentWork.AddNew(_businessId, nRelation);
                    }
                    else if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(nRelation.SourceId, out BusinessModel owner))
                    {
                        // A relation whose source has no package owner is skipped, and the rest of
                        // the batch still runs.
                        SingleApp.Instance().CurrentWork.AddNew(owner.Id, nRelation);
                    }
                }
            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            // Each relation is handled on its own. Its source item is looked up only when its
            // target still exists, then the relation is removed and, if a source was found, that
            // source's tree node name is refreshed.
            foreach (var reyRelation in _relations)
            {
                DataItem sourceData = null;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(reyRelation.TargetId, out var _))
                {
                    SingleApp.Instance().CurrentWork.TryGetDataItem(reyRelation.SourceId, out sourceData);
                }
                // Removal happens regardless of the lookups, which only decide whether the tree is
                // refreshed.
                SingleApp.Instance().CurrentWork.TryRemoveDataRelationById(reyRelation.Id, out _);
                if (sourceData != null)
                {
                    ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(sourceData);
                }

            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }
    }
}
