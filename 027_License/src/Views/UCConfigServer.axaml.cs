/*
 * Code-behind for a user control whose constructor only loads its markup, adding no behaviour.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;

namespace License.Views;

public partial class UCConfigServer : UserControl
{
    public UCConfigServer()
    {
        InitializeComponent();
    }
}
