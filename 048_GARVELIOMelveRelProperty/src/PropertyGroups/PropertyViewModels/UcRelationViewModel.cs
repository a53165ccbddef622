/*
 * Drives the relation property panel of one data item. Show records the item and the read-only
 * flag, then gathers the item's outgoing and incoming relations from the current work and hands
 * them to a UcRelationTableViewModel. Three commands, enabled only while not read-only, either
 * open a create-relation menu below a button or delete the selected row. The menu's view model
 * reports new relations through CreateRelationEvent, which reloads the table.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

public class UcRelationViewModel : BasePropertyItemViewModel
{
    private DataItem MainData;
    public UcRelationTableViewModel BaseTable { get; set; }
    private CreateMenuView menuView;

    public UcRelationViewModel()
    {
        BaseTable = new UcRelationTableViewModel();
        // Each command's canExecute observable tracks IsReadOnly, so setting it in Show enables or
        // disables all three commands.
        CreateOutCommand = ReactiveUI.ReactiveCommand.Create((Button btn) => CreateOutRelation(btn),
            this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        CreateInCommand = ReactiveUI.ReactiveCommand.Create((Button btn) => CreateInRelation(btn),
            this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        DeleteRowCommand = ReactiveUI.ReactiveCommand.Create(DeleteData,
            this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
    }

    public override string Key => "UcRelation";

    public override void Show(DataItem dataItem, bool readOnly)
    {
        IsReadOnly = readOnly;
        BaseTable.IsReadOnly = readOnly;
        // MainData must be set here before any create command runs, because GetRelationMenuWindow
        // passes it to the menu.
        MainData = dataItem;

        ShowAttributes(dataItem, readOnly);
    }

    public void ShowAttributes(DataItem dataItem, bool readOnly)
    {
        var relations = new List<DataItem>();

        //出去的关系
        List<DataItem> outRelations;
        // Outgoing relations are added before incoming ones, which sets the row order; a failed
        // lookup adds nothing.
        if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out outRelations))
            relations.AddRange(outRelations);

        //入向的关系
        List<DataItem> inRelations;
        if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out inRelations))
            relations.AddRange(inRelations);

        BaseTable.InitTable(dataItem, null, null, relations);
    }

    public void ShowRelation(DataItem dataItem)
    {
        // Called when the menu reports a created relation; it reloads the rows but leaves
        // IsReadOnly as it was.
        ShowAttributes(dataItem, false);
    }


    private ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
    private ReactiveCommand<Button, Unit> CreateOutCommand { get; set; }
    private ReactiveCommand<Button, Unit> CreateInCommand { get; set; }

    private void CreateInRelation(Button btn)
    {
        // Incoming relations use menu type 4 and outgoing ones 3; the value goes unchanged into
        // CreateMenuViewModel.MenuType.
        ShowCreateRelationWindow(btn, 4);
    }

    private void CreateOutRelation(Button? btn)
    {
        ShowCreateRelationWindow(btn, 3);
    }


    private void DeleteData()
    {
        // The row is removed from the table first; the data item is then looked up by the row's
        // DataId and deleted through the product tree inside one transaction command set named
        // after its Value.
        var sysRow = BaseTable.DeleteSelectRow();
        DataItem data;
        if (sysRow != null
            && SingleApp.Instance().CurrentWork.TryGetDataItem(sysRow.DataId, out data))
        {
            WholeCommandService.Instance().BeginTransactionCommandSet($"删除数据:{data.Value}");
            ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.Delete);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
    }

    public CreateMenuView GetRelationMenuWindow(int menuType)
    {
        var manager = new CreateMenuViewModel();
        manager.MainData = MainData;
        manager.MenuType = menuType;
        manager.InitToolBar();
        // A fresh view model is built on each call, while a single CreateMenuView is created
        // lazily and reused with the new DataContext.
        manager.CreateRelationEvent += ShowRelation;

        if (menuView == null) menuView = new CreateMenuView();
        menuView.DataContext = manager;


        return menuView;
    }

    private void ShowCreateRelationWindow(Button? btn, int menuType)
    {
        // The menu opens at the button's left edge, one pixel below its bottom, converted to
        // screen coordinates.
        var point = btn.PointToScreen(new Point(0, btn.Bounds.Height + 1));
        var relationMenu = GetRelationMenuWindow(menuType);
        if (relationMenu != null)
        {
            relationMenu.Topmost = true;
            relationMenu.OnShow(point);
        }
    }
}
