namespace MelveRel.AppFrame.UI;

/// <summary>
/// Switches shared by the dock container and the documents it hosts.
/// </summary>
public static class StaticParameter
{
    /// <summary>
    /// Whether a document closed in the dock is released: its OnClosing/OnClosed run and its
    /// cached view (and a diagram's canvas) are disposed. Set false to keep them alive.
    /// </summary>
    public static bool CanDispose { get; set; } = true;
}
