/*
 * Hands the grid control to its PropertyViewModel each time the data context changes, so the view
 * model can work with the grid directly; other data context types are ignored.
 */
using System;
using Avalonia.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 属性表格：按分组列出 PropertyViewModel 的编辑器，左列名称，右列值；编辑时显示编辑器自己的控件。
    /// （首次提交中没有此视图的标记，按 PropertyViewModel 与 TagsView 补写）
    /// </summary>
    public partial class PropertyView : UserControl
    {
        public PropertyView()
        {
            InitializeComponent();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            if (DataContext is PropertyViewModel viewModel)
            {
                viewModel.DataGridControl = dataGrid;
            }
        }
    }
}
