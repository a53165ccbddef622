/*
 * Holds the elements on either side of an element in a layered chain; either one may be null.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图元在层次中的相邻图元：左层与右层(分层排布的图元链，演示时按此顺序逐个播放)。
    /// </summary>
    public class ElementRelationShip
    {
        public IElement LeftLayer { get; set; }

        public IElement RightLayer { get; set; }
    }
}
