/*
 * Backs the dialog that adds or edits a custom toolbar button by composing four child view models
 * (general, symbol property, stereotypes and element property) and exposing their values as flat
 * Btn properties. The constructor sets the title, builds a name-to-id map of eligible schema
 * elements and the symbol-style template list that feed the children, then chains the children
 * through their events so that picking an element type or stereotype refreshes the others.
 * InitData loads an existing ToolBarButton with the reset, map-style, default-property and
 * default-icon handlers detached, and reattaches them afterwards.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using static GARVELIO.MelveRel.UI.CustomDiagram.ViewModels.UcButtonGeneralViewModel;
namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class AddOrEditButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps element display name to schema id for the element-type combo box. InitMapDataSource
        /// fills it and InitButtonGeneralElementType reads it in reverse. A repeated name keeps the
        /// id seen last.
        /// </summary>
        Dictionary<string, string> dic = new Dictionary<string, string>();
        private TitleViewModel titleViewModel = new TitleViewModel();
        private UcButtonGeneralViewModel _BtnGeneralViewModel = new UcButtonGeneralViewModel();
        private UcButtonSymbolPropertyViewModel _BtnSymbolPropertyViewModel = new UcButtonSymbolPropertyViewModel();
        private UcButtonStereotypesViewModel _BtnStereotypeViewModel = new UcButtonStereotypesViewModel();
        private UcButtonElementPropertyViewModel _BtnElementPropertyViewModel = new UcButtonElementPropertyViewModel();

        /// <summary>
        /// All three sections start enabled; InitData turns them off when the button already has a
        /// cascade-create rule.
        /// </summary>
        private bool _BtnGeneralIsEnable = true;
        private bool _BtnStereotypeIsEnable = true;
        private bool _BtnPropertyIsEnable = true;
        public AddOrEditButtonViewModel()
        {
            InitTitle();
            InitMapDataSource();
            InitEvent();
        }
        /// <summary>
        /// 按钮名称
        /// </summary>
        public string BtnName
        {
            set
            {
                BtnGeneralViewModel.ButtonDescription = value;

            }
            get
            {
                return BtnGeneralViewModel.ButtonDescription;
            }
        }
        /// <summary>
        /// 地图类型
        /// </summary>
        public string? BtnMapType
        {
            set
            {
                BtnSymbolPropertyViewModel.NewMapTypeId = value;
            }
            get
            {
                return BtnSymbolPropertyViewModel.NewMapTypeId;
            }
        }
        /// <summary>
        /// 按钮图标
        /// </summary>
        public string BtnIcon
        {
            set
            {
                BtnGeneralViewModel.ButtonLowerURL = value;
            }
            get
            {
                return BtnGeneralViewModel.ButtonLowerURL;
            }
        }
        /// <summary>
        /// 按钮SVG格式图标 2024-10-24
        /// </summary>
        public string SVGIcon
        {
            get
            {
                return BtnGeneralViewModel.ButtonHighURL;
            }
            set
            {
                BtnGeneralViewModel.ButtonHighURL = value;
            }
        }
        /// <summary>
        /// 元类型
        /// </summary>
        public string? BtnMetaClass
        {
            // Writes go to the symbol-property view model's BtnmetaClass, while reads come from
            // the general view model's SelectedMetaClass. Reading it back returns whatever meta
            // class the general view model has selected.
            set
            {
                BtnSymbolPropertyViewModel.BtnmetaClass = value;
            }
            get
            {
                return BtnGeneralViewModel.SelectedMetaClass;
            }
        }
        /// <summary>
        /// 构造型
        /// </summary>
        public string[]? BtnStereotypes
        {
            set
            {
                // Setting null, as ModelElementTypeChangedRefreshData does, clears the stereotype
                // selection.
                BtnStereotypeViewModel.SelectedStereotypesID = value;
            }
            get
            {
                return BtnStereotypeViewModel.SelectedStereotypesID;
            }
        }
        /// <summary>
        /// 自定义地图模版
        /// </summary>
        public string? BtnCustomTemplate
        {
            // Read-only here; InitData fills it through the symbol-property view model with the
            // button's custom map template or the meta class's default one.
            get
            {
                return BtnSymbolPropertyViewModel.BtnMapTypeTemplate;
            }
        }
        /// <summary>
        /// 创建元素列表
        /// </summary>
        public bool BtnListAsElement
        {
            get
            {
                return BtnGeneralViewModel.ButtonListasElement;
            }
            set
            {
                BtnGeneralViewModel.ButtonListasElement = value;
            }
        }

        public bool BtnOpposite
        {
            get
            {
                return BtnGeneralViewModel.ButtonOpposite;
            }
            set
            {
                BtnGeneralViewModel.ButtonOpposite = value;
            }
        }
        /// <summary>
        /// 是否使用默认符号样式
        /// </summary>
        public bool BtnUseDefaultStyle
        {
            get
            {
                return BtnSymbolPropertyViewModel.UseDefaultStyle;
            }
            set
            {
                BtnSymbolPropertyViewModel.UseDefaultStyle = value;
            }
        }
        /// <summary>
        /// 图类型
        /// </summary>
        public string? EditTemplateMapType
        {
            get
            {
                return BtnSymbolPropertyViewModel.EditTemplateMapType;
            }
        }
        /// <summary>
        /// 是否使用默认属性默认值
        /// </summary>
        public bool BtnUseDefaultPropertyValue
        {
            get
            {
                return BtnElementPropertyViewModel.UseDefaultPropertyValue;
            }
            set
            {
                BtnElementPropertyViewModel.UseDefaultPropertyValue = value;
            }
        }

        /// <summary>
        /// 工具栏按钮属性默认值列表
        /// </summary>
        public List<ToolBarDefaultValue>? BtnToolBarDefaultValues
        {
            get
            {
                return BtnElementPropertyViewModel.ToolBarDefaultValues;
            }
        }
        public TitleViewModel TitleViewModel
        {
            get { return this.titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref this.titleViewModel, value); }
        }
        /// <summary>
        /// InitEvent attaches its handlers to the child instances present at construction, so a
        /// child replaced through one of these setters is not linked to the others.
        /// </summary>
        public UcButtonGeneralViewModel BtnGeneralViewModel
        {
            get { return this._BtnGeneralViewModel; }
            set { this.RaiseAndSetIfChanged(ref this._BtnGeneralViewModel, value); }
        }
        public UcButtonSymbolPropertyViewModel BtnSymbolPropertyViewModel
        {
            get { return this._BtnSymbolPropertyViewModel; }
            set { this.RaiseAndSetIfChanged(ref this._BtnSymbolPropertyViewModel, value); }
        }
        public UcButtonStereotypesViewModel BtnStereotypeViewModel
        {
            get { return this._BtnStereotypeViewModel; }
            set { this.RaiseAndSetIfChanged(ref this._BtnStereotypeViewModel, value); }
        }
        public UcButtonElementPropertyViewModel BtnElementPropertyViewModel
        {
            get { return this._BtnElementPropertyViewModel; }
            set { this.RaiseAndSetIfChanged(ref this._BtnElementPropertyViewModel, value); }
        }

        public bool BtnGeneralIsEnable
        {
            get { return this._BtnGeneralIsEnable; }
            set { this.RaiseAndSetIfChanged(ref this._BtnGeneralIsEnable, value); }
        }
        public bool BtnStereotypeIsEnable
        {
            get { return this._BtnStereotypeIsEnable; }
            set { this.RaiseAndSetIfChanged(ref this._BtnStereotypeIsEnable, value); }
        }
        public bool BtnPropertyIsEnable
        {
            get { return this._BtnPropertyIsEnable; }
            set { this.RaiseAndSetIfChanged(ref this._BtnPropertyIsEnable, value); }
        }
        /// <summary>
        /// 标题
        /// </summary>
        private void InitTitle()
        {
            try
            {
                this.TitleViewModel.Title = "编辑按钮";
                this.TitleViewModel.Description = "编辑自定义工具按钮类型、描述、图标、符号属性、构造型和元素属性等。";
                // Loaded last so that, if the image file can't be read, the title and description
                // are already set; the exception is only written to the console.
                this.TitleViewModel.Image = new Bitmap("Images/Assets/L_编辑控件栏.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitle()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化托管事件
        /// </summary>
        private void InitEvent()
        {
            //==============自定义按钮关联性设置逻辑========
            //1.切换工具按钮类型重置数据
            //2.切换工具按钮类型刷新地图类型
            //3.切换工具按钮类型精简构造型
            this.BtnGeneralViewModel.ModelElementTypeSeleced += this.ModelElementTypeChangedRefreshData;
            // Multicast delegates run in subscription order, so the reset in
            // ModelElementTypeChangedRefreshData, added just above, runs before the map style, the
            // stereotype list and, further down, the default properties are rebuilt for the new
            // type.
            this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnSymbolPropertyViewModel.InitMapStyleProperty;
            this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnStereotypeViewModel.InitStereotypesData;
            //4.切换构造型刷新地图类型
            //5.按钮图标联动构造性
            this.BtnStereotypeViewModel.SelectedStereotypeChanged += this.BtnSymbolPropertyViewModel.SetMapStereotype;
            this.BtnStereotypeViewModel.SelectedStereotypeChanged += this.BtnGeneralViewModel.SetButtonDefaultIcon;
            //6.除非自动义地图类型否则切换工具按钮类型刷新默认属性值
            this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnElementPropertyViewModel.InitDefaultProperty;
        }
        /// <summary>
        /// 初始化组件里面的数据级元素类型数据
        /// </summary>
        private void InitMapDataSource()
        {
            // Cleared first so a repeat call rebuilds the map instead of merging stale entries.
            dic.Clear();
            //============获取当前符号样式================
            var symbolStyles = ConfigurationCache.ProjectOptionsCacheService.Instance().ProjectOptions;
            // The template list leaves out the "构造型" group. If the project options are null, this
            // list is null, and so are the default property items set below.
            List<SymbolStylesItem> symbolStylesItems = symbolStyles?.SymbolStylesItems.FindAll(o => o.Group != "构造型");
            //===========获取当前项目非抽象类，非超窗口,非语境的元素
            var schemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas;
            foreach (var item in schemaDatas)
            {
                if (item != null)
                {
                    // Items that are not SchemaDataItem make data null, so the Origin comparison
                    // fails and they are skipped.
                    var data = item as SchemaDataItem;
                    if (data?.Origin == 0 && data.IsSpecialized == false && data.IsAbstract == false)
                    {
                        this.dic[item.Name] = item.Id; //本地概念键值对
                    }
                }
            }
            // This list must be in place before InitButtonGeneralElementType runs, because that
            // method searches it by meta class id.
            this.BtnSymbolPropertyViewModel.MapTemplateCollection = symbolStylesItems;
            this.BtnGeneralViewModel.InitComboBoxData(this.dic);
            //初始化默认属性列表数据
            BtnElementPropertyViewModel.DefaultModelPropertiesItems = symbolStyles?.DefaultModelPropertiesItems;
        }
        /// <summary>
        /// 编辑数据初始化
        /// </summary>
        /// <param name="button"></param>
        public void InitData(ToolBarButton button, List<MapTemplate> templates)
        {
            // Expects templates to be non-null, since Find is called on it. Values are written
            // with the reset handler detached, so any element-type event raised while loading does
            // not reach ModelElementTypeChangedRefreshData, which would clear the stereotypes and
            // flags being loaded.
            try
            {
                //编辑数据如果已经有级联创建规则，则不能对工具元素进行更改，只能单独调整位置和图标样式什么，tools界面也不能设置快捷键（右侧工具栏）
                if (!string.IsNullOrEmpty(button.CascadeCreateRule))
                {
                    this.BtnGeneralIsEnable = false;
                    this.BtnStereotypeIsEnable = false;
                    this.BtnPropertyIsEnable = false;
                }
                // InitStereotypesData and SetMapStereotype stay attached during loading; the
                // finally block puts these four back.
                this.BtnGeneralViewModel.ModelElementTypeSeleced -= this.BtnElementPropertyViewModel.InitDefaultProperty;
                this.BtnGeneralViewModel.ModelElementTypeSeleced -= this.BtnSymbolPropertyViewModel.InitMapStyleProperty;
                this.BtnGeneralViewModel.ModelElementTypeSeleced -= this.ModelElementTypeChangedRefreshData;
                this.BtnStereotypeViewModel.SelectedStereotypeChanged -= this.BtnGeneralViewModel.SetButtonDefaultIcon;
                //查询过滤出当前模型库模版修改部分
                this.BtnSymbolPropertyViewModel.CustomMapTemplates = templates;
                //设置基础属性
                BtnName = button.Name;
                BtnListAsElement = button.ListAsElement;
                BtnOpposite = button.Opposite;
                BtnMetaClass = button.MetaClass;
                BtnUseDefaultStyle = button.UseDefaultMapStyle;
                BtnMapType = button.MapType;
                if (!string.IsNullOrEmpty(button.Icon))
                {
                    BtnGeneralViewModel.IsCustomIcon = true;
                }
                // Selects the element-type combo entry by reverse lookup from the meta class id.
                // Nothing is selected if the id is missing from the symbol styles or the schema
                // map.
                InitButtonGeneralElementType(button.MetaClass);
                BtnIcon = button.Icon;
                SVGIcon = button.SVGIcon;
                //设置自定义模版
                string? maptemplate = templates.Find(o => o.MapType == button.MapType)?.Template;
                // Fallback to the default template: when templates hold only MapType "A" and the
                // button has MapType "B", the template of the symbol style whose Id equals the
                // meta class is used instead. The result stays null if no style matches.
                if (maptemplate == null)
                {
                    maptemplate = ConfigurationCache.ProjectOptionsCacheService.Instance().ProjectOptions?
                  .SymbolStylesItems.Find(o => o.Id == button.MetaClass)?.MapTemplate.Template;
                }
                this.BtnSymbolPropertyViewModel.BtnMapTypeTemplate = maptemplate;
                //设置构造性
                BtnStereotypes = button.Stereotypes;
                //设置自定义属性默认值=====
                BtnUseDefaultPropertyValue = button.UseDefaultPropertyValue;
                // A null stereotype array is passed as an empty list.
                this.BtnElementPropertyViewModel.InitData(button.MetaClass,
                    button.Stereotypes == null ? new List<string>() : button.Stereotypes.ToList(),
                    button.ToolBarDefaultValues);
            }
            finally
            {
                // Runs even when loading throws, so the dialog always gets its handlers back. The
                // stereotype handler is taken off and added again so that all four run in the same
                // order as InitEvent.
                this.BtnGeneralViewModel.ModelElementTypeSeleced -= this.BtnStereotypeViewModel.InitStereotypesData;
                this.BtnGeneralViewModel.ModelElementTypeSeleced += this.ModelElementTypeChangedRefreshData;
                this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnSymbolPropertyViewModel.InitMapStyleProperty;
                this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnStereotypeViewModel.InitStereotypesData;
                this.BtnGeneralViewModel.ModelElementTypeSeleced += this.BtnElementPropertyViewModel.InitDefaultProperty;
                this.BtnStereotypeViewModel.SelectedStereotypeChanged += this.BtnGeneralViewModel.SetButtonDefaultIcon;
            }
        }
        /// <summary>
        /// Runs first when the element type changes. A customised map style is dropped by removing
        /// the template for the current map type from CustomMapTemplates. Then the stereotypes,
        /// style flag and list and opposite options go back to their defaults. The style check must
        /// come before BtnUseDefaultStyle is set to true, or the template would never be removed.
        /// </summary>
        private void ModelElementTypeChangedRefreshData(string? metadataId)
        {
            if (!BtnUseDefaultStyle)
            {
                var maps = this.BtnSymbolPropertyViewModel.CustomMapTemplates;
                var map = maps?.Find(o => o.MapType == this.BtnMapType);
                if (map != null)
                {
                    maps.Remove(map);
                }
            }
            this.BtnStereotypes = null;
            this.BtnUseDefaultStyle = true;
            this.BtnListAsElement = false;
            this.BtnOpposite = false;
        }
        /// <summary>
        /// Reverse lookup from meta class id to display name. The id must be in
        /// MapTemplateCollection and among dic's values. If several names share the id, the first
        /// match in dictionary enumeration order wins.
        /// </summary>
        private void InitButtonGeneralElementType(string metaClass)
        {
            var symbolStylesItem = this.BtnSymbolPropertyViewModel.MapTemplateCollection?.Find(o => o.Id == metaClass);
            if (symbolStylesItem != null)
            {
                if (this.dic.Values.Contains(symbolStylesItem.Id))
                {
                    var modelElementType = this.dic.FirstOrDefault(q => q.Value == symbolStylesItem.Id).Key;
                    this.BtnGeneralViewModel.ButtonModelElementType = modelElementType;
                }
            }
        }

    }
}
