/*
 * Creates a composite state through the base shape factory while the diagram holds the
 * "DynCreateClause" key, and removes that key once creation returns.
 */
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DCompositeStateParam : BaseShapeParam<CompositeState>
{
    protected override CompositeState CreateShape(IDiagram dgm)
    {
        dgm.AddKeyValue("DynCreateClause", (object)"1");
        CompositeState shape = base.CreateShape(dgm);
        dgm.DeleteKeyValue("DynCreateClause");
        return shape;
    }
}
