/*
 * Simulation window that builds its view model from the diagram control, the instance id and the
 * container view model. It then resizes itself on request while staying within the screen's
 * working area.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Diagnostics;
using Avalonia.Markup.Xaml;
using Avalonia.Rendering;
using System;
using System.Diagnostics.CodeAnalysis;

namespace MelveRel.Sim.UI.Views;

public partial class SimulationUi : Window
{
    public SimulationUIViewModel UiViewModel
    {
        get; set;
    }

    public SimulationUi()
    {
        InitializeComponent();
        this.AttachDevTools();
    }
    public void Init(DataItem dataItem,string instanceId,SimulationContainerViewModel simulationContainerView)
    {
        UiViewModel = new SimulationUIViewModel(Diagram,instanceId,this,simulationContainerView);
        
           // Assigned before Initialize so the callback is already in place if initialization asks
           // for a size.
           UiViewModel.ChangedSize = ChangeSize;
           DataContext = UiViewModel;
          
        UiViewModel.Initialize(dataItem);
    }

    private void ChangeSize(Size size)
    {
       
           var screen = this.Screens.ScreenFromVisual(this) ?? Screens.Primary;
           if (screen != null)
           {
               // The working area is in device pixels and is divided by Scaling to get window
               // units: 1920 at a scaling of 1.5 gives 1280, so a width request of 1500 becomes
               // 1280.
               var workingWidth = screen.WorkingArea.Width / screen.Scaling;
               var workingHeight = screen.WorkingArea.Height / screen.Scaling;
               Width = Math.Min(size.Width , workingWidth);
               Height = Math.Min(size.Height , workingHeight);
           }
           else
           {
               Width=size.Width;
               Height = size.Height;
           }
       
    }
}
