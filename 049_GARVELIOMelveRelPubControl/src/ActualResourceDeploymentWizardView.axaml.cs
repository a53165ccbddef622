/*
 * An Avalonia dialog window that leads the user through three wizard steps and shows the current
 * step's view inside Border_Content. Back and Next set one step's IsChecked flag on the view
 * model. WizardStepChangedEvent, subscribed to the view model's step event, puts the matching view
 * into the border. OK closes the window only when ButtonFinishClick agrees, and Cancel always
 * closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.PubControl;

public partial class ActualResourceDeploymentWizardView : ReactiveWindow<ActualResourceDeploymentWizardViewModel>
{
    public ActualResourceDeploymentWizardView()
    {
        InitializeComponent(); //初始化XAML中定义元素
    }
    public ActualResourceDeploymentWizardView(ActualResourceDeploymentWizardViewModel vm)
    {
        InitializeComponent(); //初始化XAML中定义元素
        ViewModel = vm;
        if (ViewModel != null) 
        { 
            // Subscribing before the flag is set on the next line lets a step change raised by
            // that assignment reach the handler.
            ViewModel.ActualResourceWizardStepChanged +=WizardStepChangedEvent;
            vm.ActualResourceIsChecked = true;
        }
    }

    private void WizardStepChangedEvent(ActualResourceWizardStep wizardStep)
    {
        // An unmatched step or a null ViewModel leaves the border empty.
        UserControl displayContent = null;
        if (ViewModel != null)
        {
            switch (wizardStep)
            {
                case ActualResourceWizardStep.ActualResource:
                    displayContent = ViewModel.ActualResourceView;
                    break;
                case ActualResourceWizardStep.DeployDate:
                    displayContent = ViewModel.DeployDateView;
                    break;
                case ActualResourceWizardStep.NotUsedDate:
                    displayContent = ViewModel.NotUsedDateView;
                    break;
            }
        }
        Border_Content.Child = displayContent;
    }

    //返回按钮执行的方法
    void Button_Click_Back(object? sender, RoutedEventArgs e)
    {
        if (ViewModel == null) return;
        // currentStep is a string from "1" to "3". Back from "1" stays on the first step, and back
        // from "3" goes to DeployDate.
        switch (ViewModel.currentStep)
        {
            case "1":
            case "2" :
                ViewModel.ActualResourceIsChecked = true;
                break;
            case "3":
                ViewModel.DeployDateIsChecked = true;
                break;
        }
    }

    //下一步
    void Button_Click_Next(object? sender, RoutedEventArgs e)
    {
        if (ViewModel == null) return;
        // Next from "3" reselects NotUsedDate, so the last step stays put.
        switch (ViewModel.currentStep)
        {
            case "1":
                ViewModel.DeployDateIsChecked = true;
                break;
            case "2":
            case "3":
                ViewModel.NotUsedDateIsChecked = true;
                break;
        }
    }

    //确定命令
    void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        // If ButtonFinishClick returns false, the window stays open.
        if (ViewModel != null && ViewModel.ButtonFinishClick())
        {
            Close(Ursa.Controls.DialogResult.OK); //表示主动关闭，返回一个逻辑表示
        }
    }
    //取消命令
    void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        // Closes without asking the view model.
        Close(Ursa.Controls.DialogResult.Cancel); //表示主动关闭，返回一个逻辑表示
    }

}
