/*
 * Edits a color style value shown as text beside a "..." button that opens a modal color dialog. A
 * tunnelling pointer-pressed handler on the whole grid records a screen position before the
 * button's click runs, and the click handler uses that position to place the dialog. The dialog is
 * seeded from the current value parsed as a color, with black when there is no value. On OK the
 * chosen color becomes Value. FillEditorContent and GetDisplayValue both show the value's ToString
 * text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.StyleEditors
{
    public class StyleColorEditor : StyleEditor
    {
        private Popup pu = null!;
        private ColorView colorView = null!;

        private Grid grid = null!;

        private TextBlock textBlock = null!;
        private Button button = null!;
        /// <summary>
        /// Screen position in pixels where the dialog opens. It is refreshed on every press inside
        /// the editor.
        /// </summary>
        private PixelPoint MousePosition;
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The text takes the remaining width. The second column is a fixed 26 pixels, matching
            // the button's width.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            textBlock = new TextBlock
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);

            button = new Button
            {
                Content = "...",
                Width = 26,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            button.Click += Button_Click;

            this.editCtl = grid;

            // Tunnel routing lets the grid receive the press before the button handles it, so
            // MousePosition is already set when Button_Click runs.
            this.editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        }

        public override void FillEditorContent(object? val)
        {
            try
            {
                textBlock.Text = val?.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            return
            [
                new DisplayModel(){
                        Text= val?.ToString()
                }
            ];
        }
        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var mousePosition = e.GetPosition(editCtl);
            var screenPoint = editCtl.PointToScreen(mousePosition);
            // The press point is converted to screen coordinates and passed with a 420 by 500 size
            // to ClampPopupPosition, and the result becomes the dialog's position.
            MousePosition = PopupWindowClass.ClampPopupPosition(editCtl, screenPoint, 420, 500);
        }
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                ColorSelectEditorViewModel vm = new ColorSelectEditorViewModel();
                Color color = Colors.Black;

                // With a null value the starting color stays black; otherwise the value's text is
                // parsed.
                if (this._value != null)
                {
                    Color.TryParse(this._value?.ToString(), out color);
                }
                ColorSelectEditorView colorSelectEditorView = new ColorSelectEditorView(vm)
                {
                    MinHeight = 500,
                    MinWidth = 400,
                    Title = "选择颜色",
                    Position = MousePosition,
                };
                // Subscribed before InitDefaultColor is called, so any DefaultColorChanged raised
                // during that call reaches the view.
                vm.DefaultColorChanged += colorSelectEditorView.SetColorViewDefaultValue;
                vm.InitDefaultColor(color);


                var mainWnd = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                // The main window comes from the classic desktop lifetime. Awaiting the dialog
                // suspends this handler until the dialog closes.
                var res = await colorSelectEditorView.ShowDialog<DialogResult>(mainWnd);

                if(res == DialogResult.OK)
                {
                    var mColor = vm.SelectedColor;
                    vm.SelectedColor.ToUInt32();
                    // Value receives the Color itself, not its text, so its later ToString output
                    // is what the editor displays.
                    this.Value = vm.SelectedColor;
                }
                vm = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"图元样式颜色选择编辑器异常:{ex.Message}");
            }
        }
        
        /// <summary>
        /// Writes each color picked in the ColorView straight into Value and tints the text block
        /// with it. It is attached only inside InitColorView.
        /// </summary>
        private void OnColorChanged(object? sender, ColorChangedEventArgs e)
        {
            this.Value = e.NewColor;
            textBlock.Background = new SolidColorBrush(e.NewColor);
        }
        /// <summary>
        /// Builds a light-dismiss popup holding an RGBA ColorView, with alpha after the hex digits,
        /// anchored 5 pixels below the button. The popup is added to the grid so it lives in the
        /// editor's visual tree.
        /// </summary>
        private void InitColorView()
        {
            colorView = new ColorView()
            {
                IsAlphaEnabled = true,
                IsColorModelVisible = true,
                IsColorSpectrumSliderVisible = true,
                IsComponentSliderVisible = true,
                ColorModel = ColorModel.Rgba,
                Palette = new MaterialHalfColorPalette(),
                HexInputAlphaPosition = AlphaComponentPosition.Trailing,
            };

            colorView.ColorChanged += OnColorChanged;

            var border = new Border()
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = colorView,
                MinWidth = 200,
                MinHeight = 270
            };

            pu = new Popup
            {
                PlacementTarget = button,
                Placement = PlacementMode.Bottom,
                HorizontalOffset = 0,
                VerticalOffset = 5,
                IsOpen = false,
                IsLightDismissEnabled = true,
                Child = border
            };
            grid.Children.Add(pu);
        }
    }
}
