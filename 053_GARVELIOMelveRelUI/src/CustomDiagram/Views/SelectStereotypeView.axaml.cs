/*
 * Dialog window over a SelectStereotypeViewModel: OK closes it returning the model's Selections,
 * Cancel closes it with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class SelectStereotypeView : ReactiveWindow<SelectStereotypeViewModel>
{
    public SelectStereotypeView()
    {
        // Leaves ViewModel unset, so OK does nothing until one is assigned.
        this.InitializeComponent();
    }

    public SelectStereotypeView(SelectStereotypeViewModel vm)
    {
        this.InitializeComponent();
        ViewModel = vm;
    }

    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        // 关闭并返回选择结果
        if (ViewModel != null)
        {
            Close(ViewModel.Selections);
        }
    }

    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        // Closing without a value gives an awaiting ShowDialog caller its default result.
        Close();
    }
}
