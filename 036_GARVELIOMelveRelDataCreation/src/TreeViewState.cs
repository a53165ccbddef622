namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// Shared state of the project tree views. Creators switch IsAllowFocused off while they add
    /// the nodes of a relation's ends, so the tree does not move its focus to each new node.
    /// </summary>
    public static class TreeViewState
    {
        public static bool IsAllowFocused { get; set; } = true;
    }
}
