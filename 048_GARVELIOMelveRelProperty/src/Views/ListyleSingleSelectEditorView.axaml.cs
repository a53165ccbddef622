/*
 * Dialog code-behind for a single-choice list in which the dialog result itself carries the
 * answer. The OK button and a double-tap on the list both close with the selected entity's DataId,
 * and Cancel closes with null.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 列表单选框：确定（或双击一项）时返回所选项的数据Id（"未指明" 为空串）；取消时返回 null
    /// </summary>
    public partial class ListyleSingleSelectEditorView : ReactiveWindow<ListyleSingleSelectEditorViewModel>
    {
        public ListyleSingleSelectEditorView()
        {
            InitializeComponent();
        }

        public ListyleSingleSelectEditorView(ListyleSingleSelectEditorViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // With nothing selected the result is also null, the same as Cancel.
            this.Close(ViewModel?.SelectedEntity?.DataId);
        }

        private void ListBox_DoubleTapped(object sender, RoutedEventArgs e)
        {
            this.Close(ViewModel?.SelectedEntity?.DataId);
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close(null);
        }
    }
}
