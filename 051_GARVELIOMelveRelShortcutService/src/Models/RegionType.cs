namespace GARVELIO.MelveRel.ShortcutService.Models
{
    /// <summary>
    /// 快捷键作用区域
    /// </summary>
    public enum RegionType
    {
        Global,
        HomePage,
        DiagramDesignView,

        // The names the views set when they get the focus, for the regions the shortcut services
        // check: the model tree is the home page's region, the diagram and relation map views the
        // design view's.
        CentralTreeRegion = HomePage,
        ModelingDiagram = DiagramDesignView,
        DiagramMap = DiagramDesignView
    }
}
