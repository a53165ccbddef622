/*
 * Backs the show-related-elements dialog. InitData takes the selected model element and builds a
 * caption from the name of its customization's target schema. It then collects the kinds of
 * relations that have the element as source or target into a checkable tree, with one node per
 * distinct SchemaId. The view binds combo boxes, the numeric up-down and the check boxes to the
 * string and bool properties here. The caller reads the result back through ExpandRelationItem,
 * Scope, Depth, SelectedRelations and the two Is... flags, which turn the displayed option strings
 * into enum values on every read. AllNodeDatas is the staging list shared by AddRelationDataItem
 * and the tree rebuild, so SelectedRelations stays empty until InitData has filled the tree.
 */
using ReactiveUI;
using System.Collections.Generic;
using System;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using Serilog;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Avalonia.Media.Transformation;


namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class DisplayRelateElementViewModel : ViewModelBase
    {
        /// <summary>
        /// 相关元素数据
        /// </summary>
        private List<TreeNodeData> AllNodeDatas = new List<TreeNodeData>();

        #region 属性
        #region 显示相关控件属性
        /// <summary>
        /// 顶部modal设置
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();

        /// <summary>
        /// 类型模型显示
        /// </summary>
        private string _ClassModelCaption;

        /// <summary>
        /// 选择连接线类
        /// </summary>
        private string _SelectedRelation = "双向";

        /// <summary>
        /// 选择查找范围
        /// </summary>
        private string _SelectedScope = "整个工程";

        /// <summary>
        /// 选择查找深度
        /// </summary>
        private string _SelectedDepth = "确定";

        /// <summary>
        /// UpDown数值
        /// </summary>
        private int _DepthNum = 1;

        /// <summary>
        /// NUD控件禁用
        /// </summary>
        private bool _IsNumUpDownEnable = true;

        /// <summary>
        /// 建立新符号
        /// </summary>
        private bool _SymbolIsChecked = true;

        /// <summary>
        /// 关系重新布局
        /// </summary>
        private bool _LayoutIsChecked = true;

        /// <summary>
        /// 传递树结构信息
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeModelDataSource;
        private MTreeNodeEntity _SelectedModelData;

        #endregion
        #endregion

        #region 显示相关json文件结构数据
        /// <summary>
        /// 构造方法
        /// </summary>
        public DisplayRelateElementViewModel()
        {
            // The TitleViewModel field initializer has already created the instance, so InitTitle
            // can set its text here.
            InitTitle();
            // Starting with an empty collection lets GetSelectedRelations read it even when
            // InitData finds no relations.
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
        }

        /// <summary>
        /// 选择类型赋值
        /// </summary>
        public ExpandRelation ExpandRelationItem
        {
            // Recomputed from the current combo text on each read, so it never raises its own
            // change notification.
            get { return GetExpandRelation(); }
        }

        /// <summary>
        /// 查找范围
        /// </summary>
        public FindScope Scope
        {
            get { return GetFindScope(); }
        }

        /// <summary>
        /// 查找深度
        /// </summary>
        public FindDepth Depth
        {
            get { return GetFindDepth(); }
        }

        /// <summary>
        /// SchemaIds, stored as KindID, of the tree nodes that are checked when this is read.
        /// </summary>
        public List<string> SelectedRelations
        {
            get { return GetSelectedRelations(); }
        }

        /// <summary>
        /// 是否始终新建符号
        /// </summary>
        public bool IsAlwaysCreateNewSymbols
        {
            get
            {
                return SymbolIsChecked;
            }
        }

        /// <summary>
        /// 是否关联布局元素
        /// </summary>
        public bool IsLayoutRelatedElements
        {
            get
            {
                return LayoutIsChecked;
            }
        }
        #endregion

        #region get/set方法
        /// <summary>
        /// 顶部modal
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        /// <summary>
        /// 类元素显示
        /// </summary>
        public string ClassModelCaption
        {
            get { return _ClassModelCaption; }
            set { this.RaiseAndSetIfChanged(ref _ClassModelCaption, value); }
        }

        /// <summary>
        /// 选择类型值
        /// </summary>
        public string SelectedRelation
        {
            get { return _SelectedRelation; }
            set { this.RaiseAndSetIfChanged(ref _SelectedRelation, value); }
        }

        /// <summary>
        /// 查找范围
        /// </summary>
        public string SelectedScope
        {
            get { return _SelectedScope; }
            set { this.RaiseAndSetIfChanged(ref _SelectedScope, value); }
        }

        /// <summary>
        /// 查找深度
        /// </summary>
        public string SelectedDepth
        {
            get { return _SelectedDepth; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedDepth, value);
                // The depth up-down is enabled only while the definite option text is selected,
                // and any other text disables it. RaiseAndSetIfChanged runs first, so listeners
                // see the new SelectedDepth before the enable flag changes.
                this.IsNumUpDownEnable = value == "确定";
            }
        }

        /// <summary>
        /// UpDown数值
        /// </summary>
        public int DepthNum
        {
            get { return _DepthNum; }
            set { this.RaiseAndSetIfChanged(ref _DepthNum, value); }
        }

        /// <summary>
        /// NUD控件禁用
        /// </summary>
        public bool IsNumUpDownEnable
        {
            get { return _IsNumUpDownEnable; }
            set { this.RaiseAndSetIfChanged(ref _IsNumUpDownEnable, value); }
        }
        /// <summary>
        /// 传递树结构data
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource
        {
            get => _TreeModelDataSource;
            set { this.RaiseAndSetIfChanged(ref _TreeModelDataSource, value); }
        }

        /// <summary>
        /// 表示树结构选中
        /// </summary>
        public MTreeNodeEntity? SelectedModelData
        {
            get => _SelectedModelData;
            set
            {
                _SelectedModelData = value;
            }
        }
        /// <summary>
        /// 总是新建符号
        /// </summary>
        public bool SymbolIsChecked
        {
            get { return _SymbolIsChecked; }
            set { this.RaiseAndSetIfChanged(ref _SymbolIsChecked, value); }
        }
        /// <summary>
        /// 关系重新布局
        /// </summary>
        public bool LayoutIsChecked
        {
            get { return _LayoutIsChecked; }
            set { this.RaiseAndSetIfChanged(ref _LayoutIsChecked, value); }
        }
        #endregion
        #region 实例方法
        /// <summary>
        /// 初始化TitleModal
        /// </summary>
        private void InitTitle()
        {
            TitleViewModel.Title = "显示相关元素";
            TitleViewModel.Description = "在图中显示与所选模型元素相关的符号。指定在搜索相关元素时要使用的关系类型，并选择搜索相关元素的范围。";
        }

        /// <summary>
        /// 对UC页面的CheckBox赋值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="ConnectLineSchemaIds"></param>
        public void InitData(global::MelveRel.AppFrame.Interface.DataItem dataItem, string[] ConnectLineSchemaIds = null)
        {
            // The caption is set before the tree and both share one try block. An exception in
            // SetTextEdit, for example when SingleApp has no current work, also skips the tree and
            // is only written to the console. ConnectLineSchemaIds names the kinds to pre-check,
            // and null leaves every node unchecked.
            try
            {
                //类元素赋值显示  
                SetTextEdit(dataItem);
                InitCheckBoxListRelations(dataItem, ConnectLineSchemaIds);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("InitData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Customization值打印
        /// </summary>
        /// <param name="dataItem"></param>
        private void SetTextEdit(global::MelveRel.AppFrame.Interface.DataItem dataItem)
        {
            string SelectedText = string.Empty;
            // Only the first CustomizationTarget of the customization whose Id equals the
            // element's SchemaId is used to find a schema, and that schema's NameAs prefixes the
            // caption.
            var data = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == dataItem.SchemaId);
            if (data?.CustomizationTarget?.Length > 0)
            {
                string targetSchema = data.CustomizationTarget[0];
                var schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(s => s.Id == targetSchema);
                if (schemaItem != null)
                {
                    SelectedText = schemaItem.NameAs;
                }
            }
            //顶部Elements
            string TopText = string.IsNullOrEmpty(SelectedText) ? dataItem.Value : SelectedText + " " + dataItem.Value;
            this.ClassModelCaption = TopText;
        }

        /// <summary>
        /// 查找相关元素
        /// </summary>
        private void InitCheckBoxListRelations(global::MelveRel.AppFrame.Interface.DataItem dataItem, string[] ConnectLineSchemaIds)
        {
            try
            {
                //1、从Source
                List<global::MelveRel.AppFrame.Interface.DataItem> outgoingRelations;
                // Outgoing relations are added before incoming ones. If a SchemaId appears in
                // both, the DataId of the outgoing item is kept.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out outgoingRelations))
                {
                    foreach (var item in outgoingRelations)
                    {
                        // Items without a SchemaId are skipped because tree nodes are identified
                        // by SchemaId.
                        if (!string.IsNullOrEmpty(item.SchemaId))
                        {
                            AddRelationDataItem(item);
                        }
                    }
                }
                //2、从Target
                List<global::MelveRel.AppFrame.Interface.DataItem> incomingRelations;
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out incomingRelations))
                {
                    foreach (var item in incomingRelations)
                    {
                        if (!string.IsNullOrEmpty(item.SchemaId))
                        {
                            AddRelationDataItem(item);
                        }
                    }
                }
                // When nothing was collected, TreeModelDataSource keeps its previous collection
                // instead of being replaced with an empty one.
                if (AllNodeDatas.Count > 0)
                {
                    List<MTreeNodeEntity> ModelList = new List<MTreeNodeEntity>();
                    foreach (var item in AllNodeDatas)
                    {
                        bool Issure = false;
                        if (ConnectLineSchemaIds!=null)
                        {
                          Issure =  ConnectLineSchemaIds.Contains(item.SchemaId);
                        }
                        // Each node gets a fresh Guid as its Id, and KindID carries the SchemaId
                        // that GetSelectedRelations returns. Example: ConnectLineSchemaIds {"A"}
                        // with collected kinds A and B checks A and leaves B unchecked.
                        MTreeNodeEntity mTreeNode = new MTreeNodeEntity() { Id = Guid.NewGuid().ToString(), Name = item.Name, KindID = item.SchemaId, IsChecked = Issure };
                        ModelList.Add(mTreeNode);
                    }
                    // Assigning a new collection through the setter raises a single change
                    // notification for TreeModelDataSource.
                    TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(ModelList);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// 添加Source和Target数据
        /// </summary>
        /// <param name="dataItem"></param>
        private void AddRelationDataItem(global::MelveRel.AppFrame.Interface.DataItem dataItem)
        {
            try
            {
                //不存在相同connectline
                if (AllNodeDatas.Find(o => o.SchemaId == dataItem.SchemaId) == null)
                {
                    //赋值
                    string SelectedText = string.Empty;
                    var data = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == dataItem.SchemaId);
                    if (data?.CustomizationTarget?.Length > 0)
                    {
                        string targetSchema = data.CustomizationTarget[0];
                        var schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(s => s.Id == targetSchema);
                        if (schemaItem != null)
                        {
                            SelectedText = schemaItem.NameAs;
                        }
                    }
                    // Name stays empty when no schema name is resolved, and Path is left unset.
                    AllNodeDatas.Add(new TreeNodeData { Id = Guid.NewGuid().ToString(), Name = SelectedText, DataId = dataItem.Id, SchemaId = dataItem.SchemaId });
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("AddRelationDataItem异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 展开关系ExpandRelation
        /// </summary>
        /// <returns></returns>
        private ExpandRelation GetExpandRelation()
        {
            ExpandRelation result = new ExpandRelation();
            result = _SelectedRelation switch
            {
                "入向" => ExpandRelation.Incoming,
                "出向" => ExpandRelation.Outgoing,
                _ => ExpandRelation.Both,
            };
            return result;
        }

        /// <summary>
        /// 查找范围FindScope
        /// </summary>
        /// <returns></returns>
        private FindScope GetFindScope()
        {
            FindScope result = new FindScope();
            // The package text maps to Package, while the whole-project text and any unrecognised
            // text map to WholeProject.
            result = _SelectedScope switch
            {
                "整个工程" => FindScope.WholeProject,
                "包" => FindScope.Package,
                _ => FindScope.WholeProject,
            };
            return result;
        }

        /// <summary>
        /// 查找深度
        /// </summary>
        /// <returns></returns>
        private FindDepth GetFindDepth()
        {
            FindDepth result = new FindDepth();
            // Unrecognised text falls back to Indefinite. DepthNum is not consulted here and is
            // read separately by callers.
            result = _SelectedDepth switch
            {
                "不确定" => FindDepth.Indefinite,
                "确定" => FindDepth.Definite,
                _ => FindDepth.Indefinite,
            };
            return result;
        }

        /// <summary>
        /// 得到选择的关系
        /// </summary>
        /// <returns></returns>
        private List<string> GetSelectedRelations()
        {
            List<string> lstRelation = new List<string>();
            try
            {
                // If anything throws here, for example because TreeModelDataSource is null, the
                // list collected so far is returned and nothing is logged.
                var TreeNodeList = TreeModelDataSource.ToList().FindAll(o => o.IsChecked == true);
                if (TreeNodeList?.Count > 0)
                {
                    TreeNodeList.ForEach(item =>
                    {
                        lstRelation.Add(item.KindID);
                    });
                }
            }
            catch (Exception)
            {

            }
            return lstRelation;
        }
        #endregion
    }
    /// <summary>
    /// Staging record for one relation kind. Id is a fresh Guid, DataId is the relation item's Id,
    /// SchemaId is its kind and Name is the resolved NameAs or an empty string.
    /// </summary>
    public class TreeNodeData
    {
        public string Name;
        public string Path;
        public string Id;
        public string DataId;
        public string SchemaId;
    }
}
