/*
 * Backs the property test panel: for a set of element ids it gathers their schema properties,
 * makes one editor per property and shows them in a grid grouped by each editor's Group. InitDatas
 * is the entry point; it stores the element ids and property list, creates or prunes
 * MainPropertyDic and builds the grid. Every editor is handed the same MainPropertyDic, so values
 * and apply flags entered in the grid collect there and survive rebuilds for sorting, while
 * entries for properties missing from a new selection are dropped. SearchText filters by display
 * name, sort mode merges everything into one group ordered by name, and ClearSelectedData clears
 * the apply flags.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors;

namespace GARVELIO.MelveRel.PubControl.Legend.ViewModels
{
    public class UcPropertyTestViewModel : ViewModelBase
    {
        /// <summary>
        /// 注意管理选项和元素不要过分耦合
        /// </summary>
        public Dictionary<string, PropertyTestInfo> MainPropertyDic = null;
        //获取的当前元素的所有属性
        private List<SchemaPropertyItem> SchemaPropertyItems;

        //子元素对象集，主要用于数据修改
        private List<string> elementIds;

        //每个物理属性对应一个属性自定义的编辑对象，这里保存各个编辑对象集
        private List<PropertyTestEditor> editorCollection = new List<PropertyTestEditor>();

        private List<PropertyTestEditor> _selectProperties;

        public List<PropertyTestEditor> SelectProperties { get { return _selectProperties; } set { _selectProperties = value; } }

        //对话框操作的命令的名

        private string operationName;

        private DataGridCollectionView _DataGridPropertyDataSource;

        private string searchText;

        private bool _IsCheckedDefault;
        private bool _IsCheckedSort;
        private PropertyTestEditor? _selectedProperty;//选中的性能
        public string OperationName { get => operationName; set => this.RaiseAndSetIfChanged(ref operationName, value); }
        //右侧显示的datagrid的数据集
        public DataGridCollectionView DataGridPropertyDataSource
        {
            get => _DataGridPropertyDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value);
            }
        }
        //查询文本框监听事件
        public string SearchText
        {
            get => searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref searchText, value);
                OnFilterDataSource();
            }
        }

        public bool IsCheckedDefault { get => _IsCheckedDefault; set => this.RaiseAndSetIfChanged(ref _IsCheckedDefault, value); }

        public bool IsCheckedSort { get => _IsCheckedSort; set => this.RaiseAndSetIfChanged(ref _IsCheckedSort, value); }

        public PropertyTestEditor? SelectedProperty { get => _selectedProperty; set => this.RaiseAndSetIfChanged(ref _selectedProperty, value); }

        /// <summary>
        /// Bound command that runs ClearAllSelectedProperty.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ClearSelectedData { get; set; }
        #region 构造方法
        public UcPropertyTestViewModel()
        {
            // Starts in default mode: grouped, not sorted by name.
            IsCheckedDefault = true;
            IsCheckedSort = false;
            editorCollection = new List<PropertyTestEditor>();
            ClearSelectedData = ReactiveCommand.Create(ClearAllSelectedProperty);
        }
        //重要源头数据集
        public void InitDatas(List<string> customIds)
        {
            elementIds = customIds;
            SchemaPropertyItems = GetSchemaPropertyList(customIds);
            // A dictionary assigned from outside before the call is kept and pruned rather than
            // replaced.
            if (MainPropertyDic == null)
            {
                MainPropertyDic = new Dictionary<string, PropertyTestInfo>();
            }
            else
            {
                // Entries whose property no longer exists on the current selection are dropped;
                // the entries are copied first so they can be removed inside the loop.
                foreach (var pair in MainPropertyDic.ToList())
                {
                    // Entries are matched by property Name, the same key each editor uses.
                    if (SchemaPropertyItems.Find(o => o.Name == pair.Key) == null)
                    {
                        MainPropertyDic.Remove(pair.Key);
                    }
                }
            }
            ShowPropertyData();
        }

        public void RefreshDataGridDatasBySortType(bool IsA_Z = false)
        {
            try
            {
                // The flags are set first because GetDataItemSchemaPropertyEx reads
                // _IsCheckedSort; new editors are made, and their values come back from
                // MainPropertyDic through InitDefaultValue.
                IsCheckedSort = IsA_Z;
                IsCheckedDefault = !IsA_Z;
                editorCollection = GetDataItemSchemaPropertyEx();
                // The new view holds the full list, whatever SearchText currently is.
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
            catch (Exception ex)
            { 
                Console.WriteLine("RefreshDataGridDatasBySortType异常:"+ex.Message);
            }
        }
        #endregion
        #region 界面显示的功能
        /// <summary>
        /// 右侧显示的属性名
        /// </summary>
        private void ShowPropertyData()
        {
            // Needs InitDatas to have set SchemaPropertyItems.
            editorCollection = GetDataItemSchemaPropertyEx();
            DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
        /// <summary>
        /// 根据选择元素获取属性
        /// </summary>
        /// <returns></returns>
        private List<PropertyTestEditor> GetDataItemSchemaPropertyEx()
        {
            List<PropertyTestEditor> list = new List<PropertyTestEditor>();
            try
            {
                foreach (SchemaPropertyItem schemaProperty in SchemaPropertyItems)
                {
                    // The property Id is passed as the property name and the entry point is empty,
                    // so the entry-point special case in GetEditorInstance never applies here;
                    // control types with no editor give null and are skipped.
                    PropertyTestEditor dialogValueEditor = PropertyTestManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, string.Empty);
                    if (dialogValueEditor != null)
                    {
                        dialogValueEditor.Init(MainPropertyDic, schemaProperty, elementIds);
                        dialogValueEditor.Group = "基础";
                        // Init has to come before InitDefaultValue, which reads the shared
                        // dictionary by the property name.
                        dialogValueEditor.InitDefaultValue();
                        list.Add(dialogValueEditor);
                    }
                }
                //判断排序规则
                if (_IsCheckedSort)
                {
                    foreach (var item in list)
                    {
                        item.Group = "属性自定义";
                    }
                    list.Sort((x, y) => string.Compare(x.NameAs, y.NameAs));
                }
            }
            catch (Exception ex) { 
                // On an exception the editors built so far are still returned, so the grid can
                // show a partial list.
                Console.WriteLine("GetDataItemSchemaPropertyEx()异常:"+ex.Message);
            }
            return list;
        }
        #endregion
        #region 查询过滤事件
        private void OnFilterDataSource()
        {
            if (string.IsNullOrEmpty(searchText))
            {
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
                return;
            }
            // The filter is a case-sensitive substring match on display name over the existing
            // editors, so filtered rows are the same objects and keep their values.
            var list = editorCollection.FindAll(o => o.NameAs.Contains(searchText));
            DataGridPropertyDataSource = new DataGridCollectionView(list);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
        #endregion
        #region 界面相关
        /// <summary>
        /// 清除右侧显示的数据
        /// </summary>
        private void ClearAllSelectedProperty()
        {
            _selectProperties?.Clear();
            // Only rows in the current view are cleared, so an active search limits the change;
            // each IsApply = false updates an existing dictionary entry's flag but keeps its
            // value.
            var singulaElementProperties = DataGridPropertyDataSource.Cast<PropertyTestEditor>().ToList();
            if (singulaElementProperties?.Count > 0)
            {
                singulaElementProperties.ForEach(o =>
                {
                    o.IsApply = false;
                });
            }
        }
        #endregion
        #region 初始化工具类
        /// <summary>
        /// 获取多个元素的property schema list
        /// </summary>
        /// <param name="customIds"></param>
        /// <returns></returns>
        private List<SchemaPropertyItem> GetSchemaPropertyList(List<string> customIds)
        {
            List<SchemaPropertyItem> schemaPropertyList = new List<SchemaPropertyItem>();//第一个集合用来过滤pll文件或者云端原来自带的属性名
            // Null or empty input gives an empty list.
            if (customIds?.Count > 0)
            {
                foreach (var id in customIds)
                {
                    // Each id uses its inherent schema properties when they exist, otherwise its
                    // stereotype properties, and ids with neither are skipped. Properties are
                    // deduplicated by Id and the first id wins: if ids A and B both have a
                    // property with Id X, only A's item is kept.
                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork,
                        id, out var schemaProperties))
                    {
                        var notContainsProps =
                            schemaProperties.Where(c => !schemaPropertyList
                                .Exists(o => o.Id == c.Id))
                                .ToList();
                        schemaPropertyList.AddRange(notContainsProps);
                    }
                    else if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork,
                        id, out var schemaPropertyItems))
                    {
                        var notContainsProps =
                            schemaPropertyItems.Where(c => !schemaPropertyList
                                .Exists(o => o.Id == c.Id))
                                .ToList();
                        schemaPropertyList.AddRange(notContainsProps);
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return schemaPropertyList;
        }
        #endregion
    }
}
