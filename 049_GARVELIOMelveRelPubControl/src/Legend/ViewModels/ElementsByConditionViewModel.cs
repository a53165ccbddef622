/*
 * Collects a filter condition for a dialog as a union of type tests and property tests, each held
 * as a callExpressionSpecification and edited one at a time from a tree whose root list starts
 * with a union node and keeps a create-operation node last. InitData turns the stored union and
 * the element type ids into tree nodes plus a dictionary from node Id to call. Selecting a node
 * asks GetContentUIByTreeNodeData for an editor, and that editor's state is written back into the
 * node's call by RefreshCallExpressionSpecificationDatas or by Sure. Sure keeps only tests that
 * carry at least one element or property, stores them in UnionExpressionSpecificationData.value
 * and closes with OK. Callers set UnionExpressionSpecificationData and ElementTypeIds before
 * InitData and read the union after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Collections.ObjectModel;
using MelveRel.AppFrame.Core;
using System.Text;
using GARVELIO.MelveRel.Command;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using System.Reactive;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Legend.Views;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using static GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel.CommonStructureDataViewModel;
using Newtonsoft.Json;

namespace GARVELIO.MelveRel.PubControl.Legend.ViewModels
{
    public class ElementsByConditionViewModel : SysWindow
    {
        /// <summary>
        /// Namespace value written into xmlnames of a union created by
        /// CreateUnionExpressionSpecification.
        /// </summary>
        private string xmlnsValue = "http://www.nomagic.com/schemas/MagicDraw/StructuredExpression/2013";
        /// <summary>
        /// Written into xmlnsxsi of new empty type tests only; CreatEmptyPropertyTest leaves that
        /// field unset.
        /// </summary>
        private string xmlnsxsiValue = "http://www.w3.org/2001/XMLSchema-instance";
        public Action<MTreeNodeEntity> SetDefaultSelectNodeEntityHandle = null;
        /// <summary>
        /// Maps NodeKind names to the captions shown above the editor.
        /// GetCNCaptionByNodeKindCNNameDic falls back to the raw kind name for any kind missing
        /// here, such as DependencyCriteria_DC, and None_DC maps to an empty caption.
        /// </summary>
        Dictionary<string, string> NodeKindCNNameDic = new Dictionary<string, string>()
        {
    { "None_DC", ""},
    { "Union_DC", "联合"},
    { "PropertyTest_DC", "属性实验"},
    { "TypeTest_DC", "类型实验"},
    { "SimpleNavigation_DC", "简单导航"},
    { "CreateOperation_DC", "创建操作"},
    { "ImpliedRelation_DC", "隐含关系"},
    { "MetachainNavigation_DC", "元链导航"},
    { "Context_DC", "上下文"},
    { "Element_DC", "元素"},
    { "Criteria_DC", "准则"},
    { "Body_DC", "主体"},
    { "Source_DC", "源"},
    { "Target_DC", "目标"},
    { "arg_DC", "参数"},
    { "IncludeDirect_DC", "包含最近"},
    { "NestedOperation", "嵌套操作"}
        };
        /// <summary>
        /// Editors built by GetContentUIByTreeNodeData; each call replaces the field for its kind
        /// with a new view, so they hold only the most recent editor of each kind.
        /// </summary>
        UcCreateOperationView createOperation = null;
        UcElementTypeView elementTypeView = null;
        UcPropertyTestView propertyTestView = null;
        /// <summary>
        /// Last value returned by GetContentUIByTreeNodeData, including null for the union node or
        /// after a failure.
        /// </summary>
        UserControl CurrentContentUI = null;
        /// <summary>
        /// Input and output of the dialog: InitData builds test nodes from its value list, and Sure
        /// overwrites that list with the tests it keeps.
        /// </summary>
        public unionExpressionSpecification UnionExpressionSpecificationData { get; set; }
        List<callExpressionSpecification> _CallExpressionDatas = null;
        /// <summary>
        /// Maps a tree node Id to the call that node edits. Sure builds the result only from these
        /// entries, so a node without an entry contributes nothing. Entries made in InitTestData
        /// are the same objects held in UnionExpressionSpecificationData.value, so write-backs
        /// change those objects in place.
        /// </summary>
        Dictionary<string, callExpressionSpecification> CallExpressionDic = null;

        public List<string> EleTypes { get => _EleTypes; set => _EleTypes = value; }
        private List<string> _EleTypes = null; //对应归档的元素ID 
        private List<string> _DisplayText = null; //界面显示的元素描述文本 
        public List<string> DisplayText => _DisplayText;

        public Control ContentUI { get; set; }
        List<MTreeNodeEntity> CriteriaTreeDataSource = new List<MTreeNodeEntity>();

        private ObservableCollection<MTreeNodeEntity> _TreeModelDataSource = null;
        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource { get => _TreeModelDataSource; set { this.RaiseAndSetIfChanged(ref _TreeModelDataSource, value); } }

        private MTreeNodeEntity _SelectedModelData = null;
        public MTreeNodeEntity SelectedModelData { get => _SelectedModelData; set { this.RaiseAndSetIfChanged(ref _SelectedModelData, value); } }

        private string _NodeCaption = null;
        public string NodeCaption { get => _NodeCaption; set { this.RaiseAndSetIfChanged(ref _NodeCaption, value); } }

        private bool _RemoveIsEnable = false;
        public bool RemoveIsEnable { get => _RemoveIsEnable; set { this.RaiseAndSetIfChanged(ref _RemoveIsEnable, value); } }

        /// <summary>
        /// The setter stores ids that InitData reads once, while the getter returns the keys of
        /// _elementTypeDic. After InitData or a type selection the getter therefore gives the
        /// resolved ids, with duplicates and ids that resolve to no name left out.
        /// </summary>
        private List<string> elementTypeIds = null;
        public List<string> ElementTypeIds
        {
            get => GetElementTypeIds();
            set
            {
                elementTypeIds = value;
            }
        }
        private string elementType = null;
        /// <summary>
        /// Display text for the chosen element types, with names separated by ";".
        /// </summary>
        public string ElementType
        {
            get => elementType;
            set
            {
                this.RaiseAndSetIfChanged(ref elementType, value);
            }
        }
        /// <summary>
        /// Element type id to display name. SetElementType fills it and SelectType replaces it with
        /// the dialog result; its keys feed the property-test editor and ElementTypeIds.
        /// </summary>
        Dictionary<string, string> _elementTypeDic = new Dictionary<string, string>();

        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }
        public ReactiveCommand<Unit, Unit> SelectTypeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveSelectedNodeCommand { get; set; }

        /// <summary>
        /// Wires the commands and an empty tree only; loading waits for InitData, after the caller
        /// has set the inputs.
        /// </summary>
        public ElementsByConditionViewModel()
        {
            this.TitleViewModel = new TitleViewModel { Title = "定义用于计算的表达式", Description = "选择应评估条件的实例的元素类型，然后从语言列表中选择一种语言，并定义条件。" };
            this.OKCommand = ReactiveCommand.Create(Sure);
            this.CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(DialogResult.Cancel);
            });
            this.SelectTypeCommand = ReactiveCommand.Create(SelectType);
            RemoveSelectedNodeCommand = ReactiveCommand.Create(RemoveNode);
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
            NodeCaption = "属性测试";
            CallExpressionDic = new Dictionary<string, callExpressionSpecification>();
        }
        /// <summary>
        /// Must run after UnionExpressionSpecificationData and ElementTypeIds are set. A null union
        /// is replaced by an empty one, so later steps can read and replace its value list.
        /// </summary>
        public void InitData()
        {
            if (UnionExpressionSpecificationData == null)
            {
                UnionExpressionSpecificationData = CreateUnionExpressionSpecification();
            }
            SetElementType(elementTypeIds);
            InitTreeData();
        }

        /// <summary>
        /// 初始化树控件数据
        /// </summary>
        private void InitTreeData()
        {
            // Rebuilds the root list from scratch in a fixed order: union node, test nodes from
            // InitTestData, then the create-operation node. CreateGroupItemBySelectOpt relies on
            // that last position to insert new tests before it.
            CriteriaTreeDataSource = new List<MTreeNodeEntity>();
            MTreeNodeEntity unionNode = new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                Name = "联合",
                Pid = "",
                DataId = "",
                OwnerId = "",
                KindID = NodeKind.Union_DC.ToString()
            };
            CriteriaTreeDataSource.Add(unionNode);
            // Must run between the two Add calls. InitTypeTestNode and InitPropertyTestNode append
            // to CriteriaTreeDataSource, which places test nodes after the union node and before
            // the create-operation node.
            InitTestData();
            MTreeNodeEntity createOperationNode = new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                Name = "创建操作",
                Pid = "",
                DataId = "",
                OwnerId = "",
                KindID = NodeKind.CreateOperation_DC.ToString()
            };
            CriteriaTreeDataSource.Add(createOperationNode);
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(CriteriaTreeDataSource);
            // Index 1 is the first node after the union: the first test node when one exists,
            // otherwise the create-operation node. Example: Union, TypeTest, CreateOperation
            // selects TypeTest.
            if (CriteriaTreeDataSource.Count >=2)
            {
                SelectedModelData = CriteriaTreeDataSource[1];
            }
            
        }

        /// <summary>
        /// Creates one tree node and one dictionary entry for each stored call it recognises.
        /// </summary>
        private void InitTestData()
        {
            List<callExpressionSpecification> list = UnionExpressionSpecificationData.value;
            // With nothing stored, adds one default-named type test backed by a new empty call, so
            // the user has a node to edit.
            if (list == null||list.Count==0)
            {
                MTreeNodeEntity typeTestNode = InitTypeTestNode();
                callExpressionSpecification typeTestdata = CreatEmptyTypeTest(typeTestNode.Name);
                CallExpressionDic[typeTestNode.Id] = typeTestdata;
                return;
            }


            // Calls whose expression is null, or whose element id matches neither constant below,
            // get no node and no dictionary entry, so Sure leaves them out of the rebuilt list.
            foreach (var item in list)
            {
                if (item.expression != null)
                {
                    // The first element id marks a type test and the second a property test. The
                    // same constants are set by the CreatEmpty methods through
                    // CreateCallDataExpression and are checked again in Sure.
                    if (item.expression.xsitype == ExpressionType.ElementExpression && item.expression.element.element == "_18_0beta_8e10289_1392106589369_369672_3587")
                    {
                        // The node name comes from the first tagged value entry, which the
                        // CreatEmpty methods fill under the "name" key; an empty value falls back
                        // to the default caption.
                        MTreeNodeEntity typeTestNode = InitTypeTestNode(item.taggedValues.entry[0].value);
                        CallExpressionDic[typeTestNode.Id] = item;
                    }
                    else if (item.expression.xsitype == ExpressionType.ElementExpression && item.expression.element.element == "_18_5beta_8ca0285_1476867204509_502508_4139")
                    {
                        MTreeNodeEntity propertyTestNode = InitPropertyTestNode(item.taggedValues.entry[0].value);
                        CallExpressionDic[propertyTestNode.Id] = item;
                    }
                }
            }
        }



        /// <summary>
        /// Appends the node to CriteriaTreeDataSource and also returns it; an empty name gives the
        /// default type test caption.
        /// </summary>
        private MTreeNodeEntity InitTypeTestNode(string name = "")
        {
            string typeTestName = "类型实验";
            if (!string.IsNullOrEmpty(name))
            {
                typeTestName = name;
            }
            MTreeNodeEntity typeTestNode = new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                Name = typeTestName,
                Pid = "",
                DataId = "",
                OwnerId = "",
                KindID = NodeKind.TypeTest_DC.ToString()
            };
            CriteriaTreeDataSource.Add(typeTestNode);
            return typeTestNode;
        }

        /// <summary>
        /// Same as InitTypeTestNode, but with the property test kind and its default caption.
        /// </summary>
        private MTreeNodeEntity InitPropertyTestNode(string name = "")
        {
            string typeTestName = "属性实验";
            if (!string.IsNullOrEmpty(name))
            {
                typeTestName = name;
            }
            MTreeNodeEntity entity = new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                Name = typeTestName,
                Pid = "",
                DataId = "",
                OwnerId = "",
                KindID = NodeKind.PropertyTest_DC.ToString()
            };
            CriteriaTreeDataSource.Add(entity);
            return entity;
        }

        /// <summary>
        /// Sets NodeCaption and RemoveIsEnable for the given node; an empty KindID clears the
        /// caption and disables removal.
        /// </summary>
        public void SetCaptionAndBtnEnable(MTreeNodeEntity entity)
        {
            if (!string.IsNullOrEmpty(entity.KindID))
            {
                // Starts as the raw KindID, so a value that does not parse as NodeKind, or a kind
                // with no case below, shows its own text.
                string caption = entity.KindID.ToString();
                if (Enum.TryParse(entity.KindID, out NodeKind kind))
                {
                    switch (kind)
                    {
                        case NodeKind.None_DC:
                            caption = string.Empty;
                            break;
                        case NodeKind.DependencyCriteria_DC:
                        case NodeKind.SimpleNavigation_DC:
                        case NodeKind.CreateOperation_DC:
                        case NodeKind.ImpliedRelation_DC:
                        case NodeKind.MetachainNavigation_DC:
                        case NodeKind.Body_DC:
                        case NodeKind.Union_DC:
                        case NodeKind.TypeTest_DC:
                        case NodeKind.PropertyTest_DC:
                            // Example: Union_DC shows the union caption, while
                            // DependencyCriteria_DC is absent from NodeKindCNNameDic and so shows
                            // "DependencyCriteria_DC".
                            caption = GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            break;
                        case NodeKind.Context_DC:
                        case NodeKind.Element_DC:
                            // The parent is looked up only in CriteriaTreeDataSource. A found
                            // parent whose kind is not None_DC gives "parent caption::own
                            // caption"; otherwise the node's own caption is shown alone.
                            MTreeNodeEntity parentNode = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (parentNode != null && parentNode.KindID != NodeKind.None_DC.ToString())
                            {
                                caption = GetCNCaptionByNodeKindCNNameDic(parentNode.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                                break;
                            }
                            caption = GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            break;
                        case NodeKind.Criteria_DC:
                        case NodeKind.Source_DC:
                        case NodeKind.Target_DC:
                            // Unlike Context_DC and Element_DC, a missing parent or a None_DC
                            // parent leaves the raw KindID as the caption.
                            MTreeNodeEntity criterionNode = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (criterionNode == null)
                            {
                                break;
                            }
                            if (criterionNode.KindID != NodeKind.None_DC.ToString())
                            {
                                caption = GetCNCaptionByNodeKindCNNameDic(criterionNode.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                                break;
                            }
                            break;

                        case NodeKind.arg_DC:
                            // Always prefixed with the nested operation caption, without looking
                            // up a parent.
                            caption = "嵌套操作" + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                            break;
                        case NodeKind.IncludeDirect_DC:
                            // Same parent rule as Criteria_DC: without a usable parent the raw
                            // KindID remains.
                            MTreeNodeEntity _NodeEntity = CriteriaTreeDataSource.Find(o => o.Id == entity.Pid);
                            if (_NodeEntity != null && _NodeEntity.KindID != NodeKind.None_DC.ToString())
                            {
                                caption = GetCNCaptionByNodeKindCNNameDic(_NodeEntity.KindID) + "::" + GetCNCaptionByNodeKindCNNameDic(entity.KindID);
                                break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                NodeCaption=caption;
                // The union and create-operation nodes are the fixed ends of the list and cannot
                // be removed; any other kind can.
                bool isCanRemove = !(entity.KindID == NodeKind.Union_DC.ToString()|| entity.KindID == NodeKind.CreateOperation_DC.ToString());
                RemoveIsEnable = isCanRemove;
            }
            else
            {
                NodeCaption = string.Empty;
                RemoveIsEnable = false;
            }
        }

        /// <summary>
        /// Dictionary lookup that returns the input unchanged when the key is absent.
        /// </summary>
        private string GetCNCaptionByNodeKindCNNameDic(string nodekind)
        {
            string caption = nodekind;
            if (NodeKindCNNameDic.ContainsKey(nodekind))
            {
                caption = NodeKindCNNameDic[nodekind];
            }
            return caption;
        }

        /// <summary>
        /// Returns a new editor for the node's kind. It returns null for the union node, for
        /// unknown kinds, for null input, or when building throws; the exception message is only
        /// written to the console.
        /// </summary>
        public UserControl GetContentUIByTreeNodeData(MTreeNodeEntity entity)
        {
            UserControl control = null;
            try
            {
                if (entity != null)
                {
                    if (!string.IsNullOrEmpty(entity?.KindID) && Enum.TryParse(entity.KindID, out NodeKind enumValue))
                    {
                        switch (enumValue)
                        {
                            case NodeKind.Union_DC:
                                break;
                            case NodeKind.TypeTest_DC:
                                ElementTypeCondition elementTypeCondition = null;
                                // A node without an entry leaves the condition null, and the
                                // editor view model's InitData then runs with no condition.
                                if (CallExpressionDic.TryGetValue(entity.Id, out callExpressionSpecification callExpression))
                                {
                                    elementTypeCondition = LegendService.Instance().GetElementTypeCondition(callExpression);
                                }

                                UcElementTypeViewModel ucElementTypeViewModel = new UcElementTypeViewModel();
                                ucElementTypeViewModel.ElementTypeCondition = elementTypeCondition;
                                ucElementTypeViewModel.InitData();
                                elementTypeView = new UcElementTypeView();
                                elementTypeView.DataContext = ucElementTypeViewModel;
                                control = elementTypeView;
                                break;
                            case NodeKind.PropertyTest_DC:
                                UcPropertyTestViewModel ucPropertyTestViewModel = new UcPropertyTestViewModel();
                                // The name and properties come from the stored call; a node
                                // without an entry gets an editor filled only from the element
                                // types.
                                if (CallExpressionDic.TryGetValue(entity.Id, out callExpressionSpecification PropertyTestCondition))
                                {
                                    var propertyTests = LegendService.Instance().GetPropertyTestCondition(PropertyTestCondition);
                                    ucPropertyTestViewModel.OperationName = PropertyTestCondition.taggedValues.entry[0].value;
                                    ucPropertyTestViewModel.MainPropertyDic = propertyTests;
                                }
                                // Passes the current element type ids so the property list matches
                                // the selected types. SelectType runs InitDatas again on the open
                                // editor when these ids change.
                                ucPropertyTestViewModel.InitDatas(_elementTypeDic.Keys.ToList());

                                propertyTestView = new UcPropertyTestView();
                                propertyTestView.DataContext = ucPropertyTestViewModel;
                                control = propertyTestView;
                                break;
                            case NodeKind.CreateOperation_DC:
                                // Built with FunctionType.Legend; picking an operation in this
                                // editor calls CreateGroupItemBySelectOpt.
                                UcCreateOperationViewModel ucCreateOperationViewModel = new UcCreateOperationViewModel(FunctionType.Legend);
                                createOperation = new UcCreateOperationView(ucCreateOperationViewModel);
                                // Removing before adding keeps the handler subscribed once, even
                                // if the same view model is wired twice.
                                ucCreateOperationViewModel.OperationGroupItemSelected -= CreateGroupItemBySelectOpt;
                                ucCreateOperationViewModel.OperationGroupItemSelected += CreateGroupItemBySelectOpt;
                                control = createOperation;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetContentUIByTreeNodeData异常:" + ex.Message);
            }
            // Stored even when null, so CurrentContentUI matches the last request.
            CurrentContentUI = control;
            return control;
        }

        /// <summary>
        /// Adds a new type test or property test, picked in the create-operation editor, with an
        /// empty backing call, just before the create-operation node. Operation kinds other than
        /// these two add nothing.
        /// </summary>
        private void CreateGroupItemBySelectOpt(OperationsOfType optType)
        {
            if (TreeModelDataSource.Count > 0)
            {
                MTreeNodeEntity ChildEntity = null;
                // Counts only root nodes (empty Pid), which is where this class places tests.
                List<MTreeNodeEntity> CurrentChildren = TreeModelDataSource.ToList().FindAll(o => string.IsNullOrEmpty(o.Pid));
                switch (optType)
                {
                    case OperationsOfType.TypeTest:
                        int typeTestCount = CurrentChildren.FindAll(o => o.KindID == NodeKind.TypeTest_DC.ToString()).Count();
                        string typetestName = "类型实验";
                        if (typeTestCount > 0)
                        {
                            // Numbers the new test from the count of existing tests of that kind:
                            // none gives the plain caption, one gives the caption plus "1", two
                            // gives the caption plus "2".
                            typetestName = $"{typetestName}{typeTestCount}";
                        }
                        ChildEntity = InitTypeTestNode(typetestName);
                        callExpressionSpecification typeTestdata = CreatEmptyTypeTest(ChildEntity.Name);
                        CallExpressionDic[ChildEntity.Id] = typeTestdata;
                        break;
                    case OperationsOfType.PropertyTest:
                        int propertyTestCount = CurrentChildren.FindAll(o => o.KindID == NodeKind.PropertyTest_DC.ToString()).Count();
                        string propertyTestName = "属性实验";
                        if (propertyTestCount > 0)
                        {
                            propertyTestName = $"{propertyTestName}{propertyTestCount}";
                        }
                        ChildEntity = InitPropertyTestNode(propertyTestName);
                        callExpressionSpecification propertyTestdata = CreatEmptyPropertyTest(ChildEntity.Name);
                        CallExpressionDic[ChildEntity.Id] = propertyTestdata;
                        break;
                }
                if (ChildEntity != null)
                {
                    List<MTreeNodeEntity> CurrentRootList = TreeModelDataSource.ToList();
                    // Found by display name rather than by kind; if no root node has that name,
                    // the new node is not inserted into TreeModelDataSource.
                    MTreeNodeEntity createChildNode = CurrentRootList.Find(o => o.Name == "创建操作");
                    if (createChildNode != null)
                    {
                        int index = CurrentRootList.IndexOf(createChildNode);
                        // Inserting at the create-operation node's index moves that node one place
                        // down, so it stays last in the visible list.
                        CriteriaTreeDataSource.Insert(index, ChildEntity);
                        TreeModelDataSource.Insert(index, ChildEntity);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the given editor's current state into the call for the node stored in the
        /// editor's Tag. Other control types, a null control or a missing Tag do nothing, so the
        /// caller must set Tag to the MTreeNodeEntity first.
        /// </summary>
        public void RefreshCallExpressionSpecificationDatas(Control ContentUI)
        {
            if (_CallExpressionDatas == null)
            {
                _CallExpressionDatas = new List<callExpressionSpecification>();
            }
            if (ContentUI != null)
            {
                if (ContentUI is UcElementTypeView elementTypeView)
                {
                    RefreshCallExpressionDataByElementType(elementTypeView);
                    return;
                }
                if (ContentUI is UcPropertyTestView propertyTestView)
                {
                    RefreshCallExpressionDataByProperty(propertyTestView);
                    return;
                }
            }
        }
        /// <summary>
        /// Writes only when the editor's DataContext is a UcElementTypeViewModel and its Tag is the
        /// node.
        /// </summary>
        private void RefreshCallExpressionDataByElementType(UcElementTypeView elementTypeView)
        {
            if (elementTypeView.DataContext is UcElementTypeViewModel model)
            {
                MTreeNodeEntity entity = elementTypeView.Tag as MTreeNodeEntity;
                if (entity != null)
                {
                    SetSallExpressionByElementType(model, entity);
                }
            }
        }

        /// <summary>
        /// Same contract as RefreshCallExpressionDataByElementType, for the property test editor.
        /// </summary>
        private void RefreshCallExpressionDataByProperty(UcPropertyTestView propertyTestView)
        {
            if (propertyTestView.DataContext is UcPropertyTestViewModel model)
            {
                MTreeNodeEntity entity = propertyTestView.Tag as MTreeNodeEntity;
                if (entity != null)
                {
                    SetSallExpressionByPropertyTest(model, entity);
                }
            }
        }

        /// <summary>
        /// Opens the element type picker seeded with the current ids; a null result, as on cancel,
        /// keeps the previous selection.
        /// </summary>
        private async void SelectType()
        {
            ElementTypeMultiSelectionViewModel viewModel = new ElementTypeMultiSelectionViewModel();
            List<string> oldIds = _elementTypeDic.Keys.ToList();
            viewModel.SelectedDataIds = _elementTypeDic.Keys.ToList();
            Window window = new PubControl.Views.ElementTypeMultiSelectionView(viewModel);
            window.Title = "选择元素类型";
            // Uses the desktop main window as owner; without a classic desktop lifetime this is
            // null.
            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var result = await window.ShowDialog<Dictionary<string, string>>(mainWindow);
            if (result != null)
            {
                // Unlike SetElementType, the joined text has no trailing separator.
                ElementType = string.Join(";", result.Values);
                _elementTypeDic = result;
                // Only the property test editor depends on the element types, so only that editor
                // is refreshed.
                if (SelectedModelData != null&&Enum.TryParse(SelectedModelData.KindID,out NodeKind SelectedNodeKindID))
                {
                    if (SelectedNodeKindID==NodeKind.PropertyTest_DC)
                    {
                        // Set differences between old and new ids. Example: old {A, B} and new {B,
                        // C} give AddList {C} and RemoveList {A}, so the editor is rebuilt; an
                        // identical set leaves it untouched.
                        List<string> AddList = _elementTypeDic.Keys.ToList().Except(oldIds).ToList().ToList();
                        List<string> RemoveList = oldIds.Except(_elementTypeDic.Keys.ToList().ToList()).ToList();
                        if (AddList.Count > 0 || RemoveList.Count > 0)
                        {
                            // ContentUI must hold the editor shown for the selected node; any
                            // other DataContext skips the refresh.
                            if (ContentUI.DataContext is UcPropertyTestViewModel con)
                            {
                                // Clearing MainPropertyDic before InitDatas drops values picked
                                // for the previous types, so the editor starts again from the new
                                // type list.
                                con.MainPropertyDic = null;
                                con.InitDatas(_elementTypeDic.Keys.ToList()); 
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each id to a display name and rebuilds both ElementType and _elementTypeDic;
        /// null or empty input clears both.
        /// </summary>
        private void SetElementType(List<string> ids)
        {
            if (ids?.Count > 0)
            {
                Dictionary<string, string> newDic = new Dictionary<string, string>();
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var item in ids)
                {
                    // A duplicate id is handled only once.
                    if (!newDic.ContainsKey(item))
                    {
                        // Schema data of the current work is searched first, with
                        // DataExtends.TryGetDataItem as the fallback; an id found in neither is
                        // dropped. Example: ids x, x, y, where x has schema name "Block" and y
                        // resolves nowhere, give ElementType "Block;" and one dictionary entry.
                        var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == item);
                        if (schemaData != null)
                        {
                            newDic.Add(item, schemaData.Name);
                            stringBuilder.Append(schemaData.Name);
                            stringBuilder.Append(";");
                        }
                        else
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem dataItem))
                            {
                                newDic.Add(item, dataItem.Value);
                                stringBuilder.Append(dataItem.Value);
                                stringBuilder.Append(";");
                            }
                        }
                    }
                }
                ElementType = stringBuilder.ToString();
                _elementTypeDic = newDic;
            }
            else
            {
                ElementType = "";
                _elementTypeDic = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Returns a new list each time, empty when nothing is selected, so callers can change it
        /// without touching _elementTypeDic.
        /// </summary>
        private List<string> GetElementTypeIds()
        {
            List<string> Ids = new List<string>();
            if (_elementTypeDic != null && _elementTypeDic.Count > 0)
            {
                Ids = _elementTypeDic.Keys.ToList();
            }
            return Ids;
        }


        /// <summary>
        /// 移除左键选择的节点
        /// </summary>
        private void RemoveNode()
        {
            // Finds the next selection before removing, because FindNextNodeBy needs the node
            // still in the tree to locate its neighbours.
            if (SelectedModelData != null)
            {
                MTreeNodeEntity nextSelectedNode = FindNextNodeBy(SelectedModelData.Id);
                // Drops the node's call so Sure no longer includes it.
                CallExpressionDic.Remove(SelectedModelData.Id);
                RemoveDataSourceEntity(SelectedModelData);
                // Can be null, for example when the removed root node had no siblings.
                SelectedModelData = nextSelectedNode;
            }
        }
        /// <summary>
        /// 从数据集中移除该节点
        /// </summary>
        /// <param name="entity"></param>
        private void RemoveDataSourceEntity(MTreeNodeEntity entity)
        {
            // Root nodes (empty Pid) are removed directly from the bound collection; child nodes
            // are removed from their parent's SubNodes.
            if (string.IsNullOrEmpty(entity.Pid))
            {
                TreeModelDataSource.Remove(entity);
            }
            else
            {
                bool IsRemoved = false;
                Action<MTreeNodeEntity> RemoveChildAction = null;
                // Walks depth-first from a root until it finds the node whose Id equals
                // entity.Pid, then removes the entity from that node's SubNodes.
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
                            foreach (MTreeNodeEntity child in PEntity.SubNodes)
                            {
                                RemoveChildAction(child);
                            }
                        }
                    }
                };
                // Moves on root by root and stops once the flag shows the entity was removed.
                foreach (MTreeNodeEntity item in TreeModelDataSource)
                {
                    if (!IsRemoved)
                    {
                        RemoveChildAction(item);
                    }
                    else
                    {
                        break;
                    }
                }

                // Assigning a new collection raises the property change, so the bound tree
                // rebuilds and shows the changed SubNodes.
                List<MTreeNodeEntity> CurrentRootList = TreeModelDataSource.ToList();
                TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(CurrentRootList);
            }
        }

        /// <summary>
        /// 根据节点标识查找其后一个节点，如果没有，则返回父节点，如果父节点也没有，则为null
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected MTreeNodeEntity FindNextNodeBy(string id)
        {
            // Searches depth-first through SubNodes. Within a parent it returns the next sibling,
            // else the previous sibling, else the parent itself.
            Func<MTreeNodeEntity, MTreeNodeEntity> action = null;
            action = (parent) =>
            {
                for (int i = 0; i < parent.SubNodes.Count; i++)
                {
                    if (parent.SubNodes[i].Id == id)
                    {
                        if (i >= 0 && i < parent.SubNodes.Count - 1)
                        {
                            return parent.SubNodes[i + 1];
                        }

                        // Example: for SubNodes [a, b, c], b gives c and c gives b; a parent whose
                        // only child is the searched node is returned itself.
                        if (i == parent.SubNodes.Count - 1 && i > 0)
                        {
                            return parent.SubNodes[i - 1];
                        }

                        return parent;
                    }

                    // Descends before moving to the next sibling, so the first match in
                    // depth-first order wins; null means the id was not found in this subtree.
                    var temp = action(parent.SubNodes[i]);
                    if (temp != null)
                    {
                        return temp;
                    }
                }

                return null;
            };

            // The root level follows the same next-then-previous rule, but a node that is the only
            // root gives null because it has no parent. Example: roots [Union, TypeTest,
            // CreateOperation] give CreateOperation for TypeTest.
            for (int i = 0; i < TreeModelDataSource.Count; i++)
            {
                if (TreeModelDataSource[i].Id == id)
                {
                    if (i >= 0 && i < TreeModelDataSource.Count - 1)
                    {
                        return TreeModelDataSource[i + 1];
                    }

                    if (i == TreeModelDataSource.Count - 1 && i > 0)
                    {
                        return TreeModelDataSource[i - 1];
                    }

                    return null;
                }

                var temp = action(TreeModelDataSource[i]);
                if (temp != null)
                {
                    return temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes back the open editor of the selected node, filters the dictionary into the result
        /// list and closes with OK; ContentUI must hold that editor.
        /// </summary>
        private void Sure()
        {
            // Only the selected node's editor is written back here; other nodes rely on earlier
            // write-backs.
            if (SelectedModelData != null && Enum.TryParse(SelectedModelData.KindID, out NodeKind SelectedKind ))
            {
                switch (SelectedKind)
                {
                    case NodeKind.TypeTest_DC:
                        if (ContentUI.DataContext is UcElementTypeViewModel typeModel)
                        {
                            SetSallExpressionByElementType(typeModel, SelectedModelData);
                        }
                        break;
                    case NodeKind.PropertyTest_DC:
                        if (ContentUI.DataContext is UcPropertyTestViewModel propertyModel)
                        {
                            SetSallExpressionByPropertyTest(propertyModel, SelectedModelData);
                        }
                        break;

                } 
            }

            // Rebuilds the result from the dictionary, keeping only tests that have content.
            List<callExpressionSpecification> callExpressions = new List<callExpressionSpecification>();
            foreach (var item in CallExpressionDic)
            {
                callExpressionSpecification callExpression = item.Value;
                // A type test is kept only when its Class_ argument holds at least one element.
                if (callExpression.expression.xsitype == ExpressionType.ElementExpression && callExpression.expression.element.element == "_18_0beta_8e10289_1392106589369_369672_3587")
                {
                    Argument argument4 = callExpression.argument.Find(o => o.xsitype == ArgumentType.Class_);
                    if (argument4 != null && argument4.Values != null)
                    {
                        List<Element_> argumentValue = null;
                        // Values is a List<Element_> after SetSallExpressionByElementType;
                        // otherwise it is read as JSON text, and text that cannot be parsed gives
                        // null, so the test is dropped.
                        if (argument4.Values is List<Element_> ValueList)
                        {
                            argumentValue = ValueList;
                        }
                        else
                        {
                            argumentValue = GetObjec<List<Element_>>(argument4.Values.ToString());
                        }
                        if (argumentValue != null && argumentValue.Count > 0)
                        {
                            callExpressions.Add(callExpression);
                        }
                    }
                }
                else if (callExpression.expression.xsitype == ExpressionType.ElementExpression && callExpression.expression.element.element == "_18_5beta_8ca0285_1476867204509_502508_4139")
                {
                    // A property test is kept only when its Variable_ argument holds JSON for a
                    // PropertyVisitorAcceptor with at least one MdElement, as written by
                    // SetSallExpressionByPropertyTest.
                    Argument argument = callExpression.argument.Find(o => o.xsitype == ArgumentType.Variable_);
                    if (argument != null && argument.Values != null)
                    {
                        PropertyVisitorAcceptor propertyValue = GetObjec<PropertyVisitorAcceptor>(argument.Values.ToString());
                        if (propertyValue != null && propertyValue.mdElement.MdElements != null && propertyValue.mdElement.MdElements.Count > 0)
                        {
                            callExpressions.Add(callExpression);
                        }
                    }
                }
            }
            // An empty result still replaces the stored list, so a condition with no filled tests
            // is saved empty.
            if (callExpressions?.Count > 0)
            {
                UnionExpressionSpecificationData.value = callExpressions;
            }
            else
            {
                UnionExpressionSpecificationData.value = new List<callExpressionSpecification>(); 
            } 
            CloseWindow(DialogResult.OK);
        }

        /// <summary>
        /// Copies the editor's condition into the node's call. The writes by index depend on the
        /// argument order from CreatEmptyTypeTest: 0 lookup, 1 Class_ element list, 2
        /// include-subtypes flag, 3 include-custom-types flag.
        /// </summary>
        private void SetSallExpressionByElementType(UcElementTypeViewModel elementTestViewModel, MTreeNodeEntity entity)
        {
            if (CallExpressionDic.TryGetValue(entity.Id, out callExpressionSpecification callExpression))
            {
                if (elementTestViewModel.ElementTypeCondition != null)
                {
                    // The name entry lets InitTestData name the node on the next load.
                    callExpression.taggedValues.entry[0].value = elementTestViewModel.ElementTypeCondition.TaggedValue.Value;
                    callExpression.argument[2].value = elementTestViewModel.ElementTypeCondition.IncludeSubtypes;
                    callExpression.argument[3].value = elementTestViewModel.ElementTypeCondition.IncludeCustomTypes;
                    List<Element_> ids = new List<Element_>();
                    foreach (var item in elementTestViewModel.ElementTypeCondition.ElementIdList)
                    {
                        Element_ argument = new Element_
                        {
                            xsitype = "elementExpressionSpecification",
                            element = item
                        };
                        ids.Add(argument);
                    }
                    // Each selected id becomes an element expression; an empty ElementIdList gives
                    // an empty list, which Sure treats as an empty test.
                    callExpression.argument[1].Values = ids;
                }
                else
                {
                    callExpression = CreatEmptyTypeTest(entity.Name);
                }
            }
        }

        /// <summary>
        /// Copies the editor's operation name and applied properties into the node's call; argument
        /// 1 is the Variable_ slot built by CreatEmptyPropertyTest.
        /// </summary>
        private void SetSallExpressionByPropertyTest(UcPropertyTestViewModel propertyTestViewModel, MTreeNodeEntity entity)
        {
            if (CallExpressionDic.TryGetValue(entity.Id, out callExpressionSpecification callExpression))
            {
                callExpression.taggedValues.entry[0].value = propertyTestViewModel.OperationName;
                if (propertyTestViewModel.MainPropertyDic != null)
                {
                    PropertyVisitorAcceptor visitorAcceptor = new PropertyVisitorAcceptor
                    {
                        mdElement = new MdElement()
                        {
                            ElementClass = ElementClassType.Diagram
                        }
                    };
                    List<MdElement> mdElements = new List<MdElement>();
                    // GetMdElement returns null for unapplied properties, which are skipped, so
                    // MdElements lists only applied ones.
                    foreach (var mainProperty in propertyTestViewModel.MainPropertyDic)
                    {
                        MdElement mdElement = GetMdElement(mainProperty.Value);
                        if (mdElement != null)
                        {
                            mdElements.Add(mdElement);
                        }
                    }
                    visitorAcceptor.mdElement.MdElements = mdElements;
                    // Stored as a JSON string, which Sure deserializes through GetObjec to check
                    // for content.
                    callExpression.argument[1].Values = JsonConvert.SerializeObject(visitorAcceptor);
                }
                else
                {
                    callExpression = CreatEmptyPropertyTest(entity.Name);
                }
            }
        }

        /// <summary>
        /// Turns one applied editor row into an MdElement, or returns null when the row is not
        /// applied.
        /// </summary>
        private MdElement GetMdElement(PropertyTestInfo info)
        {
            if (!info.IsApply)
            {
                return null;
            }
            // PropertyID is the property name with "QPROP:Element:" in front.
            MdElement mdElement = new MdElement()
            {
                PropertyID = "QPROP:Element:" + info.PropertyName,
                ElementClass = info.ElementClass
            };
            // ID-class values hold several entries joined by ";", and each becomes its own
            // ValueContainer; for example "a;b" gives two containers. An empty value leaves
            // ValueData unset.
            if (info.ElementClass == ElementClassType.ID)
            {
                if (!string.IsNullOrEmpty(info.PropertyValue.ToString()))
                {
                    List<string> valueDatas = info.PropertyValue.ToString().ToListBySplit(";").ToList();
                    List<ValueContainer> valueContainers = new List<ValueContainer>();
                    foreach (var item in valueDatas)
                    {
                        valueContainers.Add(new ValueContainer()
                        {
                            TextValue = item
                        });
                    }
                    mdElement.ValueData = valueContainers;
                }
            }
            else
            {
                // Any other class keeps the whole value text as a single container.
                mdElement.ValueData = new List<ValueContainer>()
                {
                    new ValueContainer()
                    {
                        TextValue = info.PropertyValue.ToString()
                    }
                };
            }
            return mdElement;
        }

        /// <summary>
        /// Returns default(T) for empty input or on any deserialization exception instead of
        /// throwing, so Sure treats bad data as an empty test.
        /// </summary>
        private T GetObjec<T>(string conditionValue)
        {
            if (string.IsNullOrEmpty(conditionValue))
            {
                return default(T);
            }
            try
            {
                return (T)JsonConvert.DeserializeObject(conditionValue, typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// New empty union with tagged entries ROOT_UNION = true and name = Condition, and an empty
        /// value list ready for Sure.
        /// </summary>
        private unionExpressionSpecification CreateUnionExpressionSpecification()
        {
            return new unionExpressionSpecification
            {
                unique = true,
                ordered = true,
                xmlnames = xmlnsValue,
                taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>
                    {
                        new Entry
                        {
                            key = "ROOT_UNION",
                            value = "true"
                        },
                        new Entry
                        {
                            key = "name",
                            value = "Condition"
                        }
                    }
                },
                value = new List<callExpressionSpecification>(),
            };
        }
        /// <summary>
        /// Empty type test whose argument layout (lookup, Class_, true, false) is what
        /// SetSallExpressionByElementType writes into by index. Its expression carries the element
        /// id that InitTestData and Sure treat as a type test.
        /// </summary>
        private callExpressionSpecification CreatEmptyTypeTest(string name)
        {
            return new callExpressionSpecification
            {
                xsitype = "callExpressionSpecification",
                includeCustomTypes = false,
                includeSubtypes = false,
                xmlnsxsi = xmlnsxsiValue,
                taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>
                    {
                        new Entry()
                        {
                            key = "name",
                            value = name
                        }
                    }
                },
                argument = new List<Argument>()
                {
                   CreatLookupArg(),
                   new Argument()
                   {
                        xsitype =ArgumentType.Class_
                   },
                   CreatBoolArg(true),
                   CreatBoolArg(false),
                },
                expression = CreateCallDataExpression("_18_0beta_8e10289_1392106589369_369672_3587")
            };
        }

        /// <summary>
        /// Empty property test with argument 1 as the Variable_ slot followed by four boolean
        /// arguments, and the element id recognised as a property test; Sure drops it until
        /// properties are written.
        /// </summary>
        private callExpressionSpecification CreatEmptyPropertyTest(string name)
        {
            return new callExpressionSpecification
            {
                xsitype = "callExpressionSpecification",
                includeCustomTypes = false,
                includeSubtypes = true,
                taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>
                    {
                        new Entry()
                        {
                            key = "name",
                            value = name
                        }
                    }
                },
                argument = new List<Argument>()
                {
                   CreatLookupArg(),
                   new Argument()
                   {
                        xsitype =ArgumentType.Variable_
                   },
                   CreatBoolArg(false),
                   CreatBoolArg(false),
                   CreatBoolArg(true),
                   CreatBoolArg(true),
                },
                expression = CreateCallDataExpression("_18_5beta_8ca0285_1476867204509_502508_4139")
            };
        }

        private Argument CreatBoolArg(bool b)
        {
            return new Argument()
            {
                xsitype = ArgumentType.Bool_,
                value = b,
            };
        }

        /// <summary>
        /// Lookup argument with symbol THIS, placed first in both empty tests.
        /// </summary>
        private Argument CreatLookupArg()
        {
            return new Argument()
            {
                xsitype = ArgumentType.Lookup_,
                symbol = "THIS"
            };
        }
        /// <summary>
        /// Element expression whose element id decides how InitTestData and Sure classify the call.
        /// </summary>
        private Expression_ CreateCallDataExpression(string element)
        {
            return new Expression_
            {
                xsitype = ExpressionType.ElementExpression,
                element = new Element_
                {
                    xsitype = "elementExpressionSpecification",
                    element = element
                }
            };
        }
    }
}
