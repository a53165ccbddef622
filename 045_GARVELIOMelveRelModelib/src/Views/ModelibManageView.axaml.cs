/*
 * Loads the management window's XAML and closes the window with the result the view model passes
 * through RequestClose. Right-clicks on the group tree ask the view model for a menu for the
 * clicked node. Renaming a node ends on Enter or on loss of focus: the node's editing flag is
 * cleared and the node is handed to the view model to save.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Modelib.ViewModels;
using ReactiveUI;

namespace GARVELIO.MelveRel.Modelib.Views;

/// <summary>
/// 模型库管理窗口：内容管理（分组树及其右键菜单、所选分组的内容）和访问管理（访问密码、白名单）
/// </summary>
public partial class ModelibManageView : ReactiveWindow<ModelibManageViewModel>
{
    public ModelibManageView()
    {
        AvaloniaXamlLoader.Load(this);
        this.FindControl<TreeView>("GroupTree")!.ContextRequested += GroupTree_ContextRequested;
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += obj => Close(obj);
        });
    }

    /// <summary>
    /// 右键菜单由视图模型按所点的节点给出（空白处为 null 节点）
    /// </summary>
    private void GroupTree_ContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        var tree = (TreeView)sender!;
        // Walks up from the clicked element, itself included, to the nearest TreeViewItem. A click
        // on empty space gives a null node, which is still passed on.
        var node = (e.Source as Control)?.FindAncestorOfType<TreeViewItem>(true)?.DataContext as MTreeNodeEntity;
        var menu = ViewModel?.TreeShowPopupMenu(node!);
        menu?.Open(tree);
        e.Handled = true;
    }

    private void NameBox_LostFocus(object? sender, RoutedEventArgs e) => EndRename(sender);

    private void NameBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            EndRename(sender);
            e.Handled = true;
        }
    }

    /// <summary>
    /// 重命名结束：保存节点的新名称
    /// </summary>
    private void EndRename(object? sender)
    {
        // The IsEditing check lets a rename be saved only once. Enter clears the flag, so the
        // LostFocus that follows finds it false and does not save again.
        if ((sender as Control)?.DataContext is MTreeNodeEntity node && node.IsEditing)
        {
            node.IsEditing = false;
            ViewModel?.OnModifyModelItemClick(node);
        }
    }
}
