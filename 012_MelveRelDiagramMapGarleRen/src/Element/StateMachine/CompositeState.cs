/*
 * Gives a newly created state one empty region if it has none. If the diagram holds a
 * "DynCreateClause" value, no region is added, and states that already have regions are left as
 * they are.
 */
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1200 // Using directives should be placed correctly

using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    public class CompositeState : State
    {
        public override void CreatedElement(IDiagram diagram)
        {
            base.CreatedElement(diagram);
            if (diagram.GetValue("DynCreateClause") != null)
            {
                return;
            }

            if (!HasRegions)
            {
                CreateRegion(null, null, null, null);
            }
        }
    }
}
