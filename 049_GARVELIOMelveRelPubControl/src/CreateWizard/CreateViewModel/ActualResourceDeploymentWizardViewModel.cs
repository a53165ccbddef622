/*
 * Drives a three-step wizard that picks resources in a multi-selection view, then a deploy date,
 * then an out-of-use date. The constructor builds each step's view model and view once, and the
 * host shows whichever view the step-changed callback names. ChangedUIText chooses the actual or
 * typical wording and schema filter, then opens step one. It must run before any step box is
 * checked, because the title lookup reads TitleDescriptionDic, which starts empty. The three
 * IsChecked properties act as a radio group, and ButtonFinishClick copies the chosen ids and dates
 * out for the caller.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.Controls.TreeMap;
using Avalonia.Input;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    public class ActualResourceDeploymentWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Called with the step that has just become active so the host can swap the right-hand
        /// content; it fires every time a step box is set to true, even when it already was true.
        /// </summary>
        public Action<ActualResourceWizardStep> ActualResourceWizardStepChanged;
        /// <summary>
        /// Stays null until ButtonFinishClick copies the multi-selection's ids into it;
        /// SelectDataIds only exposes it and has no setter.
        /// </summary>
        private List<string> _SelectDataIds;
        public List<string> SelectDataIds
        {
            get 
            {
                return _SelectDataIds;
            }
        }

        /// <summary>
        /// Set together with SelectEndDateId, and only by ButtonFinishClick, from the deploy-date
        /// and out-of-use-date pickers.
        /// </summary>
        public string SelectStartDateId;
        public string SelectEndDateId;

        /// <summary>
        /// The view model is kept private while its view is public for the host to place; the two
        /// date steps below follow the same pairing.
        /// </summary>
        private MultiSelectionViewModel ActualResourceViewModel;
        public MultiSelectionView ActualResourceView;

        private SelectDateTimeViewModel DeployDateViewModel;
        public SelectDateTimeView DeployDateView;

        private SelectDateTimeViewModel NotUsedDateViewModel;
        public SelectDateTimeView NotUsedDateView;

        public ActualResourceDeploymentWizardViewModel()
        {
            InitUserControl(); 
        }

        #region 界面控件

        private string _FormTitle;
        private bool _ActualResourceIsChecked;
        private bool _DeployDateIsChecked;
        private bool _NotUsedDateIsChecked;
        private bool _BtnBackIsEnabled;
        private bool _BtnNextIsEnabled;
        public string FormTitle
        {
            get { return _FormTitle; }
            set { this.RaiseAndSetIfChanged(ref _FormTitle, value); }
        }

        private string _Step1Content = "选择实际资源";
        public string Step1Content
        {
            get { return _Step1Content; }
            set { this.RaiseAndSetIfChanged(ref _Step1Content, value); }
        }

        private string _Step2Content = "指定部署日期";
        public string Step2Content
        {
            get { return _Step2Content; }
            set { this.RaiseAndSetIfChanged(ref _Step2Content, value); }
        }

        private string _Step3Content = "指定停用日期";
        public string Step3Content
        {
            get { return _Step3Content; }
            set { this.RaiseAndSetIfChanged(ref _Step3Content, value); }
        }

        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        public bool ActualResourceIsChecked
        {
            get { return _ActualResourceIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ActualResourceIsChecked, value);
                // The step handler runs on every assignment, outside RaiseAndSetIfChanged's
                // changed-value check, so assigning true again repeats the step switch and raises
                // the callback again.
                ActualResourceCheckedChanged(value);
            }
        }

        public bool DeployDateIsChecked
        {
            get { return _DeployDateIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _DeployDateIsChecked, value);
                DeployDateCheckedChanged(value);
            }
        }

        public bool NotUsedDateIsChecked
        {
            get { return _NotUsedDateIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _NotUsedDateIsChecked, value);
                NotUsedDateCheckedChanged(value);
            }
        }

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

        #region 私有属性
        /// <summary>
        /// Starts empty and is replaced by one of the two tables below in ChangedUIText; each table
        /// maps a step key to a two-item list, where index 0 is the title and index 1 is the
        /// description.
        /// </summary>
        private Dictionary<string, List<string>> TitleDescriptionDic = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> ActualTitleDescriptionDic = new Dictionary<string, List<string>>()
        {
            {
                "SelectResource",
                new List<string> {"选择实际资源", "选择工程中的实际资源数据，可多选添加至右侧列表。" }
            },
            {
                "StartDate",
                new List<string> {"指定部署日期", "指定给选择资源部署日期。" }
            },
            {
                "EndDate",
                new List<string> {"指定停用日期","指定选择资源不再使用日期。" }
            },
        };

        private Dictionary<string, List<string>> TypicalTitleDescriptionDic = new Dictionary<string, List<string>>()
        {
            {
                "SelectResource",
                new List<string> {"选择资源", "选择工程中的资源数据，可多选添加至右侧列表。" }
            },
            {
                "StartDate",
                new List<string> {"指定服务日期", "指定给选择资源开始服务日期。" }
            },
            {
                "EndDate",
                new List<string> {"指定停用日期","指定选择资源不再使用日期。" }
            },
        };

        /// <summary>
        /// Schema filter for actual-resource mode: every entry of TypicalResourceSchemas plus the
        /// six Actual* schemas and FieldedCapability, 22 entries in all.
        /// </summary>
        private List<string> ActualResourceSchemas = new List<string>()
        {
            "ResourceMitigation".ToSchemaId(),
            "SecurityEnclave".ToSchemaId(),
            "CapabilityConfiguration".ToSchemaId(),
            "Technology".ToSchemaId(),
            "Software".ToSchemaId(),
            "ResourceArtifact".ToSchemaId(),
            "NaturalResource".ToSchemaId(),
            "System".ToSchemaId(),
            "ResourceArchitecture".ToSchemaId(),
            "Project".ToSchemaId(),
            "ActualProject".ToSchemaId(),
            "Organization".ToSchemaId(),
            "Post".ToSchemaId(),
            "Responsibility".ToSchemaId(),
            "Person".ToSchemaId(),
            "KnownResource".ToSchemaId(),
            "ActualPerson".ToSchemaId(),
            "ActualPost".ToSchemaId(),
            "ActualOrganization".ToSchemaId(),
            "ActualResponsibility".ToSchemaId(),
            "ActualResource".ToSchemaId(),
            "FieldedCapability".ToSchemaId(),
        };
        /// <summary>
        /// Schema filter for typical mode, a 15-entry subset of the actual-resource list above.
        /// </summary>
        private List<string> TypicalResourceSchemas = new List<string>()
        {
            "ResourceMitigation".ToSchemaId(),
            "SecurityEnclave".ToSchemaId(),
            "CapabilityConfiguration".ToSchemaId(),
            "Technology".ToSchemaId(),
            "Software".ToSchemaId(),
            "ResourceArtifact".ToSchemaId(),
            "NaturalResource".ToSchemaId(),
            "System".ToSchemaId(),
            "ResourceArchitecture".ToSchemaId(),
            "Project".ToSchemaId(),
            "Organization".ToSchemaId(),
            "Post".ToSchemaId(),
            "Responsibility".ToSchemaId(),
            "Person".ToSchemaId(),
            "KnownResource".ToSchemaId(),
        };
        #endregion

        /// <summary>
        /// Creates each step's view model and binds it as the DataContext of a new view, so all
        /// three views exist from construction on; the resource list loads immediately, and both
        /// date pickers start from a null value and an empty string.
        /// </summary>
        private void InitUserControl()
        {
            ActualResourceViewModel = new MultiSelectionViewModel();
            ActualResourceViewModel.LoadData();
            ActualResourceView = new MultiSelectionView
            {
                DataContext = ActualResourceViewModel
            };

            DeployDateViewModel = new SelectDateTimeViewModel();
            DeployDateViewModel.InitControlData(null, "");
            DeployDateView = new SelectDateTimeView
            {
                DataContext = DeployDateViewModel
            };

            NotUsedDateViewModel = new SelectDateTimeViewModel();
            NotUsedDateViewModel.InitControlData(null,"");
            NotUsedDateView = new SelectDateTimeView
            {
                DataContext = NotUsedDateViewModel
            };
        }

        /// <summary>
        /// 更改界面文字
        /// </summary>
        /// <param name="isActual">true实际资源，false典型资源</param>
        public void ChangedUIText(bool isActual)
        {
            // Both branches set the same four texts, the schema filter and the title table; only
            // the wording and the schema list differ.
            if (isActual)
            {
                FormTitle = "实际资源部署向导";
                Step1Content = "选择实际资源";
                Step2Content = "指定部署日期";
                Step3Content = "指定停用日期";
                // The field itself is assigned, not a copy, so the multi-selection view model
                // shares this list instance.
                ActualResourceViewModel.FilterSchemaIds = ActualResourceSchemas;
                TitleDescriptionDic = ActualTitleDescriptionDic;
            }
            else
            {
                FormTitle = "典型资源部署向导";
                Step1Content = "选择资源";
                Step2Content = "指定服务日期";
                Step3Content = "指定停用日期";
                ActualResourceViewModel.FilterSchemaIds = TypicalResourceSchemas;
                TitleDescriptionDic = TypicalTitleDescriptionDic;
            }
            // Entering step one comes last, after the title table is chosen, so its handler reads
            // the matching title and description; it also clears the other two steps.
            ActualResourceIsChecked = true;
        }

        #region 向导页切换
        /// <summary>
        /// Holds "1", "2" or "3" for the open step once a step has been entered, and the empty
        /// string before that.
        /// </summary>
        public string currentStep = string.Empty;

        /// <summary>
        /// Only a true value does anything; the false assignments made by the other handlers fall
        /// through here, which keeps the mutual clearing from recursing.
        /// </summary>
        private void ActualResourceCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "1";
                DeployDateIsChecked = false;
                NotUsedDateIsChecked = false;
                BtnBackIsEnabled = false;
                BtnNextIsEnabled = true;
                // Throws KeyNotFoundException if ChangedUIText has not yet filled
                // TitleDescriptionDic.
                TitleViewModel.Title = TitleDescriptionDic["SelectResource"][0];
                TitleViewModel.Description = TitleDescriptionDic["SelectResource"][1];
                ChangRightContentControl(ActualResourceWizardStep.ActualResource);
            }
        }

        /// <summary>
        /// Middle step: both navigation buttons are enabled, and the first and last steps are
        /// cleared.
        /// </summary>
        private void DeployDateCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "2";
                ActualResourceIsChecked = false;
                NotUsedDateIsChecked = false;
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                TitleViewModel.Title = TitleDescriptionDic["StartDate"][0];
                TitleViewModel.Description = TitleDescriptionDic["StartDate"][1];
                ChangRightContentControl(ActualResourceWizardStep.DeployDate);
            }
        }

        /// <summary>
        /// Last step: Next is disabled, so Back is the only way to move from here.
        /// </summary>
        private void NotUsedDateCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "3";
                ActualResourceIsChecked = false;
                DeployDateIsChecked = false;
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = false;
                TitleViewModel.Title = TitleDescriptionDic["EndDate"][0];
                TitleViewModel.Description = TitleDescriptionDic["EndDate"][1];
                ChangRightContentControl(ActualResourceWizardStep.NotUsedDate);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached to the callback.
        /// </summary>
        private void ChangRightContentControl(ActualResourceWizardStep wizardStep)
        {
            ActualResourceWizardStepChanged?.Invoke(wizardStep);
        }


        /// <summary>
        /// 向导确定按钮
        /// </summary>
        public bool ButtonFinishClick()
        {
            // Reads the selections as they stand at the moment of the call, so later changes in
            // the step views do not reach these fields; the method returns true in every case.
            _SelectDataIds = ActualResourceViewModel.SelectedDataIds;
            SelectStartDateId = DeployDateViewModel.DateTimeDataId;
            SelectEndDateId = NotUsedDateViewModel.DateTimeDataId;
            return true;
        }
        #endregion
    }
}
