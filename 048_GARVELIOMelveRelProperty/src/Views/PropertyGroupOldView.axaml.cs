/*
 * Avalonia window that, on activation, takes its title from the view model's MainData value and
 * has the view model set up its UI; a button handler closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Property.ViewModels;
using System.Reactive.Disposables;
using ReactiveUI;
using Avalonia.Layout;
using Ursa.Controls;

namespace GARVELIO.MelveRel.Property.Views;

public partial class PropertyGroupOldView : ReactiveWindow<PropertyGroupOldViewModel>
{
    public PropertyGroupOldView()
    {
        InitializeComponent();

        this.WhenActivated( dispose =>
        {
            // A null MainData gives a null Title.
            Title = ViewModel.MainData?.Value;
            ViewModel.InitUI();

        });
    }

    private void BtnClose_Click(object? sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
