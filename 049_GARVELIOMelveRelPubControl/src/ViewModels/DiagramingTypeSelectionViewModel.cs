/*
 * Lists the current work's diagram types in a check tree, grouped under one category node per
 * distinct category, and reports which ones the user checked. Set SelectedDataIds before calling
 * InitData so that those diagrams start out checked. InitData fills the title and then builds the
 * tree from SingleApp's current work. SelectedResult reads the checked nodes back and leaves out
 * the category nodes. SearchText and ClearCheckCommand pass straight through to the tree view
 * model.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reflection;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 选择图表类型
    /// </summary>
   public class DiagramingTypeSelectionViewModel: ViewModelBase
    {
        private TitleViewModel titleViewModel;
        private UcCheckTreeViewModel ucCheckTreeViewModel;
        private string searchText;
        private List<MTreeNodeEntity> dataSource=new List<MTreeNodeEntity>();
        /// <summary>
        /// Reused by SelectedResult: it is cleared on every read, so a list a caller got earlier
        /// changes when the property is read again.
        /// </summary>
        private List<string> selections = new List<string>();
        

        /// <summary>
        /// Both child view models exist from construction, so bindings see non-null objects even
        /// before InitData runs.
        /// </summary>
        public DiagramingTypeSelectionViewModel ()
        {
            titleViewModel= new TitleViewModel();
            ucCheckTreeViewModel = new UcCheckTreeViewModel();
            ClearCheckCommand = ReactiveUI.ReactiveCommand.Create(ClearCheckNode);
        }


        /// <summary>
        /// Ids of diagrams to check when the tree is built. They are only read during InitData, so
        /// setting them afterwards has no effect until the next InitData.
        /// </summary>
        public List<string> SelectedDataIds { get; set; }

        /// <summary>
        /// Recomputed on every read. Category nodes carry the Package schema id as KindID and are
        /// skipped, so only diagram ids are returned.
        /// </summary>
        public List<string> SelectedResult
        {
            get 
            {
                selections.Clear();
                var datas = ucCheckTreeViewModel.GetSelectModelDatas();
                foreach(var data in datas)
                {
                    if (data.KindID != CustomizationExtend.ToSchemaId("Package"))
                    {
                        selections.Add(data.Id);
                    }
                }
                return selections;
            }
        }

        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        public UcCheckTreeViewModel UcCheckTreeViewModel
        {
            get { return ucCheckTreeViewModel; }
            set { this.RaiseAndSetIfChanged(ref ucCheckTreeViewModel, value); }
        }

        /// <summary>
        /// The setter raises no change notification. It reapplies the tree filter on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public string SearchText 
        {
            get
            {
                return this.searchText;
            }
            set
            {
                this.searchText = value;
                ucCheckTreeViewModel.ApplySearchFilter(value);
            }
        }

        /// <summary>
        /// 清除全选
        /// </summary>
        public ReactiveUI.ReactiveCommand<Unit, Unit> ClearCheckCommand { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitData()
        {
            InitTitleViewModel();
            InitUcCheckTreeViewModel();
        }

        private void InitTitleViewModel()
        {
            titleViewModel.Title = "选择图表类型";
            titleViewModel.Description = "请选择要配置的图、表格、矩阵。";

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string path = "Assets.文档生成94.png";
                    using (var stream = assembly.GetManifestResourceStream(path))
                {
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("加载弹窗图标异常:"+ex.Message);

            }

        }

        private void InitUcCheckTreeViewModel()
        {
            // Each call replaces the stored list and rebuilds the whole tree, so checks made
            // earlier are lost unless they are in SelectedDataIds.
            dataSource = GetDataSource();

            ucCheckTreeViewModel.InitData(dataSource);
        }

        /// <summary>
        /// Groups diagrams by category in order of first appearance. For example, A in X, B in Y
        /// and C in X give X holding A and C, then Y holding B.
        /// </summary>
        private List<MTreeNodeEntity> GetDataSource()
        {
            List<MTreeNodeEntity> treeNodes = new List<MTreeNodeEntity>();

            //获取元图
            List<MetaDiagram> diagrams = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
            // Without this guard, the Contains call in CreateNodeEntity would throw on a null
            // list.
            if (SelectedDataIds == null)
            {
                SelectedDataIds = new List<string>();
            }
            foreach (var item in diagrams)
            {
                MTreeNodeEntity pnode = null;
                if (treeNodes.Exists(o => o.Name == item.Category) == false)
                {
                    // Category ids are fresh GUIDs, so they differ between builds and must not be
                    // stored.
                    pnode = new MTreeNodeEntity
                    { 
                        Id = Guid.NewGuid().ToString(),
                        Name = item.Category, 
                        KindID = CustomizationExtend.ToSchemaId("Package"), 
                        IsExpanded = true 
                    };
                    treeNodes.Add(pnode);
                }
                else
                {
                    pnode = treeNodes.Find(o => o.Name == item.Category);

                }
                pnode.SubNodes.Add(CreateNodeEntity(item,pnode.Id));
            }
            return treeNodes;
        }

        /// <summary>
        /// 创建节点实体
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private MTreeNodeEntity CreateNodeEntity(MetaDiagram item, string pid)
        {
            // KindID is the diagram id, which is what lets SelectedResult tell these leaves apart
            // from Package category nodes.
            MTreeNodeEntity node = new MTreeNodeEntity()
            {
                Id = item.Id,
                Pid = pid,
                Name = item.Caption,
                KindID = item.Id,
            };
            if(SelectedDataIds.Contains(node.Id))
            {
                node.IsChecked = true;
            }
            return node;
        }

        /// <summary>
        /// 清除全选
        /// </summary>
        private void ClearCheckNode()
        {
            // Only the tree's checks are cleared; SelectedDataIds stays as it is, so a later
            // InitData checks those diagrams again.
            ucCheckTreeViewModel.ClearCheckNode();
        }

    }
}
