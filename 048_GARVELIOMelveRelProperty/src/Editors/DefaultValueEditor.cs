/*
 * Edits one value-specification property of the current model element (MainData) inside a property
 * grid. It builds a four-column Grid holding an icon, a value control, a picker button and a menu
 * button. ResetDispalyStyle swaps the value control for a TextBox, ComboBox or TextBlock that fits
 * the value kind GetDefaultValueType reports. Key, focus, selection and dialog handlers feed user
 * input into Value. TrySetValue then reads newValue and either rewrites the existing value item or
 * creates a new child item of an inferred kind, linked under Key. The ">" button's menu opens,
 * locates, deletes or replaces the value item inside command transactions, and LegendItem owners
 * also keep a JSON condition and a constrainedElement list in step.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;
using GARVELIO.MelveRel.PubControl.Legend.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// Every method reaches the controls by position in grid.Children: 0 is the icon, 1 the value
    /// control, 2 the "..." button, 3 the "&gt;" button. Children are only added in
    /// InstantiatedEditor, and later code only replaces items at indices 1 and 2, so these
    /// positions stay valid for the editor's whole life.
    /// </summary>
    public class DefaultValueEditor : GridEditor
    {
        /// <summary>
        /// Root control of the editor, handed to the base class through editCtl; its column widths
        /// are changed at run time to show or collapse the icon and "..." columns.
        /// </summary>
        private Grid grid;

        /// <summary>
        /// Icon of a referenced instance or element. The field is never replaced, so its Source
        /// keeps the last image set until a new one is found.
        /// </summary>
        private Image image;
        /// <summary>
        /// The "&gt;" button that opens the value-specification context menu; it is the one child
        /// that is never swapped out.
        /// </summary>
        private Button button1;

        /// <summary>
        /// Set when Enter commits the text box, so that the LostFocus which follows does not assign
        /// Value a second time; TextBox_KeyDown and TextBox_LostFocus both reset it.
        /// </summary>
        private bool textBoxEnter = false;
        /// <summary>
        /// The constrainedElement string saved by Button_Click3 just before its dialog overwrites
        /// that property; TrySetValue passes it to LegendService as the previous element list. It
        /// stays null until that dialog is confirmed once.
        /// </summary>
        private string oldElement;

        /// <summary>
        /// Builds the fixed layout once: column 0 is 20 px for the icon, column 1 takes the
        /// remaining width, and columns 2 and 3 are 26 px each for the buttons. Columns 0 and 2
        /// start hidden and collapsed, so at first only the value box and "&gt;" show.
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            image = new Image { Width = 20 };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
            // Hiding the child alone would still reserve 20 px, so the column width is zeroed as
            // well; ResetDispalyStyle sets it back to 20 when an icon is needed.
            grid.Children[0].IsVisible = false;
            grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);

            // This first TextBox has no handlers attached; FillEditorContent replaces it through
            // ResetDispalyStyle before the user edits anything.
            TextBox textBox = new TextBox { BorderThickness = new Avalonia.Thickness(0) };

            Grid.SetColumn(textBox, 1);
            grid.Children.Add(textBox);

            // Placeholder for index 2 with no click handler; ResetDispalyStyle puts a wired button
            // in this slot when a picker or script editor is needed.
            Button button = new Button { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);
            grid.Children[2].IsVisible = false;
            grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);


            // Only this button keeps its handler for the editor's lifetime, because index 3 is
            // never replaced.
            button1 = new Button { Content = ">", Width = 26, Padding = new Avalonia.Thickness(0) };
            Grid.SetColumn(button1, 3);
            grid.Children.Add(button1);
            button1.Click += Button1_Click;

            editCtl = grid;
        }

        /// <summary>
        /// Produces the read-only text for the property row from the value item whose id is held in
        /// dataProperty.Value. Every path returns a one-element list, with empty text when that
        /// item, or the item it references, cannot be found.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem data))
            {
                // InstanceValue items are shown through the item their "instance" property points
                // to, not through their own value.
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue)))
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "instance", out DataProperty instanceProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceProp.Value, out DataItem instanceData))
                    {
                        bool isEnum = false;
                        // Whether the value is shown as an enumeration literal is decided from the
                        // owner's "type" property, not from the instance itself. If MainData's
                        // type is an Enumeration, only the literal's Value is shown as plain text,
                        // with no icon or path.
                        if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty typeProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProp.Value, out DataItem typeData))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(typeData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Enumeration)))
                            {
                                isEnum = true;
                            }
                        }

                        if (isEnum)
                        {
                            return new List<DisplayModel>() { new DisplayModel() { Text = instanceData.Value } };
                        }
                        // A non-enum instance shows its schema icon, its caption with path, and
                        // its id in DataId, so the row can refer to the model element.
                        return new List<DisplayModel>() { new DisplayModel() { Icon = instanceData.SchemaId, Text = CommonMethod.GetNodeCaptionAndPath(instanceData.Id), DataId = instanceData.Id } };
                    }
                    // The value item exists but its "instance" reference is empty or does not
                    // resolve, so the row is blank.
                    return new List<DisplayModel>() { new DisplayModel() { Text = "" } };
                }

                // ElementValue items follow the same pattern through their "element" reference,
                // with no enumeration case.
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.ElementValue)))
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "element", out DataProperty elementProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, elementProp.Value, out DataItem instanceData))
                    {
                        return new List<DisplayModel>() { new DisplayModel() { Icon = instanceData.SchemaId, Text = CommonMethod.GetNodeCaptionAndPath(instanceData.Id), DataId = instanceData.Id } };
                    }
                    return new List<DisplayModel>() { new DisplayModel() { Text = "" } };
                }
                //后台做特殊处理，其他地方值为guid
                if (_schemaProperty.Name == "specification" && CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                {
                    // For a LegendItem's "specification", an OpaqueExpression keeps a JSON
                    // condition in "body"; GetConditionName turns it into a comma-separated list
                    // of names. Any other kind drops to the same general text as below.
                    if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression)))
                    {
                        if (ExtendMethodService.TryGetDataProperty(data, "body", out DataProperty exprProp))
                        {
                            string condition = GetConditionName(exprProp.Value);
                            return new List<DisplayModel>() { new DisplayModel() { Text = condition } };
                        }
                        return new List<DisplayModel>() { new DisplayModel() { Text = "" } };
                    }
                    return new List<DisplayModel>() { new DisplayModel() { Text = ExtendMethodService.GetValueOfDefaultValue(data) } };
                }
                // Every other kind is shown through GetValueOfDefaultValue, which reads the item's
                // literal or expression text.
                return new List<DisplayModel>() { new DisplayModel() { Text = ExtendMethodService.GetValueOfDefaultValue(data) } };
            }

            return new List<DisplayModel>() { new DisplayModel() { Text = "" } };
        }

        /// <summary>
        /// Rebuilds the value control with ResetDispalyStyle first and only then writes into
        /// grid.Children[1]. The order matters because the type tests below pick the control the
        /// reset just created. When the control found there is not the type a branch expects,
        /// nothing is written.
        /// </summary>
        public override void FillEditorContent(object val)
        {
            ResetDispalyStyle();
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem data))
            {
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue)))
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "instance", out DataProperty instanceProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceProp.Value, out DataItem instanceData))
                    {
                        bool isEnum = false;
                        if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty typeProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProp.Value, out DataItem typeData))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(typeData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Enumeration)))
                            {
                                isEnum = true;
                            }
                        }

                        if (isEnum)
                        {
                            // Selects the combo entry whose Value equals the literal's id. Entries
                            // hold ids in Value, as ComboBox_SelectionChanged1 shows, and if none
                            // matches the selection is left unchanged.
                            if (grid.Children[1] is ComboBox cbo)
                            {
                                foreach (var item in cbo.Items)
                                {
                                    if (item is CboItemEntity combItem && combItem.Value.ToString() == instanceData.Id)
                                    {
                                        cbo.SelectedItem = combItem;
                                    }
                                }
                            }
                            return;
                        }
                        // The icon is updated only when the provider returns an image; otherwise
                        // the Image keeps whatever Source it had before.
                        var image1 = ImageProvider.Instance().GetImageBySchemaId(instanceData.SchemaId, instanceData.Id);
                        if (image1 != null)
                        {
                            image.Source = image1;
                        }
                        // For a non-enum InstanceValue, ResetDispalyStyle puts a TextBlock at
                        // index 1, so the caption is written there.
                        if (grid.Children[1] is TextBlock txt)
                        {
                            txt.Text = CommonMethod.GetNodeCaptionAndPath(instanceData.Id);
                        }
                        return;
                    }
                    // A dangling "instance" reference clears the caption instead of leaving the
                    // previous text.
                    if (grid.Children[1] is TextBlock txt1)
                    {
                        txt1.Text = "";
                    }
                    return;
                }

                // ElementValue mirrors the InstanceValue branch, using "element" and a TextBlock,
                // with no enumeration case.
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.ElementValue)))
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "element", out DataProperty elementProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, elementProp.Value, out DataItem elementData))
                    {
                        var image1 = ImageProvider.Instance().GetImageBySchemaId(elementData.SchemaId, elementData.Id);
                        if (image1 != null)
                        {
                            image.Source = image1;
                        }
                        if (grid.Children[1] is TextBlock txt)
                        {
                            txt.Text = CommonMethod.GetNodeCaptionAndPath(elementData.Id);
                        }
                        return;
                    }
                    if (grid.Children[1] is TextBlock txt1)
                    {
                        txt1.Text = "";
                    }
                    return;
                }
                //后台做特殊处理，其他地方值为guid
                if (_schemaProperty.Name == "specification" && CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                {
                    // Only a LegendItem "specification" that holds an OpaqueExpression takes this
                    // path; its JSON body is shown as condition names in the multi-line TextBox
                    // built for this case.
                    if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression)))
                    {
                        string condition = string.Empty;
                        if (ExtendMethodService.TryGetDataProperty(data, "body", out DataProperty exprProp))
                        {
                            condition = GetConditionName(exprProp.Value);
                        }

                        // If the body is missing, the condition stays empty and the TextBox is
                        // cleared.
                        if (grid.Children[1] is TextBox text)
                        {
                            text.Text = condition;
                        }
                        return;
                    }
                }

                // Boolean and enum-like kinds get a ComboBox; the stored value string is matched
                // through SelectedValue, and the method stops there.
                if (grid.Children[1] is ComboBox cbo1)
                {
                    cbo1.SelectedValue = ExtendMethodService.GetValueOfDefaultValue(data);
                    return;
                }
                // Plain text kinds: the stored text is written and, if the box can take input, it
                // receives focus with the caret placed at the end.
                Control controlObj = grid.Children[1];
                if (controlObj is TextBox txt2)
                {
                    txt2.Text = ExtendMethodService.GetValueOfDefaultValue(data);
                    if (txt2.IsVisible && txt2.IsEnabled)
                    {
                        // Focusing is posted to the UI dispatcher so it runs after the control
                        // swap made by ResetDispalyStyle has been processed.
                        Dispatcher.UIThread.Post(() =>
                        {
                            txt2.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
                            // The caret goes to the end with nothing selected: for text "12",
                            // SelectionStart and SelectionEnd are both 2.
                            txt2.SelectionStart = txt2.Text?.Length ?? 0;
                            txt2.SelectionEnd = txt2.SelectionStart;
                        }, DispatcherPriority.Input);
                    }
                }
            }
        }

        /// <summary>
        /// Commits newValue to the model in one of three ways: rewrite an existing value item,
        /// create a new item when none exists and the text is not empty, or clear the item when
        /// newValue is null. It returns false on every path, including after a change.
        /// </summary>
        public override bool TrySetValue()
        {
            var datasp = this.dataProperty;
            if (newValue != null)
            {
                string value = newValue.ToString();
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, datasp.Value, out DataItem data))
                {
                    // The comparison uses the raw stored value from GetValueBy (an id, body or
                    // literal), not the display text; an equal value skips the write and the tree
                    // refresh.
                    string oldValue = GetValueBy(data);
                    if (oldValue == value)
                    {
                        return false;
                    }
                    // The new value is written into the existing item, and then its tree node is
                    // refreshed.
                    CommonMethodClass.TrySetValueSpecificationValue(data, value);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);

                    // LegendItem owners notify LegendService with the new and old condition, the
                    // current constrainedElement, and the oldElement list that Button_Click3
                    // captured.
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                    {
                        string constrainedElement = string.Empty;
                        if (ExtendMethodService.TryGetDataProperty(MainData, "constrainedElement", out DataProperty constDataProp))
                        {
                            constrainedElement = constDataProp.Value;
                        }
                        LegendService.Instance().LegendItemElementsByCondition(MainData, value, oldValue, constrainedElement, oldElement);
                    }
                }
                else
                {
                    // With no value item and empty text, nothing is created.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Interval owners do not get a value item here;
                        // CommonMethodClass.TimeEvent receives the owner, the property name and
                        // the text.
                        if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Interval)))
                        {
                            CommonMethodClass.TimeEvent(MainData, _schemaProperty.Name, value);
                        }
                        else
                        {
                            // LiteralString is the default kind unless one of the rules below
                            // picks another.
                            var dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralString);

                            // For "defaultValue", the owner's declared type decides the kind: for
                            // example, a type that maps to Integer creates a LiteralInteger even
                            // if the text is "abc".
                            if (_schemaProperty.Name == "defaultValue")
                            {
                                //获取值类型
                                var hasFindType = false;
                                if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty typeProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProp.Value, out DataItem typeData))
                                {
                                    switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeData.Id))
                                    {
                                        case MetaDataType.Integer:
                                            hasFindType = true;
                                            dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralInteger);
                                            break;
                                        case MetaDataType.Real:
                                            hasFindType = true;
                                            dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralReal);
                                            break;
                                        case MetaDataType.Bool:
                                            hasFindType = true;
                                            dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralBoolean);
                                            break;
                                        case MetaDataType.UnlimitedNatural:
                                            hasFindType = true;
                                            dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural);
                                            break;
                                        case MetaDataType.Object:
                                            hasFindType = true;
                                            dataType = CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue);
                                            break;
                                    }
                                }

                                // When the type did not map, the kind is guessed from the text in
                                // this order: guid gives InstanceValue, int gives LiteralInteger,
                                // double gives LiteralReal, bool gives LiteralBoolean, otherwise
                                // LiteralString. So "3" becomes an integer, "3.5" a real and
                                // "true" a boolean.
                                if (!hasFindType)
                                {
                                    if (GeneralExtensionClass.IsGuid(value.ToString()))
                                    {
                                        dataType = CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue);
                                    }
                                    else if (int.TryParse(value.ToString(), out int zhengshu))
                                    {
                                        dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralInteger);
                                    }
                                    else if (double.TryParse(value.ToString(), out double shishu))
                                    {
                                        dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralReal);
                                    }
                                    else if (bool.TryParse(value, out bool boolean))
                                    {
                                        dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralBoolean);
                                    }
                                }
                            }
                            else if (_schemaProperty.Name == "when")
                            {
                                // The "when" property always gets a TimeExpression, whatever the
                                // text.
                                dataType = CustomizationExtend.ToSchemaId(MetaClassConst.TimeExpression);
                            }
                            else if (_schemaProperty.Name == "expr")
                            {
                                // The "expr" property always stores the text as a LiteralString.
                                dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralString);
                            }
                            else if (GeneralExtensionClass.IsGuid(value.ToString()))
                            {
                                // For other properties only guids and booleans are recognised; any
                                // other text, even "5", becomes an OpaqueExpression with the text
                                // as its body.
                                dataType = CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue);
                            }
                            else if (bool.TryParse(value, out bool boolean))
                            {
                                dataType = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralBoolean);
                            }
                            else
                            {
                                dataType = CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression);
                            }

                            //根据属性类型
                            var newProp = DataCreationService.GetService<INonRelationalDataCreation>(dataType).CreateNew(MainData.Id, "");

                            // The new item's id is linked into the owner's Key property before the
                            // item's own value is filled in.
                            MainData?.TrySetDataPropertyValue(Key, newProp?.Id);

                            // The field that receives the text depends on the created kind: "body"
                            // for expressions, "instance" for instance references, the shared
                            // setter for time expressions, and "value" for literals.
                            if (CustomizationExtend.IsGeneralizationFrom(newProp.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression)))
                            {
                                newProp.TrySetDataPropertyValue("body", value);
                            }
                            else if (CustomizationExtend.IsGeneralizationFrom(newProp.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue)))
                            {
                                newProp.TrySetDataPropertyValue("instance", value);
                            }
                            else if (CustomizationExtend.IsGeneralizationFrom(newProp.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.TimeExpression)))
                            {
                                CommonMethodClass.TrySetValueSpecificationValue(newProp, value);
                            }
                            else
                            {
                                newProp.TrySetDataPropertyValue("value", value);
                            }
                            //特殊类型的LegendItem
                            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                            {
                                // A new item has no previous condition, so the legend service gets
                                // "" as the old value.
                                string constrainedElement = string.Empty;
                                if (ExtendMethodService.TryGetDataProperty(MainData, "constrainedElement", out DataProperty constDataProp))
                                {
                                    constrainedElement = constDataProp.Value;
                                }
                                LegendService.Instance().LegendItemElementsByCondition(MainData, value, "", constrainedElement, oldElement);
                            }
                            // The tree node is refreshed only after the new item's value has been
                            // set, so it shows the final text.
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(newProp);
                        }
                    }
                }

                // This runs after both the update and the create path, though not after the early
                // return for an unchanged value.
                if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.MultiplicityElement)))
                {
                    RefreshPropertyRow();
                }
            }
            else
            {
                // A null newValue means the value is being cleared.
                string value = string.Empty;
                //清楚原有值
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, datasp.Value, out DataItem data))
                {
                    // Integer, real and unlimited-natural literals are removed from the tree
                    // entirely. Other kinds keep their item and have an empty value written into
                    // it.
                    if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralInteger))
                        || CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralReal))
                        || CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural)))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
                    }
                    else
                    {
                        // The old value is read before it is overwritten so the legend service can
                        // be given both values.
                        string oldValue = GetValueBy(data);
                        CommonMethodClass.TrySetValueSpecificationValue(data, value);
                        if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                        {
                            string constrainedElement = string.Empty;
                            if (ExtendMethodService.TryGetDataProperty(MainData, "constrainedElement", out DataProperty constDataProp))
                            {
                                constrainedElement = constDataProp.Value;
                            }
                            LegendService.Instance().LegendItemElementsByCondition(MainData, value, oldValue, constrainedElement, oldElement);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Enter commits the box's text at once and sets textBoxEnter. Any key other than Tab
        /// clears the flag, so a Tab right after Enter keeps it and the LostFocus that Tab causes
        /// is skipped. For example, typing "5", then Enter, then Tab assigns Value only once.
        /// </summary>
        private void TextBox_KeyDown(object sender, Avalonia.Input.KeyEventArgs e)
        {
            if (e.Key == Avalonia.Input.Key.Enter)
            {
                textBoxEnter = true;
                Value = (sender as TextBox).Text;
            }
            else if (e.Key != Avalonia.Input.Key.Tab)
            {
                textBoxEnter = false;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The flag is consumed by the first LostFocus after Enter; typing after Enter clears
            // it, so the newer text is committed.
            if(textBoxEnter)
            {
                textBoxEnter= false;
                return;
            }
            // Without a preceding Enter, leaving the box commits its current text.
            Value = (sender as TextBox).Text;
        }

        /// <summary>
        /// Commits on every text change instead of waiting for Enter or focus loss.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Value = (sender as TextBox).Text;
        }

        /// <summary>
        /// Builds a new ContextMenu on each click. When the value item resolves, it gets "open
        /// properties" and "locate" entries. A submenu holds a delete entry, a separator and one
        /// create entry per allowed type. The submenu is added even when it ends up with no
        /// entries.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu context = new ContextMenu();
            MenuItem parentMenu = new MenuItem { Header = "值规约" };
            // Open, locate and delete are offered only when dataProperty.Value resolves to an
            // existing item; each command captures that item as it is at click time.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem valueDataItem))
            {
                MenuItem openItem = new MenuItem { Header = "打开属性" };
                openItem.Command = ReactiveCommand.Create(() =>
                {

                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(valueDataItem);
                });
                context.Items.Add(openItem);
                // The icon bitmap is loaded from a relative file path every time the menu is
                // built.
                MenuItem positionItem = new MenuItem { Header = "在全部模型中定位", Icon = new Image { Source = new Bitmap("Images/Assets/结构模型.png") } };
                positionItem.Command = ReactiveCommand.Create(() =>
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(valueDataItem.Id, "Central");
                });
                context.Items.Add(positionItem);
                // The delete entry's header is the item's type caption from the customization data
                // when one is found, otherwise the item's own Value.
                string itemName = valueDataItem.Value;
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, valueDataItem.SchemaId, out CustomizationItem currentCus))
                {
                    itemName = currentCus.Caption;
                }

                MenuItem nullItem = new MenuItem { Header = itemName, Icon = new Image { Source = new Bitmap("Images/Assets/删除.png") } };
                // Delete runs as one transaction in a set order: remove the node, unlink Key, null
                // Value, rebuild the controls, refresh the owner's node, then refresh the
                // multiplicity rows if the owner is a MultiplicityElement.
                nullItem.Command = ReactiveCommand.Create(() =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("默认值删除");
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(valueDataItem);
                    MainData?.TrySetDataPropertyValue(Key, null);
                    Value = null;

                    ResetDispalyStyle();

                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);

                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.MultiplicityElement)))
                    {
                        RefreshPropertyRow();
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                });
                // Interval owners get neither the delete entry nor any create entries, so their
                // menu only opens or locates the existing item.
                if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Interval)))
                {
                    parentMenu.Items.Add(nullItem);
                    parentMenu.Items.Add(new Separator());
                }
                    
            }
            if (DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess))
            {
                // The types offered for creation come from the customization service, based on the
                // control's DataSourceType.
                var allowCreateTypeBy = customizationAccess.GetAllowCreateTypeBy(SchemaProperty.Control.DataSourceType);
                foreach (var item in allowCreateTypeBy)
                {
                    MenuItem newItem = new() { Header = item.Caption, Icon = ImageProvider.Instance().GetImageBy(item.Id) };
                    // Each command captures its own loop item, so every menu entry creates the
                    // type it shows.
                    newItem.Command = ReactiveCommand.Create(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("添加默认值");
                        //处理LegendItem 特殊行为

                        if (_schemaProperty.Name == "specification" && CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
                        {
                            // For a LegendItem "specification", a non-empty specificElements list
                            // is cleared, and the old list is passed to the legend service before
                            // the new value item is created.
                            if (ExtendMethodService.TryGetDataProperty(MainData, "specificElements", out DataProperty elementsProp))
                            {
                                var oldElements = elementsProp.Value;
                                if (!string.IsNullOrEmpty(elementsProp.Value))
                                {
                                    ExtendMethodService.TrySetDataPropertyValueBy(MainData, elementsProp.SchemaId, "");
                                    LegendService.Instance().LegendItemSpecificElements(MainData, "", oldElements);
                                }
                            }
                        }
                        // AddNewItem replaces the current value item; ResetDispalyStyle then
                        // builds the control for the new kind, all within the same transaction.
                        AddNewItem(item.Id);
                        ResetDispalyStyle();
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    });
                    if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Interval)))
                    {
                        parentMenu.Items.Add(newItem);
                    }
                }

            }
            context.Items.Add(parentMenu);
            // The menu opens anchored to the clicked ">" button.
            context.Open(sender as Button);

        }

        /// <summary>
        /// Opens a single-selection tree dialog and assigns the chosen id to Value; cancelling
        /// returns null and leaves Value untouched. For "owner", the current owner and the element
        /// itself are excluded and the element is clipped. The filter is the element's possible
        /// owner schemas plus the current owner's schema, or Package and Class for diagrams.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            GARVELIO.MelveRel.PubControl.ViewModels.SingleSelectionViewModel viewModel = new();
            viewModel.IncludeUnspecified = false;
            if (name == "owner")
            {
                viewModel.ExceptDatas = new List<string>() { MainData.OwnerId, MainData.Id };
                viewModel.ClipDatas = new List<string>() { MainData.Id };
                viewModel.IncludeUnspecified = false;
                List<string> existOwners = null;
                if (CustomizationExtend.TryGetPossibleOwners(SingleApp.Instance().CurrentWork, MainData.SchemaId, out existOwners))
                {
                    viewModel.FilterSchemaIds = existOwners;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.OwnerId, out DataItem owner))
                    {
                        // The current owner's schema is appended to the possible-owner list, so
                        // the existing owner's kind stays selectable.
                        viewModel.FilterSchemaIds.Add(owner.SchemaId);
                    }
                }
                else if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Diagram)))
                {
                    viewModel.FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId(MetaClassConst.Package), CustomizationExtend.ToSchemaId(MetaClassConst.Class) };
                }
            }
            else
            {
                // Otherwise DataSourceType may hold several guids, which become the filter list;
                // any other string is used as a single schema filter.
                if (GeneralExtensionClass.IsGuids(SchemaProperty.Control.DataSourceType, out List<string> ids))
                {
                    viewModel.FilterSchemaIds = ids;
                }
                else
                {
                    viewModel.FilterSchemaIds = new List<string>() { SchemaProperty.Control.DataSourceType };
                }
            }

            viewModel.MainData = MainData;
            viewModel.PropertyKey = name;

            ProjectTreeSingleSelectionView ctrlView1 = new(viewModel);
            ctrlView1.Title = "选择" + SchemaProperty.NameAs;
            Window mainWindow = null;
            // The main window becomes the dialog's owner; outside a classic desktop lifetime it
            // stays null.
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                mainWindow = desktop.MainWindow;
            }
            var result = await ctrlView1.ShowDialog<string>(mainWindow);
            if (result != null)
            {
                Value = result;
            }
        }

        /// <summary>
        /// Picker for ElementValue, wired by ResetDispalyStyle: any item under the "Element" schema
        /// can be chosen, and its id becomes Value.
        /// </summary>
        private async void Button_Click1(object sender, RoutedEventArgs e)
        {
            ProjectTreeSingleSelectionView selectionView = new(new SingleSelectionViewModel()
            {
                IncludeUnspecified = false,
                FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Element") },
                MainData = MainData,
                PropertyKey = name
            });
            selectionView.Title = "选择元素";
            Window mainWindow = null;
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                mainWindow = desktop.MainWindow;
            }
            var result = await selectionView.ShowDialog<string>(mainWindow);
            if (result != null)
            {
                Value = result;
            }
        }

        /// <summary>
        /// Picker for a non-enum InstanceValue: the choice is limited to "InstanceSpecification"
        /// items, and the chosen id becomes Value.
        /// </summary>
        private async void Button_Click2(object sender, RoutedEventArgs e)
        {
            ProjectTreeSingleSelectionView selectionView = new(new SingleSelectionViewModel()
            {
                IncludeUnspecified = false,
                FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("InstanceSpecification") },
                MainData = MainData,
                PropertyKey = name
            });
            selectionView.Title = "选择元素";
            Window mainWindow = null;
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                mainWindow = desktop.MainWindow;
            }
            var result = await selectionView.ShowDialog<string>(mainWindow);
            if (result != null)
            {
                Value = result;
            }
        }

        /// <summary>
        /// Command of the "..." button for "specification". LegendItem owners get a condition
        /// dialog that edits a unionExpressionSpecification, whose JSON becomes Value, and a list
        /// of element type ids. Every other owner gets the script editor, whose text becomes Value
        /// while its language is stored on the value item.
        /// </summary>
        private async Task Button_Click3()
        {
            Window mainWindow = null;
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                mainWindow = desktop.MainWindow;
            }

            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LegendItem)))
            {
                //特殊类型的LegendItem
                if (ExtendMethodService.TryGetDataProperty(MainData, "specificElements", out DataProperty elementsProp))
                {
                    var oldElements = elementsProp.Value;
                    if (!string.IsNullOrEmpty(elementsProp.Value))
                    {
                        ExtendMethodService.TrySetDataPropertyValueBy(MainData, elementsProp.SchemaId, "");
                        LegendService.Instance().LegendItemSpecificElements(MainData, "", oldElements);
                    }
                }
                unionExpressionSpecification unionObj = null;
                List<string> constrainTypeIds = new List<string>();
                // Value may hold the id of an OpaqueExpression, whose "body" has the JSON, or the
                // JSON text itself. An id that resolves to another kind leaves unionObj null.
                // Element types are loaded only when Value is not empty.
                if (!string.IsNullOrEmpty(Value?.ToString()))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Value.ToString(), out DataItem opaqueDataItem))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(opaqueDataItem.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression)))
                        {
                            if (ExtendMethodService.TryGetDataProperty(opaqueDataItem, "body", out DataProperty exprProp))
                            {
                                unionObj = GetUnionExpressionSpecification(exprProp.Value);
                            }
                        }
                    }
                    else
                    {
                        unionObj = GetUnionExpressionSpecification(Value?.ToString());
                    }
                    if (ExtendMethodService.TryGetDataProperty(MainData, "constrainedElement", out DataProperty elementsDataprop))
                    {
                        if (!string.IsNullOrEmpty(elementsDataprop.Value))
                        {
                            // constrainedElement is a ";"-separated id list; for example "a;b"
                            // gives ["a", "b"].
                            constrainTypeIds = GeneralExtensionClass.ToListBySplit(elementsDataprop.Value, ";").ToList();
                        }
                    }
                }
                ElementsByConditionView elementsByConditionView = new ElementsByConditionView();
                var elementsByConditionViewModel = new ElementsByConditionViewModel();
                elementsByConditionView.DataContext = elementsByConditionViewModel;
                elementsByConditionViewModel.UnionExpressionSpecificationData = unionObj;
                elementsByConditionViewModel.ElementTypeIds = constrainTypeIds;
                // The selection handler is attached before InitData runs, so any default selection
                // raised while initialising reaches the view.
                elementsByConditionViewModel.SetDefaultSelectNodeEntityHandle += elementsByConditionView.SetTreeModelSelectedNode;
                elementsByConditionViewModel.InitData();
                //弹窗显示
                var result = await elementsByConditionView.ShowDialog<DialogResult>(mainWindow);
                // On OK, the previous constrainedElement is saved into oldElement before it is
                // overwritten, so TrySetValue can report both lists. The spec is then serialized,
                // with "" when it is null, the types are joined by ";", and the JSON becomes
                // Value.
                if (result == DialogResult.OK)
                {
                    if (ExtendMethodService.TryGetDataProperty(MainData, "constrainedElement", out DataProperty constrainedElementProp))
                    {
                        oldElement = constrainedElementProp.Value;
                    }
                    string resultValue = string.Empty;
                    //选中项列表
                    if (elementsByConditionViewModel.UnionExpressionSpecificationData != null)
                    {
                        resultValue = Newtonsoft.Json.JsonConvert.SerializeObject(elementsByConditionViewModel.UnionExpressionSpecificationData);
                    }
                    MainData.TrySetDataPropertyValue("constrainedElement", string.Join(";", elementsByConditionViewModel.ElementTypeIds));
                    Value = resultValue;
                }
            }
            else
            {
                // Script editor path: when the current value is an OpaqueExpression, its body and
                // language prefill the editor.
                ScriptEditViewModel scriptViewModel = new ScriptEditViewModel();
                scriptViewModel.MainData = MainData;
                ScriptEditView scriptEditView = new ScriptEditView(scriptViewModel);
                if (_schemaProperty.Name == "specification" && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem currentDataItem))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(currentDataItem.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.OpaqueExpression)))
                    {
                        if (ExtendMethodService.TryGetDataProperty(currentDataItem, "body", out DataProperty bodyProp))
                        {
                            scriptViewModel.Script = bodyProp.Value;
                        }
                        if (ExtendMethodService.TryGetDataProperty(currentDataItem, "language", out DataProperty languageProp))
                        {
                            scriptViewModel.Language = languageProp.Value;
                        }
                    }
                }
                var listResult = await scriptEditView.ShowDialog<String>(mainWindow);
                if (listResult != null)
                {
                    // The result is split at the first colon only when that colon is past position
                    // 0. "abc:x=1" gives language "abc" and value "x=1"; "x=1" and ":x" keep the
                    // whole string, with language "SESL".
                    string languageStr = listResult.IndexOf(":") > 0 ? listResult.Substring(0, listResult.IndexOf(":")) : "SESL";
                    string resultStr = listResult.IndexOf(":") > 0 ? listResult.Substring(listResult.IndexOf(":") + 1) : listResult;
                    Value = resultStr;
                    // The language is stored only if a value item already exists at this moment;
                    // one created later by TrySetValue does not get it.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem data))
                    {
                        ExtendMethodService.TrySetDataPropertyValue(data, "language", languageStr);
                    }
                }
            }
        }

        /// <summary>
        /// Handler of the True/False combos: the selected string "True" or "False" becomes Value.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cbo1)
            {
                var curValue = cbo1.SelectedItem;
                Value = curValue.ToString();
            }
        }

        /// <summary>
        /// Handler of enumeration combos: Value receives the entry's Value, which holds the
        /// literal's id, or "" for the leading unspecified entry.
        /// </summary>
        private void ComboBox_SelectionChanged1(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cbo1)
            {
                if (cbo1.SelectedItem is CboItemEntity aa)
                {
                    Value = aa.Value;
                }
            }
        }

        /// <summary>
        /// Resets the row: collapses the icon and "..." columns, installs a default TextBox with
        /// Enter and LostFocus handling, then lets the value kind replace index 1, and for pickers
        /// index 2. Kinds the switch does not list, such as LiteralString, keep the default box.
        /// </summary>
        private void ResetDispalyStyle()
        {
            grid.Children[0].IsVisible = false;
            grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            grid.Children[2].IsVisible = false;
            grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
            TextBox textBox1 = new TextBox();
            Grid.SetColumn(textBox1, 1);
            grid.Children[1] = textBox1;
            textBox1.KeyDown += TextBox_KeyDown;
            textBox1.LostFocus += TextBox_LostFocus;

            var defaultValueType = GetDefaultValueType();
            switch (defaultValueType)
            {
                // Integer and unlimited-natural boxes filter each typed chunk through
                // IsTextAllowed before it reaches the text.
                case MetaClassConst.LiteralInteger:
                case MetaClassConst.LiteralUnlimitedNatural:
                    TextBox txt = new TextBox();
                    Grid.SetColumn(txt, 1);
                    grid.Children[1] = txt;
                    // Tunnel routing runs the filter before the TextBox inserts the input; marking
                    // the event handled drops the characters.
                    txt.AddHandler(InputElement.TextInputEvent, TextInputHandler, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
                    txt.KeyDown += TextBox_KeyDown;
                    txt.LostFocus += TextBox_LostFocus;

                    break;
                // Real boxes use TextInputHandlerReal, which judges each character against the
                // current text.
                case MetaClassConst.LiteralReal:
                    TextBox txt2 = new TextBox();
                    Grid.SetColumn(txt2, 1);
                    grid.Children[1] = txt2;
                    txt2.AddHandler(InputElement.TextInputEvent, TextInputHandlerReal, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
                    txt2.KeyDown += TextBox_KeyDown;
                    txt2.LostFocus += TextBox_LostFocus;

                    break;
                // Booleans use a fixed True/False ComboBox; committing happens on selection, with
                // no key or focus handlers.
                case MetaClassConst.LiteralBoolean:

                    ComboBox boolCombo = new ComboBox() { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
                    boolCombo.Items.Add("True");
                    boolCombo.Items.Add("False");
                    Grid.SetColumn(boolCombo, 1);
                    grid.Children[1] = boolCombo;
                    boolCombo.SelectionChanged += ComboBox_SelectionChanged;

                    break;
                // LiteralNull needs no input, so the box is read-only and has no handlers.
                case MetaClassConst.LiteralNull:
                    TextBox txt1 = new TextBox() { IsReadOnly = true };
                    Grid.SetColumn(txt1, 1);
                    grid.Children[1] = txt1;
                    break;
                // An OpaqueExpression is edited specially only for "specification": a multi-line
                // box plus a "..." button that runs Button_Click3. Other properties keep the
                // default single-line box.
                case MetaClassConst.OpaqueExpression:
                    if (_schemaProperty.Name == "specification")
                    {
                        TextBox txt3 = new TextBox() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top, AcceptsReturn = true, AcceptsTab = true, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
                        Grid.SetColumn(txt3, 1);
                        txt3.LostFocus += TextBox_LostFocus;
                        grid.Children[1] = txt3;

                        Button button = new Button { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
                        Grid.SetColumn(button, 2);
                        grid.Children[2].IsVisible = true;
                        grid.Children[2] = button;
                        // Column 2 gets its 26 px width back so the new button is visible; the
                        // earlier code collapsed it to 0.
                        grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                        button.Command = ReactiveCommand.Create(Button_Click3);
                    }
                    break;
                case MetaClassConst.InstanceValue:
                    // An InstanceValue whose owner type is an Enumeration with at least one
                    // literal becomes a ComboBox of literals. Otherwise it becomes an icon, a
                    // wrapping caption and a "..." instance picker.
                    bool isEnumerationObj = false;
                    if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty constrainedElementProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, constrainedElementProp.Value, out DataItem defineDataItem) && CustomizationExtend.IsGeneralizationFrom(defineDataItem.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Enumeration)) && DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                    {
                        var dataAll1 = dataItemAccess.GetAllDataItemsByGeneralSchemaId(defineDataItem.Id, CustomizationExtend.ToSchemaId(MetaClassConst.EnumerationLiteral));
                        // An Enumeration with zero literals falls through to the picker layout
                        // below.
                        if (dataAll1.Count > 0)
                        {
                            isEnumerationObj = true;
                            List<CboItemEntity> list = new List<CboItemEntity>();
                            dataAll1.ForEach(o => { list.Add(new CboItemEntity(o.Value, o.Id)); });
                            ComboBox cbo1 = new ComboBox() { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
                            foreach (var item in list)
                            {
                                cbo1.Items.Add(item);
                            }
                            Grid.SetColumn(cbo1, 1);
                            grid.Children[1] = cbo1;
                            cbo1.SelectionChanged += ComboBox_SelectionChanged1;
                        }
                    }

                    //需要控制值
                    if (isEnumerationObj)
                    {
                        break;
                    }
                    grid.Children[0].IsVisible = true;
                    grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                    TextBlock instanceText = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
                    Grid.SetColumn(instanceText, 1);
                    grid.Children[1] = instanceText;

                    Button objButton = new Button { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
                    Grid.SetColumn(objButton, 2);
                    grid.Children[2].IsVisible = true;
                    grid.Children[2] = objButton;
                    grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                    objButton.Click += Button_Click2;
                    break;
                // ElementValue always uses the icon, caption and element picker layout, with no
                // text entry.
                case MetaClassConst.ElementValue:
                    {
                        grid.Children[0].IsVisible = true;
                        grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                        TextBlock elementText = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                        Grid.SetColumn(elementText, 1);
                        grid.Children[1] = elementText;

                        Button elementButton = new Button { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
                        Grid.SetColumn(elementButton, 2);
                        grid.Children[2].IsVisible = true;
                        grid.Children[2] = elementButton;
                        grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                        elementButton.Click += Button_Click1;
                        break;
                    }
                // "" means either no value item and no mapped type, or a kind GetDefaultValueType
                // left empty. "specification" gets a wrapping box with the script button.
                // Otherwise an Enumeration type gets a combo led by an unspecified entry, a Bool
                // type gets True/False, and other types keep the default box.
                case "":
                    if (_schemaProperty.Name == "specification")
                    {
                        TextBox txt3 = new TextBox() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
                        Grid.SetColumn(txt3, 1);
                        grid.Children[1] = txt3;

                        Button button = new Button { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
                        Grid.SetColumn(button, 2);
                        grid.Children[2].IsVisible = true;
                        grid.Children[2] = button;
                        grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                        button.Command = ReactiveCommand.Create(Button_Click3);
                    }
                    else
                    {
                        if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty typeProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProp.Value, out DataItem typeData))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(typeData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.Enumeration)))
                            {
                                List<CboItemEntity> list = new List<CboItemEntity>();
                                list.Add(new CboItemEntity("未指明", ""));
                                if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                                {
                                    var dataAll1 = itemAccess.GetAllDataItemsByGeneralSchemaId(typeData.Id, CustomizationExtend.ToSchemaId(MetaClassConst.EnumerationLiteral));

                                    dataAll1.ForEach(o => { list.Add(new CboItemEntity(o.Value, o.Id)); });
                                }
                                ComboBox cbo = new ComboBox() { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
                                foreach (var item in list)
                                {
                                    cbo.Items.Add(item);
                                }
                                Grid.SetColumn(cbo, 1);
                                grid.Children[1] = cbo;
                                cbo.SelectionChanged += ComboBox_SelectionChanged1;
                            }
                            else if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeData.Id) == MetaDataType.Bool)
                            {
                                ComboBox cbo = new ComboBox() { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
                                cbo.Items.Add("True");
                                cbo.Items.Add("False");
                                Grid.SetColumn(cbo, 1);
                                grid.Children[1] = cbo;
                                cbo.SelectionChanged += ComboBox_SelectionChanged;
                            }
                        }
                    }

                    break;
            }

            // Focus is posted at Render priority so it runs after the control swaps above have
            // been processed.
            Dispatcher.UIThread.Post(() =>
            {
                textBox1.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
                textBox1.SelectionStart = textBox1.Text?.Length ?? 0;
                textBox1.SelectionEnd = textBox1.SelectionStart;
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// 获取默认值类型
        /// </summary>
        /// <returns></returns>
        private string GetDefaultValueType()
        {
            // An existing value item reports its own kind. Without one, only "defaultValue" infers
            // a kind from the owner's type, using the same mapping as TrySetValue; for example, a
            // Real type with no value yet gives LiteralReal, and so a real-filtered box.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem data))
            {
                return ExtendMethodService.GetDefaultValueType(data);
            }
            string type = string.Empty;
            //子节点类型 
            if (_schemaProperty.Name == "defaultValue")
            {
                //获取值类型
                if (ExtendMethodService.TryGetDataProperty(MainData, "type", out DataProperty typeProp) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProp.Value, out DataItem typeData))
                {
                    switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeData.Id))
                    {
                        case MetaDataType.Integer:
                            type = MetaClassConst.LiteralInteger;
                            break;
                        case MetaDataType.Real:
                            type = MetaClassConst.LiteralReal;
                            break;
                        case MetaDataType.Bool:
                            type = MetaClassConst.LiteralBoolean;
                            break;
                        case MetaDataType.UnlimitedNatural:
                            type = MetaClassConst.LiteralUnlimitedNatural;
                            break;
                        case MetaDataType.Object:
                            type = MetaClassConst.InstanceValue;
                            break;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Replaces the value item with a new one of the given schema: deletes the current node,
        /// creates a child of MainData, runs the schema's post-creation step, and links the new id
        /// under Key. Only LiteralNull and the instance, boolean and numeric kinds get an immediate
        /// tree refresh here.
        /// </summary>
        private void AddNewItem(string schemaId)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem data))
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
            }
            var newProp = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id, "");
            DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(newProp);
            MainData?.TrySetDataPropertyValue(Key, newProp?.Id);
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralNull)))
            {
                // LiteralNull has a fixed value, so newValue is set to "null" and the
                // property-refresh service is told at once; no user input follows.
                newValue = "null";
                PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, "null");
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(newProp);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.InstanceValue))
                || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralBoolean))
                || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralReal))
                || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralInteger))
                || CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural)))
            {
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(newProp);
            }
            // Multiplicity rows are refreshed after every replacement on MultiplicityElement
            // owners.
            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId(MetaClassConst.MultiplicityElement)))
            {
                RefreshPropertyRow();
            }
        }

        /// <summary>
        /// Reads the raw stored value used for comparison in TrySetValue: an id for instance and
        /// element references, the body or symbol for expressions, "null" for LiteralNull, and
        /// "value" for other kinds. It returns "" when the property access service is unavailable.
        /// </summary>
        private string GetValueBy(DataItem data)
        {
            string value = string.Empty;
            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
            {
                //获取原始值
                switch (ExtendMethodService.GetDefaultValueType(data))
                {
                    case MetaClassConst.InstanceValue:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "instance")?.Value;
                        break;
                    case MetaClassConst.OpaqueExpression:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "body")?.Value;
                        break;
                    case MetaClassConst.TimeExpression:
                    case MetaClassConst.Duration:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "expr")?.Value;
                        // A time expression whose "expr" holds a guid is resolved recursively to
                        // that item's value; an id that does not resolve gives "".
                        if (GeneralExtensionClass.IsGuid(value))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value, out DataItem timeDataItem))
                            {
                                value = GetValueBy(timeDataItem);
                            }
                            else
                            {
                                value = "";
                            }
                        }
                        break;
                    case MetaClassConst.DurationInterval:
                    case MetaClassConst.Interval:
                    case MetaClassConst.TimeInterval:
                        // Intervals combine both ends as "min..max": min "1" and max "5" give
                        // "1..5", and an empty max gives just "1". Each end is resolved
                        // recursively when it holds a guid.
                        string minValue = dataPropertyAccess.GetDataPropertyBy(data, "min")?.Value;
                        string maxValue = dataPropertyAccess.GetDataPropertyBy(data, "max")?.Value;
                        if (GeneralExtensionClass.IsGuid(minValue))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, minValue, out DataItem timeDataItem))
                            {
                                minValue = GetValueBy(timeDataItem);
                            }
                            else
                            {
                                minValue = "";
                            }
                        }
                        if (GeneralExtensionClass.IsGuid(maxValue))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, maxValue, out DataItem timeDataItem))
                            {
                                maxValue = GetValueBy(timeDataItem);
                            }
                            else
                            {
                                maxValue = "";
                            }
                        }
                        if (!string.IsNullOrEmpty(maxValue))
                        {
                            maxValue = ".." + maxValue;
                        }
                        value = minValue + maxValue;
                        break;
                    case MetaClassConst.Expression:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "symbol")?.Value;
                        break;
                    case MetaClassConst.LiteralNull:
                        value = "null";
                        break;
                    case MetaClassConst.ElementValue:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "element")?.Value;
                        break;
                    default:
                        value = dataPropertyAccess.GetDataPropertyBy(data, "value")?.Value;
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// 刷新参数数量和 &lt; 下拉组合框
        /// </summary>
        private void RefreshPropertyRow()
        {
            // Looks up the multiplicity-related properties of MainData by name; the returned
            // properties are not kept.
            List<string> proper = new List<string>();
            proper.Add("multiplicity");
            proper.Add("upperValue");
            proper.Add("upper");
            proper.Add("lowerValue");
            proper.Add("lower");
            foreach (var item in proper)
            {
                DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, MainData, item, out DataProperty valueProp, false);
            }
        }

        /// <summary>
        /// Parses a condition JSON string into a unionExpressionSpecification. Null or empty input,
        /// malformed JSON, or a result of another type all give null.
        /// </summary>
        private unionExpressionSpecification GetUnionExpressionSpecification(string conditionValue)
        {
            if (string.IsNullOrEmpty(conditionValue))
            {
                return null;
            }
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject(conditionValue
                        , typeof(unionExpressionSpecification)) as unionExpressionSpecification;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the first tagged-value entry of each spec value, joined by ", ": two values "A"
        /// and "B" give "A, B". An unparsable body or an empty list gives "".
        /// </summary>
        private string GetConditionName(string body)
        {
            string condition = string.Empty;
            var spec = GetUnionExpressionSpecification(body);
            if (spec == null)
            {
                return string.Empty;
            }
            if (spec.value.Count > 0)
            {
                List<string> valList = new List<string>();
                foreach (var item in spec.value)
                {
                    valList.Add(item.taggedValues.entry[0].value);
                }
                condition = string.Join(", ", valList.ToArray());
            }
            return condition;
        }

        /// <summary>
        /// 判断输入框的值
        /// </summary>
        private void TextInputHandler(object sender, TextInputEventArgs e)
        {
            //e.Handled为true则拦截事件
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Tests the box's current Text against the integer pattern and marks the event handled
        /// when it fails.
        /// </summary>
        private void IntegerTextBox_Pasting(object sender, RoutedEventArgs e)
        {
            string pasteString = (sender as TextBox).Text;
            if (pasteString != null)
            {
                if (!IsTextAllowed(pasteString))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts an optional leading minus followed by digits only: "-12" and "-" pass, "1.5"
        /// fails, and null or empty text is rejected.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            //先判断是否为null
            if (string.IsNullOrEmpty(text))
                return false;
            //创建正则表达式
            Regex regex = new Regex("^-?[0-9]*$");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// IsReal returns true when input must be blocked, so its result goes straight into
        /// Handled; the box's text before insertion is passed for context.
        /// </summary>
        private void TextInputHandlerReal(object sender, TextInputEventArgs e)
        {
            //e.Handled为true则拦截事件
            e.Handled = IsReal(e.Text, ((TextBox)sender)?.Text ?? "");
        }

        /// <summary>
        /// Blocks the whole input if any one of its characters is blocked; empty input is let
        /// through.
        /// </summary>
        private bool IsReal(string str, string text)
        {
            if (!string.IsNullOrEmpty(str))
            {
                foreach (var keyChar in str.ToCharArray())
                {
                    if (IsReal(keyChar, text))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The checks use the box's entire current text, not the caret position. Only digits, '.',
        /// '-' and code 8 are allowed. '-' only goes into an empty box, and '.' never goes into an
        /// empty box or one that already has a '.'. After "0", only '.' or code 8 are allowed, and
        /// after "-" a '.' is blocked. For example, "3" plus '.' is allowed, while "0" plus '5' is
        /// blocked.
        /// </summary>
        private bool IsReal(char keyChar, string text)
        {
            if ((!char.IsDigit(keyChar)) && (keyChar != 8) && (keyChar != '.') && (keyChar != '-'))
            {
                return true;
            }
            if (keyChar == '-' && text != "")
            {
                return true;
            }
            if (keyChar == '.' && text == "")
            {
                return true;
            }
            if (keyChar == '.' && text.IndexOf('.') != -1)
            {
                return true;
            }
            if ((keyChar != '.') && (text == "0") && (keyChar != 8))
            {
                return true;
            }
            if (text == "-" && keyChar == '.')
            {
                return true;
            }
            return false;
        }
    }
}
