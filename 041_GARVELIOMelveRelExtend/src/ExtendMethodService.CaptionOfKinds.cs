/*
 * Builds display captions for several kinds of model data items: state transitions, accept-event
 * actions, behaviors, parameters, classifier template parameters and template parameter
 * substitutions. It also provides a format-driven general caption, an event caption and a
 * generalization check. Each caption method takes the same three flags (tree node, attached text,
 * map caption), and the flags decide which text is assembled. Child items and properties come
 * through DataAccessService proxies, while referenced ids are resolved through currentService or
 * SingleApp's current work. Transition and accept-event captions call GetEventDisplayName per
 * trigger, which can fall back to GetGeneralCaption, and behavior captions call
 * GetCaptionOfParameter for each child parameter.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// Class ExtendMethodService.
    /// </summary>
    public static partial class ExtendMethodService
    {
        #region 协议状态机节点和转移报道(protocolTransition)文本获取

        /// <summary>
        /// 协议状态机节点和转移报道(protocolTransition)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfProtocolTransition(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            // Stays empty unless isNode or isAttachText is set, so a request with only
            // isMapCaption returns an empty string.
            string caption = string.Empty;

            if (isAttachText || isNode)
            {
                string events = string.Empty;
                string condition = string.Empty;
                string effect = string.Empty;

                // Holds one text per trigger that produced something. The texts are joined with
                // commas further down.
                List<string> eventList = new List<string>();

                //获取所有触发器信息
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                {
                    // Triggers are the children whose schema generalizes from Trigger. A null or
                    // empty result leaves eventList empty, so the caption is then built only from
                    // the conditions.
                    var triggerList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Trigger".ToSchemaId(default(SchemaOrigin)));
                    if (triggerList != null && triggerList.Count > 0)
                    {
                        foreach (var trigger in triggerList)
                        {
                            string temp = string.Empty;
                            //触发器-获取事件
                            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess propertyAccess))
                            {
                                // The "event" property holds the id of an event item. Once
                                // resolved, GetEventDisplayName formats it, for example
                                // "after(5s)" for a relative time event.
                                var eventProperty = propertyAccess.GetDataPropertyBy(trigger, "event");
                                if (eventProperty != null && currentService.TryGetDataItem(eventProperty.Value, out DataItem eventData))
                                {
                                    temp = GetEventDisplayName(eventData);
                                }

                                //触发器-获取signalPort端口
                                var signalPortProperty = propertyAccess.GetDataPropertyBy(trigger, "port");
                                if (signalPortProperty != null)
                                {
                                    List<string> ports = new List<string>();
                                    // The "port" property may hold several ids separated by ";".
                                    // Ids that do not resolve are skipped silently, so only
                                    // existing ports contribute their names.
                                    string[]? portIds = signalPortProperty.Value?.ToListBySplit(";");
                                    if (portIds != null && portIds.Length > 0)
                                    {
                                        foreach (var portId in portIds)
                                        {
                                            if (currentService.TryGetDataItem(portId, out DataItem portData))
                                            {
                                                ports.Add(portData.Value);
                                            }
                                        }
                                    }

                                    if (ports.Count > 0)
                                    {
                                        // With event text "when(x>0)" and ports p1 and p2 the
                                        // entry becomes "when(x>0) «from» p1,p2". With no
                                        // resolvable event it is just " «from» p1,p2".
                                        temp += " «from» " + string.Join(",", ports);
                                    }
                                }
                            }
                            // A trigger with neither a resolvable event nor a resolvable port adds
                            // no entry, so no empty slots appear between commas.
                            if (!string.IsNullOrEmpty(temp))
                            {
                                eventList.Add(temp);
                            }
                        }
                    }
                }


                //状态转移边-前置条件
                if (dataItem.TryGetDataProperty("preCondition", out DataProperty? precondition) &&
                    currentService.TryGetDataItem(precondition.Value, out DataItem? preConditionData)
                    && preConditionData.TryGetDisplayValueOfValueSpecification("specification", out string preConditionValue, out _))
                {
                    // The guard is used only when the "preCondition" reference resolves and that
                    // item's "specification" value specification yields display text. Any failed
                    // step leaves condition empty.
                    condition = preConditionValue;
                }

                //状态转移边-后置条件
                if (dataItem.TryGetDataProperty("postCondition", out DataProperty? postcondition)
                    && currentService.TryGetDataItem(postcondition.Value, out DataItem? postConditionData)
                    && postConditionData.TryGetDisplayValueOfValueSpecification("specification", out string postConditionValue, out _))
                {
                    // The effect follows the same three-step resolution as the guard, but reads
                    // the "postCondition" property.
                    effect = postConditionValue;
                }

                //拼接文本
                if (eventList.Count > 0)
                {
                    // Several triggers are joined without spaces, for example "evt1,evt2".
                    events = string.Join(",", eventList);
                }

                if (!string.IsNullOrEmpty(condition))
                {
                    // Parts are assembled in the order guard, events, effect. Guard "x>0", event
                    // "go" and effect "y=1" give "[x>0]go/[y=1]", each condition first passed
                    // through ExpressToBody.
                    caption = "[" + ExpressToBody(condition) + "]";
                }
                if (!string.IsNullOrEmpty(events))
                {
                    caption += events;
                }

                if (!string.IsNullOrEmpty(effect))
                {
                    // The effect separator is added even when nothing precedes it, so an effect
                    // alone gives "/[y=1]".
                    caption = caption + "/[" + ExpressToBody(effect) + "]";
                }
            }

            return caption;
        }

        #endregion

        #region 接受触发器(acceptEventAction)文本获取

        /// <summary>
        /// 接受触发器(acceptEventAction)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfAcceptEventAction(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            // Only one of the three flag branches below runs, checked in the order map caption,
            // node, then everything else.
            string caption = string.Empty;

            //默认标题
            if (isMapCaption)
            {
                // For a map caption the item's own Value wins whenever it is set. Only an empty
                // Value falls back to text built from the triggers.
                if (string.IsNullOrEmpty(dataItem.Value))
                {
                    List<string> eventList = new List<string>();

                    //获取所有触发器信息
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                    {
                        // Trigger lookup and per-trigger formatting here match the transition
                        // caption: event text, then " «from» " and the port names.
                        var triggerList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Trigger".ToSchemaId(default(SchemaOrigin)));
                        if (triggerList != null && triggerList.Count > 0)
                        {
                            foreach (var trigger in triggerList)
                            {
                                string temp = string.Empty;
                                //触发器-获取事件
                                if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess propertyAccess))
                                {
                                    var eventProperty = propertyAccess.GetDataPropertyBy(trigger, "event");
                                    if (eventProperty != null && currentService.TryGetDataItem(eventProperty.Value, out DataItem eventData))
                                    {
                                        temp = GetEventDisplayName(eventData);
                                    }

                                    //触发器-获取signalPort端口
                                    var signalPortProperty = propertyAccess.GetDataPropertyBy(trigger, "port");
                                    if (signalPortProperty != null)
                                    {
                                        List<string> ports = new List<string>();
                                        string[]? portIds = signalPortProperty.Value?.ToListBySplit(";");
                                        if (portIds != null && portIds.Length > 0)
                                        {
                                            foreach (var portId in portIds)
                                            {
                                                if (currentService.TryGetDataItem(portId, out DataItem portData))
                                                {
                                                    ports.Add(portData.Value);
                                                }
                                            }
                                        }

                                        if (ports.Count > 0)
                                        {
                                            temp += " «from» " + string.Join(",", ports);
                                        }
                                    }

                                    // Every trigger with the property service available adds an
                                    // entry, even when temp is empty. Triggers without a
                                    // resolvable event or port therefore still occupy a slot, for
                                    // example "a,,b".
                                    eventList.Add(temp);
                                }
                            }
                        }
                    }

                    //拼接文本
                    caption = string.Join(",", eventList);
                }
                else
                {
                    // A named action shows its own name on the map.
                    caption = dataItem.Value;
                }
            }

            //节点默认标题
            else if (isNode)
            {
                // The node caption also prefers the item's Value and derives text only when that
                // Value is empty.
                if (string.IsNullOrEmpty(dataItem.Value))
                {
                    string temp = string.Empty;
                    //获取所有触发器信息
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                    {
                        List<DataItem>? triggerList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Trigger".ToSchemaId(default(SchemaOrigin)));
                        if (triggerList != null && triggerList.Count > 0)
                        {
                            // Only the first trigger is looked at for the node caption. Further
                            // triggers do not affect it.
                            var trigger = triggerList[0];
                            //触发器-获取事件
                            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess propertyAccess))
                            {
                                var eventProperty = propertyAccess.GetDataPropertyBy(trigger, "event");
                                // Every step of this chain must succeed: the event resolves, its
                                // schema generalizes from SignalEvent, it has a "signal" property,
                                // and that id resolves in the current work. The caption is then
                                // the signal's name, and any other event kind leaves it empty.
                                if (eventProperty != null && currentService.TryGetDataItem(eventProperty.Value, out DataItem? eventData)
                                    && eventData!.SchemaId.IsGeneralizationFrom("SignalEvent".ToSchemaId(default(SchemaOrigin)))
                                    && eventData.TryGetDataProperty("signal", out DataProperty? signalRef)
                                    && SingleApp.Instance().CurrentWork.TryGetDataItem(signalRef.Value, out DataItem? signalData))
                                {
                                    temp = signalData.Value;
                                }
                            }
                        }
                    }
                    // An unnamed action whose first trigger has no resolvable signal gets an empty
                    // node caption.
                    caption = temp;
                }
                else
                {
                    caption = dataItem.Value;
                }
            }
            else
            {
                // Attached-text and plain requests always use the item's own Value.
                caption = dataItem.Value;
            }

            return caption;
        }

        #endregion

        #region 状态机行为(FBInstance)文本获取

        /// <summary>
        /// 状态机行为(FBInstance)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfBehavior(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            List<string> parameters = new List<string>();
            // Starts from the behavior's name, and only node requests add a parameter list.
            string caption = dataItem.Value;

            if (isNode)
            {
                //模型树节点标题
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                {
                    // Each child parameter is rendered with isNode forced to false, so no
                    // direction prefix appears. The result looks like
                    // "run(a:Integer,b:Real[0..1])".
                    var parameterList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Parameter".ToSchemaId(default(SchemaOrigin)));
                    parameters.AddRange(parameterList.Select(item => GetCaptionOfParameter(item, false, isAttachText, isMapCaption)));
                }

                //拼接文本
                if (parameters.Count > 0)
                {
                    // Without any parameters the caption is just the name, with no empty "()".
                    caption = caption + "(" + string.Join(",", parameters) + ")";
                }
            }

            return caption;
        }

        #endregion

        #region 参数(Parameter)文本获取

        /// <summary>
        /// 参数(Parameter)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfParameter(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            // The parts are appended in a fixed order: direction, name, type, multiplicity,
            // default. A full node caption looks like "in count:Integer[1] = 0".
            string caption = string.Empty;

            //获取方向
            if (isNode)
            {
                // The direction prefix appears only for node captions, so the same parameter shows
                // as "count:Integer" inside a behavior's signature.
                if (dataItem.TryGetDataProperty("direction", out var directionItem))
                {
                    caption += directionItem.Value + " ";
                }
            }
            // The name is appended even when it is empty, so a typed but unnamed parameter renders
            // as ":Integer".
            caption += dataItem.Value;

            //获取参数类型
            if (dataItem.TryGetDataProperty("type", out DataProperty? typeRef) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(typeRef.Value, out DataItem? typeDataItem))
            {
                // The type is shown only when its id resolves in the current work, and the
                // resolved item's name is used.
                caption = caption + ":" + typeDataItem.Value;
            }

            //获取参数的数量
            if (dataItem.TryGetDataProperty("multiplicity", out DataProperty? multiplicityItem) &&
                multiplicityItem.Value != "Unspecified")
            {
                // A multiplicity whose text is literally "Unspecified" is left out. Any other text
                // is bracketed as-is, for example "[0..*]".
                caption = caption + "[" + multiplicityItem.Value + "]";
            }

            //获取参数的默认值
            if (dataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out string defaultValue, out _))
            {
                // The default comes from the display text of the "defaultValue" value
                // specification and is appended as " = value".
                caption = caption + " = " + defaultValue;
            }

            return caption;
        }

        #endregion

        #region 签名模板参数(ClassifierTemplateParameter)文本获取

        /// <summary>
        /// 签名模板参数(ClassifierTemplateParameter)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfClassifierTemplateParameter(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            //参数类型
            string typeValue = string.Empty;
            // Receives the suffix describing the type or constraint, such as " : Class" or " >
            // Base". It stays empty when nothing applies.
            string otherSplit = string.Empty;
            // Artifact is the starting value when the parameter has no Classifier child. This also
            // suppresses the default value in the switch below.
            MetaDataType metaDataSchemaType = MetaDataType.Artifact;
            DataItem? paramType = null;

            //参数类型字符
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
            {
                //参数类型
                var typeList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Classifier".ToSchemaId(default(SchemaOrigin)));
                // A null list and an empty list both skip this block, leaving paramType null and
                // the type text empty.
                if (typeList?.Count > 0)
                {
                    // Only the first classifier decides paramType and the meta-data type. The type
                    // text still joins the names of all classifier children, for example "T,U".
                    paramType = typeList[0];
                    metaDataSchemaType = SingleApp.Instance().CurrentWork.GetMetaDataType(typeList[0].Id);
                    typeValue = string.Join(",", typeList.Select(o => o.Value));
                }
            }

            //签名模板参数默认值
            string defaultValueStr = string.Empty;
            // Default values are shown only for meta-data types other than Artifact and Blueprint.
            switch (metaDataSchemaType)
            {
                case MetaDataType.Artifact:
                case MetaDataType.Blueprint:
                    break;
                default:
                    // The "default" property must resolve to an item whose schema generalizes from
                    // ValueSpecification. Its text then comes from GetValueOfDefaultValue.
                    if (dataItem.TryGetDataProperty("default", out var defaultValue) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValue.Value, out DataItem? temp) &&
                        temp.SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId(default(SchemaOrigin))))
                    {
                        defaultValueStr = GetValueOfDefaultValue(temp);
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(defaultValueStr))
            {
                // A non-empty default becomes a suffix such as " = 5". An empty one adds nothing.
                defaultValueStr = " = " + defaultValueStr;
            }

            //约束分类
            bool isMark = false;
            // The constraining classifier property may list several ids separated by ";". The
            // first id that resolves decides the suffix, and the loop then stops.
            if (dataItem.TryGetDataProperty("constrainingClassifier", out DataProperty? constrainingClassifier))
            {
                var constrainingClassifierId = constrainingClassifier.Value.ToListBySplit(";");
                if (constrainingClassifierId != null && constrainingClassifierId.Length > 0)
                {
                    foreach (var id in constrainingClassifierId)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? constrainingClassifierItem))
                        {
                            isMark = true;
                            // When the constraint is a Blueprint, GetNameOfPropertyValue is
                            // applied to the whole property value rather than to the single
                            // resolved id.
                            if (SingleApp.Instance().CurrentWork.GetMetaDataType(constrainingClassifierItem.Id) == MetaDataType.Blueprint)
                            {
                                // An Artifact or Blueprint parameter gets only the constraint, for
                                // example "T > Base".
                                if (metaDataSchemaType == MetaDataType.Blueprint || metaDataSchemaType == MetaDataType.Artifact)
                                {
                                    otherSplit = " > " + constrainingClassifier.Value.GetNameOfPropertyValue();
                                }
                                else if (paramType != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(paramType.SchemaId, out var paramSchemaItem))
                                {
                                    // Other parameter types also show their schema's customization
                                    // caption before the constraint, for example "T : Class >
                                    // Base".
                                    otherSplit = " : " + paramSchemaItem.Caption + " > " + constrainingClassifier.Value.GetNameOfPropertyValue();
                                }
                                else
                                {
                                    // Used when the parameter has no type or its schema has no
                                    // customization item.
                                    otherSplit = " > " + constrainingClassifier.Value.GetNameOfPropertyValue();
                                }
                            }
                            else
                            {
                                // A non-Blueprint constraint is shown by the resolved item's name,
                                // for example "T : Number".
                                otherSplit = " : " + constrainingClassifierItem.Value;
                            }

                            break;
                        }
                    }
                }
            }

            // When no constraint resolved and the type is neither Artifact nor Blueprint, the
            // schema caption alone becomes the suffix, for example "T : Class".
            if (!isMark && metaDataSchemaType != MetaDataType.Blueprint
                && metaDataSchemaType != MetaDataType.Artifact && paramType != null
                && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(paramType.SchemaId, out var schemaItem))
            {
                otherSplit = " : " + schemaItem.Caption;
            }

            //拼接标题
            return typeValue + otherSplit + defaultValueStr;
        }

        #endregion

        #region 模版参数替换(templateParameterSubstitution)文本获取

        /// <summary>
        /// 模版参数替换(templateParameterSubstitution)文本获取
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetCaptionOfTemplateParameterSubstitution(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            // The result has the form "formal -> actual", and either side can be missing. With
            // only the actual side it is just "Integer".
            string caption = string.Empty;

            //形参
            if (dataItem.TryGetDataProperty("formal", out DataProperty? formalRef) &&
                DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
            {
                // The formal property's value is used as a parent id, and its Classifier children
                // are listed. Children T and U give "T,U -> ".
                var formalList = itemAccess.GetChildDataItemsByGeneralSchemaId(formalRef.Value, "Classifier".ToSchemaId(default(SchemaOrigin)));
                if (formalList?.Count > 0)
                {
                    caption = string.Join(",", formalList.Select(o => o.Value)) + " -> ";
                }
            }

            //实参-实参为引用ClassifierTemplateParameter
            if (dataItem.TryGetDataProperty("actual", out DataProperty? actualRef) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(actualRef.Value, out DataItem? actualData))
            {
                // The actual side is the name of the referenced item in the current work. An
                // unresolved reference leaves only the formal part, ending in " -> ".
                caption += actualData.Value;
            }

            return caption;
        }

        #endregion

        #region 通用文本获取

        /// <summary>
        /// 按显示格式配置获取通用文本
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">节点文本需求</param>
        /// <param name="isAttachText">附属文本需求</param>
        /// <param name="isMapCaption">拓扑文本需求</param>
        /// <returns>文本内容</returns>
        private static string GetGeneralCaption(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
        {
            // Any exception while parsing or filling the format is logged, and the item's plain
            // Value is returned instead.
            try
            {
                string caption = string.Empty;
                // Without the customization service no format can be looked up, so the plain Value
                // is used.
                if (DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess))
                {
                    //显示格式
                    string format = string.Empty;
                    // When several flags are set, node wins over map caption and map caption over
                    // attached text. With no flag set the format stays empty and the plain Value
                    // is returned.
                    if (isNode)
                    {
                        format = customizationAccess.GetNodeDisplayFormat(dataItem.SchemaId);
                    }
                    else if (isMapCaption)
                    {
                        format = customizationAccess.GetMapDisplayFormat(dataItem.SchemaId);
                    }
                    else if (isAttachText)
                    {
                        format = customizationAccess.GetTextDisplayFormat(dataItem.SchemaId);
                    }

                    if (!string.IsNullOrEmpty(format))
                    {
                        if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess propertyAccess))
                        {
                            // A format that does not parse leaves the caption empty instead of
                            // falling back to Value.
                            TextParser? parser = TextParser.ToBody(format);
                            if (parser != null)
                            {
                                // Each variable in the format names a property of the item. Its
                                // display value is fetched and stored in values under the variable
                                // text.
                                List<TextArea> variables = ExpressionParserService.Instance().GetVariables(parser);
                                Dictionary<string, string> values = new Dictionary<string, string>();
                                foreach (var variable in variables)
                                {
                                    // Each variable is first set to an empty string, so it has an
                                    // entry even when every branch below skips it.
                                    values[variable.Text] = "";
                                    string value = propertyAccess.GetSimpleDisplayValueOfProperty(dataItem, variable.Text);
                                    // For this one variable id, the value "Unspecified" is left
                                    // blank instead of being shown.
                                    if (!(variable.Text == "a2ba45a5-e146-4f9d-aa32-52570fe47c73" && value == "Unspecified"))
                                    {
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            // A single GUID value is kept as the id only when the
                                            // referenced item exists, otherwise it becomes blank.
                                            // The id itself is stored here, not the name.
                                            if (value.IsGuid())
                                            {
                                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(value, out DataItem? _))
                                                {
                                                    values[variable.Text] = value;
                                                }
                                                else
                                                {
                                                    values[variable.Text] = "";
                                                }
                                            }
                                            else if (value.IsGuids(out List<string> ids))
                                            {
                                                // For a list of ids, only resolvable ones contribute
                                                // their names. Ids a and b give "a,b," before the
                                                // trailing comma is trimmed to "a,b".
                                                string names = string.Empty;
                                                foreach (var id in ids)
                                                {
                                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? item))
                                                    {
                                                        names = names + item.Value + ",";
                                                    }
                                                }
                                                values[variable.Text] = names.TrimEnd(',');
                                            }
                                            else
                                            {
                                                // Non-id values such as plain text or numbers are
                                                // passed through unchanged.
                                                values[variable.Text] = value;
                                            }
                                        }
                                    }
                                }

                                // Attached text is rendered as a JSON string, while node and map
                                // captions get the plain substituted string.
                                caption = isAttachText
                                    ? ExpressionParserService.Instance().ConvertToJsonString(parser, values)
                                    : ExpressionParserService.Instance().ConvertToSimpleString(parser, values);
                            }
                        }
                    }
                    else
                    {
                        // An item type with no configured format for the requested kind shows its
                        // plain Value.
                        caption = dataItem.Value;
                    }
                }
                else
                {
                    caption = dataItem.Value;
                }

                return caption;
            }
            catch (Exception ex)
            {
                // Any failure is logged here, and the plain Value is returned instead of an
                // exception.
                Log.Error("文本解析失败", ex);
                return dataItem.Value;
            }
        }

        #endregion

        #region 事件文本获取

        /// <summary>
        /// 事件显示文本获取
        /// </summary>
        /// <param name="dataItem">事件数据项</param>
        /// <returns>文本内容</returns>
        public static string GetEventDisplayName(this DataItem dataItem)
        {
            // Time, change and call events get dedicated formats, and any other event kind goes
            // through the general caption with the map-caption flag set.
            string caption = string.Empty;

            //时间事件
            if (dataItem.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId(default(SchemaOrigin))))
            {
                // isRelative "true" gives "after(", while "false" or text that bool.TryParse
                // rejects gives "at(". If the property is missing there is no prefix, and the
                // result ends only with ")".
                if (dataItem.TryGetDataProperty("isRelative", out DataProperty? relativeProperty))
                {
                    if (bool.TryParse(relativeProperty.Value, out bool isRelative))
                    {
                        caption = isRelative ? "after(" : "at(";
                    }
                    else
                    {
                        caption = "at(";
                    }
                }

                // The display text of the "when" value specification comes first. Otherwise the
                // raw "when" text is used unless it is a GUID, so an unresolved reference does not
                // show as an id.
                if (dataItem.TryGetDisplayValueOfValueSpecification("when", out string whenValue, out _))
                {
                    caption += whenValue;
                }
                else if (dataItem.TryGetDataProperty("when", out DataProperty? whenProperty) && !whenProperty.Value.IsGuid())
                {
                    caption += whenProperty.Value;
                }
                // The closing parenthesis is always added, so a time event with no when-value
                // renders as "at()".
                caption += ")";
            }
            //变化事件
            else if (dataItem.SchemaId.IsGeneralizationFrom("ChangeEvent".ToSchemaId(default(SchemaOrigin))))
            {
                // A change event renders as "when(expression)", for example "when(x > 0)". It
                // becomes "when()" when the expression has no display text.
                caption = "when(";
                if (dataItem.TryGetDisplayValueOfValueSpecification("changeExpression", out string changeExpression, out _))
                {
                    caption += changeExpression;
                }
                caption += ")";
            }
            //调用事件
            else if (dataItem.SchemaId.IsGeneralizationFrom("CallEvent".ToSchemaId(default(SchemaOrigin))))
            {
                // The event's own name is the fallback, replaced by the operation's caption when
                // the "operation" reference resolves.
                caption = dataItem.Value;
                if (dataItem.TryGetDataProperty("operation", out DataProperty? operationRef) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(operationRef.Value, out DataItem? operationData))
                {
                    // GetCaptionOfOperation is called with the map-caption flag set and a null
                    // final argument.
                    caption = GetCaptionOfOperation(operationData, false, false, true, null);
                }
            }
            else
            {
                // Other event kinds, such as signal events, use the configured map display format
                // through GetGeneralCaption.
                caption = GetGeneralCaption(dataItem, false, false, true);
            }

            return caption;
        }

        #endregion

        #region 继承关系判断

        /// <summary>
        /// 判断数据项A是否继承自数据项B
        /// </summary>
        /// <param name="dataItemA">数据项A</param>
        /// <param name="dataItemB">数据项B</param>
        /// <returns>是否继承</returns>
        private static bool IsInheritForm(string dataItemA, string dataItemB)
        {
            // The delegate is declared before it is assigned so that the lambda can call itself
            // recursively through it.
            Func<string, bool>? action = null;
            // The recursive walk follows Generalization relations whose source is the current id
            // and returns true as soon as one reaches dataItemB. This holds directly or through
            // any chain of parents. For example, A→B gives true, and A→C→B gives true through the
            // recursive call. Each id is walked once, so a cycle of generalizations ends the walk.
            HashSet<string> visitedIds = new HashSet<string>();
            action = sourceId =>
            {
                // A second visit to an id returns false right away, which also keeps
                // diamond-shaped hierarchies from walking a shared parent twice.
                if (!visitedIds.Add(sourceId))
                {
                    return false;
                }
                // Only relations that have the current id as their source are looked at, so the
                // walk follows generalizations upward from A.
                if (currentService.TryGetDataItemBySource(sourceId, out List<DataItem>? relations))
                {
                    foreach (var relation in relations)
                    {
                        // Relations that are not generalizations, such as associations, are
                        // ignored, so they never count toward inheritance.
                        if (relation.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId(default(SchemaOrigin))))
                        {
                            if (relation.TargetId == dataItemB)
                            {
                                return true;
                            }

                            if (action!(relation.TargetId))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            };

            // A itself is never compared with B. IsInheritForm(x, x) is true only when a
            // generalization chain leads from x back to x.
            return action(dataItemA);
        }

        #endregion
    }
}
