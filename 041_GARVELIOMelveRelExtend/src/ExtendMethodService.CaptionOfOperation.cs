/*
 * Builds the display caption of an operation item in one of three forms: a plain signature, a node
 * label, or styled rich text. Display flags start from defaults and can be overridden by string
 * entries in elementItem.Mark. Parameter captions come from the item's child Parameter items
 * through GetCaptionOfParameter, and the return type comes from the type property. With
 * isAttachText, ordered TextArea segments are returned through TextParser. Otherwise isNode may
 * prefix a visibility sign, and the plain form is name(params).
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using Avalonia.Media;
using System;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Extend;

public static partial class ExtendMethodService
{
    /// <summary>
    /// 获取操作的标题
    /// </summary>
    private static string GetCaptionOfOperation(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false, ElementItem elementItem = null)
    {
        string visibilityText = string.Empty; string stereotypeText = string.Empty; string pramasText = string.Empty;
        string returnText = string.Empty; string concurrencyText = string.Empty;
        DataProperty property = null; bool isQuery = false; FontStyle fontStyle = FontStyle.Normal; bool isUnderline = false;
        // Defaults apply when elementItem is null or lacks a key: properties, signature and
        // stereotypes are shown, the visibility sign and parameter direction are hidden, and the
        // name colour is black.
        Color propertyColor = Colors.Black; bool isShowProperty = true; bool isShowDirection = false; bool isShowVisibilitySign = false; bool isShowSignature = true; bool isShowStereotype = true;
        if (elementItem != null)
        {
            if (elementItem.Mark.TryGetValue("OperationsColor", out var colorString) && Color.TryParse(colorString, out var color)) propertyColor = color;
            // When the text does not parse, bool.TryParse writes false into the flag, so a
            // malformed Mark value turns off even a flag that defaults to true; a missing key
            // keeps the default.
            if (elementItem.Mark.TryGetValue("ShowOperationsProperties", out var showProperty)) bool.TryParse(showProperty, out isShowProperty);
            if (elementItem.Mark.TryGetValue("ShowOperationsStereotypes", out var showStereotype)) bool.TryParse(showStereotype, out isShowStereotype);
            if (elementItem.Mark.TryGetValue("ShowOperationsVisibility", out var showVisibility)) bool.TryParse(showVisibility, out isShowVisibilitySign);
            if (elementItem.Mark.TryGetValue("ShowOperationsSignature", out var showSignature)) bool.TryParse(showSignature, out isShowSignature);
            if (elementItem.Mark.TryGetValue("ShowOperationsParametersDirectionKnd", out var showDirection)) bool.TryParse(showDirection, out isShowDirection);
        }
        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
        {
            var parameters = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.Rose), false, false);
            // Parameter direction is requested only for rich text with the direction mark on;
            // isMapCaption is passed through unchanged.
            bool isShowDirectionOfReturn = isAttachText && isShowDirection;
            foreach (DataItem parameter in parameters)
            {
                // Only the return parameter is skipped; parameters without a direction property
                // keep the default direction and reach the list.
                if (!TryGetDataProperty(parameter, "direction", out var direction) || direction.Value != "return")
                {
                    pramasText += $"{GetCaptionOfParameter(parameter, isShowDirectionOfReturn, isAttachText, isMapCaption)},";
                }
            }
            // Each caption was added with a trailing comma, so captions A and B give "A,B," and
            // trimming yields "A,B"; with no listed parameters the text stays empty.
            pramasText = pramasText.TrimEnd(',');
        }
        // This parses as isNode || (isAttachText && isShowSignature). The type property must hold
        // a GUID of an item that currentService resolves, or no return text is added.
        if (isNode || isAttachText && isShowSignature)
            if (TryGetDataProperty(dataItem, "type", out property) && property.Value.IsGuid() && DataExtends.TryGetDataItem(currentService, property.Value, out var returnDataItem))
            {
                returnText = $" : {returnDataItem.Value}";
            }
        if (isAttachText)
        {
            if (isShowVisibilitySign)
                visibilityText = GetVisibilitySign(dataItem);
            if (isShowStereotype)
                stereotypeText = GetStereotypeOfText(dataItem);
            if (TryGetDataProperty(dataItem, "isStatic", out property) && bool.TryParse(property.Value, out bool isStatic) && isStatic)
                isUnderline = true;
            if (TryGetDataProperty(dataItem, "isAbstract", out property) && bool.TryParse(property.Value, out bool isAbstract) && isAbstract)
                fontStyle = FontStyle.Italic;
            if (isShowProperty)
            {
                // Each property fragment ends in a comma that is trimmed when the list is wrapped
                // in braces, so a query with concurrency guarded gives {<query label>,guarded}.
                if (TryGetDataProperty(dataItem, "isQuery", out property) && bool.TryParse(property.Value, out isQuery) && isQuery)
                    concurrencyText = LanguageDic.ToLanguageString("查询") + ",";
                if (TryGetDataProperty(dataItem, "concurrency", out property) && property.Value != "sequential")
                    concurrencyText = concurrencyText + property.Value + ",";
                // redefinedOperation holds ids separated by semicolons; each id that resolves adds
                // a localized label and that operation's name, and unresolved ids are dropped.
                if (TryGetDataProperty(dataItem, "redefinedOperation", out property))
                {
                    foreach (var item in property.Value.ToListBySplit(';'))
                    {
                        if (DataExtends.TryGetDataItem(currentService, item, out var redefinedOperationDataItem))
                            concurrencyText = concurrencyText + LanguageDic.ToLanguageString("重定义") + " " + redefinedOperationDataItem.Value + ",";
                    }
                }
            }
            var constraintText = dataItem.GetDisplayCaptionOfAssociatedConstraint(elementItem, false).Item2;
            var textParser = new TextParser();
            // A leading caret is added when IsInheritForm holds for the classifier behind
            // elementItem and the operation's owner.
            if (elementItem != null && elementItem.TryGetDataItem(out var dataItemOfBelongClassifier) && IsInheritForm(dataItemOfBelongClassifier.Id, dataItem.OwnerId))
            {
                textParser.Areas.Add(new TextArea { Text = "^", IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.Black });
            }
            if (!string.IsNullOrEmpty(stereotypeText))
            {
                textParser.Areas.Add(new TextArea { Text = stereotypeText ?? "", IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.DimGray });
            }
            if (!string.IsNullOrEmpty(visibilityText))
            {
                textParser.Areas.Add(new TextArea { Text = visibilityText, IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.Black });
            }
            // Segments go in display order: caret, stereotype, visibility, name with "(",
            // parameters, ")", return type, braced properties, constraint. The brackets are always
            // emitted, so hidden parameters still show "()".
            textParser.Areas.Add(new TextArea { Text = dataItem.Value + "(", IsMain = true, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = propertyColor });
            if (!string.IsNullOrEmpty(pramasText) & isShowSignature)
            {
                textParser.Areas.Add(new TextArea { Text = pramasText, IsMain = true, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Color.FromArgb(255, 62, 62, 47) });
            }
            textParser.Areas.Add(new TextArea { Text = ")", IsMain = true, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = propertyColor });
            if (!string.IsNullOrEmpty(returnText))
            {
                textParser.Areas.Add(new TextArea { Text = returnText, IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Color.FromArgb(255, 62, 62, 47) });
            }
            if (!string.IsNullOrEmpty(concurrencyText))
            {
                textParser.Areas.Add(new TextArea { Text = $"{{" + concurrencyText.TrimEnd(',') + "}", IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.DimGray });
            }
            if (!string.IsNullOrEmpty(constraintText))
            {
                textParser.Areas.Add(new TextArea { Text = constraintText, IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.DimGray });
            }
            return textParser.ToString();
        }
        if (isNode)
        {
            visibilityText = string.Empty;
            // A visibility sign is added only for a named operation whose owner resolves in the
            // current work and whose own schema and owner's schema are both in the Rose domain.
            if (!string.IsNullOrEmpty(dataItem.Value) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var generalDataItem)
                && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, generalDataItem.SchemaId) == SchemaOrigin.Rose
                && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, dataItem.SchemaId) == SchemaOrigin.Rose)
            {
                visibilityText = GetVisibilitySign(dataItem);
            }
            // For example, operation Foo with parameter caption P1 and return type Int gives
            // <sign>Foo(P1) : Int.
            return $"{visibilityText}{dataItem.Value}({pramasText}){returnText}";
        }
        // This is reached only when isNode and isAttachText are both false, so returnText is still
        // empty here.
        return $"{dataItem.Value}({pramasText}){returnText}";
    }
}
