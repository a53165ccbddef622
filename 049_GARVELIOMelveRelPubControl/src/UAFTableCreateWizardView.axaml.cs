/*
 * Hosts a three-step table-creation wizard whose content area shows the view model's view for the
 * current step. Back and Next set one of the view model's step flags from its currentStep string,
 * and the view model reports the new step through an event that swaps the displayed view. OK
 * closes only when the view model's finish check passes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.PubControl;

public partial class UAFTableCreateWizardView : ReactiveWindow<UAFTableCreateWizardViewModel>
{
    public UAFTableCreateWizardView()
    {
        InitializeComponent();
    }

    public UAFTableCreateWizardView(UAFTableCreateWizardViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
        if (ViewModel != null)
        {
            ViewModel.UAFTableCreateWizardStepChanged += WizardStepChangedEvent;
        }
        // This is set after the handler is attached, so any step change it raises reaches
        // WizardStepChangedEvent and fills the content area.
        vm.NameAndOwnerIsChecked = true;
    }

    private void WizardStepChangedEvent(UAFTableWizardStep wizardStep)
    {
        // An unlisted step or a missing view model leaves this null, which empties the content
        // area.
        UserControl userControl = null;

        if (ViewModel != null)
        {
            switch (wizardStep)
            {
                case UAFTableWizardStep.NameAndOwner:
                    userControl = ViewModel.NameAndOwnerView;
                    break;
                case UAFTableWizardStep.SelectResource:
                    userControl = ViewModel.SelectResourceView;
                    break;
                case UAFTableWizardStep.ActualStrategicPhase:
                    userControl = ViewModel.ActualStrategicPhaseView;
                    break;
            }
        }
       
        Border_Content.Child = userControl; 
    }

    private void Button_Click_Back(object? sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            switch (ViewModel.currentStep)
            {
                // Back from step 2 goes to step 1, and step 1 has no earlier step, so it stays
                // put.
                case "2":
                case "1":
                    ViewModel.NameAndOwnerIsChecked = true;
                    break;
                case "3":
                    ViewModel.SelectResourceIsChecked = true;
                    break;
            }
        }
    }

    private void Button_Click_Next(object? sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            switch (ViewModel.currentStep)
            {
                case "1":
                    ViewModel.SelectResourceIsChecked = true;
                    break;
                case "2":
                // Step 3 is the last step, so Next keeps it where it is.
                case "3":
                    ViewModel.ActualStrategicPhaseIsChecked = true;
                    break;
            }
        }
    }

    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        // If ButtonFinishClick returns false, the window stays open.
        if (ViewModel != null && ViewModel.ButtonFinishClick())
        {
            Close(DialogResult.OK);
        }
    }

    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
