// Stands in for Irihi.Ursa's Ursa.Controls.DialogResult (not served here): the value that the
// project's dialog windows close with (Window.Close(DialogResult.OK) / ShowDialog<DialogResult>).
namespace Ursa.Controls;

public enum DialogResult
{
    None,
    OK,
    Cancel,
}
