/*
 * Dialog window whose OK button closes it and returns the view model's SelectNodes as the result,
 * while Cancel closes it with no result.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class StereotypesMultiSelectionView : ReactiveWindow<StereotypeMultiSelectionViewModel>
{
    public StereotypesMultiSelectionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// this() runs InitializeComponent first, so the controls exist before ViewModel is assigned
    /// and InitData runs.
    /// </summary>
    public StereotypesMultiSelectionView(StereotypeMultiSelectionViewModel vm) : this()
    {
        ViewModel = vm;
        vm.InitData();
    }

    private void OK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // ViewModel is only set by the view-model constructor.
        Close(ViewModel!.SelectNodes);
    }
    private void Cancel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }

    private void Binding(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {

    }
}
