/*
 * Hosts a three-step wizard in a window and swaps the visible step in response to the view model.
 * The view model raises DiagramWizardStepChanged, and the handler puts the matching user control
 * from the view model into Border_Content. The Back and Next buttons do not change the content
 * directly. They read the view model's currentStep string and set one of its step flags. OK saves
 * through the view model and closes only on success. Cancel always closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class CustomTableWizardView : ReactiveWindow<CustomTableWizardViewModel>
{

    public CustomTableWizardView()
    {
        InitializeComponent();
    }

    public CustomTableWizardView(CustomTableWizardViewModel vm)
    {
        InitializeComponent();
        this.ViewModel = vm;
        if (vm != null)
        {
            // Detaching before attaching keeps the handler subscribed only once.
            ViewModel.DiagramWizardStepChanged -= WizardStepChangedEvent;
            ViewModel.DiagramWizardStepChanged += WizardStepChangedEvent;
            // This is set after the handler is attached, so any step change it causes already
            // reaches the window.
            vm.NameIconIsChecked = true;
        }
    }

    void WizardStepChangedEvent(DiagramWizardStep wizardStep)
    {
        // A null ViewModel or an unlisted step leaves this null, which empties the border.
        UserControl Ctrl = null;
        if (this.ViewModel != null)
        {
            switch (wizardStep)
            {
                case DiagramWizardStep.NameIcon:
                    Ctrl = ViewModel.UcNameIconView;
                    break;
                case DiagramWizardStep.ProjectInfo:
                    Ctrl = ViewModel.UcUsedProjectsView;
                    break;
                case DiagramWizardStep.PropertyData:
                    Ctrl = ViewModel.UcPropertyView;
                    break;
                default:
                    break;
            }
        }
        this.Border_Content.Child = Ctrl;
    }

    private void Button_Click_Back(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // Only "1", "2" and "3" are handled. Back from "2" selects NameIcon, and so does Back
            // from "1", which keeps the first step.
            string cStep = this.ViewModel.currentStep;
            switch (cStep)
            {
                case "1":
                    this.ViewModel.NameIconIsChecked = true;
                    break;
                case "2":
                    this.ViewModel.NameIconIsChecked = true;
                    break;
                case "3":
                    this.ViewModel.ProjectIsChecked = true;
                    break;
                default:
                    break;
            }
        }
    }

    private void Button_Click_Next(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // Next from "3" re-selects CustomProperty, so the last step stays put.
            string cStep = this.ViewModel.currentStep;
            switch (cStep)
            {
                case "1":
                    this.ViewModel.ProjectIsChecked = true;
                    break;
                case "2":
                    this.ViewModel.CustomPropertyIsChecked = true;
                    break;
                case "3":
                    this.ViewModel.CustomPropertyIsChecked = true;
                    break;
                default:
                    break;
            }
        }
    }

    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            var rsl = this.ViewModel.BtnFinishSaveData();
            // On false the window stays open, so the user can correct the data.
            if (rsl)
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
