/*
 * Base for dialog view models: CloseWindow raises RequestClose with a result object, and whichever
 * view subscribes does the actual closing.
 */
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public abstract class SysWindow : ViewModelBase
    {
        public event Action<object> RequestClose;
        public TitleViewModel TitleViewModel { get; protected set; }

        public void CloseWindow(object obj)
        {
            RequestClose?.Invoke(obj);
        }
    }
}
