/*
 * Creates a slot by asking the user to pick a property, naming the slot after it and linking it
 * through "definingFeature". The slot is then stored, and a "createRef" relation is added from the
 * property to the slot. The dialog runs in a nested dispatcher loop so creation stays synchronous.
 * If no property is chosen, the instance is still returned but is never stored or added to the
 * tree.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class SlotCreation : NonRelationalDataCreation
{
    public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.NullValue)
    {
        DataItem dataItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);

        CreateSlotData(dataItem, ownerId, name, logicType);

        return dataItem;
    }

    private void CreateSlotData(DataItem data, string ownerId, string name = "", LogicalMark logicType = LogicalMark.NullValue)
    {
        // The dialog lists only items of the Property schema.
        var filterCls = new SingleSelectionViewModel() { IncludeUnspecified = false, FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Property") } };
        var frm = new ProjectTreeSingleSelectionView(filterCls) { Title = "选择属性" };
        
        Window? mainWindow = (Application.Current?.ApplicationLifetime as
            IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        
        string result = string.Empty;
        using (var cts = new CancellationTokenSource())
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => frm.ShowDialog<string>(mainWindow).ContinueWith(t =>
                {
                    if (t.Result != null) result = t.Result;
                    cts.Cancel();
                }));
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
        }

        // An empty or null result, or an id not found in the current work, skips all of the
        // storing below.
        if (!string.IsNullOrEmpty(result) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(result, out DataItem newFeature))
        {
            // The slot takes the chosen property's name, and its defaults are filled without any
            // toolbar button.
            data.Value = newFeature.Value;
            FillDefaultPropertyBy(data, null);
            data.TrySetDataPropertyValue("definingFeature", newFeature.Id);

            AddNewData(data, ownerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.Add);

            string resultDataId = string.Empty;
            // Where the relation is stored depends on the chosen property. When the property's
            // tree node is Deviated, the relation goes to the property's package owner; otherwise
            // it goes to the new slot's package owner. If that lookup fails, the id stays empty
            // and AddNew still runs with it.
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(newFeature.Id) == DataItemState.Deviated)
            {
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(newFeature.Id, out BusinessModel owner))
                {
                    resultDataId = owner.Id;
                }
            }
            else
            {
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.Id, out BusinessModel owner))
                {
                    resultDataId = owner.Id;
                }
            }

            DataRelation relation = new DataRelation()
            {
                SourceId = newFeature.Id,
                TargetId = data.Id,
                RelationType = "createRef"
            };

            SingleApp.Instance().CurrentWork.AddNew(resultDataId, relation);
        }
    }
}
