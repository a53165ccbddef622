/*
 * Builds a two-level checkbox tree for picking several diagrams. The constructor groups the
 * current work's diagrams under one parent node per category. It skips Gantt diagrams and any
 * diagram the active perspective hides. The selection lives in the child nodes' IsChecked flags:
 * setting SelectDiagramDataIds copies a list of ids onto those flags, and reading it rebuilds the
 * list from them. Checking a category node through TreeNodeEntityCheckedChanged passes the same
 * value down to all of its children.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels
{
    /// <summary>
    /// 选择图表类型ViewModel
    /// </summary>
    public class MultipleSelectDiagramTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// 数据源
        /// </summary>
        private List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();
        /// <summary>
        /// 已选中图表Id
        /// </summary>
        private List<string> _SelectDiagramDataIds;
        /// <summary>
        /// 标题
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        /// <summary>
        /// 已选中的图表数据
        /// </summary>
        private MTreeNodeEntity _SelectedDiagramData;
        /// <summary>
        /// 构造函数
        /// </summary>
        public MultipleSelectDiagramTypeViewModel()
        {
            // Created empty here, then replaced by FillDataSource with a collection built from
            // dataSource; this is an auto-property, so that replacement raises no change
            // notification.
            this.TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>();
            InitTitleInfo();
            // FillDataSource dereferences SingleApp.Instance().CurrentWork and its members without
            // null checks, so a work must be loaded when this view model is constructed.
            FillDataSource();
        }
        /// <summary>
        /// 选择完成的节点
        /// </summary>
        public List<string> SelectDiagramDataIds
        {
            get
            {
                // Each read rebuilds the list from the current IsChecked flags, so the result
                // reflects checks made in the tree after the setter ran, not the list that was
                // assigned.
                this.GetCheckNodes();
                return this._SelectDiagramDataIds;
            }
            set
            {
                this._SelectDiagramDataIds = value;
                // Every child's IsChecked is overwritten from the new list; the value must not be
                // null while the tree has nodes, because InitCheckState calls Contains on it.
                this.InitCheckState();
            }
        }

        /// <summary>
        /// TitleViewModel
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => this.titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value, nameof(TitleViewModel));
        }

        /// <summary>
        /// 树形元素数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeDiagramDataSource { get; set; }

        /// <summary>
        /// 已选择的元素数据
        /// </summary>
        public MTreeNodeEntity SelectedDiagramData
        {
            get => this._SelectedDiagramData;
            set => this.RaiseAndSetIfChanged(ref this._SelectedDiagramData, value, nameof(SelectedDiagramData));
        }

        /// <summary>
        /// InitTitleInfo
        /// </summary>
        private void InitTitleInfo()
        {
            try
            {
                if (this.TitleViewModel == null)
                {
                    this.TitleViewModel = new TitleViewModel();
                }
                this.TitleViewModel.Title = "选择图表类型";
                this.TitleViewModel.Description = "通过过滤选择图表类型。";
                // The bitmap is loaded from a relative path; if loading fails, the catch below
                // only logs, and the title and description set above stay in place.
                this.titleViewModel.Image = new Bitmap("Images/Assets/文档生成94.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitleInfo()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 选择事件
        /// </summary>
        /// <param name="currentEntity">当前节点</param>
        /// <param name="checkedValue">是否选择</param>
        public void TreeNodeEntityCheckedChanged(MTreeNodeEntity currentEntity, bool checkedValue)
        {

            if (currentEntity == null)
            {
                return;
            }
            try
            {
                // Only top-level category nodes are searched, so passing a child node matches
                // nothing and does nothing; for a category, each child takes checkedValue.
                MTreeNodeEntity sourceEntity = this.TreeDiagramDataSource.ToList().Find(o => o.Id == currentEntity.Id);
                if (sourceEntity != null)
                {
                    if (sourceEntity.SubNodes?.Count > 0)
                    {
                        foreach (MTreeNodeEntity treeNode in sourceEntity.SubNodes)
                        {
                            treeNode.IsChecked = checkedValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TreeNodeEntityCheckedChanged异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化选中状态
        /// </summary>
        private void InitCheckState() {
            if (this.dataSource.Count > 0) {
                foreach (MTreeNodeEntity node in this.dataSource) {
                    foreach (MTreeNodeEntity item in node.SubNodes) {
                        // Example: with ids ["a"], the child whose Id is "a" becomes checked and
                        // every other child is unchecked, so earlier checks are cleared; parent
                        // nodes' own flags are left as they are.
                        item.IsChecked = this._SelectDiagramDataIds.Contains(item.Id);
                    }
                }
            }
        }

        /// <summary>
        /// 获取选择的节点
        /// </summary>
        private void GetCheckNodes() {
            // A fresh list is built on every call. Only child nodes contribute, so a checked
            // category whose children are all unchecked adds no ids.
            this._SelectDiagramDataIds = new List<string>();
            if (this.dataSource.Count > 0) {
                foreach (MTreeNodeEntity node in this.dataSource) {
                    foreach (MTreeNodeEntity item in node.SubNodes) {
                        if (item.IsChecked) {
                            this._SelectDiagramDataIds.Add(item.Id);
                        }                       
                    }
                }
            }
        }
        /// <summary>
        /// FillDataSource
        /// </summary>
        private void FillDataSource()
        {
            dataSource.Clear();
            // The active perspective is found by the project's ProjectPerspective key; its
            // HiddenDiagrams ids filter the diagram loop below.
            var currentPersp = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];
            foreach (var item in SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems)
            {
                if (item is DiagramGantt)
                {
                    continue;
                }
                if (!currentPersp.HiddenDiagrams.Contains(item.Id))
                {
                    MTreeNodeEntity parentNode = null;
                    // Categories are matched by name, and parents appear in the order their
                    // category is first met. Example: diagrams in categories A, B, A yield parent
                    // A with two children, then B with one.
                    if (!this.dataSource.Exists(o => o.Name == item.Category))
                    {
                        parentNode = new MTreeNodeEntity
                        {
                            Id = Guid.NewGuid().ToString(),
                            Name = item.Category,
                            KindID = "Package".ToSchemaId(SchemaOrigin.System)
                        };
                        this.dataSource.Add(parentNode);
                    }
                    else
                    {
                        parentNode = this.dataSource.Find(o => o.Name == item.Category);
                    }
                    // The child keeps the diagram's Id, which is the value SelectDiagramDataIds
                    // collects; its Pid points to the parent's generated Guid.
                    parentNode.SubNodes.Add(this.CreateNodeEntity(item, parentNode.Id));
                }
            }
            // The new collection holds the same parent node objects as dataSource, so checks made
            // through the tree are seen by GetCheckNodes and InitCheckState.
            TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>(this.dataSource);
        }

        /// <summary>
        /// CreateNodeEntity
        /// </summary>
        /// <param name="item">图表数据</param>
        /// <param name="pid">父节点ID</param>
        /// <returns></returns>
        private MTreeNodeEntity CreateNodeEntity(MetaDiagram item, string pid)
        {
            MTreeNodeEntity node = new MTreeNodeEntity
            {
                Id = item.Id,
                Pid = pid,
                Name = item.Caption,
            };
            MetaDiagram metaDiagram;
            // KindID is set to the custom diagram's Id only when TryGetCustomDiagram finds one;
            // otherwise it stays unset.
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, item.Id, out metaDiagram))
            {
                node.KindID = metaDiagram.Id;
            }
            return node;
        }

    }
}
