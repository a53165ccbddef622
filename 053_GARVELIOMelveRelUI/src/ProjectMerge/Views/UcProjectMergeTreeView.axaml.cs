/*
 * Handles pointer input on the rows of a project-merge difference tree, where each row is a Border
 * bound to a DifferentNodeEntity. A right-click gets a context menu for that node from the
 * UcProjectMergeTreeViewModel and opens it at the pointer. A double-tap looks up the node's DataId
 * in the view model's SourceView modify, add or delete list and passes the element lists of the
 * matching MapSetModel to CompareController's comparison form.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using Ursa.Controls;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views;

public partial class UcProjectMergeTreeView : UserControl
{
    /// <summary>
    /// Keeps the last menu opened, so the next right-click can close it before the field is pointed
    /// at a new one.
    /// </summary>
    private ContextMenu? contextMenu;
    public UcProjectMergeTreeView()
    {
        InitializeComponent();
    }


    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var node = sender as Border;

        var nodeValue = node!.DataContext as DifferentNodeEntity;
        if (nodeValue != null)
        {
            PointerPoint point = e.GetCurrentPoint(null);
            if (point.Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)//右键
            {
                if (contextMenu != null && contextMenu.IsOpen)
                {
                    contextMenu.Close();
                }
                // The menu is requested with the clicked node on every right-click, then anchored
                // to that Border at the pointer position.
                contextMenu = (DataContext as UcProjectMergeTreeViewModel)?.GetMenuForMerger(nodeValue);
                contextMenu.PlacementTarget = node;
                contextMenu.Placement = PlacementMode.Pointer;
                contextMenu.Open(node);
            }
        }
    }


    private void Border_DoubleTapped(object? sender, TappedEventArgs e)
    {
        var node = sender as Border;

        var nodeValue = node!.DataContext as DifferentNodeEntity;

        var treeDataSource = DataContext as UcProjectMergeTreeViewModel;
        // These stay null unless a branch below finds a matching map set; a null list stands for a
        // side that does not exist.
        List<ElementItem>? basicElementItems = null;
        List<ElementItem>? modifiedElementItems = null;
        DataItem? basicDataItem = null;
        if (nodeValue != null && treeDataSource != null)
        {
            if (nodeValue.DifferentType == DifferentType.修改)
            {
                // Only modified entries whose diagram changed are matched; any other modified entry
                // opens no comparison.
                var modifyItem = treeDataSource.SourceView.ModifyItems.Find(o => o.Id == nodeValue.DataId && ((int)(o.ModifyState & ModifyType.MapModify) == (int)ModifyType.MapModify));
                if (modifyItem != null)
                {
                    // For a modified entry the modified item becomes the data item, with base
                    // elements on one side and modified elements on the other.
                    basicDataItem = modifyItem.ModifiedItem;
                    basicElementItems = (modifyItem.BaseItem as MapSetModel).ElementModels.Values.ToList();
                    modifiedElementItems = (modifyItem.ModifiedItem as MapSetModel).ElementModels.Values.ToList();
                }
            }
            else
            if (nodeValue.DifferentType == DifferentType.新增)
            {
                var newDataItem = treeDataSource.SourceView.AddItems.Find(o => o.Id == nodeValue.DataId);
                // Added entries that are not MapSetModel open nothing; only the modified-side list
                // is filled.
                if (newDataItem is MapSetModel)
                {
                    modifiedElementItems = (newDataItem as MapSetModel).ElementModels.Values.ToList();
                    basicDataItem = newDataItem;
                }
            }
            else
            if (nodeValue.DifferentType == DifferentType.删除)
            {
                var removeDataItem = treeDataSource.SourceView.DeleteItems.Find(o => o.Id == nodeValue.DataId);
                if (removeDataItem is MapSetModel)
                {
                    // For a deleted map set only the base-side list is filled.
                    basicElementItems = (removeDataItem as MapSetModel).ElementModels.Values.ToList();
                    basicDataItem = removeDataItem;
                }
            }
        }

        // A 新增 node gives a null base list and a filled modified list, so the form opens with one
        // side empty; an unmatched node leaves both null and opens nothing.
        if (basicElementItems != null || modifiedElementItems != null)
        {
            CompareController.Instance().CompareOperate.OpenForm(basicDataItem, basicElementItems, modifiedElementItems);
        }
    }


    private void btnFilter_Click(object? sender, RoutedEventArgs e)
    {

    }
}
