/*
 * A feature that joins connectable elements through an ordered list of ConnectorEnd objects. It
 * can be typed by an Association and constrained by contract behaviors.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class Connector : Classification.Feature
    {
        public List<CommonBehavior.Behavior> contract = new List<CommonBehavior.Behavior>();
        public List<ConnectorEnd> end = new List<ConnectorEnd>();
        /// <summary>
        /// kind defaults to ConnectorKind.assembly, so a connector never given setKind reads as
        /// assembly.
        /// </summary>
        public ConnectorKind kind = ConnectorKind.assembly;
        public List<Connector> redefinedConnector = new List<Connector>();
        public Association type = null;

        public void addContract(CommonBehavior.Behavior behavior)
        {
            contract.Add(behavior);
        }
        public void setContract(List<CommonBehavior.Behavior> behaviors)
        {
            contract = behaviors;
        }
        /// <summary>
        /// addEnd appends in call order and accepts any count of ends, including zero or more than
        /// two.
        /// </summary>
        public void addEnd(ConnectorEnd connectorEnd)
        {
            end.Add(connectorEnd);
        }
        public void setEnd(List<ConnectorEnd> connectorEnds)
        {
            end = connectorEnds;
        }
        public void setKind(ConnectorKind connectorKind)
        {
            kind = connectorKind;
        }

        public void addRedefinedConnector(Connector connector)
        {
            redefinedConnector.Add(connector);
        }
        /// <summary>
        /// Adopts the caller's list by reference; a null list makes the next addRedefinedConnector
        /// throw.
        /// </summary>
        public void setRedefinedConnector(List<Connector> connectors)
        {
            redefinedConnector = connectors;
        }
        public void setType(Association association)
        {
            type = association;
        }
    }
}
