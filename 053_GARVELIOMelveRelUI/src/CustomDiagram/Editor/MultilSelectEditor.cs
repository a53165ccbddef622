/*
 * Edits a comma-separated list of values. The values are shown as a column of text items next to a
 * "..." button. Pressing the button opens a multi-select dialog placed near the last pointer
 * press, and on OK the joined selections become Value. The pointer-press handler has to record the
 * position before the button's Click fires. GetDisplayValue splits newValue into the shared result
 * list, and FillEditorContent draws whatever that list currently holds, so GetDisplayValue has to
 * run before FillEditorContent.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using MelveRel.AppFrame.Core.Extends;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.Editors;
using Avalonia;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class MultilSelectEditor : PropertyEditor
    {
        private Grid grid;
        private ItemsControl itemsControl;
        private Button button;

        public override void InstantiatedEditor()
        {

            grid = new Grid();
            // The star column holds the item list and the fixed 26-pixel column matches the
            // button's Width of 26.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            itemsControl = new ItemsControl()
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(itemsControl, 0);
            grid.Children.Add(itemsControl);

            button = new Button
            {
                Content = "...",
                Width = 26,
                VerticalAlignment = VerticalAlignment.Top,
                Padding = new Thickness(0)
            };

            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            button.Click += Button_Click;
            editCtl = grid;
            // Tunnel routing runs this handler on the way down to the pressed child, before the
            // button itself handles the press. Presses on the button therefore update
            // MousePosition before its Click is raised.
            editCtl.AddHandler(
                Avalonia.Input.InputElement.PointerPressedEvent,
                OnPointerPressed,
                Avalonia.Interactivity.RoutingStrategies.Tunnel,
                handledEventsToo: false
            );
        }

        private void OnPointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var pos = e.GetPosition(editCtl);                  // 控件内坐标
            // Converted to screen pixels because the dialog's Position is in screen coordinates,
            // not coordinates within the control.
            PixelPoint screenPos = editCtl.PointToScreen(pos);
            MousePosition = screenPos;

        }
        /// <summary>
        /// Stays at the default (0,0) until the first pointer press, for example when the button is
        /// triggered without a mouse.
        /// </summary>
        PixelPoint MousePosition;
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = new FontStyleMutilSelectViewModel();
            // The view model gets the whole shared property dictionary plus this editor's property
            // name, so it can read the current selection itself.
            vm.InitData(MainDataDic, name);
            FontStyleMutilSelectView dialg = new FontStyleMutilSelectView(vm);
            // ClampPopupPosition receives the dialog's size as whole pixels so the dialog can be
            // fitted around the recorded point.
            dialg.Position = PopupWindowClass.ClampPopupPosition(editCtl, MousePosition, (int)dialg.Width, (int)dialg.Height);
            // The main window is the owner only under a classic desktop lifetime; otherwise null
            // is passed as the owner.
            var ret = await dialg.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classicLifetime ? classicLifetime.MainWindow : null);
            if (ret == Ursa.Controls.DialogResult.OK)
            {
                // For example, selections "Bold" and "Italic" become "Bold,Italic". Any result
                // other than OK leaves Value untouched.
                string changed = string.Join(',', vm.Selections);
                Value = changed;
            }
        }
        /// <summary>
        /// A single list instance is reused: each GetDisplayValue call clears and refills it and
        /// returns this same object, so an earlier returned list changes on the next call.
        /// </summary>
        private List<DisplayModel> result = new List<DisplayModel>();

        public override void FillEditorContent(object val)
        {
            itemsControl.Items.Clear();
            foreach (var item in result)
            {
                var stackPanel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal }
                ;
                stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                stackPanel.VerticalAlignment = VerticalAlignment.Center;
                stackPanel.DataContext = item;

                stackPanel.Children.Add(new TextBlock { Text = item.Text, Margin = new Thickness(4, 2, 0, 2), VerticalAlignment = VerticalAlignment.Center, TextAlignment = Avalonia.Media.TextAlignment.Center });
                itemsControl.Items.Add(stackPanel);
            }
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // The val argument is ignored; the split always uses the editor's current newValue.
            result.Clear();
            // When newValue is null, the pattern does not match and the method returns an empty
            // list.
            if (newValue?.ToString().ToListBySplit(',') is string[] ids)
            {
                if (ids != null && ids.Length > 0)
                {
                    foreach (var item in ids)
                    {
                        result.Add(new DisplayModel
                        {
                            Text = item
                        });
                    }
                }
            }
            return result;
        }
    }
}
