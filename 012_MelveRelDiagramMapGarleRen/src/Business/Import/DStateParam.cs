/*
 * Creates a state by delegating directly to the base shape factory, with no extra diagram keys or
 * adjustments.
 */
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DStateParam : BaseShapeParam<State>
{
    protected override State CreateShape(IDiagram dgm)
    {
        return base.CreateShape(dgm);
    }
}
