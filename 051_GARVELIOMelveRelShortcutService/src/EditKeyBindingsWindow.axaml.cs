/*
 * Provides a window for editing key bindings. Double-tapping a grid row opens a flyout for that
 * row. A tunnel-phase key handler on the flyout's text box captures key combinations and shows how
 * many entries already use the same keys. Enter writes the text to the entity and runs the view
 * model's save command. `_viewModel` is assigned only on double-tap, so duplicate counting and
 * saving do nothing before that.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Linq;
using GARVELIO.MelveRel.ShortcutService.Models;
using GARVELIO.MelveRel.ShortcutService.ViewModels;

namespace GARVELIO.MelveRel.ShortcutService
{
    public partial class EditKeyBindingsWindow : Window
    {
        Flyout? _keyFlyout;
        TextBlock? _duplicateKeyWarning;
        KeyBindingsViewModel? _viewModel;
        TextBox? _keyTextBox;
        TextBox? _searchTextBox;
        public EditKeyBindingsWindow()
        {
            InitializeComponent();

            Button? button = this.FindControl<Button>("HiddenButton");
            _keyTextBox = this.FindControl<TextBox>("KeyTextBox");
            _searchTextBox = this.FindControl<TextBox>("SearchTextBox");

            DataContext = new KeyBindingsViewModel();
            // If the hidden button is missing, this stays null, and every later flyout call is
            // skipped.
            _keyFlyout = (Flyout)button?.Flyout!; // 转换为 Flyout 类型
            _duplicateKeyWarning = this.FindControl<TextBlock>("DuplicateKeyWarning");
            if (_keyTextBox != null)
            {
                // 禁用输入法，确保键盘事件可以被捕获
                InputMethod.SetIsInputMethodEnabled(_keyTextBox, false);
                // The tunnel strategy lets this handler see key presses before the text box's own
                // key handling.
                _keyTextBox.AddHandler(KeyDownEvent, KeyTextBox_PreviewKeyDown, RoutingStrategies.Tunnel);
            }
        }

        private void DataGrid_DoubleTapped(object sender, TappedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.SelectedItem is KeyEntity selectedItem)
            {
                // 清空Flyout显示内容
                KeyTextBox!.Clear();
                KeyBindingLibraryInitializer.CurrentKeys.Clear(); // 清空当前键组合
                DuplicateKeyWarning!.Text = string.Empty;
                // This is the only place `_viewModel` is set, and later key handling depends on
                // it.
                _viewModel = (KeyBindingsViewModel)DataContext!;
                _viewModel.SelectKeyEntity = selectedItem;
                _keyFlyout?.ShowAt(this);
            }
        }
        private void KeyTextBox_PreviewKeyDown(object? sender, KeyEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox != null && textBox.Name == "KeyTextBox")
            {
                // The cast throws if the text box's data context is not a `KeyEntity`.
                KeyEntity k = (KeyEntity)textBox.DataContext!;
                if (e.Key == Key.Enter)
                {
                    KeyBindingLibraryInitializer.CurrentKeys.Clear(); // 清空当前键组合
                    // Enter itself is not formatted, so the last combination shown in the box is
                    // what gets stored.
                    k.Key = textBox.Text;
                    _keyFlyout?.Hide();
                    _viewModel?.SaveCommand.Execute().Subscribe();
                }
                else
                {
                    // 格式化按键组合并显示
                    var keyCombination = KeyBindingLibraryInitializer.GetKeyCombination(e);
                    // When no combination is produced, the text, warning and event are left
                    // untouched.
                    if (!string.IsNullOrWhiteSpace(keyCombination))
                    {
                        textBox.Text = keyCombination;
                        int count = FindDuplicateKey(textBox.Text, k.Region);
                        SetDuplicateWarning(count);
                        textBox.CaretIndex = textBox.Text.Length;
                        e.Handled = true;
                    }
                }
            }
        }
        /// <summary>
        /// For example, with key "Ctrl+S" in a non-Global region, one matching entry in that region
        /// plus one Global entry gives 2. A Global key is counted against every region. The edited
        /// entity still counts if its stored key matches.
        /// </summary>
        private int FindDuplicateKey(string key, RegionType region)
        {
            if (_viewModel is { KeyEntities: not null })
            {
                return region switch
                {
                    RegionType.Global => _viewModel.KeyEntities.OfType<KeyEntity>().Count(k => k.Key == key),
                    _ => _viewModel.KeyEntities.OfType<KeyEntity>().Count(k => k.Key == key && 
                        (k.Region == region || k.Region == RegionType.Global)),
                };
            }
            // Without a view model or its entity list, no duplicates are reported.
            return 0;
        }
        private void SetDuplicateWarning(int count)
        {
            if (_duplicateKeyWarning != null)
            {
                _duplicateKeyWarning.Text = count > 0 ? $"已有 {count} 条命令的按键于此相同" : string.Empty;
            }
        }
        private void TextBlock_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (_searchTextBox != null)
            {
                // The captured keys are wrapped in double quotes; a null key box yields just the
                // two quotes.
                _searchTextBox.Text = "\"" + _keyTextBox?.Text + "\"";
            }
            _keyFlyout?.Hide();
        }
    }
}
