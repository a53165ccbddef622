/*
 * Drives a dialog for choosing several element types from a two-branch check tree. InitData fills
 * the title text and then builds the tree. The tree has one root for system schema items and one
 * root for custom schema items plus stereotypes, and it is handed to the shared
 * UcCheckTreeViewModel. Callers must set ElementTypeFilter and SelectedDataIds before InitData,
 * because the tree build reads both. Afterwards, SelectEleTypes reads the checked leaves back from
 * that same child view model, and SearchText and ClearCheckCommand forward to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using DynamicData;
using DynamicData.Kernel;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class ElementTypeMultiSelectionViewModel : ViewModelBase
    {
        private TitleViewModel titleViewModel = null;

        /// <summary>
        /// An item is kept only if IsGeneralizationFrom returns true for every entry here. With an
        /// empty list nothing is filtered out.
        /// </summary>
        public List<string> ElementTypeFilter { set; get; } = new List<string>();
        private UcCheckTreeViewModel ucCheckTreeViewModel = null;

        /// <summary>
        /// 选中的本体的数据id
        /// </summary>
        public List<string> SelectedDataIds { set; get; }
        /// <summary>
        /// Both child view models exist from construction on, so SearchText and ClearCheckCommand
        /// can be used before InitData. The tree stays empty until InitData runs.
        /// </summary>
        public ElementTypeMultiSelectionViewModel()
        {
            titleViewModel = new TitleViewModel();
            ucCheckTreeViewModel = new UcCheckTreeViewModel();
            ClearCheckCommand = ReactiveCommand.Create(ClearCheckNode);
        }


        private string searchText;

        /// <summary>
        /// Rebuilt from the tree on every read, so each get reflects the current check state rather
        /// than a cached copy.
        /// </summary>
        public Dictionary<string, string> SelectEleTypes
        {
            get
            {
                return GetSelectAllNodes();
            }
        }

        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value);
            }
        }
        public UcCheckTreeViewModel UcCheckTreeViewModel
        {
            get => ucCheckTreeViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref ucCheckTreeViewModel, value);
            }
        }

        /// <summary>
        /// The search is applied by the check-tree view model. No change notification is raised for
        /// this property itself.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                ucCheckTreeViewModel.ApplySearchFilter(value);
            }
        }

        /// <summary>
        /// 清除选中 联动
        /// </summary>
        public ReactiveCommand<Unit, Unit> ClearCheckCommand
        {
            get; set;
        }
        /// <summary>
        /// Title setup is independent of the tree, but the tree step must follow any assignment of
        /// ElementTypeFilter and SelectedDataIds to take them into account.
        /// </summary>
        public void InitData()
        {
            InitTitleViewModel();
            InitUcCheckTreeViewModel();
        }

        private void InitTitleViewModel()
        {
            titleViewModel.Title = "选择、搜索元素类型";
            titleViewModel.Description =
                "使用树形视图或列表查找元素类型。在搜索框中输入关键字进行查找，可以快速过滤出要查找的数据内容。";
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string resourceName = "Assets.文档生成94.png";
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("加载弹窗图标异常:" + ex.Message);
            }
        }
        private void InitUcCheckTreeViewModel()
        {
            List<MTreeNodeEntity> listDataEntitys = GetDataSource();
            ucCheckTreeViewModel.InitData(listDataEntitys);
        }

        /// <summary>
        /// Builds two virtual roots with fresh GUID Ids. System-origin schema items go under the
        /// second root. Other schema items and all stereotype data items go under the first. Each
        /// group is sorted by Name, and only the two roots are returned; result serves purely as an
        /// Id set for de-duplication.
        /// </summary>
        private List<MTreeNodeEntity> GetDataSource()
        {
            var result = new List<MTreeNodeEntity>();
            var rootNodes = new List<MTreeNodeEntity>();
            var rootElementsNodes = new List<MTreeNodeEntity>(); var customElementsNodes = new List<MTreeNodeEntity>();
            var rootNode = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "构造型",
                KindID = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.System),
                VirtualNode = true
            };
            rootNodes.Add(rootNode);

            var rootElementsNode = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "元素",
                VirtualNode = true
            };
            rootNodes.Add(rootElementsNode);
            // Replacing null with an empty list lets the Contains checks below run without a null
            // test; a caller passing nothing gets no preselected nodes.
            if (SelectedDataIds == null)
            {
                SelectedDataIds = new List<string>();
            }
            if (SingleApp.Instance().CurrentWork.SchemaMode.TryGetValidSchemaDatasBy(
              SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective,
              out var itemsList))
            {

                foreach (SchemaDataItem item in itemsList)
                {
                    // Example: with the filter ["A", "B"], an item that generalizes from A but not
                    // from B sets isAdd at the B check and is skipped by the continue.
                    bool isAdd = false;
                    foreach (string filte in ElementTypeFilter)
                    {
                        if (!item.Id.IsGeneralizationFrom(filte))
                        {
                            isAdd = true;
                            break;
                        }
                    }
                    if (isAdd)
                    {
                        continue;
                    }
                    // The Origin integer is compared against the System enum value to choose which
                    // root becomes the parent through Pid.
                    if (item.Origin == (int)SchemaOrigin.System)
                    {
                        var childNode = new MTreeNodeEntity()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            KindID = ConvertToScheamId(item.Id),
                            Pid = rootElementsNode.Id
                        };

                        // The first node with a given Id wins. Schema items are processed before
                        // stereotypes, so a stereotype sharing an Id with a schema item is
                        // dropped. Preselection marks IsChecked only on nodes that are actually
                        // added.
                        if (!result.Exists(o => o.Id == item.Id))
                        {
                            result.Add(childNode);
                            if (SelectedDataIds.Contains(childNode.Id))
                            {
                                childNode.IsChecked = true;
                            }
                            rootElementsNodes.Add(childNode);
                        }
                    }
                    else
                    {
                        var childNode = new MTreeNodeEntity()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            KindID = ConvertToScheamId(item.Id),
                            Pid = rootNode.Id
                        };
                        if (!result.Exists(o => o.Id == item.Id))
                        {
                            result.Add(childNode);
                            if (SelectedDataIds.Contains(childNode.Id))
                            {
                                childNode.IsChecked = true;
                            }
                            customElementsNodes.Add(childNode);
                        }
                    }
                }
            }


            // Stereotype instances are fetched as data items. Their display name comes from Value,
            // and their KindID is taken from SchemaId directly instead of going through
            // ConvertToScheamId.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(
                new string[] { CustomizationExtend.ToSchemaId("Stereotype", SchemaOrigin.System) },
            out var list))
            {
                foreach (DataItem ster in list)
                {
                    bool isAdd = false;
                    foreach (string filte in ElementTypeFilter)
                    {
                        if (!ster.Id.IsGeneralizationFrom(filte))
                        {
                            isAdd = true;
                            break;
                        }
                    }
                    if (isAdd)
                    {
                        continue;
                    }
                    var childNode = new MTreeNodeEntity()
                    {
                        Id = ster.Id,
                        Name = ster.Value,
                        KindID = ster.SchemaId,
                        Pid = rootNode.Id
                    };
                    if (!result.Exists(o => o.Id == ster.Id))
                    {
                        result.Add(childNode);
                        if (SelectedDataIds.Contains(childNode.Id))
                        {
                            childNode.IsChecked = true;
                        }
                        customElementsNodes.Add(childNode);
                    }
                }
            }
            // Sorting happens only after both sources are merged, so stereotypes and custom schema
            // items interleave alphabetically under the same root.
            rootElementsNodes.Sort((a, b) => a.Name.CompareTo(b.Name));
            rootElementsNode.SubNodes.AddRange(rootElementsNodes);
            customElementsNodes.Sort((a, b) => a.Name.CompareTo(b.Name));
            rootNode.SubNodes.AddRange(customElementsNodes);
            return rootNodes;
        }

        /// <summary>
        /// Returns the Id of the matching customization item when the lookup succeeds. Otherwise it
        /// returns the input unchanged, e.g. an id with no customization item comes back as itself.
        /// </summary>
        private string ConvertToScheamId(string id)
        {
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(id,
                out CustomizationItem node))
            {
                return node.Id;
            }
            return id;
        }

        /// <summary>
        /// Virtual roots are excluded even if checked. Dictionary.Add throws if two checked nodes
        /// returned by GetSelectModelDatas share an Id.
        /// </summary>
        private Dictionary<string, string> GetSelectAllNodes()
        {
            Dictionary<string, string> entities = new Dictionary<string, string>();
            List<MTreeNodeEntity> selectNodes = ucCheckTreeViewModel.GetSelectModelDatas();
            foreach (MTreeNodeEntity node in selectNodes)
            {
                if (!node.VirtualNode && node.IsChecked)
                {
                    entities.Add(node.Id, node.Name);
                }
            }
            return entities;
        }

        /// <summary>
        /// 清除选中
        /// </summary>
        private void ClearCheckNode()
        {
            // Check state lives in the child view model, so clearing there is what SelectEleTypes
            // will see on its next read.
            ucCheckTreeViewModel.ClearCheckNode();
        }
    }
}
