// 042's FmuImportOptionsModel imports this namespace and uses nothing from it; this internal marker only declares the
// namespace so that the import resolves.
namespace GARVELIO.MelveRel.Extend.Fmu;

internal static class NamespaceMarker
{
}
