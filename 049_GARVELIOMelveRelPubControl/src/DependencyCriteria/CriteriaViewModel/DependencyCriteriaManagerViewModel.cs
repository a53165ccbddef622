/*
 * Backs an editor for dependency-criteria expressions. It turns a list of
 * callExpressionSpecification objects into a tree of simple-navigation, metachain,
 * implied-relation and create-operation nodes, returns an editing control for the selected node,
 * and writes edits back into that same list. InitData must run first; it fills
 * CriteriaTreeDataSource, and TreeModelDataSource mirrors that list for binding. Selecting a node
 * goes through SetCaptionAndBtnEnable and GetContentUIByTreeNodeData, whose child view models call
 * back into the Modify… handlers; those handlers act on SelectedModelData. SureClick saves the
 * open page, drops empty metachain and implied-relation data, and fills DisplayText.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Media;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// Keeps two lists of the same top-level node objects: CriteriaTreeDataSource is the working
    /// list and TreeModelDataSource is the bound copy. Children live in each node's SubNodes and
    /// are shared, so a child edit shows in both, but adding or removing a top-level node has to be
    /// done on both lists. Nodes point back to their data through Tag2, which holds the
    /// callExpressionSpecification they were built from.
    /// </summary>
    public class DependencyCriteriaManagerViewModel : ViewModelBase
    {
        #region Event
        /// <summary>
        /// InitTreeData invokes this with the node to select by default, which is the first
        /// simple-navigation node. The null-conditional invoke does nothing when no handler is
        /// attached, and InitData is the only caller, so the handler has to be set before InitData
        /// runs.
        /// </summary>
        public Action<MTreeNodeEntity> SetDefaultSelectNodeEntityHandle;
        #endregion
        #region private
        /// <summary>
        /// Each of these view fields receives the view that GetContentUIByTreeNodeData builds for
        /// its node kind, replacing the previous one on every selection. The rest of this class
        /// reads back only CurrentContentUI.
        /// </summary>
        private UcSimpleNavigationEditView simpleNavigation;
        private UcCreateOperationView createOperation;
        private UcMetachainNavigationEditView metachainNavigation;
        private UcImpliedRelationEditView impliedRelationEdit;
        private UcOperationNameAndStyleView operationNameStyle;
        /// <summary>
        /// 其他视图编辑带值的属性值编辑界面
        /// </summary>
        private UcWithValueOfChildView withValueOfChild;
        /// <summary>
        /// Holds the control last returned by GetContentUIByTreeNodeData. It is null when the node
        /// kind has no editor or building the editor threw. SureClick saves this page's data first,
        /// and ModifyOrAddTreeNodeByCallExpressionData pushes the new name into its view model.
        /// </summary>
        private UserControl CurrentContentUI;

        /// <summary>
        /// The working expression list. InitData stores the caller's reference rather than a copy,
        /// so every Add and Remove in this class changes the caller's list. Several methods create
        /// an empty list here when it is still null before adding to it.
        /// </summary>
        private List<callExpressionSpecification> _CallExpressionDatas;

        /// <summary>
        /// Element type ids that the schema lookups use when converting between expressions and
        /// relation line items. It is set from outside through EleTypes. When it is null or empty,
        /// the property-matching branches are skipped and properties resolve to no schema item.
        /// </summary>
        private List<string> _EleTypes;

        /// <summary>
        /// Captions collected by SureClick for the caller. It stays null until SureClick first runs
        /// and is replaced with a new list on each run, so captions never pile up across runs.
        /// </summary>
        private List<string> _DisplayText;
        /// <summary>
        /// 模型树形数据源集合
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeModelDataSource;
        /// <summary>
        /// 选中的树形模型数据源
        /// </summary>
        private MTreeNodeEntity _SelectedModelData;
        /// <summary>
        /// 节点标题
        /// </summary>
        private string _NodeCaption;

        /// <summary>
        /// 真实的内部命名空间字符
        /// </summary>
        string xmlnsValue = "http://www.nomagic.com/schemas/MagicDraw/StructuredExpression/2013";
        /// <summary>
        /// This and the field above are the namespace texts stamped on every expression and
        /// argument this class creates. CreateLookupArgumentData writes the same schema-instance
        /// text as a literal instead of reading this field.
        /// </summary>
        string xmlnsxsiValue = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// 节点类型和显示名称对应键值对
        /// </summary>
        private Dictionary<string, string> NodeKindCNNameDic = new Dictionary<string, string>
        {
            {NodeKind.None_DC.ToString(),string.Empty},
            {NodeKind.DependencyCriteria_DC.ToString(),"依赖准则" },
            {NodeKind.SimpleNavigation_DC.ToString(),"简单导航"},
            {NodeKind.CreateOperation_DC.ToString(),"创建操作"},
            {NodeKind.ImpliedRelation_DC.ToString(),"隐含关系"},
            {NodeKind.MetachainNavigation_DC.ToString(),"元链导航"},
            {NodeKind.Context_DC.ToString(),"上下文"},
            {NodeKind.Element_DC.ToString(),"元素"},
            {NodeKind.Criteria_DC.ToString(),"准则" },
            {NodeKind.Body_DC.ToString(),"主体" },
            {NodeKind.Source_DC.ToString(),"源" },
            {NodeKind.Target_DC.ToString(),"目标" },
            {NodeKind.arg_DC.ToString(),"参数" },
            {NodeKind.IncludeDirect_DC.ToString(),"包含最近" },
            {"NestedOperation","嵌套操作" }
        };

        /// <summary>
        /// 初始化树形界面数据集合
        /// </summary>
        private List<MTreeNodeEntity> CriteriaTreeDataSource = new List<MTreeNodeEntity>();
        /// <summary>
        /// 标题视图模型
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the title and an empty bound collection before wiring the commands; the tree
        /// stays empty until InitData runs. OKCommand runs SureClick and RemoveSelectedNodeCommand
        /// runs RemoveSelectedNodeData, both against whatever state exists when they fire.
        /// </summary>
        public DependencyCriteriaManagerViewModel()
        {
            InitUiData();
            OKCommand = ReactiveCommand.Create(SureClick);
            RemoveSelectedNodeCommand = ReactiveCommand.Create(RemoveSelectedNodeData);
        }
        #endregion

        #region Public Property
        /// <summary>
        /// A plain get/set with no change notification. Setting it replaces the working list but
        /// does not rebuild the tree; only InitData does both.
        /// </summary>
        public List<callExpressionSpecification> CallExpressionDatas
        {
            get { return _CallExpressionDatas; }
            set
            {
                _CallExpressionDatas = value;
            }
        }

        /// <summary>
        /// A plain get/set with no change notification. The list is read at conversion time, so
        /// changing it affects later schema lookups without reloading the tree.
        /// </summary>
        public List<string> EleTypes
        {
            get { return _EleTypes; }
            set
            {
                _EleTypes = value;
            }
        }

        /// <summary>
        /// Read-only. SureClick rebuilds it from the captions of simple-navigation items and the
        /// names of non-empty metachain and implied-relation nodes.
        /// </summary>
        public List<string> DisplayText
        {
            get { return _DisplayText; }
        }

        /// <summary>
        /// Bound to SureClick, which is also public and can be called directly with the same
        /// effect.
        /// </summary>
        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }

        /// <summary>
        /// Bound to RemoveSelectedNodeData. RemoveIsEnable, set by SetCaptionAndBtnEnable, is the
        /// flag meant to gate it for the root and create-operation nodes.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveSelectedNodeCommand { get; set; }
        /// <summary>
        /// 标题视图模型
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value);
            }
        }
        /// <summary>
        /// 模型树形数据源集合
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource
        {
            get { return _TreeModelDataSource; }
            // The bound collection of top-level nodes. Several methods replace it with a new
            // ObservableCollection over the same node objects, so that the property-change
            // notification makes the tree rebind after nested SubNodes edits that the collection
            // itself does not report.
            set { this.RaiseAndSetIfChanged(ref _TreeModelDataSource, value); }
        }
        /// <summary>
        /// 选中的树形模型数据源
        /// </summary>
        public MTreeNodeEntity SelectedModelData
        {
            // The setter raises no change notification. The rename, style, checked-value and
            // remove handlers all act on this node, so it must point at the node whose editor is
            // open before those callbacks fire.
            get { return _SelectedModelData; }
            set
            {
                _SelectedModelData = value;
            }
        }
        /// <summary>
        /// 节点标题
        /// </summary>
        public string NodeCaption
        {
            get { return _NodeCaption; }
            set { this.RaiseAndSetIfChanged(ref _NodeCaption, value); }
        }

        private bool _RemoveIsEnable;

        /// <summary>
        /// Raises change notification so a bound delete button updates. Its value comes from
        /// SetCaptionAndBtnEnable.
        /// </summary>
        public bool RemoveIsEnable
        {
            get { return _RemoveIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveIsEnable, value); }
        }

        #endregion

        #region 初始化界面数据
        /// <summary>
        /// 初始化界面数据
        /// </summary>
        private void InitUiData()
        {
            // The title comes first, then an empty tree collection, then the default caption. The
            // order only matters in that NodeCaption raises change notification after the other
            // state is ready.
            InitTitleImageInfo();
            InitDefaultColloectionData();
            NodeCaption = "依赖准则";
        }

        /// <summary>
        /// 初始化标题
        /// </summary>
        private void InitTitleImageInfo()
        {
            // Title and description are assigned before the bitmap is loaded from a relative path.
            // If the file cannot be opened, the exception is only printed, the texts stay set, and
            // Image keeps its previous value.
            try
            {
                TitleViewModel.Title = "编辑关系准则";
                TitleViewModel.Description = "选择并指定操作来表示元素之间的关系，如果指定了服务器操作，则依赖矩阵单元格或关系图中将根据所有这些操作表示关联。";
                TitleViewModel.Image = new Bitmap("Images/Assets/L_依赖标准.png");
            }
            catch (Exception ex)
            {
                // 如果文件路径不正确或文件不存在等，则捕获异常
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 初始化默认树形集合数据源
        /// </summary>
        private void InitDefaultColloectionData()
        {
            // Gives the bound tree a non-null collection before any data exists, so bindings have
            // something to enumerate.
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
        }
        #endregion

        #region 数据处理
        /// <summary>
        /// 传入或解析得到CallExpressionSpecification数据对象，并对其目标元素进行判断和得到其依赖准则语言
        /// </summary>
        /// <param name="callExpressions"></param>
        public void InitData(List<callExpressionSpecification> callExpressions)
        {
            // Keeps the caller's reference and then rebuilds the whole tree from it. A null list
            // is accepted: the metachain and implied-relation steps create an empty list when they
            // add their default entries.
            _CallExpressionDatas = callExpressions;
            InitTreeData();
        }
        #region 树形节点数据处理
        /// <summary>
        /// 初始化树形节点数据
        /// </summary>
        private void InitTreeData()
        {
            // The top-level order is fixed: root, simple-navigation nodes, metachain nodes,
            // implied-relation nodes, and the create-operation node last.
            // CreateGroupItemBySelectOpt inserts new groups just before that last node. Every
            // top-level node has an empty Pid, which RemoveDataSourceEntity and
            // CreateGroupItemBySelectOpt use to tell roots from children.
            try
            {
                #region 初始化树形节点数据源
                // A new list is created on each call, so calling InitData again discards the
                // earlier tree instead of appending to it.
                CriteriaTreeDataSource = new List<MTreeNodeEntity>();
                MTreeNodeEntity RootNode = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "依赖准则",
                    Pid = "",
                    DataId = "",
                    OwnerId = "",
                    KindID = NodeKind.DependencyCriteria_DC.ToString(),
                };
                CriteriaTreeDataSource.Add(RootNode);
                #region 简单导航节点处理
                InitSimpleNavData();

                #endregion
                #region 元链导航节点处理
                InitMetachainNavData();
                #endregion
                #region 隐含关系节点处理
                InitImpliedRelationData();
                #endregion

                // The create-operation node carries no data and no children.
                // CreateGroupItemBySelectOpt finds it by its name "创建操作" to place new groups ahead
                // of it.
                MTreeNodeEntity CreateOptNode = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "创建操作",
                    Pid = "",
                    DataId = "",
                    OwnerId = "",
                    KindID = NodeKind.CreateOperation_DC.ToString()
                };
                CriteriaTreeDataSource.Add(CreateOptNode);

                // The bound collection is a copy of the list that shares the node objects. Later
                // top-level additions and removals must be applied to both lists.
                TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(CriteriaTreeDataSource);

                // Index 1 is the first simple-navigation node, because InitSimpleNavData adds at
                // least one right after the root. With the root, that node, at least one
                // implied-relation node and the create-operation node, the count is above two once
                // every step has finished.
                if (CriteriaTreeDataSource.Count > 2)
                {
                    SetDefaultSelectNodeEntityHandle?.Invoke(CriteriaTreeDataSource[1]);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is printed and stops the build. If it is thrown before
                // TreeModelDataSource is reassigned, the bound tree keeps its previous contents
                // while CriteriaTreeDataSource is already partly rebuilt.
                Console.WriteLine("依赖准则InitTreeData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化简单导航节点数据
        /// </summary>
        private void InitSimpleNavData()
        {
            // Simple-navigation data comes grouped by key: "简单导航" for ungrouped calls and
            // "SIMPLE_GROUP_INDEX&n" for each group. Each key becomes one top-level node. When
            // there is no data, a single empty ungrouped node is added so the tree offers one to
            // edit.
            var SimpleNavDatas = GetCallDatasByNodeType("简单导航");
            if (SimpleNavDatas.Count == 0)
            {
                MTreeNodeEntity SimpleNavigationNode = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "简单导航",
                    Pid = "",
                    DataId = "",
                    OwnerId = "",
                    KindID = NodeKind.SimpleNavigation_DC.ToString()
                };
                CriteriaTreeDataSource.Add(SimpleNavigationNode);
            }
            else
            {
                foreach (var SimpleCallExpArr in SimpleNavDatas)
                {
                    MTreeNodeEntity SimpleNavigationNode = new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = "简单导航",
                        Pid = "",
                        DataId = "",
                        OwnerId = "",
                        KindID = NodeKind.SimpleNavigation_DC.ToString()
                    };
                    // A grouped key is split on '&'. For example, "SIMPLE_GROUP_INDEX&2" gives Tag
                    // "SIMPLE_GROUP_INDEX" and State 2. Those are the parts later code recombines
                    // as $"{Tag}&{State}" to find the group's calls again. The ungrouped node
                    // keeps its default Tag and State.
                    if (SimpleCallExpArr.Key != "简单导航")
                    {
                        SimpleNavigationNode.Tag = SimpleCallExpArr.Key.Split('&')[0];
                        // An empty part after '&' gives State 0. A non-numeric part makes
                        // int.Parse throw outside the inner try, so the exception reaches
                        // InitTreeData's catch and ends the tree build.
                        SimpleNavigationNode.State = string.IsNullOrEmpty(SimpleCallExpArr.Key.Split('&')[1]) ? 0 : int.Parse(SimpleCallExpArr.Key.Split('&')[1]);
                    }
                    CriteriaTreeDataSource.Add(SimpleNavigationNode);
                    List<callExpressionSpecification> SimpleCallDatas = SimpleCallExpArr.Value;
                    // This try covers only the child loop of one group. A call that throws, for
                    // example one with no taggedValues, ends that group's children without
                    // affecting the other groups.
                    try
                    {

                        foreach (var simpleCallData in SimpleCallDatas)
                        {
                            // Each call with a "name" entry becomes a None_DC child named by that
                            // entry and holds the call in Tag2. The editors and style handlers
                            // edit the call through Tag2. A call without a name entry gets no
                            // node.
                            if (simpleCallData.taggedValues.entry.Any())
                            {
                                Entry? Entry = simpleCallData.taggedValues?.entry.Find(o => o.key == "name");
                                if (Entry != null)
                                {
                                    MTreeNodeEntity CriteriaTreeData = new MTreeNodeEntity()
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        Name = Entry.value,
                                        Pid = SimpleNavigationNode.Id,
                                        DataId = "",
                                        OwnerId = SimpleNavigationNode.Id,
                                        KindID = NodeKind.None_DC.ToString(),
                                        Tag2 = simpleCallData
                                    };
                                    SimpleNavigationNode.SubNodes.Add(CriteriaTreeData);
                                    // Only argument[0] is shown as context. For example, a call
                                    // whose first argument symbol is THIS gets the child
                                    // "上下文=THIS". The child holds the same call in Tag2, and the
                                    // Context style handler uses it to reach argument[0].
                                    if (simpleCallData.argument != null)
                                    {
                                        MTreeNodeEntity SourceData = new MTreeNodeEntity()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Name = GetCNCaptionByNodeKindCNNameDic(NodeKind.Context_DC.ToString()) + "=" + simpleCallData.argument[0].symbol,
                                            Pid = CriteriaTreeData.Id,
                                            DataId = "",
                                            OwnerId = CriteriaTreeData.Id,
                                            KindID = NodeKind.Context_DC.ToString(),
                                            Tag2 = simpleCallData
                                        };
                                        CriteriaTreeData.SubNodes.Add(SourceData);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("InitSimpleNavData异常：" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化元链导航节点数据
        /// </summary>
        private void InitMetachainNavData()
        {
            var MetachainNavDatas = GetCallDatasByNodeType("元链导航");
            // When no sequence-expression call exists, a default one named "元链导航" is created and
            // added to the working list at once, so the editor and SureClick can find it by name.
            // SureClick removes it again while its chain is still empty.
            if (MetachainNavDatas.Count == 0)//说明界面打开时没有元链节点数据,添加一个空的元链导航节点
            {
                if(_CallExpressionDatas ==null)
                {
                    _CallExpressionDatas = new List<callExpressionSpecification>();
                }
                var CallData = CreateEmptyCallDataOfMetachainNav("元链导航");
                if (!_CallExpressionDatas.Contains(CallData))
                {
                    _CallExpressionDatas.Add(CallData);
                }
                MTreeNodeEntity? TreeNodeEntity = CreateTreeNodeByCallDataOfMetachainNav("元链导航",new List<callExpressionSpecification> { CallData });
                if (TreeNodeEntity != null)
                {
                    CriteriaTreeDataSource.Add(TreeNodeEntity);
                }
            }
            else
            {
                foreach (var MetachainNavData in MetachainNavDatas)
                {
                    // Only entries with at least one call whose chain has elements become tree
                    // nodes. A saved metachain call with an empty chain stays in the working list
                    // but gets no node.
                    bool IsChainNavigation = false;//判断该类别下是否有元链引导数据
                    foreach (callExpressionSpecification CallData in MetachainNavData.Value)
                    {
                        if (CallData.expression?.chain?.Count > 0)
                        {
                            IsChainNavigation = true;
                            break;
                        }
                    }
                    if (IsChainNavigation)
                    {
                        MTreeNodeEntity? MetachainNavEntity = CreateTreeNodeByCallDataOfMetachainNav(MetachainNavData.Key, MetachainNavData.Value);
                        if (MetachainNavEntity != null)
                        {
                            CriteriaTreeDataSource.Add(MetachainNavEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建空的元链导航节点数据
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private callExpressionSpecification CreateEmptyCallDataOfMetachainNav(string nodeName)
        {
            // The new call has a "name" entry equal to nodeName, which is the key
            // GetCallDatasByNodeType uses for metachain data. It also has a single THIS argument
            // and an ordered, unique sequence expression with an empty chain. Each call gets a
            // fresh DataStyle id.
            callExpressionSpecification callecpSpecifiacation = new callExpressionSpecification()
            {
                includeCustomTypes=false,
                includeSubtypes=true,
                xmlnames = xmlnsValue,
                taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>()
                    {
                          new Entry() { key="name",value=nodeName},
                    }
                },
                argument = new List<Argument> { new Argument() { xsitype = ArgumentType.UsingExpression, symbol = "THIS" , xmlnsxsi = xmlnsxsiValue } },
                expression = new Expression_() 
                { 
                 xsitype=ExpressionType.SequenceExpressionSpecification,
                 xmlnsxsi =xmlnsxsiValue,
                 includeCustomTypes=false,
                 includeSubtypes=true,
                 ordered = true,
                 unique = true,
                 chain =new List<Property_>(),
                },
                DataStyle = new DataStyleEntity()
                {
                    Id = Guid.NewGuid().ToString()
                }
            };
            return callecpSpecifiacation;
        }

        /// <summary>
        /// 根据从依赖准则表达式数据解析出的元链导航节点数据创建树形节点数据实体对象
        /// </summary>
        /// <param name="dicKey"></param>
        /// <param name="CallDatas"></param>
        /// <returns></returns>
        private MTreeNodeEntity? CreateTreeNodeByCallDataOfMetachainNav(string dicKey, List<callExpressionSpecification> CallDatas)
        {
            // Returns null only for an empty key. Tag2 holds the first call. A null list leaves
            // Tag2 null, while an empty list makes First throw out of this method, because the
            // initializer runs before the try block.
            if (!string.IsNullOrEmpty(dicKey))
            {
                MTreeNodeEntity NodeEntity = new MTreeNodeEntity() 
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = dicKey,
                    Pid = "",
                    DataId =  "",
                    OwnerId = "",
                    KindID = NodeKind.MetachainNavigation_DC.ToString(),
                    Tag2 = CallDatas?.First()
                };
                try
                {
                    if (CallDatas?.Count > 0)
                    {
                        // Adds one Context child for every argument of every call. For example,
                        // the default call with only a THIS argument gives the single child
                        // "上下文=THIS". Each child holds its call in Tag2.
                        foreach (callExpressionSpecification CallData in CallDatas)
                        {
                            if (CallData.argument?.Count > 0)
                            {
                                foreach (var arg in CallData.argument)
                                {
                                    MTreeNodeEntity ContextTreeData = new MTreeNodeEntity()
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        Name = GetCNCaptionByNodeKindCNNameDic(NodeKind.Context_DC.ToString()) + "=" + arg.symbol,
                                        Pid = NodeEntity.Id,
                                        DataId = "",
                                        OwnerId = NodeEntity.Id,
                                        KindID = NodeKind.Context_DC.ToString(),
                                        Tag2 = CallData
                                    };
                                    NodeEntity.SubNodes.Add(ContextTreeData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CreateTreeNodeByCallDataOfMetachainNav异常：" + ex.Message);
                }
                return NodeEntity;
            }
            return null;
        }

        /// <summary>
        /// 初始化隐含关系节点数据
        /// </summary>
        private void InitImpliedRelationData()
        {
            var ImpliedRelationDatas = GetCallDatasByNodeType("隐含关系");
            // When no focus-expression call exists, a default implied relation named "隐含关系" is
            // created, added to the working list and shown. SureClick removes it again if all
            // three of its lambda bodies are still empty.
            if (ImpliedRelationDatas.Count == 0)//说明界面打开时没有隐含关系节点数据,添加一个空的隐含关系节点
            {
                if (_CallExpressionDatas == null)
                {
                    _CallExpressionDatas = new List<callExpressionSpecification>();
                }
                var CallData = CreateEmptyCallDataOfImpliedRelation("隐含关系");
                if (!_CallExpressionDatas.Contains(CallData))
                {
                    _CallExpressionDatas.Add(CallData);
                }
                MTreeNodeEntity? TreeNodeEntity = CreateTreeNodeByCallDataOfImpliedRelation("隐含关系", new List<callExpressionSpecification> { CallData });
                if (TreeNodeEntity != null)
                {
                    CriteriaTreeDataSource.Add(TreeNodeEntity);
                }
            }
            else
            {
                foreach (var ImpliedRelationData in ImpliedRelationDatas)
                {
                    // CheckNode is true only while no implied-relation node has been added yet, so
                    // the first dictionary entry is always shown. A later entry is shown only if
                    // the first usingExpression argument of one of its calls (the criteria lambda
                    // in the default layout) has a non-empty body. For example, a second entry
                    // whose three lambdas are all empty gets no node.
                    bool CheckNode = !CriteriaTreeDataSource.Exists(o => o.KindID == NodeKind.ImpliedRelation_DC.ToString());
                    if (!CheckNode)
                    {
                        foreach (var CallData in ImpliedRelationData.Value)
                        {
                            List<Argument> Arguments = CallData.argument;

                            if (Arguments.Count > 0)
                            {
                                Argument? Arg = Arguments.Find(o => o.xsitype == ArgumentType.usingExpression);
                                if (Arg != null)
                                {
                                    CheckNode = Arg.body?.value?.Count > 0;
                                    if (CheckNode)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (CheckNode)
                    {
                        MTreeNodeEntity? ImpliedRelationEntity = CreateTreeNodeByCallDataOfImpliedRelation(ImpliedRelationData.Key, ImpliedRelationData.Value);
                        if (ImpliedRelationEntity != null)
                        {
                            CriteriaTreeDataSource.Add(ImpliedRelationEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建空的隐含关系节点数据
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private callExpressionSpecification CreateEmptyCallDataOfImpliedRelation(string nodeName)
        {
            #region 初始化调用绑定
            // Builds the argument layout the rest of the class relies on: one UsingExpression THIS
            // argument, then three usingExpression lambdas read by position as criteria, source
            // and target, then a booleanLiteral set to false.
            // ModifyOrAddTreeNodeByCallExpressionData, the style handler and the editor all index
            // the lambdas in this order.
            callExpressionSpecification creatCallData = new callExpressionSpecification
            {
                includeCustomTypes = false,
                includeSubtypes = true,
                xmlnames= xmlnsValue,
            };

            creatCallData.taggedValues = new TaggedValues()
            {
                entry = new List<Entry>()
                {
                      new Entry() { key="name",value=nodeName},
                }
            };
            creatCallData.argument = new List<Argument>();
            creatCallData.expression = new Expression_();
            creatCallData.DataStyle = new DataStyleEntity()
            {
                Id = Guid.NewGuid().ToString()
            };

            #region 表达式
            // The focus expression type is what GetCallDatasByNodeType uses to recognise
            // implied-relation data, so this replacement of the placeholder expression is
            // required. The element id text is passed through unchanged.
            Expression_ exp = new Expression_
            {
                xsitype = ExpressionType.focusExpressionSpecification,
                xmlnsxsi = xmlnsxsiValue,
                element = new Element_
                {
                    xsitype = "elementExpressionSpecification",
                    element = "_18_4beta_936029d_1455261988908_585055_4182"
                }
            };
            creatCallData.expression = exp;
            #endregion

            #region 参数
            Argument thisArg = new Argument
            {
                xsitype = ArgumentType.UsingExpression,
                xmlnsxsi = xmlnsxsiValue,
                symbol = "THIS"
            };
            creatCallData.argument.Add(thisArg);
            // Each call to CreateEmptyLamdaTypeArg builds a new argument, so the three lambdas do
            // not share a body list, and filling one leaves the others empty.
            creatCallData.argument.Add(CreateEmptyLamdaTypeArg());
            creatCallData.argument.Add(CreateEmptyLamdaTypeArg());
            creatCallData.argument.Add(CreateEmptyLamdaTypeArg());

            // This boolean is the value shown as the "包含最近" node and changed by
            // CheckedValueChangedMethod.
            Argument argBool = new Argument
            {
                xsitype = ArgumentType.booleanLiteral,
                xmlnsxsi = xmlnsxsiValue,
                value = false
            };
            creatCallData.argument.Add(argBool);
            #endregion

            #endregion

            return creatCallData;
        }

        /// <summary>
        /// 创建空的隐含关系Lamda类型参数属性
        /// </summary>
        /// <returns></returns>
        private Argument CreateEmptyLamdaTypeArg()
        {
            #region 参数1
            // The body is an empty union marked by a SIMPLE_UNION tagged entry. The calls of the
            // navigation items later go into body.value, which
            // RefreshCallExpressionDataBySimpleNav clears and replaces. The parameter named "arg"
            // becomes the arg_DC child in the tree.
            Argument argContoversy = new Argument
            {
                xsitype = ArgumentType.usingExpression,
                xmlnsxsi = xmlnsxsiValue,
                parameter = new Parameter_
                {
                    name = "arg",
                    type = "java.lang.Object",
                    ordered = "false",
                    unique = "false",
                    multiple = "false"
                },
                body = new unionExpressionSpecification
                {
                    xsitype = "unionExpressionSpecification",
                    ordered = true,
                    unique = true,
                    taggedValues = new TaggedValues
                    {
                        entry = new List<Entry>
                        {
                            new Entry
                            {
                                key = "SIMPLE_UNION",
                                value = "true"
                            }
                        }
                    },
                    value = new List<callExpressionSpecification>()
                }
            };

            #endregion

            return argContoversy;
        }

        /// <summary>
        /// 根据从依赖准则表达式数据解析出的隐含关系节点数据创建树形节点数据实体对象
        /// </summary>
        /// <param name="dicKey"></param>
        /// <param name="CallDatas"></param>
        /// <returns></returns>
        private MTreeNodeEntity? CreateTreeNodeByCallDataOfImpliedRelation(string dicKey, List<callExpressionSpecification> CallDatas)
        {
            // Builds children by argument type. For the default call the children are "元素=THIS";
            // three structure nodes "准则=嵌套操作", "源=嵌套操作" and "目标=嵌套操作", each holding a "主体=简单导航"
            // body node and an "arg" parameter node; and "包含最近=False", taken from the boolean's
            // value text. Arguments of any other type add nothing. An empty key returns null.
            if (string.IsNullOrEmpty(dicKey))
            {
                return null;
            }
            MTreeNodeEntity NodeEntity = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = dicKey,
                Pid = "",
                DataId = "",
                OwnerId = "",
                KindID = NodeKind.ImpliedRelation_DC.ToString(),
                Tag2 = CallDatas?.First()
            };

            try
            {
                if (CallDatas?.Count > 0)
                {
                    foreach (callExpressionSpecification CallData in CallDatas)
                    {
                        if (CallData.argument?.Count > 0)
                        {
                            foreach (var arg in CallData.argument)
                            {
                                switch (arg.xsitype)
                                {
                                    case ArgumentType.UsingExpression:
                                        MTreeNodeEntity ElementTreeData = new MTreeNodeEntity()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Name = GetCNCaptionByNodeKindCNNameDic(NodeKind.Element_DC.ToString()) + "=" + arg.symbol,
                                            Pid = NodeEntity.Id,
                                            DataId = "",
                                            OwnerId = NodeEntity.Id,
                                            KindID = NodeKind.Element_DC.ToString(),
                                            Tag2 = CallData
                                        };
                                        NodeEntity.SubNodes.Add(ElementTreeData);
                                        break;
                                    case ArgumentType.usingExpression:

                                        // The kind comes from the body's shape. A body with two or
                                        // more calls takes its kind from the first call's
                                        // direction: Forward gives Source and anything else gives
                                        // Target. An empty body takes its kind from its position
                                        // among the usingExpression arguments: 0 gives Criteria, 1
                                        // gives Source, 2 or more gives Target. A body with
                                        // exactly one call stays Criteria.
                                        NodeKind SubNodeKind = NodeKind.Criteria_DC;
                                        //通过当前节点下的结构判断其类型
                                        if (arg.body?.value?.Count > 1)
                                        {
                                            //通过拆分依赖准则语句第一个匿名函数，读取拆分后第一个表达式是否为关系，若是源到目标或目标到源的关系，那么该匿名函数为准则
                                            callExpressionSpecification? ExpressionData = arg.body.value[0];
                                            if (ExpressionData != null)
                                            {
                                                SubNodeKind = ExpressionData.expression.direction == DirectionType.Forward ? NodeKind.Source_DC : NodeKind.Target_DC;
                                            }
                                        }
                                        if (arg.body?.value?.Count == 0)
                                        {
                                            // The position is taken among usingExpression
                                            // arguments only, so the leading THIS argument does
                                            // not shift it. In the default layout the three
                                            // lambdas get positions 0, 1 and 2.
                                            int FindIndex = CallData.argument.FindAll(o => o.xsitype == ArgumentType.usingExpression).IndexOf(arg);
                                            switch (FindIndex)
                                            {
                                                case 0:
                                                    SubNodeKind = NodeKind.Criteria_DC;
                                                    break;
                                                case 1:
                                                    SubNodeKind = NodeKind.Source_DC;
                                                    break;
                                                default:
                                                    SubNodeKind = NodeKind.Target_DC;
                                                    break;
                                            }
                                        }
                                        #region 添加关系结构节点
                                        MTreeNodeEntity StructureTreeData = new MTreeNodeEntity()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Name = GetCNCaptionByNodeKindCNNameDic(SubNodeKind.ToString()) + "=" + GetCNCaptionByNodeKindCNNameDic("NestedOperation"),
                                            Pid = NodeEntity.Id,
                                            DataId = "",
                                            OwnerId = NodeEntity.Id,
                                            KindID = SubNodeKind.ToString(),
                                            Tag2 = CallData
                                        };
                                        NodeEntity.SubNodes.Add(StructureTreeData);

                                        #region 添加嵌套操作节点
                                        MTreeNodeEntity ResultTreeData = new MTreeNodeEntity()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Name = GetCNCaptionByNodeKindCNNameDic(NodeKind.Body_DC.ToString()) + "=" + GetCNCaptionByNodeKindCNNameDic(NodeKind.SimpleNavigation_DC.ToString()),
                                            Pid = StructureTreeData.Id,
                                            DataId = "",
                                            OwnerId = StructureTreeData.Id,
                                            KindID = NodeKind.Body_DC.ToString(),
                                            Tag2 = CallData
                                        };
                                        StructureTreeData.SubNodes.Add(ResultTreeData);
                                        #region 添加简单导航项集合
                                        // Each call in the lambda body becomes a None_DC node
                                        // named by its "name" entry, with one Context child per
                                        // argument. All these nodes hold the whole
                                        // implied-relation call in Tag2, not the nested call, so
                                        // style edits on them land on the outer call.
                                        foreach (var call in arg.body.value)
                                        {
                                            #region 添加导航关系项节点
                                            MTreeNodeEntity DirectedTreeData = new MTreeNodeEntity()
                                            {
                                                Id = Guid.NewGuid().ToString(),
                                                Name = call.taggedValues.entry.Find(o => o.key == "name")?.value,
                                                Pid = ResultTreeData.Id,
                                                DataId = "",
                                                OwnerId = ResultTreeData.Id,
                                                KindID = NodeKind.None_DC.ToString(),
                                                Tag2 = CallData
                                            };
                                            ResultTreeData.SubNodes.Add(DirectedTreeData);
                                            #region 添加上下文File对象节点
                                            foreach (var item in call.argument)
                                            {
                                                MTreeNodeEntity ContextTreeData = new MTreeNodeEntity()
                                                {
                                                    Id = Guid.NewGuid().ToString(),
                                                    Name = GetCNCaptionByNodeKindCNNameDic(NodeKind.Context_DC.ToString()) + "=" + item.symbol,
                                                    Pid = DirectedTreeData.Id,
                                                    DataId = "",
                                                    OwnerId = DirectedTreeData.Id,
                                                    KindID = NodeKind.Context_DC.ToString(),
                                                    Tag2 = CallData
                                                };
                                                DirectedTreeData.SubNodes.Add(ContextTreeData);
                                            }
                                            #endregion
                                        }
                                        #endregion
                                        #region 添加参数节点
                                        // The parameter node is named by the bare parameter name,
                                        // with no "=" prefix. GetContentUIByTreeNodeData still
                                        // splits on '=' and gets the whole name back.
                                        if (arg.parameter != null)
                                        {
                                            MTreeNodeEntity ParameterTreeData = new MTreeNodeEntity()
                                            {
                                                Id = Guid.NewGuid().ToString(),
                                                Name = arg.parameter.name,
                                                Pid = StructureTreeData.Id,
                                                DataId = "",
                                                OwnerId = StructureTreeData.Id,
                                                KindID = NodeKind.arg_DC.ToString(),
                                                Tag2 = CallData
                                            };
                                            StructureTreeData.SubNodes.Add(ParameterTreeData);
                                        }
                                        #endregion
                                        #endregion
                                        #endregion
                                        #endregion
                                        break;
                                    case ArgumentType.booleanLiteral:
                                        MTreeNodeEntity includeDirectTreeData = new MTreeNodeEntity()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Name = $"{GetCNCaptionByNodeKindCNNameDic(NodeKind.IncludeDirect_DC.ToString())}={arg.value}",
                                            Pid = NodeEntity.Id,
                                            DataId = "",
                                            OwnerId = NodeEntity.Id,
                                            KindID = NodeKind.IncludeDirect_DC.ToString(),
                                            Tag2 = CallData
                                        };
                                        NodeEntity.SubNodes.Add(includeDirectTreeData);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is printed and the node is still returned with whatever children
                // were added before the failure.
                Console.WriteLine(ex.Message);
            }
            return NodeEntity;
        }

        /// <summary>
        /// 根据不同树节点类型解析出对应的依赖准则语言数据并转换为callExpressionSpecification数据格式并存放到字典集
        /// </summary>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        private Dictionary<string, List<callExpressionSpecification>> GetCallDatasByNodeType(string nodeType)
        {
            // Builds a new dictionary from the current working list on each call, so results
            // reflect edits made since the last call. A null or empty list gives an empty
            // dictionary. The values are the same call objects held in the list, so removing them
            // from the list by reference works.
            Dictionary<string, List<callExpressionSpecification>> keyValuePairs = new Dictionary<string, List<callExpressionSpecification>>();
            if (_CallExpressionDatas?.Count > 0)
            {
                switch (nodeType)
                {
                    case "简单导航":
                        //根据不同应用场景得到对应的依赖准则语句字符串
                        List<callExpressionSpecification> NoTagSimpleCallDatas = new List<callExpressionSpecification>();
                        foreach (var callData in _CallExpressionDatas)
                        {
                            // This first pass skips grouped expressions, which are collected
                            // under their own group key below.
                            if (callData.argument?.Count == 1 && callData.taggedValues?.entry?.Exists(o => o.key == "SIMPLE_GROUP_INDEX") != true)
                            {
                                // Only element, stereotype and feature expressions with exactly
                                // one argument count as simple navigation. Sequence and focus
                                // expressions belong to metachain and implied relation, and the
                                // three-lambda implied calls are excluded by the argument count.
                                if (callData.expression.xsitype == ExpressionType.elementExpressionSpecification || callData.expression.xsitype == ExpressionType.stereotypeExpressionSpecification || callData.expression.xsitype == ExpressionType.featureExpressionSpecification)
                                {
                                    NoTagSimpleCallDatas.Add(callData);
                                }
                            }
                        }
                        if (NoTagSimpleCallDatas.Count > 0)
                        {
                            keyValuePairs["简单导航"] = NoTagSimpleCallDatas;
                        }
                        //获取带应用场景分组的节点集合
                        List<callExpressionSpecification> TagSimpleCallDatas = new List<callExpressionSpecification>();
                        foreach (var callData in _CallExpressionDatas)
                        {
                            // This second pass collects the calls skipped above: those with a
                            // SIMPLE_GROUP_INDEX entry, filtered by the same argument and
                            // expression rules.
                            if (callData.taggedValues?.entry?.Count > 0)
                            {
                                if (callData.taggedValues.entry.Exists(o => o.key == "SIMPLE_GROUP_INDEX"))
                                {
                                    if (callData.argument?.Count == 1)
                                    {
                                        if (callData.expression.xsitype == ExpressionType.elementExpressionSpecification || callData.expression.xsitype == ExpressionType.stereotypeExpressionSpecification || callData.expression.xsitype == ExpressionType.featureExpressionSpecification)
                                        {
                                            TagSimpleCallDatas.Add(callData);
                                        }
                                    }
                                }
                            }
                        }
                        if (TagSimpleCallDatas.Count > 0)
                        {
                            // Groups by the value of the first tagged entry.
                            // RelationLineItemsToCallExpressionData writes SIMPLE_GROUP_INDEX
                            // first, with the node's State, when the node has a Tag. For example,
                            // calls saved from State 1 give the key "SIMPLE_GROUP_INDEX&1", which
                            // matches $"{Tag}&{State}" of the node that produced them.
                            var TagGroupDic = TagSimpleCallDatas.GroupBy(e => e.taggedValues.entry[0].value)
                                .ToDictionary(g => g.Key, g => g.ToList());
                            if (TagGroupDic?.Count > 0)
                            {
                                foreach (var DicArr in TagGroupDic)
                                {
                                    string TagKey = $"SIMPLE_GROUP_INDEX&{DicArr.Key}";
                                    keyValuePairs[TagKey] = DicArr.Value;
                                }
                            }
                        }
                        break;
                    case "元链导航":
                        // Keyed by the "name" entry, and each value list holds one call. Two calls
                        // with the same name leave only the later one in the dictionary.
                        foreach (var callData in _CallExpressionDatas)
                        {
                            if (callData.expression?.xsitype == ExpressionType.SequenceExpressionSpecification)
                            {
                                string key = string.Empty;
                                if (callData.taggedValues.entry?.Count > 0)
                                {
                                    var EntryOfName = callData.taggedValues.entry.Find(o => o.key == "name");
                                    if (EntryOfName != null)
                                    {
                                        key = EntryOfName.value;
                                        keyValuePairs[key] = new List<callExpressionSpecification> { callData };
                                    }
                                }
                            }
                        }
                        break;
                    case "隐含关系":
                        // Uses the same keying as metachain data but skips calls whose name is
                        // empty, so such a call is never found by name.
                        foreach (var callData in _CallExpressionDatas)
                        {
                            if (callData.expression?.xsitype == ExpressionType.focusExpressionSpecification)
                            {
                                string key = string.Empty;
                                if (callData.taggedValues.entry?.Count > 0)
                                {
                                    var EntryOfName = callData.taggedValues.entry.Find(o => o.key == "name");
                                    if (EntryOfName != null)
                                    {
                                        key = EntryOfName.value;
                                        if (!string.IsNullOrEmpty(key))
                                        {
                                            keyValuePairs[key] = new List<callExpressionSpecification> { callData };
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            return keyValuePairs;
        }

        /// <summary>
        /// 根据节点类型获取需要显示的节点名称
        /// </summary>
        /// <param name="nodekind"></param>
        /// <returns></returns>
        private string GetCNCaptionByNodeKindCNNameDic(string nodekind)
        {
            // Unknown keys come back unchanged: "Foo" returns "Foo". None_DC maps to an empty
            // string, and "NestedOperation" is a key that is not a NodeKind, used for the
            // structure-node names.
            string captionName = nodekind;
            if (NodeKindCNNameDic.ContainsKey(nodekind))
            {
                captionName = NodeKindCNNameDic[nodekind];
            }
            return captionName;
        }
        #endregion
        #region 根据获取或创建的树形节点数据找到对应的右侧界面数据并加载到界面上
        /// <summary>
        /// Sets the page caption and whether delete is allowed. The parent lookups search only the
        /// top-level nodes of CriteriaTreeDataSource, so a prefix appears only when the parent is a
        /// root. A metachain context gives "元链导航::上下文" and an implied-relation source gives
        /// "隐含关系::源", while a context under a simple-navigation item, whose parent is nested, shows
        /// just "上下文".
        /// </summary>
        public void SetCaptionAndBtnEnable(MTreeNodeEntity? entity)
        {
            if (!string.IsNullOrEmpty(entity.KindID))
            {
                // The caption starts as the raw kind text. Kinds that parse but match no case keep
                // it, and so does a Criteria, Source, Target or IncludeDirect node with no
                // top-level parent.
                string entityCaption = entity.KindID.ToString();
                if (Enum.TryParse(entity.KindID, out NodeKind Kind))
                {
                    switch (Kind)
                    {
                        case NodeKind.None_DC:
                            entityCaption = string.Empty;
                            break;
                        case NodeKind.DependencyCriteria_DC:
                        case NodeKind.SimpleNavigation_DC:
                        case NodeKind.CreateOperation_DC:
                        case NodeKind.ImpliedRelation_DC:
                        case NodeKind.MetachainNavigation_DC:
                        case NodeKind.Body_DC:
                            entityCaption = GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            break;
                        case NodeKind.Context_DC:
                        case NodeKind.Element_DC:
                            MTreeNodeEntity? TopNodeOfContext = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (TopNodeOfContext != null && TopNodeOfContext.KindID != NodeKind.None_DC.ToString())
                            {
                                entityCaption = GetCNCaptionByNodeKindCNNameDic(TopNodeOfContext.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            }
                            else
                            {
                                entityCaption = GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            }
                            break;
                        case NodeKind.Criteria_DC:
                        case NodeKind.Source_DC:
                        case NodeKind.Target_DC:
                            MTreeNodeEntity? TopNodeOfChildNode = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (TopNodeOfChildNode != null)
                            {
                                if (TopNodeOfChildNode.KindID != NodeKind.None_DC.ToString())
                                {
                                    entityCaption = GetCNCaptionByNodeKindCNNameDic(TopNodeOfChildNode.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                                }
                            }
                            break;
                        case NodeKind.arg_DC:
                            // Parameter nodes get a fixed prefix, giving "嵌套操作::参数", without
                            // looking up their parent.
                            entityCaption = "嵌套操作::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            break;
                        case NodeKind.IncludeDirect_DC:
                            MTreeNodeEntity? TopNodeOfIncludeDirect = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (TopNodeOfIncludeDirect != null)
                            {
                                if (TopNodeOfIncludeDirect.KindID != NodeKind.None_DC.ToString())
                                {
                                    entityCaption = GetCNCaptionByNodeKindCNNameDic(TopNodeOfIncludeDirect.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                NodeCaption = entityCaption;
                // Delete is disabled only for the root and create-operation nodes. Every other
                // node, including nested children, enables it.
                RemoveIsEnable = entity.KindID == NodeKind.DependencyCriteria_DC.ToString() || entity.KindID == NodeKind.CreateOperation_DC.ToString() ? false : true;
            }
            else
            {
                NodeCaption = string.Empty;
                RemoveIsEnable = false;
            }
        }

        /// <summary>
        /// 根据选中的树形节点数据查找对应的右侧界面并设置相应的数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public UserControl GetContentUIByTreeNodeData(MTreeNodeEntity? entity)
        {
            // Builds a fresh view model and view for the node's kind on every call, loads the
            // current data for it from the working list, and subscribes this class's handlers.
            // Each handler is removed before it is added, so it is attached once per view model.
            // Returns null for a null entity, an unknown kind or a failed build, and whatever is
            // returned, null included, becomes CurrentContentUI.
            UserControl contentControl = null;
            try
            {
                if (entity != null)
                {
                    if (!string.IsNullOrEmpty(entity?.KindID) && Enum.TryParse(entity.KindID, out NodeKind Kind))
                    {
                        switch (Kind)
                        {
                            case NodeKind.None_DC:
                                #region 关系名称和样式编辑界面
                                UcOperationNameAndStyleViewModel OptNameStyleViewModel = new UcOperationNameAndStyleViewModel();
                                OptNameStyleViewModel.OperationName = entity.Name;
                                if (entity.Tag2 != null)
                                {
                                    callExpressionSpecification? callData = entity.Tag2 as callExpressionSpecification;
                                    if (callData != null)
                                    {
                                        // A missing style is created on the call itself, so the
                                        // editor is given the call's own DataStyle object.
                                        if (callData.DataStyle == null)
                                        {
                                            callData.DataStyle = new DataStyleEntity();
                                        }
                                        OptNameStyleViewModel.Style = callData.DataStyle;
                                    }
                                }
                                OptNameStyleViewModel.OperationNameChanged -= ModifyTreeNodeNameByOperationNameChanged;
                                OptNameStyleViewModel.OperationNameChanged += ModifyTreeNodeNameByOperationNameChanged;
                                OptNameStyleViewModel.StyleDataChanged -= ModifyStyleDataByOperationNameAndStyle;
                                OptNameStyleViewModel.StyleDataChanged += ModifyStyleDataByOperationNameAndStyle;
                                operationNameStyle = new UcOperationNameAndStyleView(OptNameStyleViewModel);
                                contentControl = operationNameStyle;
                                #endregion
                                break;
                            case NodeKind.SimpleNavigation_DC:
                                #region 简单导航编辑界面
                                UcSimpleNavigationEditViewModel SimpNavEditViewModel = new UcSimpleNavigationEditViewModel();
                                var SimpleNavDatasDic = GetCallDatasByNodeType("简单导航");
                                // Picks the calls for this node's key: the ungrouped "简单导航" list
                                // when the node has no Tag, otherwise "Tag&State", for example
                                // "SIMPLE_GROUP_INDEX&1". A node with no saved calls opens with no
                                // selected items.
                                if (SimpleNavDatasDic.Count > 0)
                                {
                                    List<callExpressionSpecification> SimpleNavDatas = new List<callExpressionSpecification>();
                                    if (string.IsNullOrEmpty(entity.Tag) && SimpleNavDatasDic.ContainsKey("简单导航"))
                                    {
                                        SimpleNavDatas = SimpleNavDatasDic["简单导航"];
                                    }
                                    else if (SimpleNavDatasDic.ContainsKey($"{entity.Tag}&{entity.State}"))
                                    {
                                        SimpleNavDatas = SimpleNavDatasDic[$"{entity.Tag}&{entity.State}"];
                                    }
                                    if (SimpleNavDatas.Count > 0)
                                    {
                                        SimpNavEditViewModel.SelectRelationItem = CallExpressionDataToRelationLineItems(SimpleNavDatas, _EleTypes);
                                    }
                                }
                                // The table is initialised with the element types after the
                                // selected items are set, and a null element-type list is passed
                                // through as is.
                                SimpNavEditViewModel.InitTableDatas(_EleTypes);
                                simpleNavigation = new UcSimpleNavigationEditView(SimpNavEditViewModel);
                                contentControl = simpleNavigation;
                                #endregion
                                break;
                            case NodeKind.CreateOperation_DC:
                                #region 创建关系编辑界面
                                // No data is loaded for this page. Choosing a menu item raises
                                // OperationGroupItemSelected, which lands in
                                // CreateGroupItemBySelectOpt and adds a new top-level group.
                                UcCreateOperationViewModel CreateOptViewModel = new UcCreateOperationViewModel();
                                createOperation = new UcCreateOperationView(CreateOptViewModel);
                                CreateOptViewModel.OperationGroupItemSelected -= CreateGroupItemBySelectOpt;
                                CreateOptViewModel.OperationGroupItemSelected += CreateGroupItemBySelectOpt;
                                #region 各界面交互初始化处理
                                contentControl = createOperation;
                                #endregion
                                break;
                            #endregion
                            case NodeKind.ImpliedRelation_DC:
                                #region 隐含关系编辑界面
                                UcImpliedRelationEditViewModel impliedRelationEditViewModel = new UcImpliedRelationEditViewModel();
                                var ImpliedRelDatasDic = GetCallDatasByNodeType("隐含关系");
                                if (ImpliedRelDatasDic.Count > 0)
                                {
                                    // Data is found by the node's name, which equals the call's
                                    // "name" entry. When no implied-relation data exists at all,
                                    // the editor gets a fresh default call that is not added to
                                    // the working list here. When data exists but none under this
                                    // name, InitData is not called.
                                    if (ImpliedRelDatasDic.ContainsKey(entity.Name))
                                    {
                                        var data = ImpliedRelDatasDic[entity.Name][0];
                                        impliedRelationEditViewModel.InitData(data);
                                    }
                                }
                                else
                                {
                                    impliedRelationEditViewModel.InitData(CreateEmptyCallDataOfImpliedRelation(entity.Name));
                                }
                                impliedRelationEditViewModel.OperationName = entity.Name;
                                impliedRelationEditViewModel.CriteriaSelectedChanged -= ModifyOrAddTreeNodeByCallExpressionData;
                                impliedRelationEditViewModel.CriteriaSelectedChanged += ModifyOrAddTreeNodeByCallExpressionData;
                                impliedRelationEditViewModel.ImpliedRelationNameChanged -= ModifyTreeNodeNameByOperationNameChanged;
                                impliedRelationEditViewModel.ImpliedRelationNameChanged += ModifyTreeNodeNameByOperationNameChanged;
                                impliedRelationEdit = new UcImpliedRelationEditView(impliedRelationEditViewModel);
                                contentControl = impliedRelationEdit;
                                #endregion
                                break;
                            case NodeKind.MetachainNavigation_DC:
                                #region 元链导航编辑界面
                                UcMetachainNavigationEditViewModel metachainNavigationEditViewModel = new UcMetachainNavigationEditViewModel();
                                var MetachainNavDatasDic = GetCallDatasByNodeType("元链导航");
                                if (MetachainNavDatasDic.Count > 0)
                                {
                                    // Uses the same lookup as the implied-relation case: by node
                                    // name, with a new default call only when no metachain data
                                    // exists at all. RefreshCallExpressionDataByMetachainNav later
                                    // adds the edited call to the list once its chain is
                                    // non-empty.
                                    if (MetachainNavDatasDic.ContainsKey(entity.Name))
                                    {
                                        var data = MetachainNavDatasDic[entity.Name][0];
                                        metachainNavigationEditViewModel.InitData(data);
                                    }
                                }
                                else 
                                {
                                    metachainNavigationEditViewModel.InitData(CreateEmptyCallDataOfMetachainNav(entity.Name));
                                }
                                metachainNavigationEditViewModel.OperateCaption = entity.Name;
                                metachainNavigationEditViewModel.MetachainOperationNameChanged -= ModifyTreeNodeNameByOperationNameChanged;
                                metachainNavigationEditViewModel.MetachainOperationNameChanged += ModifyTreeNodeNameByOperationNameChanged;
                                metachainNavigation = new UcMetachainNavigationEditView(metachainNavigationEditViewModel);
                                contentControl = metachainNavigation;
                                #endregion
                                break;
                            case NodeKind.Context_DC:
                            case NodeKind.Element_DC:
                            case NodeKind.IncludeDirect_DC:
                                #region 上下文+元素+参数是否包含间接子类编辑界面
                                UcWithValueOfChildViewModel WithValueOfChildViewModel = new UcWithValueOfChildViewModel();
                                // The value shown is the text after the last '='. For example,
                                // "包含最近=False" gives "False" and "上下文=THIS" gives "THIS".
                                string ValueString = entity.Name.Split('=').Last();
                                WithValueOfChildViewModel.OperationName = string.Empty;
                                WithValueOfChildViewModel.InitValueData(ValueString);
                                DataStyleEntity ContentStyle = new DataStyleEntity();
                                if (entity.Tag2 != null)
                                {
                                    var callData = entity.Tag2 as callExpressionSpecification;
                                    if (callData.argument?.Count > 0)
                                    {
                                        List<Argument>  args = callData.argument;
                                        // Chooses which argument's style to show by kind: the
                                        // first argument for a context, the UsingExpression
                                        // argument for an element, and the booleanLiteral for
                                        // include-direct. These are the same arguments
                                        // ModifyStyleDataByOperationNameAndStyle writes to, so the
                                        // page shows what it edits. Without one, a new empty style
                                        // is shown.
                                        if (Kind == NodeKind.Context_DC && args.First().DataStyle != null)
                                        {
                                            ContentStyle = args.First().DataStyle;
                                        }
                                        if (Kind == NodeKind.Element_DC)
                                        {
                                            var ElementArg = args.Find(o => o.xsitype == ArgumentType.UsingExpression);
                                            if (ElementArg != null && ElementArg.DataStyle!=null)
                                            {
                                                ContentStyle = ElementArg.DataStyle;
                                            }
                                        }
                                        if (Kind == NodeKind.IncludeDirect_DC)
                                        {
                                            var BoolArg = args.Find(o => o.xsitype == ArgumentType.booleanLiteral);
                                            if (BoolArg != null && BoolArg.DataStyle != null)
                                            {
                                                ContentStyle = BoolArg.DataStyle;
                                            }
                                        }
                                    }
                                }
                                WithValueOfChildViewModel.StyleData = ContentStyle;
                                WithValueOfChildViewModel.StyleDataChanged -= ModifyStyleDataByOperationNameAndStyle;
                                WithValueOfChildViewModel.StyleDataChanged += ModifyStyleDataByOperationNameAndStyle;
                                WithValueOfChildViewModel.CheckedValueChanged -= CheckedValueChangedMethod;
                                WithValueOfChildViewModel.CheckedValueChanged += CheckedValueChangedMethod;
                                withValueOfChild = new UcWithValueOfChildView(WithValueOfChildViewModel);
                                contentControl = withValueOfChild;
                                #endregion
                                break;
                            case NodeKind.Criteria_DC:
                            case NodeKind.Source_DC:
                            case NodeKind.Target_DC:
                                #region 隐含关系准则+源+目标运算编辑界面
                                UcOperationNameAndStyleViewModel CriteriaNameStyleViewModel = new UcOperationNameAndStyleViewModel();
                                string CriteriaName = entity.Name.Split('=').Last();
                                // The placeholder "嵌套操作" from a freshly built structure node is
                                // shown as an empty name, so the user starts from a blank field.
                                CriteriaNameStyleViewModel.OperationName = CriteriaName == "嵌套操作" ? string.Empty  : CriteriaName;
                                DataStyleEntity NameStyle = new DataStyleEntity();
                                if (entity.Tag2 != null)
                                {
                                    // Styles are read from the usingExpression arguments by
                                    // position: Criteria uses the first, Source the one at index
                                    // 1, and Target the last. With the default layout of three
                                    // lambdas these are positions 0, 1 and 2.
                                    var lamdaArgs = (entity.Tag2 as callExpressionSpecification).argument.FindAll(o => o.xsitype == ArgumentType.usingExpression);
                                    if (lamdaArgs?.Count > 0)
                                    {
                                        if (Kind == NodeKind.Criteria_DC && lamdaArgs.First().DataStyle!=null)
                                        {
                                            NameStyle = lamdaArgs.First().DataStyle;
                                        }
                                        if(Kind == NodeKind.Source_DC && lamdaArgs[1].DataStyle != null)
                                        {
                                            NameStyle = lamdaArgs[1].DataStyle;
                                        }
                                        if (Kind == NodeKind.Target_DC && lamdaArgs.Last().DataStyle != null)
                                        {
                                            NameStyle = lamdaArgs.Last().DataStyle;
                                        }
                                    }
                                }
                                CriteriaNameStyleViewModel.Style = NameStyle;
                                CriteriaNameStyleViewModel.OperationNameChanged -= ModifyTreeNodeNameByOperationNameChanged;
                                CriteriaNameStyleViewModel.OperationNameChanged += ModifyTreeNodeNameByOperationNameChanged;
                                CriteriaNameStyleViewModel.StyleDataChanged -= ModifyStyleDataByOperationNameAndStyle;
                                CriteriaNameStyleViewModel.StyleDataChanged += ModifyStyleDataByOperationNameAndStyle;
                                operationNameStyle = new UcOperationNameAndStyleView(CriteriaNameStyleViewModel);
                                contentControl = operationNameStyle;
                                #endregion
                                break;
                            case NodeKind.Body_DC: //隐含关系结果下的简单导航编辑界面
                                UcSimpleNavigationEditViewModel SimpNavEditViewModelBody = new UcSimpleNavigationEditViewModel();
                                // The body page edits the navigation items of one lambda. The
                                // lambda is found through the tree, and when it cannot be found
                                // the page opens with no selected items.
                                if (TryGetImpliedRelationArgumentByFocusNode(entity, out Argument ArgData))
                                {
                                    if (ArgData != null)
                                    {
                                        SimpNavEditViewModelBody.SelectRelationItem = CallExpressionDataToRelationLineItems(ArgData.body.value, _EleTypes);
                                    }
                                }

                                SimpNavEditViewModelBody.InitTableDatas(_EleTypes);
                                simpleNavigation = new UcSimpleNavigationEditView(SimpNavEditViewModelBody);
                                contentControl = simpleNavigation;
                                break;
                            case NodeKind.arg_DC:
                                UcOperationNameAndStyleViewModel OptNameStyleViewModelNested = new UcOperationNameAndStyleViewModel();
                                // Parameter nodes carry the bare parameter name, so splitting on
                                // '=' returns it whole; "arg" stays "arg". This page is flagged as
                                // a parameter page, and no change handlers are attached to it
                                // here.
                                string string_arg = entity.Name.Split('=').Last();
                                OptNameStyleViewModelNested.OperationName = string_arg;
                                OptNameStyleViewModelNested.IsParameter = true;
                                operationNameStyle = new UcOperationNameAndStyleView(OptNameStyleViewModelNested);
                                contentControl = operationNameStyle;
                                break;
                            default:
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("GetContentUIByTreeNodeData异常:" + ex.Message);
            }
            CurrentContentUI = contentControl;
            return contentControl;
        }

        /// <summary>
        /// 若将该节点数据回显就需要将相应的界面数据刷新为传入的数据
        /// </summary>
        /// <param name="ContentUI"></param>
        public void RefreshCallExpressionSpecificationDatas(Control ContentUI)
        {
            // Saves the open page into the working list, picking the save routine by the control's
            // runtime type. The name/style, value and create pages are not handled here; their
            // change handlers write edits as they happen.
            if(_CallExpressionDatas == null)
            {
                _CallExpressionDatas = new List<callExpressionSpecification>();
            }
            if (ContentUI != null)
            {
                if (ContentUI is UcSimpleNavigationEditView ucSimple)
                {
                    #region  SimpleNavigation_DC节点对应的界面
                    RefreshCallExpressionDataBySimpleNav(ucSimple);
                    #endregion
                }

                if (ContentUI is UcMetachainNavigationEditView ucMetachain)
                {
                    RefreshCallExpressionDataByMetachainNav(ucMetachain);
                }

                if (ContentUI is UcImpliedRelationEditView ucImplied)
                {
                    RefreshCallExpressionDataByImpliedRelation(ucImplied);
                }
            }
        }

        /// <summary>
        /// 尝试通过树节点获取对应的隐含关系表达式对象
        /// </summary>
        /// <param name="entity">当前树节点</param>
        /// <param name="ArgData">隐含关系表达式对象</param>
        /// <returns></returns>
        private bool TryGetImpliedRelationArgumentByFocusNode(MTreeNodeEntity entity, out Argument ArgData)
        {
            // Expects a Body node. Its Pid leads, by a deep search, to the structure node, whose
            // Pid is the top-level implied-relation node. The data is then found by that node's
            // name, and the lambda is the argument whose body holds a call named like the body's
            // first navigation child.
            ArgData = null;
            MTreeNodeEntity? LamdaData = GetDataSourceEntity(CriteriaTreeDataSource, entity.Pid);
            if (LamdaData != null)
            {
                MTreeNodeEntity? ImpliedRelationData = CriteriaTreeDataSource.Find(o => o.Id == LamdaData.Pid);
                if (ImpliedRelationData != null)
                {
                    var ImpliedRelationDatas = GetCallDatasByNodeType("隐含关系");
                    if (ImpliedRelationDatas.Count() > 0 && ImpliedRelationDatas.ContainsKey(ImpliedRelationData.Name))
                    {
                        callExpressionSpecification callData = ImpliedRelationDatas[ImpliedRelationData.Name].First();
                        // Looks only at the body node's direct children and takes the first one,
                        // so a body with no navigation items returns false.
                        MTreeNodeEntity? SimpleNavigationNode = entity.SubNodes?.ToList().Find(o => o.Pid == entity.Id);
                        if (SimpleNavigationNode != null)
                        {
                            foreach (var arg in callData.argument)
                            {
                                if (ArgData != null)
                                {
                                    break;
                                }
                                // The first argument whose body holds a call with a matching name
                                // wins, so equal names in two lambdas resolve to the earlier
                                // lambda.
                                foreach (callExpressionSpecification exp in arg.body?.value)
                                {
                                    Entry? nameEntry = exp.taggedValues.entry.Find(o => o.key == "name");
                                    if (nameEntry != null && nameEntry.value == SimpleNavigationNode.Name)
                                    {
                                        ArgData = arg;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ArgData != null;
        }

        /// <summary>
        /// 依赖语言数据转换为简单导航编辑界面的数据
        /// </summary>
        /// <param name="callDatas"></param>
        /// <returns></returns>
        private List<RelationLineItem> CallExpressionDataToRelationLineItems(List<callExpressionSpecification> callDatas, List<string> ElementTypes)
        {
            List<RelationLineItem> LineItems = new List<RelationLineItem>();
            try
            {
                // Each call is converted on its own inside an inner try, so one failing call is
                // printed and skipped while the rest are still converted.
                foreach (callExpressionSpecification callData in callDatas)
                {
                    try
                    {
                        RelationLineItem QueryItem = new RelationLineItem();
                        // Defaults are black with width 1. SetRelationStyleByCallData overwrites
                        // them when the call has a DataStyle.
                        QueryItem.LineColor = Avalonia.Media.Color.Parse("#000000");
                        QueryItem.LineWidth = 1;
                        SetRelationStyleByCallData(QueryItem, callData);
                        // The name is built per expression type. An element gives its metaclass,
                        // for example "Dependency". A stereotype gives its name with spaces
                        // removed. A feature gives "metaclass_property", for example
                        // "Class_ownedAttribute". A tag gives "Tag_" plus the name with spaces
                        // removed. The underscore decides which lookup path runs below.
                        string ExpressionName = string.Empty;// ExpressionName如果是元素就是元素的MetaClass，如果是属性就是属性的Property
                        if (callData.expression.xsitype == ExpressionType.elementExpressionSpecification)
                        {
                            //说明是元素关系
                            QueryItem.CriterItemExpType = CriteriaItemType.Relation;
                            ExpressionName = callData.expression.metaclass;
                        }
                        else if (callData.expression.xsitype == ExpressionType.stereotypeExpressionSpecification)
                        {
                            //说明是元素关系
                            QueryItem.CriterItemExpType = CriteriaItemType.Relation;
                            Entry? entry = callData.taggedValues.entry.Find(o => o.key == "name");
                            if (entry != null)
                            {
                                ExpressionName = entry.value.Replace(" ", "");
                            }
                        }
                        else if (callData.expression.xsitype == ExpressionType.featureExpressionSpecification)
                        {
                            //说明是属性关系
                            QueryItem.CriterItemExpType = CriteriaItemType.Property;
                            ExpressionName = callData.expression.property.metaclass + "_" + callData.expression.property.property;
                        }
                        else if (callData.expression.xsitype == ExpressionType.unspecifiedFeatureExpressionSpecification)
                        {
                            //说明是类型标签关系
                            QueryItem.CriterItemExpType = CriteriaItemType.Property;
                            string TagOfName = string.Empty;
                            Entry? entry = callData.taggedValues.entry.Find(o => o.key == "name");
                            if (entry != null)
                            {
                                TagOfName = entry.value.Replace(" ", "");
                            }
                            ExpressionName = "Tag" + "_" + TagOfName;
                        }

                        QueryItem.Direction = GetLineItemDirectionByCallData(callData);



                        if (ExpressionName.Contains('_'))
                        {
                            // Properties are gathered from all element types, taking inherent
                            // properties or, failing that, stereotype properties. Items whose Id
                            // is already gathered are skipped, so a property shared by two types
                            // is kept once.
                            string[] ArrayNames = ExpressionName.Split('_');
                            if (ElementTypes?.Count > 0)
                            {
                                List<SchemaPropertyItem> schemaPropertyList = new List<SchemaPropertyItem>();
                                foreach (var EleType in ElementTypes)
                                {
                                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, EleType, out List<SchemaPropertyItem> PropertyItems))
                                    {
                                        List<SchemaPropertyItem> FilterPropertyItems = PropertyItems.Where(c => !schemaPropertyList.Exists(o => o.Id == c.Id)).ToList();
                                        schemaPropertyList.AddRange(FilterPropertyItems);
                                    }
                                    else if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork, EleType, out List<SchemaPropertyItem> propertyItems))
                                    {
                                        List<SchemaPropertyItem> FilterPropertyItems = propertyItems.Where(c => !schemaPropertyList.Exists(o => o.Id == c.Id)).ToList();
                                        schemaPropertyList.AddRange(FilterPropertyItems);
                                    }
                                }
                                SchemaPropertyItem? PropertyData = schemaPropertyList.Find(o => o.Name == ArrayNames[1]);
                                if (PropertyData == null)
                                {
                                    // Matching tries the exact name first, then the same name with
                                    // a lowercase first letter. For example, "OwnedAttribute" is
                                    // retried as "ownedAttribute".
                                    char firstChar = char.ToLower(ArrayNames[1][0]);
                                    string newName = firstChar + ArrayNames[1].Substring(1);
                                    PropertyData = schemaPropertyList.Find(o => o.Name == newName);
                                }
                                if (PropertyData != null)
                                {
                                    QueryItem.Id = PropertyData.Id;
                                    QueryItem.SchemaId = PropertyData.Id;
                                    QueryItem.Caption = PropertyData.NameAs;
                                }
                                // A caption cached on the call by
                                // RelationLineItemsToCallExpressionData wins over the schema
                                // caption.
                                QueryItem.Caption = string.IsNullOrEmpty(callData.PropertyCaptionTag) ? QueryItem.Caption : callData.PropertyCaptionTag;
                            }
                        }
                        else
                        {
                            // A cached RelationLineItemIdTag is used as the lookup id before the
                            // expression name. SchemaId is set only when a customization item
                            // exists for the resolved Id.
                            var Id = string.IsNullOrEmpty(callData.RelationLineItemIdTag) ? ExpressionName : callData.RelationLineItemIdTag;
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, Id, out SchemaDataItem schemaDataItem))
                            {
                                QueryItem.Id = string.IsNullOrEmpty(callData.RelationLineItemIdTag) ? schemaDataItem.Id : callData.RelationLineItemIdTag;
                                QueryItem.Caption = string.IsNullOrEmpty(callData.PropertyCaptionTag) ? schemaDataItem.NameAs : callData.PropertyCaptionTag;
                                QueryItem.SchemaName = schemaDataItem.Name;
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, QueryItem.Id, out CustomizationItem customizationItemm))
                                {
                                    QueryItem.SchemaId = customizationItemm.Id;
                                }
                            }
                        }
                        // An item is kept only when both ids were resolved. Calls whose schema or
                        // customization lookups fail are dropped from the list the editor shows.
                        if (!string.IsNullOrEmpty(QueryItem.Id) && !string.IsNullOrEmpty(QueryItem.SchemaId))
                        {
                            LineItems.Add(QueryItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return LineItems;
        }

        /// <summary>
        /// 设置依赖准则语言数据的样式数据
        /// </summary>
        /// <param name="LineItem"></param>
        /// <param name="CallData"></param>
        private void SetRelationStyleByCallData(RelationLineItem LineItem, callExpressionSpecification CallData)
        {
            // Copies dash style, width, colour and style name, and only when a style exists; the
            // defaults set by the caller remain otherwise.
            if (CallData.DataStyle != null)
            {
                LineItem.LineDashStyle = CallData.DataStyle.LineDashStyle;
                LineItem.LineWidth = CallData.DataStyle.LineWidth;
                LineItem.LineColor = CallData.DataStyle.LineColor;
                LineItem.LineStyleName = CallData.DataStyle.LineStyleName;
            }
        }

        /// <summary>
        /// 将关系线数据转换为依赖准则语言数据
        /// </summary>
        /// <param name="lineItems"></param>
        /// <param name="entityData"></param>
        /// <returns></returns>
        private List<callExpressionSpecification> RelationLineItemsToCallExpressionData(List<RelationLineItem> lineItems, MTreeNodeEntity entityData)
        {
            // Builds a new call for each line item, with a fresh style and cached UI tags. The
            // result replaces the old calls rather than updating them, so any tagged entries on
            // the old calls other than those rebuilt here are not carried over.
            List<callExpressionSpecification> callExpressions = new List<callExpressionSpecification>();
            foreach (var LineItem in lineItems)
            {
                callExpressionSpecification callExpression = new callExpressionSpecification
                {
                    xmlnames = xmlnsValue,
                    includeSubtypes = true,
                    includeCustomTypes = false,
                    taggedValues = new TaggedValues { entry = new List<Entry>() },
                    argument = new List<Argument>
                    { 
                        new Argument()
                        {
                            xmlnsxsi= xmlnsxsiValue
                        }
                    },
                    expression = new Expression_
                    {
                       xmlnsxsi= xmlnsxsiValue,
                       includeSubtypes=true,
                       includeCustomTypes = false,
                    }
                };
                #region 给callExpression对象赋值
                // A return value of 0 is treated as an element or metaclass below, and any other
                // value as a stereotype.
                int IsStereotype = GetCriteriaDataIsStereotype(LineItem.Id, out string SchemaName);
                #region  处理名称名称
                // The SIMPLE_GROUP_INDEX entry is added before "name", so it is entry[0].
                // GetCallDatasByNodeType groups on entry[0].value. For example, a node with Tag
                // set and State 2 writes value "2", and its calls come back under
                // "SIMPLE_GROUP_INDEX&2". A node without a Tag writes no entry, and its calls stay
                // ungrouped.
                if(!string.IsNullOrEmpty(entityData.Tag))
                {
                    Entry GroupIndex = new Entry()
                    {
                        key = "SIMPLE_GROUP_INDEX",
                        value = entityData.State.ToString()
                    };
                    callExpression.taggedValues.entry.Add(GroupIndex);
                }
                callExpression.taggedValues.entry.Add(new Entry() { key = "name", value = SchemaName });
                #endregion
                #region 添加上下文
                // Replaces the placeholder argument with a single THIS argument. That one argument
                // is what GetCallDatasByNodeType requires for simple navigation.
                callExpression.argument = new List<Argument>
                {
                   CreateLookupArgumentData()
                };
                #endregion
                #region 判断是属性还是关系
                // The item is treated as a relation or a property by its classic name or its
                // criteria item type. A relation stores its schema name as metaclass when it is
                // not a stereotype, and the item Id as stereotype otherwise.
                if (LineItem.ClassicName == "关系" || LineItem.CriterItemExpType== CriteriaItemType.Relation)
                {
                    callExpression.expression.xsitype=
                        IsStereotype == 0 ? ExpressionType.elementExpressionSpecification
                        : ExpressionType.stereotypeExpressionSpecification;
                    callExpression.expression.direction = GetCallDataDirectionByLineData(LineItem);
                    
                    if (IsStereotype == 0)
                    {
                        callExpression.expression.metaclass = SchemaName;
                    }
                    else
                    { 
                        callExpression.expression.stereotype = LineItem.Id;
                    }
                }
                else if (LineItem.ClassicName == "属性" || LineItem.CriterItemExpType == CriteriaItemType.Property)
                {
                    callExpression.expression.xsitype = ExpressionType.featureExpressionSpecification;
                    callExpression.expression.direction = GetCallDataDirectionByLineData(LineItem);
                    Property_ property = new Property_
                    {
                        xsitype = IsStereotype == 0 ?
                        PropertyType.elementFeatureExpressionSpecification : PropertyType.stereotypeFeatureExpressionSpecification,
                        property = SchemaName
                    };
                    // The owning element's schema name becomes the property metaclass. For a
                    // stereotype, the owning schema id is stored instead, and in both cases only
                    // when an owner was found.
                    var PropertyMetaClassInfo = GetScheamNameByPropertyId(LineItem.Id, out string MetaClassID);
                    if (IsStereotype == 0)
                    {
                        if (!string.IsNullOrEmpty(PropertyMetaClassInfo))
                        {
                            property.metaclass = PropertyMetaClassInfo;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(PropertyMetaClassInfo))
                        { 
                            property.stereotype= MetaClassID;
                        }
                    }
                    callExpression.expression.property = property;
                }

                #endregion
                #region 添加样式节点
                callExpression.DataStyle = CreateStyleDataByRelationLineItem(LineItem);
                #endregion
                #region 缓存UI数据
                // The caption and Id are cached so that CallExpressionDataToRelationLineItems can
                // restore the same item without repeating the schema lookups.
                callExpression.PropertyCaptionTag = LineItem.Caption;
                callExpression.RelationLineItemIdTag = LineItem.Id;
                #endregion
                #endregion
                callExpressions.Add(callExpression);
            }
            return callExpressions;
        }

        /// <summary>
        /// 根据规范语言设置关系线数据样式
        /// </summary>
        /// <param name="LineItem"></param>
        /// <returns></returns>
        private DataStyleEntity CreateStyleDataByRelationLineItem(RelationLineItem LineItem)
        {
            // A fresh id is assigned on each conversion, so saving the same items twice produces
            // styles with different ids.
            DataStyleEntity styleData = new DataStyleEntity
            {
                Id = Guid.NewGuid().ToString(),
                LineColor = LineItem.LineColor,
                LineDashStyle = LineItem.LineDashStyle,
                LineWidth = LineItem.LineWidth,
                LineStyleName = LineItem.LineStyleName
            };
            return styleData;
        }

        /// <summary>
        /// 判断准则数据是否为构造型
        /// </summary>
        /// <param name="schemaId"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        private int GetCriteriaDataIsStereotype(string schemaId,out string schemaName)
        {
            // Looks the id up first among schema data, returning its Name and Origin. Otherwise it
            // treats the id as a property: the name comes from the property lookup, and Origin
            // comes from the schema data targeted by the customization of the first element type
            // that owns the property. Returns 0 when nothing matches.
            int result = 0;
            schemaName = string.Empty;
            var flageSource = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.FindAll(o => o.Id == schemaId);
            // 在架构数据中存在数据
            if (flageSource != null && flageSource.Count()>0)
            {
                SchemaDataItem schemaData = flageSource[0];
                schemaName = schemaData.Name;
                result= schemaData.Origin;
            }
            else
            {
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, schemaId, out SchemaPropertyItem schemaProperty))
                {
                    schemaName = schemaProperty.Name;
                }
                if (_EleTypes?.Count > 0)
                {
                    foreach (string eleType in _EleTypes)
                    {
                        if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, eleType, out List<SchemaPropertyItem> propertyItems))
                        {
                            if (propertyItems.Find(o => o.Id == schemaId) is SchemaPropertyItem propertyItem)
                            {
                                CustomizationItem customData = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == eleType);
                                if (customData != null)
                                {
                                    SchemaDataItem schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => customData.CustomizationTarget.Contains(o.Id));
                                    if (schemaDataItem != null)
                                    {
                                        result = schemaDataItem.Origin;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过属性id得到属性对应的元素或构造型的name,若已知MetaclassID则直接查询
        /// </summary>
        /// <param name="propertyId"></param>
        /// <param name="MetaClassID"></param>
        /// <returns></returns>
        private string GetScheamNameByPropertyId(string propertyId,out string MetaClassID)
        {
            // Scans the element types for the first one whose inherent properties include the id.
            // It then goes from that type's customization to the schema data in its targets and
            // returns that data's Name, with its Id in MetaClassID. Both outputs stay empty when
            // any step finds nothing.
            MetaClassID = string.Empty;
            string schemaName = string.Empty;
            if (_EleTypes?.Count > 0)
            {
                string schemaId = string.Empty;
                foreach (string eleType in _EleTypes)
                {
                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, eleType, out List<SchemaPropertyItem> propertyItems))
                    {
                        if (propertyItems.Find(o => o.Id == propertyId) is SchemaPropertyItem propertyItem)
                        {
                            schemaId = eleType;
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(schemaId))
                {
                    CustomizationItem customData = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == schemaId);
                    if (customData != null)
                    {
                        SchemaDataItem schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => customData.CustomizationTarget.Contains(o.Id));
                        if (schemaDataItem != null)
                        {
                            MetaClassID= schemaDataItem.Id;
                            schemaName = schemaDataItem.Name;
                        }
                    }
                }
            }
            return schemaName;
        }

        /// <summary>
        /// 创建上下文数据
        /// </summary>
        /// <returns></returns>
        private Argument CreateLookupArgumentData()
        {
            // Builds a THIS argument equal to the one in the default calls, so saved navigation
            // calls have the single argument that GetCallDatasByNodeType expects.
            Argument argLookup = new Argument
            {
                xsitype = ArgumentType.UsingExpression,
                xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance",
                symbol = "THIS"
            };
            return argLookup;
        }

        /// <summary>
        /// 操作名称变动影响外层树节点名称数据
        /// </summary>
        /// <param name="operationName"></param>
        private void ModifyTreeNodeNameByOperationNameChanged(string operationName)
        {
            try
            {
                // An empty name is ignored, so clearing the field never blanks a node's name.
                if (string.IsNullOrEmpty(operationName))
                {
                    return;
                }
                if (SelectedModelData != null)
                {
                    string oldName = SelectedModelData.Name;
                    if (oldName != operationName)
                    {
                        string namePrefix = string.Empty;
                        if (Enum.TryParse(SelectedModelData.KindID, out NodeKind kind))
                        {
                            // Criteria, source and target nodes keep their kind prefix. For
                            // example, renaming a source to "Foo" gives "源=Foo". Other kinds take
                            // the bare name.
                            switch (kind)
                            {
                                case NodeKind.Criteria_DC:
                                    namePrefix = "准则=";
                                    break;
                                case NodeKind.Source_DC:
                                    namePrefix = "源=";
                                    break;
                                case NodeKind.Target_DC:
                                    namePrefix = "目标=";
                                    break;
                                default:
                                    break;
                            }
                        }
                        SelectedModelData.Name = namePrefix + operationName;

                        #region 同时修改rountdata对应节点下的name
                        // The old full node name is passed on, but ModifyCallExpressionDataName
                        // acts only on None_DC nodes. For other kinds only the tree name changes
                        // here.
                        ModifyCallExpressionDataName(SelectedModelData, oldName, operationName);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyTreeNodeNameByOperationNameChanged异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 通过操作菜单条目创建节点数据
        /// </summary>
        /// <param name="optType"></param>
        private void CreateGroupItemBySelectOpt(OperationsOfType optType)
        {
            // Adds a new top-level group for the chosen operation and numbers it by counting
            // existing roots of the same kind. Metachain and implied-relation groups also get a
            // default call in the working list. Simple-navigation groups get only a node; their
            // calls appear when the page is saved.
            if (TreeModelDataSource.Count > 0)
            {
                MTreeNodeEntity ?NodeEntity = null;
                List<MTreeNodeEntity> RootNodes = TreeModelDataSource.ToList().FindAll(o => string.IsNullOrEmpty(o.Pid));

                switch (optType)
                {
                    case OperationsOfType.SimpleNavigation:
                        int FindRoot = RootNodes.FindAll(o => o.KindID == NodeKind.SimpleNavigation_DC.ToString()).Count();
                        // State is the count of existing simple-navigation roots. With only the
                        // ungrouped node present, the new group gets State 1 and later saves its
                        // calls under "SIMPLE_GROUP_INDEX&1".
                        NodeEntity = new MTreeNodeEntity()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Name = "简单导航",
                            Pid = "",
                            DataId = "",
                            KindID = NodeKind.SimpleNavigation_DC.ToString(),
                            Tag = "SIMPLE_GROUP_INDEX",
                            State = FindRoot
                        };
                        break;
                    case OperationsOfType.ImpliedRelation:
                        int FindRootOfImpliedRelationNode = RootNodes.FindAll(o => o.KindID == NodeKind.ImpliedRelation_DC.ToString()).Count();
                        // The name is the base text plus the count of existing roots of this kind.
                        // With one implied relation already present, the new one is "隐含关系1", and
                        // that name becomes its key in GetCallDatasByNodeType.
                        callExpressionSpecification callExpressionOfImpliedRelationNode = CreateEmptyCallDataOfImpliedRelation("隐含关系" + FindRootOfImpliedRelationNode.ToString()); 
                        if (!_CallExpressionDatas.Contains(callExpressionOfImpliedRelationNode))
                        {
                            _CallExpressionDatas.Add(callExpressionOfImpliedRelationNode);
                        }
                        NodeEntity = CreateTreeNodeByCallDataOfImpliedRelation("隐含关系" + FindRootOfImpliedRelationNode.ToString(), new List<callExpressionSpecification> { callExpressionOfImpliedRelationNode });
                        break;
                    case OperationsOfType.MetachainNavigation:
                        int FindRootOfMetachainNav = RootNodes.FindAll(o => o.KindID == NodeKind.MetachainNavigation_DC.ToString()).Count();
                        var callExpressionOfMetachainNav = CreateEmptyCallDataOfMetachainNav("元链导航" + FindRootOfMetachainNav.ToString());
                        if (!_CallExpressionDatas.Contains(callExpressionOfMetachainNav))
                        {
                            _CallExpressionDatas.Add(callExpressionOfMetachainNav);
                        }
                        NodeEntity = CreateTreeNodeByCallDataOfMetachainNav("元链导航" + FindRootOfMetachainNav.ToString(), new List<callExpressionSpecification> { callExpressionOfMetachainNav });
                        break;
                    default:
                        break;
                }
                if (NodeEntity != null)
                {
                    List<MTreeNodeEntity> ModelRoot = TreeModelDataSource.ToList();
                    // The position of the create-operation node in the bound collection is used to
                    // insert into both lists, which keeps the two in step as long as they already
                    // share the same order. Without that node nothing is inserted.
                    var CreateActionNode = ModelRoot.Find(o => o.Name == "创建操作");
                    if (CreateActionNode != null)
                    {
                        int index = ModelRoot.IndexOf(CreateActionNode);
                        CriteriaTreeDataSource.Insert(index, NodeEntity);
                        TreeModelDataSource.Insert(index, NodeEntity);
                    }
                }
            }
        }

        /// <summary>
        /// 根据当前控件往callExpressionSpecification数据中添加或修改指定键的数据
        /// </summary>
        /// <param name="CallData"></param>
        private void ModifyOrAddTreeNodeByCallExpressionData(callExpressionSpecification CallData)
        {
            // Handles a criteria change from the implied-relation page. It renames the selected
            // node from the call's "name" entry and rebuilds the navigation children of the first
            // three lambdas as criteria, source and target. It then rebinds the tree and writes
            // the name back to the open page.
            try
            {
                if (SelectedModelData != null)
                {
                    SelectedModelData.Name = CallData.taggedValues?.entry?.Find(o => o.key == "name")?.value.ToString();
                    var LamDaArgList = CallData.argument?.FindAll(o => o.xsitype == ArgumentType.usingExpression);
                    if (LamDaArgList?.Count > 0)
                    {
                        if (LamDaArgList.Count >= 3)
                        {
                            #region 修改准则 源 目标等节点数据
                            ModifyChildTreeNodeByArgument(LamDaArgList[0], SelectedModelData, NodeKind.Criteria_DC);
                            ModifyChildTreeNodeByArgument(LamDaArgList[1], SelectedModelData, NodeKind.Source_DC);
                            ModifyChildTreeNodeByArgument(LamDaArgList[2], SelectedModelData, NodeKind.Target_DC);
                            #endregion
                        }
                        // A new collection over the same roots makes the tree rebind, so nested
                        // SubNodes changes made above become visible.
                        TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(CriteriaTreeDataSource);
                    }
                    if (CurrentContentUI != null)
                    {
                        UcImpliedRelationEditViewModel? contentViewModel = CurrentContentUI.DataContext as UcImpliedRelationEditViewModel;
                        if (contentViewModel != null && contentViewModel != null)
                        {
                            contentViewModel.OperationName = SelectedModelData.Name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyOrAddTreeNodeByCallExpressionData异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 根据隐含关系下准则源目标匿名类型参数的修改来修改对应节点名称和删除该匿名类型参数下的简单导航项节点
        /// </summary>
        /// <param name="ArgData"></param>
        /// <param name="CurrentEntity"></param>
        /// <param name="kind"></param>
        private void ModifyChildTreeNodeByArgument(Argument ArgData, MTreeNodeEntity CurrentEntity, NodeKind kind)
        {
            // Does nothing when the lambda body is empty, so existing child nodes stay in place.
            // Otherwise it replaces every None_DC node under the Body child of the matching
            // structure node with nodes built from the body's calls.
            if (ArgData.body?.value?.Count > 0)
            {
                MTreeNodeEntity? criteriaNode = CurrentEntity.SubNodes?.ToList().Find(o => o.KindID == kind.ToString());
                if (criteriaNode != null)
                {
                    MTreeNodeEntity? resultNode = criteriaNode.SubNodes?.ToList().Find(o => o.KindID == NodeKind.Body_DC.ToString());
                    if (resultNode != null)
                    {
                        // The list is a ToList copy, so removing from SubNodes while looping over
                        // it does not disturb the loop.
                        List<MTreeNodeEntity> maybeDeleteNodes = resultNode.SubNodes?.ToList().FindAll(x => x.KindID == NodeKind.None_DC.ToString());
                        List<MTreeNodeEntity> DeleteNodes = new List<MTreeNodeEntity>();
                        if (maybeDeleteNodes?.Count > 0)
                        {
                            foreach (var node in maybeDeleteNodes)
                            {
                                DeleteNodes.Add(node);
                            }
                        }
                        if (DeleteNodes?.Count > 0)
                        {
                            foreach (var node in DeleteNodes)
                            {
                                resultNode.SubNodes?.Remove(node);
                            }
                        }
                        foreach (var callData in ArgData.body.value)
                        {
                            // The rebuilt nodes carry no Tag2, so the style and checked-value
                            // handlers return early for them. Their context child is named by the
                            // bare symbol, without the "上下文=" prefix.
                            MTreeNodeEntity SimpleNavigationData = new MTreeNodeEntity()
                            {
                                Id = Guid.NewGuid().ToString(),
                                Name = callData.taggedValues?.entry?.Find(o => o.key == "name")?.value,
                                Pid = resultNode.Id,
                                DataId = "",
                                OwnerId = resultNode.Id,
                                KindID = NodeKind.None_DC.ToString()
                            };
                            resultNode.SubNodes.Add(SimpleNavigationData);
                            if (callData.argument?.Count > 0)
                            {
                                string ContextName = callData.argument.First().symbol;
                                MTreeNodeEntity ContextData = new MTreeNodeEntity()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    Name = ContextName,
                                    Pid = SimpleNavigationData.Id,
                                    DataId = "",
                                    OwnerId = SimpleNavigationData.Id,
                                    KindID = NodeKind.Context_DC.ToString()
                                };
                                SimpleNavigationData.SubNodes.Add(ContextData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 修改树形节点数据对应的表达式数据中的名称
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        private void ModifyCallExpressionDataName(MTreeNodeEntity entity, string oldName, string newName)
        {
            // Only None_DC items are renamed in the data. Under a simple-navigation group, the
            // call is found through that group's key. Under a Body node, it is found by walking
            // Body, structure node and implied-relation root and then searching the lambdas. In
            // both cases only the first call whose name equals oldName changes.
            if (entity.KindID == NodeKind.None_DC.ToString()) //修改简单导航列表项名称关系表达式
            {
                MTreeNodeEntity? PData = GetDataSourceEntity(CriteriaTreeDataSource, entity.Pid);
                if (PData != null)
                {
                    if (PData.KindID != NodeKind.Body_DC.ToString())
                    {
                        var SimpleNavDatas = GetCallDatasByNodeType("简单导航");
                        if (SimpleNavDatas != null && SimpleNavDatas.Count() > 0)
                        {
                            string keyString = string.Empty;
                            // The key follows the same rule as elsewhere: "简单导航" for an ungrouped
                            // node, otherwise "Tag&State".
                            if (string.IsNullOrEmpty(PData.Tag))
                            {
                                keyString = "简单导航";
                            }
                            else
                            {
                                keyString = $"{PData.Tag}&{PData.State}";
                            }
                            foreach (var callData in SimpleNavDatas[keyString])
                            {
                                string nameString = callData?.taggedValues?.entry?.Find(o => o.key == "name").value;
                                if (nameString == oldName)
                                {
                                    callData.taggedValues.entry.Find(o => o.key == "name").value = newName;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        MTreeNodeEntity? lamdaData = GetDataSourceEntity(CriteriaTreeDataSource, PData.Pid);
                        if (lamdaData != null)
                        {
                            MTreeNodeEntity? ImpliedRelationOfParameter = CriteriaTreeDataSource.Find(o => o.Id == lamdaData.Pid);
                            if (ImpliedRelationOfParameter != null)
                            {
                                Dictionary<string, List<callExpressionSpecification>> dictionaryHelps = GetCallDatasByNodeType("隐含关系");
                                if (dictionaryHelps != null && dictionaryHelps.Count()>0)
                                {
                                    if (!dictionaryHelps.ContainsKey(ImpliedRelationOfParameter.Name))
                                    {
                                        return;
                                    }
                                    var callDatasOfHelps = dictionaryHelps[ImpliedRelationOfParameter.Name];
                                    if (callDatasOfHelps.FirstOrDefault() is callExpressionSpecification callData)
                                    {
                                        bool IsSave =false;
                                        // IsSave is checked at the top of each pass, so the loop
                                        // returns right after the first lambda that held the old
                                        // name, and later lambdas keep theirs.
                                        foreach (var arg in callData.argument)
                                        {
                                            if (IsSave)
                                            {
                                                return;
                                            }
                                            if (arg.xsitype==ArgumentType.usingExpression)
                                            {
                                                foreach (callExpressionSpecification exp in arg.body.value)
                                                {
                                                    var viewNameData = exp.taggedValues.entry.Find(o => o.key == "name");
                                                    if (viewNameData != null)
                                                    {
                                                        if (viewNameData.value == oldName)
                                                        {
                                                            viewNameData.value = newName;
                                                            IsSave = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据节点id获取树形实体节点数据
        /// </summary>
        /// <param name="Entityes"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        private MTreeNodeEntity? GetDataSourceEntity(List<MTreeNodeEntity> Entityes, string entityId)
        {
            // A depth-first, pre-order search that returns the first node with the id and null
            // when none matches. Unlike the top-level Find calls elsewhere, it reaches nested
            // nodes.
            foreach (var entity in Entityes)
            {
                if (entity.Id == entityId)
                {
                    return entity;
                }
                if (entity.SubNodes?.Count > 0)
                {
                    MTreeNodeEntity? NodeEntity = GetDataSourceEntity(entity.SubNodes.ToList(), entityId);
                    if (NodeEntity != null)
                    {
                        return NodeEntity;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 节点名称和节点样式数据改变修改对应节点数据中的样式数据
        /// </summary>
        /// <param name="styleData"></param>
        private void ModifyStyleDataByOperationNameAndStyle(DataStyleEntity? styleData)
        {
            // Writes a style change to the data of the selected node. The colour is stored twice,
            // in DataStyle and as a "color" tagged entry holding the packed ARGB value as decimal
            // text. The target depends on the kind: the call itself, its first argument, a lambda
            // by position, or the element or boolean argument.
            if (styleData != null && SelectedModelData != null && SelectedModelData.Tag2 != null)
            {
                var callData = SelectedModelData.Tag2 as callExpressionSpecification;
                if (callData == null)
                {
                    return;
                }
                // Avalonia packs the colour as ARGB, so opaque black 0xFF000000 is written as
                // "4278190080".
                uint colorValue = styleData.LineColor.ToUInt32();
                if (Enum.TryParse(SelectedModelData.KindID, out NodeKind Kind))
                {
                    switch (Kind)
                    {
                        case NodeKind.Body_DC:
                        case NodeKind.arg_DC:
                            // Body and parameter nodes have no style of their own, so changes on
                            // them are discarded.
                            return;
                        case NodeKind.None_DC:
                            #region 关系名称和样式处理
                            // A None_DC node's Tag2 is the navigation call under a
                            // simple-navigation group, but under a Body node it is the whole
                            // implied-relation call, so the style lands on that outer call.
                            if (callData.taggedValues?.entry == null)
                            {
                                callData.taggedValues = new TaggedValues
                                {
                                    entry = new List<Entry>()
                                };
                            }
                            Entry? Entry = callData.taggedValues.entry.Find(o => o.key == "color");
                            if (Entry != null)
                            {
                                Entry.value = colorValue.ToString();
                            }
                            else
                            {
                                callData.taggedValues.entry.Add(new Entry() { key = "color", value = colorValue.ToString() });
                            }
                            if (callData.DataStyle == null)
                            {
                                callData.DataStyle = new DataStyleEntity();
                            }
                            callData.DataStyle.LineDashStyle = styleData.LineDashStyle;
                            callData.DataStyle.LineWidth = styleData.LineWidth;
                            callData.DataStyle.LineColor = styleData.LineColor;
                            #endregion
                            break;
                        case NodeKind.Context_DC:
                            if (callData.argument?.Count > 0)
                            {
                                // A context's style lives on the call's first argument, the same
                                // argument whose symbol the tree shows.
                                Argument? Arg = callData.argument.First();
                                //存放节点名称和样式数据 节点名称保存在argument右侧 节点样式数据保存在argument对象下
                                if (Arg.DataStyle == null)
                                {
                                    Arg.DataStyle = new DataStyleEntity();
                                }
                                Arg.DataStyle.LineDashStyle = styleData.LineDashStyle;
                                Arg.DataStyle.LineWidth = styleData.LineWidth;
                                Arg.DataStyle.LineColor = styleData.LineColor;
                                if (Arg.taggedValues?.entry == null)
                                {
                                    Arg.taggedValues = new TaggedValues()
                                    {
                                        entry = new List<Entry>()
                                    };
                                }
                                var EntryOfContextData = Arg.taggedValues.entry.Find(o => o.key == "color");
                                if (EntryOfContextData != null)
                                {
                                    EntryOfContextData.value = colorValue.ToString();
                                }
                                else
                                {
                                    Arg.taggedValues.entry.Add(new Entry() { key = "color", value = colorValue.ToString() });
                                }
                            }
                            break;
                        case NodeKind.Criteria_DC:
                        case NodeKind.Source_DC:
                        case NodeKind.Target_DC:
                            if (callData.argument?.Count > 0)
                            {
                                Argument? Arg = null;
                                // Lambdas are picked by position among usingExpression arguments:
                                // Criteria takes the first, Source the one at index 1, and Target
                                // the last. These match the lambdas GetContentUIByTreeNodeData
                                // reads the style from.
                                var LamdaArgs = callData.argument.FindAll(o => o.xsitype == ArgumentType.usingExpression);
                                if (LamdaArgs?.Count == 0)
                                {
                                    return;
                                }
                                if (Kind == NodeKind.Criteria_DC)
                                {
                                    Arg = LamdaArgs.First();
                                }
                                if (Kind == NodeKind.Source_DC)
                                {
                                    Arg = LamdaArgs[1];
                                }
                                if (Kind == NodeKind.Target_DC)
                                {
                                    Arg = LamdaArgs.Last();
                                }
                                if (Arg != null)
                                {
                                    if (Arg.taggedValues?.entry == null)
                                    {
                                        Arg.taggedValues = new TaggedValues()
                                        {
                                            entry = new List<Entry>()
                                        };
                                    }
                                    var EntryOfChildData = Arg.taggedValues.entry.Find(o => o.key == "color");
                                    if (EntryOfChildData != null)
                                    {
                                        EntryOfChildData.value = colorValue.ToString();
                                    }
                                    else
                                    {
                                        Arg.taggedValues.entry.Add(new Entry() { key = "color", value = colorValue.ToString() });
                                    }
                                    if (Arg.DataStyle == null)
                                    {
                                        Arg.DataStyle = new DataStyleEntity();
                                    }
                                    Arg.DataStyle.LineColor = styleData.LineColor;
                                    Arg.DataStyle.LineDashStyle = styleData.LineDashStyle;
                                    Arg.DataStyle.LineWidth = styleData.LineWidth;
                                }
                            }
                            break;
                        case NodeKind.Element_DC:
                        case NodeKind.IncludeDirect_DC:
                            if (callData.argument?.Count > 0)
                            {
                                List<Argument> args = callData.argument;
                                Argument Arg = null;
                                if (Kind == NodeKind.Element_DC)
                                {
                                    // An element uses the THIS-style UsingExpression argument and
                                    // include-direct uses the boolean argument. When that argument
                                    // is missing, nothing is written.
                                    Arg = args.Find(o => o.xsitype == ArgumentType.UsingExpression);
                                }
                                else
                                {
                                    Arg = args.Find(o => o.xsitype == ArgumentType.booleanLiteral);
                                }
                                if (Arg != null)
                                {
                                    if (Arg.taggedValues?.entry == null)
                                    {
                                        Arg.taggedValues = new TaggedValues()
                                        {
                                            entry = new List<Entry>()
                                        };
                                    }
                                    var EntryOfChildData = Arg.taggedValues.entry.Find(o => o.key == "color");
                                    if (EntryOfChildData != null)
                                    {
                                        EntryOfChildData.value = colorValue.ToString();
                                    }
                                    else
                                    {
                                        Arg.taggedValues.entry.Add(new Entry() { key = "color", value = colorValue.ToString() });
                                    }
                                    if (Arg.DataStyle == null)
                                    {
                                        Arg.DataStyle = new DataStyleEntity();
                                    }
                                    Arg.DataStyle.LineColor = styleData.LineColor;
                                    Arg.DataStyle.LineDashStyle = styleData.LineDashStyle;
                                    Arg.DataStyle.LineWidth = styleData.LineWidth;
                                }

                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 是否包含间接子类编辑界面的是否包含间接子类字段和其他编辑界面操作名称发生改变
        /// </summary>
        /// <param name="changedValue"></param>
        private void CheckedValueChangedMethod(string changedValue)
        {
            // Renames include-direct nodes to the new value, for example "包含最近=True". The argument
            // update below is not limited to that kind: any selected node whose call has a
            // booleanLiteral argument gets it set.
            if (SelectedModelData != null && SelectedModelData.Tag2 != null)
            {
                if (Enum.TryParse(SelectedModelData.KindID, out NodeKind Kind))
                {
                    if (Kind == NodeKind.IncludeDirect_DC)
                    {
                        SelectedModelData.Name = GetCNCaptionByNodeKindCNNameDic(SelectedModelData.KindID) + "=" + changedValue;
                    }
                }
                var callData = SelectedModelData.Tag2 as callExpressionSpecification;
                if (callData == null)
                {
                    return;
                }
                if (callData.argument?.Count > 0)
                {
                    Argument? IsIncludeDirectSubtypesArg = callData.argument.Find(o => o.xsitype == ArgumentType.booleanLiteral);
                    if (IsIncludeDirectSubtypesArg != null)
                    {
                        // Only text that bool.TryParse accepts, such as "True" or "false", changes
                        // the value. Other text leaves it as it was.
                        if (bool.TryParse(changedValue, out bool value))
                        {
                            IsIncludeDirectSubtypesArg.value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过依赖准则语言中的源到目标或目标到源得到RelationLineItem的Direction字段
        /// </summary>
        /// <param name="callExpression"></param>
        /// <returns></returns>
        private string GetLineItemDirectionByCallData(callExpressionSpecification callExpression)
        {
            // Defaults to "源到目标" for a null call or an unlisted direction. These texts are what
            // GetCallDataDirectionByLineData maps back.
            string direction = "源到目标";
            if (callExpression != null)
            {
                switch (callExpression.expression.direction)
                {
                    case DirectionType.Forward:
                        direction = "源到目标";
                        break;
                    case DirectionType.Backward:
                        direction = "目标到源";
                        break;
                    case DirectionType.BiDirect:
                        direction = "双向";
                        break;
                }
            }
            return direction;
        }

        /// <summary>
        /// 通过关系线数据得到依赖准则语言对象的源目标枚举值
        /// </summary>
        /// <param name="lineItem"></param>
        /// <returns></returns>
        private DirectionType GetCallDataDirectionByLineData(RelationLineItem lineItem)
        {
            // The reverse of GetLineItemDirectionByCallData. Unknown text gives Forward.
            DirectionType directionType = DirectionType.Forward;
            switch (lineItem.Direction)
            {
                case "双向":
                    directionType = DirectionType.BiDirect;
                    break;
                case "源到目标":
                    directionType = DirectionType.Forward;
                    break;
                case "目标到源":
                    directionType = DirectionType.Backward;
                    break;
            }
            return directionType;
        }
        #endregion
        #region 各种树形节点下的编辑界面数据处理
        /// <summary>
        /// 简单导航编辑界面点击确定后修改对应绑定表达式集合数据
        /// </summary>
        /// <param name="ucSimple"></param>
        private void RefreshCallExpressionDataBySimpleNav(UcSimpleNavigationEditView ucSimple)
        {
            UcSimpleNavigationEditViewModel ViewModel = ucSimple.DataContext as UcSimpleNavigationEditViewModel;
            if (ViewModel != null)
            {
                List<RelationLineItem> Datas = ViewModel.SelectRelationItem;
                // The node is read from the view's Tag, so a view whose Tag holds no node saves
                // nothing.
                MTreeNodeEntity? NodeData = ucSimple.Tag as MTreeNodeEntity;
                if (NodeData != null)
                {
                    if (NodeData.KindID == NodeKind.SimpleNavigation_DC.ToString())//当前编辑界面是简单导航编辑界面
                    {
                        #region 核心数据处理
                        /* 当关系线数据或关系绑定不为空时，转换绑定关系表达式，然后将新的表达式集合与老的表达式集合合
                         * 关系绑定为空则将老表达式集合删除*/
                        List<callExpressionSpecification> OldCallDatas = new List<callExpressionSpecification>();

                        // Saving replaces this group's calls in the working list: the old calls
                        // for its key are removed first and the converted items are then appended.
                        // Saving with no items removes the group's data entirely.
                        var SimpleNavDatas = GetCallDatasByNodeType("简单导航");
                        if (SimpleNavDatas.Count > 0)
                        {
                            if (string.IsNullOrEmpty(NodeData.Tag) && SimpleNavDatas.ContainsKey("简单导航"))
                            {
                                OldCallDatas = SimpleNavDatas["简单导航"];
                            }
                            else if (SimpleNavDatas.Keys.Contains($"{NodeData.Tag}&{NodeData.State}"))
                            {
                                OldCallDatas = SimpleNavDatas[$"{NodeData.Tag}&{NodeData.State}"];
                            }
                        }
                        if (OldCallDatas.Count > 0)
                        {
                            foreach (var call in OldCallDatas)
                            {
                                _CallExpressionDatas.Remove(call);
                            }
                        }
                        if (Datas?.Count > 0)
                        {
                            List<callExpressionSpecification> AddCallDatas = RelationLineItemsToCallExpressionData(Datas, NodeData);
                            if (AddCallDatas?.Count > 0)
                            {
                                _CallExpressionDatas.AddRange(AddCallDatas);
                            }
                        }
                        #endregion
                    }
                    else if (NodeData.KindID == NodeKind.Body_DC.ToString() && TryGetImpliedRelationArgumentByFocusNode(NodeData, out Argument ArgData)) //当前编辑界面是隐含关系下body对于的间接导航界面
                    {
                        #region 核心数据处理
                        // For a lambda body, the old calls are cleared and the list is replaced
                        // with the converted ones. An empty selection leaves the body empty, which
                        // SureClick later treats as an unfilled implied relation.
                        ArgData.body.value?.Clear();
                        if (Datas?.Count > 0)
                        {
                            List<callExpressionSpecification> CallDatas = RelationLineItemsToCallExpressionData(Datas, NodeData);
                            if (CallDatas?.Count > 0)
                            {
                                ArgData.body.value = CallDatas;
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// 元链导航界面数据修改后修改对应绑定表达式集合中的绑定数据
        /// </summary>
        /// <param name="ucMetachain"></param>
        private void RefreshCallExpressionDataByMetachainNav(UcMetachainNavigationEditView ucMetachain)
        {
            UcMetachainNavigationEditViewModel ViewModel = ucMetachain.DataContext as UcMetachainNavigationEditViewModel;
            if (ViewModel != null)
            {
                callExpressionSpecification CallData = ViewModel.MetachainCallExpression;
                if (CallData != null)
                {
                    // A metachain is saved only once its chain has elements. The node then takes
                    // the page's caption, and the call is added when the list does not already
                    // contain it.
                    if (CallData.expression?.chain?.Count > 0)
                    {
                        MTreeNodeEntity? entityData = ucMetachain.Tag as MTreeNodeEntity;
                        if (entityData != null)
                        {
                            entityData.Name = ViewModel.OperateCaption;
                        }
                        if (!_CallExpressionDatas.Contains(CallData))
                        {
                            _CallExpressionDatas.Add(CallData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 隐含关系编辑界面数据修改后修改对应绑定表达式集合中的绑定数据
        /// </summary>
        /// <param name="ucImplied"></param>
        private void RefreshCallExpressionDataByImpliedRelation(UcImpliedRelationEditView ucImplied)
        {
            UcImpliedRelationEditViewModel ViewModel = ucImplied.DataContext as UcImpliedRelationEditViewModel;
            if (ViewModel != null)
            {
                if (ViewModel.ImpliedRelationData != null)
                {
                    // An implied relation is saved only when its focus expression names an
                    // element. The node then takes the page's name, and the call is added when the
                    // list does not already contain it.
                    if (ViewModel.ImpliedRelationData.expression?.element != null)
                    {
                        MTreeNodeEntity? entityData = ucImplied.Tag as MTreeNodeEntity;
                        if (entityData != null)
                        {
                            entityData.Name = ViewModel.OperationName;
                        }
                        if (!_CallExpressionDatas.Contains(ViewModel.ImpliedRelationData))
                        {
                            _CallExpressionDatas.Add(ViewModel.ImpliedRelationData);
                        }
                    }
                }
            }
        }
        #endregion
        #region 点击删除按钮的数据处理
        private void RemoveSelectedNodeData()
        {
            try
            {
                if (SelectedModelData != null)
                {
                    // Collects the data behind the selected top-level group: by "Tag&State" or
                    // "简单导航" for simple navigation, and by node name for metachain and implied
                    // relation. Removing the ungrouped simple-navigation node removes every
                    // ungrouped navigation call.
                    List<callExpressionSpecification> OldExpressionDatas = new List<callExpressionSpecification>();
                    if (SelectedModelData.KindID == NodeKind.SimpleNavigation_DC.ToString())
                    {
                        var SimpleNavDatas = GetCallDatasByNodeType("简单导航");
                        if (SimpleNavDatas.Count() > 0)
                        {
                            if (string.IsNullOrEmpty(SelectedModelData.Tag) && SimpleNavDatas.Keys.Contains("简单导航"))
                            {
                                OldExpressionDatas = SimpleNavDatas["简单导航"];
                            }
                            else if (SimpleNavDatas.Keys.Contains($"{SelectedModelData.Tag}&{SelectedModelData.State}"))
                            {
                                OldExpressionDatas = SimpleNavDatas[$"{SelectedModelData.Tag}&{SelectedModelData.State}"];
                            }
                        }
                    }
                    else if (SelectedModelData.KindID == NodeKind.MetachainNavigation_DC.ToString())
                    {
                        var MetaChainNavDatas = GetCallDatasByNodeType("元链导航");
                        if (MetaChainNavDatas.Count() > 0 && MetaChainNavDatas.Keys.Contains(SelectedModelData.Name))
                        {
                            OldExpressionDatas = MetaChainNavDatas[SelectedModelData.Name];
                        }
                    }
                    else if (SelectedModelData.KindID == NodeKind.ImpliedRelation_DC.ToString())
                    {
                        var ImpliedDatas = GetCallDatasByNodeType("隐含关系");
                        if (ImpliedDatas.Count() > 0 && ImpliedDatas.Keys.Contains(SelectedModelData.Name))
                        {
                            OldExpressionDatas = ImpliedDatas[SelectedModelData.Name];
                        }
                    }

                    if (OldExpressionDatas.Count > 0)
                    {
                        foreach (var call in OldExpressionDatas)
                        {
                            _CallExpressionDatas.Remove(call);
                        }
                    }
                    // The node is removed even when no data was found for it, and for child nodes
                    // no data is removed.
                    RemoveDataSourceEntity(SelectedModelData);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("依赖准则RemoveSelectedNodeData()异常:" + ex.Message);
            }
        }
        #endregion
        #region 点击确认按钮的数据处理
        public void SureClick()
        {
            try
            {
                #region 1、将当前界面数据根据当前应用场景节点存储绑定数据或将其绑定的值赋值为空
                // The open page is saved first, so its latest edits count in the checks below.
                RefreshCallExpressionSpecificationDatas(CurrentContentUI);
                #endregion
                #region 2、将绑定数据做相应编辑逻辑判断
                // Display texts start from an empty list on each run and are filled in a fixed
                // order: navigation captions first, then group names in tree order.
                _DisplayText = new List<string>();
                #region 编辑所有简单导航列表的显示条目转换和列表项的显示名称和IsEditChange数据
                var SimpleNavDatas = GetCallDatasByNodeType("简单导航");
                if (SimpleNavDatas.Count() > 0)
                {
                    foreach (var SimpleKeyValue in SimpleNavDatas)
                    {
                        // Ungrouped and grouped keys hold separate expressions.
                        List<RelationLineItem> RelationItems = CallExpressionDataToRelationLineItems(SimpleKeyValue.Value, _EleTypes);
                        if (RelationItems != null && RelationItems.Count() > 0)
                        {
                            _DisplayText.AddRange(RelationItems.Select(o => o.Caption));
                        }
                    }
                }
                #endregion

                #region 根据每个节点的类型编辑该节点是否可保存

                // Only top-level metachain and implied-relation nodes remain after this filter:
                // the root, simple-navigation and create-operation nodes are skipped, and children
                // are excluded by their non-empty Pid.
                var RootItems = CriteriaTreeDataSource.FindAll(o => o.KindID != NodeKind.DependencyCriteria_DC.ToString()
               && o.KindID != NodeKind.SimpleNavigation_DC.ToString()
               && o.KindID != NodeKind.CreateOperation_DC.ToString()
                && string.IsNullOrEmpty(o.Pid)
                );
                if (RootItems?.Count > 0)
                {
                    foreach (var item in RootItems)
                    {
                        if (item.KindID == NodeKind.MetachainNavigation_DC.ToString())
                        {
                            var MetachainNavigationOptions = GetCallDatasByNodeType("元链导航");
                            if (MetachainNavigationOptions.ContainsKey(item.Name))
                            {
                                var callData = MetachainNavigationOptions[item.Name].FirstOrDefault();
                                if (callData != null)
                                {
                                    if (callData.expression?.chain?.Count > 0)
                                    {
                                        _DisplayText.Add(item.Name);
                                    }
                                    else
                                    {
                                        // A metachain whose chain is still empty is removed from
                                        // the working list but keeps its tree node.
                                        _CallExpressionDatas.Remove(callData);
                                    }
                                }
                            }
                        }
                        else if (item.KindID == NodeKind.ImpliedRelation_DC.ToString())
                        {
                            var ImpliedRelationOptions = GetCallDatasByNodeType("隐含关系");
                            if (ImpliedRelationOptions.ContainsKey(item.Name))
                            {
                                var callData = ImpliedRelationOptions[item.Name].FirstOrDefault();
                                if (callData != null)
                                {
                                    if (callData.argument?.Count > 0)
                                    {
                                        // An implied relation counts as filled when any
                                        // usingExpression lambda has calls in its body. Otherwise
                                        // its call is removed from the working list, which also
                                        // drops the default one added by InitImpliedRelationData.
                                        bool IsAdd = false;
                                        foreach (var arg in callData.argument)
                                        {
                                            if (arg.xsitype == ArgumentType.usingExpression)
                                            {
                                                if (arg.body?.value.Count > 0)
                                                {
                                                    IsAdd = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (IsAdd)
                                        {
                                            _DisplayText.Add(item.Name);
                                        }
                                        else
                                        {
                                            _CallExpressionDatas.Remove(callData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine("依赖准则编辑器SureClick()异常:" + ex.Message);
            }
        }
        #endregion
        #region 工具方法
        /// <summary>
        /// 根据当前节点数据从树形集合中删除该节点
        /// </summary>
        /// <param name="entity"></param>
        private void RemoveDataSourceEntity(MTreeNodeEntity entity)
        {
            // A top-level node is removed from both lists. A child is removed from its parent's
            // SubNodes by a recursive search from the bound roots, and the roots are then rebound
            // to a new collection so the tree view refreshes.
            if (string.IsNullOrEmpty(entity.Pid))
            {
                CriteriaTreeDataSource.Remove(entity);
                TreeModelDataSource.Remove(entity);
            }
            else
            {
                bool IsRemoved = false;
                Action<MTreeNodeEntity> RemoveChildAction = null;
                // The lambda refers to itself through the variable, which is why the variable is
                // declared as null first. It removes the node once the parent with matching id is
                // reached.
                RemoveChildAction = (PEntity) =>
                {
                    if (PEntity.Id == entity.Pid)
                    {
                        PEntity.SubNodes.Remove(entity);
                        IsRemoved = true;
                    }
                    else
                    {
                        if (PEntity.SubNodes?.Count > 0)
                        {
                            foreach (var node in PEntity.SubNodes)
                            {
                                RemoveChildAction(node);
                            }
                        }
                    }
                };
                // IsRemoved stops the search from entering further top-level nodes once the
                // removal has happened. Nodes in the same subtree may still be visited.
                foreach (var entityData in TreeModelDataSource)
                {
                    if (!IsRemoved)
                    {
                        RemoveChildAction(entityData);
                    }
                }
                List<MTreeNodeEntity> TemporaryEntitys = TreeModelDataSource.ToList();
                TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(TemporaryEntitys);
            }
        }
        #endregion
        #endregion
    }
}
