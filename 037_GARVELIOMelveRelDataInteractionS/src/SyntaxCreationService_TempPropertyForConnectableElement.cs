/*
 * Wraps a property in a TEMPPropertyForConnectableElement so it can be returned where a
 * connectable element is expected. Tag first holds the node from CreateProperty, with isSimple
 * passed through. When TryGetRealDataAndType succeeds, its result replaces Tag. DataType records
 * the runtime type name of the final Tag, or null when Tag is null.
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
    private TEMPPropertyForConnectableElement CreateTEMPPropertyForConnectableElement(DataItem dataItem,bool isSimple = false) {
        TEMPPropertyForConnectableElement node = new TEMPPropertyForConnectableElement();
        node.Tag = CreateProperty(dataItem, isSimple, "");
        if (TryGetRealDataAndType(node.Tag, out var realData)) {
            node.Tag = realData;
        }
        node.DataType = node.Tag?.GetType().Name;
        return node;
    }
}
