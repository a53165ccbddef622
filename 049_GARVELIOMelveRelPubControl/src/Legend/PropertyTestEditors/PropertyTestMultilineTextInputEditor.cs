/*
 * Edits a text property in a wrapping multi-line TextBox with a "..." button that opens a larger
 * text dialog. Value is committed when the box loses focus or when the dialog closes. The
 * _buttonPressed flag is set by a tunnelling press handler and cleared on release and after the
 * dialog. While set, it makes the box skip its lost-focus commit when focus leaves for the button,
 * so only the dialog path writes Value then.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia.Threading;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    ///  多行文本信息输入
    /// </summary>
    public class PropertyTestMultilineTextInputEditor : PropertyTestEditor
    {
        Grid grid;
        TextBox txtBox;
        Button button;
        /// <summary>
        /// True from a press on the button until its release or the end of the dialog.
        /// </summary>
        bool _buttonPressed;


        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            txtBox = new TextBox();
            txtBox.TextWrapping = TextWrapping.Wrap;
            txtBox.AcceptsReturn = true;
            txtBox.AcceptsTab = true;
            txtBox.KeyDown += TxtBox_KeyDown;
            txtBox.LostFocus += TxtBox_LostFocus;
            txtBox.MaxHeight = 150;
            Grid.SetColumn(txtBox, 0);
            grid.Children.Add(txtBox);

            button = new Button { Content = "...", Width = 26, Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            // Tunnel routing runs this handler before the button handles the press, so the flag is
            // already set when the press takes focus from the text box.
            button.AddHandler(Button.PointerPressedEvent, Button_PointerPressed, RoutingStrategies.Tunnel);
            button.AddHandler(Button.PointerReleasedEvent, (s, e) => _buttonPressed = false, RoutingStrategies.Tunnel);
            button.Click += Button_Click;
            editCtl = grid;
        }
        private void Button_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // 点击按钮时立即设置标志
            _buttonPressed = true;
        }
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                MultiLineTextInputViewModel vm = new MultiLineTextInputViewModel() { InputText = txtBox.Text };
                var dlg = new MultiLineTextInputView(vm);
                var result = await dlg.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // OK takes the dialog text; any other result still commits the inline text,
                // because the lost-focus commit was skipped for this click.
                if (result == DialogResult.OK)
                {
                    Value = vm.InputText;
                  
                }
                else
                {
                    Value = txtBox.Text;
                }
            }
            finally
            {
                // Cleared in finally so an exception from the dialog cannot leave later lost-focus
                // commits disabled.
                _buttonPressed = false;
            }

        }
        public override bool Validate(object val)
        {
            // Every value passes.
            return true;
        }
        private void TxtBox_KeyDown(object sender, KeyEventArgs e)
        {
        }
        private void TxtBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            // 只有在点击按钮时才跳过，其他情况正常执行
            if (_buttonPressed)
            {
                return;
            }

            // 延迟执行，避免焦点切换时的闪烁
            Dispatcher.UIThread.Post(() =>
            {
                // The commit runs later at Background priority and is dropped if focus has come
                // back to the box by then, so a quick refocus does not write Value.
                if (!txtBox.IsFocused)
                {
                    Value = txtBox.Text;
                }
            }, DispatcherPriority.Background);
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>()
            {
                new AdornmentDisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
        public override void FillEditorContent(object val)
        {
            // The "name" property is kept to one line by refusing Enter, and "items" gets a fixed
            // 100-pixel height; other properties keep the settings made in InstantiatedEditor.
            if (name == "name")
            {
                txtBox.AcceptsReturn = false;
            }
            if (name == "items")
            {
                txtBox.Height = 100;
            }
            txtBox.Text = val?.ToString();

            // 使用 UI 线程发布操作，并使用轻量级的渲染优先级
            if (txtBox.IsVisible && txtBox.IsEnabled)
            {
                // Focus and caret placement are posted at Render priority so they run after the
                // text assignment has been processed; for the text "abc" both selection ends
                // become 3, leaving the caret at the end with nothing selected.
                Dispatcher.UIThread.Post(() =>
                {
                    txtBox.Focus(NavigationMethod.Unspecified);
                    txtBox.SelectionStart = txtBox.Text?.Length ?? 0;
                    txtBox.SelectionEnd = txtBox.SelectionStart;
                }, DispatcherPriority.Render);
            }

        }
    }
}
