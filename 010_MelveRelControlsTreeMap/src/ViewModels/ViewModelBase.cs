/*
 * Shared ReactiveObject base for the view models, the type ViewLocator matches on.
 */
using ReactiveUI;

namespace MelveRel.Controls.TreeMap.ViewModels;

public abstract class ViewModelBase : ReactiveObject
{

}
