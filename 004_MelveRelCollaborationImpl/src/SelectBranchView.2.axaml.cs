/*
 * Code-behind for the branch selection control; its constructor only loads the XAML through
 * InitializeComponent.
 */
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CompiledAvaloniaXaml;

namespace MelveRel.Collaboration.Impl
{
    public partial class SelectBranchView : UserControl
    {
        public SelectBranchView()
        {
            InitializeComponent();
        }
    }
}
