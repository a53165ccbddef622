/*
 * Forwards a double-tap on the session grid to the view model, passing the session selected at
 * that moment.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UserControls.ViewModels;

namespace MelveRel.Sim.UserControls.Views;

/// <summary>
/// 仿真会话树：双击一行交给视图模型的 SelectionRowDoubleTapped
/// </summary>
public class UcSessionView : UserControl
{
    public UcSessionView()
    {
        AvaloniaXamlLoader.Load(this);
        this.FindControl<TreeDataGrid>("Grid")!.DoubleTapped += Grid_DoubleTapped;
    }

    private void Grid_DoubleTapped(object? sender, TappedEventArgs e)
    {
        // Nothing happens unless the context is a session view model and the selected row is a
        // session; an empty selection is ignored.
        if (DataContext is UcSessionViewModel vm && vm.Source?.RowSelection?.SelectedItem is SimulationSession session)
            vm.SelectionRowDoubleTapped(session);
    }
}
