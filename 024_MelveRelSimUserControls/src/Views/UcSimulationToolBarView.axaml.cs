/*
 * Loads the toolbar's XAML, caches its two images and speed slider, and forwards each slider value
 * change to the bound toolbar view model's speed command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;

namespace MelveRel.Sim.UserControls.Views;

public class UcSimulationToolBarView : UserControl
{
    internal global::Avalonia.Controls.Image ImgStar;
    internal global::Avalonia.Controls.Image ImgEnd;
    internal global::Avalonia.Controls.Slider SliderSpeed;

    public UcSimulationToolBarView()
    {
        InitializeComponent();
    }
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        var nameScope = this.FindNameScope();
        ImgStar = nameScope?.Find<global::Avalonia.Controls.Image>("ImgStar");
        ImgEnd = nameScope?.Find<global::Avalonia.Controls.Image>("ImgEnd");
        SliderSpeed = nameScope?.Find<global::Avalonia.Controls.Slider>("SliderSpeed");
    }
    private void RangeBase_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        // Changes made before a matching view model is bound are dropped.
        if(DataContext is not ViewModels.UcToolBarViewModel vm)
            return;
        vm.SpeedChangedCommand.Execute(e.NewValue).Subscribe();
    }
}
