/*
 * Shared base for the view models, giving them ReactiveUI change notification through
 * ReactiveObject.
 */
using ReactiveUI;

namespace MelveRel.Controls.Matrix.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
