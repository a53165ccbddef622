/*
 * Dialog code-behind for choosing which UML properties are used. Each checkbox click writes 1 or 0
 * into the bound PropertyUsedItem's IsUsed, and OK and Cancel only close the window with the
 * matching DialogResult.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views;

/// <summary>
/// 勾选元素的哪些 UML 属性记为配置项；确定返回 OK，结果在视图模型的 NotUsedUMLProperty 中。
/// </summary>
public partial class UMLPropertyConfigView : Window
{
    public UMLPropertyConfigView()
    {
        InitializeComponent();
    }

    public UMLPropertyConfigView(UMLPropertyConfigViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }

    private void CheckBox_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox && checkBox.DataContext is PropertyUsedItem item)
        {
            // Unchecked and indeterminate both count as 0, since only true maps to 1.
            item.IsUsed = checkBox.IsChecked == true ? 1 : 0;
        }
    }

    private void Ok_Click(object? sender, RoutedEventArgs e)
    {
        Close(DialogResult.OK);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
