// Stands in for the RazorEngineCore package's namespace (not served here for net10.0). The project
// imports `RazorEngineCore` (037's SyntaxCreationService.Packages.cs) and calls nothing in it, so
// this internal marker only declares the namespace; no template engine is needed.
namespace RazorEngineCore;

internal static class NamespaceMarker
{
}
