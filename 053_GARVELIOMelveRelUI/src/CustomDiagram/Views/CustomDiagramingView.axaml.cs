/*
 * Code-behind for a window bound to CustomDiagramingViewModel. The add button asks the view model
 * for a context menu and opens it at the clicked control, and the close button closes the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

/// <summary>
/// 自定义图表窗口 (written from CustomDiagramingViewModel's members; the first commit ships no view).
/// </summary>
public partial class CustomDiagramingView : ReactiveWindow<CustomDiagramingViewModel>
{
    public CustomDiagramingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameterless constructor leaves ViewModel null, so the add handler does nothing until a
    /// view model is assigned.
    /// </summary>
    public CustomDiagramingView(CustomDiagramingViewModel vm)
    {
        InitializeComponent();
        this.ViewModel = vm;
        this.DataContext = vm;
    }

    private void Button_Click_Add(object sender, RoutedEventArgs e)
    {
        // The menu is anchored to the sender, so the sender must be a Control.
        if (ViewModel != null && sender is Control button)
        {
            ViewModel.CreateMenuForClickAddButton().Open(button);
        }
    }

    private void Button_Click_Close(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
