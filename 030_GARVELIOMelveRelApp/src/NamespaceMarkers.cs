// MainWindow imports these two namespaces and uses nothing from them; no part declares them, and 030 is
// their only user. These internal markers only declare the namespaces so that the imports resolve.
namespace GARVELIO.MelveRel.UI.Controls.Command
{
    internal static class NamespaceMarker
    {
    }
}

namespace GARVELIO.MelveRel.Command.Api
{
    internal static class NamespaceMarker
    {
    }
}
