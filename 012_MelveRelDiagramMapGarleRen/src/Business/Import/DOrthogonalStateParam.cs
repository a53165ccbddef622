/*
 * Creates an orthogonal state through the base shape factory while the "DynCreateClause" diagram
 * key is present, and removes that key after creation returns.
 */
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DOrthogonalStateParam : BaseShapeParam<OrthogonalState>
{
    protected override OrthogonalState CreateShape(IDiagram dgm)
    {
        dgm.AddKeyValue("DynCreateClause", (object)"1");
        OrthogonalState shape = base.CreateShape(dgm);
        dgm.DeleteKeyValue("DynCreateClause");
        return shape;
    }
}
