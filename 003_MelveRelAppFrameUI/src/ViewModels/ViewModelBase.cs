/*
 * Common ReactiveObject base giving view models property-change notification.
 */
using ReactiveUI;

namespace MelveRel.AppFrame.UI.ViewModels;

public class ViewModelBase : ReactiveObject
{
    public ViewModelBase()
    {
    }
}
