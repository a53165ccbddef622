/*
 * Displays a list of icon-and-text DisplayModel rows carried by the value itself. In read-only
 * mode, the default, the edit control is a bare ItemsControl. Otherwise it is a grid whose "..."
 * button passes the editor to SelectedButtonClickAction. InitDefaultValue stores such a list as
 * newValue, and both GetDisplayValue and FillEditorContent accept only a List<DisplayModel>.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class TableMultiElementReadonlyEditor : GridEditor
    {
        public Action<TableMultiElementReadonlyEditor> SelectedButtonClickAction;
        private Grid grid;
        private ItemsControl itemsControl;
        private Button button;

        private bool IsReadOnly { get; set; }
        public TableMultiElementReadonlyEditor(bool isReadOnly = true) : base()
        {
            IsReadOnly = isReadOnly;
        }

        public override void InstantiatedEditor()
        {
            if (IsReadOnly)
            {
                // The read-only branch reuses one ItemsControl across calls, while the editable
                // branch builds a new grid, list and button every time.
                if(itemsControl == null)
                {
                    itemsControl = new ItemsControl() ;
                }
                editCtl = itemsControl;
            }
            else
            {
                grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
                grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

                itemsControl = new ItemsControl() { VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(itemsControl, 0);
                grid.Children.Add(itemsControl);

                button = new Button() { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
                Grid.SetColumn(button, 1);
                grid.Children.Add(button);
                button.Click += Button_Click;
                editCtl = grid;
            }
        }    

        private void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            SelectedButtonClickAction?.Invoke(this);
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // Any other value, null included, yields null rather than an empty list.
            if(val is List<DisplayModel> list)
            {
                return list;
            }
            return null;
        }

        public override void FillEditorContent(object val)
        {            
            // Cleared first, so a value that is not a list of models leaves the control empty.
            itemsControl.Items.Clear();
            if(val is List<DisplayModel> values)
            {
                foreach(DisplayModel display in values)
                {
                    StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
                    panel.VerticalAlignment = VerticalAlignment.Center;
                    // When no image is found for the schema id and data id, the row shows only the
                    // text.
                    Bitmap? bmp = ImageProvider.Instance().GetImageBySchemaId(display.Icon, display.DataId);
                    if (bmp != null)
                    {
                        Image image = new Image() { Source = bmp };
                        panel.Children.Add(image);
                    }
                    panel.Children.Add(new TextBlock() { Text = display.Text });
                    itemsControl.Items.Add(panel);
                }
            }           
        }


        public void InitDefaultValue(List<DisplayModel> displays)
        {
            this.newValue = displays;
        }
    }
}
