/*
 * Feeds two element lists into a side-by-side diagram comparer and reacts to double-clicks on
 * either side. ShowDiagram hooks the double-click handler on both diagrams, then converts each
 * base and current ElementItem into an IElement for the two views. A double-clicked element is
 * mapped back to its data item, through the base service first and then the current service. If
 * that item's id is in DataIDs, the merge form and the compare tree are asked to locate it.
 */
using Avalonia.Controls;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Controls.DiagramComparer.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

public class UcMergeDifferenceMapViewModel : BaseChildViewModel
{
    public DgmComparer CurrentCanvas { get; set; }

    public List<ElementItem> BaseItems { get; set; }

    public List<ElementItem> CurrentItems { get; set; }

    public ICurrentService CurrentService { get; set; }
    public ICurrentService BaseService { get; set; }


    public List<string> DataIDs { get; set; }
    public override void InitData(DataItem dataItem, bool readOnly)
    {
        this.Caption = dataItem.Value;
        this.ID = dataItem.Id;
    }

    public void ShowDiagram()
    {
        // Each call subscribes the handler again, so calling ShowDiagram twice on the same canvas
        // makes one double-click run the handler twice.
        InitionCanvasEvent(this.CurrentCanvas);
        List<IElement> baseElements = new List<IElement>();
        List<IElement> currentElements = new List<IElement>();
        // A null or empty list gives an empty array for that side, so the comparer always receives
        // both arguments.
        if (BaseItems?.Count > 0)
            BaseItems.ForEach(o => baseElements.Add(o.Transform()));

        if (CurrentItems?.Count > 0)
            CurrentItems.ForEach(o => currentElements.Add(o.Transform()));

        CurrentCanvas.AddElements(baseElements.ToArray(), currentElements.ToArray());
    }

    private void InitionCanvasEvent(DgmComparer canvas)
    {
        (canvas.LeftDgm as Diagram).DoubleClickedElement += UcDifferenceMap_DoubleClickedElement;
        (canvas.RightDgm as Diagram).DoubleClickedElement += UcDifferenceMap_DoubleClickedElement;
    }



    private void UcDifferenceMap_DoubleClickedElement(IElement obj)
    {
        // Base is checked before current, so an element known to both services resolves to the
        // base data item.
        TryGetDataItem(obj, BaseService, out DataItem dataItem);
        if (dataItem == null)
        {
            TryGetDataItem(obj, CurrentService, out dataItem);

        }
        if (dataItem != null && DataIDs != null)
        {
            // Only ids listed in DataIDs lead to navigation; double-clicks on any other element do
            // nothing.
            if (DataIDs.Contains(dataItem.Id))
            {
                var enventHandler = CompareController.Instance().CompareOperate;
                enventHandler?.FindForm("UcProjectMerge");

                var tree = CompareController.Instance().CompareTreeOperate;
                tree?.FixPositionNode(dataItem.Id);
            }
        }
    }

    /// <summary>
    /// 尝试获取图形元素对应的数据元素
    /// </summary>
    public bool TryGetDataItem(IElement mapElement, ICurrentService currentService, out DataItem dataItem)
    {
        dataItem = null;
        if (mapElement == null)
        {
            return false;
        }
        List<DataRelation> dataRelations;
        if (currentService.TryGetDataRelationByTarget(mapElement.ID, out dataRelations))
        {
            DataItem dataItemSource;
            // Only the first relation whose target is the element is used, and its SourceId names
            // the data item.
            if (currentService.TryGetDataItem(dataRelations[0].SourceId, out dataItemSource))
            {
                dataItem = dataItemSource;
                return true;
            }
        }
        return false;
    }
}
