/*
 * Drives a presentation pane that shows one model item at a time in a dock container, replacing
 * whatever tab was open. InitDataByFlow takes an ordered element list and a starting element,
 * while InitData shows a single item with no list. Both route through OpenForm, which picks a
 * child view model by the item's data type and builds it in OpenBaseChildForm. Previous, Next and
 * Back step through the list, update index and raise SetButtonIsEnableChanged so the view can
 * refresh its buttons. Init must run after TabContainer is set so the container knows which view
 * renders each child view model.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Presentation.ViewModels;

public class PresentationViewModel : ViewModelBase, IPresentationOperate
{
    public PresentationViewModel()
    {

    }

    public IDockContainer TabContainer { get; set; }

    public void Init()
    {
        // Only an AvaDockContainerViewModel gets the view-model-to-view map; any other container
        // is left without these templates.
        if (TabContainer is AvaDockContainerViewModel dockContainer)
        {
            dockContainer.ViewTemplates.Add(typeof(UcPresentationDiagramViewModel), typeof(UcPresentationDiagramView));
            dockContainer.ViewTemplates.Add(typeof(TableViewModel), typeof(GARVELIO.MelveRel.UI.Views.TableView));
            dockContainer.ViewTemplates.Add(typeof(RelationMapViewModel), typeof(GARVELIO.MelveRel.UI.Views.RelationMapView));
            dockContainer.ViewTemplates.Add(typeof(MatrixViewModel), typeof(GARVELIO.MelveRel.UI.Views.MatrixView));
            dockContainer.ViewTemplates.Add(typeof(GanttChartViewModel), typeof(GARVELIO.MelveRel.UI.GanttChart.Views.GanttChartView));
            dockContainer.InitDataTemplates();
        }
    }

    /// <summary>
    /// 图元树
    /// <param name="elements"></param>
    /// <param name="element"></param>
    /// </summary>
    public void InitDataByFlow(List<IElement> elements, IElement element)
    {
        _elements = elements;
        _currentElement = element;
        // The position is shown one-based. For the third of five elements, index is 2 and the
        // suffix reads " 3/5". If element is not in the list, IndexOf gives -1 and the suffix
        // reads " 0/5".
        int index = elements.IndexOf(element);
        // Elements without a linked data item open nothing, yet index and the button callback are
        // still updated.
        if (element.TryGetDataItem(out var desDataItem))
            OpenForm(desDataItem, $" {index + 1}/{elements.Count}");
        this.index = index;
        SetButtonIsEnableChanged?.Invoke();
    }

    /// <summary>
    /// 超链
    /// <param name="dataItem"></param>
    /// </summary>
    public void InitData(DataItem dataItem)
    {
        _currentDataItem = dataItem;
        // Clearing the list and current element makes btn_Back_Click fall back to reopening
        // _currentDataItem.
        _elements = null;
        _currentElement = null;
        OpenForm(dataItem);
        index = 0;
        SetButtonIsEnableChanged?.Invoke();
    }

    /// <summary>
    /// Raised after every navigation step so the view can re-evaluate button availability from
    /// index and _elements.
    /// </summary>
    public Action SetButtonIsEnableChanged;
    private IElement _currentElement;
    public int index;
    public List<IElement> _elements;
    public bool isHyperlinkMap;//是否来自超链映射
    private DataItem _currentDataItem;

    public void OpenForm(DataItem dataItem, string strOrder = "", bool isHyperlink = false)
    {
        // The flag is stored before dispatch. DiagramComparer and unlisted types open nothing, so
        // the previous tab stays in place.
        isHyperlinkMap = isHyperlink;

        var dataType = dataItem.GetDataType();
        switch (dataType)
        {
            case EnumDataType.Diagram:
                OpenBaseChildForm<UcPresentationDiagramViewModel>(dataItem, strOrder);
                break;
            case EnumDataType.Table:
                OpenBaseChildForm<TableViewModel>(dataItem, strOrder);
                break;
            case EnumDataType.DT_Matrix:
                OpenBaseChildForm<MatrixViewModel>(dataItem, strOrder);
                break;
            case EnumDataType.DiagramComparer:
                break;
            case EnumDataType.GanttChart:
                OpenBaseChildForm<GanttChartViewModel>(dataItem, strOrder);
                break;
            case EnumDataType.RelationMap:
                OpenBaseChildForm<RelationMapViewModel>(dataItem, strOrder);
                break;
            default:
                break;
        }
    }

    private void OpenBaseChildForm<T>(DataItem dataItem, string strOrder)
        where T : IBaseChildItem
    {
        if (TabContainer != null)
        {
            // Existing tabs are removed before the new child is created, so the pane holds a
            // single child; with a null TabContainer nothing opens.
            TabContainer.RemoveAll();
            var child = (T)TabContainer.CreateNew(typeof(T));
            if (child != null)
            {
                if (child is ITableMatrixOperate tableMatrix) tableMatrix.IsPresentation = true;
                // PresentationAddInfo must be set before InitData, because the diagram view model
                // builds its Caption from it inside InitData.
                SetPresentationAdditionalInformation(child, strOrder);
                // The read-only flag comes from DataReadOnlyService;
                // UcPresentationDiagramViewModel replaces it with true regardless.
                child.InitData(dataItem, GARVELIO.MelveRel.DataService.DataReadOnlyService.IsReadOnlyBy(dataItem.Id));
                SetVisibleArea(child);
                child.ShowMe();
            }
        }
    }

    private void SetPresentationAdditionalInformation(IBaseChildItem childItem, string addInfo)
    {
        if (childItem != null)
        {
            if (childItem is TableViewModel tableVM)
            {
                tableVM.PresentationAddInfo = addInfo;
            }
            else if (childItem is MatrixViewModel matrixVM)
            {
                matrixVM.PresentationAddInfo = addInfo;
            }
            else if (childItem is RelationMapViewModel relationMap)
            {
                relationMap.PresentationAddInfo = addInfo;
            }
            else if (childItem is UcPresentationDiagramViewModel diagram)
            {
                diagram.PresentationAddInfo = addInfo;
            }
        }
    }

    /// <summary>
    /// Hides the head and menu or toolbar for table, matrix and relation-map children; diagram and
    /// Gantt children are left as they are.
    /// </summary>
    private void SetVisibleArea(IBaseChildItem childItem)
    {
        if (childItem != null)
        {
            if (childItem is TableViewModel tableVM)
            {
                tableVM.IsVisibleHead = false;
                tableVM.IsVisibleMenu = false;
                tableVM.IsPresentationVisibleHead = false;
            }
            else if (childItem is MatrixViewModel matrixVM)
            {
                matrixVM.IsVisibleHead = false;
                matrixVM.IsVisibleToolBar = false;
                matrixVM.IsPresentationVisibleHead = false;
            }
            else if (childItem is RelationMapViewModel relationMap)
            {
                relationMap.IsVisibleHead = false;
                relationMap.IsVisibleToolBar = false;
                relationMap.IsPresentationVisibleHead = false;
            }
        }
    }

    private void SetButtonState(int index)
    {

    }

    #region Command

    public void btn_Previous_Click()
    {
        // Steps back one position. At the first element the index becomes -1, nothing opens, and
        // this.index is still set to -1 before the callback.
        int index = _elements.IndexOf(_currentElement) - 1;
        if (index >= 0)
        {
            var element = _elements[index];
            if (element.TryGetDataItem(out var desDataItem))
                OpenForm(desDataItem, $" {index + 1}/{_elements.Count}");
            _currentElement = element;
        }
        this.index = index;
        SetButtonIsEnableChanged?.Invoke();
    }

    public void btn_Next_Click()
    {
        // At the last of four elements the index becomes 4, equal to Count, so nothing opens but
        // this.index is still set to 4.
        int index = _elements.IndexOf(_currentElement) + 1;
        if (index <= _elements.Count - 1)
        {
            var element = _elements[index];
            if (element.TryGetDataItem(out var desDataItem))
                OpenForm(desDataItem, $" {index + 1}/{_elements.Count}");
            _currentElement = element;
        }
        this.index = index;
        SetButtonIsEnableChanged?.Invoke();
    }

    public void btn_Back_Click()
    {
        // With a current list element, that element is reopened at its position. After InitData it
        // reopens the single item instead, with no suffix and no button update.
        if (_currentElement != null)
        {
            int index = _elements.IndexOf(_currentElement);
            if (_currentElement.TryGetDataItem(out var desDataItem))
                OpenForm(desDataItem, $" {index + 1}/{_elements.Count}");
            this.index = index;
            SetButtonIsEnableChanged?.Invoke();
        }
        else
            OpenForm(_currentDataItem);
    }
    #endregion
}
