/*
 * Context-menu actions for a modeling diagram: showing an element's provided or required labels,
 * adding clauses, editing the lifelines a fragment covers, and opening a special pop-up menu. Each
 * action reads data items and schema properties from the current work. It then pushes changes to
 * the drawn element through ExtendMethodService.RefreshMapElement. CoveredLifeLines finds the
 * owning interaction and lets the user pick lifelines in a modal dialog. It then passes the old
 * and new selections to ChangeCovered, which updates both the drawing and the stored "covered"
 * property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Threading;
using GARVELIO.MelveRel.UI.Views;
using Ursa.Controls;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Word;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel,IDiagramOperate
{
    /// <summary>
    /// Both the provided and the required displays are cleared first, so at most one kind is shown
    /// afterwards; with isVisible false the element is left showing neither, and isReq chooses
    /// which list is redrawn.
    /// </summary>
    private void DisplayProvidedAndRequired(DataItem dataItem, IElement element, bool isReq, bool isVisible = true)
    {
        //清空提供项和需求项
        ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.ProvidedElement, MapRefreshSecondType.Update,
            new PropertyItem("", "", "", OperType.Delete));
        ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.RequiredElement, MapRefreshSecondType.Update,
            new PropertyItem("", "", "", OperType.Delete));
        if (isVisible)
        {
            RefreshProvidedAndRequired(dataItem, element, isReq ? "required" : "provided");
        }
    }
    private void RefreshProvidedAndRequired(DataItem dataItem, IElement element, string propertyName)
    {
        // Stays empty unless the named schema property exists and has a value, in which case
        // nothing is redrawn and the cleared display from the caller remains.
        var spids = new List<string>();
        if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var lstProperty))
        {
            var spro = lstProperty.Find(o => o.Name == propertyName);
            if (spro != null && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                // The stored value is a ';'-separated list of data item ids.
                spids = dataPropertyAccess.GetRealValueOfProperty(dataItem, spro).ToListBySplit(";")?.ToList() ?? new List<string>();
            }
        }

        var firstType = MapRefreshFirstType.ProvidedElement;
        // Any name other than "required" is treated as provided.
        if (propertyName == "required")
            firstType = MapRefreshFirstType.RequiredElement;
        // Ids that do not resolve to a data item are skipped, and the names are joined with ',';
        // for example "a;b" where only a resolves to "Port1" gives the label "Port1".
        if (spids.Count > 0)
        {
            var names = new List<string>();
            foreach (var spid in spids)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, spid, out var dataItem1))
                {
                    names.Add(dataItem1.Value);
                }
            }
            ExtendMethodService.RefreshMapElement(element, firstType, MapRefreshSecondType.Update,
                new PropertyItem("", "", string.Join(",", names)));
        }
    }

    private void CreateClause(DataItem dataItem, bool isElseClause = false)
    {
        // Everything created below is grouped into one command set, which the closing
        // EndTransactionCommandSet call completes.
        WholeCommandService.Instance().BeginTransactionCommandSet("新增条款");
        var dataItem1 = DataCreationService.GetService<INonRelationalDataCreation>("Clause".ToSchemaId())
            .CreateNew(dataItem.Id, "");
        if (isElseClause)
        {
            // For an else clause, a Constraint is created under the same owner with the value
            // "else clause" and its constrainedElement set to the new clause; the lifelines are
            // adjusted with the ElseClause variant instead of the plain one.
            var dataItem2 = DataCreationService.GetService<INonRelationalDataCreation>("Constraint".ToSchemaId())
                .CreateNew(dataItem.Id, "");
            dataItem2.Value = "else clause";
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem2);
            ExtendMethodService.TrySetDataPropertyValue(dataItem2, "constrainedElement", dataItem1.Id);
            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.ElseClauseAdjustLifeline,
                MapRefreshSecondType.Update, new PropertyItem(dataItem1.Id, dataItem1.Value, dataItem1.Value, OperType.Add));
            // The createRef relation from clause to constraint is only recorded when the clause
            // has a package owner.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem1.Id, out var packageItem))
            {
                var dr = new DataRelation
                {
                    SourceId = dataItem1.Id,
                    TargetId = dataItem2.Id,
                    RelationType = "createRef"
                };
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageItem.Id, dr);
            }
        }
        else
        {
            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.ClauseAdjustLifeline,
                MapRefreshSecondType.Update, new PropertyItem(dataItem1.Id, dataItem1.Value, dataItem1.Value, OperType.Add));
        }

        WholeCommandService.Instance().EndTransactionCommandSet();
    }
    
    private void CoveredLifeLines(DataItem dataItem, IElement element)
    {
        DataItem di = dataItem;
        // Walks up the owner chain to the nearest item that generalizes from Interaction; if an
        // owner cannot be found, the last item reached becomes the root used for the lifeline
        // lookup.
        while (!di.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
        {
            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, di.OwnerId, out DataItem upper))
            {
                break;
            }
            di = upper;
        }

        var sourVals = new List<string>();
        // The current covered ids; the list is empty when the property is absent.
        if (ExtendMethodService.TryGetDataProperty(dataItem,"covered",out var covered))
            sourVals = covered.Value.ToListBySplit(";")?.ToList() ?? new List<string>();
        
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
        {
            var lifelines =
                        dataItemAccess.GetChildDataItemsByGeneralSchemaId(di.Id,
                            "Lifeline".ToSchemaId());
                var sec = new SelectAndCreateViewModel()
                {
                    FormText = "覆盖的生命线",
                    Datasource = lifelines,
                    SelectedDataIds = sourVals
                };
                var frm = new SelectAndCreateView(sec);
                var mainWindow =
                    (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                    ?.MainWindow;
                DialogResult result = DialogResult.None;
                using var cts = new CancellationTokenSource();
                // Makes the dialog modal: ShowDialog is posted, and a nested main loop runs until
                // the continuation cancels the token, so this method blocks until the dialog
                // closes. Off the UI thread no dialog is shown and result stays None.
                if (Dispatcher.UIThread.CheckAccess())
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        frm.ShowDialog<DialogResult>(mainWindow).ContinueWith(t =>
                        {
                            // Any close other than OK leaves result at None, so nothing is
                            // changed.
                            if (t.Result == DialogResult.OK)
                                result = t.Result;

                            cts.Cancel();
                        });
                    });
                    Dispatcher.UIThread.MainLoop(cts.Token);
                }

                if (result == DialogResult.OK)
                {
                    // Only covered ids that are still lifelines of the interaction take part in
                    // the diff. For example, sourVals [L1, X], lifelines [L1, L2] and selection
                    // [L2] give add L2 and remove L1. Values then becomes [X, L2], so X is kept.
                    var sameVal = sourVals.Intersect(lifelines.Select(o => o.Id)).ToList();
                    var tarVals = sec.Result.Select(o => o.Key).ToList();
                    ChangeCovered(element, tarVals, sameVal, dataItem, sourVals);
                }
        }
    }
    
    /// <summary>
    /// values is changed in place and becomes the new "covered" value; newList and oldList are only
    /// compared.
    /// </summary>
    private void ChangeCovered(IElement ele, List<string> newList, List<string> oldList, DataItem dataItem,
        List<string> values)
    {
        newList ??= new List<string>();
        oldList ??= new List<string>();
        // Ids in both lists are left untouched; only the set differences produce add and delete
        // operations.
        var newAdd = newList.Except(oldList).ToList();
        var newRemoval = oldList.Except(newList).ToList();
        // 新增
        var insertItems = new List<PropertyItem>();
        foreach (var newId in newAdd)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, newId, out var item))
            {
                // Each resolved id adds all of its main elements to the fragment and is appended
                // to values; unresolved ids are dropped from both.
                if (ExtendMethodService.TryGetMainElementItems(item, out var eles))
                    foreach (var ei in eles)
                        insertItems.Add(new PropertyItem(ei.Id, OperType.Add));
                values.Add(newId);
            }
        }

        // All additions are sent in one refresh, before the deletions.
        if (insertItems.Count > 0)
            ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.InteractionFragment,
                MapRefreshSecondType.Update,
                insertItems.ToArray());
        // 删除
        var deleteItems = new List<PropertyItem>();
        foreach (var removalId in newRemoval)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, removalId, out var item))
            {
                if (ExtendMethodService.TryGetMainElementItems(item, out var eles))
                    foreach (var ei in eles)
                        deleteItems.Add(new PropertyItem(ei.Id, OperType.Delete));
                // Only resolvable removed ids are taken out of values, so an id that no longer
                // resolves stays stored.
                values.Remove(removalId);
            }
        }

        if (deleteItems.Count > 0)
            ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.InteractionFragment,
                MapRefreshSecondType.Update,
                deleteItems.ToArray());
        // Persists the merged list and then refreshes the property panel, so it shows the new
        // coverage.
        ExtendMethodService.TrySetDataPropertyValue(dataItem, "covered", string.Join(";", values));
        GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(dataItem);
        
    }
    private void GenerateMenu(DataItem dataItem, PixelPoint p)
    {
        var MainDataItem = dataItem;
        // For a part property, the menu is built for the part's type when that type resolves;
        // otherwise it uses the part itself.
        if (MainDataItem.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId()))
        {
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typeProperty) &&
                 DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out var type))
            {
                MainDataItem = type;
            }
        }
        var svm = new SpecialDiagramMenuViewModel();
        svm.MainData = MainDataItem;
        svm.InitToolBar();
        // The menu view is created once and reused; each call only replaces its DataContext before
        // showing it at point p.
        menuView ??= new SpecialDiagramMenuView();
        menuView.DataContext = svm;
        menuView.OnShow(p);
    }
    
}
