/*
 * Turns stored model records (DataItem) into UML action and node objects, one private builder per
 * action kind, all following the same sequence. Each builder creates the object and applies base
 * attributes via SetBaseAttribute. In simple mode it registers the record's id through
 * AddSimpleCreateData and returns that shell. Otherwise it returns early when
 * DecideIsFullCreatedData reports true for the id, and only then runs a type-specific
 * FillChildItemsFor… helper and resolves its own features. Feature values are data ids looked up
 * in SingleApp.Instance().CurrentWork; a missing property, an unknown id, or a built element
 * rejected by IsNotNullNodeElement leaves that feature unset.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Builds a ReadLinkObjectEndAction from dataItem; with isSimple true the result carries
        /// only base attributes, otherwise end, object and result are resolved from the record's
        /// "end", "object" and "result" properties after the generic action fill.
        /// </summary>
        private ReadLinkObjectEndAction CreateReadLinkObjectEndAction(DataItem dataItem, bool isSimple = false)
        {
            ReadLinkObjectEndAction uoReadLinkObjectEndAction = new();
            // Base attributes are applied before any early return, so every path, including the
            // simple and early-exit ones, hands back an object with them already set.
            SetBaseAttribute(uoReadLinkObjectEndAction, dataItem);
            if (isSimple)
            {
                // The id is recorded only in simple mode; the full path below never calls
                // AddSimpleCreateData.
                AddSimpleCreateData(dataItem.Id);
            }
            // Simple mode stops here, before child filling and feature resolution, so none of the
            // referenced elements are built on this path.
            if (isSimple)
            {
                return uoReadLinkObjectEndAction;
            }
            else
            {
                // In full mode, a true result from DecideIsFullCreatedData for this id also skips
                // the fill and every feature lookup below, returning the object with base
                // attributes only.
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReadLinkObjectEndAction;
                }
            }
            // FillChildItemsForAction runs before the features specific to this action, so
            // anything it sets is in place before the setters below are called.
            FillChildItemsForAction(uoReadLinkObjectEndAction, dataItem);

            // Two-step resolution: the "end" property must exist on the record, and its Value must
            // then be found as a data item in the current work. Because && short-circuits, the
            // work lookup only runs when the property exists; either failure skips the block.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "end", out var dpPropertyEnd)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpPropertyEnd.Value, out var diEnd))
            {
                // The referenced record is built through the Property builder, which may yield
                // null.
                Property? pPropertyEnd = CreateProperty(diEnd);
                // Only an element that IsNotNullNodeElement accepts is attached, so setEnd is
                // never given a rejected element; the ! only silences the nullable warning after
                // that check.
                if (IsNotNullNodeElement(pPropertyEnd))
                {
                    uoReadLinkObjectEndAction.setEnd(pPropertyEnd!);
                }
            }
            // Same property-then-id resolution for "object", built as an input pin.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "object", out var dpActionObject)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionObject.Value, out var diObject))
            {
                InputPin? iInputPinObject = CreateInputPin(diObject);
                if (IsNotNullNodeElement(iInputPinObject))
                {
                    uoReadLinkObjectEndAction.setObject(iInputPinObject!);
                }
            }
            // Same resolution for "result", built as an output pin; if it fails the action has no
            // result pin.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReadLinkObjectEndAction.setResult(oOutputPinResult!);
                }
            }
            return uoReadLinkObjectEndAction;
        }
        /// <summary>
        /// Builds a ReadLinkObjectEndQualifierAction; same simple/early-exit flow as the other
        /// builders, then resolves object, qualifier and result in that order after the generic
        /// action fill.
        /// </summary>
        private ReadLinkObjectEndQualifierAction CreateReadLinkObjectEndQualifierAction(DataItem dataItem, bool isSimple = false)
        {
            ReadLinkObjectEndQualifierAction uoReadLinkObjectEndQualifierAction = new();
            SetBaseAttribute(uoReadLinkObjectEndQualifierAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReadLinkObjectEndQualifierAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReadLinkObjectEndQualifierAction;
                }
            }
            FillChildItemsForAction(uoReadLinkObjectEndQualifierAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "object", out var dpActionObject)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionObject.Value, out var diObject))
            {
                InputPin? iInputPinObject = CreateInputPin(diObject);
                if (IsNotNullNodeElement(iInputPinObject))
                {
                    uoReadLinkObjectEndQualifierAction.setObject(iInputPinObject!);
                }
            }
            // "qualifier" holds a single data id, so at most one Property is attached here.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "qualifier", out var dpPropertyQualifier)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpPropertyQualifier.Value, out var diQualifier))
            {
                Property? pPropertyQualifier = CreateProperty(diQualifier);
                if (IsNotNullNodeElement(pPropertyQualifier))
                {
                    uoReadLinkObjectEndQualifierAction.setQualifier(pPropertyQualifier!);
                }
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReadLinkObjectEndQualifierAction.setResult(oOutputPinResult!);
                }
            }
            return uoReadLinkObjectEndQualifierAction;
        }
        /// <summary>
        /// Builds a ReadSelfAction; apart from the generic action fill, its only feature set here
        /// is the result output pin.
        /// </summary>
        private ReadSelfAction CreateReadSelfAction(DataItem dataItem, bool isSimple = false)
        {
            ReadSelfAction uoReadSelfAction = new();
            SetBaseAttribute(uoReadSelfAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReadSelfAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReadSelfAction;
                }
            }
            // The generic action fill is used for this type; only the result pin is added by this
            // method afterwards.
            FillChildItemsForAction(uoReadSelfAction, dataItem);

            // With no "result" property or an id that is not in the current work, the action is
            // returned without a result pin.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReadSelfAction.setResult(oOutputPinResult!);
                }
            }
            return uoReadSelfAction;
        }
        /// <summary>
        /// Builds a ReadStructuralFeatureAction; the fill helper used is the structural-feature one
        /// rather than the generic action fill.
        /// </summary>
        private ReadStructuralFeatureAction CreateReadStructuralFeatureAction(DataItem dataItem, bool isSimple = false)
        {
            ReadStructuralFeatureAction uoReadStructuralFeatureAction = new();
            SetBaseAttribute(uoReadStructuralFeatureAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReadStructuralFeatureAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReadStructuralFeatureAction;
                }
            }
            // This method itself sets only result, so any other features of this action come from
            // FillChildItemsForStructuralFeatureAction or stay unset.
            FillChildItemsForStructuralFeatureAction(uoReadStructuralFeatureAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReadStructuralFeatureAction.setResult(oOutputPinResult!);
                }
            }
            return uoReadStructuralFeatureAction;
        }
        /// <summary>
        /// Builds a ReadVariableAction; like the structural-feature reader it delegates shared
        /// features to a variable-specific fill helper and sets only result itself.
        /// </summary>
        private ReadVariableAction CreateReadVariableAction(DataItem dataItem, bool isSimple = false)
        {
            ReadVariableAction uoReadVariableAction = new();
            SetBaseAttribute(uoReadVariableAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReadVariableAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReadVariableAction;
                }
            }
            // Any feature other than result that this action receives must come from
            // FillChildItemsForVariableAction.
            FillChildItemsForVariableAction(uoReadVariableAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReadVariableAction.setResult(oOutputPinResult!);
                }
            }
            return uoReadVariableAction;
        }
        /// <summary>
        /// Builds a ReclassifyObjectAction, resolving isReplaceAll, the new classifier list, the
        /// object pin and the old classifier list, in that order.
        /// </summary>
        private ReclassifyObjectAction CreateReclassifyObjectAction(DataItem dataItem, bool isSimple = false)
        {
            ReclassifyObjectAction uoReclassifyObjectAction = new();
            SetBaseAttribute(uoReclassifyObjectAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReclassifyObjectAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReclassifyObjectAction;
                }
            }
            FillChildItemsForAction(uoReclassifyObjectAction, dataItem);

            // The flag is set only when the text parses with bool.TryParse, which accepts "true"
            // or "False" in any letter case and ignores surrounding white space; a value such as
            // "1" or "yes" fails, so setIsReplaceAll is not called and the object keeps whatever
            // value it had.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var dpIsReplaceAll)
                && bool.TryParse(dpIsReplaceAll.Value, out var rbIsReplaceAll))
            {
                uoReclassifyObjectAction.setIsReplaceAll(rbIsReplaceAll);
            }
            // Unlike single-valued features, "newClassifier" may hold several ids separated by
            // ';'.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "newClassifier", out var dpNewClassifier))
            {
                // Example: a value "c1;c2" is split into c1 and c2, each looked up and built on
                // its own; if c2 is not in the current work only c1 is added. Classifiers are
                // appended in the order the ids appear.
                foreach (var dataId in dpNewClassifier.Value.ToListBySplit(';'))
                {
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataId, out var diClassifier))
                    {
                        Classifier? cClassifier = CreateClassifier(diClassifier);
                        if (IsNotNullNodeElement(cClassifier))
                        {
                            // addNewClassifier appends, so repeated builds of the same object on
                            // this full path would add the same classifiers again.
                            uoReclassifyObjectAction.addNewClassifier(cClassifier!);
                        }
                    }
                }
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "object", out var dpActionObject)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionObject.Value, out var diObject))
            {
                InputPin? iInputPinObject = CreateInputPin(diObject);
                if (IsNotNullNodeElement(iInputPinObject))
                {
                    uoReclassifyObjectAction.setObject(iInputPinObject!);
                }
            }
            // "oldClassifier" is handled exactly like "newClassifier": ';'-separated ids, each
            // resolved, built and appended independently, skipping any id that cannot be resolved.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "oldClassifier", out var dpOldClassifier))
            {
                foreach (var dataId in dpOldClassifier.Value.ToListBySplit(';'))
                {
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataId, out var diClassifier))
                    {
                        Classifier? cClassifier = CreateClassifier(diClassifier);
                        if (IsNotNullNodeElement(cClassifier))
                        {
                            uoReclassifyObjectAction.addOldClassifier(cClassifier!);
                        }
                    }
                }
            }
            return uoReclassifyObjectAction;
        }
        /// <summary>
        /// Builds a ReduceAction, resolving the collection input pin, the isOrdered flag, the
        /// reducer behavior and the result pin in that order.
        /// </summary>
        private ReduceAction CreateReduceAction(DataItem dataItem, bool isSimple = false)
        {
            ReduceAction uoReduceAction = new();
            SetBaseAttribute(uoReduceAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReduceAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReduceAction;
                }
            }
            FillChildItemsForAction(uoReduceAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "collection", out var dpActionCollection)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionCollection.Value, out var diCollection))
            {
                InputPin? iInputPinCollection = CreateInputPin(diCollection);
                if (IsNotNullNodeElement(iInputPinCollection))
                {
                    uoReduceAction.setCollection(iInputPinCollection!);
                }
            }
            // isOrdered follows the same bool.TryParse rule as other flags: unparseable text
            // leaves it unset rather than forcing false.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isOrdered", out var dpIsOrdered)
                && bool.TryParse(dpIsOrdered.Value, out var rbIsOrdered))
            {
                uoReduceAction.setIsOrdered(rbIsOrdered);
            }
            // The reducer id is built through the general Behavior builder, so whatever kind of
            // behavior the record describes is left to CreateBehavior.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "reducer", out var dpBehaviorActionReducer)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpBehaviorActionReducer.Value, out var diReducer))
            {
                Behavior? bBehaviorActionReducer = CreateBehavior(diReducer);
                if (IsNotNullNodeElement(bBehaviorActionReducer))
                {
                    uoReduceAction.setReducer(bBehaviorActionReducer!);
                }
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "result", out var dpResult)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpResult.Value, out var diResult))
            {
                OutputPin? oOutputPinResult = CreateOutputPin(diResult);
                if (IsNotNullNodeElement(oOutputPinResult))
                {
                    uoReduceAction.setResult(oOutputPinResult!);
                }
            }
            return uoReduceAction;
        }
        /// <summary>
        /// Builds a RemoveStructuralFeatureValueAction; the write-structural-feature fill supplies
        /// the shared write features, and this method adds only isRemoveDuplicates and removeAt.
        /// </summary>
        private RemoveStructuralFeatureValueAction CreateRemoveStructuralFeatureValueAction(DataItem dataItem, bool isSimple = false)
        {
            RemoveStructuralFeatureValueAction uoRemoveStructuralFeatureValueAction = new();
            SetBaseAttribute(uoRemoveStructuralFeatureValueAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoRemoveStructuralFeatureValueAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoRemoveStructuralFeatureValueAction;
                }
            }
            FillChildItemsForWriteStructuralFeatureAction(uoRemoveStructuralFeatureValueAction, dataItem);

            // Same bool.TryParse rule as the other flags; a missing or unparseable value skips the
            // setter.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isRemoveDuplicates", out var dpIsRemoveDuplicates)
                && bool.TryParse(dpIsRemoveDuplicates.Value, out var rbIsRemoveDuplicates))
            {
                uoRemoveStructuralFeatureValueAction.setIsRemoveDuplicates(rbIsRemoveDuplicates);
            }
            // removeAt is resolved as one input pin id; when absent, the action has no removeAt
            // pin.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "removeAt", out var dpRemoveAt)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpRemoveAt.Value, out var diRemoveAt))
            {
                InputPin? iInputPinRemoveAt = CreateInputPin(diRemoveAt);
                if (IsNotNullNodeElement(iInputPinRemoveAt))
                {
                    uoRemoveStructuralFeatureValueAction.setRemoveAt(iInputPinRemoveAt!);
                }
            }
            return uoRemoveStructuralFeatureValueAction;
        }
        /// <summary>
        /// Builds a RemoveVariableValueAction, the variable counterpart of the structural-feature
        /// remover: write-variable fill first, then isRemoveDuplicates and removeAt resolved the
        /// same way.
        /// </summary>
        private RemoveVariableValueAction CreateRemoveVariableValueAction(DataItem dataItem, bool isSimple = false)
        {
            RemoveVariableValueAction uoRemoveVariableValueAction = new();
            SetBaseAttribute(uoRemoveVariableValueAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoRemoveVariableValueAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoRemoveVariableValueAction;
                }
            }
            // Shared write-variable features come from this helper; only the two remove-specific
            // features are set below.
            FillChildItemsForWriteVariableAction(uoRemoveVariableValueAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isRemoveDuplicates", out var dpIsRemoveDuplicates)
                && bool.TryParse(dpIsRemoveDuplicates.Value, out var rbIsRemoveDuplicates))
            {
                uoRemoveVariableValueAction.setIsRemoveDuplicates(rbIsRemoveDuplicates);
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "removeAt", out var dpRemoveAt)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpRemoveAt.Value, out var diRemoveAt))
            {
                InputPin? iInputPinRemoveAt = CreateInputPin(diRemoveAt);
                if (IsNotNullNodeElement(iInputPinRemoveAt))
                {
                    uoRemoveVariableValueAction.setRemoveAt(iInputPinRemoveAt!);
                }
            }
            return uoRemoveVariableValueAction;
        }
        /// <summary>
        /// Builds a ReplyAction, resolving the replyToCall trigger, the reply value pins and the
        /// returnInformation pin.
        /// </summary>
        private ReplyAction CreateReplyAction(DataItem dataItem, bool isSimple = false)
        {
            ReplyAction uoReplyAction = new();
            SetBaseAttribute(uoReplyAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoReplyAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoReplyAction;
                }
            }
            FillChildItemsForAction(uoReplyAction, dataItem);

            // The "replyToCall" id is built as a Trigger and attached only if IsNotNullNodeElement
            // accepts it.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "replyToCall", out var dpReplyAction)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpReplyAction.Value, out var diReplyAction))
            {
                Trigger? cTrigger = CreateTrigger(diReplyAction);
                if (IsNotNullNodeElement(cTrigger))
                {
                    uoReplyAction.setReplyToCall(cTrigger!);
                }
            }
            // Reply values are read through TryGetPropertyDataByDataSpecification rather than
            // ExtendMethodService.TryGetDataProperty, and that call yields the text directly
            // instead of a property object with a Value.
            if (TryGetPropertyDataByDataSpecification(dataItem, "replyValue", out var strReplyValue))
            {
                // Example: "p1;p2;p3" yields three ids; each that resolves and builds to an
                // accepted pin is appended with addReplyValue in that order, and unresolved ones
                // are skipped without stopping the loop.
                foreach (var dataId in strReplyValue.ToListBySplit(';'))
                {
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataId, out var localDI))
                    {
                        InputPin? iInputPinReplyValue = CreateInputPin(localDI);
                        if (IsNotNullNodeElement(iInputPinReplyValue))
                        {
                            uoReplyAction.addReplyValue(iInputPinReplyValue!);
                        }
                    }
                }
            }
            // returnInformation is a single input pin id resolved like the other single-valued
            // features.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "returnInformation", out var dpReturnInformation)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpReturnInformation.Value, out var diReturnInformation))
            {
                InputPin? iInputPinReturnInformation = CreateInputPin(diReturnInformation);
                if (IsNotNullNodeElement(iInputPinReturnInformation))
                {
                    uoReplyAction.setReturnInformation(iInputPinReturnInformation!);
                }
            }
            return uoReplyAction;
        }
        /// <summary>
        /// Builds a SendObjectAction; the invocation fill supplies the shared invocation features,
        /// and this method adds the request and target input pins.
        /// </summary>
        private SendObjectAction CreateSendObjectAction(DataItem dataItem, bool isSimple = false)
        {
            SendObjectAction uoSendObjectAction = new();
            SetBaseAttribute(uoSendObjectAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoSendObjectAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoSendObjectAction;
                }
            }
            FillChildItemsForInvocationAction(uoSendObjectAction, dataItem);

            // "request" and "target" are resolved independently, so either pin can be present
            // without the other.
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "request", out var dpRequest)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpRequest.Value, out var diRequest))
            {
                InputPin? iInputPinRequest = CreateInputPin(diRequest);
                if (IsNotNullNodeElement(iInputPinRequest))
                {
                    uoSendObjectAction.setRequest(iInputPinRequest!);
                }
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "target", out var dpTarget)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpTarget.Value, out var diTarget))
            {
                InputPin? iInputPinTarget = CreateInputPin(diTarget);
                if (IsNotNullNodeElement(iInputPinTarget))
                {
                    uoSendObjectAction.setTarget(iInputPinTarget!);
                }
            }
            return uoSendObjectAction;
        }
        /// <summary>
        /// Builds a SendSignalAction; after the invocation fill it resolves the signal and the
        /// target pin.
        /// </summary>
        private SendSignalAction CreateSendSignalAction(DataItem dataItem, bool isSimple = false)
        {
            SendSignalAction uoSendSignalAction = new();
            SetBaseAttribute(uoSendSignalAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoSendSignalAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoSendSignalAction;
                }
            }
            FillChildItemsForInvocationAction(uoSendSignalAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var dpSignal)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpSignal.Value, out var diSignal))
            {
                // The signal id is built through CreateSignal; if that yields nothing acceptable,
                // the action is returned without a signal.
                Signal? sSignal = CreateSignal(diSignal);
                if (IsNotNullNodeElement(sSignal))
                {
                    uoSendSignalAction.setSignal(sSignal!);
                }
            }
            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "target", out var dpTarget)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpTarget.Value, out var diTarget))
            {
                InputPin? iInputPinTarget = CreateInputPin(diTarget);
                if (IsNotNullNodeElement(iInputPinTarget))
                {
                    uoSendSignalAction.setTarget(iInputPinTarget!);
                }
            }
            return uoSendSignalAction;
        }
        /// <summary>
        /// Builds a SequenceNode: after the structured-activity-node fill, it collects the owned
        /// child records that are executable nodes and appends them to the sequence.
        /// </summary>
        private SequenceNode CreateSequenceNode(DataItem dataItem, bool isSimple = false)
        {
            SequenceNode uoSequenceNode = new();
            SetBaseAttribute(uoSequenceNode, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoSequenceNode;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoSequenceNode;
                }
            }
            FillChildItemsForStructuredActivityNode(uoSequenceNode, dataItem);

            // Children are found by owner id rather than through a named property, so every record
            // owned by this one in the current work is considered.
            if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetChildDataItemsByOwner(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dataItem.Id, out var localDIs))
            {
                foreach (var localDI in localDIs)
                {
                    // Only children whose schema generalizes from the UML "ExecutableNode" schema
                    // are built; any other owned record is skipped.
                    if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(localDI.SchemaId, global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("ExecutableNode",SchemaOrigin.Uml)))
                    {
                        ExecutableNode? eExecutableNode = CreateExecutableNode(localDI);
                        if (IsNotNullNodeElement(eExecutableNode))
                        {
                            // Executable nodes are appended in the order
                            // TryGetChildDataItemsByOwner returns the children, so that order
                            // becomes the node order of the sequence.
                            uoSequenceNode.addExecutableNode(eExecutableNode!);
                        }
                    }
                }
            }
            return uoSequenceNode;
        }
        /// <summary>
        /// Builds a StartClassifierBehaviorAction; after the generic action fill its only feature
        /// set here is the object input pin.
        /// </summary>
        private StartClassifierBehaviorAction CreateStartClassifierBehaviorAction(DataItem dataItem, bool isSimple = false)
        {
            StartClassifierBehaviorAction uoStartClassifierBehaviorAction = new();
            SetBaseAttribute(uoStartClassifierBehaviorAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoStartClassifierBehaviorAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoStartClassifierBehaviorAction;
                }
            }
            FillChildItemsForAction(uoStartClassifierBehaviorAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "object", out var dpActionObject)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionObject.Value, out var diObject))
            {
                InputPin? iInputPinObject = CreateInputPin(diObject);
                if (IsNotNullNodeElement(iInputPinObject))
                {
                    uoStartClassifierBehaviorAction.setObject(iInputPinObject!);
                }
            }
            return uoStartClassifierBehaviorAction;
        }
        /// <summary>
        /// Builds a StartObjectBehaviorAction; unlike the classifier variant it is filled through
        /// the call-action helper, then the object input pin is resolved the same way.
        /// </summary>
        private StartObjectBehaviorAction CreateStartObjectBehaviorAction(DataItem dataItem, bool isSimple = false)
        {
            StartObjectBehaviorAction uoStartObjectBehaviorAction = new();
            SetBaseAttribute(uoStartObjectBehaviorAction, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return uoStartObjectBehaviorAction;
            }
            else
            {
                if (DecideIsFullCreatedData(dataItem.Id))
                {
                    return uoStartObjectBehaviorAction;
                }
            }
            // The call-action fill is used here, so shared call-action features are set by that
            // helper before the object pin below.
            FillChildItemsForCallAction(uoStartObjectBehaviorAction, dataItem);

            if (Extend.ExtendMethodService.TryGetDataProperty(dataItem, "object", out var dpActionObject)
                && global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, dpActionObject.Value, out var diObject))
            {
                InputPin? iInputPinObject = CreateInputPin(diObject);
                if (IsNotNullNodeElement(iInputPinObject))
                {
                    uoStartObjectBehaviorAction.setObject(iInputPinObject!);
                }
            }
            return uoStartObjectBehaviorAction;
        }
    }
}
