/*
 * Holds the region that shortcuts currently apply to, starting as Global until it is assigned.
 */
using GARVELIO.MelveRel.ShortcutService.Models;

namespace GARVELIO.MelveRel.ShortcutService
{
    /// <summary>
    /// 记录当前获得焦点的区域，快捷键按区域生效
    /// </summary>
    public class RegionManager
    {
        public RegionType CurrentRegion { get; set; } = RegionType.Global;
    }
}
