/*
 * Contract for registering an Avalonia data template per view model type and picking one for an
 * item.
 */
using Avalonia.Controls.Templates;

namespace MelveRel.AppFrame.UI.ViewModels
{
    public interface ITemplateSelectorService
    {
        public void RegisterTemplate<TViewModel>(IDataTemplate template);

        public IDataTemplate SelectTemplate(object item);

    }
}
