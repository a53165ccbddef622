/*
 * Avalonia window code-behind whose constructor only loads the layout defined in its XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace MelveRel.Collaboration.Impl
{
    public partial class AuthorityTransformView : Window
    {
        public AuthorityTransformView()
        {
            InitializeComponent();
        }
    }
}
