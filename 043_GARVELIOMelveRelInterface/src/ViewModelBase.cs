/*
 * Base view model, a ReactiveObject with no added members, taken by IWindowService.
 */
using ReactiveUI;

namespace GARVELIO.MelveRel.Interface
{
    public class ViewModelBase: ReactiveObject
    {
    }
}
