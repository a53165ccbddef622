/*
 * Dialog code-behind for picking date-time data. OK copies the chosen entry's DateTimeDataId into
 * the view model's SelectDataId and closes with DialogResult.OK, so callers read the result from
 * the view model; Cancel leaves SelectDataId untouched.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 日期时间选择框：确定时把所选日期时间数据的Id放进 SelectDataId，返回 DialogResult.OK
    /// </summary>
    public partial class FormSelectDateTimeView : ReactiveWindow<FormSelectDateTimeViewModel>
    {
        public FormSelectDateTimeView()
        {
            InitializeComponent();
        }

        public FormSelectDateTimeView(FormSelectDateTimeViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // If there is no DateTimeViewModel, SelectDataId becomes null.
            ViewModel.SelectDataId = ViewModel.DateTimeViewModel?.DateTimeDataId;
            this.Close(DialogResult.OK);
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }
    }
}
