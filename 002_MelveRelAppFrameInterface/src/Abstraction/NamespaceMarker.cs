// 047's ORMService imports this namespace and uses nothing from it; this internal marker only declares the
// namespace so that the import resolves.
namespace MelveRel.AppFrame.Abstraction;

internal static class NamespaceMarker
{
}
