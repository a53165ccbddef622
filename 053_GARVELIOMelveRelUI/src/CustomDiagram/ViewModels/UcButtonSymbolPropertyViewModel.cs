/*
 * Holds the symbol-style settings of a button and passes most of its state on to a nested
 * UcMapStyleConfigViewModel. Two flags, UseDefaultStyle and SetSelfStyle, exclude each other. The
 * default style looks up a MapTemplate in the project options cache, first by the chosen
 * stereotypes' ids and then by the meta class id, and pushes its MapType and Template into the
 * nested view model. The custom style generates a fresh GUID map type and takes its template from
 * the nested view model's current element. SetMapStereotype is called when the chosen stereotypes
 * change, and InitMapStyleProperty loads the style data for a meta class.
 */
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 按钮符号属性视图模型类
    /// <para>包含符号的样式设置功能</para>
    /// </summary>
    public class UcButtonSymbolPropertyViewModel : ViewModelBase
    {
        /// <summary>
        /// Set at most once while null: it takes the current map type when that type matches a
        /// CustomMapTemplates entry, just before the map type is replaced.
        /// </summary>
        public string EditTemplateMapType;  //保存用户自定义的样式
        public List<MapTemplate> CustomMapTemplates;//保存用户的自定义样式
        /// <summary>
        /// The last stereotype list given to SetMapStereotype; it is read again whenever the
        /// default style is turned on.
        /// </summary>
        List<DataItem> currentButtonSelectedStereotypes;  //当前的元素的自定以样式列表
                                                          //选择的图元
        string _BtnMapTypeTemplate;
        List<SymbolStylesItem> _MapTemplateCollection;
        /// <summary>
        /// Several methods assign this field directly and skip the NewMapTypeId setter, so the
        /// setter's lookup runs only when the property is set from outside.
        /// </summary>
        string _NewMapTypeId;//  图模对应的模型模块ID，注意不是图类型ID
        bool _UseDefaultStyle;
        bool _SetSelfStyle;
        UcMapStyleConfigViewModel _MapStyleConfigViewModel;
        #region 属性
        /// <summary>
        /// Setting UseDefaultStyle here runs its setter. SetSelfStyle's setter is also called with
        /// false, which turns off the nested view model's controls, and the default lookup runs
        /// only if the nested view model already has a MetaClassId.
        /// </summary>
        public UcButtonSymbolPropertyViewModel()
        {
            MapStyleConfigViewModel = new UcMapStyleConfigViewModel();
            UseDefaultStyle = true;
        }
        /// <summary>
        /// Write-only property. The MetaClassId it sets is the fallback key for every default-style
        /// lookup.
        /// </summary>
        public string BtnmetaClass
        {
            set
            {
                MapStyleConfigViewModel.MetaClassId = value;
            }
        }
        /// <summary>
        /// 图模模型
        /// </summary>
        public string BtnMapTypeTemplate
        {
            // Passes the value straight to the nested view model; no change notification is raised
            // here.
            get => MapStyleConfigViewModel.MapTypeTemplate;
            set
            {
                MapStyleConfigViewModel.MapTypeTemplate = value;
            }
        }
  
        /// <summary>
        /// 当前元素所有样式的集合
        /// </summary>
        public List<SymbolStylesItem> MapTemplateCollection
        {
            get => MapStyleConfigViewModel.MapTemplateSourceData;
            set
            {
                MapStyleConfigViewModel.MapTemplateSourceData = value;
            }
        }
        /// <summary>
        /// 图模对应的模块ID
        /// </summary>
        public string NewMapTypeId
        {
            get => _NewMapTypeId;
            set
            {
                _NewMapTypeId = value; 
                // Custom templates matched by MapType come first. Otherwise the project style
                // registered for the meta class is used. If neither is found, the field is updated
                // but the nested view model is left unchanged.
                MapTemplate mapTemplate = this.CustomMapTemplates?.Find(o=>o.MapType == _NewMapTypeId);
                if (mapTemplate==null)
                {
                    mapTemplate = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == MapStyleConfigViewModel.MetaClassId)?.MapTemplate;
                }
                if (mapTemplate!=null)
                {
                    MapStyleConfigViewModel.SetMapDataTypeID(_NewMapTypeId, mapTemplate?.Template);
                }
            }
        }
        /// <summary>
        /// 是否使用默认样式
        /// </summary>
        public bool UseDefaultStyle
        {
            get => _UseDefaultStyle;
            set
            {
                // The rest of the setter runs even when the value is unchanged. SetMapStereotype
                // relies on this to refresh the default style by setting it to true again.
                this.RaiseAndSetIfChanged(ref _UseDefaultStyle, value);
                if (value)
                {
                    // This does not recurse: SetSelfStyle set to false never sets UseDefaultStyle
                    // back.
                    this.SetSelfStyle = false;
                }
                this.UseDefaultStyleCheckedChanged(value);
            }
        }
        /// <summary>
        /// 是否自定义样式
        /// </summary>
        public bool SetSelfStyle
        {
            get => _SetSelfStyle;
            set
            {
                this.RaiseAndSetIfChanged(ref _SetSelfStyle, value);
                if (value)
                {
                    this.UseDefaultStyle = false;
                }
                // The nested view model's controls stay enabled only while the custom style is on.
                this.MapStyleConfigViewModel.IsEnableControl = value;
                this.SetSelfStyleCheckedChanged(value);
            }
        }
        /// <summary>
        /// 菜单样式配置模型视图
        /// </summary>
        public UcMapStyleConfigViewModel MapStyleConfigViewModel
        {
            get => _MapStyleConfigViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref _MapStyleConfigViewModel, value);
            }
        }
        #endregion

        /// <summary>
        /// 是否使用默认样式改变事件方法
        /// </summary>
        void UseDefaultStyleCheckedChanged(bool isChecked)
        {
            if (isChecked && !String.IsNullOrEmpty(this.MapStyleConfigViewModel.MetaClassId))
            {
                // Records the custom map type before the lookup below replaces it.
                if (EditTemplateMapType == null && CustomMapTemplates != null && CustomMapTemplates.Find(o => o.MapType == _NewMapTypeId) != null)
                {
                    EditTemplateMapType = _NewMapTypeId;
                }
                if (currentButtonSelectedStereotypes != null && currentButtonSelectedStereotypes.Count > 0)
                {
                    SymbolStylesItem MetaData = null;
                    // The first stereotype whose Id has a project style entry wins; for example,
                    // with stereotypes A and B where only B has an entry, B's template is used.
                    foreach (var Stereotype in currentButtonSelectedStereotypes)
                    {
                        if (MetaData == null)
                        {
                            var item = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == Stereotype.Id);
                            if (item != null)
                            {
                                MetaData = item;
                                break;
                            }
                        }
                    }
                    if (MetaData != null)
                    {
                        this._NewMapTypeId = MetaData.MapTemplate?.MapType;
                        MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MetaData.MapTemplate?.Template);
                        BtnMapTypeTemplate = MetaData.MapTemplate?.Template;
                    }
                    else
                    {
                        // When no stereotype has an entry, it falls back to the style registered
                        // for the meta class.
                        var MapTemplate = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == MapStyleConfigViewModel.MetaClassId)?.MapTemplate;
                        if (MapTemplate != null)
                        {
                            this._NewMapTypeId = MapTemplate?.MapType;
                            MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MapTemplate?.Template);
                            BtnMapTypeTemplate = MapTemplate?.Template;
                        }
                    }
                }
                else
                {
                    var MapTemplate = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == MapStyleConfigViewModel.MetaClassId)?.MapTemplate;
                    if (MapTemplate != null)
                    {
                        this._NewMapTypeId = MapTemplate?.MapType;
                        MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MapTemplate?.Template);
                        BtnMapTypeTemplate = MapTemplate?.Template;
                    }
                }
            }
        }
        /// <summary>
        /// 设置自定义样式改变事件
        /// </summary>
        void SetSelfStyleCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                if (EditTemplateMapType == null && CustomMapTemplates != null && CustomMapTemplates.Find(o => o.MapType == _NewMapTypeId) != null)
                {
                    EditTemplateMapType = _NewMapTypeId;
                }
                //自动生成一个新的SchemaID
                this._NewMapTypeId = Guid.NewGuid().ToString();
                // The new custom style starts from the nested view model's current element; if
                // there is no current element, the template is null.
                string Template = this.MapStyleConfigViewModel.CurrentElement?.GetMark(true);
                MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, Template);
            }
        }
        /// <summary>
        /// 初始化按钮属性样式
        /// </summary>
        /// <param name="metaData"></param>
        public void InitMapStyleProperty(string metaData)
        {
            //获取模型下的所有
            var MapTemplate = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == metaData)?.MapTemplate;
            // If the project settings have no style for this meta class, the map type is left as it was.
            if (MapTemplate != null)
            {
                this._NewMapTypeId = MapTemplate.MapType;
                MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MapTemplate.Template);
            }
            // InitStyleData runs whether or not a template was found above.
            MapStyleConfigViewModel.InitStyleData(metaData);
        }
        /// <summary>
        /// 设置按钮属性页的图模
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="metaClassId"></param>
        public void SetMapStereotype(List<DataItem> datas, string metaClassId)
        {
            // Stored before the branch so that switching back to the default style later can reuse
            // these stereotypes.
            currentButtonSelectedStereotypes = datas;
            if (this.UseDefaultStyle)
            {
                if (datas.Count > 0)
                {
                    if (EditTemplateMapType == null && CustomMapTemplates != null && CustomMapTemplates.Find(o => o.MapType == _NewMapTypeId) != null)
                    {
                        EditTemplateMapType = _NewMapTypeId;
                    }
                    // Setting the flag to true again reruns UseDefaultStyleCheckedChanged with the
                    // stored list, and the same lookup then runs again below.
                    this.UseDefaultStyle = true;//如果是选中状态，要刷新样式
                    SymbolStylesItem MetaData = null;
                    foreach (var Stereotype in datas)
                    {
                        if (MetaData == null)
                        {
                            var item = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == Stereotype.Id);
                            if (item != null)
                            {
                                MetaData = item;
                                break;
                            }
                        }
                    }
                    if (MetaData != null)
                    {
                        ///以批注为例，如果有两个线性的，那么选择后，应该里面存储的SchemaID为上一次保存的SchemaID
                        ///且样式应保存为各自的SchemaID所对应的样式
                        this._NewMapTypeId = MetaData.MapTemplate?.MapType;
                        MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MetaData.MapTemplate?.Template);
                        BtnMapTypeTemplate = MetaData.MapTemplate?.Template;
                    }
                    // The nested view model receives the stereotypes here and in the custom-style
                    // branch, but not when the default style is on and the list is empty.
                    MapStyleConfigViewModel.SetMapDataStereotype(datas);
                    return;
                }
                else
                {
                    // If the meta class has no style entry, nothing is changed.
                    var MapTemplate = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == metaClassId)?.MapTemplate;
                    if (MapTemplate != null)
                    {
                        this._NewMapTypeId = MapTemplate.MapType;
                        MapStyleConfigViewModel.SetMapDataTypeID(this._NewMapTypeId, MapTemplate.Template);
                        BtnMapTypeTemplate = MapTemplate.Template;
                    }
                }
            }
            else
                MapStyleConfigViewModel.SetMapDataStereotype(datas);
        }
        /// <summary>
        /// Closes the preview view only if the nested view model currently has one.
        /// </summary>
        public void CloseFormPreViewMap()
        {
            if (this.MapStyleConfigViewModel.FormMapView != null)
                MapStyleConfigViewModel.FormMapView.CloseView();
        }
    }
}
