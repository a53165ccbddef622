/*
 * Holds a version string and four kind identifier strings. Because they are const fields, their
 * values are compiled into each referencing assembly, so changing one means rebuilding those
 * assemblies.
 */
namespace MelveRel.AppFrame.Interface
{
    public sealed class AppConsts
    {
        public const string Version = "3.0";
        public const string ProjectKind = "SYDEVIK-20150326-QUALERA30-PROJECT";
        public const string EmptyKind = "EMPTYKIN-D632-4668-B536-EA4B2177B17E";
        public const string VirtualKind = "VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C";
        public const string HyperlinkKind = "Hyperlink-IND7-49BD-BFCA-AFD8D8326D9C";
    }
}
