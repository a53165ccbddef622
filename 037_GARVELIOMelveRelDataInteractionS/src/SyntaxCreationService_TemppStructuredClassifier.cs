/*
 * Wraps a structured classifier in a TEMPStructuredClassifier and chooses the creator by schema.
 * Items whose schema generalizes from Collaboration go to CreateCollaboration and all others go to
 * CreateEncapsulatedClassifier, with isSimple passed through. As with the property wrapper,
 * TryGetRealDataAndType may replace Tag, and DataType is the runtime type name of the final Tag,
 * or null.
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
    private TEMPStructuredClassifier CreateTempStructuredClassifier(DataItem dataItem,bool isSimple = false) {
        TEMPStructuredClassifier node = new TEMPStructuredClassifier();
        if (dataItem.SchemaId.IsGeneralizationFrom("Collaboration".ToSchemaId())) {
            node.Tag = CreateCollaboration(dataItem, isSimple);
        }
        else {
            node.Tag = CreateEncapsulatedClassifier(dataItem, isSimple);
        }
        if (TryGetRealDataAndType(node.Tag, out var realData)) {
            node.Tag = realData;
        }
        node.DataType = node.Tag?.GetType().Name;
        return node;
    }
}
