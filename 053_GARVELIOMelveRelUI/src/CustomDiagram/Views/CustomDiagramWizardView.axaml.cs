/*
 * Runs a five-step wizard window that shows one step view at a time inside Border_Content. The
 * Back and Next buttons only set a step flag on the view model. Content changes only when the view
 * model raises DiagramWizardStepChanged, which this window handles by swapping in the matching
 * user control. OK saves through the view model and closes with DialogResult.OK only when saving
 * succeeds, while Cancel closes without saving.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class CustomDiagramWizardView : ReactiveWindow<CustomDiagramWizardViewModel>
    {
        public CustomDiagramWizardView()
        {
            // With this constructor no view model is attached, so no step handler is subscribed
            // and every button except Cancel does nothing.
            InitializeComponent();
        }

        public CustomDiagramWizardView(CustomDiagramWizardViewModel vm)
        {
            this.InitializeComponent();

            this.ViewModel = vm;

            if (ViewModel is not null)
            {
                // Removing before adding keeps this handler subscribed at most once on this view
                // model.
                ViewModel.DiagramWizardStepChanged -= WizardStepChangedEvent;
                ViewModel.DiagramWizardStepChanged += WizardStepChangedEvent;
                // Set after subscribing, so any step-changed event this setter raises reaches the
                // handler and shows the first step.
                vm.NameIconIsChecked = true;
            }
        }

        /// <summary>
        /// Maps the step to a control the view model already holds, so each step view is reused
        /// rather than rebuilt.
        /// </summary>
        private void WizardStepChangedEvent(DiagramWizardStep wizardStep)
        {
            UserControl currentUserControl = null;

            if (ViewModel is not null)
            {
                switch (wizardStep)
                {
                    case DiagramWizardStep.NameIcon:
                        currentUserControl = ViewModel.UcNameIconView;
                        break;
                    case DiagramWizardStep.ProjectInfo:
                        currentUserControl = ViewModel.UcUsedProjectsView;
                        break;
                    case DiagramWizardStep.ToolBars:
                        currentUserControl = ViewModel.UcToolBarsView;
                        break;
                    case DiagramWizardStep.BarButton:
                        currentUserControl = ViewModel.UcToolBarButtonsView;
                        break;
                    case DiagramWizardStep.SmartInfo:
                        currentUserControl = ViewModel.UcSmartView;
                        break;
                }
            }

            // A null view model or an unmatched step leaves currentUserControl null, which clears
            // the border.
            Border_Content.Child = currentUserControl;
        }

        private void Button_Click_Back(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (ViewModel is not null)
            {
                // currentStep is a string from "1" to "5". Back checks the previous step's flag,
                // for example "3" checks ProjectIsChecked, step 2. Step "1" stays on NameIcon, and
                // any other value is ignored.
                switch (ViewModel.currentStep)
                {
                    case "1":
                        ViewModel.NameIconIsChecked = true;
                        break;
                    case "2":
                        ViewModel.NameIconIsChecked = true;
                        break;
                    case "3":
                        ViewModel.ProjectIsChecked = true;
                        break;
                    case "4":
                        ViewModel.ToolBarsIsChecked = true;
                        break;
                    case "5":
                        ViewModel.BarButtonIsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void Button_Click_Next(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (ViewModel is not null)
            {
                // Next checks the following step's flag, for example "1" checks ProjectIsChecked.
                // Steps "4" and "5" both check SmartIsChecked, so the last step stays put.
                switch (ViewModel.currentStep)
                {
                    case "1":
                        ViewModel.ProjectIsChecked = true;
                        break;
                    case "2":
                        ViewModel.ToolBarsIsChecked = true;
                        break;
                    case "3":
                        ViewModel.BarButtonIsChecked = true;
                        break;
                    case "4":
                        ViewModel.SmartIsChecked = true;
                        break;
                    case "5":
                        ViewModel.SmartIsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void Button_Click_OK(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (ViewModel is not null)
            {
                bool result = ViewModel.BtnFinishSaveData();
                // When saving returns false the window stays open.
                if (result)
                {
                    Close(DialogResult.OK);
                }
            }
        }

        private void Button_Click_Canel(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }
    }
}
