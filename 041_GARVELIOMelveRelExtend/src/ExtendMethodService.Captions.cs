using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Language;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        #region 文本获取

        /// <summary>
        /// The caption of the item as a tree node (one line).
        /// </summary>
        public static string GetCaptionOfNode(this DataItem dataItem)
        {
            return GetCaptionBySituation(dataItem, isNode: true);
        }

        /// <summary>
        /// The caption of the item as text attached to a shape, e.g. an entry of a compartment;
        /// ele is the shape's element, whose marks choose what the text shows.
        /// </summary>
        public static string GetCaptionOfAttachText(this DataItem dataItem, string attachTxtMark = "", ElementItem ele = null)
        {
            return GetCaptionBySituation(dataItem, isAttachText: true, attachTxtMark: attachTxtMark, ele: ele);
        }

        /// <summary>
        /// The caption of the item's own shape; ele is that shape's element, whose marks choose
        /// what the caption shows (e.g. the owners in front).
        /// </summary>
        public static string GetCaptionOfMapElement(this DataItem dataItem, ElementItem ele = null)
        {
            return GetCaptionBySituation(dataItem, isMapCaption: true, ele: ele);
        }

        /// <summary>
        /// The caption of a relationship as a tree node: its node caption followed by its source
        /// and target, e.g. "uses(A → B)", or "(A → B)" when it has no name. A relationship whose
        /// ends cannot both be resolved shows its node caption only.
        /// </summary>
        public static string GetRelationNodeCaption(this DataItem dataItem)
        {
            string caption = GetCaptionOfNode(dataItem);
            if (!string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId)
                && DataExtends.TryGetDataItem(currentService, dataItem.SourceId, out DataItem source)
                && DataExtends.TryGetDataItem(currentService, dataItem.TargetId, out DataItem target))
            {
                caption = $"{caption}({source.Value} → {target.Value})";
            }
            return caption;
        }

        /// <summary>
        /// The display value of the ValueSpecification that the named property of the item refers
        /// to, e.g. the body of a constraint's "specification" or the expression of a time
        /// event's "when". False when the property is empty, its item is missing or is no value
        /// specification.
        /// </summary>
        public static bool TryGetDisplayValueOfValueSpecification(this DataItem dataItem, string propertyName, out string displayValue, out ValueCategory category)
        {
            displayValue = string.Empty;
            category = ValueCategory.None;
            if (TryGetDataProperty(dataItem, propertyName, out DataProperty property)
                && DataExtends.TryGetDataItem(currentService, property.Value, out DataItem valueSpecification))
            {
                return TryGetValueOfValueSpecification(valueSpecification, out displayValue, out _, out category);
            }
            return false;
        }

        /// <summary>
        /// One entry per stereotype applied to the item and not derived from InvisibleStereotype:
        /// the stereotype id and its shown name (the Chinese term or schema name when stereotypes
        /// are shown in Chinese, else the keyword or the stereotype's name), which the shapes
        /// wrap in guillemets. False when there is none.
        /// </summary>
        public static bool TryGetDisplayStereotypes(this DataItem dataItem, out List<PropertyItem> stereotypes)
        {
            stereotypes = new List<PropertyItem>();
            if (TryGetDataProperty(dataItem, "Applied Stereotype", out DataProperty dataProperty))
            {
                foreach (string stereotypeId in dataProperty.Value.ToListBySplit(';'))
                {
                    if (stereotypeId.IsGeneralizationFrom(CustomizationExtend.ToStereotypeId("InvisibleStereotype"), false, false))
                    {
                        continue;
                    }
                    string name = null;
                    if (LocalConfiger.Instance().IsStereotypeChinese)
                    {
                        StereotypeTerm stereotypeTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Id == stereotypeId);
                        if (stereotypeTerm != null)
                            name = stereotypeTerm.Chinese;
                        else if (SchemaExtends.TryGetSchemaDataBy(currentService, stereotypeId, out SchemaDataItem schema))
                            name = schema.NameAs;
                    }
                    else if (DataExtends.TryGetDataItem(currentService, stereotypeId, out DataItem stereotype))
                    {
                        name = currentService.TryGetKeyword(stereotype, out string keyword) ? keyword : stereotype.Value;
                    }
                    // A stereotype of the metamodel (e.g. Block, Modelica) is schema data, no data item.
                    else if (SchemaExtends.TryGetSchemaDataBy(currentService, stereotypeId, out SchemaDataItem schema))
                    {
                        name = currentService.TryGetKeyword(new DataItem { Id = schema.Id }, out string keyword) ? keyword : schema.Name;
                    }
                    if (name != null)
                    {
                        stereotypes.Add(new PropertyItem(stereotypeId, name, name));
                    }
                }
            }
            return stereotypes.Count > 0;
        }

        #endregion
    }
}
