/*
 * Shows one compared diagram, with the base and current versions side by side in a DgmComparer.
 * InitData only copies the caption and id, and that id is what the viewer uses to find an existing
 * tab. ShowDiagram subscribes to double-clicks on both diagrams, converts the element items and
 * loads them into the comparer, so CurrentCanvas must be set first. A double-clicked element is
 * mapped to its data item through the base service, then the current service. If that item is one
 * of the changed ids, the controller switches to the difference tab and positions the tree on it.
 */
using System.Collections.Generic;

using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.DiagramComparer.Views;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;

using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    public class UcDifferenceMapViewModel :  BaseChildViewModel
    {
        #region 绑定属性
        public DgmComparer CurrentCanvas { get; set; }
        public List<ElementItem> BaseItems { get; set; }
        public List<ElementItem> CurrentItems { get; set; }

        public ICurrentService CurrentService { get; set; }

        public ICurrentService BaseService { get; set; }

        public List<string> DataIDs { get; set; }
        #endregion

        #region 方法

        public override void InitData(DataItem dataItem, bool readOnly)
        {
            Caption = dataItem.Value;
            ID = dataItem.Id;
        }

        public void ShowDiagram()
        {
            // Both LeftDgm and RightDgm must be Diagram instances.
            InitionCanvasEvent(CurrentCanvas);
            List<IElement> baseElements= new List<IElement>();
            List<IElement> currentElements= new List<IElement>();
            // A null or empty list leaves that side's array empty, so the side shows no elements.
            if (BaseItems?.Count > 0)
            {
                BaseItems.ForEach(o => { baseElements.Add(o.Transform()); });
            }
            if (CurrentItems?.Count > 0)
            {
                CurrentItems.ForEach(o => { currentElements.Add(o.Transform()); });
            }
            // The base elements go in as the first argument and the current elements as the
            // second.
            CurrentCanvas.AddElements(baseElements.ToArray(), currentElements.ToArray());
        }

        #endregion

        #region 私有方法

        private void InitionCanvasEvent(DgmComparer canvas)
        {
          
            (canvas.LeftDgm as Diagram).DoubleClickedElement += UcDifferenceMap_DoubleClickedElement;
            (canvas.RightDgm as Diagram).DoubleClickedElement += UcDifferenceMap_DoubleClickedElement;
        }

        private void UcDifferenceMap_DoubleClickedElement(IElement obj)
        {

            // The boolean result is ignored; a null dataItem is what signals failure and triggers
            // the fallback to CurrentService.
            TryGetDataItem(obj, BaseService, out var dataItem);
            if(dataItem == null)
            {
                TryGetDataItem(obj, CurrentService, out dataItem);
            }
            // Only elements of changed items navigate; an element whose item id is not in DataIDs,
            // or that resolves to no item, does nothing.
            if(dataItem!=null&& DataIDs != null&& DataIDs.Contains(dataItem.Id))
            {
                // "UcDifference" is the ID the viewer's FindForm matches against open difference
                // tabs; null-conditionals skip the call when no handler is registered.
                CompareController.Instance().CompareOperate?.FindForm("UcDifference");
                CompareController.Instance().CompareTreeOperate?.FixPositionNode(dataItem.Id);
            }
        }



        public bool TryGetDataItem(IElement mapElement,ICurrentService currentService, out DataItem dataItem)
        {
            dataItem = null;
            if (mapElement == null)
            {
                return false;
            }

            // The element ID is looked up as a relation target, and the first relation's SourceId
            // is taken as the data item id, so any further relations are ignored. The second
            // lookup runs only if the first succeeds, and currentService must be non-null.
            if (currentService.TryGetDataRelationByTarget(mapElement.ID,out var relations)
                && currentService.TryGetDataItem(relations[0].SourceId,out var dd))
            {
                dataItem = dd;
                return true;
            }

            return false;
        }

        #endregion

    }
}
