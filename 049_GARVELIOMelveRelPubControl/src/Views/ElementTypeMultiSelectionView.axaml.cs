/*
 * Dialog window that closes with the view model's SelectEleTypes as its result on OK, or with no
 * result on Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class ElementTypeMultiSelectionView : ReactiveWindow<ElementTypeMultiSelectionViewModel>
{
    public ElementTypeMultiSelectionView()
    {
        InitializeComponent();
    }

    public ElementTypeMultiSelectionView(ElementTypeMultiSelectionViewModel vm)
        :this()
    {
        ViewModel = vm;
        // Only this constructor sets ViewModel and calls InitData; the parameterless one leaves
        // both undone.
        vm.InitData();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // The value passed to Close becomes the result of the awaiting ShowDialog call.
        Close(ViewModel.SelectEleTypes);
    }
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    private void Binding(object sender, RoutedEventArgs e)
    {
    }



}
