/*
 * Builds and shows the list of style editors for what is selected on a diagram, and lets the user
 * narrow that list by visibility level, search text and an A–Z toggle. ShowProperty is the entry
 * point: it stores the canvas and selection, picks style definitions from the configuration cache
 * by each element's schema, turns them into StyleEditor instances and publishes them as a grouped
 * DataGridCollectionView. For a multi-selection only the definitions shared by every element are
 * kept. The full editor list stays in StyleEditorDataSource, and each search, sort or visibility
 * change rebuilds DataSource from that list or from the stored canvas and selection, so they rely
 * on ShowProperty having run first.
 */
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core.Model.Text;


namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class StyleViewModel : ViewModelBase
    {
        /// <summary>
        /// Full, unfiltered editor list for the current selection; DataSource only ever shows a
        /// filtered or reordered view of it.
        /// </summary>
        private List<StyleEditor> StyleEditorDataSource;
        /// <summary>
        /// Current visibility level; the editor builders compare it against "标准" and "专家", and any
        /// other value, such as "所有", disables the level filter.
        /// </summary>
        private string _controlVisibiltyFlag = "标准";
        /// <summary>
        /// Choices offered for Visibility; they must match the exact strings compared in the editor
        /// builders.
        /// </summary>
        public List<string> VisivilityItems { get; } = new List<string>() { "标准", "专家", "所有" };

        /// <summary>
        /// Last canvas, selection and read-only flag given to ShowProperty, kept so that a
        /// visibility change or an unsorted Sort can rebuild the editors without a new call.
        /// </summary>
        private Diagram Canvas;
        private object element;
        private bool isReadOnly;
        public ReactiveCommand<Unit, Unit> SortCommand { get; set; }
        private DataGridCollectionView datasource;
        public DataGridCollectionView DataSource
        {
            get { return datasource; }
            set { this.RaiseAndSetIfChanged(ref datasource, value); }
        }

        public StyleViewModel()
        {
            SortCommand = ReactiveCommand.Create(Sort);
            // Starts with an empty view so a bound grid has a non-null source before the first
            // ShowProperty.
            DataSource = new DataGridCollectionView(new List<StyleEditor>());
        }
        /// <summary>
        /// While false, ShowProperty returns at once, so neither the stored selection nor the shown
        /// editors change; it is set through SetRefreshState.
        /// </summary>
        private bool isAllowRefresh = true;

        private string searchText;
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref searchText, value);
                // Runs on every assignment, even when the value is unchanged, because only the
                // change notification is skipped by RaiseAndSetIfChanged.
                OnFilterDataSource();
            }
        }

        public string Visibility
        {
            get
            {
                return _controlVisibiltyFlag;
            }
            set
            {
                // Rebuilds with the stored arguments, because the editor builders read
                // _controlVisibiltyFlag when choosing which definitions to keep.
                if (_controlVisibiltyFlag != value)
                {
                    _controlVisibiltyFlag = value;
                    ShowProperty(Canvas, element, isReadOnly);
                }
            }
        }

        private bool _StyleTabIsVisible;
        public bool StyleTabIsVisible
        {
            get
            {
                return _StyleTabIsVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _StyleTabIsVisible, value);
            }
        }
        /// <summary>
        /// Backing field of SortSelected; OnFilterDataSource reads it directly to decide whether to
        /// group the rows.
        /// </summary>
        private bool isSortAZ;
        public bool SortSelected
        {
            get
            {
                return isSortAZ;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref isSortAZ, value);
            }
        }
        public void ShowProperty(Diagram canvas, object obj,bool readOnly)
        {
            try
            {
                if (!isAllowRefresh)
                    return;
                // The arguments are stored before the null check, so a later Visibility change
                // replays this same call even when it hid the tab.
                this.Canvas = canvas;
                this.element = obj;
                this.isReadOnly = readOnly;
                // When the tab is hidden, StyleEditorDataSource and DataSource keep their previous
                // contents rather than being cleared.
                if (canvas == null || obj == null || obj is AttachText)
                {
                    StyleTabIsVisible = false;
                    return;
                }
                StyleTabIsVisible = true;
                this.StyleEditorDataSource = GetStylePropertyEditorsEx(canvas, obj);
                RefreshDataGridDataSource();
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console; the tab visibility set before the
                // throw stays as it is.
                Console.WriteLine("ShowProperty(Diagram canvas, object obj, bool readOnly)异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Reloads the value of one shown editor, found by its schema property ID. It searches the
        /// list behind the current view, so an editor hidden by the search text is not refreshed,
        /// and only the first match is reloaded.
        /// </summary>
        public void RefreshStyleRow(string key)
        {
            if (DataSource.SourceCollection is List<StyleEditor> ss)
            {
                var row= ss.Find(o => o.SchemaProperty.ID == key);
                if (row != null)
                {
                    row.InitDefaultValue();
                }
            }
        }
        public void SetRefreshState(bool isAllow)
        {
            isAllowRefresh = isAllow;
        }
        /// <summary>
        /// Builds editors for one element or a diagram model. A MapSetModel gets the "Diagram"
        /// definitions. An element with a data item gets the first matching set in this order:
        /// control-like schemas map to "Control", then "Class", then "Message" and other
        /// relationships map to "Relation", and anything else maps to "Shape". An element without a
        /// data item gets "Shape" only if it is an IShape. Any other object keeps the empty list
        /// and yields no editors.
        /// </summary>
        private List<StyleEditor> GetStylePropertyEditors(Diagram canvas, object obj)
        {
            List<StyleEditor> datasource = new List<StyleEditor>();
            List<ElementStyleDefinition> stylePropertys = new List<ElementStyleDefinition>();
            try
            {
                if (obj is MapSetModel) //图形编辑器属性默认根据映射到“系统分类型配置”的显示控件类别定义查询                
                {
                    stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Diagram"]; // 图形编辑器属性的控件类别定义-配置名称
                }
                else if (obj is IElement)//非图形编辑器属性，都按照对象的映射关系查询
                {
                    var element = obj as IElement;

                    // dataItem is declared in this condition but stays in scope for the Additional
                    // loop below, where it may be null.
                    if (ExtendMethodService.TryGetDataItem(element, out var dataItem))
                    {

                        // Checks run in order and the first match wins, so a schema derived from
                        // both Panel and Class gets the "Control" set.
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Inactive"))
                              || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Vertical"))
                              || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Panel"))
                              || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ScrollPanel"))
                              || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("GroupBox"))
                              || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ImageSwitcher"))
                              )
                        {
                            stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Control"]; // 控件属性的控件类别定义-配置名称
                        }
                        else  if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                        {
                            stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Class"];
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")))
                        {
                            stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Relation"];
                        }
                        //修改为判断映射比判断目标对象是否连接线方式更可靠
                        else if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, dataItem.SchemaId))
                        {
                            stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Relation"];
                        }

                        else
                        {
                            stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Shape"];//元素默认属性的样式修改入口
                        }
                    }
                    else if (element is IShape)
                    {
                        stylePropertys = ElementStyleConfigCacheService.Instance().StyleConfigView["Shape"];
                    }

                    //处理特殊情况
                    var additionals = ElementStyleConfigCacheService.Instance().StyleConfigView.MapPropertys.FindAll(o => o.Category == "Additional");
                    foreach (var item in additionals)
                    {
                        if (dataItem!=null&&dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(item.MapId)))
                        {
                            stylePropertys.AddRange(ElementStyleConfigCacheService.Instance().StyleConfigView.ElementStyleDefinitions.FindAll(o => item.ElementStyleIds.Contains(o.ID)));
                        }
                    }

                }
                // A configuration key with no entry can yield null here; that case returns no
                // editors.
                if (stylePropertys == null)
                {
                    return datasource;
                }

                // Visibility 1 is shown at the standard level; the expert level also admits 2;
                // every other level keeps all definitions.
                if (_controlVisibiltyFlag == "标准")
                {
                    stylePropertys = stylePropertys?.FindAll(o => o.Visibility == 1);
                }
                else if (_controlVisibiltyFlag == "专家")
                {
                    stylePropertys = stylePropertys.FindAll(o => o.Visibility == 1 || o.Visibility == 2);
                }
                //所有则不做过滤
                if (stylePropertys?.Count>0)
                {
                    //此循环内已经没有if映射判断，不需要传递dataItem映射对象，节省性能
                    foreach (var item in stylePropertys)
                    {
                        // The editor type comes from the definition's ID and control type; a null
                        // result skips that definition silently.
                        StyleEditor seditor = StyleEditorManager.Instance().GetEditorInstance(item.ID, item.ControlType);
                        if (seditor != null)
                        {
                            seditor.Init(canvas, obj, item);
                            seditor.Group = item.MarkId;
                            // Rows are ordered by where their group appears in sortList, so "属性"
                            // sorts at 4. A MarkId missing from the list gives -1 and sorts before
                            // "图".
                            seditor.GroupIndex = sortList.IndexOf(item.MarkId);
                            seditor.InitDefaultValue();
                            // Every editor is kept; the search is applied when the list is shown.
                            // The match is ordinal and case-sensitive.
                            datasource.Add(seditor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetStylePropertyEditors(Diagram canvas, object obj)异常:" + ex.Message);
            }

            return datasource;
        }
        /// <summary>
        /// Handles a selection array. TextMeta items are dropped first; if one element remains it
        /// is handled as a single element, and if none remain the empty array falls through to
        /// GetStylePropertyEditors, which returns no editors.
        /// </summary>
        private List<StyleEditor> GetStylePropertyEditorsEx(Diagram canvas, object obj)
        {
            object objs = obj;
            if (obj is IElement[] eles)
            {
                var relms = eles.Where(e => !(e is TextMeta)).ToArray();
                objs = relms;
                if (relms.Length==1)
                {
                    objs=relms.First();
                }
            }
            List<StyleEditor> datasource = new List<StyleEditor>();
            List<ElementStyleDefinition> stylePropertys = new List<ElementStyleDefinition>();

            if (objs is IElement[] items&&items.Length>0)
            {
                var issame=IsSameElement(items);
                List<List<ElementStyleDefinition>> styleDefLists = new List<List<ElementStyleDefinition>>();
                // Each element gets its own definition list, chosen by the same rules as in
                // GetStylePropertyEditors. An element whose lookup throws adds no list, so it does
                // not limit the intersection.
                foreach (var item in items)
                {
                    try
                    {
                        List<ElementStyleDefinition> stylePropert = new List<ElementStyleDefinition>();
                        if (ExtendMethodService.TryGetDataItem(item, out var dataItem))
                        {
                            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Inactive"))
                                 || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Vertical"))
                                 || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Panel"))
                                 || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ScrollPanel"))
                                 || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("GroupBox"))
                                 || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ImageSwitcher"))
                       )
                            {
                                stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Control"]; // 控件属性的控件类别定义-配置名称
                            }
                            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                            {
                                stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Class"];
                            }
                            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")))
                            {
                                stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Relation"];
                            }
                            //修改为判断映射比判断目标对象是否连接线方式更可靠
                            else if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, dataItem.SchemaId))
                            {
                                stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Relation"];
                            }
                            else
                            {
                                stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Shape"];//元素默认属性的样式修改入口
                            }


                        }
                        else if (item is IShape)
                        {
                            stylePropert = ElementStyleConfigCacheService.Instance().StyleConfigView["Shape"];
                        }
                        //处理特殊情况
                        var additionals = ElementStyleConfigCacheService.Instance().StyleConfigView.MapPropertys.FindAll(o => o.Category == "Additional");
                        foreach (var addi in additionals)
                        {
                            if (dataItem != null && dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(addi.MapId)))
                            {
                                stylePropert.AddRange(ElementStyleConfigCacheService.Instance().StyleConfigView.
                                    ElementStyleDefinitions.FindAll(o => addi.ElementStyleIds.Contains(o.ID)));
                            }
                        }
                        styleDefLists.Add(stylePropert);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                ////取两个元素共有的样式定义
                stylePropertys = GetIntersect(styleDefLists);

                if (stylePropertys == null || stylePropertys?.Count == 0)
                {
                    return datasource;
                }

                // The level filter runs on the intersection, so only shared definitions of the
                // right visibility remain.
                if (_controlVisibiltyFlag == "标准")
                {
                    stylePropertys = stylePropertys?.FindAll(o => o.Visibility == 1);
                }
                else if (_controlVisibiltyFlag == "专家")
                {
                    stylePropertys = stylePropertys.FindAll(o => o.Visibility == 1 || o.Visibility == 2);
                }
                if (stylePropertys?.Count > 0)
                {
                    //此循环内已经没有if映射判断，不需要传递dataItem映射对象，节省性能
                    foreach (var item in stylePropertys)
                    {
                        StyleEditor seditor = StyleEditorManager.Instance().GetEditorInstance(item.ID, item.ControlType);
                        if (seditor != null)
                        {
                            // The editor is bound to the whole array, so a change made through it
                            // applies to every selected element.
                            seditor.Init(canvas, objs, item);
                            // Mixed element types lose their normal grouping and share one group,
                            // "多个元素", at index 0.
                            if (issame)
                            {
                                seditor.Group = item.MarkId;
                                seditor.GroupIndex = sortList.IndexOf(item.MarkId);
                            }
                            else
                            {
                                seditor.Group = "多个元素";
                                seditor.GroupIndex = 0;
                            }
                            seditor.InitDefaultValue();
                            datasource.Add(seditor);
                        }
                    }
                }

            }
            else
            {
                datasource = GetStylePropertyEditors(canvas, objs);
            }
            return datasource;
        }
        /// <summary>
        /// Returns true when every element has the same TypeID, and also for a null or empty array.
        /// It returns false as soon as a null element or a second distinct TypeID appears.
        /// </summary>
        private bool IsSameElement(IElement[] elements)
        {
            bool isSame = false;
            if (elements == null || elements.Length == 0)
            {
                return true;
            }
            HashSet<string> typelist = new HashSet<string>();
            foreach (var element in elements)
            {
                if (element == null)
                {
                    return false;
                }
                typelist.Add(element.TypeID);
                if (typelist.Count > 1)
                {
                    return false;
                }

            }
            if (typelist.Count == 1)
            {
                return true;
            }


            return isSame;
        }
        /// <summary>
        /// Keeps only the definitions found in every list, using LINQ Intersect with the type's
        /// default equality, which also drops duplicates. For example, {A,B,C}, {B,C,D} and {C,B}
        /// give {B,C} in the first list's order. A single list is returned as the same instance.
        /// </summary>
        private List<ElementStyleDefinition> GetIntersect(List<List<ElementStyleDefinition>> allLists)
        {
            if (allLists == null || allLists.Count == 0)
                return new List<ElementStyleDefinition>(); // 处理空输入

            // 2. 初始化交集为第一个列表
            List<ElementStyleDefinition> intersection = allLists[0];

            // 3. 从第二个列表开始逐步求交集
            for (int i = 1; i < allLists.Count; i++)
            {
                intersection = intersection.Intersect(allLists[i]).ToList();
            }

            return intersection;
        }
        private void RefreshDataGridDataSource()
        {
            // Orders by group position and then name before filtering by search text, and always
            // groups the rows. This is the grouped, unsorted presentation.
            var temp = StyleEditorDataSource.OrderBy(x => x.GroupIndex).ThenBy(x => x.Name)
                .Where(x => string.IsNullOrEmpty(searchText) || x.Name.Contains(searchText)).ToList();
            // A new view instance is assigned so the bound grid receives a change notification and
            // rebinds.
            DataSource = new DataGridCollectionView(temp);
            DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));

        }
        /// <summary>
        /// Re-applies the search text without reordering, so an A–Z order already applied to
        /// StyleEditorDataSource is kept. With no search text the view wraps StyleEditorDataSource
        /// itself rather than a copy.
        /// </summary>
        private void OnFilterDataSource()
        {
            if (string.IsNullOrEmpty(searchText))
                DataSource = new DataGridCollectionView(StyleEditorDataSource);
            else
            {
                var temp = StyleEditorDataSource?.FindAll(o => o.Name.Contains(searchText));
                DataSource = new DataGridCollectionView(temp);
            }
            // Grouping would split the alphabetical order by group, so it is only added when A–Z
            // sorting is off.
            if (!isSortAZ)
            {
                DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
            else
            {
               DataSource.GroupDescriptions.Clear();
            }
              
        }
        /// <summary>
        /// Group names in display order; a group's index here becomes each editor's GroupIndex.
        /// </summary>
        private List<string> sortList = new List<string> { "图", "图外框", "基础（线）", "基础（面）", "属性", "端口", "操作", "接收", "行为" };

        /// <summary>
        /// Target of SortCommand; it reads SortSelected, so the toggle must already hold its new
        /// value when the command runs.
        /// </summary>
        private void Sort()
        {
            if (SortSelected)
            {
                // Sorts in place by Name with string.CompareTo, which is culture-sensitive; later
                // searches keep this order.
                StyleEditorDataSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                OnFilterDataSource();
                DataSource.GroupDescriptions.Clear();
            }
            else
            {
                // Turning A–Z off rebuilds the editors from the stored selection, which restores
                // group order and current values.
                StyleEditorDataSource = GetStylePropertyEditorsEx(Canvas, element);
                RefreshDataGridDataSource();
            }
        }

    }
}
