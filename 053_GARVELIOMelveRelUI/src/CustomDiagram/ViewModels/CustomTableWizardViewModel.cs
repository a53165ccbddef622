/*
 * Runs a three-step wizard that creates or edits a custom table diagram definition. InitData loads
 * a DiagramTable into the name/icon and used-projects sub view models. The three step flags act
 * like radio buttons: selecting one clears the other two, sets Back/Next enablement and the title
 * text, and raises DiagramWizardStepChanged so the host can swap the right-hand view.
 * BtnFinishSaveData checks the name against other tables, copies every sub view model's values
 * back into the same DiagramTable and writes it to a .ctf file named after its caption. When the
 * caption has changed, it also deletes the old file. InitData must be called before the step 3
 * handler or BtnFinishSaveData runs, because both read the table it stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 自定义通用表向导数据模型
    /// </summary>
    public class CustomTableWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds "1", "2" or "3" for the step most recently selected, as set by the matching step
        /// handler.
        /// </summary>
        public string currentStep = string.Empty;
        /// <summary>
        /// Invoked by ChangRightContentControl with the step just entered; the host subscribes to
        /// show the matching view.
        /// </summary>
        public Action<DiagramWizardStep> DiagramWizardStepChanged;
        /// <summary>
        /// Set by InitData and changed in place by BtnFinishSaveData, so the caller's DiagramTable
        /// object receives the edits.
        /// </summary>
        private DiagramTable currentDiagramTable;

        /// <summary>
        /// Each sub view model and view pair is created once in InitUserControl; the views are
        /// public so the host can place them.
        /// </summary>
        private UcNameIconViewModel UcNameIconVm;
        public UcNameIconView UcNameIconView;

        private UcUsedProjectsViewModel UcUsedProjectsVm;
        public UcUsedProjectsView UcUsedProjectsView;

        private UcCustomPropertyViewModel UcCustomPropertyVm;

        public UcCustomPropertyView UcPropertyView;
        /// <summary>
        /// 名称和图标选中状态
        /// </summary>
        private bool _NameIconIsChecked;
        /// <summary>
        /// 使用的项目选中状态
        /// </summary>
        private bool _ProjectIsChecked;
        /// <summary>
        /// 自定义属性选中状态
        /// </summary>
        private bool _CustomPropertyIsChecked;
        /// <summary>
        /// 返回按钮状态
        /// </summary>
        private bool _BtnBackIsEnabled;
        /// <summary>
        /// 下一步按钮状态
        /// </summary>
        private bool _BtnNextIsEnabled;

        /// <summary>
        /// Caption captured at load time; BtnFinishSaveData uses it to skip the duplicate check for
        /// an unchanged name and to find the old .ctf file after a rename.
        /// </summary>
        private string DefaultDiagramName = string.Empty;
        public DiagramTable DiagramTable => currentDiagramTable;
        /// <summary>
        /// 标题
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }
        /// <summary>
        /// Setting true moves the wizard to step 1; setting false only updates the flag, because
        /// the handler acts on true alone.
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
        public bool BtnBackIsEnabled
        {
            get { return _BtnBackIsEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value);
            }
        }
        public bool BtnNextIsEnabled
        {
            get { return _BtnNextIsEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value);
            }
        }
        /// <summary>
        /// Builds the sub views and title image up front; table data arrives later through
        /// InitData.
        /// </summary>
        public CustomTableWizardViewModel()
        {
            InitUIData();
        }
        private void InitUIData()
        {
            // Any failure here, such as the title image file being absent, is only written to the
            // console, so construction still completes.
            try
            {
                InitUserControl();
                TitleViewModel.Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_自定义通用表向导.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("自定义图InitUIData()异常：" + ex.Message);
            }
        }
        private void InitUserControl()
        {
            //名称和图标
            UcNameIconVm = new UcNameIconViewModel();
            UcNameIconView = new UcNameIconView();
            UcNameIconVm.IsVisibleBaseType = false;
            UcNameIconView.DataContext = UcNameIconVm;

            //选择项目
            UcUsedProjectsVm = new UcUsedProjectsViewModel();
            UcUsedProjectsView = new UcUsedProjectsView();
            UcUsedProjectsView.DataContext = UcUsedProjectsVm;

            //自定义属性
            UcCustomPropertyVm = new UcCustomPropertyViewModel();
            UcPropertyView = new UcCustomPropertyView();
            UcPropertyView.DataContext = UcCustomPropertyVm;
        }
        /// <summary>
        /// Fills steps 1 and 2 immediately; step 3 is loaded lazily the first time
        /// CustomPropertyCheckedChanged runs with true.
        /// </summary>
        public void InitData(DiagramTable TableObject)
        {
            currentDiagramTable = TableObject;
            InitNameIconData(TableObject);
            InitUsedProject(TableObject);
        }
        private void InitNameIconData(DiagramTable TableObject)
        {
            DefaultDiagramName = TableObject.Caption;
            UcNameIconVm.CustomName = TableObject.Name;
            UcNameIconVm.CustomName = TableObject.Caption;
            UcNameIconVm.Abbreviation = TableObject.Abbreviation;
            UcNameIconVm.Category = TableObject.Category;
            // Empty icon paths fall back to the generic table PNG and SVG names.
            UcNameIconVm.LowerPicURL = string.IsNullOrEmpty(TableObject.Icon) ? "GenericTable.png" : TableObject.Icon;
            UcNameIconVm.HighPicURL = string.IsNullOrEmpty(TableObject.SVGIcon) ? "GenericTable.svg" : TableObject.SVGIcon;
        }
        private void InitUsedProject(DiagramTable TableObject)
        {
            UcUsedProjectsVm.Seletions = TableObject.Stereotypes;
            UcUsedProjectsVm.SelectProjects = TableObject.RequiredResources;
        }
        /// <summary>
        /// Step 1 handler. Clearing the other flags calls their setters with false, which do
        /// nothing further. Back is disabled because this is the first step.
        /// </summary>
        private void NameIconCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "1";
                ProjectIsChecked = !isChecked;
                CustomPropertyIsChecked = !isChecked;
                BtnBackIsEnabled = false;
                BtnNextIsEnabled = isChecked;
                TitleViewModel.Title = "指定基本图表类型信息";
                TitleViewModel.Description = "为了创建或编辑通用表格类型，请指定以下内容：其名称、缩写（仅用于系统目的）、新图表所属的类别以及自定义图表类型图标。";
                // Initialises the name/icon view model for the table type only while its category
                // is empty, so values already loaded by InitData are kept.
                if (string.IsNullOrEmpty(UcNameIconVm.Category))
                {
                    UcNameIconVm.InitData(CustomDiagramType.Table);
                }
                ChangRightContentControl(DiagramWizardStep.NameIcon);
            }
        }
        /// <summary>
        /// async void so it can await the dialog from a property setter. With an empty name and OK
        /// pressed, the wizard returns to step 1. With any other dialog result, it continues into
        /// step 2.
        /// </summary>
        private async void ProjectIconCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
                {
                    var dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                    if (dialogResult == SysDialogResult.OK)
                    {
                        NameIconIsChecked = true;
                        return;
                    }
                }
                currentStep = "2";
                // Middle step, so both Back and Next are enabled.
                NameIconIsChecked = !isChecked;
                CustomPropertyIsChecked = !isChecked;
                BtnBackIsEnabled = isChecked;
                BtnNextIsEnabled = isChecked;
                TitleViewModel.Title = "添加或删除自定义关系图类型将使用的项目";
                TitleViewModel.Description = "使用图构造型按钮从使用的配置文件中选择构造型，该配置文件将应用于此类型的图表。";
                ChangRightContentControl(DiagramWizardStep.ProjectInfo);
            }
        }
        /// <summary>
        /// Final step: Back is enabled and Next is disabled. It uses the same empty-name guard as
        /// step 2.
        /// </summary>
        private async void CustomPropertyCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
                {
                    var dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                    if (dialogResult == SysDialogResult.OK)
                    {
                        NameIconIsChecked = true;
                        return;
                    }
                }
                currentStep = "3";
                NameIconIsChecked = !isChecked;
                ProjectIsChecked = !isChecked;
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = !isChecked;
                TitleViewModel.Title = "设置通用表格属性";
                TitleViewModel.Description = "请指定此步骤中可用的属性。";
                // Loads property data only when the dictionary exists and is empty. If the
                // dictionary is null, ?.Count yields null, the comparison is false and nothing is
                // loaded.
                if (UcCustomPropertyVm.MainPropertyDic?.Count == 0)
                {
                    UcCustomPropertyVm.InitData(CustomDiagramType.Table, currentDiagramTable);
                }
                ChangRightContentControl(DiagramWizardStep.PropertyData);
            }
        }
        /// <summary>
        /// With no subscriber, a step change only updates the flags and title.
        /// </summary>
        private void ChangRightContentControl(DiagramWizardStep wizardStep)
        {
            if (DiagramWizardStepChanged != null)
            {
                DiagramWizardStepChanged(wizardStep);
            }
        }
        /// <summary>
        ///  完成按钮操作，保存设置的通用关系表数据
        /// </summary>
        public bool BtnFinishSaveData()
        {
            // Returns false and jumps to step 1 when the name is empty or already taken. The
            // message box call is not awaited, so the method returns before the message closes.
            if (String.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysMessageBox.Show("名称为空！", "提示");
                NameIconIsChecked = true;
                return false;
            }
            // The duplicate check runs only when the name differs from the loaded caption. It
            // compares against both Caption and Name of every other DiagramTable; for example,
            // renaming to "Risks" fails if another table has Name "Risks".
            if (!UcNameIconVm.CustomName.Equals(DefaultDiagramName))
            {
                List<MetaDiagram> DiagramItems = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
                if (DiagramItems != null)
                {
                    bool isTrue = false;
                    foreach (MetaDiagram item in DiagramItems)
                    {
                        if (item is DiagramTable table && table != currentDiagramTable && (table.Caption == UcNameIconVm.CustomName || table.Name == UcNameIconVm.CustomName))
                        {
                            isTrue = true;
                            break;
                        }
                    }
                    if (isTrue)
                    {
                        SysMessageBox.Show("自定义名称已存在，请修改！", "提示");
                        NameIconIsChecked = true;
                        return false;
                    }
                }
            }
            //确定按钮操作处理
            DiagramTable defaultDiagram = currentDiagramTable;

            // Name is written only when empty, so an existing table keeps its Name while Caption
            // follows the edited text.
            if (string.IsNullOrEmpty(defaultDiagram.Name))
                defaultDiagram.Name = UcNameIconVm.CustomName;
            defaultDiagram.Caption = UcNameIconVm.CustomName;
            defaultDiagram.Abbreviation = UcNameIconVm.Abbreviation;
            defaultDiagram.Category = UcNameIconVm.Category;
            // Generic icons are used only when both paths are empty; if just one is empty, that
            // empty value is stored.
            defaultDiagram.Icon = string.IsNullOrEmpty(UcNameIconVm.LowerPicURL) && string.IsNullOrEmpty(UcNameIconVm.HighPicURL) ? "GenericTable.png" : UcNameIconVm.LowerPicURL;
            defaultDiagram.SVGIcon = string.IsNullOrEmpty(UcNameIconVm.LowerPicURL) && string.IsNullOrEmpty(UcNameIconVm.HighPicURL) ? "GenericTable.svg" : UcNameIconVm.HighPicURL;
            defaultDiagram.Stereotypes = UcUsedProjectsVm.Seletions;
            defaultDiagram.RequiredResources = UcUsedProjectsVm.SelectProjects;
            // Step 3 values are copied only if that step loaded its dictionary. List properties
            // are stored as ';'-separated text, e.g. "A;B" becomes ["A","B"]. Flags are parsed
            // from "True"/"False" text.
            if (UcCustomPropertyVm.MainPropertyDic?.Count > 0)
            {
                defaultDiagram.RowElementType = UcCustomPropertyVm.MainPropertyDic["RowElementType"].PropertyValue?.ToString().Split(';');
                defaultDiagram.Columns = UcCustomPropertyVm.MainPropertyDic["Columns"].PropertyValue?.ToString().Split(';');
                defaultDiagram.RowFilter = UcCustomPropertyVm.MainPropertyDic["RowFilter"].PropertyValue?.ToString().Split(';');
                defaultDiagram.HideColumns = UcCustomPropertyVm.MainPropertyDic["HideColumns"].PropertyValue?.ToString().Split(';');
                defaultDiagram.ShowFilter = bool.Parse(UcCustomPropertyVm.MainPropertyDic["ShowFilter"].PropertyValue?.ToString());
                defaultDiagram.ShowElementType = bool.Parse(UcCustomPropertyVm.MainPropertyDic["ShowElementType"].PropertyValue?.ToString());
                defaultDiagram.ShowScope = bool.Parse(UcCustomPropertyVm.MainPropertyDic["ShowScope"].PropertyValue?.ToString());
                defaultDiagram.DescriptionArea = UcCustomPropertyVm.MainPropertyDic["DescriptionArea"].PropertyValue?.ToString();
            }
            // The file name comes from the new caption, e.g. caption "Risks" gives Risks.ctf in
            // the diagram directory.
            string path = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, defaultDiagram.Caption + ".ctf");
            (SingleApp.Instance().ResourceManager.MetaDiagramService as MetaDiagramResourceService).WriteTo(defaultDiagram, path);
            // Comparison is case-sensitive on Linux and case-insensitive elsewhere. Renaming
            // "risks" to "Risks" on Windows counts as unchanged, so the file just written is not
            // deleted as the "old" one.
            if (!string.Equals(DefaultDiagramName, defaultDiagram.Caption,
                OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                // Path of the file saved under the caption captured at load time.
                string borrworPath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, DefaultDiagramName + ".ctf");
                if (File.Exists(borrworPath))
                {
                    File.Delete(borrworPath);
                }
            }
            return true;
        }
    }
}
