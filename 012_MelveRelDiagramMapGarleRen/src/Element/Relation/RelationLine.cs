/*
 * Configures a relation connector as an orthogonal line, with point adding on drag, segment
 * splitting and inferring while shapes move all turned off.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Line;

namespace MelveRel.DiagramMap.GarleRen.Element.Relation
{
    public class RelationLine : LineMeta
    {
        public RelationLine()
        {
            LineType = LineType.Orthogonal;
            AllowAddPointWhenDrag = false;
            AllowSplitSegment = false;
            AllowInferWhenMoveShape = false;
        }
    }
}
