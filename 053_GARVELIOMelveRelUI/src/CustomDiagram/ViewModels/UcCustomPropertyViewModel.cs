/*
 * Reads the public property values of a table, matrix or relation-map diagram object by reflection
 * and keeps only the names found in the matching CustomClassConst dictionary. Each kept entry
 * becomes a PropertyEditor shown in a grouped DataGridCollectionView. InitData fills
 * MainPropertyDic and then builds the editor list. RefreshDataGridDatasBySortType rebuilds that
 * list in the chosen order, and setting SearchText filters the last built list by display name.
 * Every rebuild replaces DataGridPropertyDataSource with a new view grouped on the editors' Group
 * path, so sorting and searching have nothing to show until InitData has run.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CustomDiagram.Editor;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcCustomPropertyViewModel : ViewModelBase
    {
        #region 变量
        /// <summary>
        /// Maps each public property name of the last object passed to InitData to its current
        /// value, read by reflection. It is used only to fill MainPropertyDic.
        /// </summary>
        private Dictionary<string, object> MainDataDic;
        /// <summary>
        /// Maps property names to the CustomProperty entries shown in the grid. Each editor
        /// receives this whole dictionary in Init, so it is the shared store the editors work on.
        /// </summary>
        public Dictionary<string, CustomProperty> MainPropertyDic;
        /// <summary>
        /// The last full editor list that was built. Search filtering works on this list, so a
        /// search after a re-sort sees the new order.
        /// </summary>
        List<PropertyEditor> editorCollection;
        /// <summary>
        /// Table properties that hold arrays and are shown as one semicolon-joined string.
        /// ColumnWidth holds int[] and the others hold string[].
        /// </summary>
        List<string> TableSpecialProperty = new List<string>()
        {
            "RowElementType","Columns","RowFilter","HideColumns","ColumnWidth"
        };
        /// <summary>
        /// Matrix properties that hold string[] values and are joined the same way.
        /// </summary>
        List<string> MatrixSpecialProperty = new List<string>()
        {
            "ColumnElementType","RowElementType","DependencyCriteria"
        };
        private DataGridCollectionView _DataGridPropertyDataSource;
        private string searchText;
        private bool _IsCheckedDefault;
        private bool _IsCheckedSort;
        #endregion

        #region 属性
        public UcCustomPropertyViewModel()
        {
            // Default order is selected at start. RefreshDataGridDatasBySortType keeps these two
            // flags opposite to each other.
            IsCheckedDefault = true;
            IsCheckedSort = false;
            MainDataDic = new Dictionary<string, object>();
            editorCollection = new List<PropertyEditor>();
            MainPropertyDic = new Dictionary<string, CustomProperty>();
        }

        public DataGridCollectionView DataGridPropertyDataSource
        {
            get => _DataGridPropertyDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value);
            }
        }
        /// <summary>
        /// 搜索框输入值
        /// </summary>
        public string SearchText
        {
            get => searchText; set
            {
                this.RaiseAndSetIfChanged(ref searchText, value);
                // The filter runs after the field is stored, because OnFilterDataSource reads the
                // field. It runs on every set, even when the text is unchanged.
                OnFilterDataSource();
            }
        }
        /// <summary>
        /// 默认排序
        /// </summary>
        public bool IsCheckedDefault
        {
            get => _IsCheckedDefault;
            set
            {
                // These flags are only stored and announced here. Nothing is rebuilt until
                // RefreshDataGridDatasBySortType runs.
                this.RaiseAndSetIfChanged(ref _IsCheckedDefault, value);

            }
        }
        /// <summary>
        /// 按字母
        /// </summary>
        public bool IsCheckedSort
        {
            get => _IsCheckedSort;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsCheckedSort, value);

            }
        }
        #endregion

        #region 信令
        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="entity"></param>
        public void InitData(CustomDiagramType diagramType, Object entity)
        {
            try
            {
                // The dictionary is built fresh and assigned to MainPropertyDic only at the end,
                // so an exception leaves the previous entries in place.
                Dictionary<string, CustomProperty> propertyDic = new Dictionary<string, CustomProperty>();
                switch (diagramType)
                {
                    case CustomDiagramType.Table:
                        DiagramTable customTable = entity as DiagramTable;
                        // Reads every public property of the object. A null entity, or one of
                        // another type, makes the as-cast null and GetType throws; the catch below
                        // logs it.
                        MainDataDic = customTable.GetType().GetProperties().ToDictionary(k => k.Name, v => v.GetValue(customTable));
                        List<string> tableKeys = CustomClassConst.CustomTableDic.Keys.ToList();
                        // The loop runs over the configured keys, so object properties without a
                        // configuration entry are dropped.
                        foreach (var key in tableKeys)
                        {
                            if (MainDataDic.Keys.Contains(key))
                            {
                                // The CustomProperty instance comes from the CustomClassConst
                                // dictionary, and its PropertyValue is overwritten here.
                                CustomProperty property = CustomClassConst.CustomTableDic[key];
                                if (TableSpecialProperty.Contains(key))
                                {
                                    if (key == "ColumnWidth")
                                    {
                                        int[] arr = MainDataDic[key] as int[];
                                        string strCw = string.Empty;
                                        // arr?.Length makes the comparison false for a null array,
                                        // so a missing or non-int[] value gives an empty string.
                                        // Example: {120, 80, 60} builds "120;80;60;", and TrimEnd
                                        // turns it into "120;80;60".
                                        for (int i = 0; i < arr?.Length; i++)
                                        {
                                            strCw = strCw + arr[i].ToString() + ";";
                                        }
                                        property.PropertyValue = strCw.TrimEnd(';');
                                    }
                                    else
                                    {
                                        // A value that is not a string[] casts to null and gives
                                        // an empty string.
                                        string[] arr = MainDataDic[key] as string[];
                                        string strCw = string.Empty;
                                        for (int i = 0; i < arr?.Length; i++)
                                        {
                                            strCw = strCw + arr[i] + ";";
                                        }
                                        property.PropertyValue = strCw.TrimEnd(';');
                                    }
                                }
                                else
                                {
                                    // Properties not in the special list keep their raw object
                                    // value.
                                    property.PropertyValue = MainDataDic[key];
                                }
                                propertyDic.Add(key, property);
                            }
                        }
                        break;
                    case CustomDiagramType.Matrix:
                        DiagramMatrix customMatrix = entity as DiagramMatrix;
                        MainDataDic = customMatrix.GetType().GetProperties().ToDictionary(k => k.Name, v => v.GetValue(customMatrix));
                        List<string> matrixKeys = CustomClassConst.CustomMatrixDic.Keys.ToList();
                        foreach (var key in matrixKeys)
                        {
                            if (MainDataDic.Keys.Contains(key))
                            {
                                CustomProperty property = CustomClassConst.CustomMatrixDic[key];
                                if (MatrixSpecialProperty.Contains(key))
                                {
                                    // Every special matrix property is a string[]. For example,
                                    // {"A","B"} becomes "A;B".
                                    string[] arr = MainDataDic[key] as string[];
                                    string str = string.Empty;
                                    for (int i = 0; i < arr?.Length; i++)
                                    {
                                        str = str + arr[i] + ";";
                                    }
                                    property.PropertyValue = str.TrimEnd(';');
                                }
                                else
                                {
                                    property.PropertyValue = MainDataDic[key];
                                }
                                propertyDic.Add(key, property);
                            }
                        }
                        break;
                    case CustomDiagramType.RelationMap:
                        DiagramRelationMap customRelationMap = entity as DiagramRelationMap;
                        MainDataDic = customRelationMap.GetType().GetProperties().ToDictionary(k => k.Name, v => v.GetValue(customRelationMap));
                        // Relation maps have no array-valued entries, so every matched value is
                        // copied as it is.
                        foreach (var key in CustomClassConst.CustomRelationMapDic?.Keys)
                        {
                            if (MainDataDic.ContainsKey(key))
                            {
                                CustomProperty property = CustomClassConst.CustomRelationMapDic[key];
                                property.PropertyValue = MainDataDic[key];
                                propertyDic.Add(key, property);
                            }
                        }
                        break;
                }
                // A diagram type outside the three cases leaves propertyDic empty, which empties
                // the grid.
                MainPropertyDic = propertyDic;
                ShowPropertyData();
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, and the grid keeps its previous
                // contents.
                Console.WriteLine("InitData异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 根据排序方式刷新dataGridPropertyDataSource
        /// </summary>
        public void RefreshDataGridDatasBySortType(bool IsA_Z = false)
        {
            try
            {
                // The flags are set before the rebuild because GetDataItemSchemaPropertyEx reads
                // _IsCheckedSort.
                IsCheckedSort = IsA_Z;
                IsCheckedDefault = !IsA_Z;
                editorCollection = GetDataItemSchemaPropertyEx();
                // A new view replaces the old one, so an active search is not reapplied until
                // SearchText is set again.
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("RefreshDataGridDatasBySortType异常:" + ex.Message);
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 绑定数据源到属性列表
        /// </summary>
        private void ShowPropertyData()
        {
            // Does the same rebuild as RefreshDataGridDatasBySortType but keeps the current sort
            // flags.
            editorCollection = GetDataItemSchemaPropertyEx();
            DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
        /// <summary>
        /// 获得配置属性
        /// </summary>
        /// <returns></returns>
        private List<PropertyEditor> GetDataItemSchemaPropertyEx()
        {
            List<PropertyEditor> list = new List<PropertyEditor>();
            try
            {
                foreach (KeyValuePair<string, CustomProperty> field in MainPropertyDic)
                {
                    // Editors are looked up by property name and control type. A null result
                    // leaves that property out of the grid.
                    PropertyEditor editorInstance = PropertyEditorManager.Instance().GetEditorInstance(field.Key,
                           field.Value.ControlType, "");
                    if (editorInstance != null)
                    {
                        // The editor gets the whole dictionary plus its own key, so it reads and
                        // writes its entry in MainPropertyDic.
                        editorInstance.Init(MainPropertyDic, field.Key, field.Value.ControlType);
                        editorInstance.Group = MainPropertyDic[field.Key].GroupName;
                        editorInstance.InitDefaultValue();
                        list.Add(editorInstance);
                    }
                }
                // In A–Z mode all editors go into one group and are sorted by NameAs with the
                // culture-sensitive String.Compare.
                if (_IsCheckedSort)
                {
                    foreach (PropertyEditor editor in list)
                    {
                        editor.Group = "属性自定义";
                    }
                    list.Sort((x, y) => String.Compare(x.NameAs, y.NameAs));
                }
            }
            catch (Exception ex)
            {
                // After an exception the editors built so far are returned, unsorted if the
                // failure came before the sort.
                Console.WriteLine("GetDataItemSchemaPropertyEx()异常:" + ex.Message);
            }
            return list;
        }
        /// <summary>
        /// 列表搜索过滤
        /// </summary>
        private void OnFilterDataSource()
        {
            // An empty or null search shows the full last-built list again, still grouped.
            if (string.IsNullOrEmpty(searchText))
            {
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
                return;
            }
            // string.Contains is ordinal and case-sensitive, so "width" does not match an editor
            // named "Width".
            List<PropertyEditor> findItems = editorCollection.FindAll(o => o.NameAs.Contains(searchText));
            DataGridPropertyDataSource = new DataGridCollectionView(findItems);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
        #endregion
    }
}
