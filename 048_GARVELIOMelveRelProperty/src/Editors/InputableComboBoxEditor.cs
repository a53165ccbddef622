/*
 * Edits a text property through a text box paired with a drop-down button. The button's menu is
 * rebuilt from the data property access service each time content is filled. Typed text becomes
 * Value only if Validate accepts it, and choosing a menu item sets both Value and the text box.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI;
using System.Collections.Generic;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class InputableComboBoxEditor : GridEditor
    {
        private Grid grid;
        private TextBox textBox;
        private DropDownButton button;
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(50.0, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26.0, GridUnitType.Pixel));
            textBox = new TextBox() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            textBox.TextChanged += TextBox_TextChanged;
            Grid.SetColumn(textBox, 0);
            grid.Children.Add(textBox);
            button = new DropDownButton() { Width = 26.0 };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            editCtl = grid;
        }

        /// <summary>
        /// Setting textBox.Text, whether by the rollback below or by a menu item, raises this
        /// handler again. The equality check ends that round trip, for example a menu pick sets
        /// Value "A" and then Text "A", so the second call returns at once.
        /// </summary>
        private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            if (Value?.ToString() == textBox.Text) { return; }
            if (Validate(textBox.Text))
            {
                Value = textBox.Text;
            }
            else
            {
                // Rejected text is rolled back to the last accepted Value; a null Value clears
                // the text.
                textBox.Text = Value?.ToString();
            }
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return
            [
                    new DisplayModel()
                    {
                        Text = val?.ToString()
                    }
            ];
        }

        public override void FillEditorContent(object val)
        {
            // The menu is replaced only when the service is available, so otherwise the button
            // keeps whatever flyout it had before.
            if(DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataProperty))
            {
                var menu = new MenuFlyout();
                foreach (var item in dataProperty.GetFillDataOfPropertyControl(MainData, SchemaProperty.Control))
                {
                    // Each item is cast to DataProperty inside the command, and its Value is
                    // written to both the property and the text box.
                    menu.Items.Add(new MenuItem() { Header = item.Value, Command = ReactiveCommand.Create(() =>
                    {
                        Value = ((DataProperty)item).Value;
                        textBox.Text = ((DataProperty)item).Value;
                    }) });
                }
                button.Flyout = menu;
            }
            textBox.Text = val?.ToString();
        }
    }
}
