/*
 * Makes creating one relation undoable. The constructor keeps a clone of the relation and the id
 * of the owning business. Execute adds a fresh clone, and Revert removes the relation by id.
 * Execute adds under the business item when it still exists, otherwise under the package owner of
 * the relation's source. Both methods clear IsTriggerCommand while they run and set it again
 * afterwards.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 创建业务关系命令
    /// </summary>
    public class CreateBusinessRelationCommand : BusinessCommand
    {
        private DataRelation _relation;
        private string _businessId;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="relation">关系</param>
        /// <param name="business">关系所属的业务对象</param>
        public CreateBusinessRelationCommand(DataRelation relation, BusinessModel business) : base("创建关系")
        {
            _relation = relation.Clone<DataRelation>();
            // Only the id is kept, not the business object, so Execute looks the business up again
            // on every run.
            _businessId = business.Id;
            description = "创建关系";
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            if (_relation != null)
            {
                DataRelation relation = _relation.Clone<DataRelation>();
                // If neither the business nor an owner of the source is found, the relation is not
                // added and nothing reports it.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(_businessId, out var _))
                {
                    SingleApp.Instance().CurrentWork.AddNew(_businessId, relation);
                }
                else if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(relation.SourceId, out BusinessModel owner))
                {
                    SingleApp.Instance().CurrentWork.AddNew(owner.Id, relation);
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
            DataItem sourceData = null;
            // The source item is fetched only when the data access service resolves and the target
            // item exists. Otherwise sourceData stays null and the tree refresh below is skipped.
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess mDataItemAccess))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(_relation.TargetId, out DataItem targetData))
                {
                    SingleApp.Instance().CurrentWork.TryGetDataItem(_relation.SourceId, out sourceData);
                }
            }
            // Removal runs whether or not the lookups above succeeded. They only decide the tree
            // refresh.
            SingleApp.Instance().CurrentWork.TryRemoveDataRelationById(_relation.Id, out _);
            if (sourceData != null)
            {
                // Runs after the relation is removed, so the refresh sees the state without it.
                ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(sourceData);
            }

            BusinessCommandService.Instance().IsTriggerCommand = true;
        }
    }
}
