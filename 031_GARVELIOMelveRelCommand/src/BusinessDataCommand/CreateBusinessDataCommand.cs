/*
 * Records the creation of a business data item as an undoable command. The constructor stores a
 * clone of the item. Execute adds a fresh clone back under its package owner, updates the product
 * tree and reopens a form when asked to. Revert removes the item, notes whether its form was open,
 * closes that form and refreshes related data and the tree. Revert fills the open-form list that
 * the next Execute reads, so a redo after an undo reopens only forms that were open at undo time.
 * Every method clears IsTriggerCommand on entry and sets it again on exit.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 创建业务数据命令
    /// </summary>
    public class CreateBusinessDataCommand : BusinessCommand
    {
        /// <summary>
        /// Kept private. Execute adds a new clone of it each time, so repeated redo never adds this
        /// same instance.
        /// </summary>
        private DataItem _dataItem;

        /// <summary>
        /// 增加的数据id
        /// </summary>
        public string DataId => _dataItem.Id;

        /// <summary>
        /// Ids of items whose form was open when Revert ran. It stays null until the first Revert,
        /// and while it is null Execute opens no form.
        /// </summary>
        private List<string> _openFormList;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataItem">业务数据</param>
        public CreateBusinessDataCommand(DataItem dataItem) : base("CreateData")
        {
            // Cleared while the item is cloned and set again after the clone, the same bracketing
            // that Execute and Revert use.
            BusinessCommandService.Instance().IsTriggerCommand = false;
            if (dataItem is MapSetModel)
            {
                // A map set (matrix, diagram) is cloned as MapSetModel so its map fields survive the
                // copy.
                _dataItem = (dataItem as MapSetModel).Clone<MapSetModel>();
            }
            else
            {
                _dataItem = dataItem.Clone<DataItem>();
            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
            description = "创建数据命令";
            // Needs _dataItem to be set first. It replaces the generic description just assigned
            // with one built from the schema caption and the item value.
            GetCommandDescription();
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            if (_dataItem != null)
            {
                DataItem tmpData = null;
                // Same type split as in the constructor, so a map set keeps its concrete type when
                // it is re-added.
                if (_dataItem is MapSetModel)
                {
                    tmpData = (_dataItem as MapSetModel).Clone<MapSetModel>();
                }
                else
                {
                    tmpData = _dataItem.Clone<DataItem>();
                }

                //将已经移除的数据重新添加到系统数据中：不仅仅为已经移除，也可能为已经添加的数据
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(tmpData.OwnerId, out BusinessModel owner))
                {
                    // When no package owner matches the item's OwnerId, nothing is added to
                    // storage, but the tree update and form reopening below still run.
                    DataStorageService.Instance().AddNonNewData(tmpData, owner.Id);
                }
                ProductTreeServiceProxyer.Instance().RevokeAddTreeNode(tmpData);

                // A form is reopened only if Revert recorded this id, that is, the item had an
                // open canvas or matrix form when it was undone.
                if (_openFormList != null && _openFormList.Exists(o => o == tmpData.Id))
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(tmpData, true);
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
            _openFormList = new List<string>();
            // Read from the stored clone before removal, so the switch does not depend on the live
            // data.
            EnumDataType dataType = _dataItem.GetDataType();
            // A matrix is removed as a data item (as a map set when no data item holds the id), a diagram
            // as a map set and other items as data items, so the type decides which one runs.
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
            //判断来自于图的元素。则打开矩阵
            if (_dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
            {
                // A matrix is looked up as a canvas form and any other Diagram-derived item as a
                // table-matrix form. The id is recorded for reopening only when a form is found.
                if (dataType == EnumDataType.Matrix)
                {
                    if (GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(_dataItem.Id) != null)
                    {
                        _openFormList.Add(_dataItem.Id);
                    }
                }
                else
                {
                    if (GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_dataItem) != null)
                    {
                        _openFormList.Add(_dataItem.Id);
                    }
                }
                // Runs after the lookups above, because closing first would leave no form to find.
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(_dataItem);
            }

            // Related data and the tree node are refreshed even when no removal succeeded.
            DataRefreshService.RefreshRelatedDataBy(_dataItem);
            ProductTreeServiceProxyer.Instance().RevokeDeleteTreeNode(_dataItem);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 获取命令描述
        /// </summary>
        public void GetCommandDescription()
        {
            // With a schema item found, the text is 创建 followed by the caption and then the value
            // in brackets, e.g. caption X and value Y give 创建X[Y]. Otherwise it is just 创建[Y].
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(_dataItem?.SchemaId, out CustomizationItem schemaId))
            {
                description = $"创建{schemaId.Caption}[{_dataItem?.Value}]";
            }
            else
            {
                description = $"创建[{_dataItem?.Value}]";
            }
        }
    }
}
