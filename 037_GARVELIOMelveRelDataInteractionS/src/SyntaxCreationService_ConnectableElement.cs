/*
 * Chooses which creator builds a connectable element by testing the item's schema against the
 * Property and Parameter schemas, and passes isSimple through unchanged.
 */
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using Newtonsoft.Json;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
    private ConnectableElement CreateConnectableElement(DataItem dataItem, bool isSimple = false) {
        // Property is tested first, so a schema that generalizes from both Property and Parameter
        // is built as a property wrapped in TEMPPropertyForConnectableElement.
        if (dataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId())) {
            return CreateTEMPPropertyForConnectableElement(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom("Parameter".ToSchemaId())) {
            return CreateParameter(dataItem, isSimple);
        }
        // Every other schema falls through to CreateVariable, including one derived from neither
        // Property nor Parameter.
        return CreateVariable(dataItem, isSimple);
    }
}
