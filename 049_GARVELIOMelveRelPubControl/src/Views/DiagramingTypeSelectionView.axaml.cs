/*
 * Dialog window for choosing diagram types, bound to a view model that loads its choices when the
 * window is built with one. Confirming closes the window with the selected results as one string,
 * and cancelling closes it without a result.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class DiagramingTypeSelectionView : ReactiveWindow<DiagramingTypeSelectionViewModel>
{

    public DiagramingTypeSelectionView()
    {
        InitializeComponent();
    }
    public DiagramingTypeSelectionView(DiagramingTypeSelectionViewModel vm) : this()
    {
        InitializeComponent();
        this.ViewModel = vm;
        // The view model is assigned before its data is loaded.
        vm.InitData();
    }
    #region OK_Click 确定
    /// <summary>
    ///  选择图表类型2024年6月10日09:17:25
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // Selections "A" and "B" become "A;B", while an empty selection gives an empty string
        // rather than no result.
        Close(string.Join(";", ViewModel.SelectedResult));
    }
    #endregion

    #region Cancel_Click 返回
    /// <summary>
    ///  选择图表类型2024年6月10日09:17:25
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Closes with no result, so the caller can tell a cancel apart from an empty confirmed
        // selection.
        Close();
    }
    #endregion
}
