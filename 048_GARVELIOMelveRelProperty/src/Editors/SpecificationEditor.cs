/*
 * Edits a value-specification property in the property grid, where the property holds the id of a
 * child value item owned by MainData, such as a literal, an instance or element reference, or an
 * opaque expression. ResetDispalyStyle rebuilds the editor cell to suit the kind of that value
 * item, or suits the owner's type when no item exists yet, and FillEditorContent then loads the
 * item's content into that control. GetDisplayValue produces the read-only text and icon. Text
 * boxes, combo boxes, picker dialogs and the script dialog all write to Value, and TrySetValue
 * then updates the existing item in place, creates a new child item whose kind is derived from the
 * property name, the owner's type and the shape of the text, or clears or deletes the item on a
 * null value. The ">" button opens a menu that opens, locates, deletes or replaces the value item
 * inside command transactions. Every method reaches the cell's controls by child index: 0 for the
 * icon, 1 for the editor, 2 for the button area.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// dataProperty.Value is taken to be the id of the value item. Each method looks that item up
    /// in the current work, and a failed lookup means no value has been created yet.
    /// </summary>
    public class SpecificationEditor : GridEditor
    {
        /// <summary>
        /// Three columns: a 20 px icon column, a star-sized editor column and a 26 px button
        /// column. Its children stay at fixed indexes 0, 1 and 2 because other methods replace them
        /// by index.
        /// </summary>
        private Grid grid;
        /// <summary>
        /// Holds the schema icon of the element referenced by an InstanceValue or ElementValue
        /// item. It stays at child index 0 for the editor's whole life.
        /// </summary>
        private Image image;
        /// <summary>
        /// Set by TextBox_KeyDown on Enter or Tab and cleared by the next LostFocus or by any other
        /// key.
        /// </summary>
        private bool textBoxEnter;
        /// <summary>
        /// Builds the first layout. The icon cell starts hidden with a zero-width column, and
        /// children[1] and children[2] are later swapped by ResetDispalyStyle to suit the value
        /// kind.
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            image = new Image() { Width = 20 };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
            grid.Children[0].IsVisible = false;
            // With a zero width the editor column starts at the left edge. ResetDispalyStyle
            // widens this column back to 20 px only for reference kinds.
            grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            TextBox textBox = new TextBox() { BorderThickness = new Thickness(0) };
            textBox.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            textBox.AcceptsReturn = true;
            textBox.AcceptsTab = true;
            // Wrapping text with Return accepted can grow in height. The limit keeps the row at
            // most 150 px tall.
            textBox.MaxHeight = 150;
            Grid.SetColumn(textBox, 1);
            grid.Children.Add(textBox);
            StackPanel panel = new StackPanel();
            Button btn = new Button() { Content = "...", Width = 26, Padding = new Thickness(0) };
            btn.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            // The "..." button runs the script dialog through a ReactiveCommand. The ">" button
            // below uses a plain Click handler to open the value menu.
            btn.Command = ReactiveCommand.Create(BtnEdit_Click);
            Button btn1 = new Button() { Content = ">", Width = 26, Padding = new Thickness(0) };
            btn1.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom;
            btn1.Click += BtnGoto_Click;
            panel.Children.Add(btn);
            panel.Children.Add(btn1);
            panel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            Grid.SetColumn(panel, 2);
            // The panel holding both buttons sits at index 2. ResetDispalyStyle later hides it or
            // puts a single picker button in its place.
            grid.Children.Add(panel);
            // editCtl is the control that the base editor places in the grid cell.
            editCtl = grid;
        }

        /// <summary>
        /// Opens the script editor modally and sends its result to Value. A null result means the
        /// dialog was cancelled, and nothing changes.
        /// </summary>
        private async Task BtnEdit_Click()
        {
            ScriptEditView dlg = new ScriptEditView(new ScriptEditViewModel() { MainData = MainData });
            // Outside a classic desktop lifetime parent is null, and the dialog is then shown with
            // no owner window.
            var parent = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var res = await dlg.ShowDialog<string>(parent?.MainWindow);
            if (res != null)
            {
                // A result with a colon after its first character keeps only the text after the
                // first colon. For example "js:1+2" becomes "1+2", while ":abc" has its colon at
                // index 0 and is kept whole.
                var value = res.IndexOf(":") > 0 ? res.Substring(res.IndexOf(":") + 1) : res;
                Value = value;
            }
        }

        /// <summary>
        /// Returns read-only display content for the value item. val is not read, since the item
        /// comes from dataProperty. Every path returns a list with exactly one entry, and the
        /// entry's Text is empty when the item or its reference cannot be found.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // When no value item exists, the last else below returns a single empty entry.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var DataItem))
            {
                if (DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), false, false))
                {
                    if (DataItem.TryGetDataProperty("instance", out var instance) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instance.Value, out var another))
                    {
                        bool isEnum = false;
                        // Whether the value is an enumeration literal is decided by the owner's
                        // "type" property, not by the referenced item itself.
                        if (MainData.TryGetDataProperty("type", out var type))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var valueType))
                            {
                                if (valueType.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                                {
                                    isEnum = true;
                                }
                            }
                        }
                        if (isEnum)
                        {
                            // An enumeration literal is shown by its Value text alone, with no
                            // icon or DataId.
                            return new List<DisplayModel>() { new DisplayModel { Text = another.Value } };
                        }
                        else
                        {
                            // IsShowFullPath switches between the caption with its containing path
                            // and the bare caption. DataId ties the displayed text to the
                            // referenced element.
                            string res = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(another.Id) : ExtendMethodService.GetCaptionOfNode(another);
                            return new List<DisplayModel>() { new DisplayModel { Icon = another.SchemaId, Text = res, DataId = another.Id } };
                        }
                    }
                    else
                    {
                        // The InstanceValue item exists but has no resolvable "instance", so the
                        // text is empty.
                        return new List<DisplayModel>() { new DisplayModel { Text = string.Empty } };
                    }
                }
                else if (DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue"), false, false))
                {
                    // ElementValue items show the referenced element the same way as a non-enum
                    // InstanceValue does.
                    if (DataItem.TryGetDataProperty("element", out var element) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, element.Value, out var another))
                    {
                        string res = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(another.Id) : ExtendMethodService.GetCaptionOfNode(another);
                        return new List<DisplayModel>() { new DisplayModel { Icon = another.SchemaId, Text = res, DataId = another.Id } };
                    }
                    else
                    {
                        return new List<DisplayModel>() { new DisplayModel { Text = string.Empty } };
                    }
                }
                else if (SchemaProperty.Name == "specification" && MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false) && DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression"), false, false))
                {
                    if (DataItem.TryGetDataProperty("body", out var body))
                    {
                        return new List<DisplayModel>() { new DisplayModel { Text = DataItem.Value } };
                    }
                    else
                    {
                        return new List<DisplayModel>() { new DisplayModel { Text = string.Empty } };
                    }
                }
                else
                {
                    // Every other kind, such as the literals, is rendered by
                    // GetValueOfDefaultValue.
                    return new List<DisplayModel>() { new DisplayModel { Text = ExtendMethodService.GetValueOfDefaultValue(DataItem) } };
                }
            }
            else
            {
                return new List<DisplayModel>() { new DisplayModel { Text = string.Empty } };
            }
        }

        /// <summary>
        /// Loads the current value item into the editor cell. ResetDispalyStyle runs first so that
        /// children[1] is the control type for the item's kind. Each branch writes only when
        /// children[1] is the control it expects, and otherwise skips without error.
        /// </summary>
        public override void FillEditorContent(object val)
        {
            // Rebuilding here replaces children[1] with a new control, so any text typed into the
            // old one is dropped.
            ResetDispalyStyle();
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var DataItem))
            {
                if (DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), false, false))
                {
                    if (DataItem.TryGetDataProperty("instance", out var instance) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instance.Value, out var another))
                    {
                        bool isEnum = false;
                        if (MainData.TryGetDataProperty("type", out var type))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var valueType))
                            {
                                if (valueType.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                                {
                                    isEnum = true;
                                }
                            }
                        }
                        if (isEnum)
                        {
                            // An enum-typed owner gets a combo box from ResetDispalyStyle. Entries
                            // match when their Value equals the referenced item's id, and because
                            // the loop does not stop, the last match is the one selected.
                            if (grid.Children[1] is ComboBox combox)
                            {
                                foreach (var item in combox.Items)
                                {
                                    if (item is CboItemEntity cbo && cbo.Value.ToString() == another.Id)
                                    {
                                        combox.SelectedItem = cbo;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The icon is replaced only when the provider returns a bitmap.
                            // Otherwise the previous Source stays.
                            Bitmap result = ImageProvider.Instance().GetImageBySchemaId(another.SchemaId, another.Id);
                            if (result != null)
                            {
                                image.Source = result;
                            }
                            if (grid.Children[1] is TextBlock block)
                            {
                                // This always shows the caption with its path, whatever
                                // IsShowFullPath is, unlike GetDisplayValue.
                                block.Text = CommonMethod.GetNodeCaptionAndPath(another.Id);
                            }
                        }
                    }
                    else
                    {
                        // No resolvable instance, so the text block is emptied.
                        if (grid.Children[1] is TextBlock block)
                        {
                            block.Text = string.Empty;
                        }
                    }
                }
                else if (DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue"), false, false))
                {
                    if (DataItem.TryGetDataProperty("element", out var element) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, element.Value, out var another))
                    {
                        Bitmap result = ImageProvider.Instance().GetImageBySchemaId(another.SchemaId, another.Id);
                        if (result != null)
                        {
                            image.Source = result;
                        }
                        if (grid.Children[1] is TextBlock block)
                        {
                            block.Text = CommonMethod.GetNodeCaptionAndPath(another.Id);
                        }
                    }
                    else
                    {
                        if (grid.Children[1] is TextBlock block)
                        {
                            block.Text = string.Empty;
                        }
                    }
                }
                else if (SchemaProperty.Name == "specification" && MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false) && DataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression"), false, false))
                {
                    string schemaId = string.Empty;
                    if (DataItem.TryGetDataProperty("body", out var body))
                    {
                        schemaId = DataItem.Value;
                    }
                    // In this LegendItem case ResetDispalyStyle placed a TextBlock at index 1, so
                    // the value text is shown read-only.
                    if (grid.Children[1] is TextBlock block)
                    {
                        block.Text = ExtendMethodService.GetValueOfDefaultValue(DataItem);
                    }
                }
                else
                {
                    // Fallback for literal and other kinds. Boolean and enum owners get a combo
                    // box whose SelectedValue is set, and every other kind gets a text box filled
                    // with the value text.
                    if (grid.Children[1] is ComboBox combox)
                    {
                        combox.SelectedValue = ExtendMethodService.GetValueOfDefaultValue(DataItem);
                    }
                    else if (grid.Children[1] is TextBox textbox)
                    {
                        textbox.Text = ExtendMethodService.GetValueOfDefaultValue(DataItem);
                    }
                }
            }
        }

        /// <summary>
        /// Commits newValue to the model. A non-null value updates the existing item in place, or,
        /// when no item exists and the text is not empty, creates a new child item. A null value
        /// empties the item or deletes it. Every path returns false.
        /// </summary>
        public override bool TrySetValue()
        {
            var property = dataProperty;
            if (newValue != null)
            {
                // Every edit arrives as text, including ids picked in dialogs and enum literal ids
                // from combo boxes.
                string strValue = newValue.ToString();
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var DataItem))
                {
                    // The old text is read before the write so that the legend service receives
                    // both the previous and the new text.
                    string oldStrValue = GetValueBy(DataItem);
                    CommonMethodClass.TrySetValueSpecificationValue(DataItem, strValue, false);
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("LegendItem"), false, false))
                    {
                        LegendService.Instance().LegendItemElementsByCondition(MainData, strValue, oldStrValue, "", "");
                    }
                }
                else if (!string.IsNullOrEmpty(strValue))
                {
                    // An Interval owner does not get an item created here. The text goes to
                    // TimeEvent together with the property name.
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Interval"), false, false))
                    {
                        CommonMethodClass.TimeEvent(MainData, SchemaProperty.Name, strValue);
                    }
                    else
                    {
                        // LiteralString is the starting kind and is kept when none of the checks
                        // below picks another.
                        string schemaId = CustomizationExtend.ToSchemaId("LiteralString");
                        DataItem other;
                        // For defaultValue, the metadata type of the owner's "type" decides the
                        // kind first. It mirrors GetDefaultValueType, so the item created matches
                        // the editor that was shown before it existed.
                        if (SchemaProperty.Name == "defaultValue")
                        {
                            bool isDetermin = false;
                            if (MainData.TryGetDataProperty("type", out var type))
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var datatype))
                                {
                                    switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, datatype.Id))
                                    {
                                        case MetaDataType.Integer:
                                            isDetermin = true;
                                            schemaId = CustomizationExtend.ToSchemaId("LiteralInteger");
                                            break;
                                        case MetaDataType.Enumeration:
                                            isDetermin = true;
                                            schemaId = CustomizationExtend.ToSchemaId("InstanceValue");
                                            break;
                                        case MetaDataType.Real:
                                            isDetermin = true;
                                            schemaId = CustomizationExtend.ToSchemaId("LiteralReal");
                                            break;
                                        case MetaDataType.Boolean:
                                            isDetermin = true;
                                            schemaId = CustomizationExtend.ToSchemaId("LiteralBoolean");
                                            break;
                                        case MetaDataType.UnlimitedNatural:
                                            isDetermin = true;
                                            schemaId = CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural");
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            // Without a decisive type the text shape decides, in this order: Guid,
                            // int, double (current culture), bool. For example "42" parses as int
                            // before the double check and becomes LiteralInteger, "4.2" becomes
                            // LiteralReal, "true" becomes LiteralBoolean, and "abc" stays
                            // LiteralString.
                            if (!isDetermin)
                            {
                                if (strValue.ToString().IsGuid())
                                {
                                    schemaId = CustomizationExtend.ToSchemaId("InstanceValue");
                                }
                                else if (int.TryParse(strValue.ToString(), out int intValue))
                                {
                                    schemaId = CustomizationExtend.ToSchemaId("LiteralInteger");
                                }
                                else if (double.TryParse(strValue.ToString(), out double doubleValue))
                                {
                                    schemaId = CustomizationExtend.ToSchemaId("LiteralReal");
                                }
                                else if (bool.TryParse(strValue.ToString(), out bool boolValue))
                                {
                                    schemaId = CustomizationExtend.ToSchemaId("LiteralBoolean");
                                }
                            }
                        }
                        else if (SchemaProperty.Name == "when")
                        {
                            schemaId = CustomizationExtend.ToSchemaId("TimeExpression");
                        }
                        else if (SchemaProperty.Name == "expr")
                        {
                            schemaId = CustomizationExtend.ToSchemaId("LiteralString");
                        }
                        else
                        {
                            if (strValue.ToString().IsGuid())
                            {
                                schemaId = CustomizationExtend.ToSchemaId("InstanceValue");
                            }
                            else if (bool.TryParse(strValue, out bool boolValue))
                            {
                                schemaId = CustomizationExtend.ToSchemaId("LiteralBoolean");
                            }
                            else
                            {
                                schemaId = CustomizationExtend.ToSchemaId("OpaqueExpression");
                            }
                        }
                        // The new item is created as a child of MainData. Storing its id under Key
                        // is what lets later lookups of dataProperty find it.
                        other = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id, "", LogicalMark.Non);
                        MainData?.TrySetDataPropertyValue(Key, other?.Id);
                        // The text goes into the slot that suits the created kind: body for
                        // expressions, instance for references, expr for time expressions, and
                        // value for all literals.
                        if (CustomizationExtend.IsGeneralizationFrom(other.SchemaId, CustomizationExtend.ToSchemaId("OpaqueExpression"), false, false))
                        {
                            other?.TrySetDataPropertyValue("body", strValue);
                        }
                        else if (CustomizationExtend.IsGeneralizationFrom(other.SchemaId, CustomizationExtend.ToSchemaId("InstanceValue"), false, false))
                        {
                            other?.TrySetDataPropertyValue("instance", strValue);
                        }
                        else if (CustomizationExtend.IsGeneralizationFrom(other.SchemaId, CustomizationExtend.ToSchemaId("TimeExpression"), false, false))
                        {
                            other?.TrySetDataPropertyValue("expr", strValue);
                        }
                        else
                        {
                            other?.TrySetDataPropertyValue("value", strValue);
                        }
                        // The legend service gets an empty old value because no item existed
                        // before this edit.
                        if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("LegendItem"), false, false))
                        {
                            LegendService.Instance().LegendItemElementsByCondition(MainData, strValue, "", "", "");
                        }
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(other);
                    }
                }
                // Reported as the 空值 path does, so the owner's tree label and compartment line follow.
                PropertyRefreshService.Instance().PropertyValueChanged(MainData, property, strValue);
                // Multiplicity owners re-read their multiplicity, upper and lower properties
                // through RefreshPropertyRow, because the value just changed.
                if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("MultiplicityElement")))
                {
                    RefreshPropertyRow();
                }
            }
            else
            {
                // A null newValue clears the value. The empty string is what remains kinds are set
                // to.
                string unSet = string.Empty;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var DataItem))
                {
                    // Integer, real and unlimited-natural items are removed from the tree rather
                    // than emptied. The early return skips the legend update for them.
                    if (CustomizationExtend.IsGeneralizationFrom(DataItem.SchemaId, CustomizationExtend.ToSchemaId("LiteralInteger"), false, false) || CustomizationExtend.IsGeneralizationFrom(DataItem.SchemaId, CustomizationExtend.ToSchemaId("LiteralReal"), false, false) || CustomizationExtend.IsGeneralizationFrom(DataItem.SchemaId, CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural"), false, false))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(DataItem);
                        return false;
                    }
                    else
                    {
                        // Other kinds are kept and only have their value set to an empty string.
                        // Read before clearing, so the legend service gets the previous text.
                        string oldValue = GetValueBy(DataItem);
                        CommonMethodClass.TrySetValueSpecificationValue(DataItem, unSet, false);
                        if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("LegendItem"), false, false))
                        {
                            LegendService.Instance().LegendItemElementsByCondition(MainData, unSet, oldValue, "", "");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Enter or Tab commits the text and sets the flag, so the LostFocus that follows does not
        /// commit the same text again. After Tab that write would run inside the docked grid's own
        /// commit, and the rows it rebuilds would leave the grid filling a cell that is gone.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Avalonia.Input.Key.Enter || e.Key == Avalonia.Input.Key.Tab)
            {
                textBoxEnter = true;
                Value = (sender as TextBox).Text;
            }
            else
            {
                // Any other key clears the flag, so the next focus loss commits the text again.
                textBoxEnter = false;
            }
        }

        /// <summary>
        /// A focus loss right after Enter or Tab only clears the flag. Any other focus loss commits
        /// the current text.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (textBoxEnter)
            {
                textBoxEnter = false;
            }
            else
            {
                Value = (sender as TextBox).Text;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Value = (sender as TextBox).Text;
        }

        /// <summary>
        /// Builds a new context menu on each click. When a value item exists, open-properties and
        /// locate items come first and the submenu starts with a delete item. The submenu then
        /// lists one creation entry for each allowed type. For Interval owners the submenu gets
        /// neither the delete entry nor the creation entries.
        /// </summary>
        private void BtnGoto_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu context = new ContextMenu();
            MenuItem specificationMenu = new MenuItem() { Header = "值规约" };
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var valueDataItem))
            {
                MenuItem info = new MenuItem() { Header = "打开属性" };
                info.Command = ReactiveCommand.Create(() =>
                {
                    // Opens the general property form of the value item, not of MainData.
                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(valueDataItem, PropertyTabType.Genral);
                });

                context.Items.Add(info);
                MenuItem pos = new MenuItem() { Header= "在全部模型中定位"};
                // The icon bitmap is loaded from a relative path each time the menu is built.
                pos.Icon = new Image() { Source = new Bitmap("Images/Assets/结构模型.png") };
                pos.Command = ReactiveCommand.Create(() =>
                {
                    // Selects the value item's node in the tree panel passed to
                    // FixPositionTreeNode.
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(valueDataItem.Id, "Central");
                });
                context.Items.Add(pos);
                // The delete entry is labelled with the caption of the item's schema when a
                // customization item exists, and with the item's own Value otherwise.
                string caption = valueDataItem.Value;
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, valueDataItem.SchemaId, out var item))
                {
                    caption = item.Caption;
                }
                MenuItem deleteItem = new MenuItem() { Header = caption };
                deleteItem.Icon = new Image() { Source = new Bitmap($"Images/Assets/删除.png") };
                // One transaction set wraps the whole deletion, so the node removal, the cleared
                // key and the tree refresh form one command set.
                deleteItem.Command = ReactiveCommand.Create(() =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("默认值删除");
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(valueDataItem);
                    DataItem dataItem = MainData;
                    // Clearing Key on MainData drops the reference to the deleted item. Value is
                    // then set to null and the cell is rebuilt for the no-item case.
                    dataItem?.TrySetDataPropertyValue(Key, (string)null);
                    Value = null;
                    ResetDispalyStyle();
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("MultiplicityElement"), false, false))
                    {
                        RefreshPropertyRow();
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                });
                if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Interval"), false, false))
                {
                    specificationMenu.Items.Add(deleteItem);
                    // The separator splits the delete entry from the creation entries that follow.
                    specificationMenu.Items.Add(new Avalonia.Controls.Separator());
                }
            }
            //添加默认值直接加入
            if (DataAccess.DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access))
            {
                // The allowed types come from the DataSourceType of the property's control. Each
                // type gets one menu entry that creates a value item of that type.
                foreach (var item in access.GetAllowCreateTypeBy(SchemaProperty.Control.DataSourceType))
                {
                    MenuItem addChildItem = new MenuItem();
                    addChildItem.Header = item.Caption;
                    addChildItem.Icon = ImageProvider.Instance().GetImageBy(item.Id);
                    addChildItem.Command = ReactiveCommand.Create(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("添加默认值");
                        // For a LegendItem "specification", a non-empty specificElements list is
                        // cleared first, and the legend service is told its old value before the
                        // new specification item is added.
                        if (SchemaProperty.Name == "specification" && MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false))
                        {
                            if (MainData.TryGetDataProperty("specificElements", out var property))
                            {
                                string oldValue = property.Value;
                                if (!string.IsNullOrEmpty(property.Value))
                                {
                                    MainData.TrySetDataPropertyValueBy(property.SchemaId, "");
                                    LegendService.Instance().LegendItemSpecificElements(MainData, "", oldValue);
                                }
                            }
                        }
                        // AddNewItem deletes any existing value item before creating the new one.
                        // ResetDispalyStyle then rebuilds the cell for the new kind.
                        AddNewItem(item.Id);
                        ResetDispalyStyle();
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    });
                    if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Interval"), false, false))
                    {
                        specificationMenu.Items.Add(addChildItem);
                    }
                }
            }
            // The submenu is added last, so it appears after the open and locate items. When no
            // value item exists it is the only top-level entry.
            context.Items.Add(specificationMenu);
            // The menu is anchored to the ">" button that was clicked.
            context.Open(sender as Button);
        }


        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            SingleSelectionViewModel viewModel = new SingleSelectionViewModel();
            viewModel.IncludeUnspecified = false;
            if (name == "owner")
            {
                viewModel.ExceptDatas = new List<string> { MainData.OwnerId, MainData.Id };
                viewModel.ClipDatas = new List<string> { MainData.Id };
                viewModel.IncludeUnspecified = false;
                List<string> owners = null;
                if (CustomizationExtend.TryGetPossibleOwners(SingleApp.Instance().CurrentWork, MainData.SchemaId, out owners))
                {
                    viewModel.FilterSchemaIds = owners;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.OwnerId, out var owner))
                    {
                        viewModel.FilterSchemaIds.Add(owner.SchemaId);
                    }
                }
                else if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Diagram"), false, false))
                {
                    viewModel.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Package"), CustomizationExtend.ToSchemaId("Class") };
                }
            }
            else if (GeneralExtensionClass.IsGuids(SchemaProperty.Control.DataSourceType, out var schemaIds))
            {
                viewModel.FilterSchemaIds = schemaIds;
            }
            else
            {
                viewModel.FilterSchemaIds = new List<string> { SchemaProperty.Control.DataSourceType };
            }
            viewModel.MainData = MainData;
            viewModel.PropertyKey = name;
            ProjectTreeSingleSelectionView dlg = new ProjectTreeSingleSelectionView(viewModel);
            dlg.Title = "选择" + SchemaProperty.NameAs;
            var parent = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var res = await dlg.ShowDialog<string>(parent?.MainWindow);
            if (res != null)
            {
                Value = res;
            }
        }

        /// <summary>
        /// Picker for ElementValue items, limited to Element schemas. The chosen id goes to Value,
        /// and a null result means cancel.
        /// </summary>
        private async void Button_Click1(object sender, RoutedEventArgs e)
        {
            ProjectTreeSingleSelectionView dlg = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel
            {
                IncludeUnspecified = false,
                FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Element") },
                MainData = MainData,
                PropertyKey = name
            });
            dlg.Title = "选择元素";
            var parent = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var res = await dlg.ShowDialog<string>(parent?.MainWindow);
            if (res != null)
            {
                Value = res;
            }
        }

        /// <summary>
        /// Picker for non-enum InstanceValue items, limited to InstanceSpecification schemas. The
        /// chosen id goes to Value.
        /// </summary>
        private async void Button_Click2(object sender, RoutedEventArgs e)
        {
            ProjectTreeSingleSelectionView dlg = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel
            {
                IncludeUnspecified = false,
                FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("InstanceSpecification") },
                MainData = MainData,
                PropertyKey = name
            });
            dlg.Title = "选择元素";
            var parent = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var res = await dlg.ShowDialog<string>(parent?.MainWindow);
            if (res != null)
            {
                Value = res;
            }
        }

        private void Button_Click3(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Used by the True/False combo boxes. The selected string goes to Value, and bool.TryParse
        /// in TrySetValue accepts it.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ComboBox box)
            {
                Value = box.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Used by enumeration combo boxes. The literal's id goes to Value. The leading
        /// empty-valued entry in the default case sends "", which TrySetValue treats as empty text.
        /// </summary>
        private void ComboBox_SelectionChanged1(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ComboBox box)
            {
                if (box.SelectedItem is CboItemEntity cbo)
                {
                    Value = cbo.Value;
                }
            }
        }

        /// <summary>
        /// Rebuilds the editor cell for the current value kind. It first hides the icon and button
        /// columns and installs a plain text box with commit handlers. The switch then replaces
        /// children[1], and for picker kinds children[2], with the control the kind needs. Kinds
        /// without a case keep the plain text box.
        /// </summary>
        private void ResetDispalyStyle()
        {
            grid.Children[0].IsVisible = false;
            grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            // Index 2 holds whatever was last placed there: the initial button panel or a picker
            // button from an earlier rebuild. Both are hidden the same way.
            grid.Children[2].IsVisible = false;
            grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
            TextBox textBox = new TextBox();
            Grid.SetColumn(textBox, 1);
            // Replacing by index keeps the icon at 0 and the button area at 2, which
            // FillEditorContent relies on.
            grid.Children[1] = textBox;
            textBox.KeyDown += TextBox_KeyDown;
            textBox.LostFocus += TextBox_LostFocus;
            switch (GetDefaultValueType())
            {
                case "LiteralInteger":
                // Integer and unlimited-natural values share one filtered text box, so both accept
                // the same typed characters.
                case "LiteralUnlimitedNatural":
                    {
                        TextBox textBox1 = new TextBox();
                        Grid.SetColumn(textBox1, 1);
                        grid.Children[1] = textBox1;
                        // Tunnel routing lets the filter see typed text before the text box
                        // inserts it. Setting Handled to true drops the input.
                        textBox1.AddHandler(InputElement.TextInputEvent, TextInputHandler, Avalonia.Interactivity.RoutingStrategies.Tunnel);
                        textBox1.KeyDown += TextBox_KeyDown;
                        textBox1.LostFocus += TextBox_LostFocus;
                        break;
                    }
                case "LiteralReal":
                    {
                        TextBox textBox1 = new TextBox();
                        Grid.SetColumn(textBox1, 1);
                        grid.Children[1] = textBox1;
                        // Real values use the IsReal rules instead of the integer filter.
                        textBox1.AddHandler(InputElement.TextInputEvent, TextInputHandlerReal, Avalonia.Interactivity.RoutingStrategies.Tunnel);
                        textBox1.KeyDown += TextBox_KeyDown;
                        textBox1.LostFocus += TextBox_LostFocus;
                        break;
                    }
                case "LiteralBoolean":
                    {
                        ComboBox comboBox = new ComboBox();
                        comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        // The items are plain strings, so FillEditorContent's SelectedValue must
                        // be "True" or "False" text to match one of them.
                        comboBox.Items.Add("True");
                        comboBox.Items.Add("False");
                        Grid.SetColumn(comboBox, 1);
                        grid.Children[1] = comboBox;
                        comboBox.SelectionChanged += ComboBox_SelectionChanged;
                        break;
                    }
                case "LiteralNull":
                    {
                        // LiteralNull has no editable content, so this read-only box has no commit
                        // handlers.
                        TextBox textBox1 = new TextBox() { IsReadOnly = true };
                        Grid.SetColumn(textBox1, 1);
                        grid.Children[1] = textBox1;
                        break;
                    }
                // Only a LegendItem "specification" gets a read-only text block and a 40 px button
                // here. Other owners keep the plain text box for the expression body.
                case "OpaqueExpression":
                    {
                        if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false) && SchemaProperty.Name == "specification")
                        {
                            TextBlock textBlock = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                            Grid.SetColumn(textBlock, 1);
                            grid.Children[1] = textBlock;
                            Button button = new Button() { Content = "...", Width = 40 };
                            Grid.SetColumn(button, 2);
                            grid.Children[2].IsVisible = true;
                            // The new button takes index 2, and the column is widened to 40 px so
                            // it shows.
                            grid.Children[2] = button;
                            grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
                            button.Click += Button_Click3;
                        }
                        break;
                    }
                // An InstanceValue on an enum-typed owner gets a combo box of the enumeration's
                // literals, with no empty entry. Any other InstanceValue gets the icon, a
                // read-only caption and a picker for InstanceSpecification.
                case "InstanceValue":
                    {
                        bool isEnum = false;
                        if (MainData.TryGetDataProperty("type", out var type))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var valueType))
                            {
                                if (valueType.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                                {
                                    if (DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItem))
                                    {
                                        var items = dataItem.GetAllDataItemsByGeneralSchemaId(valueType.Id, CustomizationExtend.ToSchemaId("EnumerationLiteral"), false, false);
                                        // isEnum becomes true whenever the query returns a list,
                                        // even an empty one. In that case the combo box has no
                                        // entries.
                                        if (items != null)
                                        {
                                            isEnum = true;
                                            List<CboItemEntity> list = new List<CboItemEntity>();
                                            items.ForEach((DataItem o) =>
                                            {
                                                list.Add(new CboItemEntity(o.Value, o.Id));
                                            });
                                            ComboBox comboBox = new ComboBox();
                                            comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                                            foreach (var item in list)
                                            {
                                                comboBox.Items.Add(item);
                                            }
                                            Grid.SetColumn(comboBox, 1);
                                            grid.Children[1] = comboBox;
                                            comboBox.SelectionChanged += ComboBox_SelectionChanged1;
                                        }
                                    }
                                }
                            }
                        }
                        // The combo box is complete, so the picker layout below is skipped.
                        if (isEnum)
                        {
                            break;
                        }
                        grid.Children[0].IsVisible = true;
                        grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                        TextBlock textBlock1 = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                        Grid.SetColumn(textBlock1, 1);
                        grid.Children[1] = textBlock1;

                        Button button1 = new Button() { Content = "...", Width = 40 };
                        Grid.SetColumn(button1, 2);
                        grid.Children[2].IsVisible = true;
                        grid.Children[2] = button1;
                        grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
                        button1.Click += Button_Click2;
                        break;
                    }
                // ElementValue always uses the reference layout: icon, read-only caption and a
                // picker for any Element.
                case "ElementValue":
                    {
                        grid.Children[0].IsVisible = true;
                        grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                        TextBlock textBlock = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                        Grid.SetColumn(textBlock, 1);
                        grid.Children[1] = textBlock;

                        Button button = new Button() { Content = "...", Width = 40 };
                        Grid.SetColumn(button, 2);
                        grid.Children[2].IsVisible = true;
                        grid.Children[2] = button;
                        grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
                        button.Click += Button_Click1;
                        break;
                    }
                // Covers kinds without their own case, including an empty kind when no item
                // exists. A LegendItem "specification" gets the read-only layout. An enum-typed
                // owner gets a combo box with a leading empty-valued entry, and a Boolean-typed
                // owner gets True/False. Any other owner keeps the plain text box.
                default:
                    {
                        if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false) && SchemaProperty.Name == "specification")
                        {
                            TextBlock textBlock = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                            Grid.SetColumn(textBlock, 1);
                            grid.Children[1] = textBlock;
                            Button button = new Button() { Content = "...", Width = 40 };
                            Grid.SetColumn(button, 2);
                            grid.Children[2].IsVisible = true;
                            grid.Children[2] = button;
                            grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
                            button.Click += Button_Click3;
                        }
                        else
                        {
                            if (MainData.TryGetDataProperty("type", out var type))
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var valueType))
                                {
                                    if (valueType.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                                    {
                                        // The first entry carries an empty value, so selecting it
                                        // commits "".
                                        List<CboItemEntity> list = new List<CboItemEntity>() { new CboItemEntity("未指明", "") };
                                        if (DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItem))
                                        {
                                            dataItem.GetAllDataItemsByGeneralSchemaId(valueType.Id, CustomizationExtend.ToSchemaId("EnumerationLiteral"), false, false).ForEach((DataItem o) =>
                                            {
                                                list.Add(new CboItemEntity(o.Value, o.Id));
                                            });
                                        }
                                        ComboBox comboBox = new ComboBox();
                                        comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                                        foreach (var item in list)
                                        {
                                            comboBox.Items.Add(item);
                                        }
                                        Grid.SetColumn(comboBox, 1);
                                        grid.Children[1] = comboBox;
                                        comboBox.SelectionChanged += ComboBox_SelectionChanged1;
                                    }
                                    else if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, valueType.Id) == MetaDataType.Boolean)
                                    {
                                        ComboBox comboBox = new ComboBox();
                                        comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                                        comboBox.Items.Add("True");
                                        comboBox.Items.Add("False");
                                        Grid.SetColumn(comboBox, 1);
                                        grid.Children[1] = comboBox;
                                        comboBox.SelectionChanged += ComboBox_SelectionChanged;

                                    }
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Names the value kind that decides the editor layout. An existing item reports its own
        /// kind. With no item, only defaultValue derives one from the owner's type, for example an
        /// integer-typed owner gives "LiteralInteger" and so a filtered text box before any item
        /// exists. Every other case returns an empty string.
        /// </summary>
        private string GetDefaultValueType()
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var DataItem))
            {
                return DataItem.GetDefaultValueType();
            }
            else
            {
                string res = string.Empty;
                // Only defaultValue is mapped from the owner's type. Other properties with no item
                // fall to the default case in ResetDispalyStyle.
                if (SchemaProperty.Name == "defaultValue" && MainData.TryGetDataProperty("type", out var type))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var datatype))
                    {
                        switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, datatype.Id))
                        {
                            case MetaDataType.Integer:
                                res = "LiteralInteger";
                                break;
                            case MetaDataType.Enumeration:
                                res = "InstanceValue";
                                break;
                            case MetaDataType.Real:
                                res = "LiteralReal";
                                break;
                            case MetaDataType.Boolean:
                                res = "LiteralBoolean";
                                break;
                            case MetaDataType.UnlimitedNatural:
                                res = "LiteralUnlimitedNatural";
                                break;
                            default:
                                break;
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Replaces the value item with a new, empty item of schemaId. Any existing item is deleted
        /// first, and the new item is created under MainData, post-processed by its creation
        /// service and stored under Key.
        /// </summary>
        private void AddNewItem(string schemaId)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var DataItem))
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(DataItem);
            }
            DataItem other = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id!, "", LogicalMark.Non);
            DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(other);
            MainData?.TrySetDataPropertyValue(Key, other?.Id);
            // LiteralNull has fixed content, so newValue is set to "null" and the change is
            // reported at once with that text.
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("LiteralNull"), false, false))
            {
                newValue = "null";
                PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, "null", "");
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(other);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("InstanceValue"), false, false)
             || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("LiteralBoolean"), false, false)
             || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("LiteralReal"), false, false)
             || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("LiteralInteger"), false, false)
             || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural"), false, false))
            {
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(other);
            }
            // Multiplicity owners re-read their bound properties after the new item is in place.
            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("MultiplicityElement"), false, false))
            {
                RefreshPropertyRow();
            }
        }

        /// <summary>
        /// Returns the text held by a value item, read through IDataPropertyAccess according to its
        /// kind. The result is an empty string when that service is unavailable. Body, min and max
        /// values that are Guids are resolved recursively to the referenced item's text, or to ""
        /// when no item has that id.
        /// </summary>
        private string GetValueBy(DataItem data)
        {
            string res = string.Empty;
            if (DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                string defaultValueType = data.GetDefaultValueType();
                switch (defaultValueType)
                {
                    case "InstanceValue":
                        // For references the raw id is returned, not a caption.
                        res = dataPropertyAccess.GetDataPropertyBy(data, "instance")?.Value;
                        break;
                    case "OpaqueExpression":
                        res = dataPropertyAccess.GetDataPropertyBy(data, "body")?.Value;
                        if (res.IsGuid())
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, res, out var resp))
                            {
                                res = GetValueBy(resp);
                            }
                            else
                            {
                                res = "";
                            }
                        }
                        break;
                    case "TimeExpression":
                    case "Duration":
                        res = dataPropertyAccess.GetDataPropertyBy(data, "expr")?.Value;
                        break;
                    case "DurationInterval":
                    case "Interval":
                    case "TimeInterval":
                        string min = dataPropertyAccess.GetDataPropertyBy(data, "min")?.Value;
                        string max = dataPropertyAccess.GetDataPropertyBy(data, "max")?.Value;
                        if (min.IsGuid())
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, min, out var minItem))
                            {
                                min = GetValueBy(minItem);
                            }
                            else
                            {
                                min = "";
                            }
                        }
                        if (max.IsGuid())
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, max, out var maxItem))
                            {
                                max = GetValueBy(maxItem);
                            }
                            else
                            {
                                max = "";
                            }
                        }
                        // Interval text joins min and max as "min..max". For example min "1" and
                        // max "5" give "1..5", min "0" with an empty max gives "0", and an empty
                        // min with max "5" gives "..5".
                        if (!string.IsNullOrEmpty(max))
                        {
                            max = ".." + max;
                        }
                        res = min + max;
                        break;
                    case "Expression":
                        res = dataPropertyAccess.GetDataPropertyBy(data, "symbol")?.Value;
                        break;
                    case "LiteralNull":
                        // LiteralNull always reads as the text "null", matching what AddNewItem
                        // stores in newValue.
                        res = "null";
                        break;
                    case "ElementValue":
                        res = dataPropertyAccess.GetDataPropertyBy(data, "element")?.Value;
                        break;
                    default:
                        // Literal kinds and any kind without a case read the "value" property.
                        res = dataPropertyAccess.GetDataPropertyBy(data, "value")?.Value;
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Re-reads the multiplicity, upperValue, upper, lowerValue and lower properties of
        /// MainData through the current work, with false as the last argument. The out values are
        /// discarded.
        /// </summary>
        private void RefreshPropertyRow()
        {
            List<string> propertyNames = new List<string>();
            propertyNames.Add("multiplicity");

            propertyNames.Add("upperValue");
            propertyNames.Add("upper");

            propertyNames.Add("lowerValue");
            propertyNames.Add("lower");
            foreach (string item in propertyNames)
            {
                SingleApp.Instance().CurrentWork.TryGetDataProperty(MainData, item, out var _, false);
            }
        }

        private ElementsCondition GetElementCondition(string conditionValue)
        {
            if (string.IsNullOrEmpty(conditionValue))
            {
                return null;
            }
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject(conditionValue, typeof(ElementsCondition)) as ElementsCondition;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops typed text unless IsTextAllowed passes it. For example "5" is kept, while "a" or a
        /// lone "-" contains no digit and is dropped.
        /// </summary>
        private void TextInputHandler(object sender, TextInputEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void IntegerTextBox_Pasting(object sender, RoutedEventArgs e)
        {
            string text = (sender as TextBox).Text;
            if (text != null)
            {
                if (!IsTextAllowed(text))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns false for null or empty text. Otherwise it returns true when the text contains a
        /// digit anywhere, since the pattern is not anchored, so "a1" also matches.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            var regex = new Regex("-?[0-9]\\d*");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Here true means reject: Handled is set when IsReal finds a character that does not fit
        /// the current text.
        /// </summary>
        private void TextInputHandlerReal(object sender, TextInputEventArgs e)
        {
            e.Handled = IsReal(e.Text, (sender as TextBox)?.Text);
        }

        /// <summary>
        /// Checks each character of the typed chunk against the box's text as it stood before
        /// input, without adding earlier characters of the same chunk. One rejected character
        /// rejects the whole chunk.
        /// </summary>
        private bool IsReal(string str, string text)
        {
            if (!string.IsNullOrEmpty(str))
            {
                foreach (char c in str.ToCharArray())
                {
                    if (IsReal(c, text)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true to reject the character. Characters other than digits, '.', '-' and code 8
        /// are rejected. '-' is accepted only into an empty box. '.' is rejected as the first
        /// character, after a lone "-", or when a '.' is already present. A digit after a lone "0"
        /// is rejected, so "05" cannot be typed but "0.5" can. The checks look at the whole text,
        /// not the caret position, so with "12" a '-' is rejected even at the start.
        /// </summary>
        private bool IsReal(char keyChar, string text)
        {
            // Null text counts as empty, so '-' is accepted and '.' is rejected in a box with no
            // text.
            text = text ?? string.Empty;
            if (!char.IsDigit(keyChar) && keyChar != 8 && keyChar != '.' && keyChar != '-')
                return true;
            if (keyChar == '-' && text != "") return true;
            if (keyChar == '.' && text == "") return true;
            if (keyChar == '.' && text.IndexOf('.') != -1) return true;
            if (keyChar != '.' && text == "0" && keyChar != 8)
                return true;
            if (text == "-" && keyChar == '.') return true;
            return false;
        }
    }
}
