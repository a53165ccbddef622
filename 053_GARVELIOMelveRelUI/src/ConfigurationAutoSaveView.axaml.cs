/*
 * Avalonia dialog window that closes itself, handing back a result, when its view model raises
 * RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Input;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    public partial class ConfigurationAutoSaveView : ReactiveWindow<ConfigurationAutoSaveViewModel>
    {
        public ConfigurationAutoSaveView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.ViewModel.RequestClose += obj =>
                {
                    // The argument becomes the dialog result returned to whoever awaited
                    // ShowDialog on this window.
                    this.Close(obj);
                };
            });
        }

    }
}
