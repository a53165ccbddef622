/*
 * Drives a dialog for picking one element type from a searchable tree. InitData builds the same
 * two-root hierarchy used for multi-selection, without type filtering or preselection. The full
 * set of roots is kept in ListDataEntitys, and TreeDataSource holds what the view currently shows.
 * Setting SearchText replaces TreeDataSource with a filtered copy built from ListDataEntitys, and
 * an empty search restores the full set. SelectedEntity is a plain bindable property for the view.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using DynamicData.Kernel;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class ElementTypeSingleSelectionViewModel : ViewModelBase
    {

        private TitleViewModel titleViewModel = null;

        private string searchText;

        /// <summary>
        /// Starts null and is created only in InitData, so InitData must run before anything calls
        /// Clear or AddRange on it.
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeDataSource;
        private MTreeNodeEntity _selectEntity;
        /// <summary>
        /// The unfiltered roots. Every search rebuilds its results from this list, never from the
        /// currently displayed collection.
        /// </summary>
        private List<MTreeNodeEntity> ListDataEntitys = new List<MTreeNodeEntity>();

        public string SelectedDataId { get; set; }
        public ElementTypeSingleSelectionViewModel()
        {
            titleViewModel = new TitleViewModel();

        }

        /// <summary>
        /// If SearchText is set before InitData, ListDataEntitys is still empty, so the filter
        /// yields an empty tree.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                ApplySearchFilter(value);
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

        public ObservableCollection<MTreeNodeEntity> TreeDataSource
        {
            get { return _TreeDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TreeDataSource, value);
            }
        }


        public MTreeNodeEntity SelectedEntity
        {
            get { return _selectEntity; }
            set { this.RaiseAndSetIfChanged(ref _selectEntity, value); }
        }

        public ReactiveCommand<Unit, Unit> ClearCheckCommand
        {
            get; set;
        }

        /// <summary>
        /// A new collection is assigned first so that InitUcCheckTreeViewModel can clear and refill
        /// it. Assigning through the property raises change notification for the view.
        /// </summary>
        public void InitData()
        {
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>();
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
            ListDataEntitys = GetDataSource();
            TreeDataSource.Clear();
            TreeDataSource.AddRange(ListDataEntitys);
            if (TreeDataSource?.Count > 0)
            {
                foreach (var node in TreeDataSource)
                {
                    // The IsExpanded flag is set on the shared node objects themselves, so it
                    // carries over when an empty search rebuilds the view from ListDataEntitys.
                    node.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Nodes are parented by Pid under one of the two virtual GUID roots and de-duplicated by
        /// Id, with the first occurrence winning. Both groups are sorted by Name after merging, and
        /// only the two roots are returned.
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


            if (SingleApp.Instance().CurrentWork.SchemaMode.TryGetValidSchemaDatasBy(
                     SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective,
                     out var itemsList))
            {

                foreach (SchemaDataItem item in itemsList)
                {
                    // The pattern only aliases item; the real effect is that null entries in the
                    // schema list are skipped.
                    if (item is var schemaDataItem && item != null)
                    {
                        if (schemaDataItem.Origin == (int)SchemaOrigin.System)
                        {
                            var childNode = new MTreeNodeEntity()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                KindID = ConvertToScheamId(item.Id),
                                Pid = rootElementsNode.Id
                            };

                            if (!result.Exists(o => o.Id == item.Id))
                            {
                                result.Add(childNode);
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
                                customElementsNodes.Add(childNode);
                            }
                        }
                    }
                }
            }

            // Stereotypes always go under the first root, using Value as the name and SchemaId as
            // KindID.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(
                new string[] { CustomizationExtend.ToSchemaId("Stereotype", SchemaOrigin.System) },
            out var list))
            {
                foreach (DataItem ster in list)
                {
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
                        customElementsNodes.Add(childNode);
                    }
                }
            }
            rootElementsNodes.Sort((a, b) => a.Name.CompareTo(b.Name));
            rootElementsNode.SubNodes.AddRange(rootElementsNodes);
            customElementsNodes.Sort((a, b) => a.Name.CompareTo(b.Name));
            rootNode.SubNodes.AddRange(customElementsNodes);
            return rootNodes;
        }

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
        /// Searches only the direct children of each root, ignoring case through ToLower. A root
        /// with no match is omitted, and a root with matches is replaced by a copy that holds just
        /// those children.
        /// </summary>
        private void ApplySearchFilter(string searchText)
        {
            // Null or empty text shows all roots again as a new collection over the original node
            // objects.
            if (string.IsNullOrEmpty(searchText))
            {
                TreeDataSource = new ObservableCollection<MTreeNodeEntity>(ListDataEntitys);
                return;
            }
            List<MTreeNodeEntity>? filterItems = new List<MTreeNodeEntity>();
            foreach (MTreeNodeEntity node in ListDataEntitys)
            {
                // Example: the search "cl" matches a child named "Class" because both sides are
                // lowercased to "class" and "cl".
                List<MTreeNodeEntity> listChild = node.SubNodes.ToList().FindAll(x => x.Name.ToLower().Contains(searchText.ToLower()));
                if (listChild?.Count > 0)
                {
                    // The copy gets a new GUID Id, so a filtered root never equals the original
                    // root by Id. The matching children are the same objects as in the full tree,
                    // so state set on them during a search persists after it.
                    MTreeNodeEntity pNode = new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = node.DataId,
                        Name = node.Name,
                        KindID = node.KindID,
                        Pid = node.Pid,
                        VirtualNode = node.VirtualNode,
                        IsExpanded = true
                    };
                    pNode.SubNodes.AddRange(listChild);
                    filterItems.Add(pNode);
                }
            }
            // Assigning a fresh collection, rather than editing the existing one, raises one
            // property change for the whole filtered tree.
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>(filterItems);
        }
    }
}
