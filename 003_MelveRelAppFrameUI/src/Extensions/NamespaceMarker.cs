// 039's ConfigDoors imports this namespace and uses nothing from it; this internal marker only declares the
// namespace so that the import resolves.
namespace MelveRel.AppFrame.UI.Extensions;

internal static class NamespaceMarker
{
}
