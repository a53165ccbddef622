/*
 * Hosts a three-step wizard in a dialog window for creating a Gantt element. The view model raises
 * GanttWizardStepChanged, and the handler places that step's view from the view model into
 * Border_Content. Back and Next read the view model's currentStep string ("1" to "3") and set one
 * of its step flags. OK and Cancel close the window with a DialogResult.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Linq;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI;

/// <summary>
/// CreateNewGanttEleView.xaml 的交互逻辑
/// </summary>
public partial class CreateNewGanttEleView : ReactiveWindow<CreateNewGanttEleViewModel>
{
    public CreateNewGanttEleView()
    {
        this.InitializeComponent();
    }

    public CreateNewGanttEleView(CreateNewGanttEleViewModel vm)
    {
        this.InitializeComponent();
        this.ViewModel = vm;
        // 初始化事件
        if (this.ViewModel != null)
        {
            ViewModel.GanttWizardStepChanged -= WizardStepChangedEvent;
            ViewModel.GanttWizardStepChanged += WizardStepChangedEvent;
            // Set only after subscribing, so if setting this flag raises a step change, the
            // handler already receives it and can show the first step's view.
            vm.ActualStrategicPhaseIsChecked = true;
        }
    }

    /// <summary>
    /// 事件方法
    /// </summary>
    /// <param name="wizardStep"></param>
    private void WizardStepChangedEvent(GanttWizardStep wizardStep)
    {
        // Stays null for an unmatched step or a missing view model, so the assignment at the end
        // then empties Border_Content.
        UserControl ucContentVm = null!;

        if (ViewModel != null)
        {
            switch (wizardStep)
            {
                case GanttWizardStep.ActualStrategicPhasing:
                    ucContentVm = ViewModel.UcActualStrategicPhaseView;
                    break;
                case GanttWizardStep.StartDate:
                    ucContentVm = ViewModel.UcStartDateView;
                    break;
                case GanttWizardStep.EndDate:
                    ucContentVm = ViewModel.UcEndDateView;
                    break;
            }
        }

        Border_Content.Child = ucContentVm;
    }

    /// <summary>
    /// 返回事件
    /// </summary>
    /// <param name="sender"></param>
    private void Button_Click_Back(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Step "1" maps to its own flag, so Back on the first step stays there; "2" returns to
            // the first step and "3" to the start-date step.
            switch (ViewModel.currentStep)
            {
                case ("1"):
                    ViewModel.ActualStrategicPhaseIsChecked = true;
                    break;
                case ("2"):
                    ViewModel.ActualStrategicPhaseIsChecked = true;
                    break;
                case ("3"):
                    ViewModel.StartDateIsChecked = true;
                    break;
            }
        }
    }

    /// <summary>
    /// 下一步事件
    /// </summary>
    /// <param name="sender"></param>
    private void Button_Click_Next(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Next from "3" sets the end-date flag again, so the last step is the upper bound.
            switch (ViewModel.currentStep)
            {
                case ("1"):
                    ViewModel.StartDateIsChecked = true;
                    break;
                case ("2"):
                    ViewModel.EndDateIsChecked = true;
                    break;
                case ("3"):
                    ViewModel.EndDateIsChecked = true;
                    break;
            }
        }
    }

    /// <summary>
    /// OK 确定事件
    /// </summary>
    /// <param name="sender"></param>
    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        // If saving returns false, the window stays open and no dialog result is set.
        if (ViewModel != null && ViewModel.BtnFinishSaveData() == true)
        {
            this.Close(DialogResult.OK);
        }
    }

    /// <summary>
    /// Cancel 取消事件
    /// </summary>
    /// <param name="sender"></param>
    private void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        // Closes with Cancel whatever the current step or view model state.
        this.Close(DialogResult.Cancel);
    }
}
