/*
 * A property editor that shows a dropdown of the item types the property may create, plus an empty
 * "未指明" entry. Choosing a type deletes the item the property referenced before and creates a new
 * item of that type; choosing the empty entry clears the reference. SetComboBoxItems, run from
 * InitDefaultValue, fills the list, and it relies on InstantiatedEditor having created the combo
 * box first. GetDisplayValue and FillEditorContent resolve the referenced item to its
 * customization type: with the dependency feature they follow the property named by
 * AdditionalTarget on MainData, otherwise they read the passed value as an item id. A selection
 * change runs between BeginTransactionCommandSet and EndTransactionCommandSet and ends by
 * refreshing the property panel and property group.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Command.WholeCommand;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 下拉可创建的属性编辑器
    /// 
    /// </summary>
    public class DropdownCreateEditor : GridEditor
    {
        /// <summary>
        /// Created once and reused, so repeated InstantiatedEditor calls keep a single
        /// SelectionChanged subscription.
        /// </summary>
        private ComboBox comboBox;
        public override void InstantiatedEditor()
        {
            // Without this guard, each call would build a new combo box and drop the items already
            // loaded.
            if (this.comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }

            this.editCtl = comboBox;
        }
        /// <summary>
        /// 获取展示值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // In dependency mode, val is ignored; the caption comes from the item referenced by
            // the property that AdditionalTarget names on MainData.
            if (this.SchemaProperty.AdditionalFeature == (int)ControlAdditionalFeature.dependency附属特征)
            {
                SchemaPropertyItem sp;
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,this.SchemaProperty.AdditionalTarget, out sp))
                {
                    DataProperty dp;
                    if (this.MainData.TryGetDataProperty(sp.Name, out dp))
                    {
                        DataItem item;
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dp.Value, out item))
                        {
                            // The text shown is the caption of the item's type (its customization
                            // item), not a name of the item itself.
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, item.SchemaId, out var work))
                            {
                                return new List<DisplayModel>
                                {
                                    new DisplayModel{ Text=work.Caption}
                                };
                            }
                        }
                    }
                }
            }
            else
            {
                DataItem item;
                // A null val passes a null id, so the lookup is expected to fail and the method
                // falls through to the empty list.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, val?.ToString(), out item))
                {
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork,item.SchemaId, out var work))
                    {
                        return new List<DisplayModel>
                        {
                            new DisplayModel{ Text=work.Caption}
                        };
                    }
                }
            }
            // Any failed lookup in either chain ends here with an empty list rather than null.
            return new List<DisplayModel>();
        }
        /// <summary>
        /// 填充编辑器内容
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            // Stays null if any lookup fails, and then the current selection is left as it is.
            CustomizationItem scItem = null;
            if (this.SchemaProperty.AdditionalFeature == (int)ControlAdditionalFeature.dependency附属特征)
            {
                SchemaPropertyItem sp;
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, this.SchemaProperty.AdditionalTarget, out sp))
                {
                    DataProperty dp;
                    if (this.MainData.TryGetDataProperty(sp.Name, out dp))
                    {
                        DataItem item;
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dp.Value, out item))
                        {
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, item.SchemaId, out var work))
                            {
                                scItem = work;
                            }
                        }
                    }
                }
            }
            else
            {
                DataItem item;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, val?.ToString(), out item))
                {
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork,item.SchemaId, out var work))
                    {
                        scItem = work;
                    }
                }
            }

            if (scItem != null)
            {
                foreach (var itemObj in comboBox.Items)
                {
                    CboItemEntity cbi = itemObj as CboItemEntity;
                    if (cbi != null)
                    {
                        // Entries are matched by the string form of their Value, which holds the
                        // type id set in SetComboBoxItems.
                        if (cbi.Value.ToString() == scItem.Id)
                        {
                            // The handler is detached while the selection is set in code;
                            // otherwise the change would run ComboBox_SelectionChanged and delete
                            // and recreate the referenced item.
                            comboBox.SelectionChanged -= ComboBox_SelectionChanged;
                            comboBox.SelectedItem = cbi;
                            comboBox.SelectionChanged += ComboBox_SelectionChanged;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 初始化默认值
        /// </summary>
        public override void InitDefaultValue()
        {
            // The items are rebuilt before the base default handling, so any selection made from
            // the default value can find its entry.
            this.SetComboBoxItems();

            base.InitDefaultValue();
        }
        /// <summary>
        /// ComboBox选中变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, or an item that is not a CboItemEntity, is ignored and no
            // transaction is opened.
            var temp = (sender as ComboBox).SelectedItem as CboItemEntity;
            if (temp != null)
            {
                // newValue gets the caption text, while the type id is read from Value on the next
                // line.
                this.newValue = temp.Text.ToString();

                string schemaId = temp.Value.ToString();

                var dataItem = this.MainData;

                // The delete, the create or clear, and the refresh are grouped in one command
                // transaction.
                WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");

                // Only the "未指明" entry has an empty Value, so this branch clears the reference
                // instead of creating an item.
                if (string.IsNullOrEmpty(schemaId))
                {
                    SchemaPropertyItem sp = null;
                    SchemaPropertyItem additionalSp;
                    // The AdditionalTarget property is used when it resolves; otherwise the
                    // editor's own property is cleared.
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, this.SchemaProperty.AdditionalTarget, out additionalSp))
                    {
                        sp = additionalSp;
                    }
                    else
                    {
                        sp = this.SchemaProperty;
                    }
                    var sourceId = sp.Id;
                    // oldItem is the deleted item, or null if nothing was deleted; its id is
                    // passed on as the previous value.
                    var oldItem = this.DeleteOldValue(sourceId);
                    //设置引用值为未指明
                    dataItem.TrySetDataPropertyValueBy(sourceId, "");
                    //刷新属性（需放在 DeleteOldValue(SchemaProperty.Id) 之后）
                    PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem,sp, "",oldItem?.Id);
                    //提醒刷新属性面板
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                    // PropertyGroupData is refreshed when it is set; otherwise MainData is
                    // refreshed.
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(this.PropertyGroupData == null ? dataItem : this.PropertyGroupData);
                }
                else
                {
                    // A non-empty Value is a type id, and a new item of that type is created.
                    this.CreateNewInstance((temp.Value).ToString());
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// 设置下拉选项
        /// </summary>
        private void SetComboBoxItems()
        {
            // Clearing first keeps repeated calls from adding the same entries twice.
            this.comboBox.Items.Clear();
            ICustomizationAccess access;
            // If the customization access service is unavailable, the list stays empty and has no
            // "未指明" entry either.
            if (DataAccessService.GetProxy().GetService(out access))
            {
                var typeList = access.GetAllowCreateTypeBy(this.SchemaProperty.Control.DataSourceType);

                // This empty-valued entry is the one ComboBox_SelectionChanged treats as clearing
                // the reference.
                comboBox.Items.Add(new CboItemEntity("未指明", ""));
                foreach (var type in typeList)
                {
                    comboBox.Items.Add(new CboItemEntity(type.Caption, type.Id));
                }
            }
        }
        /// <summary>
        /// This has two paths. When AdditionalTarget resolves, it writes the new id into that
        /// property and explicitly fires the property trigger. Otherwise it works on the editor's
        /// own property and assigns through Value. In both paths the old item is deleted before
        /// CreateNew, so a null result leaves the old item deleted and nothing refreshed.
        /// </summary>
        private void CreateNewInstance(string schemaId)
        {
            var dataItem = this.MainData;

            SchemaPropertyItem sp;
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,this.SchemaProperty.AdditionalTarget, out sp))
            {
                var oldItem = this.DeleteOldValue(sp.Id);
                // The new item is created with MainData's id and the baseline logical mark,
                // through the creation service for the chosen type id.
                var item = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(dataItem.Id, "", LogicalMark.criterion基准基线标记);
                if (item != null)
                {
                    DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(item);
                    dataItem.TrySetDataPropertyValueBy(sp.Id, item.Id);
                    //刷新属性（需放在 DeleteOldValue(SchemaProperty.Id) 之后）
                    PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, sp, item.Id,oldItem?.Id);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(this.PropertyGroupData==null? dataItem: this.PropertyGroupData);
                }
            }
            else
            {
                var oldItem = this.DeleteOldValue(this.SchemaProperty.Id);
                var item = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(dataItem.Id, "", LogicalMark.criterion基准基线标记);
                if (item != null)
                {
                    DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(item);
                    // Here the id goes through the editor's Value setter instead of
                    // TrySetDataPropertyValueBy and the explicit trigger refresh used in the other
                    // branch.
                    this.Value = item.Id;

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(this.PropertyGroupData == null ? dataItem : this.PropertyGroupData);
                }
            }
        }

        /// <summary>
        /// Finds MainData's property with the given schema id, resolves the item it references,
        /// deletes that item's tree node and returns the item. The exception is when MainData
        /// derives from Transition and the item derives from Event: the event is deleted only if at
        /// most one non-Transition item is associated with it as target. For example, with two such
        /// items, list.Count is 2, the event is kept and the method returns null.
        /// </summary>
        private DataItem DeleteOldValue(string schemaId)
        {
            DataItem rst = null;
            var dp = this.MainData.DataProperties.Find(o => o.SchemaId == schemaId);
            if (dp != null && !string.IsNullOrEmpty(dp.Value)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,dp.Value, out var di))
            {
                rst = di;
                if (CustomizationExtend.IsGeneralizationFrom(this.MainData.SchemaId, CustomizationExtend.ToSchemaId("Transition"), false, false))
                {
                    if(CustomizationExtend.IsGeneralizationFrom(di.SchemaId, CustomizationExtend.ToSchemaId("Event"), false, false))
                    {
                        IDataItemAccess access;
                        if(DataAccessService.GetProxy().GetService(out access))
                        {
                            // These are the items associated with di as target, leaving out any
                            // that derive from Transition.
                            var list = access.GetAssociatedDataItemByTarget(di.Id,"").Where(o=>CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId("Transition"), false, false) == false).ToList();
                            if (list.Count <= 1)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(di);
                            }
                            else
                            {
                                // Returning null means the caller passes no old id to the property
                                // refresh, because the event was kept.
                                return null;
                            }
                        }
                    }
                    else
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(di);
                    }
                }
                else
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(di);
                }
                
            }

            // Null when the property is missing, its value is empty, or the referenced item cannot
            // be found.
            return rst;
        }
    }
}
