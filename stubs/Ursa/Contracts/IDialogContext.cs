// Stands in for Irihi.Avalonia.Shared's IDialogContext (its served build needs Avalonia 12): the
// view model of a dialog asks its window to close, with a result, through RequestClose.
namespace Irihi.Avalonia.Shared.Contracts;

public interface IDialogContext
{
    /// <summary>Raised to close the dialog; the argument is the dialog's result.</summary>
    event EventHandler<object?>? RequestClose;

    void Close();
}
