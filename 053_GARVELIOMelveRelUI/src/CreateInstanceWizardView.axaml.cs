/*
 * A dialog window for a multi-step create-instance wizard that shows the view model's current step
 * inside a border. The view model raises WizardStepChanged, and the handler swaps in the matching
 * user control. Back and Next only set a checked flag on the view model. OK closes the window only
 * after the view model's save succeeds, and Cancel closes it without saving.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.UI.CreateInstance.ViewModels;

namespace GARVELIO.MelveRel.UI;



public partial class CreateInstanceWizardView : ReactiveWindow<CreateInstanceWizardViewModel>
{
    public CreateInstanceWizardView()
    {
        InitializeComponent();
    }

    public CreateInstanceWizardView(CreateInstanceWizardViewModel vm)
    {
        InitializeComponent();
        this.ViewModel = vm;
        // Removing the handler before adding it keeps this window subscribed only once to the
        // event.
        vm.WizardStepChanged -= WizardStepChangedEvent;
        vm.WizardStepChanged += WizardStepChangedEvent;
        // This is set after subscribing, so a WizardStepChanged raised by the setter would already
        // reach the handler.
        vm.PartIsChecked = true;

    }

    private void WizardStepChangedEvent(CreateInstanceWizard wizardStep)
    {
        UserControl? newContent = null;
        
        if (this.ViewModel != null)
        {
            switch (wizardStep)
            {
                case CreateInstanceWizard.Parts:
                    newContent = this.ViewModel.UcSelectPart;
                    break;
                case CreateInstanceWizard.OwnerPackage:
                    newContent = this.ViewModel.SingleSelectionView;
                    break;
            }
        }
        // A step other than Parts or OwnerPackage, or a null ViewModel, leaves newContent null and
        // empties the border.
        this.Border_Content.Child = newContent;
    }

    private void Button_Click_Back(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // currentStep is compared as a string, so values other than "1" or "2" do nothing.
            switch (this.ViewModel.currentStep)
            {
                case "1":
                {
                    this.ViewModel.PartIsChecked = true;
                    break;
                }
                case "2":
                {
                    this.ViewModel.PartIsChecked = true;
                    break;
                }
            }
        }
    }

    private void Button_Click_Next(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            switch (this.ViewModel.currentStep)
            {
                case "1":
                {
                    this.ViewModel.SelectPackageIsChecked = true;
                    break;
                }
                case "2":
                {
                    this.ViewModel.SelectPackageIsChecked = true;
                    break;
                }
            }
        }
    }

    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // If BtnFinishSaveData returns false, the window stays open.
            if (this.ViewModel.BtnFinishSaveData())
            {
                this.Close(Ursa.Controls.DialogResult.OK);
            }
        }
    }

    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    { 
        this.Close(Ursa.Controls.DialogResult.Cancel);
    }
}
