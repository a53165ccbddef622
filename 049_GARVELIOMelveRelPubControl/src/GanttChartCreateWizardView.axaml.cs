/*
 * Avalonia dialog window for a three-step Gantt chart creation wizard. The view-model constructor
 * subscribes to the view model's GanttWizardStepChanged event, and each raised step swaps the
 * matching user control into Border_Content. Back and Next only set one of the view model's step
 * flags, chosen from its currentStep string. OK closes the window with DialogResult.OK only when
 * BtnFinishSaveData returns true. Loading the window asks the view model to fill its UI data.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.PubControl {
    public partial class GanttChartCreateWizardView : ReactiveWindow<GanttChartCreateWizardViewModel> {
        /// <summary>
        /// This constructor does not subscribe to GanttWizardStepChanged, so only the view-model
        /// constructor gets content switching.
        /// </summary>
        public GanttChartCreateWizardView() {
            InitializeComponent();
        }

        public GanttChartCreateWizardView(GanttChartCreateWizardViewModel vm) {
            InitializeComponent();
            ViewModel = vm;
            if (vm != null) {
                ViewModel.GanttWizardStepChanged -= WizardStepChangedEvent; //防止订阅两次
                ViewModel.GanttWizardStepChanged += WizardStepChangedEvent;

                // Set only after the handler is attached, so any step change this raises reaches
                // WizardStepChangedEvent.
                vm.NameOwnerIsChecked = true;
            }
        }
        /// <summary>
        /// Wizard的内容显示区切换方法
        /// </summary>
        /// <param name="wizardStep"></param>
        private void WizardStepChangedEvent(WizardStep wizardStep) {
            // An unlisted step or a null ViewModel leaves this null, which empties Border_Content.
            UserControl ucControlView = null;
            if (ViewModel != null)
                switch (wizardStep) {
                    case WizardStep.NameOwning:
                        ucControlView = ViewModel.UcNameOwnerView;
                        break;
                    case WizardStep.SelectPhases:
                        ucControlView = ViewModel.UcSelectPhasesView;
                        break;
                    case WizardStep.SetStyle:
                        ucControlView = ViewModel.UcGanttStyleView;
                        break;
                }
            Border_Content.Child = ucControlView;
        }
        #region 向导界面的按钮事件
        /// <summary>
        /// 点击返回按钮执行事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Back(object? sender, RoutedEventArgs e) {
            if (ViewModel != null) {
                // currentStep is compared as a string. Back from "2" selects the name step and
                // from "3" the phase step. From "1" it reselects the name step, and any other
                // value does nothing.
                switch (ViewModel.currentStep) {
                    case "1":
                        ViewModel.NameOwnerIsChecked = true;
                        break;
                    case "2":
                        ViewModel.NameOwnerIsChecked = true;
                        break;
                    case "3":
                        ViewModel.PhaseIsChecked = true;
                        break;
                }
            }
        }
        /// <summary>
        /// 点击下一步按钮执行事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Next(object? sender, RoutedEventArgs e) {
            if (ViewModel != null) {
                // Next from "1" selects phases and from "2" style. From "3" it reselects style, so
                // the last step stays put.
                switch (ViewModel.currentStep) {
                    case "1":
                        ViewModel.PhaseIsChecked = true;
                        break;
                    case "2":
                        ViewModel.StyleIsChecked = true;
                        break;
                    case "3":
                        ViewModel.StyleIsChecked = true;
                        break;
                }
            }
        }
        /// <summary>
        /// 点击完成按钮执行事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_OK(object? sender, RoutedEventArgs e) {
            // If saving returns false, the window stays open on the current step.
            if (ViewModel != null && ViewModel.BtnFinishSaveData()) {
                Close(Ursa.Controls.DialogResult.OK);
            }
        }
        /// <summary>
        /// 点击取消按钮执行事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Canel(object? sender, RoutedEventArgs e) {
            // Closes with Cancel without calling any save method on the view model.
            Close(Ursa.Controls.DialogResult.Cancel);
        }
        #endregion
        /// <summary>
        /// 当窗口加载入界面后执行事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardWindowLoaded(object? sender, RoutedEventArgs e) {
            if (ViewModel != null) {
                // Runs on Loaded rather than in the constructor, and is skipped when no ViewModel
                // is set.
                ViewModel.InitUIData();
            }
        }
    }
}
