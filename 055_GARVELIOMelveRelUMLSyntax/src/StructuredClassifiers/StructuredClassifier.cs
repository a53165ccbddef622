/*
 * An abstract classifier that keeps owned attributes, owned connectors, parts and roles as four
 * separate lists. Each has an append method and a set method that adopts the caller's list by
 * reference.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public abstract class StructuredClassifier : Classification.Classifier
    {
        public List<Classification.Property> ownedAttribute = new List<Classification.Property>();
        public List<Connector> ownedConnector = new List<Connector>();
        /// <summary>
        /// part and role are filled independently: addOwnedAttribute adds nothing to part or role,
        /// so each list needs its own calls.
        /// </summary>
        public List<Classification.Property> part = new List<Classification.Property>();
        public List<ConnectableElement> role = new List<ConnectableElement>();
        public void addOwnedAttribute(Classification.Property property)
        {
            ownedAttribute.Add(property);
        }
        public void setOwnedAttribute(List<Classification.Property> properties)
        {
            ownedAttribute = properties;
        }


        /// <summary>
        /// addOwnedConnector does not check that the connector's ends refer to roles of this
        /// classifier.
        /// </summary>
        public void addOwnedConnector(Connector connector)
        {
            ownedConnector.Add(connector);
        }
        public void setOwnedConnector(List<Connector> connectors)
        {
            ownedConnector = connectors;
        }


        public void addPart(Classification.Property property)
        {
            part.Add(property);
        }
        /// <summary>
        /// Passing null here makes a later addPart throw NullReferenceException.
        /// </summary>
        public void setPart(List<Classification.Property> properties)
        {
            part = properties;
        }

        public void addRole(ConnectableElement connectable)
        {
            role.Add(connectable);
        }
        public void setRole(List<ConnectableElement> connectables)
        {
            role = connectables;
        }
    }
}
