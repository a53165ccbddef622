/*
 * Drives a panel that lists the properties an element gets from its classifiers, and edits the
 * slots and slot values that give those properties values on that element. Show stores the element
 * and rebuilds ListPropertyDatas. In that list each property appears as itself, or as its slot
 * once the element has a slot whose definingFeature names it. Selecting a slot node loads the
 * slot's value children into ListSlotValueDatas. The create, delete, add and remove methods and
 * the two edit handlers change the model through the tree service and then rebuild the lists. All
 * of them work from the shared selected node, selected value row and CurrentDataItem, which Show
 * sets first.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcSlotTabViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// The element whose slots are shown. Only Show sets it, and each rebuild of
        /// ListPropertyDatas reads it, so a later Show with null keeps the previous element.
        /// </summary>
        private DataItem CurrentDataItem;
        /// <summary>
        /// Receives, in order, the create-slot, edit-slot, delete-slot and operate-value flags
        /// after a slot is created or deleted, because the flag properties below raise no change
        /// notification.
        /// </summary>
        public Action<bool, bool, bool, bool> SetSelectedPropertyDataAction;

        public UcSlotTabViewModel()
        {
            // Both lists exist from construction, so handlers can call Clear, AddRange and Remove
            // on ListSlotValueDatas before any Show.
            ListPropertyDatas = new ObservableCollection<MTreeNodeEntity>();
            ListSlotValueDatas = new ObservableCollection<SlotValueEntity>();
        }
        public override string Key { get { return "UcSlotTab"; } }

        /// <summary>
        /// A null item is ignored, which leaves both the stored element and the current lists
        /// unchanged.
        /// </summary>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            if (dataItem != null)
            {
                CurrentDataItem = dataItem;
                GetPropertyDatasByBusData(dataItem);
            }
        }

        private ObservableCollection<MTreeNodeEntity> _ListPropertyDatas;
        /// <summary>
        /// 属性
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> ListPropertyDatas
        {
            get => _ListPropertyDatas;
            set { this.RaiseAndSetIfChanged(ref _ListPropertyDatas, value); }
        }

        private ObservableCollection<SlotValueEntity> _ListSlotValueDatas;
        /// <summary>
        /// 属性值
        /// </summary>
        public ObservableCollection<SlotValueEntity> ListSlotValueDatas
        {
            get => _ListSlotValueDatas;
            set { this.RaiseAndSetIfChanged(ref _ListSlotValueDatas, value); }
        }

        /// <summary>
        /// The selected row of ListPropertyDatas: either a property node, whose DataId is the
        /// property, or a slot node, whose DataId is the slot. In both cases OwnerId is the
        /// property's type id.
        /// </summary>
        private MTreeNodeEntity _SelectedPropertyData;
        public MTreeNodeEntity SelectedPropertyData
        {
            get => _SelectedPropertyData;
            // The setter raises no change notification. A null value only clears the field and
            // leaves the value table as it was, which matters when a rebuild makes the list box
            // drop its selection.
            set
            {
                _SelectedPropertyData = value;
                if (value != null)
                { 
                    // Each non-null assignment through the property clears and reloads the value
                    // table. This is why the edit handlers restore the selection through the field
                    // instead.
                    OnSelectedPropertyDataChanged();
                }
            }
        }

        /// <summary>
        /// The selected row of the value table. Editing and removing values act on this row.
        /// </summary>
        private SlotValueEntity _SelectedSlotValueData;
        public SlotValueEntity SelectedSlotValueData
        {
            get => _SelectedSlotValueData;
            set
            {
                _SelectedSlotValueData = value;
            }
        }

        /// <summary>
        /// These four flags change only in SetButtonEnable and have getters only. A slot node turns
        /// on delete, edit and value operations. Any other node turns on only slot creation.
        /// </summary>
        private bool _IsCreateSlot;
        public bool IsCreateSlot
        {
            get => _IsCreateSlot;
        }
        private bool _IsEditSlot;
        public bool IsEditSlot
        {
            get => _IsEditSlot;
        }

        private bool _IsDeleteSlot;
        public bool IsDeleteSlot
        {
            get => _IsDeleteSlot;
        }

        private bool _IsOperateValue;
        public bool IsOperateValue
        {
            get => _IsOperateValue;
        }

        /// <summary>
        /// 获取属性类型数据信息
        /// </summary>
        /// <returns></returns>
        public string GetPropertyTypeDataInfo()
        {
            // Returns an empty string when nothing is selected or the node no longer resolves in
            // the current work.
            string propertyTypeDataInfo = string.Empty;
            if (_SelectedPropertyData != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem currentPropertyData))
            {
                //属性 
                if (CustomizationExtend.IsGeneralizationFrom(currentPropertyData.SchemaId, CustomizationExtend.ToSchemaId("Property"), false))
                {
                    // A plain property node shows its own caption.
                    propertyTypeDataInfo = currentPropertyData.GetCaptionOfNode();
                }
                //属性插槽
                else
                {
                    // A slot node shows the caption of the property its definingFeature points to.
                    // The result stays empty if that property is missing.
                    if (ExtendMethodService.TryGetDataProperty(currentPropertyData, "definingFeature", out DataProperty definingFeatureProperty)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, definingFeatureProperty.Value, out DataItem definingFeatureData))
                    {
                        propertyTypeDataInfo = definingFeatureData.GetCaptionOfNode();
                    }
                }
            }
            return propertyTypeDataInfo;
        }

        /// <summary>
        /// 获取属性值类型对应的编辑控件
        /// </summary>
        /// <returns></returns>
        public DataGridEditType GetCurrentPropertyDataValueEdit()
        {
            // TextEdit is both the result with no selection and the fallback for types the switch
            // does not map.
            DataGridEditType dataGridEditType = DataGridEditType.TextEdit;
            if (_SelectedPropertyData != null)
            {
                // OwnerId holds the property's "type" value, so the editor follows the declared
                // type whether the node is a property or its slot. For example, a Boolean type
                // gives BoolEdit and an enumeration gives ComboxEdit.
                MetaDataType currentDataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, _SelectedPropertyData.OwnerId);
                switch (currentDataType)
                {
                    case MetaDataType.Integer:
                        dataGridEditType = DataGridEditType.IntergerEdit;
                        break;
                    case MetaDataType.String:
                    case MetaDataType.Time:
                        dataGridEditType = DataGridEditType.TextEdit;
                        break;
                    case MetaDataType.Real:
                    case MetaDataType.UnlimitedNatural:
                        dataGridEditType = DataGridEditType.RealEdit;
                        break;
                    case MetaDataType.Enumeration:
                        dataGridEditType = DataGridEditType.ComboxEdit;
                        break;
                    case MetaDataType.Boolean:
                        dataGridEditType = DataGridEditType.BoolEdit;
                        break;
                    case MetaDataType.Type:
                        dataGridEditType = DataGridEditType.ButtonEdit;
                        break;
                    default:
                        dataGridEditType = DataGridEditType.TextEdit;
                        break;
                }
            }
            return dataGridEditType;
        }

        /// <summary>
        /// 获取当前属性值的枚举成员字典
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetCurrentPropertyDataEnums()
        {
            // Maps each child of the selected property's type to its Value, keyed by Id. For an
            // enumeration type these are the literals that the combo box offers. The map is empty
            // when nothing is selected or the type has no children.
            Dictionary<string, string> PropertyDataEnums = new Dictionary<string, string>();
            if (_SelectedPropertyData != null && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, _SelectedPropertyData.OwnerId, out List<DataItem> TypeValues))
            {
                foreach (DataItem data in TypeValues)
                {
                    // The indexer assignment means a repeated Id overwrites the earlier entry
                    // instead of throwing.
                    PropertyDataEnums[data.Id] = data.Value;
                }
            }
            return PropertyDataEnums;
        }

        /// <summary>
        /// Writes edited text into the selected value item, refreshes the value and its slot in the
        /// tree, rebuilds the property list and patches the shown text of the edited row. Nothing
        /// happens without a selected value row, and any exception is only written to the console.
        /// </summary>
        public void TextChangedOfSlotValue(string newText)
        {
            try
            {
                if (_SelectedSlotValueData != null)
                {
                    string modifyDataId = _SelectedSlotValueData.ID;
                    if (_SelectedPropertyData != null)
                    {
                        // The type decides whether the text is usable. Other types pass any text
                        // through unchanged, including an empty string.
                        MetaDataType currentDataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, _SelectedPropertyData.OwnerId);
                        switch (currentDataType)
                        {
                            case MetaDataType.Integer:
                                // An emptied integer cell is not written, so the stored value
                                // keeps its previous number.
                                if (string.IsNullOrEmpty(newText))
                                    return;
                                break;
                            case MetaDataType.Real:
                                if (string.IsNullOrEmpty(newText))
                                    return;
                                // A real without a decimal point gains ".0". For example, "3" is
                                // stored as "3.0", while "2.5" stays as typed.
                                if (!newText.Contains("."))
                                    newText = newText + ".0";
                                break;
                            default:
                                break;
                        }
                        // The item's Value and its "value" property are both set to the same text
                        // before the tree is told about the change.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, modifyDataId, out DataItem operateData))
                        {
                            operateData.Value = newText;
                            operateData.TrySetDataPropertyValue("value", newText);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(operateData);
                        }

                        //修改属性插槽
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem propertyData))
                        {
                            // The owning slot node is refreshed as well, so its caption can follow
                            // the new value.
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(propertyData);
                        }
                    }

                    // The rebuild runs before the displayed value is patched, and the patch looks
                    // the row up by the slot value's ID captured above, because the rebuild does
                    // not touch ListSlotValueDatas. The slot is selected again in the rebuilt list
                    // through the field: the setter would reload the values under the open edit.
                    string selectedDataId = _SelectedPropertyData?.DataId;
                    GetPropertyDatasByBusData(CurrentDataItem);
                    _SelectedPropertyData = ListPropertyDatas.ToList().Find(o => o.DataId == selectedDataId);

                    // With no property node selected, the model write above is skipped, but the
                    // row's shown text still changes here.
                    SlotValueEntity modifyValue = ListSlotValueDatas.ToList().Find(o => o.ID == modifyDataId);
                    if (modifyValue != null)
                    {
                        modifyValue.DisplayValue = newText;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed edit leaves the row and the model as far as
                // they got.
                Console.WriteLine("TextChangedOfSlotValue异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Handles both kinds of combo box in the value table. Keys "0" and "1" go down the text
        /// path, where the shown value is written as literal text. Any other key is taken as the Id
        /// of a chosen enumeration member.
        /// </summary>
        public void ComBoxSelectedChangedOfSlotValue(string selectedKey, string selectedValue)
        {
            try
            {
                if (_SelectedSlotValueData != null)
                {
                    // The value row's Id is read before the rebuild, because the row is looked up
                    // again afterwards by this Id.
                    string modifyDataId = _SelectedSlotValueData.ID;
                    //值发生修改的ComboBox
                    if (selectedKey == "0" || selectedKey == "1")
                    {
                        // Here selectedValue, not the key, becomes the stored text, with the type
                        // checks of the text path applied.
                        TextChangedOfSlotValue(selectedValue);
                    }
                    //枚举的ComboBox
                    else
                    {
                        // If the value item no longer resolves, the model is not changed, but the
                        // list is still rebuilt and patched below.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, modifyDataId, out DataItem modifyData))
                        {
                            // An enumeration value keeps the chosen member's Id in "instance" and
                            // its name as the item's own Value.
                            modifyData.TrySetDataPropertyValue("instance", selectedKey);
                            modifyData.Value = selectedValue;
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(modifyData);
                        }

                        //修改属性插槽
                        if (_SelectedPropertyData != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem propertyData))
                        {
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(propertyData);
                        }

                        // As in the text path, the selection is put back through the field so the
                        // setter does not reload the value table during the edit.
                        string selectedDataId = _SelectedPropertyData?.DataId;
                        GetPropertyDatasByBusData(CurrentDataItem);
                        _SelectedPropertyData = ListPropertyDatas.ToList().Find(o => o.DataId == selectedDataId);

                        SlotValueEntity ModifyValue = ListSlotValueDatas.ToList().Find(o => o.ID == modifyDataId);
                        // The row shows the chosen member's Value, looked up again by its Id. The
                        // row is left as it was if the key does not resolve.
                        if (ModifyValue != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, selectedKey, out DataItem selectedData))
                        {
                            ModifyValue.DisplayValue = selectedData.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ComBoxSelectedChangedOfSlotValue异常:" + ex.Message);
            }
        }

        //获取当前具体事务已创建的属性值节点
        private void GetPropertyDatasByBusData(DataItem MainData)
        {
            // Gathers nodes into a plain list first. When the element has no "classifier" list of
            // ids, or the data access service is unavailable, the panel ends up with an empty
            // list.
            List<MTreeNodeEntity> PropertyDatas = new List<MTreeNodeEntity>();
            if (ExtendMethodService.TryGetDataProperty(MainData, "classifier", out DataProperty classifierProperty)
                && GeneralExtensionClass.IsGuids(classifierProperty.Value, out List<string> classifierIds)
                && DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess service))
            {
                // Each classifier adds its properties in turn. Nodes already present by DataId are
                // skipped, so a property reached through two classifiers is listed once.
                foreach (var childId in classifierIds)
                {
                    List<string> childPropertyIds = new List<string>();
                    // Direct children of the classifier whose schema derives from Property.
                    List<DataItem> classifierChildDatas = service.GetChildDataItemsByGeneralSchemaId(childId, CustomizationExtend.ToSchemaId("Property"), false);
                    if (classifierChildDatas?.Count > 0)
                    {
                        // The ids are collected first, so the association ends and inherited
                        // properties below can be checked against them for duplicates.
                        childPropertyIds.AddRange(classifierChildDatas.Select(x => x.Id).ToList());
                    }

                    //获取关联的属性的ID
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childId, out DataItem classifierChild) && CustomizationExtend.IsGeneralizationFrom(classifierChild.SchemaId, CustomizationExtend.ToSchemaId("Association"), false)
                        && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess)
                        && GeneralExtensionClass.IsGuids(dataPropertyAccess.GetRealValueOfProperty(classifierChild, "memberEnd"), out List<string> refAssociationIds))
                    {
                        // For an association classifier, its memberEnd ids are added too, but only
                        // those that resolve in the current work and are not already listed.
                        foreach (var memberEnd in refAssociationIds)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, memberEnd, out DataItem memberEndData))
                            {
                                if (!childPropertyIds.Contains(memberEnd))
                                {
                                    childPropertyIds.Add(memberEnd);
                                }
                            }
                        }
                    }

                    //获取继承的属性的ID
                    List<DataItem> dataGeneralizationChildren = service.GetInheritedDataItemsByGeneralization(childId);
                    // Inherited items that are properties are added after the classifier's own
                    // ones. The list is also used below to mark inherited names.
                    foreach (var childData in dataGeneralizationChildren)
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(childData.SchemaId, CustomizationExtend.ToSchemaId("Property"), false))
                        {
                            if (!childPropertyIds.Contains(childData.Id))
                            {
                                childPropertyIds.Add(childData.Id);
                            }
                        }
                    }

                    //获取属性插槽
                    List<DataItem> SlotDatas = service.GetChildDataItemsByGeneralSchemaId(MainData.Id, CustomizationExtend.ToSchemaId("Slot"), false);

                    //封装属性节点
                    foreach (var propertyId in childPropertyIds)
                    {
                        // An id that no longer resolves is skipped silently.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out DataItem propertyData))
                        {
                            string ownerId = string.Empty;
                            // The property's "type" becomes OwnerId for both node kinds. With no
                            // "type", OwnerId is empty, and the editor lookups fall back to their
                            // defaults.
                            if (ExtendMethodService.TryGetDataProperty(propertyData, "type", out DataProperty typeProperty))
                            {
                                ownerId = typeProperty.Value;
                            }

                            //未添加的属性节点
                            if (IsAddPropertyData(propertyId, SlotDatas, out DataItem ElementData))
                            {
                                // A property without a slot on the element. Id is a fresh GUID on
                                // every rebuild, so selection is always matched by DataId, never
                                // by Id.
                                MTreeNodeEntity ElementPropertyVm = new MTreeNodeEntity();
                                ElementPropertyVm.Id = Guid.NewGuid().ToString();
                                ElementPropertyVm.DataId = propertyId;
                                ElementPropertyVm.KindID = propertyData.SchemaId;
                                // Inherited properties get a "^" in front of their caption. For
                                // example, an inherited property captioned "speed" is listed as
                                // "^speed".
                                ElementPropertyVm.Name = dataGeneralizationChildren.Exists(o => o.Id == propertyId) ? "^" + propertyData.GetCaptionOfNode() : propertyData.GetCaptionOfNode();
                                ElementPropertyVm.OwnerId = ownerId;
                                if (!PropertyDatas.Exists(o => o.DataId == propertyId))
                                {
                                    PropertyDatas.Add(ElementPropertyVm);
                                }
                            }
                            //已添加的属性插槽节点
                            else
                            {
                                // A property that already has a slot on the element is shown as
                                // the slot itself, so DataId and the caption come from the slot,
                                // not from the property.
                                MTreeNodeEntity ElementSlotNode = new MTreeNodeEntity();
                                ElementSlotNode.Id = Guid.NewGuid().ToString();
                                ElementSlotNode.DataId = ElementData.Id;
                                ElementSlotNode.OwnerId = ownerId;
                                ElementSlotNode.KindID = ElementData.SchemaId;
                                ElementSlotNode.Name = ElementData.GetCaptionOfNode();
                                if (!PropertyDatas.Exists(o => o.DataId == ElementSlotNode.DataId))
                                {
                                    PropertyDatas.Add(ElementSlotNode);
                                }
                            }
                        }
                    }
                }
            }
            // The list is replaced, not cleared and refilled, so a single property change reaches
            // the view; the list box drops its selection (SelectedPropertyData) with the old list.
            ListPropertyDatas = new ObservableCollection<MTreeNodeEntity>(PropertyDatas);
        }

        /// <summary>
        /// Returns true when no slot on the element has a definingFeature equal to the property id,
        /// meaning the property still lacks a slot. On false, slotData is the first matching slot.
        /// </summary>
        private bool IsAddPropertyData(string propertyDataId, List<DataItem> SlotDatas, out DataItem slotData)
        {
            slotData = null;
            //从属性插槽节点中查询，是否对应存在插槽节点，存在则属于已添加的属性插槽节点
            if (SlotDatas?.Count > 0)
            {
                // The loop stops at the first match, so a second slot for the same property is
                // never shown.
                foreach (DataItem sData in SlotDatas)
                {
                    if (ExtendMethodService.TryGetDataProperty(sData, "definingFeature", out DataProperty definingFeature) && definingFeature.Value == propertyDataId)
                    {
                        slotData = sData;
                        break;
                    }
                }
            }
            return slotData == null;
        }

        /// <summary>
        /// Runs as async void from the property setter. The caller does not wait, and errors are
        /// only logged. Creating a value for a Type property can wait on a selection dialog before
        /// the table fills.
        /// </summary>
        private async void OnSelectedPropertyDataChanged()
        {
            try
            {
                //清空属性值数据
                ListSlotValueDatas.Clear();

                // The flags are refreshed for both node kinds, but only a slot node loads values.
                if (_SelectedPropertyData != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem selectedPropertyData))
                {
                    //刷新属性按钮状态
                    SetButtonEnable(selectedPropertyData.Id);

                    //属性插槽
                    if (CustomizationExtend.IsGeneralizationFrom(selectedPropertyData.SchemaId, CustomizationExtend.ToSchemaId("Slot"), false))
                    {
                        // The slot's existing value children are listed when it has any.
                        if (TryFindValueDatasBySlot(selectedPropertyData.Id, out List<DataItem> SlotChildDatas, out List<string> ChildValues))
                        {
                            List<SlotValueEntity> SlotValues = OrganizationSlotValueEntitys(SlotChildDatas);
                            ListSlotValueDatas.AddRange(SlotValues);
                        }
                        //插槽新建时，直接添加一个属性值
                        else
                        {
                            // A slot with no children gets one default value made for the
                            // property's type. If nothing can be created, the created item is null
                            // and its row is built from null.
                            DataItem data = await CreateNewDataByDataTypeAsync(_SelectedPropertyData.OwnerId, selectedPropertyData.Id);
                            List<DataItem> slotChildDatas = new List<DataItem>() { data };
                            List<SlotValueEntity> slotValues = OrganizationSlotValueEntitys(slotChildDatas);
                            ListSlotValueDatas.AddRange(slotValues);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnSelectedPropertyDataChanged异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Leaves the flags untouched when the id does not resolve.
        /// </summary>
        private void SetButtonEnable(string dataId)
        {
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem selectedPropertyData))
            {
                //属性插槽
                if (CustomizationExtend.IsGeneralizationFrom(selectedPropertyData.SchemaId, CustomizationExtend.ToSchemaId("Slot"), false))
                {
                    // A slot node allows deleting, editing and value operations, but not another
                    // slot for it.
                    _IsCreateSlot = false;
                    _IsDeleteSlot = true;
                    _IsEditSlot = true;
                    _IsOperateValue = true;
                }
                else
                {
                    // A property node only allows creating its slot.
                    _IsCreateSlot = true;
                    _IsEditSlot = false;
                    _IsDeleteSlot = false;
                    _IsOperateValue = false;
                }
            }
        }

        /// <summary>
        /// 根据属性插槽ID查询属性值
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="SlotChildDatas"></param>
        /// <param name="ChildValues"></param>
        /// <returns></returns>
        private bool TryFindValueDatasBySlot(string slotId, out List<DataItem> SlotChildDatas, out List<string> ChildValues)
        {
            // Both lists are new on each call, so a missing slot yields two empty lists and false.
            SlotChildDatas = new List<DataItem>();
            ChildValues = new List<string>();
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, slotId, out List<DataItem> slotChildDatas))
            {
                // Every child of the slot counts as a value, whatever its schema.
                foreach (var childData in slotChildDatas)
                {
                    SlotChildDatas.Add(childData);

                    //s属性值节点（可以获取到使用的子属性节点）
                    if (ExtendMethodService.TryGetDataProperty(childData, "instance", out DataProperty instanceProperty))
                    {
                        // A child with an "instance" reference contributes the referenced item's
                        // "value", if that item resolves and has one.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceProperty.Value, out DataItem data)
                            && ExtendMethodService.TryGetDataProperty(data, "value", out DataProperty value))
                            ChildValues.Add(value.Value);
                    }
                    //属性值节点
                    else
                    {
                        // Other children contribute their own "value" property, when present.
                        if (ExtendMethodService.TryGetDataProperty(childData, "value", out DataProperty value))
                            ChildValues.Add(value.Value);
                    }
                }
            }
            // The result depends only on whether the slot has children, not on whether any text
            // values were found.
            return SlotChildDatas.Count > 0;
        }

        /// <summary>
        /// Turns value items into table rows. An empty or null list gives an empty list of rows.
        /// </summary>
        private List<SlotValueEntity> OrganizationSlotValueEntitys(List<DataItem> slotChildDatas)
        {
            List<SlotValueEntity> childValueEntitys = new List<SlotValueEntity>();
            if (slotChildDatas?.Count > 0)
            {
                foreach (var data in slotChildDatas)
                {
                    SlotValueEntity slotValueEntity = new SlotValueEntity();
                    slotValueEntity.ID = data.Id;
                    // Name keeps the raw Value, while Value and DisplayValue start equal to the
                    // caption-based display text.
                    slotValueEntity.Name = data.Value;
                    string displayValue = GetSlotDisplayName(data);
                    slotValueEntity.Value = displayValue;
                    slotValueEntity.DisplayValue = displayValue;
                    childValueEntitys.Add(slotValueEntity);
                }
            }
            return childValueEntitys;
        }

        /// <summary>
        /// For example, a caption of "\"red\"" is shown as red.
        /// </summary>
        private string GetSlotDisplayName(DataItem data)
        {
            string displayName = data.GetCaptionOfNode();
            // Quote marks are removed so that string literals show without their quotes; the
            // instance caption is used only when the caption is then empty, as with an
            // unnamed InstanceValue.
            displayName = displayName.Replace("\"", "");
            if (string.IsNullOrEmpty(displayName) && ExtendMethodService.TryGetDataProperty(data, "instance", out DataProperty instanceProperty)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceProperty.Value, out DataItem instanceData))
            {
                displayName = instanceData.GetCaptionOfNode();
            }
            return displayName;
        }

        /// <summary>
        /// 创建属性插槽
        /// </summary>
        public async void CreateSlotData()
        {
            try
            {
                if (_SelectedPropertyData != null)
                {
                    DataItem slotData = null;
                    string PropertyValueId = _SelectedPropertyData.DataId;
                    // The slot schema is chosen for the element's schema, and the slot is created
                    // under the element itself.
                    slotData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, GetCreatedSlotSchemaId(CurrentDataItem), CurrentDataItem.Id);
                    if (slotData != null)
                    {
                        // definingFeature ties the slot to the selected property. The rebuild uses
                        // it to show the slot in the property's place.
                        slotData.TrySetDataPropertyValue("definingFeature", PropertyValueId);

                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentDataItem.Id, out BusinessModel modelData))
                        {
                            // The slot and a createRef relation from the property to the slot are
                            // added to the element's package model. This happens only when that
                            // model is found, and the tree node is added in either case.
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, modelData.Id, slotData);
                            DataRelation createRef = new DataRelation { SourceId = PropertyValueId, TargetId = slotData.Id, RelationType = "createRef" };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, modelData.Id, createRef);
                        }

                        ProductTreeServiceProxyer.Instance().AddTreeNode(slotData, TreeOperate.Modify);
                    }

                    //默认新建一个属性值
                    DataItem slotValueData = await CreateNewDataByDataTypeAsync(_SelectedPropertyData.OwnerId, slotData.Id);

                    if (slotValueData != null)
                    {
                        // The slot's "value" holds the ids of its value children, as the table's editor writes it.
                        slotData.TrySetDataPropertyValue("value", slotValueData.Id);
                        //组织属性值节点显示数据
                        List<DataItem> slotChildDatas = new List<DataItem>() { slotValueData };
                        // These rows are shown at once, and are replaced when the slot node is
                        // selected below.
                        List<SlotValueEntity> slotValues = OrganizationSlotValueEntitys(slotChildDatas);
                        ListSlotValueDatas.AddRange(slotValues);
                        // The rebuild shows the property as its new slot, so the slot id can be
                        // found in the list.
                        GetPropertyDatasByBusData(CurrentDataItem);

                        if (slotData != null)
                        {
                            // Selecting through the property setter reloads the value table from
                            // the slot's children. The action then reports the slot's flags.
                            SetCurrentFocusedPropertyData(slotData.Id);
                            TriggerSetSelectedPropertyDataAction(slotData.Id);
                        }
                    }
                    else
                    {
                        // Removes the slot that has no value, so no empty slot stays in the model.
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(slotData, TreeOperate.Modify);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CreateSlotData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Picks the schema for a new slot on this element. The customization service offers
        /// schemas derived from Slot for the element's schema.
        /// </summary>
        private string GetCreatedSlotSchemaId(DataItem data)
        {
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess service))
            {
                List<CustomizationItem> customizationItems = service.GetCreateElementsByGeneralized(data.SchemaId, CustomizationExtend.ToSchemaId("Slot"));
                if (customizationItems.Count > 0)
                {
                    // An element derived from ActualOrganization always gets
                    // ActualOrganizationRole when any candidate exists. Other elements get the
                    // first candidate.
                    if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ActualOrganization"), false))
                    {
                        return CustomizationExtend.ToSchemaId("ActualOrganizationRole");
                    }
                    else
                    {
                        return customizationItems[0].Id;
                    }
                }
            }
            // The plain Slot schema is used when the service is unavailable or offers no
            // candidates.
            return CustomizationExtend.ToSchemaId("Slot");
        }

        /// <summary>
        /// Selects the node whose DataId matches, through the property so that the value table
        /// reloads. Nothing changes if no node matches.
        /// </summary>
        private void SetCurrentFocusedPropertyData(string focusedDataId)
        {
            if (ListPropertyDatas?.Count > 0)
            {
                MTreeNodeEntity? currentFocusedProperty = ListPropertyDatas.ToList().Find(o => o.DataId == focusedDataId);
                if (currentFocusedProperty != null)
                {
                    SelectedPropertyData = currentFocusedProperty;
                }
            }
        }

        /// <summary>
        /// 删除属性插槽
        /// </summary>
        public void DeleteSlotData()
        {
            // Only acts when the selected node is a slot.
            if (_SelectedPropertyData != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem selectedSlotData)
                    && CustomizationExtend.IsGeneralizationFrom(selectedSlotData.SchemaId, CustomizationExtend.ToSchemaId("Slot"), false))
            {
                // The slot's property id is read before deletion, so its plain property node can
                // be selected after the rebuild.
                ExtendMethodService.TryGetDataProperty(selectedSlotData, "definingFeature", out DataProperty definingFeature);

                // Once the slot is gone from the tree, the rebuild below finds no slot for that
                // property and lists it as a property again.
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(selectedSlotData, TreeOperate.Modify);
                if (CurrentDataItem != null)
                {
                    GetPropertyDatasByBusData(CurrentDataItem);
                }
                ListSlotValueDatas?.Clear();
                // Selecting the property node clears the value table and sets the create-only
                // flags, which the action then reports.
                SetCurrentFocusedPropertyData(definingFeature.Value);
                TriggerSetSelectedPropertyDataAction(definingFeature.Value);
            }
        }

        /// <summary>
        /// 编辑属性插槽
        /// </summary>
        public void EidtSlotData()
        {

        }

        /// <summary>
        /// 增加属性值
        /// </summary>
        public async void AddSlotValue()
        {
            try
            {
                // The selected node's DataId is used as the owner, so the new value goes under the
                // slot that the table shows.
                if (_SelectedPropertyData != null)
                {
                    //ownerId为对象的类型ID
                    DataItem data = await CreateNewDataByDataTypeAsync(_SelectedPropertyData.OwnerId, _SelectedPropertyData.DataId);
                    // No row is added when no value could be created, for example after a
                    // cancelled Type dialog.
                    if (data != null)
                    {
                        // The new value's id is appended to the ids already in the slot's "value".
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedPropertyData.DataId, out DataItem slotData) && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                            slotData.TrySetDataPropertyValue("value", string.Join(";", propertyAccess.GetRealValueOfProperty(slotData, "value").ToListBySplit().Append(data.Id)));
                        // Only the new row is appended. Existing rows stay in place and no rebuild
                        // happens here.
                        List<DataItem> slotChildDatas = new List<DataItem>() { data };
                        List<SlotValueEntity> slotValues = OrganizationSlotValueEntitys(slotChildDatas);
                        ListSlotValueDatas.AddRange(slotValues);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddSlotValue()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 编辑属性值
        /// </summary>
        public void EditSlotValue()
        { 

        }

        /// <summary>
        /// 删除属性值
        /// </summary>
        public void RemoveSlotValue()
        {
            try
            {
                if (_SelectedSlotValueData != null)
                {
                    // Both the value item and its owning slot must resolve before the model is
                    // changed.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _SelectedSlotValueData.ID, out DataItem removeData)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, removeData.OwnerId, out DataItem ownerData))
                    {
                        // The value is deleted from the tree before its id is stripped from the
                        // owner's "value". For example, with ids a, b and c, removing b leaves
                        // "a;c".
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(removeData, TreeOperate.Modify);
                        // The removed value's id is taken out of the slot's "value", as 新增值 appends it.
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                            ownerData.TrySetDataPropertyValue("value", string.Join(";", propertyAccess.GetRealValueOfProperty(ownerData, "value").ToListBySplit().Where(o => o != removeData.Id)));
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(ownerData);
                    }

                    // The row leaves the table even when the model items did not resolve.
                    ListSlotValueDatas.Remove(_SelectedSlotValueData);
                    // The rebuild replaces the property list and the list box drops its selection,
                    // but the field keeps the previous node.
                    GetPropertyDatasByBusData(CurrentDataItem);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RemoveSlotValue()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Creates the default value item for a type under ownerId and returns it, or null when no
        /// value applies. Each successful creation refreshes both the new item and its owner in the
        /// tree.
        /// </summary>
        private async Task<DataItem> CreateNewDataByDataTypeAsync(string dataTypeId, string ownerId)
        {
            DataItem CreatedData = null;
            // The type's meta kind picks the literal schema and its starting value.
            MetaDataType currentDataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, dataTypeId);
            switch (currentDataType)
            {
                case MetaDataType.Integer:
                    DataItem data_int = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralInteger")).CreateNew(ownerId);
                    // Integers start at "0", reals and unlimited naturals at "0.0", booleans at
                    // "False" and strings or times at an empty string.
                    data_int.Value = "0";
                    CreatedData = data_int;
                    break;
                case MetaDataType.String:
                case MetaDataType.Time:
                    DataItem data_string = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralString")).CreateNew(ownerId);
                    data_string.Value = "";
                    CreatedData = data_string;
                    break;
                case MetaDataType.Real:
                case MetaDataType.UnlimitedNatural:
                    DataItem data_float = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralReal")).CreateNew(ownerId);
                    data_float.Value = "0.0";
                    CreatedData = data_float;
                    break;
                case MetaDataType.Enumeration:
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataTypeId, out DataItem refData))
                    {
                        DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataTypeId, out List<DataItem> enumMembers);
                        DataItem data_enum = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue")).CreateNew(ownerId);
                        // An enumeration value starts at the type's first member, storing the
                        // member's Id in "instance" and its Value as the item's name. A type with
                        // no members creates no value.
                        if (enumMembers.Count > 0)
                        {
                            data_enum.Value = enumMembers[0].Value;
                            data_enum.TrySetDataPropertyValue("instance", enumMembers[0].Id);
                            CreatedData = data_enum;
                        }
                    }
                    break;
                case MetaDataType.Boolean:
                    DataItem data_bool = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralBoolean")).CreateNew(ownerId);
                    data_bool.Value = "False";
                    CreatedData = data_bool;
                    break;
                case MetaDataType.Type:
                    // A Type value needs the user to pick an instance in a dialog. An empty pick
                    // creates nothing.
                    string instanceData_id = await SelectInstanceDataAsync(dataTypeId);
                    if (!string.IsNullOrEmpty(instanceData_id))
                    {
                        DataItem data_element = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue")).CreateNew(ownerId);
                        data_element.TrySetDataPropertyValue("instance", instanceData_id);
                        // Named after the picked instance, as an enumeration value is after its literal.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceData_id, out DataItem pickedData))
                            data_element.Value = pickedData.Value;
                        CreatedData = data_element;
                    }
                    break;
                default:
                    break;
            }
            // Null results skip the tree refresh, so callers see null and nothing is reported to
            // the tree.
            if (CreatedData != null)
            {
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(CreatedData);
                // The owner is refreshed as well, so a slot can show its new value.
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem ownerData))
                {
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(ownerData);
                }
            }
            return CreatedData;
        }

        /// <summary>
        /// Opens a modal single-selection dialog over the project tree and returns the chosen id.
        /// It returns an empty string on cancel or on any exception.
        /// </summary>
        private async Task<string> SelectInstanceDataAsync(string dataTypeId)
        {
            try
            {
                string selectDataId = string.Empty;
                // Only InstanceSpecification items can be chosen, and the unspecified entry is
                // left out.
                SingleSelectionViewModel singleSelectionViewModel = new SingleSelectionViewModel()
                {
                    IncludeUnspecified = false,
                    FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("InstanceSpecification") }
                };
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataTypeId, out DataItem enumData))
                {
                    // When the type resolves, the candidates are also limited to items whose
                    // "classifier" contains the type's id.
                    singleSelectionViewModel.FilterRules = new List<FilterRuleEntity>()
                    { new FilterRuleEntity("classifier", new string[] { enumData.Id })
                    };
                }

                ProjectTreeSingleSelectionView SingleSelectionView = new ProjectTreeSingleSelectionView(singleSelectionViewModel);
                SingleSelectionView.Title = "选择实例";
                // The main window of a classic desktop lifetime owns the dialog. Without one, the
                // owner is null.
                var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                Window? ownerWindow = lifetime?.MainWindow;
                string selectedData = await SingleSelectionView.ShowDialog<string>(ownerWindow);
                if (!string.IsNullOrEmpty(selectedData))
                {
                    selectDataId = selectedData;
                }
                return selectDataId;
            }
            catch (Exception ex)
            {
                Console.WriteLine("SelectInstanceData()异常:" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 当属性规则侧，进行相关操作后，触发属性规则视图类型化面板-属性页面，对选中属性的赋值或新增或编辑或删除属性插槽
        /// </summary>
        /// <param name="dataId"></param>
        private void TriggerSetSelectedPropertyDataAction(string dataId)
        { 
            // Acts only for an id that is present in the rebuilt list, so a removed or unknown id
            // reports nothing.
            if (ListPropertyDatas?.Count > 0 && !string.IsNullOrEmpty(dataId)
                       && ListPropertyDatas.ToList().Find(o => o.DataId == dataId) != null)
            {
                SetButtonEnable(dataId);
                // The flags are recomputed for this id just before the call, and the action
                // receives them as create-slot, edit-slot, delete-slot, operate-value.
                SetSelectedPropertyDataAction?.Invoke(this.IsCreateSlot, this.IsEditSlot, this.IsDeleteSlot, this.IsOperateValue);
            }
        }
    }
}
