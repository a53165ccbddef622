/*
 * Drives a column-picker dialog that builds a one-level check tree of schema properties and
 * reports which of them the user left checked. Callers set CurrentSchemas, optionally
 * TableDataItemIds, and SelectedItems (the ids to pre-check), then call InitData. InitData fills
 * the title and hands the built node list to UcCheckTreeViewModel. SearchText and
 * ClearCheckCommand act on that tree directly. Reading SelectedItems afterwards returns the
 * DataIds of the checked non-virtual nodes, not the list that was assigned.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System.ComponentModel;
using System.Reactive;
using System.Reflection;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.Views;


namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class PropertySelectionViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Input only: these are the ids to pre-check when nodes are built. The list must be
        /// non-null before InitData, because CreateTreeNodeBy calls Contains on it.
        /// </summary>
        private List<string> _selectedItems;
        private TitleViewModel titleViewModel;
        private UcCheckTreeViewModel ucCheckTreeViewModel;
        private string searchText;
        #endregion

        #region Props
        public List<string> CurrentSchemas { get; set; }
        public List<string> TableDataItemIds { get; set; }
        /// <summary>
        /// The two accessors differ: the setter stores the pre-check ids, and the getter queries
        /// the tree's current check state.
        /// </summary>
        public List<string> SelectedItems { get => GetSelectAllNodes(); set => _selectedItems = value; }
        /// <summary>
        /// TitleViewModel
        /// </summary>
        public TitleViewModel TitleViewModel { get => titleViewModel; set => this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        /// <summary>
        /// UcCheckTreeViewModel
        /// </summary>
        public UcCheckTreeViewModel UcCheckTreeViewModel { get => ucCheckTreeViewModel; set => this.RaiseAndSetIfChanged(ref ucCheckTreeViewModel, value); }
        /// <summary>
        /// Each change goes straight to the tree's search filter; the tree view model is created in
        /// the constructor, so it exists here.
        /// </summary>
        public string SearchText { get => searchText; set
            {
                searchText = value;
                ucCheckTreeViewModel.ApplySearchFilter(value);
            }
        }
        #endregion

        #region Command
        public ReactiveCommand<Unit, Unit> ClearCheckCommand { get; set; }
        #endregion

        #region Methods
        public PropertySelectionViewModel()
        {
            titleViewModel = new TitleViewModel();
            ucCheckTreeViewModel = new UcCheckTreeViewModel();
            // Has no can-execute condition, so the command is always enabled.
            ClearCheckCommand = ReactiveCommand.Create(ClearCheckNode);
        }
        public void InitData()
        {
            InitTitleViewModel();
            InitUcCheckTreeViewModel();
        }
        private void InitTitleViewModel()
        {
            titleViewModel.Title = "选择列";
            titleViewModel.Description = "选择要在表格中显示的列，使用搜索功能进行快速选择";
            // 获取弹窗图标
            Assembly assembly = Assembly.GetExecutingAssembly();
            string iconPeth = "Assets.文档生成94.png";
            // A failure while opening the embedded resource is caught and written to the console,
            // so it does not stop InitData.
            try
            {
                using (var stream = assembly.GetManifestResourceStream(iconPeth))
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
            List<MTreeNodeEntity> dataSource = GetDataSource();
            UcCheckTreeViewModel.InitData(dataSource);
        }
        private List<MTreeNodeEntity> GetDataSource()
        {
            // The result holds a single root node with an empty DataId. Every property becomes a
            // SubNode of that root, with Pid set to the root's Id, and node Ids are fresh GUIDs on
            // each call. CurrentSchemas must be non-null, while TableDataItemIds may be null or
            // empty.
            List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();
            MTreeNodeEntity nodeEntity = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "属性列表",
                DataId = "",
            };
            dataSource.Add(nodeEntity);
            // Each entry is first resolved as a customization item, and that item's Id is used to
            // read inherent properties; if resolving fails, the entry itself is used as the schema
            // id. In both cases a property is added once per DataId, so a property shared by two
            // schemas appears once.
            foreach (var item in CurrentSchemas)
            {
                // 处理属性列表
                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item, out CustomizationItem customizationItem))
                {
                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, customizationItem.Id, out var props))
                    {
                        foreach (var property in props)
                        {
                            // dataSource contains only the root, whose DataId is empty, so the
                            // SubNodes check is what keeps the property ids unique.
                            if (!dataSource.Exists(o => o.DataId == property.Id))
                            {
                                if (nodeEntity.SubNodes.Where(o => o.DataId == property.Id).Count() == 0)
                                {
                                    nodeEntity.SubNodes.Add(CreateTreeNodeBy(property, nodeEntity.Id));
                                }
                            }
                        }
                    }
                }
                else // 处理动态属性
                {
                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, item, out var allPropertys))
                    {
                        foreach (var property in allPropertys)
                        {
                            if (!dataSource.Exists(o => o.DataId == property.Id))
                            {
                                if (nodeEntity.SubNodes.Where(o => o.DataId == property.Id).Count() == 0)
                                {
                                    nodeEntity.SubNodes.Add(CreateTreeNodeBy(property, nodeEntity.Id));
                                }
                            }
                        }
                    }
                }
            }
            // 通过属性匹配选择数据
            if (TableDataItemIds?.Count > 0)
            {
                // Properties present on each table data item are added after the schema
                // properties, again skipping ids already listed. Example: schemas give {p1, p2}
                // and a data item gives {p2, p3}, so the root ends with p1, p2, p3.
                foreach (var item in TableDataItemIds)
                {
                    if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, item, out var allProps))
                    {
                        foreach (var propItem in allProps)
                        {
                            // 防止重复
                            if (!dataSource.Exists(p =>
                                          p.DataId == propItem.Id
                                      ) && nodeEntity.SubNodes.Where(o => o.DataId == propItem.Id).Count() == 0)
                            {
                                nodeEntity.SubNodes.Add(CreateTreeNodeBy(propItem, nodeEntity.Id));
                            }
                        }
                    }
                }
            }
            return dataSource;
        }

        /// <summary>
        /// A node starts checked when its property id is in the pre-check list, and it shows the
        /// property's NameAs.
        /// </summary>
        private MTreeNodeEntity CreateTreeNodeBy(SchemaPropertyItem property, string pid)
        {
            bool isChecked = false;

            if (_selectedItems.Contains(property.Id))
            {
                isChecked = true;
            }
            return new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = property.NameAs,
                DataId = property.Id,
                Pid = pid,
                IsChecked = isChecked
            };

        }

        /// <summary>
        /// Walks every node the tree view model returns and keeps the DataIds of checked nodes
        /// whose VirtualNode flag is false, so the result follows that enumeration order.
        /// </summary>
        private List<string> GetSelectAllNodes()
        {
            List<string> results = new List<string>();
            foreach (var item in ucCheckTreeViewModel.GetSelectModelDatas())
            {
                if (item.VirtualNode == false)
                {
                    if (item.IsChecked)
                    {
                        results.Add(item.DataId);
                    }
                }
            }
            return results;
        }

        private void ClearCheckNode()
        {
            ucCheckTreeViewModel.ClearCheckNode();
        }
        #endregion
    }
}
