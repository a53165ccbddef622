/*
 * Avalonia window that closes itself when its view model raises RequestClose, handing the event's
 * value to Close, and rejects typed text whose first character is not a digit.
 */
using Avalonia.Controls;
using Avalonia.Input;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Disposables;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    /// <summary>
    /// API配置窗口
    /// </summary>
    public partial class ConfigurationAPIView : ReactiveWindow<ConfigurationAPIViewModel>
    {
        public ConfigurationAPIView()
        {
            this.InitializeComponent();

            this.WhenActivated((disposables) =>
            {
                ViewModel.RequestClose += obj =>
                {
                    // The value passed to Close becomes the result of a ShowDialog call that
                    // opened this window.
                    this.Close(obj);
                };
            });
        }

        /// <summary>
        /// Only the first character is checked, so multi-character input such as "1a" is accepted
        /// whole.
        /// </summary>
        private void OnTextInput(object sender, TextInputEventArgs e)
        {
            // 检查输入的首个字符是否为数字
            if (!char.IsDigit(e.Text[0]))
            {
                e.Handled = true; // 阻止非数字输入
            }
        }
    }
}
