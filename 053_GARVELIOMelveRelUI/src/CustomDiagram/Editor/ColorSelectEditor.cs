/*
 * Edits a color property as text plus a "..." button that opens a modal color picker. A tunnelling
 * pointer-press handler records a clamped screen position on each press inside the editor, and
 * Button_Click later places the picker window there, so the press must be seen before the click.
 * The picker starts from the current color text, and only an OK result writes the chosen color to
 * Value. FillEditorContent and GetDisplayValue just show the value's text.
 */
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ursa.Controls;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class ColorSelectEditor : PropertyEditor
    {
        #region 字段和属性

        private Grid grid;
        private TextBlock textBlock;
        private Button button;

        private PixelPoint MousePosition;
        #endregion
        public override void InstantiatedEditor()
        {
            grid = new Avalonia.Controls.Grid();
            // The first column takes the remaining width for the text; the second is a fixed 26
            // pixels, matching the button's width.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);
            button = new Button() { Content = "...", Width = 26, Padding = new Thickness(0) };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            button.Click += Button_Click;

            this.editCtl = grid;
            // Tunnel routing lets the grid see the press on its way down to the button, before the
            // button handles it, so MousePosition is current when the dialog opens.
            editCtl.AddHandler(
                Control.PointerPressedEvent,
                OnPointerPressed,
                RoutingStrategies.Tunnel,
                handledEventsToo: false);
        }
        private void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // The press point is taken relative to the editor, converted to screen pixels and
            // passed with two fixed sizes to ClampPopupPosition, whose result becomes the dialog
            // position.
            var point = e.GetPosition(this.editCtl);
            var screenPoint = this.editCtl.PointToScreen(point);
            MousePosition = GARVELIO.MelveRel.CommonClass.PopupWindowClass.ClampPopupPosition(
                this.editCtl,
                screenPoint,
                420,
                500);

        }
        /// <summary>
        /// 给控件赋值
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object? val)
        {
            try
            {
                // If InstantiatedEditor has not run, textBlock is null and the exception is
                // written to the console instead of propagating.
                this.textBlock.Text = val?.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// 显示的值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ColorSelectEditorViewModel viewModel = new ColorSelectEditorViewModel();
                Color defaultColor = Colors.Black;
                // Black remains only when newValue is null; otherwise TryParse always assigns its
                // out argument, so an unparsable text replaces black with whatever TryParse
                // writes.
                if (newValue != null)
                {
                    Color.TryParse(newValue?.ToString(), out defaultColor);
                }
                var vw = new ColorSelectEditorView(viewModel)
                {
                    MinHeight = 500,
                    MinWidth = 400,
                    Title = "选择颜色",
                    Position = MousePosition
                };
                // The handler is attached before InitDefaultColor so any DefaultColorChanged
                // raised while setting the start color reaches the view.
                viewModel.DefaultColorChanged += vw.SetColorViewDefaultValue;
                viewModel.InitDefaultColor(defaultColor);
                var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                // Outside a classic desktop lifetime the owner passed is null. Any exception in
                // this async void handler is caught below and logged, because it could not reach a
                // caller.
                var dialogResult = await vw.ShowDialog<DialogResult>(lifetime?.MainWindow);

                // Any result other than OK leaves Value unchanged.
                if (dialogResult == DialogResult.OK)
                {
                    var colorResult = viewModel.SelectedColor;
                    this.Value = viewModel.SelectedColor;
                }

                viewModel = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("图元样式颜色选择编辑器异常:" + ex.Message);
            }
        }
    }
}
