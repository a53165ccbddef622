/*
 * Avalonia ReactiveUI dialog window for picking items held by its view model; OK closes it and
 * hands back the view model's selected items as the dialog result, while Cancel closes it with no
 * result.
 */
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class PropertySelectionView : ReactiveWindow<PropertySelectionViewModel>
{
    public PropertySelectionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the XAML is loaded before the view model is
    /// attached and its data loaded.
    /// </summary>
    public PropertySelectionView(PropertySelectionViewModel vm) : this()
    {
        ViewModel = vm;
        vm.InitData();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // The argument passed to Close becomes the result awaited by whoever opened this window as
        // a dialog.
        Close(ViewModel.SelectedItems);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Binding(object sender, RoutedEventArgs e)
    {
        
    }
}
