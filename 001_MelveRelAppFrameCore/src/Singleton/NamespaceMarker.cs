// 044's ImportSimulinkService imports this namespace and uses nothing from it; this internal marker only declares the
// namespace so that the import resolves.
namespace MelveRel.AppFrame.Core.Singleton;

internal static class NamespaceMarker
{
}
