/*
 * Window that builds its own view model in the constructor and hands it this window instance.
 */
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.ReactiveUI;

namespace MelveRel.AppFrame.UI;

public partial class SetConfigPathView : ReactiveWindow<SetConfigPathViewModel>
{
    public SetConfigPathView()
    {
        InitializeComponent();
        this.DataContext = new SetConfigPathViewModel(this);
    }
}
