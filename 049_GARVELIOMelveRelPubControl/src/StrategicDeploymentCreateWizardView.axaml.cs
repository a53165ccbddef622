/*
 * Hosts a six-step wizard window for creating a strategic deployment, in which the view model owns
 * the step state and a view for each step. Back and Next buttons set a step's checked flag on the
 * view model according to the current step. The view model's step-changed event calls back into
 * the window, which places the matching step view inside Border_Content. Finishing asks the view
 * model to save and closes with OK only when the save succeeds; Cancel closes at once.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.PubControl
{
    /// <summary>
    /// 创建战略部署向导视图
    /// </summary>
    public partial class StrategicDeploymentCreateWizardView
        : ReactiveWindow<StrategicDeploymentCreateWizardViewModel>
    {

        /// <summary>
        /// Leaves ViewModel unset, so no step view is shown, the step buttons do nothing, and only
        /// Cancel closes the window.
        /// </summary>
        public StrategicDeploymentCreateWizardView()
        {
            this.InitializeComponent();
        }
        public StrategicDeploymentCreateWizardView(StrategicDeploymentCreateWizardViewModel vm)
        {
            this.InitializeComponent();
            ViewModel = vm;
            if(ViewModel != null)
            {
                // Removing the handler before adding it keeps at most one subscription from this
                // window, so a step change never swaps the content twice.
                ViewModel.DeployWizardStepChanged -= WizardStepChangedEvent;
                ViewModel.DeployWizardStepChanged += WizardStepChangedEvent;
                // The first step is selected only after the handler is attached, so any
                // step-changed event this raises can already fill Border_Content.
                vm.NameAndOwnerIsChecked = true;
            }
        }

        private void WizardStepChangedEvent(StrategicDeployWizardStep wizardStep)
        {
            Avalonia.Controls.UserControl? tempView = null;
            if(ViewModel != null)
            {
                // A step with no case here, or a null ViewModel, leaves tempView null, which
                // clears Border_Content.
                switch (wizardStep)
                {
                    case StrategicDeployWizardStep.NameAndOwner:
                        tempView = ViewModel.NameOwnerView;
                        break;
                    case StrategicDeployWizardStep.ActualStrategicPhase:
                        tempView = ViewModel.ActualStrategicPhaseView;
                        break;
                    case StrategicDeployWizardStep.StartDate:
                        tempView = ViewModel.StartDateView;
                        break;
                    case StrategicDeployWizardStep.EndDate:
                        tempView = ViewModel.EndDateView;
                        break;
                    case StrategicDeployWizardStep.SelectCapability:
                        tempView = ViewModel.SelectCapabilityView;
                        break;
                    case StrategicDeployWizardStep.ActualResponseResource:
                        tempView = ViewModel.ActualResponseResourceView;
                        break;

                    default:
                        break;
                }
            }
            Border_Content.Child = tempView;
        }

        #region 按钮点击事件
        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // currentStep is a string from "1" to "6", and each case checks the step one place
                // earlier: for example "4" (StartDate) checks StartDate's predecessor
                // ActualStrategicPhase. Step "1" re-checks NameAndOwner, so Back cannot move
                // before the first step; any other value does nothing.
                switch (ViewModel.currentStep)
                {
                    case "1":
                        ViewModel.NameAndOwnerIsChecked = true;
                        break;
                    case "2":
                        ViewModel.NameAndOwnerIsChecked = true;
                        break;
                    case "3":
                        ViewModel.ActualStrategicPhaseIsChecked = true;
                        break;
                    case "4":
                        ViewModel.StartDateIsChecked = true;
                        break;
                    case "5":
                        ViewModel.EndDateIsChecked = true;
                        break;
                    case "6":
                        ViewModel.SelectCapabilityIsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }
        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Each case checks the following step: for example "3" (ActualStrategicPhase)
                // checks EndDate. Step "6" re-checks ActualResponseResource, so Next cannot move
                // past the last step.
                switch (ViewModel.currentStep)
                {
                    case "1":
                        ViewModel.ActualStrategicPhaseIsChecked = true;
                        break;
                    case "2":
                        ViewModel.StartDateIsChecked = true;
                        break;
                    case "3":
                        ViewModel.EndDateIsChecked = true;
                        break;
                    case "4":
                        ViewModel.SelectCapabilityIsChecked = true;
                        break;
                    case "5":
                        ViewModel.ActualResponseResourceIsChecked = true;
                        break;
                    case "6":
                        ViewModel.ActualResponseResourceIsChecked = true;
                        break;
                    default:
                        break;
                }

            }
        }
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // When the save returns false the window stays open, so the user can correct the
                // input and press OK again.
                bool isSave = ViewModel.BtnFinishSaveData();
                if (isSave)
                {
                    Close(DialogResult.OK);
                }
            }
        }

        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            Close(DialogResult.Cancel);
        }
        #endregion
    }
}
