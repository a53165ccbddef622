/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using License.ViewModels;

namespace License.Views;

public partial class UCSelectOpt : UserControl
{
    public UCSelectOpt()
    {
        InitializeComponent();
    }
}
