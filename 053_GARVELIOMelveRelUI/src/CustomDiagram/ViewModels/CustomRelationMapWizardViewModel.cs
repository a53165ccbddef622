/*
 * Runs a three-step wizard that edits a relation-map diagram type: name and icon, used projects,
 * then properties. Each step has a child view model and view, both created once in the
 * constructor. Three boolean step flags act as a radio group. Setting one to true clears the other
 * two, updates the title text and the back/next button state, and raises DiagramWizardStepChanged
 * so the host can swap the right-hand content. InitData must run before any step is used, because
 * it sets CurrentRealtionMap and seeds the first two children. BtnFinishSaveData validates the
 * name, copies the children's values back onto that same map, writes it to a .crf file named after
 * its caption, and deletes the file under the old caption after a rename.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Media.Imaging;
using DynamicData;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

/// <summary>
/// 自定义关系矩阵向导viewmodel
/// </summary>
public class CustomRelationMapWizardViewModel : ViewModelBase
{
    #region 自定义变量

    /// <summary>
    /// Raised through ChangRightContentControl with the step that was just selected; with no
    /// subscriber the notification is skipped.
    /// </summary>
    public Action<DiagramWizardStep> DiagramWizardStepChanged;
    /// <summary>
    /// Set to "1", "2" or "3" by the check handlers for the step that became selected; stays empty
    /// until a step is checked.
    /// </summary>
    public string currentStep = string.Empty;
    /// <summary>
    /// Map given to InitData; BtnFinishSaveData writes the edited values back into this same
    /// object, and the icon handler uses its Id as a key.
    /// </summary>
    DiagramRelationMap CurrentRealtionMap;
    /// <summary>
    /// Caption the map had when InitData ran; it lets an unchanged name skip the duplicate check
    /// and locates the old .crf file after a rename.
    /// </summary>
    string DefaultDiagramName = string.Empty;

    /// <summary>
    /// Each child view model is kept private while its view is public for the host to place; the
    /// views get their view models as DataContext in InitUserControl.
    /// </summary>
    UcNameIconViewModel UcNameIconVm;
    public UcNameIconView UcNameIconView;

    UcUsedProjectsViewModel UcUsedProjectsVm;
    public UcUsedProjectsView UcUsedProjectsView;

    UcCustomPropertyViewModel UcCustomPropertyVm;
    public UcCustomPropertyView UcPropertyView;

    #endregion

    #region 属性字段

    /// <summary>
    /// Created inline so InitUIData can set its Image during construction.
    /// </summary>
    private TitleViewModel titleViewModel = new TitleViewModel();
    public TitleViewModel TitleViewModel
    {
        set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        get { return titleViewModel; }
    }

    /// <summary>
    /// Read-only access to the map being edited; null until InitData runs.
    /// </summary>
    public DiagramRelationMap DiagramRelationMap
    {
        get { return CurrentRealtionMap; }
    }

    /// <summary>
    /// 名称和标识
    /// </summary>
    private bool _NameIconIsChecked;
    /// <summary>
    /// 项目信息
    /// </summary>
    private bool _ProjectIsChecked;
    /// <summary>
    /// 自定义属性
    /// </summary>
    private bool _CustomPropertyIsChecked;

    private bool _BtnBackIsEnabled;
    private bool _BtnNextIsEnabled;

    #endregion

    #region 事件

    /// <summary>
    /// The step handler runs on every set, even when the value is unchanged; the handlers act only
    /// on true, so setting true again re-runs that step's setup.
    /// </summary>
    public bool NameIconIsChecked
    {
        get { return _NameIconIsChecked; }
        set
        {
            this.RaiseAndSetIfChanged(ref _NameIconIsChecked, value);
            NameIconCheckedChanged(value);
        }
    }
    public bool ProjectIsChecked
    {
        get { return _ProjectIsChecked; }
        set
        {
            this.RaiseAndSetIfChanged(ref _ProjectIsChecked, value);
            ProjectIconCheckedChanged(value);
        }
    }
    public bool CustomPropertyIsChecked
    {
        get { return _CustomPropertyIsChecked; }
        set
        {
            this.RaiseAndSetIfChanged(ref _CustomPropertyIsChecked, value);
            CustomPropertyCheckedChanged(value);
        }
    }

    /// <summary>
    /// Enabled flags for the host's back and next buttons; only the step handlers change them.
    /// </summary>
    public bool BtnBackIsEnabled
    {
        get { return _BtnBackIsEnabled; }
        set { this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value); }
    }
    public bool BtnNextIsEnabled
    {
        get { return _BtnNextIsEnabled; }
        set { this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value); }
    }
    #endregion

    public CustomRelationMapWizardViewModel()
    {
        InitUIData();
    }

    /// <summary>
    /// 初始化界面数据
    /// </summary>
    private void InitUIData()
    {
        try
        {
            // Child controls are created before the image load, so a failing bitmap still leaves
            // the controls in place.
            InitUserControl();
            // The relative path resolves against the current working directory; if the file cannot
            // be opened the exception is caught below.
            TitleViewModel.Image = new Bitmap(@"Images/Assets/L_自定义关系图向导.png");
        }
        catch (Exception ex)
        {
            // Failures are only written to the console; construction still completes with whatever
            // was created before the exception.
            System.Console.WriteLine("自定义图InitUIData()异常：" + ex.Message);
        }
    }

    /// <summary>
    /// 初始化UserControl
    /// </summary>
    private void InitUserControl()
    {
        UcNameIconVm = new UcNameIconViewModel();
        UcNameIconView = new UcNameIconView();
        UcNameIconVm.IsVisibleBaseType = false;
        UcNameIconView.DataContext = UcNameIconVm;
        // Icon choices made in the name/icon control come back through this event and are
        // registered in UcCustomNameIcon1_ChangedImageEvent.
        UcNameIconVm.ChangedImageEvent += UcCustomNameIcon1_ChangedImageEvent;

        UcUsedProjectsVm = new UcUsedProjectsViewModel();
        UcUsedProjectsView = new UcUsedProjectsView();
        UcUsedProjectsView.DataContext = UcUsedProjectsVm;

        UcCustomPropertyVm = new UcCustomPropertyViewModel();
        UcPropertyView = new UcCustomPropertyView();
        UcPropertyView.DataContext = UcCustomPropertyVm;
    }

    /// <summary>
    /// Call after construction and before any step is checked; the step-three properties are loaded
    /// lazily from CurrentRealtionMap when that step is first shown, not here.
    /// </summary>
    public void InitData(DiagramRelationMap RelationMapObject)
    {
        CurrentRealtionMap = RelationMapObject;
        InitNameIconData(RelationMapObject);
        InitUsedProject(RelationMapObject);
    }

    private void InitNameIconData(DiagramRelationMap RelationMapObject)
    {
        DefaultDiagramName = RelationMapObject.Caption;

        UcNameIconVm.CustomName = RelationMapObject.Name;
        UcNameIconVm.CustomName = RelationMapObject.Caption;
        UcNameIconVm.Abbreviation = RelationMapObject.Abbreviation;
        UcNameIconVm.Category = RelationMapObject.Category;
        // A null or empty icon falls back to a default file name, so the control always gets an
        // icon path.
        UcNameIconVm.LowerPicURL = string.IsNullOrEmpty(RelationMapObject.Icon) ? "RelationMapDiagram.png" : RelationMapObject.Icon;
        UcNameIconVm.HighPicURL = string.IsNullOrEmpty(RelationMapObject.SVGIcon) ? "RelationMapDiagram.svg" : RelationMapObject.SVGIcon;
    }
    private void InitUsedProject(DiagramRelationMap RelationMapObject)
    {
        // The map's stereotype and resource values are handed to the control; BtnFinishSaveData
        // later assigns the control's values back onto the map.
        UcUsedProjectsVm.Seletions = RelationMapObject.Stereotypes;
        UcUsedProjectsVm.SelectProjects = RelationMapObject.RequiredResources;
    }

    /// <summary>
    /// 名称和标识checked
    /// </summary>
    private void NameIconCheckedChanged(bool isChecked)
    {
        // Only true is handled, so the false values set by other steps' handlers do nothing, and
        // the mutual clearing cannot recurse.
        if (isChecked)
        {
            currentStep = "1";
            // Clearing the other two flags keeps a single step selected; back is disabled because
            // this is the first step.
            ProjectIsChecked = !isChecked;
            CustomPropertyIsChecked = !isChecked;
            BtnBackIsEnabled = false;
            BtnNextIsEnabled = isChecked;

            TitleViewModel.Title = "指定基本图表类型信息";
            TitleViewModel.Description = "为了创建或编辑通用表格类型，请指定以下内容：其名称、缩写（仅用于系统目的）、新图表所属的类别以及自定义图表类型图标。";

            // An empty Category is treated as not yet loaded, so defaults for
            // CustomDiagramType.Table load once and re-entering the step keeps any edits.
            if (string.IsNullOrEmpty(UcNameIconVm.Category))
            {
                UcNameIconVm.InitData(CustomDiagramType.Table);
            }
            ChangRightContentControl(DiagramWizardStep.NameIcon);
        }
    }

    /// <summary>
    /// 项目信息checked
    /// </summary>
    private async void ProjectIconCheckedChanged(bool isChecked)
    {
        // Being async void, the handler returns to the property setter at the first await, so the
        // setter finishes before the dialog is answered.
        if (isChecked)
        {
            // With an empty name, a Yes answer jumps back to step one, whose handler clears this
            // flag; any other answer continues into step two with the name still empty.
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                var result = await SysMessageBox.Show("图表名称未输入！", "警告");
                if (result == SysDialogResult.Yes)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }

            currentStep = "2";
            NameIconIsChecked = !isChecked;
            CustomPropertyIsChecked = !isChecked;
            // The middle step allows both back and next.
            BtnBackIsEnabled = isChecked;
            BtnNextIsEnabled = isChecked;

            TitleViewModel.Title = "添加或删除自定义关系图类型将使用的项目";
            TitleViewModel.Description = "使用图构造型按钮从使用的配置文件中选择构造型，该配置文件将应用于此类型的图表。";

            ChangRightContentControl(DiagramWizardStep.ProjectInfo);
        }
    }

    /// <summary>
    /// 自定义属性checked
    /// </summary>
    private async void CustomPropertyCheckedChanged(bool isChecked)
    {
        if (isChecked)
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                // Same empty-name guard as the project step; only a Yes answer returns to step
                // one.
                var result = await SysMessageBox.Show("图表名称未输入！", "警告");
                if (result == SysDialogResult.Yes)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }
            currentStep = "3";
            NameIconIsChecked = !isChecked;
            ProjectIsChecked = !isChecked;
            BtnBackIsEnabled = true;
            // Evaluates to false, because this is the last step and next has nowhere to go.
            BtnNextIsEnabled = !isChecked;

            TitleViewModel.Title = "设置通用依赖矩阵属性";
            TitleViewModel.Description = "请指定此步骤中可用的属性。";

            // Properties load only when the dictionary exists and is empty; a null dictionary
            // makes the comparison false and skips InitData.
            if (UcCustomPropertyVm.MainPropertyDic?.Count==0)
            {
                UcCustomPropertyVm.InitData(CustomDiagramType.RelationMap, CurrentRealtionMap);
            }
            ChangRightContentControl(DiagramWizardStep.PropertyData);

        }
    }

    /// <summary>
    /// 通知当前设置的右侧区域
    /// </summary>
    /// <param name="wizardStep"></param>
    private void ChangRightContentControl(DiagramWizardStep wizardStep)
    {
        // Without a subscriber the step still changes, but the host's right-hand area is not
        // switched.
        if (DiagramWizardStepChanged != null)
        {
            DiagramWizardStepChanged.Invoke(wizardStep);
        }
    }

    /// <summary>
    /// 修改了图标
    /// </summary>
    /// <param name="imgPath">图标路径</param>
    /// <param name="isLowDPI">是否是低分辨图</param>
    private void UcCustomNameIcon1_ChangedImageEvent(string imgPath, bool isLowDPI)
    {
        // Registers the chosen file with the image service, converts it to an Avalonia bitmap and
        // adds it to the tree image list; any exception is logged to the console and swallowed.
        try
        {
            (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService).TryAddImage(imgPath);
            Bitmap avaloniaImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[imgPath].ToImage();
            if (avaloniaImage != null)
            {
                // Keyed by the map's Id, so this relies on InitData having set CurrentRealtionMap.
                ImageProvider.Instance().TreeImageList.Add(CurrentRealtionMap.Id, avaloniaImage);
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("UcCustomNameIcon1_ChangedImageEvent异常:" + ex.Message);
        }
    }

    /// <summary>
    /// 保存自定义图设置
    /// </summary>
    /// <returns></returns>
    public bool BtnFinishSaveData()
    {
        // Returns false and returns to step one when the name is empty or already used; Show is
        // not awaited, so the method returns while the message is still open.
        if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
        {
            SysMessageBox.Show("自定义名称为空！", "提示");
            NameIconIsChecked = true;
            return false;
        }

        // The comparison is ordinal and case-sensitive; an unchanged name skips the search, so a
        // map never conflicts with its own caption.
        if (!UcNameIconVm.CustomName.Equals(DefaultDiagramName))
        {
            List<MetaDiagram> DiagramList = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
            if (DiagramList != null)
            {
                bool IsCustomName = false;
                foreach (var item in DiagramList)
                {
                    // A conflict is another DiagramRelationMap instance (by reference) whose
                    // Caption or Name equals the new name; for example, renaming to "B" fails if
                    // another map has Name "B", while other diagram types may share it.
                    if (item is DiagramRelationMap && item != CurrentRealtionMap && (item.Caption == UcNameIconVm.CustomName || item.Name == UcNameIconVm.CustomName))
                    {
                        IsCustomName = true;
                        break;
                    }
                }
                if (IsCustomName)
                {
                    SysMessageBox.Show("自定义名称已存在，请修改！", "提示");
                    NameIconIsChecked = true;
                    return false;
                }
            }
        }

        // Edits are applied in place on the map from InitData, so callers holding it see the
        // changes even if writing the file fails.
        var DiagramObj = CurrentRealtionMap;

         DiagramObj.Caption = UcNameIconVm.CustomName;
         DiagramObj.Abbreviation = UcNameIconVm.Abbreviation;
         DiagramObj.Category = UcNameIconVm.Category;
         // Defaults apply only when both URLs are empty; with LowerPicURL "x.png" and HighPicURL
         // "", Icon becomes "x.png" and SVGIcon stays "".
         DiagramObj.Icon=(string.IsNullOrEmpty(UcNameIconVm.LowerPicURL) && string.IsNullOrEmpty(UcNameIconVm.HighPicURL)) ? "RelationMapDiagram.png" : UcNameIconVm.LowerPicURL;
         DiagramObj.SVGIcon=(string.IsNullOrEmpty(UcNameIconVm.LowerPicURL) && string.IsNullOrEmpty(UcNameIconVm.HighPicURL)) ? "RelationMapDiagram.svg" : UcNameIconVm.HighPicURL;

        DiagramObj.Stereotypes = UcUsedProjectsVm.Seletions;
        DiagramObj.RequiredResources = UcUsedProjectsVm.SelectProjects;

        // Without entries from step three, the map keeps its existing property values.
        if (UcCustomPropertyVm.MainPropertyDic?.Count > 0)
        {
            var MainPropertyDic = UcCustomPropertyVm.MainPropertyDic;

            // A missing key gives false; a present key is parsed with bool.Parse, which accepts
            // "True" or "false" in any case and throws on other text or null, with no catch here.
            DiagramObj.CutElementNames = MainPropertyDic.ContainsKey("CutElementNames") ? bool.Parse(MainPropertyDic["CutElementNames"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowElementNumbers = MainPropertyDic.ContainsKey("ShowElementNumbers") ? bool.Parse(MainPropertyDic["ShowElementNumbers"].PropertyValue?.ToString()) : false;
            DiagramObj.IncludeSubtypes = MainPropertyDic.ContainsKey("IncludeSubtypes") ? bool.Parse(MainPropertyDic["IncludeSubtypes"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowLegend = MainPropertyDic.ContainsKey("ShowLegend") ? bool.Parse(MainPropertyDic["ShowLegend"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowParameters = MainPropertyDic.ContainsKey("ShowParameters") ? bool.Parse(MainPropertyDic["ShowParameters"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowSingleNodePerElement = MainPropertyDic.ContainsKey("ShowSingleNodePerElement") ? bool.Parse(MainPropertyDic["ShowSingleNodePerElement"].PropertyValue?.ToString()) : false;
            // A missing key gives an empty string, while a present key with a null value stores
            // null.
            DiagramObj.RelationCriterion = MainPropertyDic.ContainsKey("RelationCriterion") ? MainPropertyDic["RelationCriterion"].PropertyValue?.ToString() : "";

            if (MainPropertyDic.ContainsKey("ElementTypes"))
            {
                var ElementTypes = MainPropertyDic["ElementTypes"].PropertyValue;
                if (ElementTypes != null)
                {
                    // A string[] is stored directly, and any other value is split on ';', so
                    // "Class;Block" becomes two entries; a missing key or null value leaves
                    // ElementTypes unchanged.
                    if (ElementTypes is string[] strs)
                    {
                        {
                            DiagramObj.ElementTypes = strs;
                        }
                    }
                    else
                    {
                        DiagramObj.ElementTypes = ElementTypes.ToString().Split(';');
                    }
                }
            }

            // Layout defaults to "Tree" and Depth defaults to 2; int.Parse throws on non-numeric
            // text.
            DiagramObj.Layout = MainPropertyDic.ContainsKey("Layout") ? MainPropertyDic["Layout"].PropertyValue?.ToString() : "Tree";
            DiagramObj.Depth = MainPropertyDic.ContainsKey("Depth") ? int.Parse(MainPropertyDic["Depth"].PropertyValue?.ToString()) : 2;

            DiagramObj.FilterAreaExpanded = MainPropertyDic.ContainsKey("FilterAreaExpanded") ? bool.Parse(MainPropertyDic["FilterAreaExpanded"].PropertyValue?.ToString()) : false;

            DiagramObj.MakeSelectAsContext = MainPropertyDic.ContainsKey("MakeSelectAsContext") ? bool.Parse(MainPropertyDic["MakeSelectAsContext"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowFullTypes = MainPropertyDic.ContainsKey("ShowFullTypes") ? bool.Parse(MainPropertyDic["ShowFullTypes"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowRelationStyle = MainPropertyDic.ContainsKey("ShowRelationStyle") ? bool.Parse(MainPropertyDic["ShowRelationStyle"].PropertyValue?.ToString()) : false;
            DiagramObj.DescriptionArea = MainPropertyDic.ContainsKey("DescriptionArea") ? MainPropertyDic["DescriptionArea"].PropertyValue?.ToString() : "";
            DiagramObj.ShowScope = MainPropertyDic.ContainsKey("ShowScope") ? bool.Parse(MainPropertyDic["ShowScope"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowContext = MainPropertyDic.ContainsKey("ShowContext") ? bool.Parse(MainPropertyDic["ShowContext"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowElementType = MainPropertyDic.ContainsKey("ShowElementType") ? bool.Parse(MainPropertyDic["ShowElementType"].PropertyValue?.ToString()) : false;
            DiagramObj.ShowRelationCriterion = MainPropertyDic.ContainsKey("ShowRelationCriterion") ? bool.Parse(MainPropertyDic["ShowRelationCriterion"].PropertyValue?.ToString()) : false;
        }

        // The new file is named after the edited caption and is written before the old file is
        // considered for deletion.
        string crfPath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, DiagramObj.Caption + ".crf");

        (SingleApp.Instance().ResourceManager.MetaDiagramService as MetaDiagramResourceService).WriteTo(DiagramObj, crfPath);

        // The comparison ignores case except on Linux, so on Windows a rename from "Map" to "map"
        // counts as unchanged and the just-written file, which has the same path, is not deleted.
        if (!string.Equals(DefaultDiagramName, DiagramObj.Caption,
                OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
        {
            //旧的crf文件需要删掉
            string oldCrfPath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, DefaultDiagramName + ".crf");
            // The old file is deleted only if it exists on disk.
            if (System.IO.File.Exists(oldCrfPath))
            {
                System.IO.File.Delete(oldCrfPath);
            }
        }
        // Reached only after the map is updated and written.
        return true;

    }

}
