/*
 * Backs the custom element numbering dialog, linking a single-selection project tree, a
 * numbering-scheme editor and an element table so that picking a tree node reloads the editor and
 * the table. For a chosen item it finds the nearest item carrying the NumberOwner stereotype,
 * either the item itself or an ancestor in its owner chain. It reads that item's
 * customNumberingData text and gives it to both child view models as the rule. InitData is the
 * entry point for a given element: it loads the tree, resolves the element's owner chain, focuses
 * the owner node and initializes both children. The lookup results are kept in shared fields,
 * which the two top-level lookups reset before each search.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Avalonia.Media;
using Avalonia.Controls.Documents;
using Avalonia.Controls;
using ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

/// <summary>
/// 自定义元素编号
/// </summary>
public class ElementNumberingEditViewModel : ViewModelBase
{
    public string FilterSchemaId
    {
        get;
        set;
    }

    public string NumberingRule
    {
        get { return _NumberingRule; }
    }
    public SchemaPropertyItem SchemaProperty
    {
        get;
        set;
    }
    /// <summary>
    /// Item found to carry the NumberOwner stereotype, or null when the search found none.
    /// </summary>
    DataItem NumberOwnerStereotypeData;
    /// <summary>
    /// Set only by GetStereotypeNumberOwner and never reset, so an id that does not resolve leaves
    /// the previous item here.
    /// </summary>
    DataItem CurrentData;
    public bool IsSaveOperator;

    private string _NumberingRule;
    /// <summary>
    /// Rule text read from the NumberOwner item's customNumberingData property; it stays empty when
    /// no owner or no such property is found.
    /// </summary>
    private string CustomNumberingData = string.Empty;
    private TitleViewModel titleViewModel = new TitleViewModel();
    private SingleSelectionViewModel _SingleSelectedViewModel = new SingleSelectionViewModel();
    private UcNumSchemaEditViewModel _NumSchemaEditViewModel = new UcNumSchemaEditViewModel();
    private UcDataTableViewModel _DataTableViewModel = new UcDataTableViewModel();

    /// <summary>
    /// The child view models already exist from their field initializers, so InitEvent can
    /// subscribe to them here.
    /// </summary>
    public ElementNumberingEditViewModel()
    {
        InitTitleInfo();
        InitEvent();
    }

    public TitleViewModel TitleViewModel
    {
        get { return titleViewModel; }
        set
        {
            this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }
    }
    public SingleSelectionViewModel SingleSelectedViewModel
    {
        get { return _SingleSelectedViewModel; }
        set
        {
            this.RaiseAndSetIfChanged(ref _SingleSelectedViewModel, value);
        }
    }
    public UcNumSchemaEditViewModel NumSchemaEditViewModel
    {
        get { return _NumSchemaEditViewModel; }
        set
        {
            this.RaiseAndSetIfChanged(ref _NumSchemaEditViewModel, value);
        }
    }
    public UcDataTableViewModel DataTableViewModel
    {
        get { return _DataTableViewModel; }
        set
        {
            this.RaiseAndSetIfChanged(ref _DataTableViewModel, value);
        }
    }

    #region Method

    private void InitTitleInfo()
    {
        try
        {
            titleViewModel.Title = "自定义元素编号";
            titleViewModel.Description = "在该元素表格中使用编辑、创建/移除，递增，递减修改元素编号，你可以改变编号模式和前缀，所有改变将应用到所选元素父级的所有子元素。";
        }
        catch (Exception ex)
        {
            Console.WriteLine("InitTitleInfo()异常:" + ex.Message);
        }
    }


    private void InitSingleTreeData()
    {

        _SingleSelectedViewModel.LoadData();
        _SingleSelectedViewModel.IncludeUnspecified = false;
        _SingleSelectedViewModel.IncludeSysMLProfile = false;

    }


    private void InitEvent()
    {
        try
        {
            // Each handler is removed before it is added, so running this again never attaches it
            // twice. The handlers are bound to the child instances present now, and an instance
            // assigned later through a setter is not subscribed.
            NumSchemaEditViewModel.ElementTypeChanged -= new Action<string>(DataTableViewModel.SelectElementTypeChanged);
            NumSchemaEditViewModel.ElementTypeChanged += new Action<string>(DataTableViewModel.SelectElementTypeChanged);

            NumSchemaEditViewModel.NumberingRuleChanged -= new Action<string, NumberingRule>(DataTableViewModel.NumberingRuleChanged);
            NumSchemaEditViewModel.NumberingRuleChanged += new Action<string, NumberingRule>(DataTableViewModel.NumberingRuleChanged);
            SingleSelectedViewModel.VerifiedSelectionChanged -= new Action<MTreeNodeEntity>(UcProjectTree_SelectionChanged);
            SingleSelectedViewModel.VerifiedSelectionChanged += new Action<MTreeNodeEntity>(UcProjectTree_SelectionChanged);
        }

        catch (Exception e)
        {
            Console.WriteLine("自定义编号InitEvent()异常:" + e.Message);
        }
    }


    /// <summary>
    /// Runs on a verified tree selection and points the editor and table at the selected node as
    /// the numbering owner.
    /// </summary>
    private void UcProjectTree_SelectionChanged(MTreeNodeEntity data)
    {
        try
        {
            string dataId = data.DataId;
            string TreeRootId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            DataItem dataItem;
            // An id that does not resolve to a data item is ignored and nothing is reloaded.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out dataItem))
            {
                // Selecting the project root resets the editor to an empty rule and clears the
                // table, without any stereotype lookup.
                if (dataId == TreeRootId)
                {
                    NumSchemaEditViewModel.InitEmptyRuleData();
                    DataTableViewModel.ClearData();
                    return;
                }

                // This must run before the next lines, because it fills CustomNumberingData, which
                // they pass on.
                GetDataApplyNumberOwnerStereotype(dataId);
                NumSchemaEditViewModel.DisplaySelectDataId = dataId;
                NumSchemaEditViewModel.InitData(CustomNumberingData, FilterSchemaId);
                DataTableViewModel.InitDataByOwner(dataId);
                DataTableViewModel.DefaultRuleJson = CustomNumberingData;
                DataTableViewModel.SaveStereotypeDataId = dataId;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("UcProjectTree_SelectionChanged异常:" + ex.Message);
        }
    }


    /// <summary>
    /// dataId is the element being numbered. The tree focus, the editor's display id and the
    /// table's save id all use its owner's id, and the table is filled from the element id itself.
    /// </summary>
    public void InitData(string dataId)
    {
        try
        {
            InitSingleTreeData();

            SetTreeSelectNode(dataId);
            // If dataId never resolved, CurrentData is null here, so the call throws and the catch
            // below skips the remaining steps.
            NumSchemaEditViewModel.DisplaySelectDataId = CurrentData.OwnerId;
            NumSchemaEditViewModel.InitData(CustomNumberingData, FilterSchemaId);
            DataTableViewModel.InitData(dataId, FilterSchemaId, SchemaProperty);
            DataTableViewModel.DefaultRuleJson = CustomNumberingData;
        }
        catch (Exception ex)
        {
            Console.WriteLine("自定义编号InitData(string dataId)异常:" + ex.Message);
        }
    }


    /// <summary>
    /// 获取对象对应的相关的构直接拥有NumberOwner的数据
    /// </summary>
    private void GetDataApplyNumberOwnerStereotype(string treeDataId)
    {
        // The item counts as the owner if its Applied Stereotype value contains the NumberOwner id
        // as a substring. Only when its schema generalizes from FilterSchemaId does the search
        // continue up to its ancestors.
        CustomNumberingData = string.Empty;
        NumberOwnerStereotypeData = null;
        DataItem findData;

        if (SingleApp.Instance().CurrentWork.TryGetDataItem(treeDataId, out findData))
        {
            DataProperty property;

            if (findData.TryGetDataProperty("Applied Stereotype", out property))
            {
                string numberOwnerId = CustomizationExtend.ToStereotypeId("NumberOwner");
                if (property.Value.Contains(numberOwnerId))
                {
                    NumberOwnerStereotypeData = findData;
                }
            }
            if (NumberOwnerStereotypeData == null && CustomizationExtend.IsGeneralizationFrom(findData.SchemaId, FilterSchemaId))
            {
                TryGetOwnerDataContainNumberOwner(findData);
            }

        }
        if (NumberOwnerStereotypeData != null)
        {
            DataProperty propertyValue;
            if (ExtendMethodService.TryGetDataProperty(NumberOwnerStereotypeData, PropertyKind.customNumberingData.ToString(), out propertyValue))
            {
                CustomNumberingData = propertyValue.Value;
            }
        }
    }


    /// <summary>
    /// Recursively climbs the OwnerId chain, starting at data's owner rather than data itself. It
    /// stops at the first item with the NumberOwner stereotype, at an empty OwnerId or at an id
    /// that does not resolve. Example: E is owned by P, which is owned by R, and only R has the
    /// stereotype, so NumberOwnerStereotypeData becomes R.
    /// </summary>
    private void TryGetOwnerDataContainNumberOwner(DataItem data)
    {
        DataItem findData;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out findData))
        {
            bool canFind = true;
            DataProperty property;
            if (findData.TryGetDataProperty("Applied Stereotype", out property))
            {
                string numberOwnerId = CustomizationExtend.ToStereotypeId("NumberOwner");
                if (property.Value.Contains(numberOwnerId))
                {
                    NumberOwnerStereotypeData = findData;
                    canFind = false;
                    return;
                }
            }

            if (canFind && !string.IsNullOrEmpty((findData.OwnerId)))
            {
                TryGetOwnerDataContainNumberOwner(findData);
            }
        }
    }

    /// <summary>
    /// Unlike GetDataApplyNumberOwnerStereotype, this skips the item itself and the FilterSchemaId
    /// check, searches ancestors only, and records the item in CurrentData.
    /// </summary>
    private void GetStereotypeNumberOwner(string dataId)
    {
        CustomNumberingData = string.Empty;
        NumberOwnerStereotypeData = null;
        DataItem findData;

        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out findData))
        {
            CurrentData = findData;
            TryGetOwnerDataContainNumberOwner(findData);

        }
        if (NumberOwnerStereotypeData != null)
        {
            DataProperty propertyValue;
            if (NumberOwnerStereotypeData.TryGetDataProperty(PropertyKind.customNumberingData.ToString(), out propertyValue))
            {
                CustomNumberingData = propertyValue.Value;
            }
        }
    }
    private void SetTreeSelectNode(string dataId)
    {
        try
        {
            GetStereotypeNumberOwner(dataId);
            // Saving and tree focus both target the element's owner, not the element.
            DataTableViewModel.SaveStereotypeDataId = CurrentData.OwnerId;
            SingleSelectedViewModel.SetFocusedNode(CurrentData?.OwnerId);
        }
        catch (Exception ex)
        {
            Console.WriteLine("SetTreeSelectNode(string dataId)异常:" + ex.Message);
        }
    }
    #endregion
}
