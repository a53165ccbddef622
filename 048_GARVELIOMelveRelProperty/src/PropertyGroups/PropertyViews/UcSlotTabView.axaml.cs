/*
 * Code-behind for a slot tab that turns button clicks into view-model calls and builds a custom
 * cell editor for each value edit in the slot value grid. When a list selection changes, it hooks
 * the view model's enable callback once, then refreshes the button and grid states and the type
 * info text. DataGrid_BeginningEdit picks an editor from the view model's edit type and fills
 * ComboxItemSourceDic for combo editors. DataGrid_CellEditEnding later reads that same dictionary
 * to turn a combo index back into a key, so the two handlers must run in that order for each edit.
 * Numeric text editors filter keystrokes through txt_KeyDown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using System.Linq;
using System.Collections.Generic;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcSlotTabView : UserControl
{
    /// <summary>
    /// Holds the key-to-text map behind the most recent combo editor; its Values feed the ComboBox
    /// and its Keys are indexed by position when the edit is committed.
    /// </summary>
    private Dictionary<string, string> _comboxItemSourceDic;

    private Dictionary<string, string> ComboxItemSourceDic
    {
        get { return _comboxItemSourceDic; }
        set { _comboxItemSourceDic = value; }
    }

    private UcSlotTabViewModel slotViewModel;
    public UcSlotTabView()
    {
        InitializeComponent();
        ComboxItemSourceDic = new Dictionary<string, string>();
    }

    /// <summary>
    /// 选中槽事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PropertyData_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            if (listBox.DataContext is UcSlotTabViewModel ucSlotTabViewModel && ucSlotTabViewModel != null)
            {
                // Subscribing only while the action is null keeps repeated selection changes from
                // stacking the same handler on the view model.
                if (ucSlotTabViewModel.SetSelectedPropertyDataAction == null)
                {
                    ucSlotTabViewModel.SetSelectedPropertyDataAction += SetButtonAndDataGridEnable;
                }
                var item = ucSlotTabViewModel.SelectedPropertyData;
                // Runs the same update immediately so the buttons match the newly selected entry
                // without waiting for the view model to invoke the action.
                SetButtonAndDataGridEnable(ucSlotTabViewModel.IsCreateSlot, ucSlotTabViewModel.IsEditSlot, ucSlotTabViewModel.IsDeleteSlot, ucSlotTabViewModel.IsOperateValue);
                txt_TypeInfo.Text = ucSlotTabViewModel.GetPropertyTypeDataInfo();
            }
        }
    }
    /// <summary>
    /// 数据表开始编辑事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DataGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // Only template columns get a custom editor; other column types keep their own editing
        // behaviour.
        if (e.Column is DataGridTemplateColumn)
        {
            //获取当前编辑的单元格属性
            if (SlotValueDataGrid.DataContext is UcSlotTabViewModel slotTabViewModel)
            {
                SlotValueEntity property = slotTabViewModel.SelectedSlotValueData;
                if (property != null)
                {
                    // Stays null for an edit type with no case below, so the editing template then
                    // produces no control.
                    Control newControl = null;
                    var dataGridEditType = slotTabViewModel.GetCurrentPropertyDataValueEdit();
                    switch (dataGridEditType)
                    {
                        case DataGridEditType.IntergerEdit:
                            TextBox txtInteger = new TextBox();
                            // txt_KeyDown reads this name to choose integer filtering; "txt_Real"
                            // below selects real-number filtering.
                            txtInteger.Name = "txt_Num";
                            txtInteger.Text = property.DisplayValue;
                            txtInteger.KeyDown += txt_KeyDown;
                            newControl = txtInteger;
                            break;
                        case DataGridEditType.RealEdit:
                            TextBox txtReal = new TextBox();
                            txtReal.Name = "txt_Real";
                            txtReal.Text = property.DisplayValue;
                            txtReal.KeyDown += txt_KeyDown;
                            newControl = txtReal;
                            break;
                        case DataGridEditType.BoolEdit:
                            // The map is rebuilt for every boolean edit, with key "0" for True and
                            // key "1" for False; choosing "False" gives SelectedIndex 1, which
                            // CellEditEnding turns into key "1".
                            ComboxItemSourceDic = new Dictionary<string, string>
                            {
                                {  "0"  ,"True"},{ "1"  ,"False" }
                            };

                            // SelectedItem is matched against the shown texts, so the current
                            // DisplayValue preselects an entry only if it equals "True" or "False"
                            // exactly.
                            var boolCombox = new ComboBox
                            {
                                ItemsSource = ComboxItemSourceDic.Values,
                                SelectedItem = property.DisplayValue,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Left,
                            };
                            newControl = boolCombox;
                            break;
                        case DataGridEditType.ComboxEdit:
                            // The view model supplies the key-to-text map for this property's
                            // choices, and it replaces any map left from an earlier edit.
                            ComboxItemSourceDic = slotTabViewModel.GetCurrentPropertyDataEnums();
                            var combox = new ComboBox
                            {
                                ItemsSource = ComboxItemSourceDic.Values,
                                SelectedItem = property.DisplayValue,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Left,
                            };
                            newControl = combox;
                            break;
                        case DataGridEditType.ButtonEdit:
                            // This case shows only a caption and no input control, so
                            // CellEditEnding finds neither a TextBox nor a ComboBox and commits
                            // nothing for it.
                            var btnTextBlock = new TextBlock();
                            btnTextBlock.VerticalAlignment = VerticalAlignment.Center;
                            // Resolves in two steps: the row's ID gives a data item, that item's
                            // "instance" property value is used as a second ID, and that item's
                            // caption is shown; if any lookup fails the text stays empty.
                            if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, property.ID, out var dataItem)
                                && dataItem.TryGetDataProperty("instance", out var dataProperty)
                                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
                            {
                                btnTextBlock.Text = dataItem2.GetCaptionOfNode();
                            }
                            newControl = btnTextBlock;
                            break;
                        case DataGridEditType.TextEdit:
                            // Plain text editing has no KeyDown filter, so any key is accepted.
                            TextBox txt = new TextBox();
                            txt.Text = property.DisplayValue;
                            newControl = txt;
                            break;
                        default:
                            break;
                    }

                    if (e.Column is DataGridTemplateColumn column)
                    {
                        // The column's editing template is replaced on every edit and returns the
                        // control built above for the current row, so each edit gets an editor
                        // matching that row's edit type.
                        column.CellEditingTemplate = new FuncDataTemplate<object>((_, ns) =>
                        {
                            return newControl;
                        }, supportsRecycling: false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 数据表单元格编辑结束事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DataGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (sender is DataGrid dataGrid)
        {
            if (dataGrid.DataContext is UcSlotTabViewModel slotTabViewModel)
            {
                // A cancelled edit ends here, and the view model keeps its old value.
                if (e.EditAction != DataGridEditAction.Commit)
                    return;
                // At commit time this returns the editor control created in
                // DataGrid_BeginningEdit.
                var targetControl = e.Column.GetCellContent(e.Row);
                if (targetControl is TextBox textBox)
                {
                    // Only changed, non-null text is sent on, so leaving the cell without editing
                    // does not trigger an update.
                    if (textBox.Text != null && slotTabViewModel.SelectedSlotValueData.DisplayValue != textBox.Text)
                    {
                        slotTabViewModel.TextChangedOfSlotValue(textBox.Text);
                    }
                }
                else if (targetControl is ComboBox comboBox)
                {
                    if (comboBox != null)
                    {
                        var selectIndex = comboBox.SelectedIndex;
                        // An index of -1 means nothing was selected, and nothing is committed.
                        if (selectIndex != -1)
                        {
                            // Keys and Values of an unmodified Dictionary enumerate in the same
                            // order, so the combo index points to the matching key; with the
                            // boolean map, index 0 gives key "0" and value "True".
                            var selectKey = ComboxItemSourceDic.Keys.ToList()[selectIndex];
                            // The value is compared with the current DisplayValue, so reselecting
                            // the shown entry sends nothing to the view model.
                            if (ComboxItemSourceDic.TryGetValue(selectKey, out string? selectValue) && slotTabViewModel.SelectedSlotValueData.DisplayValue != selectValue)
                            {
                                slotTabViewModel.ComBoxSelectedChangedOfSlotValue(selectKey, selectValue);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 编辑槽结束后重新设置按钮状态
    /// </summary>
    /// <param name="isCreateSlot"></param>
    /// <param name="isEditSlot"></param>
    /// <param name="isDeleteSlot"></param>
    /// <param name="isOperateValue"></param>
    private void SetButtonAndDataGridEnable(bool isCreateSlot, bool isEditSlot, bool isDeleteSlot, bool isOperateValue)
    {
        // The edit-slot button is not changed here; the value grid and its add and remove buttons
        // share a single flag.
        btn_CreateSlot.IsEnabled = isCreateSlot;
        btn_DeleteSlot.IsEnabled = isDeleteSlot;
        btn_AddSlotValue.IsEnabled = isOperateValue;
        btn_RemoveSlotValue.IsEnabled = isOperateValue;
        SlotValueDataGrid.IsEnabled = isOperateValue;
    }

    /// <summary>
    /// 用户输入控制
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void txt_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is TextBox txtbox && txtbox != null)
        {
            // Starts as true so text boxes other than the two numeric editors accept every key.
            bool isRightKey = true;
            if (txtbox.Name == "txt_Num")
            {
                isRightKey = IsNumKey(e);
            }
            else if (txtbox.Name == "txt_Real")
            {
                isRightKey = IsRealKey(e, txtbox.Text);
            }
            // Marking the event handled stops the rejected key from reaching the TextBox.
            e.Handled = !isRightKey;
        }
    }

    /// <summary>
    /// 校验整数用户输入的按键
    /// </summary>
    /// <param name="e"></param>
    private bool IsNumKey(KeyEventArgs e)
    {
        // Editing, arrow, Enter and modifier keys always pass, so the caret can move and the edit
        // can be committed.
        if ((e.Key == Key.Back) || (e.Key == Key.Delete)
         || (e.Key == Key.Enter) || (e.Key == Key.Left)
         || (e.Key == Key.Right) || (e.Key == Key.Up)
         || (e.Key == Key.Down) || (e.Key == Key.LeftCtrl)
         || (e.Key == Key.LeftShift) || (e.Key == Key.LeftAlt)
         || (e.Key == Key.System) || (e.Key == Key.RightCtrl)
         || (e.Key == Key.RightShift) || (e.Key == Key.RightAlt))
        {
            return true;
        }

        // Accepts digits from both the main row and the numeric keypad; no minus or separator key
        // is in either list, so only unsigned digits can be typed.
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 校验实数用户输入的按键
    /// </summary>
    /// <param name="e"></param>
    /// <param name="text"></param>
    private bool IsRealKey(KeyEventArgs e, string text)
    {
        if ((e.Key == Key.Back) || (e.Key == Key.Delete)
          || (e.Key == Key.Enter) || (e.Key == Key.Left)
          || (e.Key == Key.Right) || (e.Key == Key.Up)
          || (e.Key == Key.Down) || (e.Key == Key.LeftCtrl)
          || (e.Key == Key.LeftShift) || (e.Key == Key.LeftAlt)
          || (e.Key == Key.System) || (e.Key == Key.RightCtrl)
          || (e.Key == Key.RightShift) || (e.Key == Key.RightAlt))
        {
            return true;
        }

        // Real input adds the main and keypad period keys to the digits accepted by IsNumKey.
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            || (e.Key == Key.OemPeriod) || (e.Key == Key.Decimal))
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // A second period is refused by checking the whole current text: with "3.5", a
                // further "." is rejected, while with "35" it is accepted. A null text lets the
                // period through.
                if (text != null && text.Contains("."))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each button handler takes the view model from the clicked button's DataContext and does
    /// nothing if that context is a different type.
    /// </summary>
    private void CreateSlotButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                ucSlotTabViewModel.CreateSlotData();
            }
        }
    }

    private void EditSlotButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                // Starts editing the selected slot through the view model.
                ucSlotTabViewModel.EidtSlotData();
            }
        }
    }

    private void DeleteSlotButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                // Slot deletion and its rules are handled by the view model.
                ucSlotTabViewModel.DeleteSlotData();
            }
        }
    }

    private void AddSlotValueButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                // Adding a value goes through the view model, which owns the grid's rows.
                ucSlotTabViewModel.AddSlotValue();
            }
        }
    }

    private void EditSlotValueButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                // Editing a value is handled by the view model, not by the grid's in-cell editing
                // above.
                ucSlotTabViewModel.EditSlotValue();
            }
        }
    }

    private void RemoveSlotValueButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button != null)
        {
            if (button.DataContext is UcSlotTabViewModel ucSlotTabViewModel)
            {
                // Removing a value is also left to the view model.
                ucSlotTabViewModel.RemoveSlotValue();
            }
        }
    }
}
