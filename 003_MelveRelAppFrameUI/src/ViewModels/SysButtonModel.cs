/*
 * Describes one dialog button: its label, returned result and click command.
 */
using System.Reactive;
using ReactiveUI;

namespace MelveRel.AppFrame.UI.ViewModels;

public class SysButtonModel
{
    public string Name { get; set; }
    public SysDialogResult DialogResult { get; set; }
    public ReactiveCommand<Unit, Unit> ClickCommand { get; set; }
}
