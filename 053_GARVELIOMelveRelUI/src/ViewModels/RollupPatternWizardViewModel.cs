/*
 * Builds the state for a wizard that applies or removes a rollup pattern on blocks. A single flag
 * passed to InitUIData switches the title, description and checkbox labels between apply and
 * remove wording. It also fills a combo box with every Block item in the current work that carries
 * the Pattern stereotype. In remove mode, it preselects the combo entry for a block that the block
 * given through BlockDataItem generalizes, so BlockDataItem must be set before InitUIData(true) is
 * called. The view reads the chosen block back through SelectedDataItem.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 汇总向导
    /// </summary>
    public class RollupPatternWizardViewModel : ViewModelBase
    {
        #region .构造函数

        public RollupPatternWizardViewModel() 
        {
        }

        #endregion 

        #region .属性

        private DataItem _SelectedDataItem;
        public DataItem SelectedDataItem
        {
            // Refreshes the cache from the current combo selection whenever one exists. If the
            // selection is later cleared, the last cached block is still returned. If the selected
            // entry's Value is not a DataItem, null is cached.
            get
            {
                if (_SelectedCboEntity != null)
                {
                    _SelectedDataItem = _SelectedCboEntity.Value as DataItem;
                }

                return _SelectedDataItem;
            }
        }

        private DataItem _BlockDataItem;
        /// <summary>
        /// Write-only input. It is read only by SetComboxSelectedData, and only in remove mode, to
        /// find which pattern block to preselect.
        /// </summary>
        public DataItem BlockDataItem
        {
            set { _BlockDataItem = value; }
        }

        /// <summary>
        /// 标题ViewModel
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();

        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        /// <summary>
        /// 汇总块数据源
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CboItemEntity> _RollUpBlocksDataSource = new System.Collections.ObjectModel.ObservableCollection<CboItemEntity>();

        public System.Collections.ObjectModel.ObservableCollection<CboItemEntity> RollUpBlocksDataSource
        {
            get { return _RollUpBlocksDataSource; }
            set { this.RaiseAndSetIfChanged(ref _RollUpBlocksDataSource, value); }
        }

        /// <summary>
        /// 汇总选中项
        /// </summary>
        private CboItemEntity _SelectedCboEntity;

        public CboItemEntity SelectedCboEntity
        {
            get { return _SelectedCboEntity; }
            set { this.RaiseAndSetIfChanged(ref _SelectedCboEntity, value); }
        }

        /// <summary>
        /// 递归应用CheckBox绑定字段
        /// </summary>
        private bool _IsApplyRecursion = true;

        /// <summary>
        /// Starts checked, like IsApplyRecursion's sibling IsSetSubProperty; the other two option
        /// flags start unchecked.
        /// </summary>
        public bool IsApplyRecursion
        {
            get { return _IsApplyRecursion; }
            set { this.RaiseAndSetIfChanged(ref _IsApplyRecursion, value); }
        }

        /// <summary>
        /// 递归应用CheckBox内容
        /// </summary>
        private string _ApplyContent;

        public string ApplyContent
        {
            get { return _ApplyContent; }
            set { this.RaiseAndSetIfChanged(ref _ApplyContent, value); }
        }

        /// <summary>
        /// 设置角色名称CheckBox绑定字段
        /// </summary>
        private bool _IsSetRoleName;

        public bool IsSetRoleName
        {
            get { return _IsSetRoleName; }
            set { this.RaiseAndSetIfChanged(ref _IsSetRoleName, value); }
        }

        /// <summary>
        /// 设置角色名称CheckBox内容
        /// </summary>
        private string _RoleNameContent;

        public string RoleNameContent
        {
            get { return _RoleNameContent; }
            set { this.RaiseAndSetIfChanged(ref _RoleNameContent, value); }
        }

        /// <summary>
        /// 设置子集属性CheckBox绑定字段
        /// </summary>
        private bool _IsSetSubProperty = true;

        public bool IsSetSubProperty
        {
            get { return _IsSetSubProperty; }
            set { this.RaiseAndSetIfChanged(ref _IsSetSubProperty, value); }
        }

        /// <summary>
        /// 设置子集属性CheckBox内容
        /// </summary>
        private string _SubPropertyContent;

        public string SubPropertyContent
        {
            get { return _SubPropertyContent; }
            set { this.RaiseAndSetIfChanged(ref _SubPropertyContent, value); }
        }

        /// <summary>
        /// 创建值属性并重定义CheckBox绑定字段
        /// </summary>
        private bool _IsCreatValuePropertyRedefine;

        public bool IsCreatValuePropertyRedefine
        {
            get { return _IsCreatValuePropertyRedefine; }
            set { this.RaiseAndSetIfChanged(ref _IsCreatValuePropertyRedefine, value); }
        }

        /// <summary>
        /// 创建值属性并重定义CheckBox内容
        /// </summary>
        private string _CreateValuePropertyContent;

        public string CreateValuePropertyContent
        {
            get { return _CreateValuePropertyContent; }
            set { this.RaiseAndSetIfChanged(ref _CreateValuePropertyContent, value); }
        }
        #endregion

        #region .功能函数

        /// <summary>
        /// 初始化UI数据
        /// </summary>
        public void InitUIData(bool isRemoveOperate = false)
        {
            // The order matters: SetCheckBoxContent preselects a combo entry in remove mode, so
            // the combo data source must already be filled by SetComboxBlocks.
            InitTitle(isRemoveOperate);
            SetComboxBlocks();
            SetCheckBoxContent(isRemoveOperate);
        }

        /// <summary>
        /// 标题
        /// </summary>
        /// <param name="isRemoveOperate"></param>
        private void InitTitle(bool isRemoveOperate)
        {
            if(isRemoveOperate)
            {
                TitleViewModel.Title = "移除汇总模式";
                TitleViewModel.Description = "选择一个或多个模式模块以递归的方式移除它们。";
            }
            else
            {
                TitleViewModel.Title = "应用汇总模式";
                TitleViewModel.Description = "选择一个或多个模式模块以递归的方式应用它们。";
            }
        }

        /// <summary>
        /// 设置下拉框
        /// </summary>
        private void SetComboxBlocks()
        {
            // Empties the existing collection first, so a repeated call never shows stale blocks
            // even when nothing new is found.
            RollUpBlocksDataSource.Clear();
            List<CboItemEntity> lstRollUpBock = new List<CboItemEntity>();

            try
            {
                IDataItemAccess dataItemAccess;
                // The service lookup only gates the loading; block items are then fetched from the
                // current work, not through the returned access object.
                if (DataAccessService.GetProxy().GetService(out dataItemAccess))
                {
                    var projectKey = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                    string blockSchemaId = "Block".ToSchemaId();

                    List<DataItem> dataItems;
                    // Asks for every item whose schema is Block, then keeps only those that
                    // already carry the Pattern stereotype.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { blockSchemaId }, out dataItems))
                    {
                        foreach (var dataItem in dataItems)
                        {
                            if (VerifyBlockIsAdd(dataItem))
                            {
                                // The entity's Value is later read back as the DataItem itself
                                // (see SetComboxSelectedData), so selection handling depends on
                                // the item being passed here.
                                CboItemEntity cboEntity = new(dataItem.Value, dataItem);
                                lstRollUpBock.Add(cboEntity);
                            }
                        }
                    }                    
                }
            }catch(Exception err)
            {
                // Errors are logged to the console and swallowed, so blocks collected before the
                // failure are still shown.
                Console.WriteLine("SetComboxBlocks()异常:" + err.Message);
            }
            
            // A new collection is assigned only when something was found, which raises a property
            // change for the binding. With no blocks, the cleared original collection remains
            // bound.
            if (lstRollUpBock.Count > 0)
            {
                RollUpBlocksDataSource = new(lstRollUpBock);
            }
        }

        /// <summary>
        /// 设置CheckBox内容
        /// </summary>
        /// <param name="isRemoveOperate"></param>
        private void SetCheckBoxContent(bool isRemoveOperate)
        {
            if(isRemoveOperate)
            {
                ApplyContent = "递归移除汇总模式";
                RoleNameContent = "移除角色名称";
                SubPropertyContent = "移除子集属性";
                CreateValuePropertyContent = "移除值属性";
                
                // Only remove mode preselects a block; apply mode leaves the selection as it was.
                SetComboxSelectedData();
            }
            else
            {
                ApplyContent = "递归应用汇总模式";
                RoleNameContent = "设置角色名称";
                SubPropertyContent = "设置子集属性";
                CreateValuePropertyContent = "创建值属性并重定义";
            }
        }

        /// <summary>
        /// Selects the first combo entry whose block Id matches any block that _BlockDataItem
        /// generalizes. The combo order decides between several matches. With no _BlockDataItem, no
        /// generalization targets, or no match, the selection is left unchanged.
        /// </summary>
        private void SetComboxSelectedData()
        {
            if (_BlockDataItem != null)
            {
                //通过泛化找泛化数据
                var genDatas = GetGeneralBlockDatas(_BlockDataItem);

                // GetGeneralBlockDatas returns an empty list rather than null, so the count test
                // alone decides whether there is anything to match.
                if (genDatas?.Count > 0 && _RollUpBlocksDataSource.Count > 0)
                {
                    foreach (var data in _RollUpBlocksDataSource)
                    {
                        if (data != null)
                        {
                            var d = data;
                            if (d.Value is DataItem valueData)
                            {
                                // Matches on Id rather than object identity, because the combo
                                // entries and the generalization targets are fetched separately
                                // from the current work.
                                var dd = genDatas.Find(o => o.Id == valueData.Id);
                                if (dd != null)
                                {
                                    SelectedCboEntity = data;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the blocks that the given block generalizes from. It scans the relationship
        /// items whose source is the block, keeps those whose schema derives from Generalization,
        /// and resolves each one's TargetId. For example, if block A generalizes B and C, where C's
        /// schema is not Block-derived, the result is [B].
        /// </summary>
        private List<DataItem> GetGeneralBlockDatas(DataItem data)
        {
            List<DataItem> genDatas = new List<DataItem>();

            // When the lookup fails, the method skips the loop and returns the empty list.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(data.Id, out var dataItems))
            {
                foreach (var item in dataItems)
                {
                    //是泛化
                    if (item.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId()))
                    {
                        //泛化的TargetId关联的SchemaId是块
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.TargetId, out var generalItem))
                        {
                            // A generalization whose target cannot be resolved, or whose target is
                            // not Block-derived, is dropped silently.
                            if (generalItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
                            {
                                genDatas.Add(generalItem);
                            }
                        }
                    }
                }
            }

            // The list is never null; it is empty when nothing qualifies.
            return genDatas;
        }

        /// <summary>
        /// 验取块是否已应用汇总模式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyBlockIsAdd(DataItem data)
        {
            // A block qualifies for the combo only when the Pattern stereotype is applied to it.
            // This lets the remove wizard list only blocks that can actually be removed, and the
            // apply wizard list the pattern blocks.
            if(SingleApp.Instance().CurrentWork.IsApplyStereotypes(data, new string[] {
                "Pattern".ToStereotypeId()}))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
