/*
 * Edits rows of an attribute grid in place. When a cell enters edit mode, DataGrid_OnBeginningEdit
 * swaps in a hand-built editor for the 元素名, 类型, 所属元素 or 默认值 column and records the selected row in
 * currentDataModel. Name edits write the data item's Value. 类型 and 所属元素 open a tree selection
 * dialog and store the chosen item's id in the "type" or "owner" property. The default-value
 * editor is a four-column grid: ResetDispalyStyle replaces its middle child to suit the value
 * kind, FillEditorContent loads the current value, and TrySetValue writes input back by updating
 * or creating a value item. Most writes are wrapped in WholeCommandService begin/end pairs and
 * followed by a tree node refresh.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.VisualTree;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcAttributesView : UserControl
{
    /// <summary>
    /// Header of the column being edited, kept only for the 类型 and 所属元素 columns. Button_ClickAsync
    /// reads it after its dialog returns, to choose between the "type" and "owner" properties.
    /// </summary>
    private string currentColName = string.Empty;

    /// <summary>
    /// Row captured when editing begins. The editor handlers write back to this instance rather
    /// than re-reading the view model's selection, except Itxt_LostFocus, which reads the selection
    /// again.
    /// </summary>
    private GroupAttributeEntity currentDataModel;

    /// <summary>
    /// Last editor grid built. Button_ClickAsync uses it as the anchor when clamping the selection
    /// popup on screen.
    /// </summary>
    private Control editCtl;

    /// <summary>
    /// Default-value editor grid. Its children keep a fixed order: 0 the icon, 1 the value editor,
    /// 2 the "..." button, 3 the "&gt;" menu button. ResetDispalyStyle and FillEditorContent
    /// address them by these indexes.
    /// </summary>
    private Grid grid;
    /// <summary>
    /// Icon in column 0 of the default-value editor. FillEditorContent sets its source for element
    /// and instance values.
    /// </summary>
    private Image image;
    private Button button1;
    /// <summary>
    /// Set by Enter in a default-value text box, so that the LostFocus that follows does not commit
    /// the same text a second time.
    /// </summary>
    private bool textBoxEnter;

    /// <summary>
    /// Owner data item, plus its schema property and data property, for the default-value editor.
    /// InitMainDataAndProperty fills these fields and the default-value handlers share them.
    /// </summary>
    private DataItem MainData;
    private SchemaPropertyItem _schemaProperty;
    private DataProperty dataProperty;

    /// <summary>
    /// Property key given to InitMainDataAndProperty. The setters use it to write the value item's
    /// id back onto MainData.
    /// </summary>
    private string name;

    public UcAttributesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the editor each time an edit starts. The lambda in the template returns the one
    /// control built here, so the cell shows exactly this instance. For an unmatched header, or
    /// with no selected row, newControl stays null.
    /// </summary>
    private void DataGrid_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        if (e.Column is DataGridTemplateColumn DataGridColumn)
            if (dataGrid_Attribute.DataContext is UcAttributesViewModel viewModel)
            {
                Control newControl = null;
                // Stored in the field because the click, focus and selection handlers run after
                // this method returns and need the same row.
                currentDataModel = viewModel.SelectedDataModel;
                if (currentDataModel != null)
                {
                    var colname = DataGridColumn.Header as string;
                    switch (colname)
                    {
                        // Name column: a plain text box committed only on LostFocus through
                        // Itxt_LostFocus, which tells it apart from other boxes by the name
                        // "txt_Name".
                        case "元素名":
                            var txName = new TextBox();
                            txName.Name = "txt_Name";
                            txName.Text = currentDataModel.AttributeDataName;
                            txName.LostFocus += Itxt_LostFocus;
                            newControl = txName;
                            break;
                        // Both reference columns share one editor. The header is remembered so
                        // that the later button click knows which property it targets.
                        case "类型":
                        case "所属元素":
                            currentColName = DataGridColumn.Header.ToString();
                            newControl = GetSingleElementSelectEditor(currentDataModel,
                                DataGridColumn.Header.ToString());
                            break;
                        // Building the default-value editor also fills MainData, _schemaProperty
                        // and dataProperty through InitMainDataAndProperty.
                        case "默认值":
                            newControl = GetDefaultValueEditor();
                            break;
                    }
                }

                // Repeats the outer column test and replaces the cell editing template on every
                // edit start, so the column's editor reflects the row being edited now.
                if (e.Column is DataGridTemplateColumn column)
                    column.CellEditingTemplate = new FuncDataTemplate<object>((_, _) => newControl);
            }
    }

    private void DataGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
    }

    /// <summary>
    /// Read-only view of a reference: a 20 px icon, a stretching caption and a 26 px "..." button
    /// that opens the selector. The icon is looked up in ImageProvider's tree image list by the
    /// stored schema id; an empty id or a missing entry leaves it blank.
    /// </summary>
    private Control GetSingleElementSelectEditor(GroupAttributeEntity selectedEntity, string colName)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
        grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
        var image = new Image
        {
            Width = 20
        };
        Grid.SetColumn(image, 0);
        grid.Children.Add(image);
        switch (colName)
        {
            case "类型":

                if (!string.IsNullOrEmpty(selectedEntity.TypeDataSchemaId) &&
                    ImageProvider.Instance().TreeImageList.TryGetValue(selectedEntity.TypeDataSchemaId,
                        out var typeimage))
                    image.Source = typeimage;
                break;
            case "所属元素":
                if (!string.IsNullOrEmpty(selectedEntity.OwnerDataSchemaId) &&
                    ImageProvider.Instance().TreeImageList.TryGetValue(selectedEntity.OwnerDataSchemaId,
                        out var ownrimage))
                    image.Source = ownrimage;
                break;
        }

        var txtName = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(txtName, 1);
        grid.Children.Add(txtName);
        switch (colName)
        {
            case "类型":
                txtName.Text = selectedEntity.TypeDataCaption;
                break;
            case "所属元素":
                txtName.Text = selectedEntity.OwnerDataCaption;
                break;
        }

        var button = new Button
        {
            Content = "...",
            Width = 26,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(button, 2);
        grid.Children.Add(button);
        // Saved so that Button_ClickAsync can clamp the dialog position against this editor.
        editCtl = grid;
        button.Click += Button_ClickAsync;
        return grid;
    }

    /// <summary>
    /// Works on locals named like the MainData, name and _schemaProperty fields, so those fields
    /// are not changed here. It finds the row's data item and its schema properties, maps the
    /// remembered column to "type" or "owner", and opens a single-selection tree dialog limited to
    /// GetSchemaIds. On a chosen id it updates both the row model and the data property inside one
    /// transaction.
    /// </summary>
    private async void Button_ClickAsync(object sender, RoutedEventArgs e)
    {
        try
        {
            DataItem? MainData = null;
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, currentDataModel.DataId, out MainData);
            var name = string.Empty;

            SchemaPropertyItem? _schemaProperty = null;
            if (MainData != null && SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork,
                    MainData.Id, out var properties))
            {
                switch (currentColName)
                {
                    case "类型":
                        name = "type";
                        break;
                    case "所属元素":
                        name = "owner";
                        break;
                }

                // If the item's schema has no property of that name, no dialog opens and nothing
                // changes.
                _schemaProperty = properties.Find(o => o.Name == name);
                if (_schemaProperty != null)
                {
                    var multView = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel
                    {
                        FilterSchemaIds = GetSchemaIds(MainData, name),
                        IncludeUnspecified = false
                    });
                    multView.Title = "选择" + _schemaProperty.NameAs;
                    // Starts from the button's top-left screen point; ClampPopupPosition adjusts
                    // it using the editor control and the dialog's width and height.
                    multView.Position =
                        PopupWindowClass.ClampPopupPosition(editCtl,
                            (sender as Button).PointToScreen(new Point(0, 0)),
                            (int)multView.Width, (int)multView.Height);
                    var result = await multView.ShowDialog<string>(
                        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                        ?.MainWindow);
                    // A null result means the dialog closed without a choice, and nothing is
                    // written.
                    if (result != null)
                    {
                        CommonMethod.UseProfileOf(result);
                        // The transaction opens before the chosen item is looked up. If that
                        // lookup fails, the pair still closes after the tree refresh, with no
                        // property written.
                        WholeCommandService.Instance().BeginTransactionCommandSet("修改类型");
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, result, out var resultData))
                        {
                            switch (currentColName)
                            {
                                case "类型":
                                    // The row keeps the chosen item's schema id, which selects the
                                    // icon the next time this editor is built, and a
                                    // name-with-path caption. The data property stores the chosen
                                    // item's id.
                                    currentDataModel.TypeDataSchemaId = resultData.SchemaId;
                                    currentDataModel.TypeDataCaption = CommonMethod.GetNameAndPath(result);

                                    ExtendMethodService.TrySetDataPropertyValue(MainData, "type", result);
                                    break;
                                case "所属元素":
                                    currentDataModel.OwnerDataSchemaId = resultData.SchemaId;
                                    currentDataModel.OwnerDataCaption = CommonMethod.GetNameAndPath(result);
                                    ExtendMethodService.TrySetDataPropertyValue(MainData, "owner", result);
                                    break;
                            }
                        }

                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                        WholeCommandService.Instance().EndTransactionCommandSet();
                    }
                }
            }
        }
        catch (Exception v)
        {
            // Exceptions from the lookups or the dialog are only written to the console.
            Console.WriteLine("ShowMutilSelect异常:" + v.Message);
        }
    }

    /// <summary>
    /// Reads the allowed target schemas from the schema of the item's existing property. A
    /// DataSourceType holding several GUIDs yields that list; any other string yields a one-element
    /// list holding it. Returns an empty list when the schema properties, the data property or its
    /// schema entry cannot be found.
    /// </summary>
    private List<string> GetSchemaIds(DataItem mainData, string currentProperty)
    {
        var schemaIds = new List<string>();
        if (!SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, mainData.Id,
                out var properties)) return schemaIds;

        if (!DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, mainData, currentProperty,
                out var exitProperty)) return schemaIds;

        // Matches on the schema id of the existing data property, not on its name, so the property
        // must already exist on the item.
        var schemaData = properties.Find(o => o.Id == exitProperty.SchemaId);
        if (schemaData == null)
            return schemaIds;

        if (schemaData.Control.DataSourceType.IsGuids(out var gList))
            schemaIds = gList;
        else
            schemaIds = new List<string>
            {
                schemaData.Control.DataSourceType
            };

        return schemaIds;
    }

    /// <summary>
    /// A name edit is written both to the row model and to the item's Value, with null stored as
    /// "". The Value is written as the tree's F2 rename writes it, in one 撤销 step that relabels
    /// the tree node and the shapes; an unchanged name writes nothing.
    /// </summary>
    private void Itxt_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
            if (DataContext is UcAttributesViewModel ucViewModel)
            {
                var newValue = textBox.Text;
                var selectModel = ucViewModel.SelectedDataModel;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, selectModel.DataId,
                        out var dataItem))
                    if (textBox.Name == "txt_Name")
                    {
                        // The row model is updated before the comparison, so it shows the typed
                        // text even when the item already holds it.
                        selectModel.AttributeDataName = newValue ?? string.Empty;
                        if (dataItem.Value == (newValue ?? string.Empty)) return;
                        WholeCommandService.Instance().BeginTransactionCommandSet("修改名称");
                        dataItem.Value = string.IsNullOrEmpty(newValue) ? string.Empty : newValue;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                        WholeCommandService.Instance().EndTransactionCommandSet();
                    }
            }
    }


    /// <summary>
    /// Must run before FillEditorContent, ResetDispalyStyle and TrySetValue, which read these
    /// fields directly. With no current row nothing is assigned, and the fields keep whatever an
    /// earlier edit left. The out argument overwrites MainData even when the lookup fails.
    /// </summary>
    private void InitMainDataAndProperty(string propertyName)
    {
        name = propertyName;
        if (currentDataModel != null)
        {
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, currentDataModel.DataId, out MainData);
            if (MainData != null)
            {
                if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, MainData.Id,
                        out var properties))
                    _schemaProperty = properties.Find(o => o.Name == propertyName);
                // dataProperty.Value holds the id of the value item that carries the default
                // value. The editor code resolves it with TryGetDataItem.
                ExtendMethodService.TryGetDataProperty(MainData, propertyName, out dataProperty);
            }
        }
    }

    /// <summary>
    /// Builds the grid with all four children present, but with the icon and "..." columns hidden
    /// at 0 px, so index-based replacement in ResetDispalyStyle always finds a child at each slot.
    /// The "&gt;" button stays visible and opens the 值规约 menu. The method then loads the owner data
    /// and shows the current value.
    /// </summary>
    private Control GetDefaultValueEditor()
    {
        grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
        grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
        grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

        image = new Image
        {
            Width = 20
        };
        Grid.SetColumn(image, 0);
        grid.Children.Add(image);
        // Hidden and collapsed to zero width; ResetDispalyStyle turns these back on for element
        // and instance values.
        grid.Children[0].IsVisible = false;
        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);

        var textBox = new TextBox();
        textBox.BorderThickness = new Thickness(0);
        Grid.SetColumn(textBox, 1);
        grid.Children.Add(textBox);
        var button = new Button
        {
            Content = "...",
            Width = 26,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(button, 2);
        grid.Children.Add(button);
        grid.Children[2].IsVisible = false;
        grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
        button1 = new Button
        {
            Content = ">",
            Width = 26,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(button1, 3);
        grid.Children.Add(button1);
        button1.Click += Button1_Click;

        // Loads the owner fields for the "defaultValue" property before FillEditorContent reads
        // them.
        InitMainDataAndProperty("defaultValue");

        FillEditorContent();

        editCtl = grid;
        return grid;
    }

    /// <summary>
    /// Builds the 值规约 context menu afresh on each click. When the property already points at a
    /// value item, it adds entries to open that item's properties and to locate it in the model
    /// tree, plus a delete entry labelled with the item's caption. It then lists each type the
    /// property's data source allows to be created. Delete and create entries are left out when
    /// MainData's schema derives from "Interval", but the 值规约 submenu is still added, possibly
    /// empty.
    /// </summary>
    private void Button1_Click(object sender, RoutedEventArgs e)
    {
        var contextMenu = new ContextMenu();
        var enumMenu = new MenuItem
        {
            Header = "值规约"
        };
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var valueDataItem))
        {
            var resetValueMenu = new MenuItem
            {
                Header = "打开属性",
                Command = ReactiveCommand.Create(() =>
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(valueDataItem,
                            PropertyTabType.PropertyTab);
                    }
                )
            };
            contextMenu.Items.Add(resetValueMenu);

            var relateMenu = new MenuItem
            {
                Header = "在全部模型中定位",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/结构模型.png")
                },
                Command = ReactiveCommand.Create(() =>
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(valueDataItem.Id,
                        "Central");
                })
            };
            contextMenu.Items.Add(relateMenu);

            // The caption falls back to the item's own Value when no customization item exists for
            // its schema.
            var valueCaption = valueDataItem.Value;
            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, valueDataItem.SchemaId,
                    out var valueCaptionItem))
                valueCaption = valueCaptionItem.Caption;

            var deleteVluseMenu = new MenuItem
            {
                Header = valueCaption,
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/删除.png")
                },
                Command = ReactiveCommand.Create(() =>
                {
                    // Runs in this order inside one undo step: delete the value node, clear the
                    // owner's property, reset the row text through TrySetValue(null), rebuild the
                    // editor for the now-empty value, then refresh the owner node.
                    WholeCommandService.Instance().BeginTransactionCommandSet("默认值删除");

                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(valueDataItem, TreeOperate.UiFresh);
                    if (MainData != null)
                        ExtendMethodService.TrySetDataPropertyValue(MainData, name, null);
                    TrySetValue(null);
                    ResetDispalyStyle();
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                })
            };
            if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId,
                    CustomizationExtend.ToSchemaId("Interval"), false, false))
            {
                enumMenu.Items.Add(deleteVluseMenu);
                enumMenu.Items.Add(new Separator());
            }
        }

        // When the customization access service is unavailable, no create entries are listed.
        if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access))
            foreach (var item in access.GetAllowCreateTypeBy(_schemaProperty.Control.DataSourceType))
            {
                var createInternalValue = new MenuItem
                {
                    Header = item.Caption,
                    Icon = ImageProvider.Instance().GetImageBy(item.Id),
                    Command = ReactiveCommand.Create(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("添加默认值");
                        // For a LegendItem's "specification", a non-empty "specificElements" value
                        // is cleared first and its old value is passed to the legend service,
                        // before the new value item replaces the current one.
                        if (_schemaProperty.Name == "specification" && MainData.SchemaId.IsGeneralizationFrom(
                                CustomizationExtend.ToSchemaId("LegendItem"), false, false))
                            if (ExtendMethodService.TryGetDataProperty(MainData, "specificElements",
                                    out var dataproper) && !string.IsNullOrEmpty(dataproper.Value))
                            {
                                var value = dataproper.Value;
                                ExtendMethodService.TrySetDataPropertyValueBy(MainData, dataproper.SchemaId, "");
                                LegendService.Instance().LegendItemSpecificElements(MainData, "", value);
                            }

                        // AddNewItem deletes the current value item and creates the new one;
                        // ResetDispalyStyle then rebuilds the editor for its kind inside the same
                        // transaction.
                        AddNewItem(item.Id);
                        ResetDispalyStyle();
                        WholeCommandService.Instance().EndTransactionCommandSet();
                    })
                };
                if (!CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId,
                        CustomizationExtend.ToSchemaId("Interval"), false, false))
                    enumMenu.Items.Add(createInternalValue);
            }

        contextMenu.Items.Add(enumMenu);
        contextMenu.Open(sender as Button);
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter commits at once and arms textBoxEnter. Tab leaves the flag as it is, so tabbing
        // away after Enter still skips the LostFocus commit. Any other key clears it.
        if (e.Key == Key.Enter)
        {
            textBoxEnter = true;
            TrySetValue((sender as TextBox).Text);
        }
        else if (e.Key != Key.Tab)
        {
            textBoxEnter = false;
        }
    }

    /// <summary>
    /// One Enter suppresses the next LostFocus commit, unless more is typed after it.
    /// </summary>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (textBoxEnter)
        {
            textBoxEnter = false;
            return;
        }

        TrySetValue((sender as TextBox).Text);
    }

    /// <summary>
    /// Picks an element for an ElementValue default. The tree dialog is limited to the "Element"
    /// schema and receives MainData and the property key. The chosen id goes through UseProfileOf
    /// and then TrySetValue; closing without a choice changes nothing.
    /// </summary>
    private async void Button_Click1(object sender, RoutedEventArgs e)
    {
        var multView = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel
        {
            IncludeUnspecified = false,
            FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Element") },
            MainData = MainData,
            PropertyKey = name
        });
        multView.Title = "选择元素";
        var result = await multView.ShowDialog<string>(
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (result != null)
        {
            CommonMethod.UseProfileOf(result);
            TrySetValue(result);
        }
    }

    /// <summary>
    /// Same as Button_Click1 but limited to "InstanceSpecification", and without the UseProfileOf
    /// call. It is bound to the picker shown for instance values whose owner type is not an
    /// Enumeration.
    /// </summary>
    private async void Button_Click2(object sender, RoutedEventArgs e)
    {
        var multView = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel
        {
            IncludeUnspecified = false,
            FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("InstanceSpecification") },
            MainData = MainData,
            PropertyKey = name
        });
        multView.Title = "选择元素";
        var result = await multView.ShowDialog<string>(
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (result != null) TrySetValue(result);
    }

    /// <summary>
    /// Script editor for OpaqueExpression values. For "specification" it preloads the current
    /// expression's "body" and "language" properties. The result is split at its first colon into
    /// language and text: "Python:x=1" gives language "Python" and text "x=1". Both "x=1" and ":x"
    /// (colon at index 0) give language "SESL" with the whole string as text.
    /// </summary>
    private async Task Button_Click3()
    {
        var model = new ScriptEditViewModel();
        model.MainData = MainData;
        var multView = new ScriptEditView(model);
        if (_schemaProperty.Name == "specification")
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem))
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression"), false,
                        false))
                {
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var body))
                        model.Script = body.Value;

                    if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var from))
                        model.Language = from.Value;
                }

        var result = await multView.ShowDialog<string>(
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (result != null)
        {
            var language = result.IndexOf(":") > 0 ? result.Substring(0, result.IndexOf(":")) : "SESL";
            var lastFlag = result.IndexOf(":") > 0 ? result.Substring(result.IndexOf(":") + 1) : result;
            // The text is stored first. "language" is then written on whichever item dataProperty
            // points at afterwards, if that id resolves.
            TrySetValue(lastFlag);
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value,
                    out var ownedDataItem)) ExtendMethodService.TrySetDataPropertyValue(ownedDataItem, "language", language);
        }
    }

    /// <summary>
    /// Used by the boolean combo boxes: the selected item is the string "True" or "False", passed
    /// on as the value.
    /// </summary>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            var newValue = comboBox.SelectedItem.ToString();
            TrySetValue(newValue);
        }
    }

    /// <summary>
    /// Passes the item's Value: an enumeration literal's id, or "" for the 未指明 entry. With "",
    /// TrySetValue sets an existing value item's value to "" and creates nothing when there is no
    /// value item.
    /// </summary>
    private void ComboBox_SelectionChanged1(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox comboBox)
            if (comboBox.SelectedItem is CboItemEntity comboBoxItem)
            {
                var newValue = comboBoxItem.Value;
                TrySetValue(newValue);
            }
    }

    /// <summary>
    /// Rebuilds the editor first, then reads the value item dataProperty points at and shows it in
    /// whatever child now sits at index 1, testing that child's type. With no value item, the
    /// freshly built empty editor is left as it is.
    /// </summary>
    private void FillEditorContent()
    {
        ResetDispalyStyle();
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem))
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), false, false))
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "instance", out var instance) &&
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instance.Value, out var instanceValue))
                {
                    // Owners typed by an Enumeration show a combo box, and the literal whose id
                    // equals the instance reference is selected.
                    var isenumTag = false;
                    if (ExtendMethodService.TryGetDataProperty(MainData, "type", out var typeProperty) &&
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out var
                            typeData) &&
                        typeData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false,
                            false)) isenumTag = true;

                    if (isenumTag)
                    {
                        var cbo = grid.Children[1] as ComboBox;

                        if (cbo != null)
                            foreach (var item in cbo.Items)
                                if (item is CboItemEntity tmpItem)
                                    if (tmpItem.Value.ToString() == instanceValue.Id)
                                        cbo.SelectedItem = tmpItem;
                    }
                    else
                    {
                        // Other instance references show the referenced item's icon and its
                        // caption with path.
                        var bitmap =
                            ImageProvider.Instance().GetImageBySchemaId(instanceValue.SchemaId, instanceValue.Id);
                        if (bitmap != null) image.Source = bitmap;
                        if (grid.Children[1] is TextBlock txtDisplay)
                            txtDisplay.Text = CommonMethod.GetNodeCaptionAndPath(instanceValue.Id);
                    }
                }
                else
                {
                    // A missing or unresolved "instance" reference shows empty text.
                    if (grid.Children[1] is TextBlock txtText) txtText.Text = string.Empty;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue"), false,
                         false))
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "element", out var ownerProperty) &&
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerProperty.Value,
                        out var elementDataItem))
                {
                    var bitmap =
                        ImageProvider.Instance().GetImageBySchemaId(elementDataItem.SchemaId, elementDataItem.Id);
                    if (bitmap != null) image.Source = bitmap;
                    if (grid.Children[1] is TextBlock txtOwner)
                        txtOwner.Text = CommonMethod.GetNodeCaptionAndPath(elementDataItem.Id);
                }
                else
                {
                    if (grid.Children[1] is TextBlock txtOwnt) txtOwnt.Text = string.Empty;
                }
            }
            else
            {
                // The remaining kinds are literals and expressions whose text comes from
                // GetValueOfDefaultValue. It goes into a text box for a "specification"
                // OpaqueExpression, or is set as SelectedValue when the editor is a combo box.
                if (_schemaProperty.Name == "specification" &&
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression"), false,
                        false))
                {
                    if (grid.Children[1] is TextBox textValue) textValue.Text = dataItem.GetValueOfDefaultValue();
                }
                else
                {
                    if (grid.Children[1] is ComboBox cbo)
                    {
                        cbo.SelectedValue = dataItem.GetValueOfDefaultValue();
                    }
                    else
                    {
                        if (grid.Children[1] is TextBox textName)
                        {
                            textName.Text = dataItem.GetValueOfDefaultValue();

                            // Focus is posted at input priority so it runs after the new box is
                            // attached; the caret goes to the end with nothing selected.
                            if (textName.IsVisible && textName.IsEnabled)
                                Dispatcher.UIThread.Post(() =>
                                {
                                    textName.Focus();
                                    textName.SelectionStart = textName.Text?.Length ?? 0; // 光标移到末尾
                                    textName.SelectionEnd = textName.SelectionStart; // 确保无选中文本
                                }, DispatcherPriority.Input);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets columns 0 and 2 to hidden and zero width, puts a plain committing text box at index
    /// 1, then may replace it according to GetDefaultValueType. Children are swapped by index
    /// rather than removed and added, so the four-child order holds. Integer and unlimited natural
    /// get digit-filtered boxes, real a real-number filter, boolean a True/False combo, null a
    /// read-only box, InstanceValue an enumeration combo or a picker, and ElementValue a picker.
    /// </summary>
    private void ResetDispalyStyle()
    {
        grid.Children[0].IsVisible = false;
        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
        grid.Children[2].IsVisible = false;
        grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
        var textBox = new TextBox();
        Grid.SetColumn(textBox, 1);
        grid.Children[1] = textBox;
        textBox.KeyDown += TextBox_KeyDown;
        textBox.LostFocus += TextBox_LostFocus;
        var dataType = GetDefaultValueType();
        switch (dataType)
        {
            case "LiteralInteger":
            case "LiteralUnlimitedNatural":
                var txtInt = new TextBox();
                Grid.SetColumn(txtInt, 1);
                grid.Children[1] = txtInt;
                // Tunnel routing lets the handler mark text input as handled before the text box
                // inserts it, which is how characters are blocked.
                txtInt.AddHandler(InputElement.TextInputEvent, TextInputHandler, RoutingStrategies.Tunnel);
                txtInt.KeyDown += TextBox_KeyDown;
                txtInt.LostFocus += TextBox_LostFocus;
                break;
            case "LiteralReal":
                var txtReal = new TextBox();
                Grid.SetColumn(txtReal, 1);
                grid.Children[1] = txtReal;
                txtReal.AddHandler(InputElement.TextInputEvent, TextInputHandlerReal, RoutingStrategies.Tunnel);
                txtReal.KeyDown += TextBox_KeyDown;
                txtReal.LostFocus += TextBox_LostFocus;
                break;
            case "LiteralBoolean":
            {
                var cbo = new ComboBox();
                cbo.HorizontalAlignment = HorizontalAlignment.Stretch;
                cbo.Items.Add("True");
                cbo.Items.Add("False");
                Grid.SetColumn(cbo, 1);
                grid.Children[1] = cbo;

                cbo.SelectionChanged += ComboBox_SelectionChanged;
            }
                break;
            // Read-only and given no commit handlers, so this editor never calls TrySetValue.
            case "LiteralNull":
                var textNull = new TextBox
                {
                    IsReadOnly = true
                };
                Grid.SetColumn(textNull, 1);
                grid.Children[1] = textNull;
                break;
            // Only "specification" gets the multi-line script editor; for other properties the
            // plain text box from the top of the method stays.
            case "OpaqueExpression":
                if (_schemaProperty.Name == "specification")
                {
                    var txttxt = new TextBox
                    {
                        VerticalAlignment = VerticalAlignment.Top,
                        AcceptsReturn = true,
                        AcceptsTab = true,
                        TextWrapping = TextWrapping.Wrap
                    };
                    Grid.SetColumn(txttxt, 1);
                    // Only LostFocus commits here, since Enter and Tab are accepted as text.
                    txttxt.LostFocus += TextBox_LostFocus;
                    grid.Children[1] = txttxt;
                    var button = new Button
                    {
                        Content = "...",
                        Width = 26,
                        Padding = new Thickness(0)
                    };
                    Grid.SetColumn(button, 2);
                    grid.Children[2].IsVisible = true;
                    grid.Children[2] = button;
                    grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                    button.Command = ReactiveCommand.Create(Button_Click3);
                }

                break;
            // If the owner's "type" is an Enumeration and the data-item access service is present,
            // its EnumerationLiteral items are offered in a combo box and the method stops.
            // Otherwise it shows an icon, a wrapping caption and a picker bound to Button_Click2.
            case "InstanceValue":
            {
                var existTag = false;
                if (ExtendMethodService.TryGetDataProperty(MainData, "type", out var typeItem) &&
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeItem.Value, out var
                        isEnumeration) &&
                    isEnumeration.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false,
                        false))
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var accesss))
                    {
                        var allems = accesss.GetAllDataItemsByGeneralSchemaId(isEnumeration.Id,
                            CustomizationExtend.ToSchemaId("EnumerationLiteral"));
                        existTag = true;
                        var list = new List<CboItemEntity>();
                        allems.ForEach(o => { list.Add(new CboItemEntity(o.Value, o.Id)); });

                        var cbo = new ComboBox();
                        cbo.HorizontalAlignment = HorizontalAlignment.Stretch;
                        foreach (var cboItem in list) cbo.Items.Add(cboItem);

                        Grid.SetColumn(cbo, 1);
                        grid.Children[1] = cbo;

                        cbo.SelectionChanged += ComboBox_SelectionChanged1;
                    }

                // Returning here also skips the focus post at the end of the method.
                if (existTag) return;
                grid.Children[0].IsVisible = true;
                grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                var txtName = new TextBlock();
                txtName.VerticalAlignment = VerticalAlignment.Center;
                txtName.TextWrapping = TextWrapping.Wrap;
                Grid.SetColumn(txtName, 1);
                grid.Children[1] = txtName;

                var btnName = new Button
                {
                    Content = "...",
                    Width = 26,
                    Padding = new Thickness(0)
                };
                Grid.SetColumn(btnName, 2);
                grid.Children[2].IsVisible = true;
                grid.Children[2] = btnName;
                grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);

                btnName.Click += Button_Click2;
            }

                break;
            // Element values get an icon, a caption and a picker bound to Button_Click1;
            // FillEditorContent fills in the icon and caption.
            case "ElementValue":
            {
                grid.Children[0].IsVisible = true;
                grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);
                var txtName = new TextBlock();
                txtName.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(txtName, 1);
                grid.Children[1] = txtName;

                var button = new Button
                {
                    Content = "...",
                    Width = 26,
                    Padding = new Thickness(0)
                };
                Grid.SetColumn(button, 2);
                grid.Children[2].IsVisible = true;
                grid.Children[2] = button;
                grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                button.Click += Button_Click1;
            }
                break;
            // No kind could be determined. For "specification" there is a wrapping text box plus
            // the script button. Otherwise, an Enumeration type gets a combo led by a 未指明 entry
            // with value "", and a Boolean meta type gets True/False. Any other type keeps the
            // plain text box.
            case "":
                if (_schemaProperty.Name == "specification")
                {
                    var txttxt = new TextBox
                    {
                        VerticalAlignment = VerticalAlignment.Top,
                        TextWrapping = TextWrapping.Wrap
                    };
                    Grid.SetColumn(txttxt, 1);
                    grid.Children[1] = txttxt;
                    var button = new Button
                    {
                        Content = "...",
                        Width = 26,
                        Padding = new Thickness(0)
                    };
                    Grid.SetColumn(button, 2);
                    grid.Children[2].IsVisible = true;
                    grid.Children[2] = button;
                    grid.ColumnDefinitions[2].Width = new GridLength(26, GridUnitType.Pixel);
                    button.Command = ReactiveCommand.Create(Button_Click3);
                }
                else
                {
                    if (ExtendMethodService.TryGetDataProperty(MainData, "type", out var dataPropert) &&
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataPropert.Value,
                            out var typeData))
                    {
                        if (typeData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Enumeration"), false,
                                false))
                        {
                            var enumValues = new List<CboItemEntity>();
                            enumValues.Add(new CboItemEntity("未指明", ""));
                            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
                            {
                                var enumItems = access.GetAllDataItemsByGeneralSchemaId(typeData.Id,
                                    CustomizationExtend.ToSchemaId("EnumerationLiteral"));

                                enumItems.ForEach(o =>
                                {
                                    enumValues.Add(new CboItemEntity(o.Value, o.Id));
                                });
                            }

                            var cbo = new ComboBox();
                            cbo.HorizontalAlignment = HorizontalAlignment.Stretch;
                            foreach (var cboItem in enumValues) cbo.Items.Add(cboItem);

                            Grid.SetColumn(cbo, 1);
                            grid.Children[1] = cbo;

                            cbo.SelectionChanged += ComboBox_SelectionChanged1;
                        }
                        else if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeData.Id) ==
                                 MetaDataType.Boolean)
                        {
                            var cbo = new ComboBox();
                            cbo.HorizontalAlignment = HorizontalAlignment.Stretch;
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

        // Render priority defers the focus until the editor is shown. It targets the text box
        // created at the top of the method and puts the caret at its end.
        Dispatcher.UIThread.Post(() =>
        {
            textBox.Focus();
            textBox.SelectionStart = textBox.Text?.Length ?? 0; // 光标移到末尾
            textBox.SelectionEnd = textBox.SelectionStart; // 确保无选中文本
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// Prefers the kind of the existing value item. With none, it maps the owner's "type" meta
    /// type, but only for the "defaultValue" property: Integer to LiteralInteger, String to
    /// InstanceValue, Real to LiteralReal, Boolean to LiteralBoolean, UnlimitedNatural to
    /// LiteralUnlimitedNatural. Anything else, including a missing type, yields "".
    /// </summary>
    private string GetDefaultValueType()
    {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem))
            return ExtendMethodService.GetDefaultValueType(dataItem);

        var dataType = string.Empty;
        if (_schemaProperty.Name == "defaultValue")
            if (ExtendMethodService.TryGetDataProperty(MainData, "type", out var typeData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeData.Value, out var typeDataItem))
                switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeDataItem.Id))
                {
                    case MetaDataType.Integer:
                        dataType = "LiteralInteger";
                        break;
                    case MetaDataType.String:
                        dataType = "InstanceValue";
                        break;
                    case MetaDataType.Real:
                        dataType = "LiteralReal";
                        break;
                    case MetaDataType.Boolean:
                        dataType = "LiteralBoolean";
                        break;
                    case MetaDataType.UnlimitedNatural:
                        dataType = "LiteralUnlimitedNatural";
                        break;
                }

        return dataType;
    }

    /// <summary>
    /// Replaces the value item. It deletes the item dataProperty points at, creates an item of
    /// schemaId under MainData, runs the creation service's post-creation step and points the
    /// owner's property at the new item. A null literal is reported to the refresh service as
    /// "null" with "" before. The listed literal and instance kinds only refresh their tree node;
    /// other kinds get neither here.
    /// </summary>
    private void AddNewItem(string schemaId)
    {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataitem))
            ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataitem, TreeOperate.UiFresh);
        var newData = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id);

        DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(
            newData);
        ExtendMethodService.TrySetDataPropertyValue(MainData, name, newData?.Id);

        if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralNull")))
        {
            PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, "null", "");
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(newData);
        }
        else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue")) ||
                 schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralBoolean")) ||
                 schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralReal")) ||
                 schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralInteger")) ||
                 schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural")))
        {
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(newData);
        }
    }

    /// <summary>
    /// Blocks the typed text unless IsTextAllowed accepts it.
    /// </summary>
    private void TextInputHandler(object sender, TextInputEventArgs e)
    {
        e.Handled = !IsTextAllowed(e.Text);
    }

    /// <summary>
    /// The pattern is not anchored, so IsMatch succeeds whenever the text holds a digit: "7" and
    /// "a7" pass, while "-" and "x" are blocked. Null or empty input is blocked.
    /// </summary>
    private static bool IsTextAllowed(string text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        var regex = new Regex("-?[0-9]\\d*");
        return regex.IsMatch(text);
    }

    /// <summary>
    /// The helper returns true for input to block, judged against the box's current text.
    /// </summary>
    private void TextInputHandlerReal(object sender, TextInputEventArgs e)
    {
        e.Handled = IsReal(e.Text, ((TextBox)sender)?.Text ?? string.Empty);
    }

    /// <summary>
    /// Blocks the whole input if any one character would be blocked; empty or null input is let
    /// through.
    /// </summary>
    private bool IsReal(string str, string text)
    {
        if (!string.IsNullOrEmpty(str))
            foreach (var c in str.ToCharArray())
                if (IsReal(c, text))
                    return true;

        return false;
    }

    /// <summary>
    /// Returns true to reject, judged against the current text. "-" is accepted only when the box
    /// is empty. "." is rejected on an empty box, after "-", or when a dot already exists. After
    /// "0", only "." or code 8 may follow. Example: text "3.1" rejects "."; text "0" rejects "5"
    /// but accepts "." to give "0.".
    /// </summary>
    private bool IsReal(char keyChar, string text)
    {
        if (!char.IsDigit(keyChar) && keyChar != 8 && keyChar != '.' && keyChar != '-') return true;

        if (keyChar == '-' && text != "") return true;

        if (keyChar == '.' && text == "") return true;

        if (keyChar == '.' && text.IndexOf('.') != -1) return true;

        if (keyChar != '.' && text == "0" && keyChar != 8) return true;

        if (text == "-" && keyChar == '.') return true;

        return false;
    }

    /// <summary>
    /// Central writer for the default value, mirroring it into the row model when there is one.
    /// Non-null input runs in one transaction. With an existing value item, it rewrites that item
    /// unless GetValueBy already returns the same text, in which case it returns false. Without
    /// one, it creates a value item whose type follows the property and the owner's type, sets its
    /// body, instance, expr or value, and links it. Null input clears without a transaction.
    /// Otherwise returns true.
    /// </summary>
    private bool TrySetValue(object newValue)
    {
        if (currentDataModel != null) currentDataModel.DefaultValue = newValue == null ? string.Empty : newValue.ToString();

        // Uses the property object loaded for this editor by InitMainDataAndProperty.
        var dataProperty = this.dataProperty;
        if (newValue != null)
        {
            var tmp = newValue.ToString();

            // One undo step, as the 值规约 menu above records its edits, so the edit marks the project changed.
            WholeCommandService.Instance().BeginTransactionCommandSet("默认值修改");
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem))
            {
                var oldValue = GetValueBy(dataItem);
                // Closes the transaction before the early return so that the begin/end pair stays
                // balanced.
                if (oldValue == tmp) { WholeCommandService.Instance().EndTransactionCommandSet(); return false; }

                dataItem.TrySetValueSpecificationValue(tmp, false);

                // LegendItem owners pass the new and the old text to the legend service.
                if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"),
                        false, false)) LegendService.Instance().LegendItemElementsByCondition(MainData, tmp, oldValue);
            }
            else
            {
                // Empty text with no existing value item creates nothing, but the change is still
                // reported below.
                if (!string.IsNullOrEmpty(tmp))
                {
                    // include Interval 
                    if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interval"),
                            false, false)
                       ) CommonMethodClass.TimeEvent(MainData, _schemaProperty.Name, tmp);
                    else
                    {
                        var dataType = CustomizationExtend.ToSchemaId("LiteralString");
                        // For "defaultValue", the owner type's meta type decides. Only when it
                        // gives no match is the text inspected: a GUID gives InstanceValue, "42"
                        // gives LiteralInteger (tested before real), "4.2" gives LiteralReal,
                        // "true" gives LiteralBoolean, and anything else stays LiteralString.
                        if (_schemaProperty.Name == "defaultValue")
                        {
                            var tag = false;
                            if (ExtendMethodService.TryGetDataProperty(MainData, "type", out var typeData) &&
                                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeData.Value,
                                    out var typeDataItem))
                                switch (
                                    SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork,
                                        typeDataItem.Id)
                                )
                                {
                                    case MetaDataType.Integer:
                                        tag = true;
                                        dataType = CustomizationExtend.ToSchemaId("LiteralInteger");
                                        break;
                                    case MetaDataType.String:
                                        tag = true;
                                        dataType = CustomizationExtend.ToSchemaId("InstanceValue");
                                        break;
                                    case MetaDataType.Real:
                                        tag = true;
                                        dataType = CustomizationExtend.ToSchemaId("LiteralReal");
                                        break;
                                    case MetaDataType.Boolean:
                                        tag = true;
                                        dataType = CustomizationExtend.ToSchemaId("LiteralBoolean");
                                        break;
                                    case MetaDataType.UnlimitedNatural:
                                        tag = true;
                                        dataType = CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural");
                                        break;
                                }

                            if (!tag)
                            {
                                if (tmp.IsGuid()) dataType = CustomizationExtend.ToSchemaId("InstanceValue");
                                else if (int.TryParse(tmp, out var tm))
                                    dataType = CustomizationExtend.ToSchemaId("LiteralInteger");
                                else if (double.TryParse(tmp, out var td))
                                    dataType = CustomizationExtend.ToSchemaId("LiteralReal");
                                else if (bool.TryParse(tmp, out var tb))
                                    dataType = CustomizationExtend.ToSchemaId("LiteralBoolean");
                            }
                        }
                        else if (_schemaProperty.Name == "when")
                        {
                            dataType = CustomizationExtend.ToSchemaId("TimeExpression");
                        }
                        else if (_schemaProperty.Name == "expr")
                        {
                            dataType = CustomizationExtend.ToSchemaId("LiteralString");
                        }
                        // specification 需要生成值规约的值
                        else
                        {
                            // Other properties, such as "specification": a GUID gives
                            // InstanceValue, "false" gives LiteralBoolean, and any other text
                            // gives an OpaqueExpression.
                            if (tmp.IsGuid()) dataType = CustomizationExtend.ToSchemaId("InstanceValue");
                            else if (bool.TryParse(tmp, out var tm1))
                                dataType = CustomizationExtend.ToSchemaId("LiteralBoolean");
                            else dataType = CustomizationExtend.ToSchemaId("OpaqueExpression");
                        }

                        var generalItem = DataCreationService.GetService<INonRelationalDataCreation>(dataType)
                            .CreateNew(MainData.Id);

                        ExtendMethodService.TrySetDataPropertyValue(MainData, name, generalItem?.Id);

                        // The text goes to the property that each kind is read back from in
                        // GetValueBy: "body" for expressions, "instance" for instance values,
                        // "expr" for time expressions, and "value" for literals.
                        if (generalItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")))
                            ExtendMethodService.TrySetDataPropertyValue(generalItem, "body", tmp);
                        else if (generalItem.SchemaId.IsGeneralizationFrom(
                                     CustomizationExtend.ToSchemaId("InstanceValue")))
                            ExtendMethodService.TrySetDataPropertyValue(generalItem, "instance", tmp);
                        else if (generalItem.SchemaId.IsGeneralizationFrom(
                                     CustomizationExtend.ToSchemaId("TimeExpression")))
                            ExtendMethodService.TrySetDataPropertyValue(generalItem, "expr", tmp);
                        else
                            ExtendMethodService.TrySetDataPropertyValue(generalItem, "value", tmp);

                        if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"),
                                false, false)) LegendService.Instance().LegendItemElementsByCondition(MainData, tmp, "");

                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(generalItem);
                    }
                }
            }
            // Reported as the 空值 path does, so the owner's tree label and compartment line follow.
            PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, tmp);
            WholeCommandService.Instance().EndTransactionCommandSet();
        }
        else
        {
            // oldValue stays "", and that is what a kept value item is set to.
            var oldValue = string.Empty;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem))
            {
                // Numeric literals are removed from the tree outright; other kinds are kept and
                // emptied.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralInteger")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralReal")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural")))
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.UiFresh);

                else
                {
                    // Read before clearing, so the legend service gets the previous text.
                    var oldName = GetValueBy(dataItem);
                    dataItem.TrySetValueSpecificationValue(oldValue, false);

                    if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"),
                            false, false))
                    {
                        LegendService.Instance().LegendItemElementsByCondition(MainData, oldValue, oldName);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads the display text of a value item according to its kind, from the property that kind
    /// keeps its text in. Returns "" when the property access service is unavailable, and null when
    /// the property is absent. Time expressions and intervals holding a GUID are resolved
    /// recursively; a GUID that finds no item becomes "".
    /// </summary>
    private string GetValueBy(DataItem data)
    {
        var valueProvider = string.Empty;
        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propAccess))
        {
            var currentProvide = ExtendMethodService.GetDefaultValueType(data);
            switch (currentProvide)
            {
                case "InstanceValue":
                    valueProvider = propAccess.GetDataPropertyBy(data, "instance")?.Value;
                    break;

                case "OpaqueExpression":
                    valueProvider = propAccess.GetDataPropertyBy(data, "body")?.Value;
                    break;

                case "TimeExpression":
                case "Duration":
                    valueProvider = propAccess.GetDataPropertyBy(data, "expr")?.Value;
                    if (valueProvider.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueProvider,
                                out var vPrpvder)) valueProvider = GetValueBy(vPrpvder);
                        else valueProvider = "";
                    }

                    break;

                case "DurationInterval":
                case "Interval":
                case "TimeInterval":
                    var minValue = propAccess.GetDataPropertyBy(data, "min")?.Value;
                    var maxValue = propAccess.GetDataPropertyBy(data, "max")?.Value;
                    if (minValue.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, minValue, out var minPrpvder))
                            minValue = GetValueBy(minPrpvder);
                        else minValue = "";
                    }

                    if (maxValue.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, maxValue, out var maxPrpvder))
                            maxValue = GetValueBy(maxPrpvder);
                        else maxValue = "";
                    }

                    // Builds range text: min "1" and max "5" give "1..5"; max "" gives "1"; min ""
                    // and max "5" give "..5".
                    if (!string.IsNullOrEmpty(maxValue))
                        maxValue = ".." + maxValue;

                    valueProvider = minValue + maxValue;

                    break;

                case "Expression":
                    valueProvider = propAccess.GetDataPropertyBy(data, "symbol")?.Value;
                    break;

                case "LiteralNull":
                    // Fixed text, so entering "null" on a null literal compares equal in
                    // TrySetValue and counts as unchanged.
                    valueProvider = "null";
                    break;

                case "ElementValue":
                    valueProvider = propAccess.GetDataPropertyBy(data, "element")?.Value;
                    break;

                default:
                    valueProvider = propAccess.GetDataPropertyBy(data, "value")?.Value;
                    break;
            }
        }

        return valueProvider;
    }
}
