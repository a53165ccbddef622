/*
 * Shows a multi-valued property as a list of icon-and-caption rows, with a "..." button that opens
 * one of three selection dialogs. GetDisplayValue rebuilds the shared result list and
 * FillEditorContent renders that same list, so GetDisplayValue must run first for the rows to be
 * current. The button picks a dialog from _controlType. Each dialog reads the current values from
 * MainDataDic and writes its outcome back through Value: a JSON list of call expression
 * specifications for the two criteria properties, and a ';'-joined id string for the others.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Newtonsoft.Json;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Property.Editors;
using Avalonia.Controls;
using GARVELIO.MelveRel.Property;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class MultilineDisplayEditor : PropertyEditor
    {
        /// <summary>
        /// Built once in InstantiatedEditor: the grid becomes editCtl, and itemsControl is refilled
        /// by FillEditorContent.
        /// </summary>
        Grid grid;
        ItemsControl itemsControl;
        Button button;

        /// <summary>
        /// Shared between GetDisplayValue and FillEditorContent. It is cleared and refilled on each
        /// GetDisplayValue call, and that same instance is returned, so a caller holding it sees
        /// later rebuilds.
        /// </summary>
        private List<DisplayModel> result = new List<DisplayModel>();


        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The star column gives the row list all the remaining width, and the second column
            // keeps the button at a fixed 40 pixels.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Pixel) });

            itemsControl = new ItemsControl()
            {
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(itemsControl, 0);
            grid.Children.Add(itemsControl);
            button = new Button()
            {
                Content = "...",
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(2, 2, -2, 0),
            };
            button.Classes.Add("Primary");
            button.Classes.Add("Small");
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            button.Click += Button_Click;
            // The grid, holding both the list and the button, is what the base editor hosts.
            editCtl = grid;
        }


        /// <summary>
        /// The rows are built from the newValue field; the val argument is not read.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(Object val)
        {
            // Names of the properties whose stored value is a JSON list of call expression
            // specifications, not a list of ids.
            List<string> CallExp = new List<string>();

            CallExp.Add("DependencyCriteria");
            CallExp.Add("RelationCriterion");
            result.Clear();

            if (CallExp.Contains(name))
            {
                string? criteriaJson = newValue?.ToString();
                // A null or empty value gives no list and so no rows. Malformed JSON makes
                // Json.NET throw here.
                var EleTypes = string.IsNullOrEmpty(criteriaJson) ? null : JsonConvert.DeserializeObject(criteriaJson, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;

                if (EleTypes?.Count > 0)
                {
                    foreach (callExpressionSpecification call in EleTypes)
                    {
                        // Only specifications with a tagged entry keyed "name" give a row, and
                        // Find takes the first such entry. A null entry list is skipped.
                        Entry? nameEntry = call.taggedValues.entry?.Find(x => x.key == "name");
                        if (nameEntry != null)
                        {
                            result.Add(new DisplayModel() { Text = nameEntry.value, Icon = "Class".ToSchemaId() });
                        }
                    }
                }
            }
            else
            {
                // Other properties store ids split on ';'. For example, a value of "x;y" yields
                // two candidate ids.
                var ids = newValue?.ToString()?.ToListBySplit(';');

                if (ids?.Length > 0)
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        string? eleTypeId = ids[i];
                        // Ids of 16 characters or fewer are skipped and give no row.
                        if (eleTypeId.Length > 16)
                        {
                            string? dataCaption =CommonMethod.GetNodeCaptionAndPath(eleTypeId);

                            // A row is added only when the id resolves to a data item in the
                            // current work. Its icon is that item's schema id and its text is the
                            // caption looked up above.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(eleTypeId, out DataItem eleTypeDataItem))
                            {
                                result.Add(new DisplayModel()
                                {
                                    Icon = eleTypeDataItem.SchemaId,
                                    Text = dataCaption,
                                    DataId = eleTypeId
                                });
                            }
                        }
                    }
                }

            }
          
            return result;
        }

        
        /// <summary>
        /// Renders from result, not from val. Clearing first keeps repeated calls from duplicating
        /// rows.
        /// </summary>
        public override void FillEditorContent(Object val)
        {
            itemsControl.Items.Clear();

            foreach (var model in result)
            {
                // The model is set as DataContext, so each row carries its DisplayModel, including
                // DataId for id-based rows.
                StackPanel sp = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    DataContext = model,
                };


                // When no bitmap is registered for the icon key, the row shows only its text.
                if (ImageProvider.Instance().TreeImageList.TryGetValue(model.Icon, out Avalonia.Media.Imaging.Bitmap? icon))
                {
                    sp.Children.Add(new Avalonia.Controls.Image()
                    {
                        Margin = new Thickness(4, 3, 0, 2),
                        Source = icon,
                    });
                }

                sp.Children.Add(new TextBlock()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = Avalonia.Media.TextAlignment.Center,
                    Text = model.Text,
                    Margin = new Thickness(4, 2, 0, 2),
                });
          
                itemsControl.Items.Add(sp);
            }

        }


        /// <summary>
        /// An async void event handler. An empty or unrecognised _controlType does nothing, and
        /// each dialog method catches its own exceptions.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_controlType))
            {
                switch (_controlType)
                {
                    case "TablestylePropertySelectEdit":
                        await ShowPropertyTable();
                        break;
                    case "TreestyleElementTypeMultiSelectEdit":
                        await ShowElementTypeTree();
                        break;
                    case "TablestyleDependencyCriteriaMultiSelectEdit":
                        await ShowDependencyCriteriaEditor();
                        break;
                }
            }

        }

        /// <summary>
        /// 设置依赖关系条件
        /// </summary>
        private async Task ShowDependencyCriteriaEditor()
        {
            // Gathers element types and the current criteria, converts them into call expression
            // specifications for the dialog, and stores the dialog's returned list as JSON.
            try
            {
                DependencyCriteriaManagerViewModel view = new DependencyCriteriaManagerViewModel();
                List<callExpressionSpecification>? callExpressionSpecifications = null;
                List<string>? EleTypeDatas = new List<string>();
                // Each call adds the ids from one property, in order and without duplicates. For
                // example, ElementTypes "a;b" followed by RowElementType "b;c" gives [a, b, c].
                EleTypeDatas = GetElementTypes("ElementTypes", EleTypeDatas);
                EleTypeDatas = GetElementTypes("RowElementType", EleTypeDatas);
                EleTypeDatas = GetElementTypes("ColumnElementType", EleTypeDatas);
                var _currentCustomProp = MainDataDic[name];

                if (_currentCustomProp != null)
                {
                    if (!string.IsNullOrEmpty(_currentCustomProp.PropertyValue?.ToString()))
                    {
                        string? relationIds = _currentCustomProp.PropertyValue?.ToString();

                        // When the stored value is a list of ids, each id is tried first as schema
                        // data and then as a schema property. Ids that match neither are dropped.
                        if (relationIds.IsGuids(out List<string> schemaIds))
                        {
                            List<RelationLineItem> relations = new List<RelationLineItem>();

                            foreach (var schemaId in schemaIds)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(schemaId, out SchemaDataItem schemaData))
                                {
                                    string customId = "";
                                    string name = schemaData.Name;
                                    // A matching customization item supplies the schema id and the
                                    // caption. Without one, SchemaId stays empty and the schema
                                    // name is used as the caption.
                                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out CustomizationItem custom))
                                    {
                                        customId = custom.Id;
                                        name = custom.Caption;
                                    }

                                    RelationLineItem relation = new RelationLineItem()
                                    {
                                        Id = schemaData.Id,
                                        SchemaId = customId,
                                        Caption = name,
                                        IsApply = true,
                                        Direction = "源到目标",
                                        LineColor = Color.Parse("#000000"),
                                        LineWidth = 1,
                                        CriterItemExpType = CriteriaItemType.DataItem,
                                    };

                                    relations.Add(relation);
                                }
                                else if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(schemaId, out SchemaPropertyItem schemaProp))
                                {
                                    // A property-based item uses the property id as both Id and
                                    // SchemaId and leaves IsApply unset.
                                    RelationLineItem relation = new RelationLineItem()
                                    {
                                        Id = schemaProp.Id,
                                        SchemaId = schemaProp.Id,
                                        Caption = schemaProp.NameAs,
                                        Direction = "源到目标",
                                        LineColor = Color.Parse("#000000"),
                                        LineWidth = 1,
                                        CriterItemExpType = CriteriaItemType.CustomProperty,
                                    };
                                    relations.Add(relation);
                                }
                            }
                            callExpressionSpecifications = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(relations, EleTypeDatas);
                        }
                        else
                        {
                            // Otherwise the value is taken as JSON. If any item read as a
                            // RelationLineItem has a non-empty Id, the list is converted. If none
                            // does, the same text is re-read directly as call expression
                            // specifications. An empty or null list leaves
                            // callExpressionSpecifications null.
                            List<RelationLineItem>? dependencyCriterias = JsonConvert.DeserializeObject(relationIds, typeof(List<RelationLineItem>)) as List<RelationLineItem>;
                            if (dependencyCriterias?.Count > 0 && dependencyCriterias != null)
                            {
                                var noGuid = dependencyCriterias.FindAll(o => !string.IsNullOrEmpty(o.Id));
                                if (noGuid.Count > 0)
                                {
                                    callExpressionSpecifications = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(dependencyCriterias, EleTypeDatas);
                                }
                                else
                                {
                                    var CallExpDatas = JsonConvert.DeserializeObject(relationIds, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                                    if (CallExpDatas?.Count > 0)
                                    {
                                        callExpressionSpecifications = CallExpDatas;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // An empty stored value starts the dialog with an empty criteria list.
                        callExpressionSpecifications = new List<callExpressionSpecification>();
                    }
                }

                DependencyCriteriaManagerView w = new DependencyCriteriaManagerView(view);

                // Subscribed before InitData runs, so selection requests from the view model can
                // reach the view's tree.
                view.SetDefaultSelectNodeEntityHandle += w.SetTreeModelSelectedNode;

                //赋值元素类型
                view.EleTypes = EleTypeDatas;
                view.CallExpressionDatas = callExpressionSpecifications;
                // callExpressionSpecifications can still be null here when nothing in the stored
                // value resolved.
                view.InitData(callExpressionSpecifications);

                // Modal, owned by the main window under a classic desktop lifetime; otherwise the
                // owner is null.
                var dialog = await w.ShowDialog<Dictionary<string, object>?>(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);

                if (dialog != null)
                {
                    dialog.ContainsKey("text");

                    // Only the "data" key updates the value. If that entry is not a
                    // List<callExpressionSpecification>, the cast yields null and Json.NET
                    // serialises it as "null".
                    if (dialog.ContainsKey("data"))
                    {
                        string result = Newtonsoft.Json.JsonConvert.SerializeObject((dialog["data"] as List<callExpressionSpecification>));

                        Value = result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console.
                Console.WriteLine("ShowDependencyCriteriaEditor()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns a new list: a copy of EleTypeDatas followed by the non-empty ids from the
        /// keyName property that are not already present. A missing or empty property just returns
        /// the copy.
        /// </summary>
        private List<string> GetElementTypes(string keyName, List<string>? EleTypeDatas)
        {
            List<string> result = new List<string>();

            if (EleTypeDatas?.Count > 0)
            {
                result.AddRange(EleTypeDatas);
            }

            if (MainDataDic.ContainsKey(keyName))
            {
                var _value = MainDataDic[keyName].PropertyValue;

                if (!string.IsNullOrEmpty(_value?.ToString()))
                {
                    List<string>? ElementTypyIds = new List<string>();

                    // An array value is used as is; any other value is split on ';' from its
                    // string form.
                    string[] arr = _value as string[];

                    if (arr != null)
                    {
                        ElementTypyIds = arr.ToList();
                    }
                    else
                    {
                        ElementTypyIds = _value.ToString().ToListBySplit(";").ToList();
                    }

                    if (ElementTypyIds != null)
                    {
                        foreach (string id in ElementTypyIds)
                        {
                            if (!string.IsNullOrEmpty(id) && !result.Contains(id))
                            {
                                result.Add(id);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 树形元素类型编辑器
        /// </summary>
        private async Task ShowElementTypeTree()
        {
            try
            {
                PubControl.ViewModels.ElementTypeMultiSelectionViewModel elementTypeMultiSelection = new ElementTypeMultiSelectionViewModel();
                var _value = MainDataDic[name].PropertyValue;
                // Only stored ids that resolve to data items in the current work are preselected
                // in the tree.
                List<string>? oldIds = _value?.ToString().ToListBySplit(';').ToList() ?? null;
                Dictionary<string, string> oldList = new Dictionary<string, string>();
                if (oldIds != null)
                {
                    foreach (string id in oldIds)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem dataItem))
                        {
                            oldList.Add(id, dataItem.Value);
                        }
                    }
                }
                elementTypeMultiSelection.SelectedDataIds = oldList.Keys.ToList();

                var elementTypeTreeWindow = new ElementTypeMultiSelectionView(elementTypeMultiSelection);
                elementTypeTreeWindow.Title = "选择元素类型";
                var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                var mainWindow = desktop?.MainWindow;
                Dictionary<string, string> dialogResult = await elementTypeTreeWindow.ShowDialog<Dictionary<string, string>>(mainWindow);

                // A null or empty dialog result leaves the value as it was, so this dialog never
                // clears the selection.
                if (dialogResult != null)
                {
                    if (dialogResult?.Count > 0)
                    {
                        // Keys are joined with ';'. For example, {a, b} becomes "a;b", the form
                        // GetDisplayValue splits.
                        string ids = string.Join(";", dialogResult.Keys.ToList());
                        Value = ids;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowElementTypeTree()异常:" + ex.Message);
            }

        }

        /// <summary>
        /// 树形属性类型编辑器
        /// </summary>
        private async Task ShowPropertyTable()
        {
            try
            {
                string? elementTypeIds = null;
                string selectedIds = string.Empty;
                // The edited property decides which element-type property scopes the filter.
                // Property names not listed leave elementTypeIds null, so the warning below is
                // shown.
                switch (name)
                {
                    case "ColumnPropertyFilter":
                        var _ColumnElementTypes = MainDataDic["ColumnElementType"].PropertyValue;
                        elementTypeIds = _ColumnElementTypes == null ? null : _ColumnElementTypes.ToString();
                        break;
                    case "RowPropertyFilter":
                    case "RowFilter":
                    case "Columns":
                    case "HideColumns":
                        var _RowElementTypes = MainDataDic["RowElementType"].PropertyValue;
                        elementTypeIds = _RowElementTypes == null ? null : _RowElementTypes.ToString();
                        break;
                }

                if (string.IsNullOrEmpty(elementTypeIds))
                {
                    SysMessageBox.Show("请选择对应元素类型！", "提示");
                    return;
                }

                // The current selection may be null, and it is passed to InitData as is.
                selectedIds = MainDataDic[name].PropertyValue?.ToString();
                SelectPropertyFilterViewModel attributeTypeTreeViewModel = new SelectPropertyFilterViewModel();

                //赋值元素类型
                attributeTypeTreeViewModel.InitData(elementTypeIds, selectedIds);

                SelectPropertyFilterView attributeTypeTree = new SelectPropertyFilterView(attributeTypeTreeViewModel);
                var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                Window? mainWindow = desktop?.MainWindow;

                string? dialogResult = await attributeTypeTree.ShowDialog<string>(mainWindow);

                // A null result, for example when the dialog closes without returning a string,
                // keeps the existing value.
                if (dialogResult != null)
                {
                    Value = dialogResult;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowPropertyTable()异常:" + ex.Message);
                return;
            }
        }
    }
}
