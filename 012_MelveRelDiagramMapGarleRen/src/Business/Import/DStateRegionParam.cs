/*
 * Adds a region to the State found by AttachID using the inherited IDs, name and text, then sets
 * its height from Size.Height. Returns null if AttachID doesn't resolve to a State or if no region
 * is created.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DStateRegionParam : BaseShapeParam<Region>
{
    protected override Region CreateShape(IDiagram dgm)
    {
        State element = dgm.GetElement(AttachID) as State;
        Region shape = null;
        if (element != null)
        {
            shape = element.CreateRegion(BusinessID, ID, Name, Text);
            if (shape != null)
                UpdateBorderPoints(shape, Size.Height, false);
        }

        return shape;
    }
}
