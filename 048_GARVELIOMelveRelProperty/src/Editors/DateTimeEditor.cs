/*
 * Edits a date-time property: a text block shows the value formatted as yyyy-MM-dd HH:mm:ss, and a
 * "..." button opens a date-time selection dialog. A value that does not parse as a date is
 * treated as the id of a data item, and that item's "value" property is shown instead.
 * InstantiatedEditor builds the controls that FillEditorContent and Button_Click use. The dialog's
 * choice is stored through Value, and then the properties of MainData are shown again.
 */
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;

using GARVELIO.MelveRel.Property.Views;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class DateTimeEditor : GridEditor
    {
        private Avalonia.Controls.Grid grid;
        private Avalonia.Controls.TextBlock textBlock;
        private Avalonia.Controls.Button button;

        public override void InstantiatedEditor()
        {
            grid = new Avalonia.Controls.Grid();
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
            editCtl = grid;
        }

        /// <summary>
        /// This reads MainData's property named by name rather than val, and always returns exactly
        /// one entry, with empty text when nothing resolves.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            var valueValue = string.Empty;
            if (Extend.ExtendMethodService.TryGetDataProperty(MainData, name, out global::MelveRel.AppFrame.Interface.DataProperty dataProperty))
            {
                // Parsing as a date comes first, so a literal date string is formatted and never
                // looked up as an id. DateTime.TryParse follows the current culture.
                if (DateTime.TryParse(dataProperty?.Value?.ToString(), out DateTime date))
                {
                    valueValue = date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataProperty?.Value?.ToString(), out global::MelveRel.AppFrame.Interface.DataItem dataItem) && Extend.ExtendMethodService.TryGetDataProperty(dataItem, "value", out global::MelveRel.AppFrame.Interface.DataProperty dataValue))
                {
                    valueValue = dataValue.Value;
                }
            }
            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text = valueValue
                }
            };
        }

        public override void FillEditorContent(object val)
        {
            var valueValue = string.Empty;
            // This is the same two-step resolution applied to val, and the text becomes empty when
            // neither step succeeds.
            if (DateTime.TryParse(val?.ToString(), out DateTime date))
            {
                valueValue = date.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, val?.ToString(), out global::MelveRel.AppFrame.Interface.DataItem dataItem) && Extend.ExtendMethodService.TryGetDataProperty(dataItem, "value", out global::MelveRel.AppFrame.Interface.DataProperty dataValue))
            {
                valueValue = dataValue.Value;
            }
            textBlock.Text = valueValue;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ViewModels.FormSelectDateTimeViewModel();
            var pro = new FormSelectDateTimeView(vm);
            // The dialog is seeded with MainData and the pending newValue.
            vm.InitControlData(MainData, newValue?.ToString());
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow;
            var result = await pro.ShowDialog<Ursa.Controls.DialogResult>(mainWindow);
            // Only an OK result stores anything. What is stored is the dialog's selected data id,
            // which is why the display methods can resolve ids as well as dates.
            if (result == Ursa.Controls.DialogResult.OK)
            {
                Value = vm.SelectDataId;
                DataService.GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
            }
        }
    }
}
