/*
 * Declares a line element that adds nothing to LineMeta; all its behavior comes from the base
 * class.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.GarleRen.Element.BDD;

namespace MelveRel.DiagramMap.GarleRen.Element.BDD
{
    public class AssociatedRelationLine : LineMeta
    {
        public AssociatedRelationLine():base()
        {
        }
    }
}
