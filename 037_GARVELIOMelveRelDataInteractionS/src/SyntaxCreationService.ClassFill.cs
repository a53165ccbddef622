/*
 * Fills the owned members of a class or a structured classifier during export, after the fill for
 * its base kind has run. Both methods read the owner's children from the current work of the
 * single app instance. Each child is sorted by its schema's generalization chain, so the first
 * matching branch wins and a child matching none is ignored. A created member is attached only
 * when IsNotNullNodeElement accepts it. The structured classifier fill handles just properties and
 * connectors, while the class fill adds ports, operations, receptions and the isActive flag.
 */
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Class: the behaviored-classifier part, isActive, then the owned children: ports,
        /// properties (ownedAttribute), operations, receptions and connectors. A port is tested
        /// before property, since a port is a property too.
        /// </summary>
        private void FillChildItemsForClass(Class_ cls, DataItem dataItem)
        {
            // Runs before the isActive step and the child loop, so the behaviored-classifier part
            // is filled before any owned member is added.
            FillChildItemsForBehaviorClassifier(cls, dataItem);

            // isActive
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isActive", out var isActiveProperty)
                && bool.TryParse(isActiveProperty.Value, out bool isActive))
            {
                // A missing isActive property, or a value other than "true" or "false" in any
                // case, leaves the flag as it was.
                cls.setIsActive(isActive);
            }

            // The lookup keys on the class item's Id. When it fails, no owned member is added and
            // only the parts set above remain.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))
            {
                foreach (var c in childItems)
                {
                    if (c.SchemaId.IsGeneralizationFrom("Port".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var port = CreatePort(c);
                        if (IsNotNullNodeElement(port))
                            cls.addOwnedPort(port);
                    }
                    else if (c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var property = CreateProperty(c, false);
                        if (IsNotNullNodeElement(property))
                            cls.addOwnedAttribute(property);
                    }
                    else if (c.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var operation = CreateOperation(c);
                        if (IsNotNullNodeElement(operation))
                            cls.addOwnedOperation(operation);
                    }
                    else if (c.SchemaId.IsGeneralizationFrom("Reception".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var reception = CreateReception(c);
                        if (IsNotNullNodeElement(reception))
                            cls.addOwnedReception(reception);
                    }
                    else if (c.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var connector = CreateConnector(c);
                        if (IsNotNullNodeElement(connector))
                            cls.addOwnedConnector(connector);
                    }
                }
            }
        }
            /// <summary>
        /// StructuredClassifier: the classifier part, then the owned children: properties
        /// (ownedAttribute) and connectors (ownedConnector).
        /// </summary>
        private void FillChildItemsForStructuredClassifier(StructuredClassifier classifier, DataItem dataItem)
        {
            // The classifier part is filled first. Owned attributes and connectors are then added
            // in the order the child lookup returns them.
            FillChildItemsForClassifier(classifier, dataItem);

            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))
            {
                foreach (var c in childItems)
                {
                    // This method has no Port branch. Any child whose schema derives from
                    // Property, a port's included if it does, is added here as an owned attribute.
                    if (c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var property = CreateProperty(c, false);
                        if (IsNotNullNodeElement(property))
                            classifier.addOwnedAttribute(property);
                    }
                    else if (c.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var connector = CreateConnector(c);
                        if (IsNotNullNodeElement(connector))
                            classifier.addOwnedConnector(connector);
                    }
                }
            }
        }
    }
}
