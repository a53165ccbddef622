/*
 * Converts dependency criteria in both directions between the structured call expressions stored
 * with a criterion and RelationLineItem rows. RelationLineItem2CallExpressionDatas builds one
 * expression per line item, and GetOrigin and GetPropertyOwner choose between the metaclass and
 * stereotype forms. CallExpressionData2RelationLineItems reads expressions back and resolves their
 * names against the schema and the properties of the given element types. The line's id, caption
 * and line style travel in extra tags and DataStyle, so a round trip can keep them. Every lookup
 * goes through the current work's schema and customization models, so results depend on which work
 * is open at call time.
 */
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 依赖准则表达式（callExpressionSpecification）与关系线数据（RelationLineItem）的互相转换，
    /// 与依赖准则管理窗口中的简单导航转换同一规则
    /// </summary>
    public class CallExpressionSpecDataService
    {
        /// <summary>
        /// Namespace values written on every generated expression, argument and inner expression;
        /// the reading direction never looks at them.
        /// </summary>
        private const string XmlnsValue = "http://www.nomagic.com/schemas/MagicDraw/StructuredExpression/2013";
        private const string XmlnsxsiValue = "http://www.w3.org/2001/XMLSchema-instance";

        private static CallExpressionSpecDataService _instance;

        /// <summary>
        /// Created on first call and then shared; the class keeps no per-instance state.
        /// </summary>
        public static CallExpressionSpecDataService Instance()
        {
            return _instance ??= new CallExpressionSpecDataService();
        }

        /// <summary>
        /// Read on every access rather than cached, so each conversion uses whichever work is
        /// current when it is called.
        /// </summary>
        private static ICurrentService Work => SingleApp.Instance().CurrentWork;

        /// <summary>
        /// 表达式的显示名（面板缓存的标题，否则为 name 标记值），ids 为对应的关系线/类型 Id
        /// </summary>
        public List<string> GetCallExpressionDataName(List<callExpressionSpecification> callExpressions, out List<string> ids)
        {
            var names = new List<string>();
            ids = new List<string>();
            foreach (var call in callExpressions ?? new List<callExpressionSpecification>())
            {
                var name = call.taggedValues?.entry?.Find(o => o.key == "name")?.value;
                // The caption tag wins over the "name" tagged value, and an expression with
                // neither yields an empty string, so names and ids stay index-aligned with the
                // input.
                names.Add(string.IsNullOrEmpty(call.PropertyCaptionTag) ? name ?? string.Empty : call.PropertyCaptionTag);
                // The ?? chain only skips nulls, so an empty stereotype string is returned as the
                // id rather than falling through to metaclass or property.
                ids.Add(!string.IsNullOrEmpty(call.RelationLineItemIdTag) ? call.RelationLineItemIdTag
                    : call.expression?.stereotype ?? call.expression?.metaclass ?? call.expression?.property?.property ?? name ?? string.Empty);
            }
            return names;
        }

        /// <summary>
        /// 关系线数据转为表达式：关系转为元素/构造型表达式，属性转为特性表达式
        /// </summary>
        public List<callExpressionSpecification> RelationLineItem2CallExpressionDatas(List<RelationLineItem> lineItems, List<string> elementTypes = null)
        {
            var callExpressions = new List<callExpressionSpecification>();
            foreach (var lineItem in lineItems ?? new List<RelationLineItem>())
            {
                // schemaName becomes the "name" tagged value and, for element expressions, the
                // metaclass; origin 0 selects the metaclass forms below, and any other value
                // selects the stereotype forms.
                int origin = GetOrigin(lineItem.Id, elementTypes, out string schemaName);
                // Every expression starts from THIS with subtypes included. The line style goes
                // into DataStyle under a fresh Guid, and the caption and original id go into tags
                // that CallExpressionData2RelationLineItems restores.
                var call = new callExpressionSpecification
                {
                    xmlnames = XmlnsValue,
                    includeSubtypes = true,
                    includeCustomTypes = false,
                    taggedValues = new TaggedValues { entry = new List<Entry> { new Entry { key = "name", value = schemaName } } },
                    argument = new List<Argument> { new Argument { xsitype = ArgumentType.UsingExpression, xmlnsxsi = XmlnsxsiValue, symbol = "THIS" } },
                    expression = new Expression_ { xmlnsxsi = XmlnsxsiValue, includeSubtypes = true, includeCustomTypes = false, direction = ToDirectionType(lineItem.Direction) },
                    DataStyle = new DataStyleEntity
                    {
                        Id = Guid.NewGuid().ToString(),
                        LineColor = lineItem.LineColor,
                        LineDashStyle = lineItem.LineDashStyle,
                        LineWidth = lineItem.LineWidth,
                        LineStyleName = lineItem.LineStyleName
                    },
                    PropertyCaptionTag = lineItem.Caption,
                    RelationLineItemIdTag = lineItem.Id,
                };
                // Either test is enough to make a property; every other line item becomes a
                // relation expression.
                if (lineItem.ClassicName == "属性" || lineItem.CriterItemExpType == CriteriaItemType.Property)
                {
                    call.expression.xsitype = ExpressionType.featureExpressionSpecification;
                    var property = new Property_
                    {
                        xsitype = origin == 0 ? PropertyType.elementFeatureExpressionSpecification : PropertyType.stereotypeFeatureExpressionSpecification,
                        property = schemaName
                    };
                    // The owner is searched only among elementTypes; when none owns the property,
                    // the feature carries neither a metaclass nor a stereotype.
                    var ownerName = GetPropertyOwner(lineItem.Id, elementTypes, out string ownerId);
                    if (!string.IsNullOrEmpty(ownerName))
                    {
                        // Metaclass owners are stored by name and stereotype owners by schema id,
                        // following the origin found for the property itself.
                        if (origin == 0) property.metaclass = ownerName;
                        else property.stereotype = ownerId;
                    }
                    call.expression.property = property;
                }
                else
                {
                    // Metaclass relations store the schema name, while stereotype relations store
                    // the line item's own id, the same id GetOrigin looked up.
                    call.expression.xsitype = origin == 0 ? ExpressionType.elementExpressionSpecification : ExpressionType.stereotypeExpressionSpecification;
                    if (origin == 0) call.expression.metaclass = schemaName;
                    else call.expression.stereotype = lineItem.Id;
                }
                callExpressions.Add(call);
            }
            return callExpressions;
        }

        /// <summary>
        /// 表达式转为关系线数据（无法对应到类型或属性的表达式略去）
        /// </summary>
        public List<RelationLineItem> CallExpressionData2RelationLineItems(List<callExpressionSpecification> callExpressions, List<string> elementTypes)
        {
            var lineItems = new List<RelationLineItem>();
            foreach (var call in callExpressions ?? new List<callExpressionSpecification>())
            {
                // Null entries and expressions without a body cannot be mapped and are skipped.
                if (call?.expression == null) continue;
                // Black and width 1 are only defaults; a present DataStyle overwrites all four
                // style fields, nulls included.
                var item = new RelationLineItem { LineColor = Color.Parse("#000000"), LineWidth = 1, Direction = ToDirection(call.expression.direction) };
                if (call.DataStyle != null)
                {
                    item.LineDashStyle = call.DataStyle.LineDashStyle;
                    item.LineWidth = call.DataStyle.LineWidth;
                    item.LineColor = call.DataStyle.LineColor;
                    item.LineStyleName = call.DataStyle.LineStyleName;
                }
                // Spaces are stripped before the name is used as a key, e.g. "Part Property"
                // becomes "PartProperty"; the meta-chain caption below uses the unstripped value.
                var name = call.taggedValues?.entry?.Find(o => o.key == "name")?.value?.Replace(" ", "") ?? string.Empty;
                string expressionName = string.Empty;
                // expressionName picks the resolution path after the switch: a value containing
                // '_' is resolved as a property of elementTypes, anything else as a schema id.
                // Unlisted types leave it empty.
                switch (call.expression.xsitype)
                {
                    case ExpressionType.elementExpressionSpecification:
                        item.CriterItemExpType = CriteriaItemType.Relation;
                        item.ClassicName = "关系";
                        expressionName = call.expression.metaclass;
                        break;
                    case ExpressionType.stereotypeExpressionSpecification:
                        item.CriterItemExpType = CriteriaItemType.Relation;
                        item.ClassicName = "关系";
                        expressionName = name;
                        break;
                    case ExpressionType.featureExpressionSpecification:
                        item.CriterItemExpType = CriteriaItemType.Property;
                        item.ClassicName = "属性";
                        // Produces "metaclass_property", e.g. "Block_value"; a null metaclass
                        // still gives "_value", so features always take the property path below.
                        expressionName = call.expression.property?.metaclass + "_" + call.expression.property?.property;
                        break;
                    case ExpressionType.unspecifiedFeatureExpressionSpecification:
                        item.CriterItemExpType = CriteriaItemType.Property;
                        item.ClassicName = "属性";
                        // The "Tag_" prefix forces the property path, using the stripped name as
                        // the property name.
                        expressionName = "Tag_" + name;
                        break;
                    case ExpressionType.SequenceExpressionSpecification:
                        // 元链导航：每一步为元类（或构造型）与其属性（或标记）
                        item.CriterItemExpType = CriteriaItemType.propertyToOwner;
                        item.ClassicName = "元链接至目标";
                        // The stripped name serves as both Id and SchemaId, which passes the final
                        // filter even when no schema lookup succeeds.
                        item.Id = item.SchemaId = name;
                        item.Caption = call.taggedValues?.entry?.Find(o => o.key == "name")?.value;
                        // UML property steps map metaclass and property; every other step maps
                        // stereotype and tag.
                        item.MetaChainItems = call.expression.chain.Select(o => o.xsitype == PropertyType.UML_Property
                            ? new MetaChainItem { MetaClassOrStereotypeName = o.metaclass, PropertyName = o.property }
                            : new MetaChainItem { MetaClassOrStereotypeName = o.stereotype, PropertyName = o.tag }).ToList();
                        break;
                }
                // Only the segment after the first '_' is used, e.g. "Block_Owner" looks up
                // "Owner" and then "owner". When nothing matches, the ids stay unset and the final
                // filter drops the item.
                if (expressionName?.Contains('_') == true)
                {
                    // 属性：在元素类型的属性中按名称找（再试首字母小写）
                    var propertyName = expressionName.Split('_')[1];
                    var properties = GetProperties(elementTypes);
                    var property = properties.Find(o => o.Name == propertyName)
                        ?? (propertyName.Length > 0 ? properties.Find(o => o.Name == char.ToLower(propertyName[0]) + propertyName.Substring(1)) : null);
                    if (property != null)
                    {
                        item.Id = property.Id;
                        item.SchemaId = property.Id;
                    }
                    // Here the caption comes only from the tag, so a property item without a
                    // stored caption gets a null caption.
                    item.Caption = call.PropertyCaptionTag;
                }
                else
                {
                    // A stored line-item id takes priority over the expression's own name as the
                    // lookup key.
                    var id = string.IsNullOrEmpty(call.RelationLineItemIdTag) ? expressionName : call.RelationLineItemIdTag;
                    if (Work.TryGetSchemaDataBy(id, out SchemaDataItem schema))
                    {
                        item.Id = string.IsNullOrEmpty(call.RelationLineItemIdTag) ? schema.Id : call.RelationLineItemIdTag;
                        item.Caption = string.IsNullOrEmpty(call.PropertyCaptionTag) ? schema.NameAs : call.PropertyCaptionTag;
                        item.SchemaName = schema.Name;
                        // SchemaId is set only when a customization exists for the item's id;
                        // without one the item is dropped below, unless an earlier step already
                        // gave it a SchemaId.
                        if (Work.TryGetCustomizationItemBy(item.Id, out CustomizationItem customization))
                        {
                            item.SchemaId = customization.Id;
                        }
                    }
                }
                // Both ids must be set; expressions that match no type or property leave the
                // result here.
                if (!string.IsNullOrEmpty(item.Id) && !string.IsNullOrEmpty(item.SchemaId))
                {
                    lineItems.Add(item);
                }
            }
            return lineItems;
        }

        /// <summary>
        /// Merges the properties of all element types, using inherent properties or, when that
        /// lookup fails, stereotype properties, and skipping Ids already collected.
        /// </summary>
        private static List<SchemaPropertyItem> GetProperties(List<string> elementTypes)
        {
            var list = new List<SchemaPropertyItem>();
            foreach (var type in elementTypes ?? new List<string>())
            {
                if (Work.TryGetInherentSchemaProperty(type, out List<SchemaPropertyItem> items) || Work.TryGetSchemaPropertyByStereotype(type, out items))
                {
                    list.AddRange(items.Where(c => !list.Exists(o => o.Id == c.Id)));
                }
            }
            return list;
        }

        /// <summary>
        /// 类型或属性的来源（0 为元类，其他为构造型）与名称
        /// </summary>
        private static int GetOrigin(string id, List<string> elementTypes, out string schemaName)
        {
            schemaName = string.Empty;
            // A direct schema match returns its Origin and Name at once. Otherwise the id is
            // treated as a property: its name comes from the property table and its origin from
            // the owner found by GetPropertyOwner, or 0 when no owner schema is found.
            var schema = Work.SchemaMode.SchemaDatas.Find(o => o.Id == id);
            if (schema != null)
            {
                schemaName = schema.Name;
                return schema.Origin;
            }
            if (Work.TryGetSchemaPropertyBy(id, out SchemaPropertyItem property))
            {
                schemaName = property.Name;
            }
            GetPropertyOwner(id, elementTypes, out string ownerId);
            return Work.SchemaMode.SchemaDatas.Find(o => o.Id == ownerId)?.Origin ?? 0;
        }

        /// <summary>
        /// 属性所在元素类型对应的元类/构造型名称与 Id
        /// </summary>
        private static string GetPropertyOwner(string propertyId, List<string> elementTypes, out string ownerId)
        {
            ownerId = string.Empty;
            foreach (var type in elementTypes ?? new List<string>())
            {
                // Unlike GetProperties, only inherent properties are searched. The first owning
                // type decides, and if it has no customization or target schema the result is
                // empty without trying later types.
                if (Work.TryGetInherentSchemaProperty(type, out List<SchemaPropertyItem> items) && items.Exists(o => o.Id == propertyId))
                {
                    var customization = Work.CustomizationMode.Customizations.Find(o => o.Id == type);
                    // The owner is the first schema whose id is listed among the customization's
                    // targets.
                    var schema = customization == null ? null : Work.SchemaMode.SchemaDatas.Find(o => customization.CustomizationTarget.Contains(o.Id));
                    if (schema == null) return string.Empty;
                    ownerId = schema.Id;
                    return schema.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Null or unrecognised strings map to Forward, which ToDirection turns back into "源到目标",
        /// so such values change after a round trip.
        /// </summary>
        private static DirectionType ToDirectionType(string direction) => direction switch
        {
            "双向" => DirectionType.BiDirect,
            "目标到源" => DirectionType.Backward,
            _ => DirectionType.Forward,
        };

        private static string ToDirection(DirectionType direction) => direction switch
        {
            DirectionType.Backward => "目标到源",
            DirectionType.BiDirect => "双向",
            _ => "源到目标",
        };
    }
}
