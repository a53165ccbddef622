/*
 * Makes deleting a set of relations undoable. Execute removes each relation by id. Revert adds
 * back a clone of each, under the business item when it still exists and otherwise under the
 * package owner of the relation's source. The list is kept as passed, not cloned. When the list is
 * null or empty, both methods do nothing beyond toggling IsTriggerCommand.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 删除业务关系命令
    /// </summary>
    public class DeleteBusinessRelationCommand : BusinessCommand
    {
        private List<DataRelation> _relations;
        private string _businessId;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="relations">关系集合</param>
        /// <param name="business">关系所属的业务对象</param>
        public DeleteBusinessRelationCommand(List<DataRelation> relations, BusinessModel business) : base("删除关系")
        {
            _relations = relations;
            _businessId = business.Id;
            description = "删除关系";
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            // For a null list, ?.Count > 0 is false, so a null list and an empty list both skip
            // the loop.
            if (_relations?.Count > 0)
            {
                foreach (var reyRelation in _relations)
                {
                    SingleApp.Instance().CurrentWork.TryRemoveDataRelationById(reyRelation.Id, out _);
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
            if (_relations?.Count > 0)
            {
                foreach (var reyRelation in _relations)
                {
                    DataRelation relation = reyRelation.Clone<DataRelation>();
                    // The business is checked again for every relation, so the branch taken can
                    // differ between relations within one undo.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(_businessId, out var _))
                    {
                        SingleApp.Instance().CurrentWork.AddNew(_businessId, relation);
                    }
                    else if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(relation.SourceId, out BusinessModel owner))
                    {
                        // If neither lookup succeeds, that relation stays removed and the loop
                        // moves on.
                        SingleApp.Instance().CurrentWork.AddNew(owner.Id, relation);
                    }
                }
            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }
    }
}
