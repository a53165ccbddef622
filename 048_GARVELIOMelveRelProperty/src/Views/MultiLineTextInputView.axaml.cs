using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 大文本输入框：确定关闭时返回 DialogResult.OK，取消时返回 DialogResult.Cancel
    /// </summary>
    public partial class MultiLineTextInputView : ReactiveWindow<MultiLineTextInputViewModel>
    {
        public MultiLineTextInputView()
        {
            InitializeComponent();
        }

        public MultiLineTextInputView(MultiLineTextInputViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.OK);
        }

        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }
    }
}
