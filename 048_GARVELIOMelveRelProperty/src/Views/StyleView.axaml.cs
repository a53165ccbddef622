/*
 * Code-behind for a style property view that loads its markup and sizes a panel to the toolbar's
 * width whenever the toolbar resizes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using GARVELIO.MelveRel.Modelib;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 图形样式属性
    /// </summary>
    public partial class StyleView : UserControl
    {
        public StyleView()
        {
            InitializeComponent();
        }

        private void toolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Bounds gives the toolbar's laid-out size, which is set even when its Width property
            // is not.
            pnl.Width = toolBar.Bounds.Width;
        }
    }
}
