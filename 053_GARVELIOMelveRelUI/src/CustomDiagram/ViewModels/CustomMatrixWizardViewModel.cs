/*
 * Runs a three-step wizard for editing a custom dependency-matrix diagram type: name and icon,
 * used projects, and matrix properties. The constructor builds three child view and view-model
 * pairs, and InitData must then be given the matrix so its values are copied into those children.
 * Setting one of the three step flags clears the other two, rewrites the title text and the
 * Back/Next enablement, and raises DiagramWizardStepChanged so the host can swap the displayed
 * control. BtnFinishSaveData validates the name, copies the child values back onto the same
 * DiagramMatrix instance, writes it to a .cmf file named by its caption, and removes the file
 * saved under the previous caption after a rename.
 */
namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    using Avalonia.ReactiveUI;
    using Avalonia.Threading;
    using global::MelveRel.AppFrame.Core.ResourceService;
    using global::MelveRel.AppFrame.Interface;
    using global::MelveRel.AppFrame.UI.ViewModels;
    using Avalonia;
    using ReactiveUI;
    using Avalonia.Media.Imaging;
    using GARVELIO.MelveRel.DataService;
    using GARVELIO.MelveRel.Interface;
    using GARVELIO.MelveRel.PubControl.ViewModels;
    using GARVELIO.MelveRel.UI.CustomDiagram.Models;
    using GARVELIO.MelveRel.UI.CustomDiagram.Views;
    using System;
    using Avalonia.Media.TextFormatting;
    using global::MelveRel.AppFrame.Core;
    using System.IO;
    using ViewModelBase = global::MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

    public class CustomMatrixWizardViewModel: ViewModelBase
    {
        /// <summary>
        /// The host subscribes here to learn which step control to show; ChangRightContentControl
        /// invokes it after each step switch, and with no subscriber the switch only updates the
        /// flags and titles.
        /// </summary>
        public Action<DiagramWizardStep> DiagramWizardStepChanged;
        /// <summary>
        /// Set by InitData and changed in place by BtnFinishSaveData, so holders of the same
        /// reference see the saved values; its Id also keys the tree image added when the icon
        /// changes.
        /// </summary>
        private DiagramMatrix currentDiagramMatrix;
        /// <summary>
        /// Caption as loaded by InitData; it lets an unchanged name skip the duplicate check and
        /// locates the old .cmf file to delete after a rename.
        /// </summary>
        string defaultDiagramName = String.Empty;//默认图表类型名称

        private UcNameIconViewModel UcNameIconVm;
        public UcNameIconView UcNameIconView;

        private UcUsedProjectsViewModel UcUsedProjectsVm;
        public UcUsedProjectsView UcUsedProjectsView;

        private UcCustomPropertyViewModel UcCustomPropertyVm;
        public UcCustomPropertyView UcPropertyView;

        /// <summary>
        /// Holds "1", "2" or "3" once a step handler has run, and stays empty before that.
        /// </summary>
        public string currentStep = string.Empty;

        TitleViewModel titleViewModel = new TitleViewModel();

        public CustomMatrixWizardViewModel()
        {
            InitUIData();
        }
        public DiagramMatrix DiagramMatrix { get {
                return  currentDiagramMatrix;
                } }
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        bool _NameIconIsChecked;
        /// <summary>
        /// The step handler runs on every set, even when the value is unchanged; only a true value
        /// does any work.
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

        bool _ProjectIsChecked;

        public bool ProjectIsChecked
        {
            get { return _ProjectIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ProjectIsChecked, value);
                ProjectIconCheckedChanged(value);
            }
        }

        bool _CustomPropertyIsChecked;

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
        /// Each step handler sets these: Back is off on step 1 only, and Next is off on step 3
        /// only.
        /// </summary>
        private bool _BtnBackIsEnabled;
        public bool BtnBackIsEnabled
        {
            get { return _BtnBackIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value); }
        }
        private bool _BtnNextIsEnabled;
        public bool BtnNextIsEnabled
        {
            get { return _BtnNextIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value); }
        }

        /// <summary>
        /// Any exception from building the child controls or loading the title bitmap is written to
        /// the console and swallowed, so a failure inside InitUserControl can leave later child
        /// view-models unassigned.
        /// </summary>
        private void InitUIData()
        {
            try
            {
                InitUserControl();
                // The relative path is resolved against the process working directory when the
                // bitmap file is loaded.
                TitleViewModel.Image = new Bitmap(Path.Combine("Images/Assets/L_自定义依赖关系矩阵向导.png"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("自定义图InitUIData()异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Each view gets its view-model as DataContext; the base-type selector is hidden, and icon
        /// changes are routed to UcCustomNameIcon1_ChangedImageEvent.
        /// </summary>
        private void InitUserControl()
        {
            UcNameIconVm = new UcNameIconViewModel();
            UcNameIconView = new UcNameIconView();
            UcNameIconVm.IsVisibleBaseType = false;
            UcNameIconView.DataContext = UcNameIconVm;
            UcNameIconVm.ChangedImageEvent += UcCustomNameIcon1_ChangedImageEvent;

            UcUsedProjectsVm = new UcUsedProjectsViewModel();
            UcUsedProjectsView = new UcUsedProjectsView();
            UcUsedProjectsView.DataContext = UcUsedProjectsVm;

            UcCustomPropertyVm = new UcCustomPropertyViewModel();
            UcPropertyView = new UcCustomPropertyView();
            UcPropertyView.DataContext = UcCustomPropertyVm;
        }

        /// <summary>
        /// Must run before any step flag is set or before saving, because those paths read
        /// currentDiagramMatrix; the property step is filled lazily by CustomPropertyCheckedChanged
        /// instead.
        /// </summary>
        public void InitData(DiagramMatrix MatrixObject)
        {
            currentDiagramMatrix = MatrixObject;
            InitNameIconData(MatrixObject);
            InitUsedProject(MatrixObject);


        }

        private void InitNameIconData(DiagramMatrix MatrixObject)
        {
            defaultDiagramName = MatrixObject.Caption;
            UcNameIconVm.CustomName = MatrixObject.Name;
            // This overwrites the Name assigned just above, so the name field shows the caption.
            UcNameIconVm.CustomName = MatrixObject.Caption;
            UcNameIconVm.Abbreviation = MatrixObject.Abbreviation;
            UcNameIconVm.Category = MatrixObject.Category;
            // An empty icon or SVG icon falls back to the default dependency-matrix image names.
            UcNameIconVm.LowerPicURL = string.IsNullOrEmpty(MatrixObject.Icon) ? "DependencyMatrix.png" : MatrixObject.Icon;
            UcNameIconVm.HighPicURL = string.IsNullOrEmpty(MatrixObject.SVGIcon) ? "DependencyMatrix.svg" : MatrixObject.SVGIcon;
        }

        private void InitUsedProject(DiagramMatrix MatrixObject)
        {
            UcUsedProjectsVm.Seletions = MatrixObject.Stereotypes;
            UcUsedProjectsVm.SelectProjects = MatrixObject.RequiredResources;
        }

        /// <summary>
        /// Step 1 has no previous step, so Back is disabled; clearing the other flags re-enters
        /// their setters, whose handlers do nothing for false. The name/icon control is seeded with
        /// Table defaults only while its category is empty.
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

                if (string.IsNullOrEmpty(UcNameIconVm.Category))
                {
                    UcNameIconVm.InitData(CustomDiagramType.Table);
                }

                ChangRightContentControl(DiagramWizardStep.NameIcon);
            }
        }

        /// <summary>
        /// The method is async void, so callers do not wait for it. With an empty name it awaits a
        /// warning; if the user confirms, the wizard returns to step 1 and stops, while any other
        /// result continues into step 2.
        /// </summary>
        private async void ProjectIconCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
                {
                    SysDialogResult result = await SysMessageBox.Show("图表名称未输入！", "警告");
                    if (result == SysDialogResult.确定)
                    {
                        NameIconIsChecked = true;
                        return;
                    }
                }
                currentStep = "2";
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
        /// This last step enables Back and disables Next. Name validation works the same way as in
        /// step 2.
        /// </summary>
        private async void CustomPropertyCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
                {
                    SysDialogResult result = await SysMessageBox.Show("图表名称未输入！", "警告");
                    if (result == SysDialogResult.确定)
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
                TitleViewModel.Title = "设置通用依赖矩阵属性";
                TitleViewModel.Description = "请指定此步骤中可用的属性。";


                // A null dictionary gives null, which is not equal to 0, so only an existing empty
                // dictionary triggers initialization; on later visits the entered values are kept.
                if (UcCustomPropertyVm.MainPropertyDic?.Count == 0)
                {
                    UcCustomPropertyVm.InitData(CustomDiagramType.Matrix, currentDiagramMatrix);
                }

                ChangRightContentControl(DiagramWizardStep.PropertyData);
            }
        }

        /// <summary>
        /// This is the single point that notifies the host of a step change.
        /// </summary>
        private void ChangRightContentControl(DiagramWizardStep wizardStep)
        {
            if (DiagramWizardStepChanged != null)
            {
                DiagramWizardStepChanged(wizardStep);
            }
        }

        /// <summary>
        /// 自定义图类型名称图标的图标发生改变事件处理
        /// </summary>
        private void UcCustomNameIcon1_ChangedImageEvent(string imgPath, bool isLowDPI)
        {
            try
            {
                (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService).TryAddImage(imgPath);
                Avalonia.Media.Imaging.Bitmap treeImageResource = SingleApp.Instance().ResourceManager.ImageService[imgPath].ToImage();

                if (treeImageResource != null)
                    ImageProvider.Instance().TreeImageList.Add(currentDiagramMatrix.Id, treeImageResource);
            }
            catch (Exception ex)
            {
                Console.WriteLine("UcCustomNameIcon1_ChangedImageEvent异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public bool BtnFinishSaveData()
        {
            bool result = false;
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysMessageBox.Show("名称为空！", "提示");
                NameIconIsChecked = true;
                return result;
            }
            // The ordinal comparison means that keeping the loaded caption unchanged skips the
            // duplicate search.
            if (UcNameIconVm.CustomName.Equals(defaultDiagramName) == false)
            {
                var items = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
                if (items != null)
                {
                    bool isExist = false;
                    foreach (var treeNodeItem in items)
                    {
                        // ReferenceEquals excludes the matrix being edited. For example, renaming
                        // "A" to "B" is rejected when another matrix in the current work has the
                        // Name or Caption "B".
                        if (treeNodeItem is DiagramMatrix matrixItem
                            && !ReferenceEquals(matrixItem, currentDiagramMatrix)
                            && (matrixItem.Name == UcNameIconVm.CustomName
                                || matrixItem.Caption == UcNameIconVm.CustomName))
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (isExist)
                    {
                        SysMessageBox.Show("自定义名称已存在，请修改！", "提示");
                        NameIconIsChecked = true;
                        return result;
                    }
                }
            }

            var matrixObject = currentDiagramMatrix;
            // Name is assigned only when it is empty, so it stays fixed after the first save,
            // while Caption always takes the entered name.
            if (string.IsNullOrEmpty(matrixObject.Name))
            {
                matrixObject.Name = UcNameIconVm.CustomName;
            }
            matrixObject.Caption = UcNameIconVm.CustomName;
            matrixObject.Abbreviation = UcNameIconVm.Abbreviation;
            matrixObject.Category = UcNameIconVm.Category;
            matrixObject.Icon = UcNameIconVm.LowerPicURL;
            matrixObject.SVGIcon = UcNameIconVm.HighPicURL;
            matrixObject.Stereotypes = UcUsedProjectsVm.Seletions;
            matrixObject.RequiredResources = UcUsedProjectsVm.SelectProjects;

            // This runs only after the property step has filled the dictionary; otherwise the
            // matrix keeps its existing property values. Values are read by fixed keys, and
            // bool.Parse accepts only the text "True" or "False" in any case. List values are
            // split on semicolons, so "Class;Block" becomes ["Class", "Block"].
            if (UcCustomPropertyVm.MainPropertyDic?.Count > 0)
            {
                matrixObject.TakeWholeModelAsScope = bool.Parse(UcCustomPropertyVm.MainPropertyDic["TakeWholeModelAsScope"].PropertyValue?.ToString());
                matrixObject.Direction = UcCustomPropertyVm.MainPropertyDic["Direction"].PropertyValue?.ToString();
                matrixObject.DependencyCriteria = UcCustomPropertyVm.MainPropertyDic["DependencyCriteria"].PropertyValue?.ToString().Split(';');
                matrixObject.ShowElement = UcCustomPropertyVm.MainPropertyDic["ShowElement"].PropertyValue?.ToString();
                matrixObject.ShowInnerDependencies = bool.Parse(UcCustomPropertyVm.MainPropertyDic["ShowInnerDependencies"].PropertyValue?.ToString());
                matrixObject.SuppressCriteriaArea = bool.Parse(UcCustomPropertyVm.MainPropertyDic["SuppressCriteriaArea"].PropertyValue?.ToString());
                matrixObject.IsReadOnly = bool.Parse(UcCustomPropertyVm.MainPropertyDic["IsReadOnly"].PropertyValue?.ToString());
                matrixObject.DescriptionArea = UcCustomPropertyVm.MainPropertyDic["DescriptionArea"].PropertyValue?.ToString();
                matrixObject.HideTypes = bool.Parse(UcCustomPropertyVm.MainPropertyDic["HideTypes"].PropertyValue?.ToString());
                matrixObject.HideScope = bool.Parse(UcCustomPropertyVm.MainPropertyDic["HideScope"].PropertyValue?.ToString());
                matrixObject.HideDependencyCriteria = bool.Parse(UcCustomPropertyVm.MainPropertyDic["HideDependencyCriteria"].PropertyValue?.ToString());
                matrixObject.ColumnTypesIncludeSubtypes = bool.Parse(UcCustomPropertyVm.MainPropertyDic["ColumnTypesIncludeSubtypes"].PropertyValue?.ToString());
                matrixObject.ColumnOwnerDisplayMode = UcCustomPropertyVm.MainPropertyDic["ColumnOwnerDisplayMode"].PropertyValue?.ToString();
                matrixObject.ColumnPropertyFilter = UcCustomPropertyVm.MainPropertyDic["ColumnPropertyFilter"].PropertyValue?.ToString();
                matrixObject.ColumnElementType = UcCustomPropertyVm.MainPropertyDic["ColumnElementType"].PropertyValue?.ToString().Split(';');

                matrixObject.RowTypesIncludeSubtypes = bool.Parse(UcCustomPropertyVm.MainPropertyDic["RowTypesIncludeSubtypes"].PropertyValue?.ToString());
                matrixObject.RowOwnerDisplayMode = UcCustomPropertyVm.MainPropertyDic["RowOwnerDisplayMode"].PropertyValue?.ToString();
                matrixObject.RowElementType = UcCustomPropertyVm.MainPropertyDic["RowElementType"].PropertyValue?.ToString().Split(';');
                matrixObject.RowPropertyFilter = UcCustomPropertyVm.MainPropertyDic["RowPropertyFilter"].PropertyValue?.ToString();
                matrixObject.RowSortingMode = UcCustomPropertyVm.MainPropertyDic["RowSortingMode"].PropertyValue?.ToString();
            }


            //写入.cmf文件
            string path = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, matrixObject.Caption + ".cmf");
            (SingleApp.Instance().ResourceManager.MetaDiagramService as MetaDiagramResourceService).WriteTo(
                matrixObject, path);
            //删除原来的文件
            if (!string.Equals(defaultDiagramName, matrixObject.Caption,
                OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                // The file was just written as Caption + ".cmf" in the diagram directory. This old
                // file is removed only after a rename, and the comparison ignores case except on
                // Linux. On a case-insensitive file system, "Matrix" and "matrix" name the same
                // file, so a case-only rename does not delete the file that was just written.
                string defaultPath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, defaultDiagramName + ".cmf");
                if (System.IO.File.Exists(defaultPath))
                {
                    System.IO.File.Delete(defaultPath);
                }
            }
            // The caller receives true only after the .cmf file has been written.
            return true;
        }
    }
}
