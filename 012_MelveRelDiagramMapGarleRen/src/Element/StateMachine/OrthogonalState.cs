/*
 * Gives a newly created orthogonal state two empty regions when it has none, so it starts with
 * parallel regions. Nothing is added while the diagram holds a "DynCreateClause" value.
 */
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1200 // Using directives should be placed correctly

using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 正交状态
    /// </summary>
    public class OrthogonalState : State
    {
        public override void CreatedElement(IDiagram diagram)
        {
            base.CreatedElement(diagram);
            if (diagram.GetValue("DynCreateClause") != null)
                return;
            // A state that already has any region is not topped up to two.
            if (!HasRegions)
            {
                CreateRegion(null, null, null, null);
                CreateRegion(null, null, null, null);
            }
        }
    }
}
