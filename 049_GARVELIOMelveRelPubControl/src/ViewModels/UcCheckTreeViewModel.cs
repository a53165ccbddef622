/*
 * Keeps the original root list in ListDataEntitys beside the collection the tree shows in
 * TreeDataSource. InitData points both at the same roots. ApplySearchFilter replaces only
 * TreeDataSource, using copied roots whose children are the original child objects that match, so
 * checks made while filtered land on the originals. GetSelectModelDatas always walks the originals
 * recursively, and ClearCheckNode unchecks the roots in both lists.
 */
using MelveRel.AppFrame.Core;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Controls;
using System.Collections.ObjectModel;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class UcCheckTreeViewModel : ViewModelBase
    {
        public UcCheckTreeViewModel()
        {
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>();
        }

        /// <summary>
        /// 树形选择菜单数据对象
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeDataSource;
        /// <summary>
        /// 树形选择菜单数据对象
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeDataSource
        {
            get { return _TreeDataSource; }
            set => this.RaiseAndSetIfChanged(ref _TreeDataSource, value);
        }

        private MTreeNodeEntity _SelectedEntity;

        /// <summary>
        /// 树形视图当前选择的节点对象
        /// </summary>
        public MTreeNodeEntity SelectedEntity
        {
            get => _SelectedEntity;
            set
            {
                _SelectedEntity = value;
            }
        }

        /// <summary>
        /// 原始数据对象
        /// </summary>
        private List<MTreeNodeEntity> ListDataEntitys = new List<MTreeNodeEntity>();

        /// <summary>
        /// 初始化控件数据源参数
        /// </summary>
        /// <param name="entities"></param>
        public void InitData(List<MTreeNodeEntity> entities)
        {
            // The caller's list is kept by reference, and it is the list that filtering and
            // selection reading walk later.
            ListDataEntitys = entities;

            // Clearing and refilling keeps the same collection instance, so bound views get change
            // events instead of a new object. Only the roots are expanded below.
            this.TreeDataSource.Clear();
            TreeDataSource.AddRange(entities);

            if (TreeDataSource?.Count > 0)
            {
                foreach (var row in TreeDataSource)
                {
                    row.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// 获取所有已选择节点的对象数据
        /// </summary>
        /// <returns></returns>
        public List<MTreeNodeEntity> GetSelectModelDatas()
        {
            // Walks depth-first, parent before children, and visits the children of unchecked
            // parents too. For an unchecked root with A checked and B unchecked, the result is
            // [A].
            List<MTreeNodeEntity> lstDatas = new List<MTreeNodeEntity>();

            // Declared as null first so the lambda can call itself recursively.
            Action<MTreeNodeEntity> GetSelectedAction = null;
            GetSelectedAction = x =>
            {
                if (x.IsChecked)
                {
                    // Skips a node whose Id was already collected, so the result never holds
                    // duplicate Ids. The check is a linear search over the list gathered so far.
                    if (lstDatas.Find(a => a.Id == x.Id) == null)
                    {
                        lstDatas.Add(x);
                    }
                }

                if (x.SubNodes.Count > 0)
                {
                    foreach (var item in x.SubNodes)
                    {
                        GetSelectedAction(item);
                    }
                }

            };

            if (ListDataEntitys?.Count > 0)
            {
                foreach (var row in ListDataEntitys)
                {
                    GetSelectedAction(row);
                }
            }

            return lstDatas;
        }

        /// <summary>
        /// 清空选择的数据
        /// </summary>
        public void ClearCheckNode()
        {
            // Unchecks the roots currently shown and the original roots. Whether children follow
            // depends on MTreeNodeEntity. While filtered, the shown roots are copies, so the
            // original roots are unchecked as well.
            if (TreeDataSource?.Count > 0)
            {
                foreach (var row in TreeDataSource)
                {
                    row.IsChecked = false;
                }
            }

            if (ListDataEntitys?.Count > 0)
            {
                foreach (var row in ListDataEntitys)
                {
                    row.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Matches only the direct children of each root, by case-insensitive substring, so roots
        /// and deeper levels are not searched. For example, "ab" matches "XAbY". Roots with no
        /// matching child are left out.
        /// </summary>
        public void ApplySearchFilter(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                // Null or empty text shows a new collection holding the same root objects as the
                // original list.
                TreeDataSource = new ObservableCollection<MTreeNodeEntity>(ListDataEntitys);
                return;
            }

            var newDataSource = new List<MTreeNodeEntity>();

            foreach (var item in ListDataEntitys)
            {
                var finnedResult = item.SubNodes.ToList().FindAll(x => x.Name.ToLower().Contains(searchText.ToLower()));
                if (finnedResult?.Count > 0)
                {
                    // The copy gets a new GUID Id, so it never equals the original root's Id. Its
                    // checked state is not carried over.
                    var node = new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = item.DataId,
                        Name = item.Name,
                        KindID = item.KindID,
                        Pid = item.Pid,
                        IsExpanded = true
                    };
                    // The matching children are the original objects, not copies, so their check
                    // state is shared with the unfiltered tree.
                    node.SubNodes.AddRange(finnedResult);
                    newDataSource.Add(node);
                }
            }
            // Replaces the collection instance, which raises a change notification for
            // TreeDataSource.
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>(newDataSource);

        }

    }
}
