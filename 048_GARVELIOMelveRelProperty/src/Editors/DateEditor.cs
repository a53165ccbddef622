/*
 * Edits a property whose value is the id of a schema property or data item, showing that item's
 * caption in a text block beside a "..." button that opens a project-tree single-selection dialog.
 * InstantiatedEditor must run before FillEditorContent and Button_Click, because it creates the
 * grid, text block and button they use. GetDisplayValue and FillEditorContent look the stored id
 * up first as a schema property and then as a data item. A choice made in the dialog is written
 * through Value, and the property group is then refreshed so the new caption shows.
 */
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class DateEditor : GridEditor
    {
        private Avalonia.Controls.Grid grid;
        private Avalonia.Controls.TextBlock textBlock;
        private Avalonia.Controls.Button button;

        public override void InstantiatedEditor()
        {
            grid = new Avalonia.Controls.Grid();
            // The star column gives the text all remaining width, while the fixed 26-pixel column
            // matches the button's width.
            grid.ColumnDefinitions.Add(new Avalonia.Controls.ColumnDefinition(50, Avalonia.Controls.GridUnitType.Star));
            grid.ColumnDefinitions.Add(new Avalonia.Controls.ColumnDefinition(26, Avalonia.Controls.GridUnitType.Pixel));
            textBlock = new Avalonia.Controls.TextBlock()
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            Avalonia.Controls.Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);
            button = new Avalonia.Controls.Button()
            {
                Content = "...",
                Width = 26,
                Padding = new Avalonia.Thickness(0)
            };
            Avalonia.Controls.Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            button.Click += Button_Click;
            // Handing the grid to the inherited editCtl makes it the control the base editor
            // presents.
            editCtl = grid;
        }

        /// <summary>
        /// Returns a one-element list with caption and id, or null when no lookup succeeds.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // With AdditionalFeature 1 the val argument is ignored and a chain is followed
            // instead: the schema property named by AdditionalTarget, then MainData's property of
            // that name, then the data item whose id is that property's value. A failure at any
            // step falls through to the null return.
            if (SchemaProperty.AdditionalFeature == 1)
            {
                if (global::MelveRel.AppFrame.Core.Extends.SchemaExtends.TryGetSchemaPropertyBy(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, SchemaProperty.AdditionalTarget, out global::MelveRel.AppFrame.Interface.SchemaPropertyItem schemaPropertyItem)
                && Extend.ExtendMethodService.TryGetDataProperty(MainData, schemaPropertyItem.Name, out global::MelveRel.AppFrame.Interface.DataProperty dataProperty)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataProperty.Value, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    // As a side effect, the resolved id also becomes the pending newValue.
                    newValue = dataItem.Id;
                    return new List<DisplayModel>()
                    {
                        new DisplayModel()
                        {
                            Text = CommonMethod.GetNodeCaptionAndPath(dataItem.Id),
                            DataId = dataItem.Id
                        }
                    };
                }
            }
            else
            {
                // The schema property check runs first, so an id that matches both kinds is shown
                // by the schema property's NameAs.
                if (global::MelveRel.AppFrame.Core.Extends.SchemaExtends.TryGetSchemaPropertyBy(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, val?.ToString(), out global::MelveRel.AppFrame.Interface.SchemaPropertyItem schemaPropertyItem))
                {
                    return new List<DisplayModel>()
                    {
                        new DisplayModel()
                        {
                            Text = schemaPropertyItem.NameAs,
                            DataId = schemaPropertyItem.Id
                        }
                    };
                }
                if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, val?.ToString(), out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    return new List<DisplayModel>()
                    {
                        new DisplayModel()
                        {
                            Text = CommonMethod.GetNodeCaptionAndPath(dataItem.Id),
                            DataId = dataItem.Id
                        }
                    };
                }
            }
            // Reached when every lookup fails, on either branch.
            return null;
        }

        public override void FillEditorContent(object val)
        {
            // For the owner property, the button is disabled when MainData's owner id equals this
            // fixed string, and nothing in this class enables it again.
            if (name == "owner" && MainData.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                button.IsEnabled = false;
            }
            // This uses the same lookup order as GetDisplayValue, and if neither lookup matches,
            // the text block keeps whatever text it had.
            if (global::MelveRel.AppFrame.Core.Extends.SchemaExtends.TryGetSchemaPropertyBy(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, val?.ToString(), out global::MelveRel.AppFrame.Interface.SchemaPropertyItem schemaPropertyItem))
            {
                textBlock.Text = schemaPropertyItem.NameAs;
            }
            else if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, val?.ToString(), out global::MelveRel.AppFrame.Interface.DataItem dataItem))
            {
                textBlock.Text = CommonMethod.GetNodeCaptionAndPath(dataItem.Id);
            }
        }

        /// <summary>
        /// Builds the selection filter from the property name, shows the dialog modally over the
        /// main window, and stores the returned id.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = new PubControl.ViewModels.SingleSelectionViewModel();
            vm.IncludeUnspecified = true;
            // For owner, the item itself and its current owner are excluded, the item's id is
            // passed as ClipDatas, and the unspecified entry is not offered.
            if (name == "owner")
            {
                vm.ExceptDatas = new List<string>() { MainData.OwnerId, MainData.Id };
                vm.ClipDatas = new List<string>() { MainData.Id };
                vm.IncludeUnspecified = false;
                List<string> filterSchemaIds = null;
                // Allowed owner schemas come from the customization, and the current owner's
                // schema is added to that list. If no list exists and the item's schema
                // generalizes Diagram, only Package and Class are allowed; otherwise
                // FilterSchemaIds stays unset.
                if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.TryGetPossibleOwners(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, MainData.SchemaId, out filterSchemaIds))
                {
                    vm.FilterSchemaIds = filterSchemaIds;
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, MainData.OwnerId, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                    {
                        vm.FilterSchemaIds.Add(dataItem.SchemaId);
                    }
                }
                else if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Diagram"), false, false))
                {
                    vm.FilterSchemaIds = new List<string>()
                    {
                        global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Package"),
                        global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Class")
                    };
                }
            }
            else
            {
                // Every property other than owner takes its filter from the control's data source
                // settings.
                vm.FilterSchemaIds = GetFilterSchemaIds(SchemaProperty.Control.DataSourceType, name);
            }
            vm.MainData = MainData;
            vm.PropertyKey = name;
            var pro = new PubControl.Views.ProjectTreeSingleSelectionView(vm);
            pro.Title = "选择" + SchemaProperty.NameAs;
            // This is null outside a classic desktop lifetime, and the null owner is still passed
            // to ShowDialog.
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow;
            // A null result leaves the value and the display untouched.
            var result = await pro.ShowDialog<string>(mainWindow);
            if (result != null)
            {
                Value = result;
                // PropertyGroupData is refreshed when it is set; otherwise MainData is refreshed.
                DataService.GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
            }
        }
        /// <summary>
        /// executionTarget always gets the same five schemas. Otherwise the control's
        /// DataSourceType is split by IsGuids into several ids, or used whole as a single schema id
        /// when it does not qualify.
        /// </summary>
        private List<string> GetFilterSchemaIds(string datasourceType, string propertyName)
        {
            if (propertyName == "executionTarget")
            {
                return new List<string>()
                {
                    global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Activity"),
                    global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("StateMachine"),
                    global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Interaction"),
                    global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("Class"),
                    global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("InstanceSpecification")
                };
            }
            else
            {
                return CommonClass.GeneralExtensionClass.IsGuids(SchemaProperty.Control.DataSourceType, out List<string> filterSchemaIds) ? filterSchemaIds : new List<string>() { SchemaProperty.Control.DataSourceType };
            }
        }
    }
}
