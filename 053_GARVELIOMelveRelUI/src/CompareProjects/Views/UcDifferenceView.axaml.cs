/*
 * Avalonia child view whose controls come from its XAML markup, and whose InitUI override does
 * nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MelveRel.AppFrame.UI.Views;
using Avalonia;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
    public partial class UcDifferenceView : BaseChildView
    {
        public UcDifferenceView()
        {
            // Loads the controls declared in the markup; code touching them must run after this.
            InitializeComponent();
        }

        /// <summary>初始化界面参数</summary>
        public override void InitUI()
        {
           
        }
    }
}
