/*
 * Dialog view model that holds an editable branch name and description and calls CloseWindow with
 * true from the OK command and false from Cancel.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using System.Reactive;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public class BranchSetViewModel:SysWindow
    {
        private string name;
        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        private string description;
        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }

        public ReactiveCommand<Unit, Unit> OKCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Neither command has a can-execute condition, so OK stays available even while Name or
        /// Description is null or empty.
        /// </summary>
        public BranchSetViewModel()
        {
            OKCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(true);

            });

            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);

            });

        }
    }
}
