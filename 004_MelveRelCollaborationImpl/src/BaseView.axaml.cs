using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl
{
    public partial class BaseView : ReactiveUserControl<EditBranchesViewModel>
    {
    }
}
