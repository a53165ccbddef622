/*
 * Holds the chosen export scope for a UML xml export as bindable text.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ExportUMLXmlViewModel : ViewModelBase
    {
        /// <summary>
        /// The scope starts as the whole-project text; any other value is stored and announced
        /// through change notification.
        /// </summary>
        private string _exportScope = "整个项目";

        public ExportUMLXmlViewModel()
        {
        }

        public string ExportScope
        {
            get => _exportScope;
            set => this.RaiseAndSetIfChanged(ref _exportScope, value);
        }
    }
}
