namespace GARVELIO.MelveRel.ShortcutService.Models
{
    /// <summary>
    /// 快捷键作用区域
    /// </summary>
    public enum RegionType
    {
        Global,
        HomePage,
        CentralTreeRegion,
        DiagramDesignView,
        ModelingDiagram,
        DiagramMap
    }
}
