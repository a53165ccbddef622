/*
 * Edits the default property values that a toolbar button applies, in one of two modes. In default
 * mode, InitDefaultProperty gathers values from the `DefaultModelPropertiesItems` entries for the
 * button's metaclass and each of its stereotypes, and copies them. In custom mode, the values
 * passed to InitData are used as they are. Either way, the values are shown in a grouped property
 * grid owned by DefaultPropertyViewModel. Reading ToolBarDefaultValues returns an empty list in
 * default mode. In custom mode it calls GetData, which writes the values edited in the grid back
 * into the stored entries.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 构建
    /// </summary>
    public class UcButtonElementPropertyViewModel : ViewModelBase
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public UcButtonElementPropertyViewModel()
        {
            // Starting in default mode also turns SetPropertyValue off and disables the property
            // table, through the setter.
            UseDefaultPropertyValue = true;
        }

        /// <summary>
        /// 工具栏默认值
        /// </summary>
        public List<DefaultModelPropertiesItem> DefaultModelPropertiesItems { get; set; }

        /// <summary>
        /// 工具栏默认值
        /// </summary>
        public List<ToolBarDefaultValue> ToolBarDefaultValues
        {
            // A new list is built on every read. In custom mode, each read also writes the grid's
            // current values into the stored entries.
            get
            {
                if (_UseDefaultPropertyValue)
                {
                    _returnValues = new List<ToolBarDefaultValue>();
                }
                else
                {
                    GetData();
                }
                return _returnValues;
            }
        }

        private List<string> _stereotypes;
        private string _metaClass;
        private List<ToolBarDefaultValue> _defaultValues;
        private List<ToolBarDefaultValue> _returnValues;
        private bool _UseDefaultPropertyValue;
        /// <summary>
        /// false使用自定义值，true使用默认值
        /// </summary>
        public bool UseDefaultPropertyValue
        {
            get { return _UseDefaultPropertyValue; }
            // This flag and SetPropertyValue act as a radio pair. Setting either one to true
            // clears the other, but setting one to false does not change the other.
            set
            {
                this.RaiseAndSetIfChanged(ref _UseDefaultPropertyValue, value);
                if (value)
                {
                    SetPropertyValue = false;
                    PropertyTableIsEnable = false;
                }
            }
        }

        private bool _SetPropertyValue;
        /// <summary>
        /// false使用默认值，true使用自定义值
        /// </summary>
        public bool SetPropertyValue
        {
            get { return _SetPropertyValue; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SetPropertyValue, value);
                // Only custom mode makes the property grid editable.
                if (value)
                {
                    UseDefaultPropertyValue = false;
                    PropertyTableIsEnable = true;
                }
            }
        }

        private DefaultPropertyViewModel _DefaultPropertyViewModel = new DefaultPropertyViewModel();
        /// <summary>
        /// 默认属性视图模型
        /// </summary>
        public DefaultPropertyViewModel DefaultPropertyViewModel
        {
            get { return _DefaultPropertyViewModel; }
            set { this.RaiseAndSetIfChanged(ref _DefaultPropertyViewModel, value); }
        }

        private bool _PropertyTableIsEnable;
        /// <summary>
        /// 属性表格
        /// </summary>
        public bool PropertyTableIsEnable
        {
            get { return _PropertyTableIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _PropertyTableIsEnable, value); }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitData(string metaClass, List<string> stereotypes, List<ToolBarDefaultValue> defaultValues)
        {
            // The values passed in are kept only in custom mode. In default mode,
            // InitDefaultProperty replaces them with values gathered from
            // `DefaultModelPropertiesItems`.
            _metaClass = metaClass;
            _stereotypes = stereotypes;
            _defaultValues = defaultValues;
            InitDefaultProperty();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitDefaultProperty(string metaClass)
        {
            // Forces default mode. The stereotypes stored by an earlier InitData call are still
            // used when gathering values.
            _metaClass = metaClass;
            UseDefaultPropertyValue = true;
            InitDefaultProperty();
        }

        private void InitDefaultProperty()
        {
            // `DefaultModelPropertiesItems` must be assigned before this branch runs, because Find
            // is called on it directly.
            if (_UseDefaultPropertyValue)
            {
                _defaultValues = new List<ToolBarDefaultValue>();

                // Metaclass values come first, then each stereotype's values in list order. If the
                // same property id appears more than once, all copies are kept here. The grid
                // shows only the first, so a metaclass value "a" for P1 wins over a stereotype
                // value "b" for P1.
                var item = this.DefaultModelPropertiesItems.Find(o => o.Id == _metaClass);
                if (item != null && item.ToolBarDefaultValue != null)
                {
                    _defaultValues.AddRange(item.ToolBarDefaultValue);
                }

                if (_stereotypes != null)
                {
                    foreach (var stereotype in _stereotypes)
                    {
                        item = this.DefaultModelPropertiesItems.Find(o => o.Id == stereotype);
                        if (item != null && item.ToolBarDefaultValue != null)
                        {
                            _defaultValues.AddRange(item.ToolBarDefaultValue);
                        }
                    }
                }
                // Copies of the project options' values, so that GetData writes a button's own
                // values into the button and not into the options.
                _defaultValues = _defaultValues.ConvertAll(o => new ToolBarDefaultValue { PropertyGroup = o.PropertyGroup, PropertyId = o.PropertyId, DefaultValue = o.DefaultValue });
            }

            // In custom mode, the grid is built from the caller's own list objects, so later edits
            // made through GetData change those objects.
            DefaultPropertyViewModel.DefaultValues = _defaultValues;

            var datas = new DataGridCollectionView(GetListPropertyDataEntitys(_defaultValues));
            // Every row gets the group "基础", so the grid shows a single group.
            datas.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            DefaultPropertyViewModel.DataGridPropertyDataSource = datas;
            DefaultPropertyViewModel.IsCheckedDefault = true;
            DefaultPropertyViewModel.IsCheckedSort = false;
        }

        private List<PropertyDataEntity> GetListPropertyDataEntitys(List<ToolBarDefaultValue> _defaultValues)
        {
            var returnValue = new List<PropertyDataEntity>();
            try
            {
                if (_defaultValues?.Count > 0)
                {
                    foreach (var item in _defaultValues)
                    {
                        // Values whose property id is not found in the current work's schema are
                        // left out of the grid.
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(item.PropertyId, out SchemaPropertyItem schemaPropertyItem))
                        {
                            PropertyDataEntity dataEntity = new PropertyDataEntity();
                            dataEntity.PropertyId = item.PropertyId;
                            dataEntity.PropertyName = schemaPropertyItem.NameAs;
                            dataEntity.PropertyValue = item.DefaultValue;
                            dataEntity.PropertyDescription = schemaPropertyItem.Description;
                            dataEntity.SchemaProperty = schemaPropertyItem;
                            dataEntity.Group = "基础";
                            if (!returnValue.Exists(o => o.PropertyId == dataEntity.PropertyId))
                            {
                                returnValue.Add(dataEntity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetListPropertyDataEntitys异常:" + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        private void GetData()
        {
            // If the grid has no rows, the result stays empty.
            _returnValues = new List<ToolBarDefaultValue>();
            var currentDataGridPropertyDataSource = GetCurrentPropertyDataSource();
            if (currentDataGridPropertyDataSource?.Count > 0)
            {
                // Each stored entry whose property id has a row in the grid takes that row's value
                // and is added to the result. Entries without a row are dropped. Two stored
                // entries with the same id both take the one row's value.
                foreach (var value in _defaultValues)
                {
                    var datas = currentDataGridPropertyDataSource.Find(o => o.PropertyId == value.PropertyId);
                    if (datas != null)
                    {
                        value.DefaultValue = datas.PropertyValue;
                        _returnValues.Add(value);
                    }
                }
            }
        }

        private List<PropertyDataEntity> GetCurrentPropertyDataSource()
        {
            var listEntities = new List<PropertyDataEntity>();
            if (this.DefaultPropertyViewModel.DataGridPropertyDataSource != null)
            {
                // Enumerates the collection view, so rows come out in the view's current order,
                // and null entries are skipped.
                foreach (PropertyDataEntity item in this.DefaultPropertyViewModel.DataGridPropertyDataSource)
                {
                    if (item != null)
                    {
                        listEntities.Add(item);
                    }
                }
            }

            return listEntities;
        }
    }
}
