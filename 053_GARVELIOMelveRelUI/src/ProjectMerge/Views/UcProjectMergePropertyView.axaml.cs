/*
 * Code-behind of the merge property grid; it only loads its markup.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views
{
    /// <summary>
    /// 合并结果的属性表：选中数据项各属性在源工程、目标工程中的值和合并后的值
    /// </summary>
    public partial class UcProjectMergePropertyView : UserControl
    {
        public UcProjectMergePropertyView()
        {
            InitializeComponent();
        }
    }
}
