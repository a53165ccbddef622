/*
 * Holds a name and a description entered in a small dialog, and both raise change notifications
 * for binding. OKCommand closes the window with true without checking either field, and
 * CancelCommand closes it with false. After a true result, a caller therefore has to read Name and
 * Description itself and deal with empty values.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Reactive;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public class RevisionSetViewModel : SysWindow
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }
        private  string description;
        public string Description
        {
            get => description;
            set
            {
                this.RaiseAndSetIfChanged(ref description, value);
            }
        }
       
        public ReactiveCommand<Unit, Unit> OKCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand{ get; }

        public RevisionSetViewModel()
        {
           OKCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(true);
             
            });
            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);
            });
        }
    }
}
