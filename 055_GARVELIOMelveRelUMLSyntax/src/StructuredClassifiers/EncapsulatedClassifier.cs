/*
 * An abstract structured classifier that adds owned ports. addOwnedPort appends, and setOwnedPort
 * adopts the caller's list.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public abstract class EncapsulatedClassifier : StructuredClassifier
    {
        public List<Port> ownedPort = new List<Port>();

        public void addOwnedPort(Port port)
        {
            ownedPort.Add(port);
        }
        public void setOwnedPort(List<Port> ports)
        {
            ownedPort = ports;
        }
    }
}
