/*
 * Creates lines through the shared line import, accepting any first created element that
 * implements ILine.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class LineParam : BaseLineParam<ILine>
    {
    }
}
