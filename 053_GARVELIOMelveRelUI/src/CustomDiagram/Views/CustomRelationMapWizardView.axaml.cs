/*
 * Hosts a three-step wizard in a window whose content area shows whichever user control the view
 * model supplies for the current step. The view model raises a step-changed event, and the window
 * swaps the bordered content to match. The Back and Next buttons read the view model's string step
 * number and set one of its checked flags. OK closes only after the view model's save succeeds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;

using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;


namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class CustomRelationMapWizardView : ReactiveWindow<CustomRelationMapWizardViewModel>
{
    /// <summary>
    /// With this constructor no view model is set and no step handler is attached, so Back, Next
    /// and OK do nothing.
    /// </summary>
    public CustomRelationMapWizardView()
    {
        InitializeComponent();
    }

    public CustomRelationMapWizardView(CustomRelationMapWizardViewModel vm)
    {
        InitializeComponent();

        this.ViewModel = vm;
        if (vm != null)
        {
            // Removing before adding keeps a single subscription if this handler was already
            // attached to the event.
            this.ViewModel.DiagramWizardStepChanged -= WizardStepChangedEvent;
            this.ViewModel.DiagramWizardStepChanged += WizardStepChangedEvent;
            // This is set after subscribing, so any step event raised by this assignment reaches
            // the handler.
            vm.NameIconIsChecked = true;
        }

    }

    /// <summary>步骤改变</summary>
    private void WizardStepChangedEvent(DiagramWizardStep wizardStep)
    {
        UserControl _curUserControl = null;
        if (this.ViewModel != null)
        {
            switch (wizardStep)
            {
                case DiagramWizardStep.NameIcon:
                    _curUserControl = this.ViewModel.UcNameIconView;
                    break;
                case DiagramWizardStep.ProjectInfo:
                    _curUserControl = this.ViewModel.UcUsedProjectsView;
                    break;
                case DiagramWizardStep.PropertyData:
                    _curUserControl = this.ViewModel.UcPropertyView;
                    break;
                default:
                    break;
            }
        }
        // An unknown step or a null view model leaves this null, which empties the content area.
        Border_Content.Child = _curUserControl;
    }

    #region 窗体按钮
    /// <summary>返回按钮</summary>
    private void Button_Click_Back(object sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // Back from "2" selects name/icon and from "3" selects project; "1" reselects
            // name/icon, so the first step stays put.
            switch (this.ViewModel.currentStep)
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

    /// <summary>下一步按钮</summary>
    private void Button_Click_Next(object sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // Next from "1" selects project and from "2" selects property; "3" reselects property,
            // so the last step stays put.
            switch (this.ViewModel.currentStep)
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

    /// <summary>确定按钮</summary>
    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null)
        {
            // If the save returns false, the window stays open.
            if (this.ViewModel.BtnFinishSaveData() == true)
            {
                this.Close(DialogResult.OK);
            }
        }
    }

    /// <summary>取消按钮</summary>
    private void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        // Cancel closes the window without consulting the view model, even when none is set.
        this.Close(DialogResult.Cancel);
    }
    #endregion
}
