/*
 * Dialog window for ImportRequirementViewModel that loads its XAML on construction, then on
 * activation lets the view model close it. The value raised with RequestClose is passed to Close
 * as the dialog result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Disposables;
using GARVELIO.MelveRel.DataService.Converters;

namespace GARVELIO.MelveRel.ORM
{
    public class ImportRequirementView : ReactiveWindow<ImportRequirementViewModel>
    {
        public ImportRequirementView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // ViewModel must be assigned before activation, because a null ViewModel throws
                // here when the handler is attached.
                this.ViewModel.RequestClose += (obj => this.Close(obj));
            });
        }

        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
