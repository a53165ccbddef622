/*
 * Code-behind for an Avalonia user control whose constructor does nothing except load its paired
 * XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    /// <summary>
    /// 按钮图形属性视图
    /// </summary>
    public partial class UcButtonSymbolPropertyView : UserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UcButtonSymbolPropertyView()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
