/*
 * Backs a dialog window for choosing projects to merge. Two radio buttons switch between three-way
 * and two-way mode, which shows or hides the ancestor row through AncestorVisible. The browse
 * buttons fill the source and ancestor boxes from a file picker. Merge validates the path boxes
 * and closes with DialogResult.OK, while Cancel closes with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Interface;
using Ursa.Controls;


namespace GARVELIO.MelveRel.UI.ProjectMerge.Views
{
    public partial class ProjectMergeView : ReactiveWindow<ViewModels.ProjectMergeViewModel>
    {
        public ProjectMergeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent runs before the view
        /// model is assigned and its InitData is called.
        /// </summary>
        public ProjectMergeView(ViewModels.ProjectMergeViewModel vm) : this()
        {
            ViewModel = vm;
            vm.InitData();
        }
        #region 代码迁移
        /// <summary>
        /// Acts only when the button becomes checked, not when it is unchecked, so each mode's own
        /// handler sets the ancestor row.
        /// </summary>
        private void rbThreeWay_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null)
                return;
            if (radioButton.IsChecked == true)
            {
                AncestorVisible(true);
            }
        }

        /// <summary>
        /// 只选中选项时触发--两路合并
        /// </summary>
        private void rbTwoWay_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null)
                return;
            if (radioButton.IsChecked == true)
            {
                AncestorVisible(false);
            }
        }
        private async void BtnSource_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // Opens a picker filtered to .garvelio files; a null or empty result leaves the
            // current source path unchanged.
            var file = await GARVELIO.MelveRel.DataService.CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择工程文件", "工程文件|*.garvelio");
            if (!string.IsNullOrEmpty(file))
            {
                txt_Source.Text = file;
            }
        }
        private async void BtnAncestor_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            var file = await GARVELIO.MelveRel.DataService.CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择工程文件", "工程文件|*.garvelio");
            if (!string.IsNullOrEmpty(file))
            {
                txt_Ancestor.Text = file;
            }
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        private void Merge_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_Source.Text))
            {
                SysMessageBox.Show("源工程不能为空！请选择源工程后进行合并。", "提示", SysMessageBoxButtons.OK);
                return;
            }
            // In two-way mode the target path is copied into the ancestor box, so the ancestor
            // check below then tests the target path instead.
            if(rb_TwoWay.IsChecked.Value)
            {
                txt_Ancestor.Text = txt_Target.Text;
            }
            if (string.IsNullOrEmpty(txt_Ancestor.Text))
            {
                SysMessageBox.Show("祖先工程不能为空！请选祖先工程后进行合并。", "提示", SysMessageBoxButtons.OK);
                return;
            }

            // Compares the two path strings exactly as entered.
            if(txt_Target.Text == txt_Source.Text)
            {
                SysMessageBox.Show("所选源与目标工程不能相同，请选择不同的工程", "提示", SysMessageBoxButtons.OK);
                return;
            }

            // Returning DialogResult.OK lets the caller tell a confirmed merge from Cancel, which
            // closes with no result.
            Close(DialogResult.OK);
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 是否显示祖先
        /// </summary>
        private void AncestorVisible(bool isVisible)
        {
            if (isVisible)
            {
                // The fourth grid row is given 30 pixels or collapsed to 0, together with the
                // ancestor label, box and button, so that a hidden ancestor leaves no gap.
                grid_Detail.RowDefinitions[3].Height = new GridLength(30, GridUnitType.Pixel);
            }
            else
            {
                grid_Detail.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
            }
            tb_Ancestor.IsVisible = isVisible;
            txt_Ancestor.IsVisible = isVisible;
            btn_Ancestor.IsVisible = isVisible;
        }
        #endregion
    }
}
