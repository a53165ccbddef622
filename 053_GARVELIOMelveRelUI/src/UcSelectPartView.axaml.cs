/*
 * Swaps in a custom editor for the property grid's value column when editing starts, chosen by the
 * entity's EditControlType. DataGrid_BeginningEdit stores the selected entity in
 * CurrentPropertyDataEntity, builds a control with GetPropertyEditorTypeByEntity and installs it
 * as the column's editing template. The editors' handlers (focus loss, combo selection, the "..."
 * picker dialog) write the new value back into that stored entity. They then pass the property id
 * and value to the view model through UpdateEditorValue. The check-all and uncheck-all buttons go
 * straight to the view model.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.CreateInstance.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using Application = Avalonia.Application;
using Button = Avalonia.Controls.Button;
using Grid = Avalonia.Controls.Grid;
using TextBox = Avalonia.Controls.TextBox;
using TextBlock = Avalonia.Controls.TextBlock;

namespace GARVELIO.MelveRel.UI;

public partial class UcSelectPartView : UserControl
{
    /// <summary>
    /// Entity whose value the active editor changes; set in DataGrid_BeginningEdit and read by
    /// every editor handler and by UpdateEditorValue, so those handlers assume an edit has already
    /// begun.
    /// </summary>
    private PropertyDataEntity CurrentPropertyDataEntity;
    public UcSelectPartView()
    {
        InitializeComponent();
    }

    private void CheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
    {
    }
    
    
    /// <summary>
    /// Only template columns whose header is "属性值" get a custom editor; other columns keep the
    /// editing template they already have.
    /// </summary>
    private void DataGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {

        if (e.Column is DataGridTemplateColumn)
        {
            // The view model comes from the grid's own DataContext here, while the other handlers
            // read the control's DataContext.
            if (dataGrid_Propertys.DataContext is UcSelectPartViewModel vm)
            {
                if (vm == null) return;
                if (e.Column.Header == "属性值")
                {
                    var selectPropertyDataEntity = vm.SelectedPropertyDataEntity;
                    if (selectPropertyDataEntity != null)
                    {
                        // Stored before the editor is built because the editor's handlers write
                        // into this field, not into the entity they were created from.
                        CurrentPropertyDataEntity = selectPropertyDataEntity;
                        var controlEditor = GetPropertyEditorTypeByEntity(selectPropertyDataEntity);
                        if (controlEditor != null)
                        {
                            if (e.Column is DataGridTemplateColumn cell)
                            {
                                // The template hands back the one control instance built above,
                                // and a new instance replaces it on each BeginningEdit.
                                cell.CellEditingTemplate = new FuncDataTemplate<object>((_, _) => controlEditor);
                            }
                        }
                    }
                }
            }
        }

    }
    private void DataGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
    }
    /// <summary>
    /// Marks every property entity node through the view model; the uncheck handler below calls the
    /// same method with false.
    /// </summary>
    private void Button_CheckAllOnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is UcSelectPartViewModel vm)
        {
            vm.CheckedAllPropertyEntityNode(true);
        }
    }

    private void Button_UnCheckAllOnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is UcSelectPartViewModel vm)
        {
            vm.CheckedAllPropertyEntityNode(false);
        }
    }

    /// <summary>
    /// 属性的编辑器
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private Control GetPropertyEditorTypeByEntity(PropertyDataEntity entity)
    {
        // The starting TextBox has no LostFocus handler. It is returned as-is when the
        // ComboBoxEdit branch finds no view model or no SelectedPropertyEntity.
        Control result = new TextBox() { Text = entity.PropertyValue };
        if (entity != null)
        {
            string editType = entity.EditControlType;
            switch (editType)
            {
                // The read-only editor is a TextBlock with no handlers, so nothing is written
                // back.
                case "ReadOnlyTextEdit":
                {
                    //readonly
                    result = new TextBlock() { Text = entity.PropertyValue };
                    break;
                }
                case "ComboBoxEdit":
                {
                    //枚举类型ComboBox
                    if (DataContext is UcSelectPartViewModel vm)
                    {
                        if (vm.SelectedPropertyEntity == null) return result;

                        ComboBox box = new ComboBox();
                        // The handler is attached before SelectedItem is assigned below, so
                        // setting the initial selection can already raise SelectionChanged and
                        // push the value to the view model.
                        box.SelectionChanged += Box_SelectionChanged;
                        box.VerticalAlignment = VerticalAlignment.Center;
                        box.HorizontalAlignment = HorizontalAlignment.Stretch;

                        // The data item behind the selected property and its "type" property
                        // decide which items the combo offers. If either lookup fails, the combo
                        // stays empty but is still used.
                        if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                vm.SelectedPropertyEntity.DataId, out var xmlDataItem) &&
                            xmlDataItem.TryGetDataProperty("type", out var xmlDataProperty))
                        {
                            var propertyClassifyClassifyType = global::MelveRel.AppFrame.Core.Extends.SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, xmlDataProperty.Value);
                            switch (propertyClassifyClassifyType)
                            {
                                // Primitive types are shown as a boolean choice. SelectedItem only
                                // matches when PropertyValue is exactly "false" or "true"; any
                                // other text leaves nothing selected.
                                case MetaDataType.Primitive:
                                {
                                    box.ItemsSource = new List<string>()
                                        { "false", "true" }; //原子类型的布尔类型,直接去的原子属性类型显示下来的
                                    box.SelectedItem = entity.PropertyValue;
                                    break;
                                }
                                // Enumeration items are the children owned by the type's value.
                                // Only those whose schema generalizes from the architecture schema
                                // "EnumerationLiteral" are kept, and their Value strings become
                                // the combo items.
                                case MetaDataType.Enumeration:
                                {
                                    //枚举类型
                                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork,
                                            xmlDataProperty.Value,
                                            out var cacheEnumerationLiteralsList)) //枚举类型的Owner是type的Value
                                    {
                                        List<string> pendDic = new List<string>();
                                        foreach (var cacheEnumerationLiteralItem in cacheEnumerationLiteralsList)
                                        {
                                            if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(cacheEnumerationLiteralItem.SchemaId, global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("EnumerationLiteral", SchemaOrigin.Architecture), false,false))
                                            {
                                                pendDic.Add(cacheEnumerationLiteralItem.Value);
                                            }
                                        }
                                        box.ItemsSource = pendDic;
                                        box.SelectedItem = entity.PropertyValue;
                                    }
                                    break;
                                }
                            }
                        }

                        // Reached for every type kind. For a kind other than Primitive or
                        // Enumeration, the combo has no items.
                        result = box;
                        
                    }
                    
                    break;
                }
                //IntegerEdit、RealEdit都能够用一种输入框输入
                case "IntegerEdit":
                case "RealEdit":
                {
                    //Integer
                    TextBox box = new TextBox();
                    box.LostFocus += Box_LostFocus;
                    box.Text = entity.PropertyValue;
                    result = box;
                    break;
                }
                case "TextDisplay":
                {
                    //text
                    TextBox box = new TextBox();
                    box.LostFocus += Box_LostFocus;
                    box.Text = entity.PropertyValue;
                    result = box;
                    break;
                }
                case "TreestyleSingleSelectEdit":
                {
                    //单选类型(实例,schema等)
                    Grid grid = new Grid();
                    // Three columns: a 20-pixel icon, a star-sized caption, and a 40-pixel "..."
                    // button.
                    grid.ColumnDefinitions.Add(new ColumnDefinition(20,GridUnitType.Pixel));
                    grid.ColumnDefinitions.Add(new ColumnDefinition(50,GridUnitType.Star));
                    grid.ColumnDefinitions.Add(new ColumnDefinition(40,GridUnitType.Pixel));
                    var image = new Image();
                    image.Width = 20;
                    if (!string.IsNullOrEmpty(entity.Icon))
                    {
                        // Icon is used as a key into the tree image list. Button_Click sets it to
                        // a node's SchemaId, so keys are schema ids.
                        if (ImageProvider.Instance().TreeImageList.TryGetValue(entity.Icon, out var icon))
                        {
                            image.Source = icon;
                        }
                    }
                    Grid.SetColumn(image, 0);
                    grid.Children.Add(image);
                    var text = new TextBlock();
                    text.VerticalAlignment = VerticalAlignment.Center;
                    text.Text = entity.PropertyValue;
                    // PropertyValue is treated as a data id. If it resolves, the node caption is
                    // shown; otherwise the raw value stays visible.
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.PropertyValue, out var dataItem))
                    {
                        text.Text = dataItem.GetCaptionOfNode();
                    }
                    Grid.SetColumn(text, 1);
                    grid.Children.Add(text);
                    var button = new Button();
                    button.Content = "...";
                    button.Classes.Add("Small");
                    Grid.SetColumn(button, 2);
                    grid.Children.Add(button);
                    button.Click += Button_Click;
                    result = grid;
                    break;
                }
                default:
                {
                    TextBox box = new TextBox();
                    box.LostFocus += Box_LostFocus;
                    box.Text = entity.PropertyValue;
                    result = box;
                    break;
                }
            }

        }

        return result;
    }
    /// <summary>
    /// Shared by the integer, real, text and default editors. It commits on focus loss rather than
    /// per keystroke and sends the text itself.
    /// </summary>
    private void Box_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox box)
        {
            CurrentPropertyDataEntity.PropertyValue = box.Text;
            UpdateEditorValue(box.Text);
        }
    }

    private void Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox box)
        {
            CurrentPropertyDataEntity.PropertyValue = box.SelectedItem.ToString();
            // The entity receives the selected item's text, but the view model receives the
            // selected index. For example, picking "true" from { "false", "true" } stores "true"
            // and sends 1.
            UpdateEditorValue(box.SelectedIndex);
        }
    }

    /// <summary>
    /// Opens a tree dialog limited to architecture "InstanceSpecification" nodes. When the selected
    /// property's "type" can be read, it also adds a "classifier" filter on that type value.
    /// </summary>
    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        //弹出选择窗体
        var singleselect = new SingleSelectionViewModel();
        singleselect.IncludeUnspecified = false;
        singleselect.FilterSchemaIds = new List<string>
        {
           global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.Architecture)
        };
        if (DataContext is UcSelectPartViewModel vm)
        {
            if (vm.SelectedPropertyEntity != null && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                    vm.SelectedPropertyEntity.DataId, out var xmlDataItem) && xmlDataItem.TryGetDataProperty("type", out var xmlDataProperty))
            {
                // Without a view model, selected property, or readable "type", the dialog shows
                // every instance specification, unfiltered by classifier.
                singleselect.FilterRules = new List<FilterRuleEntity>(1) { new FilterRuleEntity("classifier", new[] { xmlDataProperty.Value }) };
            }
        }

        var tree = new ProjectTreeSingleSelectionView(singleselect);
       
        // The dialog is owned by the main window under a classic desktop lifetime, otherwise by no
        // window.
        var result = await
            tree.ShowDialog<string>(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime i
                ? i.MainWindow
                : null);
        // A null result, such as a cancelled dialog, leaves the entity and view model unchanged.
        if (result != null)
        {
            CurrentPropertyDataEntity.PropertyValue = result;
            if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, result, out var dataNode))
            {
                // The icon is refreshed only when the chosen id resolves to a data node, so the
                // tree image list can find it next time.
                CurrentPropertyDataEntity.Icon = dataNode.SchemaId;
            }
            UpdateEditorValue(result);
        }
        
    }

    /// <summary>
    /// Sends the stored entity's PropertyId with the new value, so it relies on
    /// CurrentPropertyDataEntity still pointing at the entity being edited.
    /// </summary>
    private void UpdateEditorValue(object editorValue)
    {
        if (DataContext is UcSelectPartViewModel vm)
        {
            vm.Editor_EditorValueChanged(CurrentPropertyDataEntity.PropertyId, editorValue);
        }
    }

}
