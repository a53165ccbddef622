/*
 * Builds the caption text shown for a property element and for a port element, as private
 * extension helpers on DataItem within the partial ExtendMethodService class. Each method first
 * reads optional display switches from the diagram element's Mark dictionary, then collects the
 * shared fragments: resolved type name, multiplicity and default value. It then picks one of three
 * output forms. With isAttachText it builds a TextParser of coloured, optionally underlined
 * TextArea runs. With isNode it builds a flat tree-label string, and otherwise it builds a short
 * name-type-multiplicity label with an optional inheritance caret.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen;
using System;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Extend;

public static partial class ExtendMethodService
{
    #region 私有函数



    /// <summary>
    /// 获取构造属性需要显示的属性字符串（扩展的ToDisplayCaption()方法）
    /// </summary>
    /// <param name="isNode">是否是模型树使用</param>
    /// <param name="isAttachText">是否是构造图解使用</param>
    /// <param name="elementItem">如果是构造图解使用，需要Mark参数</param>
    /// <param name="isMapCaption">是否是模型图中使用</param>
    /// <returns></returns>
    private static string GetCaptionOfProperty(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false, ElementItem? elementItem = null)
    {
        // Each fragment starts empty and is filled only when its source property exists and its
        // display switch allows it, so the interpolated results below simply drop anything that
        // was not found.
        string visibility = string.Empty;
        string stereotype = string.Empty;
        string derived = string.Empty;
        string type = string.Empty;
        string multiplicity = string.Empty;
        string defaultValue = string.Empty;
        string constraint = string.Empty;
        string properties = string.Empty;
        DataProperty? dataProperty = null;

        // isStatic is only read in the diagram-text branch, where it underlines every text run
        // that branch adds.
        bool isDerived = false, isStatic = false;
        // Colour of the main name run in diagram text; it stays black when the Mark has no colour
        // or an unparsable one.
        Color attributesColor = Colors.Black;
        // These defaults apply when elementItem is null or its Mark lacks the key, so without Mark
        // settings everything except visibility is shown.
        bool showMultiplicity = true;
        bool showProperties = true;
        bool showVisibility = false;
        bool showType = true;
        bool showStereotypes = true;
        bool showDefaultValue = true;
        // Holds the sign from GetFeatureDirectionSign; it is set only when the property has the
        // DirectedFeature stereotype applied and has a featureDirection value.
        string featureDirection = string.Empty;

        #region 读取构造属性需要显示的Mark参数

        // The Mark values are strings. bool.TryParse sets its out value to false when parsing
        // fails, so an unparsable entry such as "yes" turns a default-true switch off rather than
        // leaving it on.
        if (elementItem != null)
        {
            if (elementItem.Mark.TryGetValue("ShowMultiplicity", out string? showMultiplicityMark))
            {
                bool.TryParse(showMultiplicityMark, out showMultiplicity);
            }

            // The colour is replaced only when both the key exists and Color.TryParse succeeds, so
            // a bad value keeps the black default.
            if (elementItem.Mark.TryGetValue("AttributesColor", out string? attributesColorMark) && Color.TryParse(attributesColorMark, out var color))
            {
                attributesColor = color;
            }

            if (elementItem.Mark.TryGetValue("ShowAttributesProperties", out string? showPropertiesMark))
            {
                bool.TryParse(showPropertiesMark, out showProperties);
            }

            if (elementItem.Mark.TryGetValue("ShowAttributesStereotypes", out string? showStereotypesMark))
            {
                bool.TryParse(showStereotypesMark, out showStereotypes);
            }

            if (elementItem.Mark.TryGetValue("ShowAttributesVisibility", out string? showVisibilityMark))
            {
                bool.TryParse(showVisibilityMark, out showVisibility);
            }

            if (elementItem.Mark.TryGetValue("ShowDefaultAttributesValue", out string? showDefaultValueMark))
            {
                bool.TryParse(showDefaultValueMark, out showDefaultValue);
            }

            if (elementItem.Mark.TryGetValue("ShowAttributesType", out string? showTypeMark))
            {
                bool.TryParse(showTypeMark, out showType);
            }
        }

        #endregion

        #region 获取置顶文字属性列表

        // Outside diagram text the type is always resolved; showType only suppresses it for
        // diagram text.
        if (!isAttachText || showType)
        {
            // The type property holds the id of the type item, and only GUID-shaped values are
            // looked up. The caption uses that item's Value, so a type named Real gives " : Real".
            if (dataItem.TryGetDataProperty("type", out dataProperty) && dataProperty.Value.IsGuid())
            {
                if (currentService.TryGetDataItem(dataProperty.Value, out DataItem? typeDataProperty))
                {
                    type = $" : {typeDataProperty.Value}";
                }
            }
        }

        // A multiplicity whose stored value is "Unspecified" is left out. For example, "0..1"
        // becomes "[0..1]".
        if (multiplicity is not null && showMultiplicity)
        {
            if (dataItem.TryGetDataProperty("multiplicity", out dataProperty) && dataProperty.Value != "Unspecified")
            {
                multiplicity = $"[{dataProperty.Value}]";
            }
        }

        // Because && binds tighter than ||, the default value is fetched unless this is diagram
        // text with ShowDefaultAttributesValue turned off.
        if (isAttachText && showDefaultValue || isAttachText is false)
        {
            // The default value comes from the defaultValue value specification's display text;
            // for a value of 5 the fragment is " = 5".
            if (dataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out string value, out var valueCategory))
            {
                defaultValue = $" = {value}";
            }
        }

        #endregion

        #region 获取构造文面显示字符串

        // Diagram-text form: each fragment becomes its own TextArea, so colour, underline and the
        // main-name flag can differ per run.
        if (isAttachText)
        {
            if (showVisibility)
            {
                visibility = dataItem.GetVisibilitySign();
            }

            if (showStereotypes)
            {
                stereotype = dataItem.GetStereotypeOfText();
            }

            // The isStatic flag comes from the item's own property and stays false if the property
            // is missing or not a valid boolean.
            if (dataItem.TryGetDataProperty("isStatic", out dataProperty))
            {
                bool.TryParse(dataProperty.Value, out isStatic);
            }

            // A derived property is marked with a leading "/", which is placed with the stereotype
            // and direction prefix run.
            if (dataItem.TryGetDataProperty("isDerived", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
            {
                derived = $"/";
            }

            // The feature-direction property id is passed on to GetAttributesOfText only when the
            // direction sign is shown separately. Without the stereotype, an empty id is passed.
            if (showProperties)
            {
                string featureDirectionId = String.Empty;
                if (currentService.IsApplyStereotypes(dataItem, "DirectedFeature".ToStereotypeId()) && dataItem.TryGetDataProperty("featureDirection", out DataProperty featureDirectionProperty))
                {
                    featureDirectionId = featureDirectionProperty.Id;
                    featureDirection = GetFeatureDirectionSign(featureDirectionProperty.Value);
                }

                // The returned list may end with commas; they are trimmed when the braces are
                // added below.
                properties = dataItem.GetAttributesOfText(featureDirectionId);
            }

            // Only the second element of the returned tuple, the caption text, is used here.
            constraint = dataItem.GetDisplayCaptionOfAssociatedConstraint(elementItem, false).Item2;

            // The runs are added in display order: inheritance caret, stereotype/direction/derived
            // prefix, visibility, direction, name, type and multiplicity, default value,
            // {properties}, constraint.
            TextParser textExpression = new TextParser();

            #region 显示构造继承符号

            // A black "^" run is added when IsInheritForm reports true for the diagram element's
            // data item id and the property's owner id.
            if (elementItem != null && elementItem.TryGetDataItem(out DataItem? elementDataItem) && IsInheritForm(elementDataItem.Id, dataItem.OwnerId))
            {
                var area = new TextArea()
                {
                    Text = "^",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.Black,
                };
                textExpression.Areas.Add(area);
            }

            #endregion

            // Stereotype, feature direction and derived marker share one dim gray run, joined
            // through SpaceEnd so that "/" comes last.
            if (!string.IsNullOrEmpty(stereotype) || !string.IsNullOrEmpty(featureDirection) || !string.IsNullOrEmpty(derived))
            {
                var area = new TextArea()
                {
                    Text = $"{stereotype.SpaceEnd()}{featureDirection.SpaceEnd()}{derived}",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(visibility))
            {
                var area = new TextArea()
                {
                    Text = visibility,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.Black,
                };
                textExpression.Areas.Add(area);
            }

            // The direction value is wrapped in spaces so it stands apart from the visibility run
            // before it and the name run after it.
            if (dataItem.TryGetDataProperty("direction", out DataProperty layoutProperty))
            {
                var area = new TextArea()
                {
                    Text = $" {layoutProperty.Value} ",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            // This is the only run marked IsMain, and it takes the colour read from the
            // AttributesColor Mark.
            if (!string.IsNullOrEmpty(dataItem.Value))
            {
                var area = new TextArea()
                {
                    Text = dataItem.Value,
                    IsMain = true,
                    IsUnderline = isStatic,
                    FontColor = attributesColor,
                };
                textExpression.Areas.Add(area);
            }

            // Type and multiplicity form one run, so " : Real" and "[0..1]" appear together as " :
            // Real[0..1]".
            if (!string.IsNullOrEmpty(type) || !string.IsNullOrEmpty(multiplicity))
            {
                var area = new TextArea()
                {
                    Text = type + multiplicity,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Color.FromArgb(255, 62, 62, 47),
                };
                // The default-value run gets its own fixed colour, separate from the type run.
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(defaultValue))
            {
                var area = new TextArea()
                {
                    Text = defaultValue,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Color.FromArgb(255, 128, 64, 0),
                };
                textExpression.Areas.Add(area);
            }

            // Trailing commas are trimmed before the braces are added, so "a,b," becomes "{a,b}".
            if (!string.IsNullOrEmpty(properties))
            {
                var area = new TextArea()
                {
                    Text = "{" + properties.TrimEnd(',') + "}",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(constraint))
            {
                var area = new TextArea()
                {
                    Text = constraint,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            // The composed TextParser is returned as its string form; unlike the other branches,
            // nothing is concatenated here.
            return textExpression.ToString();
        }
        else if (isNode)
        {
            // Model-tree form: a single plain string with no colours, and with a direction prefix
            // built from both the feature-direction sign and the direction value.
            string derivedNode = string.Empty;
            visibility = string.Empty;
            string unaryAdditionOperator = string.Empty;

            // Visibility is considered only for named items. It is shown when the owner and the
            // item are both base-schema elements, or when the owner's schema generalizes from
            // Customization.
            if (!string.IsNullOrEmpty(dataItem.Value))
            {
                ///访问权限
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var ownerItem))
                {
                    if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, ownerItem.SchemaId) == SchemaOrigin.BaseSchema && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, dataItem.SchemaId) == SchemaOrigin.BaseSchema)
                    {
                        visibility = dataItem.GetVisibilitySign();
                    }
                    else if (ownerItem.SchemaId.IsGeneralizationFrom("Customization".ToSchemaId()))
                    {
                        visibility = dataItem.GetVisibilitySign();
                    }
                }
            }

            ///方向性
            if (currentService.IsApplyStereotypes(dataItem, "DirectedFeature".ToStereotypeId()) && dataItem.TryGetDataProperty("featureDirection", out DataProperty featureDirectionProperty))
            {
                // The feature-direction sign gets a trailing space, so the direction text appended
                // below starts after a gap.
                unaryAdditionOperator = $"{GetFeatureDirectionSign(featureDirectionProperty.Value)} ";
            }

            // Tree labels use a separate derived marker because the diagram-branch variable is
            // never set on this path.
            if (dataItem.TryGetDataProperty("isDerived", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
            {
                derivedNode = $"/";
            }

            // The direction value is appended after any feature-direction sign in the same prefix.
            if (dataItem.TryGetDataProperty("direction", out DataProperty layoutProperty))
            {
                unaryAdditionOperator += layoutProperty.Value.SpaceEnd();
            }

            // For example, a derived property "speed" of type Real with multiplicity 0..1, default
            // 5 and no visibility or direction gives "/speed : Real[0..1] = 5".
            return $"{visibility}{unaryAdditionOperator}{derivedNode}{dataItem.Value}{type}{multiplicity}{defaultValue}";
        }
        else
        {
            // Plain form: only the optional caret, the name, the type and the multiplicity; the
            // default value is not included.
            string showSymbol = string.Empty;

            #region 内部属性显示继承符号

            // Either check below can set the caret. The first looks at the relation targeting the
            // element's AttachId, and the second at the map set owning the element.
            if (elementItem != null && elementItem.TryGetDataItem(out DataItem? elementDataItem))
            {
                #region 关联构造匣名称

                // Only the first relation's source is tested against the owner of the element's
                // data item.
                if (!string.IsNullOrEmpty(elementItem.AttachId) && DataExtends.TryGetDataRelationByTarget(currentService, elementItem.AttachId, out var dataRelationList))
                {
                    if (IsInheritForm(dataRelationList[0].SourceId, elementDataItem.OwnerId))
                    {
                        showSymbol = "^";
                    }
                }

                #endregion

                #region 属性地图匣名称

                // The map set is found by the element's OwnerId, and its owner is tested against
                // the owner of the element's data item.
                if (DataExtends.TryGetMapSet(currentService, elementItem.OwnerId, out MapSetModel? mapSetModel) && IsInheritForm(mapSetModel.OwnerId, elementDataItem.OwnerId))
                {
                    showSymbol = "^";
                }

                #endregion
            }

            #endregion

            // For example, an inherited "speed" of type Real with multiplicity 1 gives "^speed :
            // Real[1]".
            return $"{showSymbol}{dataItem.Value}{type}{multiplicity}";
        }



        #endregion
    }


    /// <summary>
    /// 获取端口信息需要显示的属性字符串（扩展的ToDisplayCaption()方法）
    /// </summary>
    /// <param name="isNode">是否是模型树使用</param>
    /// <param name="isAttachText">是否是构造图解使用</param>
    /// <param name="elementItem">如果是构造图解使用，需要Mark参数</param>
    /// <param name="isMapCaption">是否是模型图中使用</param>
    /// <returns></returns>
    private static string GetCaptionOfPort(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false, ElementItem? elementItem = null)
    {
        // Port captions follow the same three forms as property captions. The differences are the
        // Ports-named Mark keys, a conjugation marker on the type, a locally built property list,
        // and other inheritance rules in the plain form.
        string visibility = string.Empty;
        string stereotype = string.Empty;
        string derived = string.Empty;
        string type = string.Empty;
        string multiplicity = string.Empty;
        string defaultValue = string.Empty;
        string constraint = string.Empty;
        string properties = string.Empty;
        DataProperty? dataProperty = null;

        bool isDerived = false, isStatic = false;
        // Colour of the main port name run, set from the PortsColor Mark; it stays black when the
        // colour is missing or unparsable.
        Color portColor = Colors.Black;
        bool showMultiplicity = true;
        bool showProperties = true;
        bool showVisibility = false;
        bool showType = true;
        bool showStereotypes = true;
        bool showDefaultValue = true;

        #region 读取构造属性需要显示的Mark参数

        // The same bool.TryParse rule applies: an unparsable value turns the switch off.
        if (elementItem != null)
        {
            if (elementItem.Mark.TryGetValue("ShowMultiplicity", out string? showMultiplicityMark))
            {
                bool.TryParse(showMultiplicityMark, out showMultiplicity);
            }

            if (elementItem.Mark.TryGetValue("PortsColor", out string? portsColorMark) && Color.TryParse(portsColorMark, out var color))
            {
                portColor = color;
            }

            if (elementItem.Mark.TryGetValue("ShowPortsProperties", out string? showPortsMark))
            {
                bool.TryParse(showPortsMark, out showProperties);
            }

            if (elementItem.Mark.TryGetValue("ShowPortsStereotypes", out string? showStereotypesMark))
            {
                bool.TryParse(showStereotypesMark, out showStereotypes);
            }

            if (elementItem.Mark.TryGetValue("ShowPortsVisibility", out string? showVisibilityMark))
            {
                bool.TryParse(showVisibilityMark, out showVisibility);
            }

            if (elementItem.Mark.TryGetValue("ShowDefaultPortsValue", out string? showDefaultValueMark))
            {
                bool.TryParse(showDefaultValueMark, out showDefaultValue);
            }

            if (elementItem.Mark.TryGetValue("ShowPortsType", out string? showTypeMark))
            {
                bool.TryParse(showTypeMark, out showType);
            }
        }

        #endregion

        #region 获取置顶文字属性列表

        if (!isAttachText || showType)
        {
            if (dataItem.TryGetDataProperty("type", out dataProperty) && dataProperty.Value.IsGuid())
            {
                // A conjugated port puts "~" before its type name, so the type fragment reads " :
                // ~Sensor" instead of " : Sensor".
                string conjugated = string.Empty;
                if (dataItem.TryGetDataProperty("isConjugated", out DataProperty conjugatedItem) && bool.TryParse(conjugatedItem.Value, out bool isConjugated) && isConjugated)
                {
                    conjugated = "~";
                }

                if (currentService.TryGetDataItem(dataProperty.Value, out DataItem? typeDataProperty))
                {
                    // The type fragment is set only when the GUID resolves to an item through
                    // currentService; otherwise neither the type nor the "~" appears.
                    type = $" : {conjugated}{typeDataProperty.Value}";
                }
            }
        }

        // The ShowMultiplicity Mark gates this fragment here, and the plain form reads the same
        // key again into its own switch.
        if (multiplicity is not null && showMultiplicity)
        {
            if (dataItem.TryGetDataProperty("multiplicity", out dataProperty) && dataProperty.Value != "Unspecified")
            {
                multiplicity = $"[{dataProperty.Value}]";
            }
        }

        // The same precedence applies as for properties: the default value is skipped only for
        // diagram text with ShowDefaultPortsValue off.
        if (isAttachText && showDefaultValue || isAttachText is false)
        {
            if (dataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out string value, out var valueCategory))
            {
                defaultValue = $" = {value}";
            }
        }

        #endregion

        #region 获取构造文面显示字符串

        // Diagram-text form for ports; there is no feature-direction or direction run here, unlike
        // the property version.
        if (isAttachText)
        {
            if (showVisibility)
            {
                visibility = dataItem.GetVisibilitySign();
            }

            if (showStereotypes)
            {
                stereotype = dataItem.GetStereotypeOfText();
            }

            // Missing or invalid isStatic text leaves isStatic false, so none of the runs are
            // underlined.
            if (dataItem.TryGetDataProperty("isStatic", out dataProperty))
            {
                bool.TryParse(dataProperty.Value, out isStatic);
            }

            if (dataItem.TryGetDataProperty("isDerived", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
            {
                derived = $"/";
            }

            // Each matched flag appends a localized label and a comma; the trailing comma is
            // trimmed when the braces are added.
            if (showProperties)
            {
                // isDerived is reused only as the parse target for each boolean flag here; the
                // derived marker above has already been set.
                if (dataItem.TryGetDataProperty("isReadOnly", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
                {
                    properties = $"{"只读".ToLanguageString()},";
                }

                if (dataItem.TryGetDataProperty("isDerivedUnion", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
                {
                    properties += $"{"联合".ToLanguageString()},";
                }

                if (dataItem.TryGetDataProperty("isOrdered", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
                {
                    properties += $"{"排序".ToLanguageString()},";
                }

                // This check is inverted: the "not unique" label is added only when isUnique
                // parses as false, so a missing or unparsable flag adds nothing.
                if (dataItem.TryGetDataProperty("isUnique", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && !isDerived)
                {
                    properties += $"{"不唯一".ToLanguageString()},";
                }

                if (dataItem.TryGetDataProperty("isID", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
                {
                    properties += $"{"识别".ToLanguageString()},";
                }

                // redefinedPort holds ids separated by ';'. Each id that resolves adds the
                // redefinition label followed by that port's name, and ids that do not resolve are
                // skipped.
                if (dataItem.TryGetDataProperty("redefinedPort", out dataProperty))
                {
                    foreach (var redefinedPort in dataProperty.Value.ToListBySplit(';'))
                    {
                        if (currentService.TryGetDataItem(redefinedPort, out var redefinedPortItem))
                        {
                            properties += $"{"重定义".ToLanguageString()} {redefinedPortItem.Value},";
                        }
                    }
                }
            }

            // Only the constraint caption from the returned tuple is shown.
            constraint = dataItem.GetDisplayCaptionOfAssociatedConstraint(elementItem, false).Item2;

            TextParser textExpression = new TextParser();

            #region 显示构造继承符号

            // The caret rule matches the property version: IsInheritForm on the element's data
            // item id and the port's owner id.
            if (elementItem != null && elementItem.TryGetDataItem(out DataItem? elementDataItem) && IsInheritForm(elementDataItem.Id, dataItem.OwnerId))
            {
                var area = new TextArea()
                {
                    Text = "^",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.Black,
                };
                textExpression.Areas.Add(area);
            }

            #endregion

            // Ports join stereotype and derived marker without a separator, because there is no
            // direction sign to space between them.
            if (!string.IsNullOrEmpty(stereotype) || !string.IsNullOrEmpty(derived))
            {
                var area = new TextArea()
                {
                    Text = $"{stereotype}{derived}",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(visibility))
            {
                var area = new TextArea()
                {
                    Text = visibility,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.Black,
                };
                textExpression.Areas.Add(area);
            }

            // The port name is the only IsMain run and uses the PortsColor Mark colour.
            if (!string.IsNullOrEmpty(dataItem.Value))
            {
                var area = new TextArea()
                {
                    Text = dataItem.Value,
                    IsMain = true,
                    IsUnderline = isStatic,
                    FontColor = portColor,
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(type) || !string.IsNullOrEmpty(multiplicity))
            {
                var area = new TextArea()
                {
                    Text = type + multiplicity,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Color.FromArgb(255, 62, 62, 47),
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(defaultValue))
            {
                var area = new TextArea()
                {
                    Text = defaultValue,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Color.FromArgb(255, 128, 64, 0),
                };
                textExpression.Areas.Add(area);
            }

            // For example, a read-only, ordered port gives the labels "read-only,ordered,", shown
            // as "{read-only,ordered}".
            if (!string.IsNullOrEmpty(properties))
            {
                var area = new TextArea()
                {
                    Text = "{" + properties.TrimEnd(',') + "}",
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            if (!string.IsNullOrEmpty(constraint))
            {
                var area = new TextArea()
                {
                    Text = constraint,
                    IsMain = false,
                    IsUnderline = isStatic,
                    FontColor = Colors.DimGray,
                };
                textExpression.Areas.Add(area);
            }

            // The composed runs are returned as the TextParser's string form.
            return textExpression.ToString();
        }
        else if (isNode)
        {
            // Tree form for ports. Visibility needs the owner and the port both to come from the
            // base schema, with no Customization fallback, and no direction prefix is added.
            string derivedNode = string.Empty;
            visibility = string.Empty;
            if (!string.IsNullOrEmpty(dataItem.Value))
            {
                ///访问权限
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var ownerItem))
                {
                    if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, ownerItem.SchemaId) == SchemaOrigin.BaseSchema && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, dataItem.SchemaId) == SchemaOrigin.BaseSchema)
                    {
                        visibility = dataItem.GetVisibilitySign();
                    }
                }
            }

            if (dataItem.TryGetDataProperty("isDerived", out dataProperty) && bool.TryParse(dataProperty.Value, out isDerived) && isDerived)
            {
                derivedNode = $"/";
            }

            // For example, a derived port "p" of type ~Sensor with multiplicity 2 and no
            // visibility gives "/p : ~Sensor[2]".
            return $"{visibility}{derivedNode}{dataItem.Value}{type}{multiplicity}{defaultValue}";
        }
        else
        {
            // Plain form for ports. The caret test depends on the kind of schema the diagram
            // element's data item has.
            string showSymbol = string.Empty;

            #region 内部属性显示继承符号

            // The three rules depend on the element's schema: Class-derived, Property-derived, or
            // any other schema, which uses the first relation targeting the element's AttachId.
            if (elementItem != null && elementItem.TryGetDataItem(out DataItem? elementDataItem))
            {
                ///非行为构造匣
                if (elementDataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                {
                    // For a Class-derived element, the element's own id is tested against the
                    // port's owner.
                    if (IsInheritForm(elementDataItem.Id, dataItem.OwnerId))
                    {
                        showSymbol = "^";
                    }
                }
                ///行为构造匣
                else if (elementDataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                {
                    // For a Property-derived element that has a type, that type id is tested. The
                    // Canvas map-set check runs only when the element has no type property at all.
                    if (elementDataItem.TryGetDataProperty("type", out var typeProperty))
                    {
                        ///关联类型端口
                        if (IsInheritForm(typeProperty.Value, dataItem.OwnerId))
                        {
                            showSymbol = "^";
                        }
                    }
                    else if (elementItem.AttachId == "Canvas")
                    {
                        ///地图边框模型
                        if (DataExtends.TryGetMapSet(currentService, elementItem.OwnerId, out MapSetModel? mapSetModel) && IsInheritForm(mapSetModel.OwnerId, dataItem.OwnerId))
                        {
                            // On the Canvas, the owner of the map set found by the element's
                            // OwnerId is tested against the port's owner.
                            showSymbol = "^";
                        }
                    }
                }
                ///自定义构造匣，默认第一个关系源为所属类型
                else if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, elementItem.AttachId, out var dataRelationList) && IsInheritForm(dataRelationList[0].SourceId, elementDataItem.OwnerId))
                {
                    // Here the relation is looked up in SingleApp's current work, and its first
                    // source is tested against the owner of the element's data item.
                    showSymbol = "^";
                }
            }

            #endregion

            ///地图匣显示模型名称
            bool showName = true, showMapType = true, showMapMultiplicity = true;
            // These three Mark switches default to true and can each hide the name, type or
            // multiplicity part of the plain label separately.
            if (elementItem is not null)
            {
                if (elementItem.Mark.TryGetValue("ShowName", out string? showNameMark))
                {
                    bool.TryParse(showNameMark, out showName);
                }
                if (elementItem.Mark.TryGetValue("ShowType", out string? showTypeMark))
                {
                    bool.TryParse(showTypeMark, out showMapType);
                }
                if (elementItem.Mark.TryGetValue("ShowMultiplicity", out string? showMultiplicityMark))
                {
                    bool.TryParse(showMultiplicityMark, out showMapMultiplicity);
                }
            }


            // For example, with ShowName set to false, an inherited port typed Sensor with
            // multiplicity 2 gives "^ : Sensor[2]".
            return $"{showSymbol}{(showName ? dataItem.Value : string.Empty)}{(showMapType ? type : string.Empty)}{(showMapMultiplicity ? multiplicity : string.Empty)}";
        }



        #endregion
    }

    #endregion
}
