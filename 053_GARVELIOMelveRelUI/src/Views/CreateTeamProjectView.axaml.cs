/*
 * Shows the team-project creation window and closes it when its view model raises RequestClose,
 * passing that event's object as the dialog result.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Disposables;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class CreateTeamProjectView : ReactiveWindow<CreateTeamProjectViewModel>
    {
        public CreateTeamProjectView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Subscribed on activation, so ViewModel must already be assigned by then.
                this.ViewModel.RequestClose += obj =>
                {
                    this.Close(obj);
                };
            });
        }
    }
}
