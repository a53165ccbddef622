/*
 * Builds a grouped, searchable property grid for an adornment. InitData deserializes the adornment
 * XML and merges its public property values into a copy of the default entries in
 * CustomPropertyConst.AdornmentList, storing the result in MainPropertyDic. Each entry is then
 * turned into a GridBaseEditor obtained from GridBaseEditorManager. The editors are held in
 * editorCollection and wrapped in a DataGridCollectionView grouped by Group. Changing the sort
 * mode rebuilds the editors, and setting SearchText filters editorCollection. Each editor is given
 * MainPropertyDic itself, so the editors and this view model share one dictionary.
 */
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;

using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.PubControl.Legend.ViewModels
{
    public class UcAdornmentViewModel : ViewModelBase
    {
        #region 建构函式

        //建构函式，初始化视图模型
        public UcAdornmentViewModel()
        {
            // Starts in default-order mode. With IsCheckedSort false, GetDataItemSchemaPropertyEx
            // keeps the dictionary order and each property's own group.
            IsCheckedDefault = true;
            IsCheckedSort = false;
            MainDataDic = new Dictionary<string, object>();
            editorCollection = new List<GridBaseEditor>();
            MainPropertyDic = new Dictionary<string, CustomPropertyInfo>();
        }
        #endregion
        #region 字段和属性

        //属性值字典
        Dictionary<string, object> MainDataDic;
        //自定义属性字典
        public Dictionary<string, CustomPropertyInfo> MainPropertyDic;
        //属性功能行集合
        private List<GridBaseEditor> editorCollection;

        private DataGridCollectionView _DataGridPropertyDataSource;
        //显示在界面的属性集合
        public DataGridCollectionView DataGridPropertyDataSource
        {
            get { return _DataGridPropertyDataSource; }
            set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
        }

        private string searchText;
        //搜索属性的文本框绑定字段
        public string SearchText
        {
            get { return searchText; }
            // OnFilterDataSource runs on every assignment, even when the value has not changed, so
            // the view is rebuilt each time.
            set {this.RaiseAndSetIfChanged(ref searchText, value);
                //设置过滤属性的数据
                OnFilterDataSource();
            }
        }

        private bool _IsCheckedDefault;
        //是否根据默认属性顺序进行展示
        public bool IsCheckedDefault
        {
            get { return _IsCheckedDefault; }
            set { this.RaiseAndSetIfChanged(ref _IsCheckedDefault, value); }
        }

        private bool _IsCheckedSort;
        //是否根据属性名称首字母进行排序
        public bool IsCheckedSort
        {
            get { return _IsCheckedSort; }
            set { this.RaiseAndSetIfChanged(ref _IsCheckedSort, value); }
        }
        #endregion
        #region 方法
        //初始化传入的框架属性
        public void InitData(string adornmentXml)
        {
            //对属性进行查看
            GetCustomPropertyDic(adornmentXml);
            //展示属性
            ShowPropertyData();
        }

        /// <summary>
        /// 对属性进行排序刷新
        /// </summary>
        public void RefreshDataGridDatasBySortType(bool IsA_Z = false)
        {
            try {
                // The flags must be set first, because GetDataItemSchemaPropertyEx reads
                // _IsCheckedSort to decide whether to flatten the groups and sort.
                IsCheckedSort = IsA_Z;
                IsCheckedDefault = !IsA_Z;
                // Creates new editor instances from MainPropertyDic. The new view shows the full
                // list, not one filtered by SearchText.
                editorCollection = GetDataItemSchemaPropertyEx();
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(GridBaseEditor.Group)));
            }
            catch (Exception ex)
            {
                // On failure the error is only written to the console, and any assignments made
                // before the exception stay in place.
                Console.WriteLine("RefreshDataGridDatasBySortType异常:" + ex.Message);
            }
        }

        private void ShowPropertyData()
        {
            // Same rebuild as RefreshDataGridDatasBySortType, but it uses whatever sort flag is
            // currently set.
            editorCollection = GetDataItemSchemaPropertyEx();
            DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(GridBaseEditor.Group)));
        }


        /// <summary>
        /// 获取需要展示的属性
        /// </summary>
        private void GetCustomPropertyDic(string adornmentXml)
        {
            Dictionary<string, CustomPropertyInfo> showProperty = new Dictionary<string, CustomPropertyInfo>();
            //属性为空，所有属性为默认值
            if(string.IsNullOrEmpty(adornmentXml))
            {
                // Null or empty XML means every default entry is shown, each one copied through
                // CustomPropertyInfoClone.
                foreach (var pair in CustomPropertyConst.AdornmentList)
                {
                    showProperty.Add(pair.Item1, CustomPropertyInfoClone(pair.Item2));
                }
                MainPropertyDic = showProperty;
                return;
            }
            //反序列化为框架属性对象
            adornment adornmentInfo = XmlService.Instance().Deserialize<adornment>(adornmentXml);
            // If deserialization yields null, it falls back to the defaults exactly as for empty
            // XML.
            if(adornmentInfo == null)
            {
                foreach (var pair in CustomPropertyConst.AdornmentList)
                {
                    showProperty.Add(pair.Item1, CustomPropertyInfoClone(pair.Item2));
                }
                MainPropertyDic = showProperty;
                return;
            }
            //获取和默认属性一直的value值
            Dictionary<string, object> adorDic = adornmentInfo.GetType().GetProperties()
                        .ToDictionary(k => k.Name,v => v.GetValue(adornmentInfo));
            //遍历默认属性，没有的属性值已默认值为准
            foreach (var pair in CustomPropertyConst.AdornmentList)
            {
                // Only keys present in AdornmentList are shown, in that list's order. Properties
                // of the adornment with no default entry are dropped.
                if(adorDic.ContainsKey(pair.Item1))
                {
                    // Clones the default entry before overriding its value, so the shared default
                    // list keeps its original value.
                    var customInfo = pair.Item2.Clone();
                    customInfo.PropertyValue = adorDic[pair.Item1];
                    showProperty.Add(pair.Item1, customInfo);
                }
                else
                {
                    showProperty.Add(pair.Item1, pair.Item2);
                }
            }
            MainPropertyDic = showProperty;
        }


        /// <summary>
        /// 重绘属性
        /// </summary>
        private List<GridBaseEditor> GetDataItemSchemaPropertyEx()
        {
            List<GridBaseEditor> dlist = new List<GridBaseEditor>();
            try {
                foreach (KeyValuePair<string, CustomPropertyInfo> pair in MainPropertyDic)
                {
                    // Picks an editor by property key and control type. Entries for which the
                    // manager returns null are skipped and never appear in the grid.
                    GridBaseEditor gbe = GridBaseEditorManager.Instance().GetEditorInstance(pair.Key, pair.Value.ControlType);
                    if (gbe != null) {
                        // Passing the whole dictionary plus the key lets the editor reach its own
                        // entry in MainPropertyDic.
                        gbe.Init(MainPropertyDic, pair.Key, pair.Value.ControlType);
                        gbe.Group = MainPropertyDic[pair.Key].GroupName;
                        gbe.InitDefaultValue();
                        dlist.Add(gbe);
                    }
                }
                //按字母排序
                if(_IsCheckedSort)
                {
                    //将分组统一设置为属性自定义
                    foreach (GridBaseEditor item in dlist) { item.Group = "属性自定义"; }
                    dlist.Sort(delegate (GridBaseEditor x, GridBaseEditor y) {
                        //按属性名称排序
                        return string.Compare(x.NameAs,y.NameAs);
                    });
                }
            }catch(Exception ex)
            {
                // The list is still returned after an error, so it holds only the editors added
                // before the failure.
                Console.WriteLine("GetDataItemSchemaPropertyEx()异常:" + ex.Message);
            }
            return dlist;
        }

        /// <summary>
        /// 过滤属性的数据
        /// </summary>
        private void OnFilterDataSource()
        {
            // Null or empty search text restores the unfiltered editorCollection with its
            // grouping.
            if (string.IsNullOrEmpty(searchText))
            {
                DataGridPropertyDataSource = new DataGridCollectionView(editorCollection);
                DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(GridBaseEditor.Group)));
                return;
            }
            // string.Contains is an ordinal, case-sensitive substring match, so Wid matches Width
            // but not width.
            var list = editorCollection.FindAll(o => o.NameAs.Contains(searchText));
            DataGridPropertyDataSource = new DataGridCollectionView(list);
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(GridBaseEditor.Group)));
        }

        /// <summary>
        /// CustomPropertyInfo对象的克隆
        /// </summary>
        private CustomPropertyInfo CustomPropertyInfoClone(CustomPropertyInfo info)
        {
            // Builds a new instance carrying the four listed members, so changing PropertyValue on
            // the copy does not touch the source object.
            return new CustomPropertyInfo()
            {
                PropertyNameAs = info.PropertyNameAs,
                GroupName = info.GroupName,
                ControlType = info.ControlType,
                PropertyValue = info.PropertyValue,
            };
        }

        #endregion
    }
}
