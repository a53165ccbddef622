/*
 * Builds the display caption of a model data item by testing, in a fixed order, which schema kind
 * the item generalizes from; the first match decides the format. Many kinds hand off to dedicated
 * GetCaptionOf… helpers, while the rest assemble text inline from the item's Value, its data
 * properties, and related items looked up by id through currentService or
 * SingleApp.Instance().CurrentWork. The flags isNode, isAttachText and isMapCaption pick the
 * tree-node, attached-text or diagram-element variant, and ele supplies per-element display marks.
 * Branches that fall through to the end get an owner-path prefix on diagrams and have line breaks
 * flattened for tree nodes, but branches that return early skip both steps.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using System.Collections.Immutable;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        #region  Version 3.0.0
        /// <summary>
        /// 获得图元Caption文本
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="isNode">树节点？</param>
        /// <param name="isAttachText">附加文本？</param>
        /// <param name="isMapCaption">设计图元Caption？</param>
        /// <param name="attachTxtMark">附加文本Mark</param>
        /// <param name="ele">图元</param>
        /// <returns>图元Caption</returns>
        private static string GetCaptionBySituation(this DataItem dataItem,
            bool isNode = false, bool isAttachText = false, bool isMapCaption = false, string attachTxtMark = "", ElementItem ele = null)
        {
            // The whole dispatch sits in one try, so a failure in any lookup or helper falls back
            // to the item's plain Value instead of reaching the caller.
            try
            {
                // Starts empty. A branch whose lookups all fail leaves it empty, and that empty
                // string is what the caller receives.
                string result = string.Empty;

                // Branch order matters: the first matching kind wins, so an item that generalizes
                // from several of the names below gets the format of the earliest one.
                if (dataItem.IsGeneralizationFrom("Package", SchemaOrigin.StudioMvp))
                {
                    result = dataItem.Value;
                    // The package name gets the file name in brackets only when proxyLocalPath
                    // exists and names a file present on disk. For example, Value "Lib" with a
                    // path ending in "lib.pkg" gives "Lib[lib.pkg]"; otherwise the bare Value
                    // stays.
                    if (TryGetDataProperty(dataItem, "proxyLocalPath", out DataProperty proxyLocalPath)
                        && File.Exists(proxyLocalPath.Value))
                    {
                        result = dataItem.Value + "[" + Path.GetFileName(proxyLocalPath.Value) + "]";
                    }
                }
                else if (dataItem.IsGeneralizationFrom("LegendItem", SchemaOrigin.StudioMvp))
                {
                    result = dataItem.Value;
                }
                else if (dataItem.IsGeneralizationFrom("Trigger", SchemaOrigin.StudioMvp))
                {
                    // Trigger captions come entirely from GetCaptionOfTrigger, which receives the
                    // same three flags.
                    result = GetCaptionOfTrigger(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("TimeEvent", SchemaOrigin.StudioMvp))
                {
                    // Time, change and call events share GetEventDisplayName. Only tree nodes get
                    // a fixed label naming the event kind, followed by a space.
                    result = GetEventDisplayName(dataItem);
                    if (isNode)
                    {
                        result = "时间事件 " + result;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("ChangeEvent", SchemaOrigin.StudioMvp))
                {
                    result = GetEventDisplayName(dataItem);
                    if (isNode)
                    {
                        result = "变更事件 " + result;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("CallEvent", SchemaOrigin.StudioMvp))
                {
                    result = GetEventDisplayName(dataItem);
                    if (isNode)
                    {
                        result = "调用事件 " + result;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("ProtocolTransition", SchemaOrigin.StudioMvp))
                {
                    // ProtocolTransition is tested before Transition, so that a protocol
                    // transition that also generalizes from Transition still reaches its own
                    // caption builder rather than the general transition one.
                    result = GetCaptionOfProtocolTransition(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("Transition", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfTransition(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("AcceptEventAction", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfAcceptEventAction(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("ConnectorEnd", SchemaOrigin.StudioMvp))
                {
                    // A connector end is captioned by the name of the item its "role" property
                    // points to. The text stays empty if the property is missing or the id does
                    // not resolve.
                    if (TryGetDataProperty(dataItem, "role", out DataProperty roleDP)
                        && currentService.TryGetDataItem(roleDP.Value, out DataItem roleDI))
                    {
                        result = roleDI.Value;
                    }
                    // propertyPath holds a list of ids. Each id that resolves contributes its
                    // item's name plus a dot, and ids that do not resolve are skipped. For
                    // example, path items "a" and "b" with role "r" give "a.b.r".
                    if (TryGetDataProperty(dataItem, "propertyPath", out DataProperty pathDP)
                        && pathDP.Value.IsGuids(out List<string> pathIdList))
                    {
                        var pathStr = string.Empty;
                        foreach (var pathItemId in pathIdList)
                        {
                            if (currentService.TryGetDataItem(pathItemId, out DataItem pathDI))
                            {
                                pathStr += (pathDI.Value + ".");
                            }
                        }
                        result = pathStr + result;
                    }
                    // Tree nodes wrap the text in parentheses after a fixed role label. This
                    // wrapping happens even when the text is empty.
                    if (isNode)
                    {
                        result = "(角色 " + result + ")";
                    }
                }
                else if (dataItem.IsGeneralizationFrom("Property", SchemaOrigin.StudioMvp, includeSelf: true))
                {
                    // Property, Port, Operation and Reception pass includeSelf: true, which the
                    // other checks here leave out. Their helpers also receive ele so that element
                    // marks can affect the text.
                    result = GetCaptionOfProperty(dataItem, isNode, isAttachText, isMapCaption, ele);
                }
                else if (dataItem.IsGeneralizationFrom("Port", SchemaOrigin.StudioMvp, includeSelf: true))
                {
                    result = GetCaptionOfPort(dataItem, isNode, isAttachText, isMapCaption, ele);
                }
                else if (dataItem.IsGeneralizationFrom("Operation", SchemaOrigin.StudioMvp, includeSelf: true))
                {
                    result = GetCaptionOfOperation(dataItem, isNode, isAttachText, isMapCaption, ele);
                }
                else if (dataItem.IsGeneralizationFrom("Reception", SchemaOrigin.StudioMvp, includeSelf: true))
                {
                    result = GetCaptionOfReception(dataItem, isNode, isAttachText, isMapCaption, ele);
                }
                else if (dataItem.IsGeneralizationFrom("InteractionOperand", SchemaOrigin.StudioMvp))
                {
                    // An interaction operand shows its guard. The guard is the "specification"
                    // text of the item that the "guard" property points to.
                    var guardStr = string.Empty;

                    // All four steps must succeed in turn: the access service, the guard property,
                    // the guard item, and its specification text. Any failure leaves guardStr
                    // empty.
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dpAccess)
                        && TryGetDataProperty(dataItem, "guard", out DataProperty guardDP)
                        && currentService.TryGetDataItem(guardDP.Value, out DataItem guardDI)
                        && TryGetDisplayValueOfValueSpecification(guardDI, "specification", out string guardValue, out ValueCategory guardCategory))
                    {
                        guardStr = guardValue;
                    }

                    // Tree nodes show the name plus the guard in brackets, e.g. "alt1[x>0]", or
                    // just the name if there is no guard. Other captions show only the guard text,
                    // which may be empty.
                    if (isNode)
                    {
                        result = dataItem.Value;
                        if (!string.IsNullOrEmpty(guardStr))
                        {
                            result = result + "[" + guardStr + "]";
                        }
                    }
                    else
                    {
                        result = guardStr;
                    }
                    // Returning here skips the owner prefix and the newline flattening at the end.
                    // The same holds for the Constraint, StateInvariant, Message, Lifeline,
                    // InteractionUse and ConnectionPointReference branches.
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("Constraint", SchemaOrigin.StudioMvp))
                {
                    // Outside tree nodes, a constraint shows only its specification text, or an
                    // empty string if there is none.
                    if (TryGetDisplayValueOfValueSpecification(dataItem, "specification", out string displayValue, out ValueCategory valueCatetory))
                    {
                        result = displayValue;
                    }
                    if (isNode)
                    {
                        // Tree nodes join the name and the specification with "=". Name "c1" with
                        // spec "x>0" gives "c1=x>0", an empty name gives "x>0", and no spec text
                        // gives just "c1".
                        if (!string.IsNullOrEmpty(result))
                        {
                            var tempStr = dataItem.Value + "=";
                            if (string.IsNullOrEmpty(dataItem.Value))
                            {
                                tempStr = string.Empty;
                            }
                            result = tempStr + result;
                        }
                        else
                        {
                            result = dataItem.Value;
                        }
                    }
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("StateInvariant", SchemaOrigin.StudioMvp))
                {
                    // Attached-text and diagram captions show the specification text of the item
                    // referenced by "invariant"; they stay empty if that chain breaks.
                    if (isAttachText | isMapCaption)
                    {
                        if (TryGetDataProperty(dataItem, "invariant", out DataProperty invarDP)
                            && currentService.TryGetDataItem(invarDP.Value, out DataItem invarDI)
                            && TryGetDisplayValueOfValueSpecification(invarDI, "specification", out string displayValue, out ValueCategory valueCatetory))
                        {
                            result = displayValue;
                        }
                    }
                    else
                    {
                        // Every other case, tree nodes included, uses GetGeneralCaption with true
                        // as its second argument, whatever isNode is.
                        result = GetGeneralCaption(dataItem, true);
                    }
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("Message", SchemaOrigin.StudioMvp))
                {
                    // isOperation records whether the signature resolved to an Operation. This way
                    // a call with no arguments still ends in "()".
                    bool isOperation = false;
                    // Only tree nodes start with the messageSort value and a space.
                    if (isNode &&
                        TryGetDataProperty(dataItem, "messageSort", out DataProperty sortDP))
                    {
                        result = sortDP.Value + " ";
                    }
                    var messageText = dataItem.Value;
                    // A resolvable signature replaces the message's own name. Note that it is
                    // looked up through SingleApp.Instance().CurrentWork, not currentService.
                    if (TryGetDataProperty(dataItem, "signature", out DataProperty signatureDP)
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(signatureDP.Value, out DataItem signature))
                    {
                        messageText = signature.Value;
                        if (signature.IsGeneralizationFrom("Operation", SchemaOrigin.StudioMvp))
                        {
                            isOperation = true;
                        }
                    }
                    result += messageText;

                    var valueList = new List<string>();
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var diAccess))
                    {
                        // The arguments are the child items of ValueSpecification kind, in the
                        // order the access service returns them. Each one is formatted through
                        // GetValueOfDefaultValue.
                        var argList = diAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "ValueSpecification", false);
                        if (argList != null)
                        {
                            foreach (var arg in argList)
                            {
                                var value = GetValueOfDefaultValue(arg);
                                // On diagrams, a "-" argument becomes empty. An argument with a
                                // resolvable "Sync Element" is shown as "name=value", e.g. "p=5".
                                if (isMapCaption)
                                {
                                    if (value == "-")
                                    {
                                        value = "";
                                    }

                                    if (TryGetDataProperty(arg, "Sync Element", out DataProperty syncEleDP)
                                        && SingleApp.Instance().CurrentWork.TryGetDataItem(syncEleDP.Value, out DataItem syncEle))
                                    {
                                        value = syncEle.Value + "=" + value;
                                    }
                                }
                                valueList.Add(value);
                            }
                        }
                    }

                    // Example: a tree node with sort "synchCall", an operation signature "op" and
                    // arguments "1" and "2" gives "synchCall op(1,2)". With no arguments it gives
                    // "synchCall op()". A non-operation signature with no arguments gets no
                    // parentheses.
                    if (valueList.Count > 0)
                    {
                        result = result + "(" + string.Join(",", valueList) + ")";
                    }
                    else if (isOperation)
                    {
                        result += "()";
                    }
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("Lifeline", SchemaOrigin.StudioMvp))
                {
                    // A lifeline uses the name of the item it represents. It adds that item's type
                    // name after a full-width colon, and on diagrams a bracketed selector. The
                    // parts are joined as name, selector, type, e.g. "s1[2]：Sensor".
                    var value = dataItem.Value;
                    var refStr = string.Empty;
                    var valItem = string.Empty;

                    if (TryGetDataProperty(dataItem, "represents", out DataProperty represents) &&
                        currentService.TryGetDataItem(represents.Value, out var classifierRoleOItem))
                    {
                        value = classifierRoleOItem.Value;
                        if (TryGetDataProperty(classifierRoleOItem, "type", out DataProperty typeDP) &&
                         currentService.TryGetDataItem(typeDP.Value, out var conceptOItem))
                        {
                            // The type suffix is added only when the type item has a non-empty
                            // name, so an unnamed type leaves no dangling colon.
                            if (!string.IsNullOrEmpty(conceptOItem.Value))
                            {
                                refStr = "：" + conceptOItem.Value;
                            }
                        }
                    }

                    if (isMapCaption && TryGetDisplayValueOfValueSpecification(dataItem, "selector", out string selector, out ValueCategory selectorCategory)
                        && !string.IsNullOrEmpty(selector))
                    {
                        valItem = "[" + selector + "]";
                    }

                    result = value + valItem + refStr;
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("InteractionUse", SchemaOrigin.StudioMvp))
                {
                    // Tree nodes show only the interaction use's own name.
                    if (isNode)
                    {
                        result = dataItem.Value;
                    }
                    else
                    {
                        // Other captions show the name of the referenced interaction. If it does
                        // not resolve, the text stays empty, but arguments are still appended.
                        if (TryGetDataProperty(dataItem, "refersTo", out DataProperty refsDP) &&
                            currentService.TryGetDataItem(refsDP.Value, out var diTo))
                        {
                            result = diTo.Value;
                        }

                        var arglist = new List<String>();

                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var diAccess))
                        {
                            var returnValue = string.Empty;
                            // returnValue holds the id of one child specification. That child is
                            // excluded from the argument list, so with children A, B, C and
                            // returnValue = B's id, only A and C appear, e.g. "ref(a,c)".
                            if (TryGetDataProperty(dataItem, "returnValue", out DataProperty returnDP))
                            {
                                returnValue = returnDP.Value;
                            }

                            var argDis = diAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "ValueSpecification", false);
                            if (argDis != null)
                            {
                                foreach (var arg in argDis.Where(di => returnValue != di.Id).ToList())
                                {
                                    arglist.Add(GetValueOfDefaultValue(arg));
                                }
                            }
                        }

                        if (arglist.Count > 0)
                        {
                            result = result + "(" + string.Join(",", arglist) + ")";
                        }
                    }
                    return result;
                }
                else if (dataItem.IsGeneralizationFrom("Slot", SchemaOrigin.StudioMvp))
                {
                    // Slot captions come entirely from GetCaptionOfSlot.
                    result = GetCaptionOfSlot(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("ControlFlow", SchemaOrigin.StudioMvp) ||
                         dataItem.IsGeneralizationFrom("ObjectFlow", SchemaOrigin.StudioMvp))
                {
                    // Control and object flows show their name. Only diagrams add the bracketed
                    // guard and the weight.
                    result = dataItem.Value;
                    if (isMapCaption)
                    {
                        if (TryGetDisplayValueOfValueSpecification(dataItem, "guard", out string guard, out ValueCategory guardCategory))
                        {
                            result = result + "[" + guard + "]";
                        }

                        // The weight is shown only when it is present, non-empty and not "1". For
                        // example, "3" gives "{weight=3}", and text that does not parse as an
                        // integer gives "{weight=*}".
                        if (TryGetDisplayValueOfValueSpecification(dataItem, "weight", out string weight, out ValueCategory weightCategory)
                        && !string.IsNullOrEmpty(weight) && weight != "1")
                        {
                            string tempVal = "*";
                            if (Int32.TryParse(weight, out int i))
                            {
                                tempVal = weight;
                            }
                            var weightString = "{weight=" + tempVal + "}";
                            if (string.IsNullOrEmpty(result))
                            {
                                result = weightString;
                            }
                            else
                            {
                                // With a name or guard already present, the weight goes on its own
                                // line. Otherwise it is the whole caption.
                                result = result + Environment.NewLine + weightString;
                            }
                        }
                    }
                }
                else if (dataItem.IsGeneralizationFrom("ActivityPartition", SchemaOrigin.StudioMvp))
                {
                    // The own name is only a fallback. When "represents" resolves, the caption of
                    // the represented item is built with the same flags, mark and element. That
                    // recursion goes deeper if the represented item is itself a partition with
                    // "represents".
                    result = dataItem.Value;
                    if (TryGetDataProperty(dataItem, "represents", out DataProperty represents) &&
                        currentService.TryGetDataItem(represents.Value, out var partition))
                    {
                        result = GetCaptionBySituation(partition, isNode, isAttachText, isMapCaption, attachTxtMark, ele);
                    }
                }
                else if (dataItem.IsGeneralizationFrom("ActivityParameterNode", SchemaOrigin.StudioMvp))
                {
                    // On diagrams, the text comes from the linked parameter as "direction name :
                    // Type", e.g. "in data : Integer". "{stream}" is added on a new line when the
                    // parameter's isStream parses as true.
                    if (isMapCaption)
                    {
                        if (TryGetDataProperty(dataItem, "parameter", out DataProperty parameter))
                        {
                            // If the parameter id does not resolve, the caption stays empty and
                            // does not fall back to the node's own name.
                            if (currentService.TryGetDataItem(parameter.Value, out DataItem tarParameter))
                            {
                                result = tarParameter.Value;
                                if (TryGetDataProperty(tarParameter, "direction", out DataProperty direction))
                                {
                                    result = direction.Value + " " + result;
                                }

                                if (TryGetDataProperty(tarParameter, "type", out DataProperty tarType) && currentService.TryGetDataItem(tarType.Value, out DataItem tarTypeItem))
                                {
                                    result = result + " : " + tarTypeItem.Value;
                                }

                                bool isStream = false;
                                if (TryGetDataProperty(tarParameter, "isStream", out DataProperty pStream))
                                {
                                    // bool.TryParse leaves isStream false for missing or
                                    // unparsable text, so only a value that parses as true adds
                                    // the stream line.
                                    bool.TryParse(pStream.Value, out isStream);
                                }

                                if (isStream)
                                {
                                    result = result + Environment.NewLine + "{stream}";
                                }
                            }
                        }
                        else
                        {
                            // Without a "parameter" property, the node shows its own name and its
                            // own type.
                            result = dataItem.Value;
                            if (TryGetDataProperty(dataItem, "type", out DataProperty tarType) && currentService.TryGetDataItem(tarType.Value, out DataItem tarTypeItem))
                            {
                                result = result + " : " + tarTypeItem.Value;
                            }
                        }
                    }
                    else
                    {
                        // Non-diagram captions go to GetGeneralCaption with only the node and
                        // attached-text flags.
                        result = GetGeneralCaption(dataItem, isNode, isAttachText);
                    }
                }
                else if (dataItem.IsGeneralizationFrom("ConnectionPointReference", SchemaOrigin.StudioMvp))
                {
                    // Tree nodes show the name. Other captions prefer the first non-empty name
                    // found through "exit", then through "entry", and otherwise use the own Value.
                    if (isNode)
                    {
                        return dataItem.Value;
                    }
                    if (TryGetDataProperty(dataItem, "exit", out DataProperty exitDP))
                    {
                        var name = GetNameOfPropertyValue(exitDP.Value);
                        if (!string.IsNullOrEmpty(name))
                        {
                            return name;
                        }
                    }
                    if (TryGetDataProperty(dataItem, "entry", out DataProperty entryDP))
                    {
                        var name1 = GetNameOfPropertyValue(entryDP.Value);
                        if (!string.IsNullOrEmpty(name1))
                        {
                            return name1;
                        }
                    }
                    return dataItem.Value;
                }
                else if (dataItem.IsGeneralizationFrom("Pin", SchemaOrigin.StudioMvp))
                {
                    // A pin caption combines the name, the type after a full-width colon, and the
                    // multiplicity in brackets. The multiplicity is left out when it is missing or
                    // "Unspecified".
                    var caption = dataItem.Value;
                    var typeStr = string.Empty;
                    var valuteStr = string.Empty;
                    bool isStreamPin = false;

                    if (TryGetDataProperty(dataItem, "type", out DataProperty type)
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem pinType)
                        && !string.IsNullOrEmpty(pinType.Value))
                    {
                        typeStr = "：" + pinType.Value;
                    }

                    if (TryGetDataProperty(dataItem, "multiplicity", out DataProperty multiplicity)
                        && multiplicity.Value != "Unspecified")
                    {
                        valuteStr = "[" + multiplicity.Value + "]";
                    }

                    // On diagrams, the stream flag comes from the first item linked through
                    // "equalRef" that generalizes from Parameter. The flag is not read from the
                    // pin itself.
                    if (isMapCaption && DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess diAccess))
                    {
                        var targetPin = diAccess.GetAssociatedDataItemByTarget(dataItem.Id, "equalRef").FirstOrDefault(di => di.IsGeneralizationFrom(DIConsts.Parameter, SchemaOrigin.StudioMvp));
                        if (targetPin != null && TryGetDataProperty(targetPin, "isStream", out DataProperty pipelineDP))
                        {
                            bool.TryParse(pipelineDP.Value, out isStreamPin);
                        }
                    }

                    // The ShowName and ShowType marks default to true when absent. A present but
                    // unparsable value makes bool.TryParse give false, which hides that part.
                    bool showName = true;
                    bool showType = true;
                    if (ele != null)
                    {
                        if (ele.Mark.TryGetValue("ShowName", out var name))
                            bool.TryParse(name, out showName);
                        if (ele.Mark.TryGetValue("ShowType", out var type2))
                            bool.TryParse(type2, out showType);
                    }

                    // Example: name "in1", type "Real" and multiplicity "0..1" give
                    // "in1：Real[0..1]", or "in1[0..1]" with ShowType false. A stream pin adds
                    // "{stream}" on a new line. The multiplicity ignores both marks.
                    if (isStreamPin)
                    {
                        result = (showName ? caption : "") + (showType ? typeStr : "") + valuteStr + Environment.NewLine + "{stream}";
                    }
                    else
                    {
                        result = (showName ? caption : "") + (showType ? typeStr : "") + valuteStr;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("Parameter", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfParameter(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("Behavior", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfBehavior(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("ClassifierTemplateParameter", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfClassifierTemplateParameter(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("TemplateParameterSubstitution", SchemaOrigin.StudioMvp))
                {
                    result = GetCaptionOfTemplateParameterSubstitution(dataItem, isNode, isAttachText, isMapCaption);
                }
                else if (dataItem.IsGeneralizationFrom("ValueSpecificationAction", SchemaOrigin.StudioMvp))
                {
                    // A value specification action shows its own name when set. Otherwise it shows
                    // the text of its "value" specification.
                    if (!string.IsNullOrEmpty(dataItem.Value))
                    {
                        result = dataItem.Value;
                    }
                    else if (TryGetDisplayValueOfValueSpecification(dataItem, "value", out string displayValue, out ValueCategory valueCatetory))
                    {
                        result = displayValue;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("InformationFlow", SchemaOrigin.StudioMvp))
                {
                    // On diagrams, the conveyed name follows the flow's name on a new line. If the
                    // flow has no name of its own, the conveyed name is used alone.
                    result = dataItem.Value;
                    if (isMapCaption && TryGetDataProperty(dataItem, "conveyed", out DataProperty conveyedDP))
                    {
                        var name = GetNameOfPropertyValue(conveyedDP.Value);
                        if (!string.IsNullOrEmpty(dataItem.Value))
                        {
                            result = result + Environment.NewLine + name;
                        }
                        else
                        {
                            result = name;
                        }
                    }
                }
                else if (dataItem.IsGeneralizationFrom("OpaqueExpression", SchemaOrigin.StudioMvp))
                {
                    // An expression owned by a LegendItem shows its own Value if it has a "body"
                    // property, and an empty string if not. Expressions with any other owner use
                    // GetGeneralCaption.
                    var isLegendBody = false;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out DataItem owner)
                        && owner.IsGeneralizationFrom("LegendItem", SchemaOrigin.StudioMvp))
                    {
                        isLegendBody = true;

                        if (TryGetDataProperty(dataItem, "body", out DataProperty body))
                        {
                            result = dataItem.Value;
                        }
                        else
                        {
                            result = string.Empty;
                        }
                    }

                    if (!isLegendBody)
                    {
                        result = GetGeneralCaption(dataItem, isNode, isAttachText, isMapCaption);
                    }
                }
                else if (dataItem.IsGeneralizationFrom("OpaqueAction", SchemaOrigin.StudioMvp))
                {
                    // On diagrams, the name is shown only when the NameDisplayMode mark equals the
                    // fixed display-name value. Otherwise the body text is shown. Elsewhere the
                    // name is shown, and the body is used only when the name is empty. With
                    // neither available, the caption is empty.
                    if (isMapCaption)
                    {
                        if (ele != null && ele.Mark.TryGetValue("NameDisplayMode", out string showMode) && showMode == "显示名称")
                        {
                            result = dataItem.Value;
                        }
                        else if (TryGetDataProperty(dataItem, "body", out DataProperty body))
                        {
                            result = body.Value;
                        }
                    }
                    else if (string.IsNullOrEmpty(dataItem.Value))
                    {
                        if (TryGetDataProperty(dataItem, "body", out DataProperty body))
                        {
                            result = body.Value;
                        }
                    }
                    else
                    {
                        result = dataItem.Value;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("TimeExpression", SchemaOrigin.StudioMvp)
                    || dataItem.IsGeneralizationFrom("Duration", SchemaOrigin.StudioMvp))
                {
                    // Time expressions and durations show the text of their "expr" specification.
                    if (TryGetDisplayValueOfValueSpecification(dataItem, "expr", out string displayValue, out ValueCategory valueCatetory))
                    {
                        result = displayValue;
                    }
                }
                else if (dataItem.IsGeneralizationFrom("Interval", SchemaOrigin.StudioMvp))
                {
                    // An interval is captioned with its formatted default value.
                    result = GetValueOfDefaultValue(dataItem);
                }
                else
                {
                    // Any kind not matched above falls back to GetGeneralCaption with all three
                    // flags.
                    result = GetGeneralCaption(dataItem, isNode, isAttachText, isMapCaption);
                }

                //重置Caption中的Owner信息

                if (isMapCaption && ele != null)
                {
                    // When the element's ShowOwner mark equals the fixed same-line value, the
                    // owner chain is walked upward and "Owner::" is prepended at each step.
                    if (ele.Mark.TryGetValue("ShowOwner", out string isShowOwner) &&
                       isShowOwner == "在同行显示" &&
                       currentService.TryGetDataItem(dataItem.OwnerId, out DataItem ownerItem))
                    {
                        // Trace: item A is owned by B, B is owned by C, and C's OwnerId equals the
                        // fixed id. First "B::A" is built, then ownerItem becomes C, and the check
                        // below stops the loop before C is added.
                        while (ownerItem != null)
                        {
                            result = ownerItem.Value + "::" + result;

                            currentService.TryGetDataItem(ownerItem.OwnerId, out DataItem ownerHighItem);
                            ownerItem = ownerHighItem;
                            // The walk ends either at an owner whose own OwnerId is that fixed id
                            // (this owner is not prepended) or when the lookup yields no further
                            // owner.
                            if (ownerItem != null && ownerItem.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                            {
                                break;
                            }
                        }
                    }
                }

                // Tree node text must be on one line. "\r\n" is replaced first so that a Windows
                // line break becomes one space instead of two, e.g. "a\r\nb" becomes "a b".
                if (isNode && !string.IsNullOrEmpty(result))
                {
                    result = result.Replace("\r\n", " ");
                    result = result.Replace("\n", " ");
                }

                return result;
            }
            catch (Exception e)
            {
                // Errors are logged and the plain Value is returned, so a failed caption still
                // shows the item's name.
                Log.Error("文本解析失败", e);
                return dataItem.Value;
            }
        }
        #endregion
    }
}
