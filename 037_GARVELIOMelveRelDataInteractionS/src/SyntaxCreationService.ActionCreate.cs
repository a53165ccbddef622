/*
 * Builds UML action-model objects (invocation and link actions, link end data, loop nodes, opaque
 * actions, pins, qualifier values, raise-exception and read actions) from DataItems of the current
 * work. Dispatcher methods test the item's SchemaId with IsGeneralizationFrom against schema names
 * and hand it to a specific creator. Each creator makes the node, sets its id, and returns it bare
 * after recording the id with AddSimpleCreateData when isSimple is true, or when
 * DecideIsFullCreatedData reports the id. Otherwise it fills inherited child items and then
 * resolves named properties to ids in SingleApp.Instance().CurrentWork, building each referenced
 * pin, node, classifier or property with isSimple false. A property that is absent or doesn't
 * resolve, or a built node that fails IsNotNullNodeElement, is skipped rather than raising.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

/// <summary>
/// 语法创建服务（Action 相关方法）
/// </summary>
public partial class SyntaxCreationService
{
    /// <summary>
    /// 创建调用动作（SendObject/SendSignal/Call/BroadcastSignal）
    /// </summary>
    private InvocationAction CreateInvocationAction(DataItem dataItem, bool isSimple = false)
    {
        // The checks run in order and the first match wins, so an item whose schema derives from
        // SendObjectAction never reaches the later tests. Any schema matching none of the three,
        // including one unrelated to invocation actions, falls through to the broadcast-signal
        // creator below.
        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("SendObjectAction".ToSchemaId()))
        {
            return CreateSendObjectAction(dataItem, isSimple);
        }

        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("SendSignalAction".ToSchemaId()))
        {
            return CreateSendSignalAction(dataItem, isSimple);
        }

        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("CallAction".ToSchemaId()))
        {
            return CreateCallAction(dataItem, isSimple);
        }

        // Fallback branch: reached for every schema not derived from SendObjectAction,
        // SendSignalAction or CallAction.
        return CreateBroadcastSignalAction(dataItem, isSimple);
    }

    /// <summary>
    /// 创建链接动作（ReadLink/WriteLink）
    /// </summary>
    private LinkAction CreateLinkAction(DataItem dataItem, bool isSimple = false)
    {
        // Only ReadLinkAction is tested; every other schema, whatever it derives from, is built as
        // a write link action.
        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ReadLinkAction".ToSchemaId()))
        {
            return CreateReadLinkAction(dataItem, isSimple);
        }

        return CreateWriteLinkAction(dataItem, isSimple);
    }

    /// <summary>
    /// 创建链接端创建数据
    /// </summary>
    private LinkEndCreationData CreateLinkEndCreationData(DataItem dataItem, bool isSimple = false)
    {
        // Link end data gets its id through setXmiId and its stereotypes through
        // SetStereotypeNodes instead of SetBaseAttribute, which the action and pin creators use.
        LinkEndCreationData creationData = new LinkEndCreationData();
        creationData.setXmiId(((DataProperty)dataItem).Id);
        this.SetStereotypeNodes(dataItem);
        // In simple mode the id is recorded before the early return, so the caller gets an object
        // carrying only its id and stereotypes.
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return creationData;
        }

        // When DecideIsFullCreatedData returns true for this id, the bare object is returned and
        // none of the child items or properties below are filled in this call.
        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return creationData;
        }

        this.FillChildItemsForLinkEndData(creationData, dataItem);
        
        // insertAt holds a single item id; it is built as a full input pin, not a simple one, and
        // set only when that pin passes IsNotNullNodeElement.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "insertAt", out var insertAtProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, insertAtProperty.Value, out var insertAtItem))
        {
            var insertAtPin = this.CreateInputPin(insertAtItem, false);
            if (this.IsNotNullNodeElement(insertAtPin)) { creationData.setInsertAt(insertAtPin); }
        }

        // The flag is set only when the stored text parses with bool.TryParse, which accepts
        // "true" or "false" in any letter case; any other text leaves the object's default
        // untouched.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var isReplaceAllProperty)
            && bool.TryParse(isReplaceAllProperty.Value, out var isReplaceAll))
        {
            creationData.setIsReplaceAll(isReplaceAll);
        }

        return creationData;
    }

    /// <summary>
    /// 创建链接端数据（可分派类型：creationData/data/destructionData）
    /// </summary>
    private LinkEndData CreateLinkEndData(DataItem dataItem, bool isSimple = false)
    {
        // The subtype tests come first so creation and destruction data get their extra fields;
        // only items matching neither become a plain LinkEndData.
        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("LinkEndCreationData".ToSchemaId()))
        {
            return CreateLinkEndCreationData(dataItem, isSimple);
        }

        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("LinkEndDestructionData".ToSchemaId()))
        {
            return CreateLinkEndDestructionData(dataItem, isSimple);
        }

        // Plain link end: same id, stereotype and early-return steps as the subtypes, but only the
        // shared link-end children are filled.
        var linkEnd = new LinkEndData();
        linkEnd.setXmiId(((DataProperty)dataItem).Id);
        this.SetStereotypeNodes(dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return linkEnd;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return linkEnd;
        }

        this.FillChildItemsForLinkEndData(linkEnd, dataItem);
        return linkEnd;
    }

    /// <summary>
    /// 创建链接端销毁数据
    /// </summary>
    private LinkEndDestructionData CreateLinkEndDestructionData(DataItem dataItem, bool isSimple = false)
    {
        // Mirrors the creation-data path, adding destroyAt and isDestroyDuplicates in place of
        // insertAt and isReplaceAll.
        var destructionData = new LinkEndDestructionData();
        destructionData.setXmiId(((DataProperty)dataItem).Id);
        this.SetStereotypeNodes(dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return destructionData;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return destructionData;
        }

        this.FillChildItemsForLinkEndData(destructionData, dataItem);
        
        // destroyAt is one id resolved to a full input pin; an id missing from the current work
        // leaves destroyAt unset.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "destroyAt", out var destroyAtProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, destroyAtProperty.Value, out var destroyAtItem))
        {
            var destroyAtPin = this.CreateInputPin(destroyAtItem, false);
            if (this.IsNotNullNodeElement(destroyAtPin)) { destructionData.setDestroyAt(destroyAtPin); }
        }

        // Set only for text that bool.TryParse accepts; otherwise the default on the new object
        // stays.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isDestroyDuplicates", out var isDestroyDuplicatesProperty)
            && bool.TryParse(isDestroyDuplicatesProperty.Value, out var isDestroyDuplicates))
        {
            destructionData.setIsDestroyDuplicates(isDestroyDuplicates);
        }

        return destructionData;
    }

    /// <summary>
    /// 创建循环节点
    /// </summary>
    private LoopNode CreateLoopNode(DataItem dataItem, bool isSimple = false)
    {
        // Loop node fields come from two sources: named properties holding ids (bodyOutput,
        // bodyPart, decider, setupPart, test) and the pins the node owns (loop variable inputs,
        // results, loop variables).
        var loopNode = new LoopNode();
        this.SetBaseAttribute(loopNode, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return loopNode;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return loopNode;
        }

        this.FillChildItemsForStructuredActivityNode(loopNode, dataItem);
        
        // bodyOutput is a semicolon-separated id list. For "a;b" both ids are looked up in turn
        // and each one found adds an output pin in list order; an id not found is skipped without
        // affecting the others.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "bodyOutput", out var bodyOutputProperty))
        {
            foreach (var bodyOutputId in bodyOutputProperty.Value.ToListBySplit(';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, bodyOutputId, out var bodyOutputItem))
                {
                    var bodyOutputPin = this.CreateOutputPin(bodyOutputItem, false);
                    if (this.IsNotNullNodeElement(bodyOutputPin)) { loopNode.addBodyOutput(bodyOutputPin); }
                }
            }
        }

        // Body parts are built through CreateExecutableNode, so each id can yield any executable
        // node kind, added in list order.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "bodyPart", out var bodyPartProperty))
        {
            foreach (var bodyPartId in bodyPartProperty.Value.ToListBySplit(';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, bodyPartId, out var bodyPartItem))
                {
                    var bodyPart = this.CreateExecutableNode(bodyPartItem, false);
                    if (this.IsNotNullNodeElement(bodyPart)) { loopNode.addBodyPart(bodyPart); }
                }
            }
        }

        // decider is a single id, unlike the list-valued properties, and is built as an output
        // pin.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "decider", out var deciderProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, deciderProperty.Value, out var deciderItem))
        {
            var deciderPin = this.CreateOutputPin(deciderItem, false);
            if (this.IsNotNullNodeElement(deciderPin)) { loopNode.setDecider(deciderPin); }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "isTestedFirst", out var isTestedFirstProperty)
            && bool.TryParse(isTestedFirstProperty.Value, out var isTestedFirst))
        {
            loopNode.setIsTestedFirst(isTestedFirst);
        }

        // Owned child items are scanned in the order the lookup returns them: InputPin children
        // become loop variable inputs and OutputPin children become results.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork!, ((DataProperty)dataItem).Id, out var loopVariableInputDataItems))
        {
            foreach (var childItem in loopVariableInputDataItems!)
            {
                if (((DataProperty)childItem).SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()))
                {
                    var loopVariableInputPin = this.CreateInputPin(childItem, false);
                    if (this.IsNotNullNodeElement(loopVariableInputPin)) { loopNode.addLoopVariableInput(loopVariableInputPin); }
                }

                if (((DataProperty)childItem).SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                {
                    var resultPin = this.CreateOutputPin(childItem, false);
                    if (this.IsNotNullNodeElement(resultPin))
                    {
                        loopNode.addResult(resultPin);
                        // The same output pin object is added both as a result and as a loop
                        // variable, so each owned output pin appears in both lists.
                        loopNode.addLoopVariable(resultPin);
                    }
                }
            }
        }

        // setupPart uses the same semicolon-separated id handling as bodyPart.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "setupPart", out var setupPartProperty))
        {
            foreach (var setupPartId in setupPartProperty.Value.ToListBySplit(';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, setupPartId, out var setupPartItem))
                {
                    var setupPart = this.CreateExecutableNode(setupPartItem, false);
                    if (this.IsNotNullNodeElement(setupPart)) { loopNode.addSetupPart(setupPart); }
                }
            }
        }

        // test uses the same semicolon-separated id handling; each resolved id becomes an
        // executable node added as a test.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "test", out var testProperty))
        {
            foreach (var testId in testProperty.Value.ToListBySplit(';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, testId, out var testItem))
                {
                    var test = this.CreateExecutableNode(testItem, false);
                    if (this.IsNotNullNodeElement(test)) { loopNode.addTest(test); }
                }
            }
        }
        return loopNode;
    }

    /// <summary>
    /// 创建不透明操作
    /// </summary>
    private OpaqueAction CreateOpaqueAction(DataItem dataItem, bool isSimple = false)
    {
        // Opaque action: after the action-level children, its body and language texts and its
        // owned pins are added.
        var opaqueAction = new OpaqueAction();
        this.SetBaseAttribute(opaqueAction, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return opaqueAction;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return opaqueAction;
        }

        this.FillChildItemsForAction(opaqueAction, dataItem);

        if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var bodyProperty))
        { 
            // The body text is split on CRLF only, with each piece added as a separate body entry:
            // "x = 1\r\ny = 2" gives two bodies, while text with bare LF line breaks stays one
            // entry. An empty value still yields a single empty entry.
            var bodys = bodyProperty.Value.Split("\r\n");
            if (bodys != null && bodys.Any())
            {
                foreach (var body in bodys) { opaqueAction.addBody(body); }
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var languageProperty))
        {
            // Languages are split on CRLF the same way, so the body and language lists line up
            // only when both texts hold the same number of lines.
            var languages = languageProperty.Value.Split("\r\n");
            if (languages != null && languages.Any())
            {
                // The value "SESL" is written out as "English"; every other language name is
                // passed through unchanged.
                foreach (var language in languages) { opaqueAction.addLanguage(language == "SESL" ? "English" : language); }
            }
        }

        // Owned input pins become input values and owned output pins become output values of the
        // opaque action.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork!, ((DataProperty)dataItem).Id, out var childItems))
        {
            foreach (var childItem in childItems!)
            {
                if (((DataProperty)childItem).SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()))
                {
                    var inputPin = this.CreateInputPin(childItem, false);
                    if (this.IsNotNullNodeElement(inputPin)) { opaqueAction.addInputValue(inputPin); }
                }

                if (((DataProperty)childItem).SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                {
                    var outputPin = this.CreateOutputPin(childItem, false);
                    if (this.IsNotNullNodeElement(outputPin)) { opaqueAction.addOutputValue(outputPin); }
                }
            }
        }

        return opaqueAction;
    }

    /// <summary>
    /// 创建输出引脚
    /// </summary>
    private OutputPin CreateOutputPin(DataItem dataItem, bool isSimple = false)
    {
        var pin = new OutputPin();
        this.SetBaseAttribute(pin, dataItem);
        // Items associated with this pin as target through "equalRef" are looked up. This happens
        // before the isSimple check, so simple pins also carry the sync element.
        DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess);
        var associatedItems = dataItemAccess.GetAssociatedDataItemByTarget(((DataProperty)dataItem).Id, "equalRef");
        if (associatedItems.Count > 0)
        {
            var synchelement = new Extension();
            // When there are several associated items, only the first one's id is used, stored on
            // a new Extension that becomes the pin's SyncElement.
            synchelement.setXmiId(((DataProperty?)associatedItems.FirstOrDefault())?.Id);
            pin.SyncElement = synchelement;
        }
        // From here on the flow matches the other creators: in simple mode the id is recorded and
        // the pin returned without filling its children.
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return pin;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return pin;
        }

        this.FillChildItemsForPin(pin, dataItem);
        
        return pin;
    }

    /// <summary>
    /// 创建引脚（可分派类型：inputPin/outputPin）
    /// </summary>
    private Pin CreatePin(DataItem dataItem, bool isSimple = false)
    {
        // Only InputPin is tested; any other schema, including ones unrelated to pins, is built as
        // an output pin.
        if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()))
        {
            return CreateInputPin(dataItem, isSimple);
        }

        return CreateOutputPin(dataItem, isSimple);
    }

    /// <summary>
    /// 创建限定符值
    /// </summary>
    private QualifierValue CreateQualifierValue(DataItem dataItem, bool isSimple = false)
    {
        // Qualifier values take their id through setXmiId plus SetStereotypeNodes, like the link
        // end data creators.
        var qualifierValue = new QualifierValue();
        qualifierValue.setXmiId(((DataProperty)dataItem).Id);
        this.SetStereotypeNodes(dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return qualifierValue;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return qualifierValue;
        }

        this.FillChildItemsForElement(qualifierValue, dataItem);
        
        if (ExtendMethodService.TryGetDataProperty(dataItem, "qualifier", out var qualifierProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, qualifierProperty.Value, out var qualifierItem))
        {
            // The qualifier id is built in full through CreateProperty with an empty third
            // argument, and set only if the result passes IsNotNullNodeElement.
            var qualifier = this.CreateProperty(qualifierItem, false, "");
            if (this.IsNotNullNodeElement(qualifier)) { qualifierValue.setQualifier(qualifier); }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var valueProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, valueProperty.Value, out var valueItem))
        {
            // The value is a single id, built as a full input pin.
            var valuePin = this.CreateInputPin(valueItem, false);
            if (this.IsNotNullNodeElement(valuePin)) { qualifierValue.setValue(valuePin); }
        }

        return qualifierValue;
    }

    /// <summary>
    /// 创建引发异常动作
    /// </summary>
    private RaiseExceptionAction CreateRaiseExceptionAction(DataItem dataItem, bool isSimple = false)
    {
        // Raise-exception action: action-level children are filled first, then the exception input
        // pin is resolved.
        var raiseException = new RaiseExceptionAction();
        this.SetBaseAttribute(raiseException, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return raiseException;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return raiseException;
        }

        this.FillChildItemsForAction(raiseException, dataItem);
        
        // exception holds one id; if it is missing or doesn't resolve, the action is returned
        // without an exception pin.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "exception", out var exceptionProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, exceptionProperty.Value, out var exceptionItem))
        {
            var exceptionPin = this.CreateInputPin(exceptionItem, false);
            if (this.IsNotNullNodeElement(exceptionPin)) { raiseException.setException(exceptionPin); }
        }

        return raiseException;
    }

    /// <summary>
    /// 创建读取范围动作
    /// </summary>
    private ReadExtentAction CreateReadExtentAction(DataItem dataItem, bool isSimple = false)
    {
        var readExtent = new ReadExtentAction();
        this.SetBaseAttribute(readExtent, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return readExtent;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return readExtent;
        }

        this.FillChildItemsForAction(readExtent, dataItem);
        
        // The classifier reference is built through CreateClassifier in full mode, then the result
        // output pin is resolved separately.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "classifier", out var classifierProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, classifierProperty.Value, out var classifierItem))
        {
            var classifier = this.CreateClassifier(classifierItem!, false);
            if (this.IsNotNullNodeElement(classifier)) { readExtent.setClassifier(classifier); }
        }

        // result holds one id, built as an output pin and set only when it passes
        // IsNotNullNodeElement.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "result", out var resultProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, resultProperty.Value, out var resultItem))
        {
            var resultPin = this.CreateOutputPin(resultItem, false);
            if (this.IsNotNullNodeElement(resultPin)) { readExtent.setResult(resultPin); }
        }

        return readExtent;
    }

    /// <summary>
    /// 创建读取是否已分类对象动作
    /// </summary>
    private ReadIsClassifiedObjectAction CreateReadIsClassifiedObjectAction(DataItem dataItem, bool isSimple = false)
    {
        var readIsClassifiedObject = new ReadIsClassifiedObjectAction();
        this.SetBaseAttribute(readIsClassifiedObject, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return readIsClassifiedObject;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return readIsClassifiedObject;
        }

        this.FillChildItemsForAction(readIsClassifiedObject, dataItem);
        
        // Same classifier handling as the read extent action; the object input and result output
        // pins follow.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "classifier", out var classifierProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, classifierProperty.Value, out var classifierItem))
        {
            var classifier = this.CreateClassifier(classifierItem!, false);
            if (this.IsNotNullNodeElement(classifier)) { readIsClassifiedObject.setClassifier(classifier); }
        }

        // isDirect is set only when bool.TryParse accepts the stored text; otherwise the default
        // stays.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isDirect", out var isDirectProperty)
            && bool.TryParse(isDirectProperty.Value, out var isDirect))
        {
            readIsClassifiedObject.setIsDirect(isDirect);
        }

        // object is one id resolved to a full input pin.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "object", out var objectProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, objectProperty.Value, out var objectItem))
        {
            var objectPin = this.CreateInputPin(objectItem, false);
            if (this.IsNotNullNodeElement(objectPin)) { readIsClassifiedObject.setObject(objectPin); }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "result", out var resultProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, resultProperty.Value, out var resultItem))
        {
            var resultPin = this.CreateOutputPin(resultItem, false);
            if (this.IsNotNullNodeElement(resultPin)) { readIsClassifiedObject.setResult(resultPin); }
        }

        return readIsClassifiedObject;
    }

    /// <summary>
    /// 创建读取链接动作
    /// </summary>
    private ReadLinkAction CreateReadLinkAction(DataItem dataItem, bool isSimple = false)
    {
        var readLink = new ReadLinkAction();
        this.SetBaseAttribute(readLink, dataItem);
        if (isSimple) { this.AddSimpleCreateData(((DataProperty)dataItem).Id); }
        if (isSimple)
        {
            return readLink;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return readLink;
        }

        // FillChildItemsForLinkAction fills the fields shared by link actions; the only field
        // specific to reading a link is the result pin below.
        this.FillChildItemsForLinkAction(readLink, dataItem);
        
        // result is a single id built as an output pin; when it doesn't resolve, the read link
        // action is returned without a result.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "result", out var resultProperty)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork!, resultProperty.Value, out var resultItem))
        {
            var resultPin = this.CreateOutputPin(resultItem, false);
            if (this.IsNotNullNodeElement(resultPin)) { readLink.setResult(resultPin); }
        }

        return readLink;
    }
}
