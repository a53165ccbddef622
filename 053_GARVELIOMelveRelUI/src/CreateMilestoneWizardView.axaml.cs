/*
 * Runs a two-step wizard window for creating a milestone through its view model. The constructor
 * that takes a view model subscribes to WizardStepChanged, and the handler puts the step's user
 * control into Border_Content. Back and Next read currentStep and set a checked flag. OK closes
 * with DialogResult.OK only if BtnFinishSaveData returns true, and Cancel always closes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;

namespace GARVELIO.MelveRel.UI;

public partial class CreateMilestoneWizardView : ReactiveWindow<CreateMilestoneWizardViewModel>
{
    /// <summary>
    /// ViewModel stays unset here, so no step event is subscribed and Back, Next and OK do nothing.
    /// </summary>
    public CreateMilestoneWizardView()
    {
        InitializeComponent();
    }

    public CreateMilestoneWizardView(CreateMilestoneWizardViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
        if (null != ViewModel)
        {
            // Removing the handler before adding it keeps it from being attached twice.
            ViewModel.WizardStepChanged -= WizardStepChangedEvent;
            ViewModel.WizardStepChanged += WizardStepChangedEvent;
            // This is set after subscribing, so any step change it raises reaches the handler.
            vm.MilestoneNameIsChecked = true;
        }
    }

    private void WizardStepChangedEvent(MilestoneWizardStep wizardStep)
    {
        UserControl ucView = null;
        if (null != ViewModel)
        {
            switch (wizardStep)
            {
                case MilestoneWizardStep.MilestoneName:
                    ucView = ViewModel.UcStep1View; 
                    break;
                case MilestoneWizardStep.SelectPhases:
                    ucView = ViewModel.UcStep2View; 
                    break;
            }
        }
        
        // A null view model or an unmatched step leaves ucView null, which clears the content.
        Border_Content.Child = ucView;
    }

    private void Button_Click_Back(object sender, RoutedEventArgs e)
    {
        if (null != ViewModel)
        {
            string currentStep = ViewModel.currentStep;
            switch (currentStep)
            {
                // Steps "1" and "2" set the same flag, and any other value does nothing.
                case "1" :
                    ViewModel.MilestoneNameIsChecked = true;
                    break;
                case "2":
                    ViewModel.MilestoneNameIsChecked = true;
                    break;
            }
        }
    }

    private void Button_Click_Next(object sender, RoutedEventArgs e)
    {
        if (null != ViewModel)
        {
            string currentStep = ViewModel.currentStep;
            switch (currentStep)
            {
                case "1" :
                    ViewModel.SelectPhasesIsChecked = true;
                    break;
                case "2":
                    ViewModel.SelectPhasesIsChecked = true;
                    break;
            }
        }
    }
    
    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        // If the save returns false, the window stays open.
        if(ViewModel is {} && ViewModel.BtnFinishSaveData())
        {
            Close(DialogResult.OK);
        }
    }

    private void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
