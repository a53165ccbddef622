using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI.Avalonia;

namespace MelveRel.Collaboration.Impl
{
    public partial class BaseView : ReactiveUserControl<BaseViewModel>
    {
    }
}
