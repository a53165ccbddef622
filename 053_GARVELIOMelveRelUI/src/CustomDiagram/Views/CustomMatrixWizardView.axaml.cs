/*
 * A dialog window for a three-step wizard (name and icon, used projects, custom properties) that
 * swaps the panel shown in Border_Content whenever the view model raises DiagramWizardStepChanged.
 * The Back and Next buttons move between steps by reading the view model's currentStep string and
 * setting one of its step check flags. OK saves through the view model and closes only if the save
 * succeeds, while Cancel closes at once.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class CustomMatrixWizardView : ReactiveWindow<CustomMatrixWizardViewModel>
    {
        /// <summary>
        /// Leaves ViewModel unset and subscribes to no step changes, so the content area stays as
        /// loaded until a view model is supplied some other way.
        /// </summary>
        public CustomMatrixWizardView()
        {
            this.InitializeComponent();
        }

        public CustomMatrixWizardView(CustomMatrixWizardViewModel vm)
        {
            InitializeComponent();

            ViewModel = vm;
            if (vm != null)
            {
                // Removing the handler before adding it keeps this window subscribed at most once.
                ViewModel.DiagramWizardStepChanged -= WizardStepChangedEvent;
                ViewModel.DiagramWizardStepChanged += WizardStepChangedEvent;
                // This is set after subscribing, so any step change it triggers reaches the
                // handler and shows the name/icon panel first.
                vm.NameIconIsChecked = true;
            }
        }
        /// <summary>
        /// 相应步骤改变的内容
        /// </summary>
        /// <param name="wizardStep"></param>
        private void WizardStepChangedEvent(DiagramWizardStep wizardStep)
        {
            // Stays null when there is no view model or the step is not one of the three known
            // cases.
            UserControl userControl = null;
            if (this.ViewModel != null)
            {
                switch (wizardStep)
                {
                    case DiagramWizardStep.NameIcon:
                        userControl = this.ViewModel.UcNameIconView;
                        break;
                    case DiagramWizardStep.ProjectInfo:
                        userControl = this.ViewModel.UcUsedProjectsView;
                        break;
                    case DiagramWizardStep.PropertyData:
                        userControl = this.ViewModel.UcPropertyView;
                        break;
                    default:
                        break;
                }
            }
            // Assigned even when null, which empties the content area rather than leaving the
            // previous panel.
            this.Border_Content.Child = userControl;

        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Back maps "1" and "2" to the name/icon step and "3" to the project step; for
                // example, on "3" it checks ProjectIsChecked.
                switch (this.ViewModel.currentStep)
                {
                    case "1":
                        this.ViewModel.NameIconIsChecked = true;
                        return;
                    case "2":
                        this.ViewModel.NameIconIsChecked = true;
                        return;
                    case "3":
                        this.ViewModel.ProjectIsChecked = true;
                        return;
                    default:
                        return;
                }
            }
        }
        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Next maps "1" to the project step and "2" to the property step; "3" re-selects
                // the property step, and any other value does nothing.
                switch (this.ViewModel.currentStep)
                {
                    case "1":
                        this.ViewModel.ProjectIsChecked = true;
                        return;
                    case "2":
                        this.ViewModel.CustomPropertyIsChecked = true;
                        return;
                    case "3":
                        this.ViewModel.CustomPropertyIsChecked = true;
                        return;
                }
            }
        }

        /// <summary>
        /// OK按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // If saving returns false, the window stays open.
                if (ViewModel.BtnFinishSaveData())
                    this.Close(DialogResult.OK);
            }
        }
        /// <summary>
        /// Cancel按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            // Closes with Cancel without calling the view model's save.
            this.Close(DialogResult.Cancel);
        }
    }
}
