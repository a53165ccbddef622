/*
 * The project options window applies default property values from the grid. OK applies only when
 * IsEnableApply is true and then closes with a true result. Apply writes without closing and does
 * not check IsEnableApply. Cancel closes with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views
{
    /// <summary>
    /// 工程选项窗口：左侧为有默认属性的模型树，右侧为所选模型的默认属性表。
    /// (The first commit opens this window from the main menu but holds no markup for it; written
    /// from ProjectOptionViewModel's members.)
    /// </summary>
    public partial class ProjectOptionView : ReactiveWindow<ProjectOptionViewModel>
    {
        /// <summary>
        /// With this constructor ViewModel stays unset, so OK only closes and Apply does nothing.
        /// </summary>
        public ProjectOptionView()
        {
            InitializeComponent();
        }

        public ProjectOptionView(ProjectOptionViewModel vm)
        {
            InitializeComponent();
            // ViewModel and DataContext are set to the same instance so that markup bindings
            // resolve against it.
            this.ViewModel = vm;
            this.DataContext = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel?.IsEnableApply == true)
            {
                ApplyDefaultValues(this.ViewModel.DefaultPropertyViewModel);
            }
            // A caller awaiting ShowDialog gets true here, while Cancel's Close() returns the
            // default result.
            this.Close(true);
        }

        private void Button_Click_Apply(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                ApplyDefaultValues(this.ViewModel.DefaultPropertyViewModel);
            }
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 将表格中的属性值写回所选模型的默认值（DefaultValues 与工程选项缓存中的为同一列表）。
        /// </summary>
        public static void ApplyDefaultValues(DefaultPropertyViewModel vm)
        {
            // The method returns without writing if either list is missing.
            if (vm?.DefaultValues == null || vm.DataGridPropertyDataSource == null)
            {
                return;
            }
            foreach (var item in vm.DataGridPropertyDataSource)
            {
                // Rows that are not PropertyDataEntity are skipped.
                if (item is PropertyDataEntity entity)
                {
                    // FindAll returns every match. If two default entries share PropertyId "A",
                    // both get the row's value, and a row with no match changes nothing.
                    foreach (var value in vm.DefaultValues.FindAll(o => o.PropertyId == entity.PropertyId))
                    {
                        value.DefaultValue = entity.PropertyValue;
                    }
                }
            }
        }
    }
}
