/*
 * Code-behind for the compare property table, which only loads its markup.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
    /// <summary>
    /// 对比结果的属性表：选中数据项各属性的基线值与当前值
    /// </summary>
    public partial class UcDifferencePropertyView : UserControl
    {
        public UcDifferencePropertyView()
        {
            InitializeComponent();
        }
    }
}
