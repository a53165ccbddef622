/*
 * Makes deleting a business data item undoable together with its elements and relations. The
 * constructor keeps the item and both lists as passed. Execute removes the item by its type,
 * closes its form when it derives from Diagram, and refreshes related data and the tree. Revert
 * re-adds a clone of the item under its package owner, then clones of the relations under the same
 * owner, then clones of the elements, and updates the tree. Both methods clear IsTriggerCommand
 * while they run.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 删除业务数据
    /// </summary>
    public class DeleteBusinessDataCommand : BusinessCommand
    {
        /// <summary>
        /// Held as passed, not cloned. Revert clones it on every run, so repeated undo adds a new
        /// instance each time.
        /// </summary>
        private DataItem _dataItem;

        /// <summary>
        /// Execute does not use this list. Revert re-adds a clone of each element.
        /// </summary>
        private List<ElementItem> _elementItems;

        /// <summary>
        /// Execute does not use this list. Revert re-adds clones of these relations under the
        /// item's owner.
        /// </summary>
        private List<DataRelation> _relations;

        /// <summary>
        /// The id is copied at construction, so DataId does not read through _dataItem.
        /// </summary>
        private string _id;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataItem">业务数据</param>
        /// <param name="elementItems">元素集合</param>
        /// <param name="relations">关系集合</param>
        public DeleteBusinessDataCommand(DataItem dataItem, List<ElementItem> elementItems, List<DataRelation> relations) : base("DeleteData")
        {
            _dataItem = dataItem;
            _elementItems = elementItems;
            _relations = relations;
            _id = dataItem.Id;
            description = "删除数据命令";
            GetCommandDescription();
        }

        /// <summary>
        /// 删除的数据id
        /// </summary>
        public string DataId => _id;

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            // A matrix falls back to map-set removal when no data item with its id is removed. A
            // diagram goes straight to map-set removal, and every other type is removed as a data
            // item.
            EnumDataType dataType = _dataItem.GetDataType();
            switch (dataType)
            {
                case EnumDataType.Matrix:
                    if (!SingleApp.Instance().CurrentWork.TryRemoveDataItem(_dataItem.Id, out _, out _, out _))
                        SingleApp.Instance().CurrentWork.TryRemoveMapSet(_dataItem.Id, out _, out _, false);
                    break;
                case EnumDataType.Diagram:
                    SingleApp.Instance().CurrentWork.TryRemoveMapSet(_dataItem.Id, out _, out _, false);
                    break;
                default:
                    SingleApp.Instance().CurrentWork.TryRemoveDataItem(_dataItem.Id, out _, out _, out _);
                    break;
            }

            //判断来自于图的元素。则关闭矩阵
            if (_dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
            {
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(_dataItem);
            }

            //更新相关数据
            DataRefreshService.RefreshRelatedDataBy(_dataItem);
            // The tree node is deleted last, after related data has been refreshed.
            ProductTreeServiceProxyer.Instance().RevokeDeleteTreeNode(_dataItem);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            if (_dataItem != null)
            {
                DataItem tmpDataItem = null;
                // A map set (matrix, diagram) must be cloned as MapSetModel to keep its map data when re-added.
                if (_dataItem is MapSetModel)
                {
                    tmpDataItem = (_dataItem as MapSetModel).Clone<MapSetModel>();
                }
                else
                {
                    tmpDataItem = _dataItem.Clone<DataItem>();
                }

                //将已经移除的数据重新添加到系统数据中
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(tmpDataItem.OwnerId, out var owner))
                {
                    DataStorageService.Instance().AddNonNewData(tmpDataItem, owner.Id);

                    foreach (DataRelation tmpRelation in _relations)
                    {
                        DataRelation relation = tmpRelation.Clone<DataRelation>();
                        SingleApp.Instance().CurrentWork.AddNew(owner.Id, relation);
                    }
                }



                // Elements are added without an owner id, unlike the item and the relations.
                foreach (ElementItem tmpElement in _elementItems)
                {
                    ElementItem element = tmpElement.Clone<ElementItem>();
                    SingleApp.Instance().CurrentWork.AddNew(element);
                }
                // The tree is updated even when no owner was found and the item was not re-added
                // to storage.
                ProductTreeServiceProxyer.Instance().RevokeAddTreeNode(tmpDataItem);
                ProductTreeServiceProxyer.Instance().RevokeModifyTreeNode(tmpDataItem);
            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 获取命令描述
        /// </summary>
        public void GetCommandDescription()
        {
            // With a schema item found, the text is 删除 followed by the caption and then the value
            // in brackets, e.g. caption X and value Y give 删除X[Y]. Otherwise it is 删除[Y].
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(_dataItem?.SchemaId, out CustomizationItem customizationItem))
            {
                description = $"删除{customizationItem.Caption}[{_dataItem?.Value}]";
            }
            else
            {
                description = $"删除[{_dataItem?.Value}]";
            }
        }
    }
}
