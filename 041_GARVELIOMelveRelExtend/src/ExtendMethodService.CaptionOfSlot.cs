/*
 * Builds a slot's caption as the defining feature's name, an equals sign and the slot's values.
 * Values come from child ValueSpecification items through GetValueOfDefaultValue. With
 * isAttachText, the text is wrapped in a single black main TextArea.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend;

public static partial class ExtendMethodService
{
    /// <summary>
    /// 获取槽的标题
    /// </summary>
    private static string GetCaptionOfSlot(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
    {
        string mainText = string.Empty;
        DataProperty property;

        // The feature is resolved in the current work; if it does not resolve, the caption holds
        // only the values.
        if (TryGetDataProperty(dataItem, "definingFeature", out property) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out DataItem definingFeatureDataItem))
        {
            mainText = definingFeatureDataItem.Value + " = ";
        }
        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
        {
            List<string> values = new List<string>();
            var roleBindsValueSpecifications = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("ValueSpecification", SchemaOrigin.Rose), false, false);
            // A null list fails this test because null > 0 is false. Values 1 and 2 under feature
            // size give "size = 1,2".
            if (roleBindsValueSpecifications?.Count > 0)
            {
                foreach (var roleBindsValueSpecification in roleBindsValueSpecifications)
                {
                    values.Add(GetValueOfDefaultValue(roleBindsValueSpecification));
                }
            }
            mainText += string.Join(",", values);
        }
        if (isAttachText)
        {
            var textParser = new TextParser();
            // Empty text adds no area, so the parser's string form comes from no segments.
            if (!string.IsNullOrEmpty(mainText))
            {
                textParser.Areas.Add(new TextArea
                {
                    Text = mainText,
                    IsMain = true,
                    FontStyle = FontStyle.Normal,
                    FontColor = Colors.Black
                });
            }
            return textParser.ToString();
        }
        return mainText;
    }
}
