/*
 * Builds a Port syntax node from a DataItem. Unlike most creators here, a port in simple mode
 * still gets its three flags, its type and its multiplicity. Simple mode skips only
 * FillChildItemsForProperty, which is also skipped when DecideIsFullCreatedData reports true. The
 * type is always created in simple mode through CreateType.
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
    private Port CreatePort(DataItem dataItem,bool isSimple = false) {
        Port node = new Port();
        SetBaseAttribute(node, dataItem);

        // The id is passed to AddSimpleCreateData before any attribute is read, so it is passed
        // even if a later parse throws.
        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
        }
        // The flags use bool.Parse, which accepts only "True" or "False" in any case, with
        // surrounding white space allowed. Other text, such as "1", throws FormatException, and a
        // null value throws ArgumentNullException; either one ends the build.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isBehavior", out var isBehaviorDataProperty)) {
            node.isBehavior = bool.Parse(isBehaviorDataProperty.Value);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isConjugated", out var isConjugatedDataProperty)) {
            node.isConjugated = bool.Parse(isConjugatedDataProperty.Value);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isService", out var isServiceDataProperty)) {
            node.isService = bool.Parse(isServiceDataProperty.Value);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typeDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(typeDataProperty.Value, out var typeDataItem)) {
            var node_type = CreateType(typeDataItem,isSimple: true);
            if (IsNotNullNodeElement(node_type)) {
                node.setType(node_type);
            }
        }
        // Multiplicity is handled as for a connector end. Integer bounds go through int.TryParse,
        // and separate value specifications are built in simple mode.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out var lowerDataProperty) &&
            int.TryParse(lowerDataProperty.Value, out var lower)) {
            node.setLower(lower);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValueDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValueDataProperty.Value, out var lowerValueDataItem)) {
            var node_lowerValue = CreateValueSpecification(lowerValueDataItem,true);
            if (IsNotNullNodeElement(node_lowerValue)) {
                node.setLowerValue(node_lowerValue);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upper", out var upperDataProperty) &&
            int.TryParse(upperDataProperty.Value, out var upper)) {
            node.setUpper(upper);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValueDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(upperValueDataProperty.Value, out var upperValueDataItem)) {
            var node_upperValue = CreateValueSpecification(upperValueDataItem,true);
            if (IsNotNullNodeElement(node_upperValue)) {
                node.setUpperValue(node_upperValue);
            }
        }

        // Simple mode returns here, after the attributes above, rather than right after
        // SetBaseAttribute.
        if (isSimple) {
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForProperty(node, dataItem);
        
        return node;
    }
}
