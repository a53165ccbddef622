using ReactiveUI;

namespace License.ViewModels;

/// <summary>
/// Common base for the licence tool's view models; ReactiveObject gives the change notification
/// that the views' bindings rely on.
/// </summary>
public class ViewModelBase : ReactiveObject
{
}
