/*
 * Builds the display caption of a reception item as plain text, a node label, or styled rich text.
 * The displayed name is the referenced signal's name when that resolves, and the item's own value
 * otherwise. Flags come from elementItem.Mark with the same defaults as operations. Parameter
 * captions come from child Parameter items. The rich-text form is built as ordered TextArea
 * segments and returned through TextParser.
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
    /// 获取接收的标题
    /// </summary>
    private static string GetCaptionOfReception(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false, ElementItem elementItem = null)
    {
        string visibilityText = string.Empty; string stereotypeText = string.Empty; string nameText = string.Empty; string pramasText = string.Empty;
        string returnText = string.Empty; string concurrencyText = string.Empty;
        DataProperty property = null; bool isQuery = false; FontStyle fontStyle = FontStyle.Normal; bool isUnderline = false;
        Color propertyColor = Colors.Black; bool isShowProperty = true; bool isShowVisibilitySign = false;
        bool isShowSignature = true; bool isShowDirection = false; bool isShowStereotype = true;
        if (elementItem != null)
        {
            if (elementItem.Mark.TryGetValue("ReceptionsColor", out var colorString) && Color.TryParse(colorString, out var color)) propertyColor = color;
            // An unparseable Mark value makes bool.TryParse set the flag to false; a missing key
            // keeps the default.
            if (elementItem.Mark.TryGetValue("ShowReceptionsProperties", out var showProperty)) bool.TryParse(showProperty, out isShowProperty);
            if (elementItem.Mark.TryGetValue("ShowReceptionsStereotypes", out var showStereotype)) bool.TryParse(showStereotype, out isShowStereotype);
            if (elementItem.Mark.TryGetValue("ShowReceptionsVisibility", out var showVisibility)) bool.TryParse(showVisibility, out isShowVisibilitySign);
            if (elementItem.Mark.TryGetValue("ShowOperationsSignature", out var showSignature)) bool.TryParse(showSignature, out isShowSignature);
            if (elementItem.Mark.TryGetValue("ShowReceptionsParametersDirectionKnd", out var showDirection)) bool.TryParse(showDirection, out isShowDirection);
        }
        nameText = dataItem.Value;
        // The signal property must be a GUID of an item that currentService resolves; otherwise
        // the reception keeps its own name.
        if (TryGetDataProperty(dataItem, "signal", out property) && property.Value.IsGuid() && DataExtends.TryGetDataItem(currentService, property.Value, out var element))
        {
            nameText = element.Value;
        }
        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
        {
            var parameters = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.Rose), false, false);
            bool isShowDirectionOfReturn = isAttachText && isShowDirection;
            foreach (DataItem parameter in parameters)
            {
                // Only parameters that carry a direction property with a value other than return
                // are listed; parameters lacking the property are left out.
                if (TryGetDataProperty(parameter, "direction", out var direction) && direction.Value != "return")
                {
                    pramasText += $"{GetCaptionOfParameter(parameter, isShowDirectionOfReturn, isAttachText, isMapCaption)},";
                }
            }
            // Removes the comma after the last caption, so captions A and B yield "A,B".
            pramasText = pramasText.TrimEnd(',');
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
                if (TryGetDataProperty(dataItem, "isQuery", out property) && bool.TryParse(property.Value, out isQuery) && isQuery)
                    concurrencyText = LanguageDic.ToLanguageString("查询") + ",";
                // The concurrency value is appended without a comma and comes last, so a query
                // reception with concurrency guarded gives {<query label>,guarded}.
                if (TryGetDataProperty(dataItem, "concurrency", out property) && property.Value != "sequential")
                    concurrencyText += property.Value;
            }
            var constraintText = dataItem.GetDisplayCaptionOfAssociatedConstraint(elementItem, false).Item2;
            var textParser = new TextParser();
            // A leading caret is added when IsInheritForm holds for the classifier behind
            // elementItem and the reception's owner.
            if (elementItem != null && elementItem.TryGetDataItem(out var dataItemOfBelongClassifier) && IsInheritForm(dataItemOfBelongClassifier.Id, dataItem.OwnerId))
            {
                textParser.Areas.Add(new TextArea { Text = "^", IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.Black });
            }
            if (!string.IsNullOrEmpty(stereotypeText))
            {
                textParser.Areas.Add(new TextArea
                    { Text = stereotypeText ?? "", IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.DimGray });
            }
            if (!string.IsNullOrEmpty(visibilityText))
            {
                textParser.Areas.Add(new TextArea { Text = visibilityText, IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Colors.Black });
            }
            // The name segment uses the signal name when it resolved; the parameter segment that
            // follows is not marked IsMain, and no return-type segment is added.
            textParser.Areas.Add(new TextArea { Text = nameText + "(", IsMain = true, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = propertyColor });
            if (!string.IsNullOrEmpty(pramasText) & isShowSignature)
            {
                textParser.Areas.Add(new TextArea { Text = pramasText, IsMain = false, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = Color.FromArgb(255, 62, 62, 47) });
            }
            textParser.Areas.Add(new TextArea { Text = ")", IsMain = true, FontStyle = fontStyle, IsUnderline = isUnderline, FontColor = propertyColor });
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
            // The Rose-domain check tests the item's own Value, not the signal name, when deciding
            // whether to add a visibility sign.
            if (!string.IsNullOrEmpty(dataItem.Value) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var generalDataItem)
                && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, generalDataItem.SchemaId) == SchemaOrigin.Rose
                && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, dataItem.SchemaId) == SchemaOrigin.Rose)
            {
                visibilityText = GetVisibilitySign(dataItem);
            }
            return $"{visibilityText}{nameText}({pramasText}){returnText}";
        }
        // Plain form: the signal name or own name, followed by the joined parameter captions in
        // parentheses.
        return $"{nameText}({pramasText}){returnText}";
    }
}
