/*
 * Builds and drives the project-options screen: a one-level tree of default model property items
 * read from ProjectOptionsCacheService, and a grid of default values for the node the user
 * selects. InitUIData must be called to fill the title and the tree, because the constructor only
 * creates an empty collection. Selecting a child node resolves each stored default value against
 * the current work's schema, groups the rows into a DataGridCollectionView on
 * DefaultPropertyViewModel and enables Apply. Setting SearchText clears that grid and rebuilds the
 * tree with a name filter. PropertyDataEntity is the row type those grids show.
 */
using Avalonia.Collections;
using Avalonia.Media.Imaging;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ProjectOptionViewModel : ViewModelBase
    {

        /// <summary>
        /// Created eagerly so that InitTitleModeData can set its fields without a null check.
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        private ObservableCollection<MTreeNodeEntity> _TreeModelDataSource;
        private MTreeNodeEntity _SelectedModelData;
        private DefaultPropertyViewModel _DefaultPropertyViewModel = new DefaultPropertyViewModel();
        private bool _IsEnableApply = false;
        private string _SearchText;

        public ProjectOptionViewModel()
        {
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
        }


        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource
        {
            get => _TreeModelDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _TreeModelDataSource, value);
            }
        }

        /// <summary>
        /// The setter writes the field directly and then reloads the property grid, so assigning
        /// the same node again still rebuilds the grid.
        /// </summary>
        public MTreeNodeEntity SelectedModelData
        {
            get => _SelectedModelData;
            set
            {
                _SelectedModelData = value;
                OnSelectModeDataChanged();
            }
        }

        public DefaultPropertyViewModel DefaultPropertyViewModel
        {
            get => _DefaultPropertyViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref _DefaultPropertyViewModel, value);
            }
        }

        public bool IsEnableApply
        {
            get => _IsEnableApply;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsEnableApply, value);
            }
        }

        /// <summary>
        /// The value is stored first so bindings see it, and then the tree is rebuilt with it as a
        /// filter.
        /// </summary>
        public string SearchText
        {
            get => _SearchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                FilterModelDataByTxt(value);
            }
        }

        /// <summary>
        /// Call once the options cache is loaded, because InitTreeNodeData reads it at that moment.
        /// </summary>
        public void InitUIData()
        {
            InitTitleModeData();
            InitTreeNodeData();
        }

        #region 初始化默认信息

        /// <summary>
        /// The bitmap is loaded from a relative path, so a missing file is caught and logged, and
        /// the title and description set before it stay in place.
        /// </summary>
        private void InitTitleModeData()
        {
            try
            {
                titleViewModel.Title = "工程选项";
                titleViewModel.Description = "定义构造型、面、线及图的默认符号属性，修改后可重新载入软件应用。定义元模型的默认属性，修改后可重新载入软件应用。";
                titleViewModel.Image = new Bitmap("Images/Assets/L_工程选项.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InitTitleModeData()异常:{ex.Message}");
            }
        }

        /// <summary>
        /// The root node is added before filtering, so a filter that matches nothing still shows
        /// the root with no children; the tree stays empty only when the cache has no items. If
        /// anything throws, the message is logged and the previous TreeModelDataSource is kept.
        /// </summary>
        private void InitTreeNodeData(string filterTxt = "")
        {
            try
            {
                List<MTreeNodeEntity> nodeEntitys = new List<MTreeNodeEntity>();

                ProjectOptionsView options = ProjectOptionsCacheService.Instance().ProjectOptions;

                if (options.DefaultModelPropertiesItems?.Count > 0)
                {
                    MTreeNodeEntity node = new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = "模型默认属性",
                        KindID = CustomizationExtend.ToSchemaId("Package", default(SchemaOrigin)),
                        IsExpanded = true
                    };

                    nodeEntitys.Add(node);

                    // This sorts the cached list itself, not a copy, so other readers of
                    // ProjectOptions also see the items in name order afterward.
                    options.DefaultModelPropertiesItems.Sort((x, y) => { return string.Compare(x.Name, y.Name); });

                    foreach (var item in options.DefaultModelPropertiesItems)
                    {
                        // Matching is a case-insensitive substring test on the lowered strings: a
                        // filter of "Lin" keeps an item named "Polyline", and an empty or null
                        // filter keeps every item.
                        if (string.IsNullOrEmpty(filterTxt) ||
                            item.Name.ToLower().Contains(filterTxt.ToLower()))
                        {
                            MTreeNodeEntity nodeEntity = CreateNodeEntity(item, node.Id);
                            node.SubNodes.Add(nodeEntity);
                        }
                    }
                }
                // A new collection replaces the old one instead of being edited in place, so the
                // old nodes and any selection bound to them are dropped.
                TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(nodeEntitys);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InitTreeNodeData异常:{ex.Message}");
            }
        }

        /// <summary>
        /// DataId carries the cache item's Id so that OnSelectModeDataChanged can find the item
        /// again with Find.
        /// </summary>
        private MTreeNodeEntity CreateNodeEntity(DefaultModelPropertiesItem item, string pid)
        {
            MTreeNodeEntity nodeEntity = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Pid = pid,
                Name = item.Name,
                DataId = item.Id,
                IsExpanded = true,
                Style = TreeNodeStyle.NodeNondeterminate,
            };

            // KindID stays unset when the current work has no customization with the item's Id.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(item.Id, out var customization))
            {
                nodeEntity.KindID = customization.Id;
            }
            return nodeEntity;
        }

        #endregion

        #region TreeNode的事件

        /// <summary>
        /// A null selection returns early and leaves the grid as it was. For any other node, Apply
        /// is turned off and the grid is cleared first. Apply is turned back on only when the item
        /// is found and yields at least one resolvable row, so the root node or an item with no
        /// usable defaults leaves an empty grid and Apply disabled.
        /// </summary>
        private void OnSelectModeDataChanged()
        {
            if (_SelectedModelData != null)
            {
                IsEnableApply = false;
                InitDefaultPropertyDataUI();

                if (_SelectedModelData.Style == TreeNodeStyle.NodeNondeterminate)
                {
                    var propertyItem = ProjectOptionsCacheService.Instance().ProjectOptions
                        .DefaultModelPropertiesItems
                        .Find(o => o.Id == _SelectedModelData.DataId);

                    if (propertyItem != null)
                    {
                        var defaultValues = propertyItem.ToolBarDefaultValue;
                        if (defaultValues != null)
                        {
                            var listPropertyData = GetListPropertyDataEntitys(defaultValues);
                            if (listPropertyData?.Count > 0)
                            {
                                DataGridCollectionView dataGrid = new DataGridCollectionView(listPropertyData);
                                // Grouping is by the Group property, which
                                // GetListPropertyDataEntitys sets to the same constant for every
                                // row, so the grid shows a single group.
                                dataGrid.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(PropertyDataEntity.Group)));

                                DefaultPropertyViewModel.DefaultValues = defaultValues;
                                DefaultPropertyViewModel.DataGridPropertyDataSource = dataGrid;
                                DefaultPropertyViewModel.IsCheckedDefault = true;
                                DefaultPropertyViewModel.IsCheckedSort = false;
                                IsEnableApply = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each default value becomes a row only if its PropertyId resolves to a schema property in
        /// the current work, and the first row wins when ids repeat. For example, the values
        /// (A,"1"), (B,"2"), (A,"3") with B unresolved produce one row: A with value "1". If an
        /// exception occurs, the rows built so far are returned.
        /// </summary>
        private List<PropertyDataEntity> GetListPropertyDataEntitys(List<ToolBarDefaultValue> _defaultValues)
        {
            var sourceProperties = new List<PropertyDataEntity>();
            try
            {
                if (_defaultValues?.Count > 0)
                {
                    foreach (var item in _defaultValues)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(item.PropertyId, out var schemaProperty))
                        {
                            PropertyDataEntity dataEntity = new PropertyDataEntity();
                            dataEntity.PropertyId = item.PropertyId;
                            dataEntity.PropertyName = schemaProperty.NameAs;
                            dataEntity.PropertyValue = item.DefaultValue;
                            dataEntity.PropertyDescription = schemaProperty.Description;
                            dataEntity.SchemaProperty = schemaProperty;
                            dataEntity.Group = "基础";

                            if (!sourceProperties.Exists(o => o.PropertyId == dataEntity.PropertyId))
                            {
                                sourceProperties.Add(dataEntity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetListPropertyDataEntitys异常:{ex.Message}");
            }
            return sourceProperties;
        }

        private void FilterModelDataByTxt(string txt)
        {
            // The grid is cleared before the tree is rebuilt, because the rebuilt tree has new
            // nodes and the old grid would no longer match any of them.
            InitDefaultPropertyDataUI();
            InitTreeNodeData(txt);
        }
        /// <summary>
        /// Assigns an empty collection view rather than null, so the bound grid always has a
        /// source.
        /// </summary>
        private void InitDefaultPropertyDataUI()
        {
            if (DefaultPropertyViewModel != null)
            {
                DefaultPropertyViewModel.DataGridPropertyDataSource = new DataGridCollectionView(new List<PropertyDataEntity>());
                DefaultPropertyViewModel.PropertyDescription = string.Empty;
                DefaultPropertyViewModel.IsCheckedDefault = false;
                DefaultPropertyViewModel.IsCheckedSort = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Only name, value and description raise change notifications. The other properties are plain
    /// auto-properties, so changing them after binding does not update the view.
    /// </summary>
    public class PropertyDataEntity : ViewModelBase
    {
        public string PropertyId { get; set; }

        private string _PropertyName;

        public string PropertyName
        {
            get => _PropertyName;
            set => this.RaiseAndSetIfChanged(ref _PropertyName, value);
        }

        private string _PropertyValue;


        public string PropertyValue
        {
            get => _PropertyValue;
            set => this.RaiseAndSetIfChanged(ref _PropertyValue, value);
        }

        private string _PropertyDescription;

        public string PropertyDescription
        {
            get => _PropertyDescription;
            set => this.RaiseAndSetIfChanged(ref _PropertyDescription, value);
        }

        /// <summary>
        /// Holds the resolved schema property, which carries the name and description copied into
        /// this row.
        /// </summary>
        public SchemaPropertyItem SchemaProperty { get; set; }

        /// <summary>
        /// The grid groups rows by this name through DataGridPathGroupDescription.
        /// </summary>
        public string Group { get; set; }

        public string Icon { get; set; }

        public string EditControlType { get; set; }
    }



}
