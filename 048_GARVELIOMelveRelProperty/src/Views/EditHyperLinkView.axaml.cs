/*
 * Dialog code-behind that binds an EditHyperLinkViewModel and has it load its data on
 * construction. On OK it asks the view model to save before closing with DialogResult.OK; Cancel
 * closes without saving.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views;

/// <summary>
/// 编辑超链接：文件、网址、模型三页，确定时保存当前页的链接并返回 OK。
/// </summary>
public partial class EditHyperLinkView : Window
{
    public EditHyperLinkView()
    {
        InitializeComponent();
    }

    public EditHyperLinkView(EditHyperLinkViewModel viewModel) : this()
    {
        DataContext = viewModel;
        viewModel.InitData();
    }

    private void Ok_Click(object? sender, RoutedEventArgs e)
    {
        (DataContext as EditHyperLinkViewModel)?.SaveRecord();
        Close(DialogResult.OK);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
