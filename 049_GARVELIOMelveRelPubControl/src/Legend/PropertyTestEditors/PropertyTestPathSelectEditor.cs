/*
 * Property test editor for a file path: a grid holding a stretching text box and a narrow "..."
 * button is built once and reused. Typed text reaches Value on Enter or when the box loses focus.
 * The button opens the platform file picker and writes a chosen local path into both the box and
 * Value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    /// 路径属性编辑器：文本框输入路径，"..." 按钮选择文件；回车或失去焦点时提交
    /// </summary>
    public class PropertyTestPathSelectEditor : PropertyTestEditor
    {
        Grid grid;
        TextBox textBox;

        public override void InstantiatedEditor()
        {
            if (grid == null)
            {
                grid = new Grid();
                // The star column holds the text box; the fixed 26-pixel column matches the
                // button's width.
                grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
                grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
                textBox = new TextBox { VerticalAlignment = VerticalAlignment.Center };
                textBox.LostFocus += (s, e) => Value = textBox.Text;
                textBox.KeyDown += (s, e) =>
                {
                    if (e.Key == Avalonia.Input.Key.Enter) Value = textBox.Text;
                };
                grid.Children.Add(textBox);
                var button = new Button { Content = "...", Width = 26, Padding = new Thickness(0) };
                Grid.SetColumn(button, 1);
                button.Click += async (s, e) =>
                {
                    // The storage provider comes from the top level hosting the grid; a grid not
                    // yet attached gives null, and the click does nothing.
                    var storage = TopLevel.GetTopLevel(grid)?.StorageProvider;
                    if (storage == null) return;
                    var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = false });
                    // Cancelling the picker, or choosing a file with no local path, leaves the
                    // text and Value unchanged.
                    var path = files.FirstOrDefault()?.TryGetLocalPath();
                    if (path != null)
                    {
                        textBox.Text = path;
                        Value = path;
                    }
                };
                grid.Children.Add(button);
            }
            editCtl = grid;
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>() { new AdornmentDisplayModel() { Text = val?.ToString() } };
        }

        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
        }
    }
}
