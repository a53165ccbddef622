/*
 * Hosts the simulation container and hands its child tab container and toolbar view models to a
 * new view model before Init runs. It installs two script runtime hooks: one writes script output
 * to the console service on the UI thread, and one asks the user a yes/no question and blocks the
 * caller until the answer arrives.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Views;
using BelreVan.ScriptExcute;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ViewModels;
using Ursa.Controls;

namespace MelveRel.Sim.UI.Views;

public partial class SimulationContainerView : BaseChildView
{
    private readonly SimulationContainerViewModel _viewModel;

    public SimulationContainerView()
    {
        InitializeComponent();
        var vm = new SimulationContainerViewModel();
        vm.SimTabContainer = simTabbedContainer.DataContext as AppFrame.UI.UniDock.IDockContainer;
        vm.SimulationTool = SimulationTool.DataContext as UserControls.ViewModels.UcToolBarViewModel;
        vm.Init();
        DataContext = _viewModel = vm;
        //rtime of script
        CustomizeFunctions.Logger_Output = CustomizeFunctions_Logger_Output;
        CustomizeFunctions.ConditionalSelection = ConditionalSelection;
     


    }

    /// <summary>
    /// Returns true only when the user answers Yes; the message box continuation writes result,
    /// then cancels the token to signal that the answer is ready.
    /// </summary>
    private bool ConditionalSelection(string guard)
    {
        bool result = false;
        using (var cts = new CancellationTokenSource())
        {
            //if UI Thread Call CustomizeFunctions_Logger_Output() UI Hangup the Main Thread is wating the result response cause UI Hangup System is busy 
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => 
                {
                    CustomizeFunctions_Logger_Output(guard);
                    MessageBox.ShowAsync(guard, "提问", MessageBoxIcon.Question, MessageBoxButton.YesNo).ContinueWith(t =>
                    {
                        result = t.Result == MessageBoxResult.Yes;
                        cts.Cancel();
                    });
                }, DispatcherPriority.Default);
                // Runs a nested dispatcher loop until the token is cancelled, so the posted dialog
                // can be shown and answered while this call still waits on the UI thread.
                Dispatcher.UIThread.MainLoop(cts.Token);

            }
            else
            {
                Dispatcher.UIThread.InvokeAsync(() => 
                {
                   MessageBox.ShowAsync(guard, "提问", MessageBoxIcon.Question, MessageBoxButton.YesNo).ContinueWith(t =>
                    {
                        result = t.Result == MessageBoxResult.Yes;
                        cts.Cancel();
                    });
                });
                // Off the UI thread, the caller spins until the continuation cancels the token.
                while (!cts.IsCancellationRequested)
                {

                }

            }
        }
        return result;

    }

    private void CustomizeFunctions_Logger_Output(object obj)
    {
        // Calls from other threads are re-posted to the UI thread and run this same method there.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() =>
            {
                CustomizeFunctions_Logger_Output(obj);
            }, DispatcherPriority.Default);
            return;
        }

        // A dictionary is written one line per entry, so key "x" with value 3 gives "x=3", before
        // the whole object is written with a ">" prefix.
        if (obj is Dictionary<string,object> dic)
        {
            foreach (var item in dic)
            {
                SimoxController.Instance().ConsoleService?.WriteLine($"{item.Key}={item.Value}", MsgType.Info, true,"","");
            }

        }
        SimoxController.Instance().ConsoleService?.WriteLine($">{obj}", MsgType.Info, true,"","");
    }

    public override void InitUI()
    {
        
    }
}
