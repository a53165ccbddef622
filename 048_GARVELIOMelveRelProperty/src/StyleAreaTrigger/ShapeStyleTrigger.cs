/*
 * Applies one changed style value to a diagram element on the canvas and reports whether this
 * trigger handled the style name. RefreshMapByStyleValueChanged sends the change through six
 * private handlers in a fixed order: general shape styles, then attributes, operations, ports,
 * receptions and behaviors. Each handler switches on the style definition's name and returns true
 * as soon as it recognises it, even when the value cannot be parsed or the case changes nothing.
 * Handlers either change the shape directly (colours, fonts, compartment visibility) or rebuild
 * captions of child text entries through ExtendMethodService, looking up model data in
 * SingleApp.Instance().CurrentWork.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using System;
using System.Collections.Generic;
using Avalonia;

namespace GARVELIO.MelveRel.Property.StyleAreaTrigger;
/// <summary>
/// Style trigger for shape elements; it claims a style name by returning true, and a claimed name
/// is not offered to any later handler.
/// </summary>
public class ShapeStyleTrigger : BaseStyleTrigger {
    /// <summary>
    /// Key that identifies this trigger among the BaseStyleTrigger subclasses.
    /// </summary>
    public override string Key => "shape";

    /// <summary>
    /// Returns false when obj is not an IElement or when no handler recognises the style name.
    /// Otherwise it returns true from the first handler that claims the name, so when two handlers
    /// list the same name, the earlier handler in this chain wins.
    /// </summary>
    public override bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue, string oldValue)
    {
        if (obj is IElement ele)
        {
            // GeneralStyleTrigger runs first and acts only on IShape elements. For any other
            // element it returns false, and the compartment handlers below still get a chance to
            // claim the name.
            if (GeneralStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
            if (AttributesStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
            if (OperationsStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
            if (PortsStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
            if (ReceptionsStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
            if (BehaviorsStyleTrigger(Canvas, ele, styleDefinition, newValue, oldValue))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Handles styles that apply to the shape as a whole. Each recognised name returns true whether
    /// or not newValue parses, so a malformed value leaves the shape unchanged and still counts as
    /// handled. An unknown name, or an element that is not an IShape, yields false.
    /// </summary>
    private bool GeneralStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue)
    {
        if (ele is IShape shape)
        {
            switch (styleDefinition.Name)
            {
                // Colour cases use Avalonia's Color.TryParse. An unparsable string such as "abc"
                // skips the setter, and the shape keeps its previous colour.
                case "FillColor1":
                    if (Color.TryParse(newValue, out var fillColor1))
                    {
                        shape.SetFillColor1(fillColor1);
                    }
                    return true;
                case "FillColor2":
                    if (Color.TryParse(newValue, out var fillColor2))
                    {
                        shape.SetFillColor2(fillColor2);
                    }
                    return true;
                case "UseFillColor":
                    if (bool.TryParse(newValue, out var useFillColor))
                    {
                        shape.SetIsFillColor(useFillColor);
                    }
                    return true;
                case "PenColor":
                    if (Color.TryParse(newValue, out var lineColor))
                    {
                        shape.SetBorderColor(lineColor);
                    }
                    return true;
                case "TextColor":
                    if (Color.TryParse(newValue, out var fontColor))
                    {
                        shape.SetFontColor(fontColor);
                    }
                    return true;
                case "TextFont":
                    shape.SetFontName(newValue);
                    return true;
                case "AutoResizing":
                    if (bool.TryParse(newValue, out var isResizing))
                    {
                        shape.SetAutoResize(isResizing);
                    }
                    return true;
                case "UseFixedConnectionPoints":
                    if (bool.TryParse(newValue, out var isConnectionPtFixed))
                    {
                        shape.UseFixedConnectionPoint = isConnectionPtFixed;
                    }
                    return true;
                case "HeaderInBold":
                    if (bool.TryParse(newValue, out var inBold))
                    {
                        // Only the Bold bit is changed and the other style bits are kept. For
                        // example, Bold|Italic with inBold false becomes Italic, and Italic with
                        // inBold true becomes Bold|Italic.
                        AvaloniaFontStyle fontStyle = shape.GetFontStyle();
                        shape.SetFontStyle(inBold ? (fontStyle |= AvaloniaFontStyle.Bold) : (fontStyle&= ~AvaloniaFontStyle.Bold));
                    }
                    return true;
                case "StereotypeColor":
                    if (Color.TryParse(newValue, out var stereotypeFontColor))
                    {
                        shape.SetStereotypeFontColor(stereotypeFontColor);
                    }
                    return true;
                case "StereotypeFont":
                    shape.SetStereotypeFontName(newValue);
                    return true;
                case "ShowConstraint":
                    if (bool.TryParse(newValue, out var isShowConstraint))
                    {
                        shape.SetConstraintShow(isShowConstraint);
                    }
                    return true;
                // Tagged-value visibility is set only when the shape is a BaseMetaClass. For other
                // shapes the cast yields null, nothing is changed, and the name is still reported
                // as handled.
                case "ShowTaggedValues":
                    if (bool.TryParse(newValue, out var isShowTaggedValue))
                    {
                        (shape as BaseMetaClass)?.SetTagValueShow(isShowTaggedValue);
                    }
                    return true;
                case "ConstraintTextMode":
                    // newValue is not read here. The constraint caption is recomputed from the
                    // element's current data and element items, and both items must resolve or
                    // nothing is refreshed.
                    if (ele.TryGetDataItem(out var metaData) && ele.TryGetElementItem(out var elementData))
                    {
                        var result = ExtendMethodService.GetDisplayCaptionOfAssociatedConstraint(metaData, elementData, true);
                        // An empty caption text (Item2) triggers a second attempt. If the data
                        // item derives from ConstraintProperty, the caption is taken instead from
                        // the data item referenced by its "type" property.
                        if (string.IsNullOrEmpty(result.Item2))
                        {
                            if (metaData.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId(), false, false) &&
                                metaData.TryGetDataProperty("type", out var typeProperty) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out var constraintDataItem))
                            {
                                result = ExtendMethodService.GetDisplayCaptionOfAssociatedConstraint(constraintDataItem, elementData, true);
                            }
                        }
                        // Sends an Update refresh with an empty id, carrying the caption pair that
                        // was finally chosen, whether it came from the first or the second lookup.
                        ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Value, 0, new[] { new PropertyItem("", result.Item1, result.Item2, OperType.Update) });
                    }
                    return true;
                case "LineWidth":
                    // Line width is parsed as an integer, so a value such as "1.5" fails and
                    // leaves the width unchanged.
                    if (int.TryParse(newValue, out var lineWidth))
                    {
                        shape.SetLineWidth(lineWidth);
                    }
                    return true;
                case "SuppressStructure":
                    if (bool.TryParse(newValue, out var isStructureSuppressed))
                    {
                        // The style says "suppress", so the parsed flag is negated: true hides the
                        // structure compartment and false shows it.
                        ExtendMethodService.SetCompartmentVisibility(ele, MapRefreshSecondType.Structure, !isStructureSuppressed);
                    }
                    return true;
                case "ShowStereotypes":
                    // Maps each of the six display strings to a StereotypeVisibleStyle value on
                    // the element's stereotype. A string that matches none of them changes nothing
                    // but is still reported as handled.
                    if (newValue== "不显示")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.HideAll);
                    }
                    else if (newValue == "文本")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.TextOnly);
                    }
                    else if (newValue == "文本和图标")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.TextAndIcon);
                    }
                    else if (newValue == "图标")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.IconOnly);
                    }
                    else if (newValue == "形状图和文本")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.NoteAndText);
                    }
                    else if (newValue == "形状图")
                    {
                        Canvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.NoteOnly);
                    }
                    return true;
                case "WrapWords":
                    if (bool.TryParse(newValue, out var isWrapWords))
                    {
                        shape.SetAutowords(isWrapWords);
                    }
                    return true;
                case "ShowMember":
                    // Needs all four lookups to succeed: the element is a ShapeMeta, both data and
                    // element items resolve, and the owner has child data items. If any one fails,
                    // the member list is left untouched.
                    if (ele is global::MelveRel.DiagramMap.Core.Model.Shape.ShapeMeta meta &&
                        ele.TryGetDataItem(out var metaDataItem) &&
                        ele.TryGetElementItem(out var elementItem) &&
                        SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(metaDataItem.Id, out var childDataItems))
                    {
                        // Text entries are collected once before the loop. Entries added during
                        // the loop are not in this list, but each child is checked only once
                        // anyway.
                        var allTextMeta = meta.GetAllTextMeta();
                        foreach (var child in childDataItems)
                        {
                            // Children without a "visibility" property are skipped, so they are
                            // neither added nor removed.
                            if (child.TryGetDataProperty("visibility", out var visibeleProperty))
                            {
                                if (this.IsMeetVisibilityRule(newValue, visibeleProperty.Value))
                                {
                                    // A child that passes the rule is added only if no text entry
                                    // already carries its id, which keeps members that are already
                                    // shown from being listed twice.
                                    if (!allTextMeta.Exists(o => o.BusinessID == child.Id))
                                    {
                                        ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, child.SchemaId.ToMapRefreshSecondType(), new[] { new PropertyItem(child.Id, child.Value, child.GetCaptionOfAttachText("", elementItem)) });
                                    }
                                }
                                else
                                {
                                    // A child that fails the visibility rule is removed from the
                                    // shape whether or not it is currently shown.
                                    ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, child.SchemaId.ToMapRefreshSecondType(), new[] { new PropertyItem(child.Id, child.Value, child.Value, OperType.Remove) });
                                }
                            }
                        }
                    }
                    return true;
                // An action's shape shows its name for 显示名称 and its body otherwise, as its element
                // item's NameDisplayMode mark says (ExtendMethodService.GetCaptionBySituation).
                case "NameDisplayMode":
                    if (ele.TryGetElementItem(out var nameModeItem))
                    {
                        // The mode is stored in the element item's Mark before the refresh,
                        // because the caption refresh that follows reads the new mode from there.
                        nameModeItem.Mark[StylePropertyConst.NameDisplayMode] = newValue;
                        ExtendMethodService.RefreshCaptionOfMapElement(ele, MapRefreshFirstType.OPAQUE_EXPRESSION_BODY);
                    }
                    return true;
                // Claimed with no change, so that later handlers never receive this name.
                case "ShowInherited":
                    return true;
                case "ShowOwner":
                case "ShowMultiplicity":
                    // Both names only rebuild the element's value caption; newValue itself is not
                    // read.
                    ExtendMethodService.RefreshCaptionOfMapElement(ele, MapRefreshFirstType.Value);
                    return true;
                default:
                    break;
            }
        }
        // Reached for unknown names and for elements that are not shapes, so
        // RefreshMapByStyleValueChanged tries the attribute handler next.
        return false;
    }

    /// <summary>
    /// Handles attribute-compartment styles. Listed names with no action still return true so they
    /// stop the chain, and any name not listed returns false.
    /// </summary>
    private bool AttributesStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue) {
        switch (styleDefinition.Name)
        {
            case "ShowAttributesProperties":
            case "ShowAttributesVisibility":
            case "ShowAttributesStereotypes":
            case "ShowAttributesConstraints":
            case "ShowDefaultAttributesValue":
            case "ShowAttributesType":
            case "AttributesColor":
            case "AttributesConstraintTextMode":
                // These display options do not read newValue. Every attribute line is rebuilt as
                // an Update from current data, and the rebuild is skipped unless the element item,
                // the data item and an ITextOper view are all present.
                if (ele.TryGetElementItem(out var eleData) && ele.TryGetDataItem(out var metaData))
                {
                    if (ele is ITextOper textOper)
                    {
                        var allTextMeta = textOper.GetAllTextMeta();
                        foreach (var textMeta in allTextMeta)
                        {
                            // A text entry is refreshed only when it has a non-empty BusinessID
                            // that resolves in the current work to an item derived from Property.
                            // Entries for operations, ports and so on are left alone.
                            if (!string.IsNullOrEmpty(textMeta.BusinessID) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(textMeta.BusinessID, out var propDataItem) &&
                                propDataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false, true))
                            {
                                ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, propDataItem.SchemaId.ToMapRefreshSecondType(),
                                    new[] { new PropertyItem(propDataItem.Id, propDataItem.SchemaId, propDataItem.Value,
                                        propDataItem.GetCaptionOfAttachText("", eleData), OperType.Update) });
                            }
                        }
                    }
                }
                break;
            // This case and the other empty cases below are accepted without changing the map.
            case "AttributesFont":
                break;
            case "ShowAttributesCompartmentName":
                if (bool.TryParse(newValue, out var isShowAttributesCompartmentName))
                {
                    if (ele is BaseMetaClass baseMetaClass)
                    {
                        baseMetaClass.SetCompartNameVisible((int)MapRefreshSecondType.Attribute, isShowAttributesCompartmentName);
                        // The compartment-name flag is also copied to every second-level
                        // compartment registered under Attribute, so nested compartments show or
                        // hide their names together with the parent.
                        foreach (var secondLevelCompartment in CompartmentTypeDefinition.Instance().GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Attribute))
                        {
                            baseMetaClass.SetCompartNameVisible(secondLevelCompartment.Type, isShowAttributesCompartmentName);
                        }
                    }
                }
                break;
            case "ShowAttributesInheritesSign":
                break;
            case "ShowAttributesTaggedValues":
                break;
            case "ShowAssociationEndsAsAttributes":
                break;
            case "AttributesSortMode":
                break;
            case "SuppressAttributes":
                if (bool.TryParse(newValue, out var isAttributesSuppressed))
                {
                    // Suppression hides the Attribute compartment and each registered second-level
                    // compartment beneath it. A value that does not parse as a bool changes none
                    // of them.
                    ExtendMethodService.SetCompartmentVisibility(ele, MapRefreshSecondType.Attribute, !isAttributesSuppressed);
                    foreach (var secondLevelCompartment in CompartmentTypeDefinition.Instance().GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Attribute))
                    {
                        ExtendMethodService.SetCompartmentVisibility(ele, (MapRefreshSecondType)secondLevelCompartment.Type, !isAttributesSuppressed);
                    }
                }
                break;
            default:
                return false;//不包含
        }
        return true;
    }

    /// <summary>
    /// Handles operation-compartment styles in the same way as attributes, but suppression and
    /// compartment-name visibility act only on the top-level Operation compartment, with no
    /// second-level loop.
    /// </summary>
    private bool OperationsStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue) {
        switch (styleDefinition.Name)
        {
            case "ShowOperationsParametersDirectionKnd":
            case "ShowOperationsStereotypes":
            case "ShowOperationsConstraints":
            case "OperationsColor":
            case "ShowOperationsVisibility":
            case "ShowOperationsProperties":
            case "ShowOperationsSignature":
            case "OperationsConstraintTextMode":
                if (ele.TryGetElementItem(out var eleData) && ele.TryGetDataItem(out var metaData))
                {
                    if (ele is ITextOper textOper)
                    {
                        var allTextMeta = textOper.GetAllTextMeta();
                        foreach (var textMeta in allTextMeta)
                        {
                            // Only text entries whose data item derives from Operation are
                            // rebuilt; the other entries keep their current captions.
                            if (!string.IsNullOrEmpty(textMeta.BusinessID) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(textMeta.BusinessID, out var operationDataItem) &&
                                operationDataItem.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(), false, false))
                            {
                                ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, operationDataItem.SchemaId.ToMapRefreshSecondType(),
                                    new[] { new PropertyItem(operationDataItem.Id, operationDataItem.SchemaId, operationDataItem.Value,
                                        operationDataItem.GetCaptionOfAttachText("", eleData), OperType.Update) });
                            }
                        }
                    }
                }
                break;
            case "SuppressOperation":
                if (bool.TryParse(newValue, out var isOperationsSuppressed))
                {
                    // Negated like the other suppress styles: "true" hides the operation
                    // compartment and "false" shows it.
                    ExtendMethodService.SetCompartmentVisibility(ele, MapRefreshSecondType.Operation, !isOperationsSuppressed);
                }
                break;
            case "ShowOperationsTaggedValues":
                break;
            case "ShowOperationsCompartmentName":
                if (bool.TryParse(newValue, out var isShowParametersCompartmentName))
                {
                    if (ele is BaseMetaClass baseMetaClass)
                    {
                        baseMetaClass.SetCompartNameVisible((int)MapRefreshSecondType.Operation, isShowParametersCompartmentName);
                    }
                }
                break;
            case "ShowOperationsInheritesSign":
                break;
            case "OperationsSortMode":
                break;
            case "OperationsFont":
                break;
            default:
                return false;//不包含
        }
        return true;
    }

    /// <summary>
    /// Handles port-compartment styles. Suppression and compartment-name visibility also reach the
    /// second-level compartments registered under Port, as they do for attributes.
    /// </summary>
    private bool PortsStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue) {
        switch (styleDefinition.Name)
        {
            case "SuppressPorts":
                if (bool.TryParse(newValue, out var isOperationsSuppressed))
                {
                    ExtendMethodService.SetCompartmentVisibility(ele, MapRefreshSecondType.Port, !isOperationsSuppressed);
                    // Second-level compartment types are cast from their integer Type to
                    // MapRefreshSecondType before their visibility is set.
                    foreach (var secondLevelCompartment in CompartmentTypeDefinition.Instance().GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Port))
                    {
                        ExtendMethodService.SetCompartmentVisibility(ele, (MapRefreshSecondType)secondLevelCompartment.Type, !isOperationsSuppressed);
                    }
                }
                break;
            case "ShowPortsType":
            case "ShowPortsProperties":
            case "ShowPortsVisibility":
            case "ShowPortsStereotypes":
            case "ShowPortsConstraints":
            case "PortsColor":
            case "ShowDefaultPortsValue":
            case "PortsConstraintTextMode":
                if (ele.TryGetElementItem(out var eleData) && ele.TryGetDataItem(out var metaData))
                {
                    if (ele is ITextOper textOper)
                    {
                        var allTextMeta = textOper.GetAllTextMeta();
                        foreach (var textMeta in allTextMeta)
                        {
                            // Only entries whose data item derives from Port are refreshed. The
                            // variable name aside, these are port items, not operations.
                            if (!string.IsNullOrEmpty(textMeta.BusinessID) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(textMeta.BusinessID, out var operationDataItem) &&
                                operationDataItem.SchemaId.IsGeneralizationFrom("Port".ToSchemaId(), false, true))
                            {
                                ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, operationDataItem.SchemaId.ToMapRefreshSecondType(),
                                    new[] { new PropertyItem(operationDataItem.Id, operationDataItem.SchemaId, operationDataItem.Value,
                                        operationDataItem.GetCaptionOfAttachText("", eleData), OperType.Update) });
                            }
                        }
                    }
                }
                break;
            case "ShowAssociationEndsAsPorts":
                break;
            case "PortsFont":
                break;
            case "PortsSortMode":
                break;
            case "ShowPortsInheritesSign":
                break;
            case "ShowPortsTaggedValues":
                break;
            case "ShowPortsCompartmentName":
                if (bool.TryParse(newValue, out var isShowPortsCompartmentName))
                {
                    if (ele is BaseMetaClass baseMetaClass)
                    {
                        baseMetaClass.SetCompartNameVisible((int)MapRefreshSecondType.Port, isShowPortsCompartmentName);
                        foreach (var secondLevelCompartment in CompartmentTypeDefinition.Instance().GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Port))
                        {
                            baseMetaClass.SetCompartNameVisible(secondLevelCompartment.Type, isShowPortsCompartmentName);
                        }
                    }
                }
                break;
            default:
                return false;//不包含
        }
        return true;
    }

    /// <summary>
    /// Handles reception-compartment styles; suppression and compartment-name visibility act only
    /// on the top-level Reception compartment.
    /// </summary>
    private bool ReceptionsStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue) {
        switch (styleDefinition.Name)
        {
            case "ReceptionsSortMode":
                break;
            case "ReceptionsFont":
                break;
            case "ShowReceptionsInheritesSign":
                break;
            case "ShowReceptionsParametersDirectionKnd":
            case "ReceptionsColor":
            case "ShowReceptionsVisibility":
            case "ShowReceptionsProperties":
            case "ShowOperationsSignature":
            case "ShowReceptionsStereotypes":
            case "ShowReceptionsConstraints":
            case "ReceptionsConstraintTextMode":
                // Rebuilds captions of text entries whose data item derives from Reception, using
                // the same lookup-and-Update pattern as the other compartment handlers.
                if (ele.TryGetElementItem(out var eleData) && ele.TryGetDataItem(out var metaData))
                {
                    if (ele is ITextOper textOper)
                    {
                        var allTextMeta = textOper.GetAllTextMeta();
                        foreach (var textMeta in allTextMeta)
                        {
                            if (!string.IsNullOrEmpty(textMeta.BusinessID) &&
                                SingleApp.Instance().CurrentWork.TryGetDataItem(textMeta.BusinessID, out var propDataItem) &&
                                propDataItem.SchemaId.IsGeneralizationFrom("Reception".ToSchemaId(), false, false))
                            {
                                ExtendMethodService.RefreshMapElement(ele, MapRefreshFirstType.Child, propDataItem.SchemaId.ToMapRefreshSecondType(),
                                    new[] { new PropertyItem(propDataItem.Id, propDataItem.SchemaId, propDataItem.Value,
                                        propDataItem.GetCaptionOfAttachText("", eleData), OperType.Update) });
                            }
                        }
                    }
                }
                break;
            // Only the Reception compartment's name visibility is changed, and only for
            // BaseMetaClass elements.
            case "ShowReceptionsCompartmentName":
                if (bool.TryParse(newValue, out var isShowOperationsCompartmentName))
                {
                    if (ele is BaseMetaClass baseMetaClass)
                    {
                        baseMetaClass.SetCompartNameVisible((int)MapRefreshSecondType.Reception, isShowOperationsCompartmentName);
                    }
                }
                break;
            case "ShowReceptionsTaggedValues":
                break;
            case "SuppressReceptions":
                if (bool.TryParse(newValue, out var isPropertiesSuppressed))
                {
                    // A parsed true hides the reception compartment and a parsed false shows it
                    // again.
                    ExtendMethodService.SetCompartmentVisibility(ele, MapRefreshSecondType.Reception, !isPropertiesSuppressed);
                }
                break;
            default:
                return false;//不包含
        }
        return true;
    }

    /// <summary>
    /// Every behavior style name is claimed without changing the map, so these names return true
    /// and stop the chain. Any other name returns false, which makes RefreshMapByStyleValueChanged
    /// return false as well.
    /// </summary>
    private bool BehaviorsStyleTrigger(Diagram Canvas, IElement ele, ElementStyleDefinition styleDefinition, string newValue, string oldValue) {
        switch (styleDefinition.Name)
        {
            case "ShowBehaviorsStereotypes":
                break;
            case "ShowBehaviorsSignature":
                break;
            case "BehaviorsConstraintTextMode":
                break;
            case "ShowBehaviorsConstraints":
                break;
            case "ShowBehaviorsProperties":
                break;
            case "BehaviorsColor":
                break;
            case "ShowBehaviorsInheritesSign":
                break;
            case "BehaviorsFont":
                break;
            case "ShowBehaviorsParametersDirectionKnd":
                break;
            case "SuppressBehaviors":
                break;
            case "ShowBehaviorsTaggedValues":
                break;
            default:
                return false;//不包含
        }
        return true;
    }

    /// <summary>
    /// Decides whether a member with the given visibility passes the member-display rule used by
    /// ShowMember. The "全部" rule lets every member through, and the "仅公共" rule lets through only
    /// "public".
    /// </summary>
    private bool IsMeetVisibilityRule(string rule, string visibility)
    {
        if (rule == "全部")
        {
            return true;
        }
        else 
        if (rule == "仅公共")
        {
            // Under "仅公共", "protected" or "package" yields false; it falls through to the final
            // return.
            if (visibility == "public")
            {
                return true;
            }
        }
        else if (visibility != "private")
        {
            // Any other rule string accepts every visibility except "private". For example,
            // "package" or a null visibility passes, while "private" returns false.
            return true;
        }

        return false;
    }
}
