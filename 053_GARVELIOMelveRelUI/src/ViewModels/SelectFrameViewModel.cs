/*
 * Builds a two-level checkbox tree from a view-structure dictionary and turns the checked nodes
 * into project data when the dialog is confirmed. Each top-level key and each of its listed values
 * becomes a node only if a matching customization item exists in the current work. After building,
 * every node is checked. For three project perspectives, the top-level node whose KindID matches
 * the Meta schema id of "Security" is then unchecked along with its children. Checkbox changes,
 * the select-all and clear-all commands and FrameResult all work on the same node objects, held in
 * currentFrameEntityNodes and wrapped by TreeModelDataSource. On OK the dialog closes, and the
 * selection is added as data items inside one command transaction and passed to the product tree.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class SelectFrameViewModel : SysWindow
    {

        #region Private Fields
        /// <summary>
        /// Last node passed to ModeTreeNodeCheckedChanged; it is stored without raising change
        /// notification.
        /// </summary>
        MTreeNodeEntity _SelectedModelData;
        /// <summary>
        /// Top-level nodes built by InitModelDataSource; they are the same instances
        /// TreeModelDataSource wraps, so a check state set through either is seen by both.
        /// </summary>
        List<MTreeNodeEntity> currentFrameEntityNodes = new List<MTreeNodeEntity>();

        #endregion

        // 弹窗标题的视图模型
        private TitleViewModel titleViewModel = new TitleViewModel();

        public SelectFrameViewModel()
        {
            // Starts as an empty collection, which stays in place if InitModelDataSource throws
            // before replacing it.
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
            InitData();
        }

        #region Public Properties
        /// <summary>
        /// 弹窗标题的视图模型对象
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        /// <summary>
        /// Plain auto-property without change notification; the select-all and clear-all commands
        /// assign a new collection here over the same node objects.
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource { get; set; }

        public MTreeNodeEntity SelectedModelData
        {
            get => _SelectedModelData;
            set
            {
                _SelectedModelData = value;
            }
        }

        /// <summary>
        /// Recomputed from the current check states on every read, so it is never cached.
        /// </summary>
        public Dictionary<string, List<string>> FrameResult
        {
            get
            {
                return GetCheckedNodeResult();
            }
        }

        #endregion

        #region Command
        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }

        public ReactiveCommand<Unit, Unit> SelectAllCommand { get; set; }

        public ReactiveCommand<Unit, Unit> ClearAllCommand { get; set; }

        #endregion

        #region Event Process

        /// <summary>
        /// Pushes the new check state down to the node's direct children only; the parent and any
        /// deeper levels are left alone. A null Ischecked counts as unchecked, so an indeterminate
        /// state clears every child. Nothing happens while the tree is empty or when the node is
        /// null.
        /// </summary>
        public void ModeTreeNodeCheckedChanged(bool? Ischecked, MTreeNodeEntity nodeEntity)
        {
            if (this.TreeModelDataSource?.Count > 0)
            {
                bool isChecked = Ischecked.HasValue ? Ischecked.Value ? true : false : false;
                if (nodeEntity != null)
                {
                    SelectedModelData = nodeEntity;
                    if (nodeEntity.SubNodes?.Count > 0)
                    {
                        foreach (var obj in nodeEntity.SubNodes)
                        {
                            obj.IsChecked = isChecked;
                        }
                    }
                }
            }
        }
        #endregion





        #region Private Methods
        void InitData()
        {
            InitTitleViewModel();
            InitCommand();
            InitModelDataSource();
        }

        /// <summary>
        /// 初始化标题栏
        /// </summary>
        void InitTitleViewModel()
        {
            TitleViewModel.Title = "为新工程选择架构视图";
            TitleViewModel.Description = "在窗体中选择工程所需要定义的架构包，你也可以稍后在工程中创建。";
            try
            {
                // A missing or unreadable image file is only logged and Image stays unset, so the
                // dialog still opens.
                TitleViewModel.Image = new Bitmap("Images/Assets/L_文档生成.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("加载弹窗图标异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化按钮事件
        /// </summary>
        void InitCommand()
        {
            OKCommand = ReactiveCommand.Create(OKBtnClick);
            CancelCommand = ReactiveCommand.Create(CancelBtnClick);
            SelectAllCommand = ReactiveCommand.Create(SetAllNodeIsChecked);
            ClearAllCommand = ReactiveCommand.Create(ClearAllNodeIsChecked);
        }

        #region 初始化树形结构数据源
        /// <summary>
        /// 初始化树形结构数据源
        /// </summary>
        void InitModelDataSource()
        {
            try
            {
                List<MTreeNodeEntity> allNodes = new List<MTreeNodeEntity>();
                // Each key is a top-level element constant, and its list holds the element
                // constants of that key's children.
                Dictionary<string, List<string>> DicSource = UAFFrameViewDefinition.Instance().GetViewStructure();
                if (DicSource.Count > 0)
                {
                    foreach (var item in DicSource)
                    {
                        // Top-level nodes get an empty Pid and children take the parent node's Id.
                        // A key with no matching customization item is dropped together with all
                        // of its children, even children that would resolve.
                        if (TryCreateNode(item.Key, "", out var node))
                        {
                            allNodes.Add(node);
                            foreach (var customId in item.Value)
                            {
                                if (TryCreateNode(customId, node.Id, out var subNode))
                                {
                                    node.SubNodes.Add(subNode);
                                }
                            }
                        }
                    }
                }

                // Must be assigned before the default-selection step, which returns early when
                // this list is empty.
                currentFrameEntityNodes = allNodes;

                //根据工程视角设置默认选中状态
                SetDefaultSelecteStateByProjectPerspective();
                // Wraps the same node objects, so the check states set just above appear in the
                // bound tree.
                TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(allNodes);
            }
            catch (Exception ex)
            {
                // On failure, TreeModelDataSource remains the empty collection from the
                // constructor.
                Console.WriteLine("InitModelDataSource()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 创建树节点
        /// </summary>
        /// <param name="eleConst">元素常量</param>
        /// <param name="pid">父节点</param>
        /// <param name="entity">树节点实体</param>
        /// <returns></returns>
        private bool TryCreateNode(string eleConst, string pid, out MTreeNodeEntity entity)
        {
            entity = null;
            // Looks up the constant as a Meta-origin schema id among the current work's
            // customization items. Both Id and KindID take the item's Id, so later KindID
            // comparisons are against schema ids.
            if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId(eleConst, SchemaOrigin.Meta), out var item))
            {
                entity = new MTreeNodeEntity()
                {
                    Id = item.Id,
                    Name = item.Caption,
                    Pid = pid,
                    KindID = item.Id
                };
            }
            return entity != null;

        }

        /// <summary>
        /// 根据项目视角设置默认选中的节点
        /// </summary>
        void SetDefaultSelecteStateByProjectPerspective()
        {
            if (this.currentFrameEntityNodes?.Count == 0) return; //未填充数据无法根据工程视角设置选中节点
            // Starting from everything checked means the cases below can only remove items; any
            // other perspective keeps the full selection.
            SetAllNodeChecked(true); // 默认选中所有节点
            switch (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective)
            {
                case ProjectPerspective.Three: //需求视图 暂时也不选中
                case ProjectPerspective.Nine: //产品线将无涉密 暂时也不选中
                case ProjectPerspective.TenNine:
                    {
                        // Only top-level nodes are searched, so a Security entry that exists only
                        // as a child is not matched.
                        MTreeNodeEntity securityEntity = currentFrameEntityNodes.Find(o => o.KindID == global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Security", SchemaOrigin.Meta));
                        if (securityEntity != null)
                        {
                            securityEntity.IsChecked = false; // 取消选中
                                                              // 取消它的所有子节点选中
                            if (securityEntity.SubNodes?.Count > 0)
                            {
                                foreach (var schemaChildNode in securityEntity.SubNodes)
                                    schemaChildNode.IsChecked = false;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 设置所有节点的选中状态
        /// </summary>
        /// <param name="isChecked">设置的状态</param>
        void SetAllNodeChecked(bool isChecked = true)
        {
            if (this.currentFrameEntityNodes?.Count == 0) return; //未填充数据无法根据工程视角设置选中节点
            // Walks exactly two levels, the depth InitModelDataSource builds.
            foreach (MTreeNodeEntity parentEntity in this.currentFrameEntityNodes)
            {
                parentEntity.IsChecked = isChecked;
                if (parentEntity.SubNodes?.Count > 0)
                {
                    foreach (var childEntity in parentEntity.SubNodes)
                        childEntity.IsChecked = isChecked;
                }
            }
        }


        /// <summary>
        /// 获取架构树节点填充情况
        /// </summary>
        /// 其中key = 一级节点的Id 就是框架视点， value = 二级节点的Id集合 就是对应的视点元素
        /// <returns></returns>
        private Dictionary<string, List<string>> GetCheckedNodeResult()
        {
            // A checked parent is always included, with an empty list if none of its children is
            // checked. An unchecked parent is included only when at least one child is checked.
            // Example: A checked with a1 checked and a2 not gives A→[a1]. C checked with no
            // checked children gives C→[]. B unchecked with no checked children is omitted.
            Dictionary<string, List<string>> rtnResult = new Dictionary<string, List<string>>();
            if (TreeModelDataSource.Count > 0)
            {
                // Iterates a snapshot copy of the collection rather than the live collection.
                foreach (var parentEntity in TreeModelDataSource.ToList())
                {
                    if (parentEntity.IsChecked)
                    {
                        List<MTreeNodeEntity> childNodes = parentEntity.SubNodes.ToList().FindAll(n => n.IsChecked == true);
                        rtnResult[parentEntity.Id] = childNodes.Select(n => n.Id).ToList();  // 应该是存架构包的id和视图扩充定义的id
                    }
                    else
                    {
                        List<MTreeNodeEntity> subNodes = parentEntity.SubNodes.ToList().FindAll(n => n.IsChecked == true);
                        if (subNodes?.Count > 0)
                        {
                            rtnResult[parentEntity.Id] = subNodes.Select(m => m.Id).ToList();
                        }
                    }
                }
            }

            return rtnResult;
        }

        /// <summary>
        /// 关闭窗口并将选中的架构视图添加到工程
        /// </summary>
        private async void OKBtnClick()
        {
            // The window is closed with a true result before the selection is applied.
            try
            {
                CloseWindow(true);

                var resultDic = GetCheckedNodeResult();
                // An empty selection skips the progress display and adds nothing.
                if (resultDic.Count > 0)
                {
                    ProgressService.Instance().Show("正在加载架构视图...", "");
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        string projectKey = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                        // All additions below fall between BeginTransactionCommandSet and
                        // EndTransactionCommandSet, grouping them under one transaction.
                        WholeCommandService.Instance().BeginTransactionCommandSet("架构视图");
                        var productDataItems = new List<DataItem>();

                        foreach (var item in resultDic)
                        {
                            // Each top-level key becomes a data item under the project key. Its
                            // children are created with this item's Id as their parent, so the
                            // parent must be created first.
                            var dataItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, item.Key, projectKey);
                            if (dataItem != null)
                            {
                                // The name comes from the tree node because the result dictionary
                                // holds only ids. If the node is not found, the parent item is
                                // still added without a Value.
                                MTreeNodeEntity parentEntity = currentFrameEntityNodes?.Find(o => o.Id == item.Key);
                                if (parentEntity != null)
                                    dataItem.Value = parentEntity.Name;
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, ProjectExtends.TransformBusinessModel(dataItem)); //添加一、二级节点映射
                                productDataItems.Add(dataItem);
                                foreach (var customId in item.Value)
                                {
                                    var customDataItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, customId, dataItem.Id);
                                    if (customDataItem != null)
                                    {

                                        // Unlike the parent, a child item is added only when its
                                        // tree node is found, so every added child carries the
                                        // node's name.
                                        MTreeNodeEntity childEntity = (parentEntity != null) ? parentEntity.SubNodes.ToList().Find(x => x.Id == customId) : null;
                                        if (childEntity != null)
                                        {
                                            customDataItem.Value = childEntity.Name;
                                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, ProjectExtends.TransformBusinessModel(customDataItem));
                                            productDataItems.Add(customDataItem);
                                        }
                                    }
                                }
                            }
                        }

                        // All collected items are passed to the product tree in one call after the
                        // loop.
                        ProductTreeServiceProxyer.Instance().AddTreeNodes(productDataItems);
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    });
                    ProgressService.Instance().Close();
                }
            }
            catch (Exception)
            {
                // Any exception from closing the window, building the result or the dispatched
                // work is absorbed here. Finally then closes the progress display on every path.
                ProgressService.Instance().Close();
            }
            finally
            {
                ProgressService.Instance().Close();
            }
        }

        private void CancelBtnClick()
        {
            CloseWindow(false);
        }

        /// <summary>
        /// Both commands set the states on the shared nodes first, then assign a fresh collection
        /// wrapping those same nodes.
        /// </summary>
        void SetAllNodeIsChecked()
        {
            SetAllNodeChecked(true);
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(this.currentFrameEntityNodes);
        }

        void ClearAllNodeIsChecked()
        {
            SetAllNodeChecked(false);
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(this.currentFrameEntityNodes);
        }




        #endregion

        #endregion

    }



}
