/*
 * Creates a port shape through the shared shape import, then copies the port type and attach type
 * onto it. The arrow type is copied only when one other than empty was given.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class DPortParam : BaseShapeParam<PortTrace>
    {
        public ArrowType ArrowType { get; set; }

        public PortType PortType { get; set; }

        public PortAttachType PortAttachType { get; set; }

        protected override PortTrace CreateShape(IDiagram dgm)
        {
            var port = base.CreateShape(dgm);
            if (port is not null)
            {
                // An empty ArrowType keeps whatever arrow the created port already has.
                if (ArrowType != ArrowType.empty) port.ArrowType = ArrowType;
                port.PortType = PortType;
                port.PortAttachType = PortAttachType;
            }
            return port;
        }
    }
}
