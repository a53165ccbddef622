// Stands in for Irihi.Ursa's namespace Ursa.Controls.AggregatedDialog (not served here). The
// project imports the namespace and uses none of its types; this internal marker only declares it.
namespace Ursa.Controls.AggregatedDialog;

internal static class NamespaceMarker
{
}
