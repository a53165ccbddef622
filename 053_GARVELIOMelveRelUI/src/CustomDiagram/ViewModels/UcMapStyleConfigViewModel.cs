/*
 * Drives a style editor for one map symbol. A template string is turned into an element in a
 * PreViewMapViewModel, and that element's shape or line settings become CustomProperty entries.
 * Each entry gets a PropertyEditor in a grouped, ordered DataGridCollectionView. When an editor
 * changes, Editor_EditorValueChanged writes the entry back onto the preview element and redraws
 * it, and CurrentElement follows that element. Reading MapTypeTemplate serializes the preview
 * element again and applies any type id set through SetMapDataTypeID. The constructor creates the
 * preview view model and window, so FormMapVM is available from the start.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.UI.CustomDiagram.Editor;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcMapStyleConfigViewModel : ViewModelBase
    {
        #region 变量
        /// <summary>
        /// Maps property names to CustomProperty entries built from the preview element. It stays
        /// null until the first template with an element is loaded, and each editor receives it
        /// whole.
        /// </summary>
        Dictionary<string, CustomProperty> MainPropertyDic;
        /// <summary>
        /// Preview view model that owns the element being styled and its canvas.
        /// </summary>
        public PreViewMapViewModel FormMapVM;
        public PreViewMapView FormMapView;
        /// <summary>
        /// Type id that is written into the element before serialization and passed to
        /// CreateElement and InitMapTemplate. When empty, the element keeps its own TypeID.
        /// </summary>
        string newMapTypeId;
        public List<SymbolStylesItem> MapTemplateSourceData;
        /// <summary>
        /// The preview element as of the last creation, edit or stereotype change.
        /// </summary>
        public IElement CurrentElement;

        /// <summary>
        /// Sets the order in which groups are displayed. GroupIndex is the position of an editor's
        /// group in this list; an unlisted group gets -1 and sorts ahead of all listed ones.
        /// </summary>
        List<string> sortList = new List<string>()
        { "通用","构造型", "边框", "填充", "样式", "起始线帽","结束线帽", "文本"};
        #endregion

        #region 属性
        public UcMapStyleConfigViewModel()
        {
            PreViewMapStyleCommand = ReactiveCommand.Create(PreViewMapClick);
            InitPreViewMapForm();
            // Field initializers run before this body, so the grid gets a view over the
            // still-empty editor list before any template is loaded.
            _MapStylePropertyDataSource = new DataGridCollectionView(mapPropertyEditors);

        }

        /// <summary>
        /// 映射模板配置信息
        /// </summary>
        private string _MetaClassId;
        /// <summary>
        /// Has no change notification. SetMapTemplateData uses this id to look up both schema data
        /// and the symbol style item.
        /// </summary>
        public string MetaClassId
        {
            get
            {
                return _MetaClassId;
            }
            set
            {
                _MetaClassId = value;
            }
        }

        private string _MapTypeTemplate;
        public string MapTypeTemplate
        {
            get
            {
                // The getter does not return the stored text. It re-serializes the current preview
                // element, so the result reflects editor changes, and it first writes any pending
                // newMapTypeId into the element's TypeID. It returns an empty string when there is
                // no element.
                _MapTypeTemplate = GetMapTemplate(true);
                return _MapTypeTemplate;
            }
            set
            {
                // Storing the text rebuilds the preview element and editors. _MetaClassId must be
                // set beforehand because the rebuild looks up by it.
                _MapTypeTemplate = value;
                SetMapTemplateData();
            }
        }
        public ReactiveCommand<Unit, Unit> PreViewMapStyleCommand { get; set; }
        #endregion

        #region 信令
        bool isSortAz;
        /// <summary>
        /// 按字母
        /// </summary>
        public bool IsSortAz
        {
            get => isSortAz;
            set
            {
                // Only stored here; the grid changes when ShowPropertyData rebuilds it.
                this.RaiseAndSetIfChanged(ref isSortAz, value);
            }
        }
        /// <summary>
        /// 根据排序方式刷新dataGridPropertyDataSource
        /// </summary>
        public void RefreshDataGridDatasBySortType(bool IsA_Z = false)
        {
            try
            {
                IsSortAz = IsA_Z;
                // Rebuilds editors from the existing MainPropertyDic, so a template with an
                // element must have been loaded first.
                ShowPropertyData();
            }
            catch (Exception ex)
            {
                Console.WriteLine("RefreshDataGridDatasBySortType异常:" + ex.Message);
            }
        }
        bool _IsEnableControl;
        public bool IsEnableControl
        {
            get => _IsEnableControl;
            set
            {
                // Only stored and announced in this class.
                this.RaiseAndSetIfChanged(ref _IsEnableControl, value);
            }
        }
        DataGridCollectionView _MapStylePropertyDataSource;
        public DataGridCollectionView MapStylePropertyDataSource
        {
            get => _MapStylePropertyDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _MapStylePropertyDataSource, value);
            }
        }
        List<PropertyEditor> mapPropertyEditors = new List<PropertyEditor>();
        /// <summary>
        /// 更新样式
        /// </summary>
        /// <param name="metaDataId"></param>
        public void InitStyleData(string metaDataId)
        {
            if (MapTemplateSourceData != null)
            {
                // An unknown id or a null source list leaves the current template and editors
                // untouched.
                var template = MapTemplateSourceData.Find(o => o.Id == metaDataId);
                if (template != null)
                {
                    string newTemplate = template.MapTemplate.Template;
                    // The field is set before MapTypeTemplate because that setter builds the
                    // element from _MetaClassId.
                    _MetaClassId = template.Id;
                    MapTypeTemplate = newTemplate;
                }

            }
        }
        /// <summary>
        /// 获取xml模板数据
        /// </summary>
        /// <param name="IsUpdateTypeId"></param>
        /// <returns></returns>
        public string GetMapTemplate(bool IsUpdateTypeId)
        {
            string mapTemplate = string.Empty;
            if (FormMapVM != null)
            {
                if (IsUpdateTypeId)
                {
                    IElement element = FormMapVM.Element;
                    if (element != null)
                    {
                        // Updates the element itself, so later serializations keep this type id
                        // too.
                        element.TypeID = string.IsNullOrEmpty(newMapTypeId) ? element.TypeID : newMapTypeId;
                        mapTemplate = element.GetMark(true);
                    }
                }
                else
                {
                    // Without the type id update the element is serialized as it is; the result is
                    // null when there is no element.
                    mapTemplate = FormMapVM.Element?.GetMark(true);
                }

            }
            return mapTemplate;
        }
        public void SetMapDataTypeID(string Maptypeid, string templateData = "")
        {
            // The id is kept even without template data, so it takes effect at the next
            // serialization or element creation.
            newMapTypeId = Maptypeid;
            if (!string.IsNullOrEmpty(templateData))
            {
                FormMapVM?.InitMapTemplate(Maptypeid, templateData);
            }
        }
        public void SetMapDataStereotype(List<DataItem> datas)
        {
            // datas must be non-null and every item must be a DataProperty, otherwise the explicit
            // cast throws. Each Value becomes one stereotype name, in list order.
            string[] array = new string[datas.Count];
            for (int i = 0; i < datas.Count; ++i)
                array[i] = ((DataProperty)datas[i]).Value;
            if (FormMapView != null && FormMapVM.Element != null)
            {
                // Line map types are drawn as lines and all others as shapes. The
                // matching cast yields null if the element is of the other kind.
                if (FormMapVM.ElementMapType == ElementMapType.Line)
                {
                    (FormMapVM.Element as LineMeta).Stereotype.Names = array;
                }
                else
                {
                    (FormMapVM.Element as ShapeMeta).Stereotype.Names = array;
                }
                // Redraws so the new stereotype names show, then records the changed element.
                FormMapVM.RefreshCanvas();
                CurrentElement = FormMapVM.Element;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 初始化预览窗口
        /// </summary>
        void InitPreViewMapForm()
        {
            // The window is built around this view model, so both refer to the same preview
            // element.
            FormMapVM = new PreViewMapViewModel();
            FormMapView = new PreViewMapView(FormMapVM);
        }
        /// <summary>
        /// 设置模板数据
        /// </summary>
        void SetMapTemplateData()
        {
            // An empty template changes nothing and keeps the old element and editors.
            if (!string.IsNullOrEmpty(_MapTypeTemplate))
            {
                SchemaDataItem schemaData;
                // Looks up schema data for the class id in the current work to decide between a
                // relationship (line) and a plain class (shape).
                bool isSchemaDataBy = SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, _MetaClassId,
                    out schemaData, SchemaOrigin.DataSchema);
                bool isShape = false;
                //判断是否是关系类
                if (isSchemaDataBy)
                {
                    // Relationship classes are drawn as lines. isShape being true selects the line
                    // path below.
                    isShape = SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, _MetaClassId);
                    FormMapVM.ElementMapType = isShape ? ElementMapType.Line : ElementMapType.Shape;
                }
                else
                {
                    // Without schema data the template text decides: it must contain exactly this
                    // attribute text to be treated as a line.
                    if (_MapTypeTemplate.Contains("baseTypeID=\"7\""))
                    {
                        FormMapVM.ElementMapType = ElementMapType.Line;
                        isShape = true;
                    }
                    else
                    {
                        FormMapVM.ElementMapType = ElementMapType.Shape;
                        isShape = false;
                    }
                }
                //根据模板数据创建元素
                SymbolStylesItem mapTypeTemplateItem = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == _MetaClassId);
                if (mapTypeTemplateItem != null)
                {
                    FormMapVM.CreateElement(mapTypeTemplateItem.Name, newMapTypeId);
                    CurrentElement = FormMapVM.Element;
                }
                // With no element to edit, the shared dictionary and the editors are cleared and
                // an empty grid is shown.
                if (FormMapVM?.Element == null)
                {
                    MainPropertyDic?.Clear();
                    mapPropertyEditors.Clear();
                    RefreshDataGridDataSource();
                    return;
                }
                if (isShape)
                {
                    CreateLineData(FormMapVM?.Element);
                }
                else
                {
                    CreateShapeData(FormMapVM?.Element);
                }
            }
        }

        /// <summary>
        /// 刷新数据源
        /// </summary>
        private void ShowPropertyData()
        {
            // The rebuild uses IsSortAz, so calling this after changing the flag regroups the
            // grid.
            mapPropertyEditors = GetDataItemSchemaPropertyEx();
            RefreshDataGridDataSource();
        }
        /// <summary>
        /// 绑定Shape数据
        /// </summary>
        /// <param name="element"></param>
        private void CreateShapeData(IElement element)
        {
            // Reads the element's shape settings into CustomProperty entries, which replace the
            // old dictionary before the editors are rebuilt from it.
            Dictionary<string, CustomProperty> tempMainProDic = PropertyAttribute.GetMapProperty(PropertyBuilder.CreateShapeDataByElement(element), true);
            MainPropertyDic = tempMainProDic;
            ShowPropertyData();
        }
        /// <summary>
        /// 绑定Line数据
        /// </summary>
        /// <param name="element"></param>
        private void CreateLineData(IElement element)
        {
            // Same as CreateShapeData, but reads the element's line settings.
            Dictionary<string, CustomProperty> tempMainProDic = PropertyAttribute.GetMapProperty(PropertyBuilder.CreateLineDataByElement(element), false);
            MainPropertyDic = tempMainProDic;
            ShowPropertyData();
        }
        /// <summary>
        /// 获得配置属性
        /// </summary>
        /// <returns></returns>
        private List<PropertyEditor> GetDataItemSchemaPropertyEx()
        {
            List<PropertyEditor> list = new List<PropertyEditor>();
            // MainPropertyDic must be non-null here, otherwise the foreach throws.
            foreach (KeyValuePair<string, CustomProperty> field in MainPropertyDic)
            {
                PropertyEditor editorInstance = PropertyEditorManager.Instance().GetEditorInstance(field.Key,
                       field.Value.ControlType, "");
                if (editorInstance != null)
                {
                    editorInstance.Init(MainPropertyDic, field.Key, field.Value.ControlType);
                    editorInstance.Group = MainPropertyDic[field.Key].GroupName;
                    // Example: an editor in the group at index 2 of sortList is shown after one at
                    // index 0, and a group not in the list (-1) comes before both.
                    editorInstance.GroupIndex = sortList.IndexOf(editorInstance.Group);

                    // Every editor built here reports its value changes to
                    // Editor_EditorValueChanged, which pushes the change onto the preview element.
                    editorInstance.EditorValueChanged += Editor_EditorValueChanged;
                    editorInstance.InitDefaultValue();
                    list.Add(editorInstance);
                }
            }
            // A–Z mode puts all editors in one group with index 0. The list is not re-sorted by
            // name here, and the stable OrderBy later keeps the build order.
            if (IsSortAz)
            {
                foreach (PropertyEditor editor in list)
                {
                    editor.Group = "属性";
                    editor.GroupIndex = 0;
                }
            }
            return list;
        }

        /// <summary>
        /// 更新数据源
        /// </summary>
        private void RefreshDataGridDataSource()
        {

            // OrderBy is stable, so editors in the same group keep the order in which they were
            // built from the dictionary.
            List<PropertyEditor> newMapPropertyEditors = mapPropertyEditors.OrderBy(x => x.GroupIndex).ToList();
            // 使用排序后的数据源创建新的集合视图
            MapStylePropertyDataSource = new DataGridCollectionView(newMapPropertyEditors);
            // The grid groups rows by each editor's Group path in the sorted order.
            MapStylePropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
        /// <summary>
        /// 实时更新主数据源
        /// </summary>
        /// <param name="name"></param>
        /// <param name="propertyValue"></param>
        private void Editor_EditorValueChanged(string name, object propertyValue)
        {
            if (FormMapVM?.Element != null)
            {
                // The entry is read by the edited name (the indexer throws if the name is absent)
                // and applied according to the element's map type.
                CustomProperty property = MainPropertyDic[name];
                switch (FormMapVM.ElementMapType)
                {
                    case ElementMapType.Shape:
                        PropertyBuilder.SetShapePropertyByElement(FormMapVM?.Element, name, property);
                        break;
                    case ElementMapType.Line:
                        PropertyBuilder.SetLinePropertyByElement(FormMapVM?.Element, name, property);
                        break;
                    // For other map types nothing is applied, but the canvas is still redrawn.
                    default:
                        break;
                }
                CurrentElement = FormMapVM.Element;
                FormMapVM.RefreshCanvas();
            }
        }

        /// <summary>
        /// 预览点击事件
        /// </summary>
        private void PreViewMapClick()
        {
            try
            {
                // The window is rebuilt from CurrentElement only when FormMapView is null. Setting
                // MapTypeTemplate then rebuilds the editors against the new preview. Otherwise the
                // existing window is reused.
                if (FormMapView == null)
                {
                    FormMapVM = new PreViewMapViewModel();
                    FormMapView = new PreViewMapView(FormMapVM);
                    string mapTemplate = CurrentElement.GetMark(true);
                    FormMapVM.InitMapTemplate(newMapTypeId, mapTemplate);
                    MapTypeTemplate = mapTemplate;
                }
                // Show opens the window if it is hidden, and Activate brings it to the front if it
                // is already open.
                FormMapView.Show();
                FormMapView.Activate();

            }
            catch (Exception ex)
            {

                // Failures are written to the console and the command completes without
                // rethrowing.
                Console.WriteLine(ex);
            }
        }
        #endregion
    }
}
