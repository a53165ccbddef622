/*
 * Top-level view model that owns one TreeMapViewModel and calls ExpandTreeNode(false) on each one
 * assigned through the property, which expands its target tree.
 */
using MelveRel.Controls.TreeMap.Models;
using ReactiveUI;

namespace MelveRel.Controls.TreeMap.ViewModels;

public class MainViewModel : ViewModelBase
{
    private TreeMapViewModel? _treeMapViewModel;
    public TreeMapViewModel? TreeMapViewModel
    {
        get => _treeMapViewModel;
        set
        {
            this.RaiseAndSetIfChanged(ref _treeMapViewModel, value);
            // 默认隐藏节点
            _treeMapViewModel!.ExpandTreeNode(false);
        }
    }

    public string Greeting { get; } = "Welcome to Avalonia!";

    public MainViewModel()
    {
        // 创建并设置TreeMapViewModel
        _treeMapViewModel = new TreeMapViewModel();
    }
}
