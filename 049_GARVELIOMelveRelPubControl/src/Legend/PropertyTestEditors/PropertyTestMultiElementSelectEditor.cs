/*
 * Shows a multi-valued property as a vertical list of icon-and-caption entries beside a "..."
 * button that opens a selection dialog. GetDisplayValue turns the inherited newValue into display
 * models stored in the shared result list. FillEditorContent then builds one row per model from
 * that list, so it shows whatever the last GetDisplayValue call produced. A tunnelling pointer
 * handler records where the user last pressed inside the editor, and the checkbox dialog is placed
 * from that point. Both dialogs report back by assigning the inherited Value; the tree dialog
 * writes a semicolon-joined id string.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using static MelveRel.AppFrame.Core.Extends.CustomizationExtend;
using static MelveRel.AppFrame.Core.Extends.DataExtends;
using static MelveRel.DiagramMap.Core.Common.DiagramExtend;
using static MelveRel.AppFrame.Core.Extends.MetaDiagramExtend;
using static MelveRel.AppFrame.Core.Extends.SchemaExtends;
using static MelveRel.AppFrame.Core.SingleApp;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestMultiElementSelectEditor : PropertyTestEditor
    {
        Grid grid;
        ItemsControl itemsControl;
        Button button;
        /// <summary>
        /// Shared between GetDisplayValue, which clears and refills it on every call, and
        /// FillEditorContent, which only reads it; the list GetDisplayValue returns is this same
        /// instance, so later calls clear it.
        /// </summary>
        List<AdornmentDisplayModel> result = new List<AdornmentDisplayModel>();//条件或者特性
        /// <summary>
        /// Screen-space point of the last press inside the editor; it stays at the default (0,0)
        /// until the first press is seen.
        /// </summary>
        PixelPoint MousePosition;
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The star column takes the width left over after the fixed 26-pixel column, which
            // matches the button's Width.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            itemsControl = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(itemsControl, 0);
            grid.Children.Add(itemsControl);

            button = new Button { Content = "...", Width = 26, VerticalAlignment = VerticalAlignment.Top, Padding = new Thickness(0) };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            button.Click += Button_Click;

            editCtl = grid;
            // Tunnel routing lets the grid see a press before child controls such as the button
            // handle it, so a click on "..." updates MousePosition before Click fires.
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        }

        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The point is converted to screen coordinates because the dialog position it later
            // feeds is set in screen space.
            var point = e.GetPosition(editCtl);
            var globalPoint = editCtl.PointToScreen(point);
            MousePosition = globalPoint;
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            // Only the two names listed here take the id and JSON path; every other property name
            // is read as a semicolon-separated list of data ids. The method reads the inherited
            // newValue, not its val parameter.
            List<string> addressSchemaIds = new List<string>();
            addressSchemaIds.Add("relationCriterion");
            addressSchemaIds.Add("dependencyCriteria");
            result.Clear();

            if (addressSchemaIds.Contains(name) && newValue != null)
            {
                try
                {
                    List<string> ids = null;
                    // When the value parses as ids, each id is tried first as a schema data item,
                    // where a matching customization item overrides icon and caption, then as a
                    // schema property; an id matching neither adds no entry.
                    if (GeneralExtensionClass.IsGuids(newValue.ToString(), out ids))
                    {
                        foreach (var id in ids)
                        {
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, id, out SchemaDataItem schemaItem))
                            {
                                var icon = "";
                                var text = schemaItem.NameAs;
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, id, out CustomizationItem custom))
                                {
                                    icon = custom.Id;
                                    text = custom.Caption;
                                }
                                result.Add(new AdornmentDisplayModel() { Icon = icon, Text = text });
                            }
                            else if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, id, out SchemaPropertyItem spIt))
                            {
                                result.Add(new AdornmentDisplayModel() { Icon = spIt.Id, Text = spIt.NameAs });
                            }
                        }

                    }
                    else
                    {
                        // Otherwise the value is read as JSON: first as relation lines, and then,
                        // if none of them has a non-empty Id, as call expressions. Any exception,
                        // such as for text that is not JSON, is caught, and entries added before
                        // it stay in result.
                        List<RelationLineItem> relationLine = JsonConvert.DeserializeObject<List<RelationLineItem>>(newValue?.ToString());
                        if (relationLine?.Count > 0 && relationLine != null)
                        {
                            // One non-empty Id is enough for every line to be shown, including
                            // lines whose Id is empty, and the method returns here without trying
                            // call expressions.
                            if (relationLine.FindAll(o => !string.IsNullOrEmpty(o.Id)).Count > 0)
                            {
                                foreach (var rl in relationLine)
                                {
                                    string text = rl.Caption;
                                    // Caption order: a customization found by the line's Id, else
                                    // one found by its SchemaId, else the line's own Caption.
                                    if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, rl.Id, out CustomizationItem custom))
                                    {
                                        text = custom.Caption;
                                        if (string.IsNullOrEmpty(rl.SchemaId))
                                        {
                                            // A missing SchemaId is taken from the customization
                                            // so the entry still gets an icon id; this changes
                                            // only the objects just deserialized, not newValue.
                                            rl.SchemaId = custom.Id;
                                        }
                                    }
                                    else if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, rl.SchemaId, out CustomizationItem custom1))
                                    {
                                        text = custom1.Caption;
                                    }
                                    rl.Caption = text;
                                    result.Add(new AdornmentDisplayModel() { Icon = rl.SchemaId, Text = rl.Caption });
                                }
                                return result;
                            }
                        }
                        // The same text is parsed again as call expressions; each name the service
                        // returns is shown with the Class schema icon.
                        var callExpressions = JsonConvert.DeserializeObject(newValue?.ToString(), typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                        if (callExpressions?.Count > 0)
                        {
                            List<string> chs = CallExpressionSpecDataService.Instance().GetCallExpressionDataName(callExpressions, out List<string> callIds);
                            if (chs?.Count > 0)
                            {
                                foreach (var ch in chs)
                                {
                                    result.Add(new AdornmentDisplayModel() { Icon = "Class".ToSchemaId(), Text = ch });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // For example "idA;idB" yields two ids, each looked up in the current work; ids of
                // 16 characters or fewer are skipped without a lookup.
                var dataIds = newValue?.ToString()?.ToListBySplit(';');
                if (dataIds != null && dataIds.Length > 0)
                {
                    for (int i = 0, j = dataIds.Length; i < j; i++)
                    {
                        var dataId = dataIds[i];
                        if (dataId.Length > 16)
                        {
                            // A data item takes precedence over a diagram; its caption comes from
                            // ExtendMethodService and its schema id serves as the icon.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem))
                            {
                                string text = ExtendMethodService.GetCaptionOfNode(dataItem);
                                result.Add(new AdornmentDisplayModel() { Icon = dataItem.SchemaId, Text = text, DataId = dataId });
                            }
                            else
                            {
                                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataId, out MetaDiagram metaDiagram))
                                {
                                    // A repeated diagram id is added once, while a data id
                                    // repeated in the input is added once per occurrence, since
                                    // the data item branch has no such check.
                                    if (result.Find(a => a.DataId == dataId) == null)
                                    {
                                        result.Add(new AdornmentDisplayModel() { Icon = metaDiagram.Id, Text = metaDiagram.Caption, DataId = dataId });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        public override void FillEditorContent(object val)
        {

            // Rows are rebuilt from result rather than from val, so the display depends on the
            // preceding GetDisplayValue call; clearing first stops rows piling up across
            // refreshes.
            itemsControl.Items.Clear();
            foreach (AdornmentDisplayModel adm in result)
            {
                StackPanel panel = new StackPanel() { Orientation = Avalonia.Layout.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                panel.DataContext = adm;
                // The image is looked up by schema id and data id; when none is found the row
                // shows its text only.
                Bitmap bitmap = ImageProvider.Instance().GetImageBySchemaId(adm.Icon, adm.DataId);
                if (bitmap != null)
                {
                    Image image = new Image { Source = bitmap, Margin = new Thickness(4, 3, 0, 2) };
                    panel.Children.Add(image);
                }

                TextBlock text = new TextBlock { Text = adm.Text, Margin = new Thickness(4, 2, 0, 2), VerticalAlignment = VerticalAlignment.Center, TextAlignment = Avalonia.Media.TextAlignment.Center };
                panel.Children.Add(text);

                itemsControl.Items.Add(panel);
            }
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            PixelPoint location = b.PointToScreen(new Point(0, 0));
    

            // Only the control type "CheckBoxMultiSelectEdit" uses the checkbox dialog, placed
            // from the last recorded press; any other type opens the project tree dialog.
            if (SchemaProperty.Control.ControlType == "CheckBoxMultiSelectEdit")
            {
                await ShowCheckBoxMultiSelectAsync(MousePosition);
            }
            else
            {
                await ShowTreeMultiSelectAsync();
            }
        }
        private async Task ShowCheckBoxMultiSelectAsync(PixelPoint point)
        {
            try
            {
                // The current selection comes from newValue split on ';'; a null newValue leaves
                // SelectIds null.
                MultipleCheckBoxSelectEditorViewModel vm = new MultipleCheckBoxSelectEditorViewModel()
                {
                    IsElementType = true,
                    ElementTypeIds = ElementTypes,
                    SelectIds = newValue?.ToString()?.ToListBySplit(";")?.ToList()
                };
                
                vm.InitData(name, SchemaProperty.Control, null);
                vm.SchemaNameAs = SchemaProperty.NameAs;

                var dialog = new MultipleCheckBoxSelectEditorView(vm)
                {
                    Title = $"选择{SchemaProperty.NameAs}"
                };
                // The dialog's Width and Height are passed with the press point to
                // ClampPopupPosition, whose result sets where the dialog opens.
                dialog.Position = PopupWindowClass.ClampPopupPosition(editCtl, point, (int)dialog.Width, (int)dialog.Height);

                // The main window is the owner only under a classic desktop lifetime; otherwise
                // null is passed.
                DialogResult result = await dialog.ShowDialog<DialogResult>(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
                // Only OK writes the selection back; any other result leaves Value as it was.
                if (result == DialogResult.OK)
                {
                    Value = vm.SelectDataIds;
                }


            }
            catch (Exception ex)
            {
                // Exceptions from building or showing the dialog are written to the console
                // instead of propagating out of the click handler.
                Console.WriteLine("ShowMutilSelect异常:" + ex.Message);
            }
        }
        private async Task ShowTreeMultiSelectAsync()
        {
            IDataPropertyAccess ida;
            DataAccessService.GetProxy().GetService(out ida);
            // The tree shows only items of the control's DataSourceType and preselects the ids in
            // Value split on ';'.
            MultiSelectionViewModel vm = new MultiSelectionViewModel()
            {
                FilterSchemaIds = new List<string>() { SchemaProperty.Control.DataSourceType },
                SelectedDataIds = Value?.ToString()?.ToListBySplit(';')?.ToList(),
                MainData = null,
                PropertyKey = name,
            };
            ProjectTreeMultiSelectionView dlg = new ProjectTreeMultiSelectionView(vm);
            dlg.Title = $"选择{SchemaProperty.NameAs}";
            var result = await dlg.ShowDialog<List<string>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            // A null result leaves Value unchanged; a list such as ["a","b"] becomes "a;b", and an
            // empty list becomes an empty string.
            if (result != null)
            {
                Value = string.Join(";", result);
            }
        }
        private async Task ShowDependencyCriteriaEditor()
        {
           
        }
        private async Task ShowDiagramingTypeTreeAsync()
        {
         
        }
        private async Task ShowPropertyTreeAsync()
        {
          
        }
        private async Task ShowStandardExpertSetViewAsync()
        {
           
        }

    }
}
