namespace MelveRel.AppFrame.Core.DevTools.Utils
{
    /// <summary>
    /// Separators of the list values stored as one string, e.g. "id1;id2".
    /// </summary>
    public static class SplitCharConst
    {
        public const char SEMICOLON = ';';
    }
}
