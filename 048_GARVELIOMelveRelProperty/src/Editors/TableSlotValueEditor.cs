/*
 * Edits one slot value in a property table cell, building a different control for each
 * ControlType: a check box for Boolean, a text box for Integer, Real and String, a combo box for
 * Enumeration, and an icon, caption and "..." picker button for Specification. InstantiatedEditor
 * has to run before FillEditorContent, because it creates the control fields that
 * FillEditorContent writes to. InitDefaultValue reads the stored value into newValue, either from
 * the slot's literal or InstanceValue child or from an ElementValue's element. Control events
 * write user edits into Value. TrySetValue writes newValue back, either onto the slot's existing
 * child or, for a Property, by creating a new slot and its value child. Slot type lookups follow
 * the "createRef" relation from a slot back to the Property that created it and read that
 * Property's "type".
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// Uses ControlType, editCtl, Value, newValue, MainData, tagData and IsShowFullPath from
    /// GridEditor. Each instance fills only the control fields that match its ControlType, and the
    /// rest stay null.
    /// </summary>
    public class TableSlotValueEditor : GridEditor
    {
        //editCtl有4种选择，要么TextBox，要么check，要么combox，要么Image和Text选择按钮
        //TextBox仅用于Integer、Real、String,默认显示的值使用文本显示，
        //combox用于enumeration默认显示值使用文本显示
        //check用于Boolean显示的是，默认值文本显示
        //Image和Text,，custom、classifier显示的是名称和图片，默认显示的值使用文本
        private CheckBox checkBox;

        /// <summary>
        /// Shared by the Integer, Real and String types; only Integer and Real also get key
        /// filtering.
        /// </summary>
        private TextBox textBox;

        private ComboBox comboBox;

        /// <summary>
        /// Used only for Specification, where it holds the image, textBlock and button in three
        /// columns.
        /// </summary>
        private Grid grid;

        private Image image;

        private TextBlock textBlock;

        private Button button;

        public override void InstantiatedEditor()
        {
            // A ControlType outside these five names leaves editCtl unassigned and every control
            // field null.
            switch (ControlType)
            {
                case "Boolean":
                    {
                        checkBox = new CheckBox();
                        checkBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        checkBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                        // IsChecked is a nullable bool, so Value receives a bool? rather than a
                        // plain bool.
                        checkBox.IsCheckedChanged += CheckBox_IsCheckedChanged;
                        editCtl = checkBox;
                    }
                    break;
                case "Integer":
                case "Real":
                    {
                        textBox = new TextBox();
                        textBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        textBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                        textBox.TextChanged += TextBox_TextChanged;
                        // KeyDown filtering is attached only here; the String case below accepts
                        // any key.
                        textBox.KeyDown += txt_KeyDown;
                        editCtl = textBox;
                    }
                    break;
                case "String":
                    {
                        textBox = new TextBox();
                        textBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        textBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                        textBox.TextChanged += TextBox_TextChanged;
                        editCtl = textBox;
                    }
                    break;
                case "Enumeration":
                    {
                        comboBox = new ComboBox();
                        comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        comboBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                        comboBox.SelectionChanged += ComboBox_SelectionChanged;
                        editCtl = comboBox;
                    }
                    break;
                case "Specification":
                    {
                        grid = new Grid();
                        // Column sizes are a fixed 20 pixels for the icon, one star column that
                        // takes all remaining width for the caption, and a fixed 40 pixels for the
                        // button.
                        grid.ColumnDefinitions.Add(new ColumnDefinition(20.0, GridUnitType.Pixel));
                        grid.ColumnDefinitions.Add(new ColumnDefinition(50.0, GridUnitType.Star));
                        grid.ColumnDefinitions.Add(new ColumnDefinition(40.0, GridUnitType.Pixel));
                        image = new Image
                        {
                            Width = 20
                        };
                        Grid.SetColumn(image, 0);
                        grid.Children.Add(image);
                        textBlock = new TextBlock();
                        textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        Grid.SetColumn(textBlock, 1);
                        grid.Children.Add(textBlock);
                        button = new Button
                        {
                            Content = "...",
                            Width = 40
                        };
                        Grid.SetColumn(button, 2);
                        grid.Children.Add(button);
                        // The caption cannot be typed into; the shown instance changes only
                        // through the picker dialog opened here.
                        button.Click += Button_Click;
                        editCtl = grid;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets e.Handled to the opposite of the key check for the current ControlType; for any
        /// other type canInput stays true and the key is left unhandled.
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            bool canInput = true;
            if (sender is TextBox textBox)
            {
                switch (ControlType)
                {
                    case "Integer": canInput = IsNumKey(e); break;
                    case "Real": canInput = IsRealKey(e, textBox.Text); break;
                }
                // For example, pressing A in an Integer cell makes IsNumKey return false, so
                // Handled becomes true.
                e.Handled = !canInput;
            }
        }

        /// <summary>
        /// 输入整数限制在0-9，及功能键
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsNumKey(KeyEventArgs e)
        {
            // Editing, arrow, Enter and modifier keys pass, so the caret can move and key
            // combinations still work. Tab, the minus key and every other key not listed fall
            // through to false.
            if (e.Key == Avalonia.Input.Key.Back || e.Key == Avalonia.Input.Key.Delete ||
                e.Key == Avalonia.Input.Key.Enter || e.Key == Avalonia.Input.Key.Left || e.Key == Avalonia.Input.Key.Right ||
                e.Key == Avalonia.Input.Key.Up || e.Key == Avalonia.Input.Key.Down || e.Key == Avalonia.Input.Key.LeftCtrl ||
                e.Key == Avalonia.Input.Key.LeftShift || e.Key == Avalonia.Input.Key.LeftAlt || e.Key == Avalonia.Input.Key.System ||
                e.Key == Avalonia.Input.Key.RightCtrl || e.Key == Avalonia.Input.Key.RightShift || e.Key == Avalonia.Input.Key.RightAlt)
                return true;
            // Uses range comparisons on the Key enum to cover both the top-row digits and the
            // numeric keypad digits.
            if ((e.Key >= Avalonia.Input.Key.D0 && e.Key <= Avalonia.Input.Key.D9) ||
                (e.Key >= Avalonia.Input.Key.NumPad0 && e.Key <= Avalonia.Input.Key.NumPad9))
                return true;
            return false;

        }

        /// <summary>
        /// Applies the same rules as IsNumKey and also allows one decimal point, typed with either
        /// the main period key or the keypad decimal key.
        /// </summary>
        private bool IsRealKey(KeyEventArgs e, string text)
        {
            if (e.Key == Avalonia.Input.Key.Back || e.Key == Avalonia.Input.Key.Delete ||
               e.Key == Avalonia.Input.Key.Enter || e.Key == Avalonia.Input.Key.Left || e.Key == Avalonia.Input.Key.Right ||
               e.Key == Avalonia.Input.Key.Up || e.Key == Avalonia.Input.Key.Down || e.Key == Avalonia.Input.Key.LeftCtrl ||
               e.Key == Avalonia.Input.Key.LeftShift || e.Key == Avalonia.Input.Key.LeftAlt || e.Key == Avalonia.Input.Key.System ||
               e.Key == Avalonia.Input.Key.RightCtrl || e.Key == Avalonia.Input.Key.RightShift || e.Key == Avalonia.Input.Key.RightAlt)
                return true;
            if ((e.Key >= Avalonia.Input.Key.D0 && e.Key <= Avalonia.Input.Key.D9) ||
                (e.Key >= Avalonia.Input.Key.NumPad0 && e.Key <= Avalonia.Input.Key.NumPad9) ||
                (e.Key == Avalonia.Input.Key.OemPeriod || e.Key == Avalonia.Input.Key.Decimal))
            {
                if (e.Key == Avalonia.Input.Key.OemPeriod || e.Key == Avalonia.Input.Key.Decimal)
                {
                    // The check looks at the whole current text: "3.1" followed by a period gives
                    // false, while "31" followed by a period gives true.
                    if (text.Contains("."))
                        return false;
                }
                return true;
            }
            return false;
        }


        private void CheckBox_IsCheckedChanged(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                // Writes the new check state on every toggle, including toggles caused by
                // FillEditorContent setting IsChecked.
                Value = checkBox.IsChecked;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Value receives the raw string on every text change; no number parsing happens
                // here.
                Value = textBox.Text;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // Value receives the entity's Value member, not its displayed text. A selection
                // cleared to null leaves Value unchanged.
                if (comboBox.SelectedItem is CboItemEntity item)
                {
                    Value = item.Value;
                }
            }
        }

        private async void Button_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // Limits the picker to InstanceSpecification items, further filtered by the
                // classifier rule taken from the slot's type.
                List<string> filterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.System) };
                List<FilterRuleEntity> filterRules = GetCurrentSlotFilterRules();
                // IncludeUnspecified is false, so the dialog is configured without an unspecified
                // choice.
                var dialog = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel()
                {
                    FilterSchemaIds = filterSchemaIds,
                    FilterRules = filterRules,
                    IncludeUnspecified = false,
                });
                dialog.Title = "选择实例";
                // Awaits the modal dialog, using the desktop main window as owner; the owner is
                // null when the application lifetime is not a classic desktop one.
                string id = await dialog.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // A null id means the dialog was closed without a choice, so Value keeps its
                // previous content; the chosen instance is handed on as its item, as the cell shows and stores it.
                if (id != null && SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem picked))
                {
                    Value = picked;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the dialog or looking up the item is only written to
                // the console as a stack trace, and Value keeps its earlier content.
                Console.WriteLine("选择槽实例数据异常:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 初始化下拉框的值为会话数据
        /// </summary>
        public override void InitDefaultValue()
        {
            // Nothing happens when MainData is null or the item access service cannot be obtained;
            // newValue then keeps whatever it already held.
            if (MainData != null && DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
            {
                switch (ControlType)
                {
                    case "Boolean":
                        {
                            // Applies only to Slot-derived MainData. It parses the first
                            // LiteralBoolean child's "value" text, so "True" gives true; text that
                            // does not parse leaves newValue unchanged.
                            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)))
                            {
                                string schemaId = CustomizationExtend.ToSchemaId("LiteralBoolean", SchemaOrigin.System);
                                var dataList = itemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, schemaId);
                                if (dataList?.Count > 0 && dataList.FirstOrDefault().TryGetDataProperty("value", out var propValue) &&
                                   bool.TryParse(propValue.Value, out bool result))
                                {
                                    newValue = result;
                                }
                            }
                        }
                        break;
                    case "Integer":
                    case "Real":
                    case "String":
                        {
                            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)) &&
                                DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess proAccess))
                            {
                                // For a slot, "value" holds the id of its value child
                                // (CreateSlotDataByValue sets it that way). Each id is resolved
                                // and that item's own "value" is collected.
                                string value = proAccess.GetRealValueOfProperty(MainData, "value");
                                if (!string.IsNullOrEmpty(value))
                                {
                                    List<string> displayList = new List<string>();
                                    if (GeneralExtensionClass.IsGuids(value, out List<string> guids))
                                    {
                                        foreach (string guid in guids)
                                        {
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(guid, out var data) && data.TryGetDataProperty("value", out var prop))
                                            {
                                                displayList.Add(prop.Value);
                                            }
                                        }
                                    }
                                    // Runs even when IsGuids fails, so newValue then becomes an
                                    // empty string. Two children holding "1" and "2" give "1;2".
                                    newValue = string.Join(";", displayList);
                                }
                            }
                        }
                        break;
                    case "Enumeration":
                    case "Specification":
                        {
                            //来自槽或者计算属性
                            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)))
                            {
                                // Both types read the first InstanceValue child and resolve its
                                // "instance" id to the DataItem that the combo box and the picker
                                // work with.
                                string schemaId = GetSchemaIdByType(ControlType);
                                var dataList = itemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, schemaId);
                                if (dataList?.Count > 0 && dataList.FirstOrDefault().TryGetDataProperty("instance", out var instance) &&
                                    SingleApp.Instance().CurrentWork.TryGetDataItem(instance.Value, out var instanceData))
                                {
                                    newValue = instanceData;
                                }
                            }
                            //来自元素属性
                            else if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.System)) &&
                                MainData.TryGetDataProperty("element", out var elementProp) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(elementProp.Value, out var elementData))
                            {
                                // For an ElementValue, the referenced element is used directly,
                                // with no child lookup.
                                newValue = elementData;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 通过数据填充编辑器值
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            // Writes to the control fields directly, so it relies on InstantiatedEditor having
            // built them for the same ControlType.
            switch (ControlType)
            {
                case "Boolean":
                    {
                        // The text of val must parse as a bool: "False" unchecks the box, while
                        // null or "yes" leaves it as it was.
                        if (bool.TryParse(val?.ToString(), out bool value))
                        {
                            checkBox.IsChecked = value;
                        }
                    }
                    break;
                case "Integer":
                case "Real":
                case "String":
                    // Setting Text raises TextChanged, which writes the same string back into
                    // Value.
                    textBox.Text = val?.ToString();
                    break;
                case "Enumeration":
                    {
                        // The item list is rebuilt on every fill from the type literals of the
                        // slot or Property, so it follows the current type.
                        InitComboBoxItems();
                        //选中显示值相同的值显示，并默认选中
                        if (val != null)
                        {
                            DataItem valData = val as DataItem;
                            foreach (var item in comboBox.Items)
                            {
                                // Matches by displayed text against the DataItem's Value, and the
                                // first match wins, so two literals with the same name always
                                // select the first one.
                                if (item is CboItemEntity cboItem && cboItem.Text == valData.Value)
                                {
                                    comboBox.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case "Specification":
                    {
                        //初始化  classifier custom默认值
                        if (val != null)
                        {
                            DataItem valData = val as DataItem;
                            // The icon is looked up by schema id; if no image is registered for
                            // it, the previous source stays in place.
                            if (ImageProvider.Instance().TreeImageList.TryGetValue(valData.SchemaId, out var iconBitmap))
                            {
                                image.Source = iconBitmap;
                            }
                            // Shows only the item's Value, unlike GetDisplayValue, which can
                            // include the full path.
                            textBlock.Text = valData.Value;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <returns></returns>
        public override bool TrySetValue()
        {
            // Returns false on every path; any write happens as a side effect on the data items.
            switch (ControlType)
            {
                case "Boolean":
                case "Integer":
                case "Real":
                case "String":
                    {
                        //保存槽值
                        if (MainData != null)
                        {
                            // Writes to the first child whose schema matches ControlType as given
                            // by GetSchemaIdByType. A slot with no such child is left untouched.
                            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)) &&
                                DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                            {
                                string schemaId = GetSchemaIdByType(ControlType);
                                var dataList = itemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, schemaId);
                                if (dataList?.Count > 0)
                                {
                                    DataItem propData = dataList.First();
                                    // A null newValue stores null; otherwise its string form is
                                    // stored, so the text "2.5" stays "2.5".
                                    propData.TrySetDataPropertyValue("value", newValue == null ? null : newValue.ToString());
                                    // The item's name is the value too, as the 插槽 tab names and shows it.
                                    propData.Value = newValue?.ToString();
                                    // Refreshes the child's tree node under MainData so the
                                    // renamed value shows in the tree.
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(propData, MainData);
                                }
                            }
                            //添加计算属性的槽值
                            else if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System)))
                            {
                                // Creates a new slot with its value child, then replaces MainData
                                // with that slot, so later calls take the Slot branch instead.
                                CreateSlotDataByValue();
                            }
                        }
                    }
                    break;
                case "Enumeration":
                case "Specification":
                    {
                        //元素属性，槽，计算属性设置值
                        if (MainData != null && newValue != null)
                        {
                            //设置槽值
                            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)) &&
                             DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                            {
                                string schemaId = GetSchemaIdByType(ControlType);
                                var dataList = itemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, schemaId);
                                if (dataList?.Count > 0)
                                {
                                    DataItem propData = dataList.First();
                                    // newValue must be a DataItem at this point (the instance picker
                                    // and the literal box hand on items).
                                    if (newValue is DataItem valueData)
                                    {
                                        // Stores only the id; InitDefaultValue later resolves this
                                        // "instance" id back into the DataItem.
                                        propData.TrySetDataPropertyValue("instance", valueData.Id);
                                        // Named after the picked literal or instance, as the 插槽 tab names it.
                                        propData.Value = valueData.Value;
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(propData, MainData);
                                    }

                                }
                            }
                            //添加计算属性的槽值
                            else if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System)))
                            {
                                CreateSlotDataByValue();
                            }
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// 获取编辑器中显示的值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // Returns at most one entry. The list is empty for an unknown type, or for Enumeration
            // and Specification when val is not a DataItem.
            List<DisplayModel> displayList = new List<DisplayModel>();
            switch (ControlType)
            {

                case "Boolean":
                case "Integer":
                case "Real":
                case "String":
                    {
                        // A null val still adds one entry, whose Text is null.
                        displayList.Add(new DisplayModel() { Text = val?.ToString() });
                    }
                    break;
                case "Enumeration":
                    {
                        if (val != null && val is DataItem valueData)
                        {
                            DisplayModel displayModel = new DisplayModel() { Text = valueData.Value };
                            displayList.Add(displayModel);
                        }
                    }
                    break;
                case "Specification":
                    {
                        if (val != null && val is DataItem instanceData)
                        {
                            // IsShowFullPath chooses between the caption with its path and the
                            // bare node caption. The icon is given as the schema id and DataId
                            // carries the instance id.
                            string nodeCaption = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(instanceData.Id) : instanceData.GetCaptionOfNode();
                            DisplayModel displayModel = new DisplayModel() { Icon = instanceData.SchemaId, Text = nodeCaption, DataId = instanceData.Id };
                            displayList.Add(displayModel);
                        }
                    }
                    break;
            }
            return displayList;
        }

        /// <summary>
        /// Maps ControlType to the schema of the slot's value child. Enumeration and Specification
        /// both map to InstanceValue, and any other type gets no schema id.
        /// </summary>
        private string GetSchemaIdByType(string type)
        {
            string schemaId = string.Empty;
            switch (type)
            {
                case "Boolean":
                    schemaId = CustomizationExtend.ToSchemaId("LiteralBoolean", SchemaOrigin.System);
                    break;
                case "Integer":
                    schemaId = CustomizationExtend.ToSchemaId("LiteralInteger", SchemaOrigin.System);
                    break;
                case "Real":
                    schemaId = CustomizationExtend.ToSchemaId("LiteralReal", SchemaOrigin.System);
                    break;
                case "String":
                    schemaId = CustomizationExtend.ToSchemaId("LiteralString", SchemaOrigin.System);
                    break;
                case "Enumeration":
                case "Specification":
                    schemaId = CustomizationExtend.ToSchemaId("InstanceValue", SchemaOrigin.System);
                    break;
            }
            return schemaId;
        }

        /// <summary>
        /// Fills the combo box with the items owned by the type that the slot's defining Property,
        /// or the Property itself, names in its "type".
        /// </summary>
        private void InitComboBoxItems()
        {
            comboBox.Items.Clear();
            if (comboBox != null && comboBox.Items.Count == 0 && MainData != null)
            {
                DataItem stepData = null;
                //创建的槽，其类型取决于其约束属性（创建属性)类型
                if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)))
                {
                    DataRelation relationData = null;
                    // Takes the first relation of type "createRef" that targets this slot;
                    // CreateSlotDataByValue adds that relation with the Property as its source.
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(MainData.Id, out List<DataRelation> relationList))
                    {
                        foreach (var relation in relationList)
                        {
                            if (relation.RelationType == "createRef")
                            {
                                relationData = relation;
                                break;
                            }
                        }
                    }
                    if (relationData != null)
                    {
                        // When no relation or no source item is found, stepData stays null and the
                        // list stays empty.
                        SingleApp.Instance().CurrentWork.TryGetDataItem(relationData.SourceId, out stepData);
                    }
                }
                else if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System)))
                {
                    // A Property carries its own "type", so it needs no relation lookup.
                    stepData = MainData;
                }

                if (stepData != null && stepData.TryGetDataProperty("type", out var typeProp) &&
                    SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(typeProp.Value, out List<DataItem> typeLiteralList))
                {
                    foreach (var item in typeLiteralList)
                    {
                        // Each owned child, for example an enumeration literal, becomes one entry
                        // built from its Value and the item itself.
                        CboItemEntity cboItem = new CboItemEntity(item.Value, item);
                        comboBox.Items.Add(cboItem);
                    }
                }
            }
        }

        /// <summary>
        /// 获取创建槽的文字模式
        /// </summary>
        /// <returns></returns>
        private List<FilterRuleEntity> GetCurrentSlotFilterRules()
        {
            // Resolves the type-defining item the same way InitComboBoxItems does and returns at
            // most one rule, or an empty list when no type is found.
            List<FilterRuleEntity> filterRules = new List<FilterRuleEntity>();
            if (MainData != null)
            {
                DataItem stepData = null;
                //创建的槽，其类型取决于其约束属性（创建属性)类型
                if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System)))
                {
                    DataRelation relationData = null;
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(MainData.Id, out List<DataRelation> relationList))
                    {
                        foreach (var relation in relationList)
                        {
                            if (relation.RelationType == "createRef")
                            {
                                relationData = relation;
                                break;
                            }
                        }
                    }
                    if (relationData != null)
                    {
                        SingleApp.Instance().CurrentWork.TryGetDataItem(relationData.SourceId, out stepData);
                    }
                }
                else if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System)))
                {
                    stepData = MainData;
                }

                if (stepData != null && stepData.TryGetDataProperty("type", out var typeProp))
                {
                    // Passes the type id to the picker under the "classifier" key.
                    FilterRuleEntity instanceSpecificationRule = new FilterRuleEntity("classifier", new string[] { typeProp.Value });
                    filterRules.Add(instanceSpecificationRule);
                }
            }
            return filterRules;
        }

        /// <summary>
        /// Turns a Property edit into stored data: it creates a slot through CreateInstance under
        /// tagData's id, sets "definingFeature" to the Property, registers the slot in tagData's
        /// package with a createRef relation from the Property, adds a tree node, creates the value
        /// child and finally makes the slot the new MainData.
        /// </summary>
        private void CreateSlotDataByValue()
        {
            try
            {
                if (MainData != null)
                {
                    DataItem slotData = null;
                    //1.添加槽
                    if (tagData != null && tagData is DataItem propertyData)
                    {
                        slotData = SingleApp.Instance().CurrentWork.CreateInstance(GetCreatedSlotSchemaId(propertyData), propertyData.Id, null);
                        if (slotData != null)
                        {
                            slotData.TrySetDataPropertyValue("definingFeature", MainData.Id);
                            // When tagData has no package owner, the slot is neither added to a
                            // package nor linked by createRef, but it still gets a tree node and a
                            // value child.
                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(propertyData.Id, out BusinessModel package))
                            {
                                SingleApp.Instance().CurrentWork.AddNew(package.Id, slotData);
                                // This relation is what InitComboBoxItems and
                                // GetCurrentSlotFilterRules follow to get from the slot back to
                                // the Property's type.
                                DataRelation relation = new DataRelation()
                                {
                                    SourceId = MainData.Id,
                                    TargetId = slotData.Id,
                                    RelationType = "createRef"
                                };
                                SingleApp.Instance().CurrentWork.AddNew(package.Id, relation);
                            }
                            //添加树节点
                            ProductTreeServiceProxyer.Instance().AddTreeNode(slotData, TreeOperate.Append);

                            //2.添加值
                            if (CreateValueDataByDataType(slotData, out DataItem valueData))
                            {
                                slotData.TrySetDataPropertyValue("value", valueData.Id);
                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(valueData, slotData);
                            }
                            // Switching MainData here means a second TrySetValue updates this slot
                            // instead of creating another one.
                            MainData = slotData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; MainData may already point at the new
                // slot or may still be the Property.
                Console.WriteLine("表格编辑器创建实例槽数据异常:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates one value child under the slot whose schema follows the meta data type of
        /// MainData's "type". It returns true only when a child was created; a missing "type", an
        /// unlisted meta type or an exception gives false.
        /// </summary>
        private bool CreateValueDataByDataType(DataItem slotData, out DataItem valueData)
        {
            valueData = null;
            try
            {
                if (MainData.TryGetDataProperty("type", out var typeProp))
                {
                    MetaDataType metaDataType = SingleApp.Instance().CurrentWork.GetMetaDataType(typeProp.Value);
                    switch (metaDataType)
                    {
                        case MetaDataType.Boolean:
                            // Each literal case creates a LiteralBoolean, LiteralInteger,
                            // LiteralReal or LiteralString child and stores newValue's string form
                            // as its "value".
                            INonRelationalDataCreation statementCreation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralBoolean", SchemaOrigin.System));
                            valueData = statementCreation.CreateNew(slotData.Id, "", LogicalMark.None);
                            if (valueData != null)
                                valueData.TrySetDataPropertyValue("value", newValue?.ToString());
                            break;
                        case MetaDataType.Integer:
                            INonRelationalDataCreation dataCreation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralInteger", SchemaOrigin.System));
                            valueData = dataCreation.CreateNew(slotData.Id, "", LogicalMark.None);
                            if (valueData != null)
                                valueData.TrySetDataPropertyValue("value", newValue?.ToString());
                            break;
                        case MetaDataType.Real:
                            INonRelationalDataCreation logicCreation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralReal", SchemaOrigin.System));
                            valueData = logicCreation.CreateNew(slotData.Id, "", LogicalMark.None);
                            if (valueData != null)
                                valueData.TrySetDataPropertyValue("value", newValue?.ToString());
                            break;
                        case MetaDataType.String:
                            INonRelationalDataCreation histroyCreation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralString", SchemaOrigin.System));
                            valueData = histroyCreation.CreateNew(slotData.Id, "", LogicalMark.None);
                            if (valueData != null)
                                valueData.TrySetDataPropertyValue("value", newValue?.ToString());
                            break;
                        case MetaDataType.Enumeration:
                        case MetaDataType.Type:
                            // Both enumeration and classifier types get an InstanceValue child.
                            // "instance" is set only when newValue is a DataItem.
                            valueData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue", SchemaOrigin.System)).CreateNew(slotData.Id, "", LogicalMark.None);
                            // A null newValue, or one that is not a DataItem, leaves the
                            // InstanceValue without an "instance".
                            if (valueData != null && newValue != null)
                            {
                                if (newValue is DataItem instanceData)
                                {
                                    valueData.TrySetDataPropertyValue("instance", instanceData.Id);
                                }
                            }
                            break;
                    }
                    // The new value is named as the 插槽 tab names it: the text, or the picked literal's or instance's name.
                    if (valueData != null) valueData.Value = newValue is DataItem named ? named.Value : newValue?.ToString();
                }
                return valueData != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("CreateValueDataByDataType异常:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first customized schema that derives from Slot and that the customization
        /// access lists for this data's schema; otherwise it returns the base Slot schema.
        /// </summary>
        private string GetCreatedSlotSchemaId(DataItem data)
        {
            if (DataAccessService.GetProxy().GetService(out ICustomizationAccess cusAccess))
            {
                var customizationItems = cusAccess.GetCreateElementsByGeneralized(data.SchemaId, new string[] { CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System) });
                // Only the first entry is used when several customized slot schemas are returned.
                if (customizationItems.Count > 0)
                {
                    return customizationItems[0].Id;
                }
            }
            return CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.System); ;
        }
    }
}
