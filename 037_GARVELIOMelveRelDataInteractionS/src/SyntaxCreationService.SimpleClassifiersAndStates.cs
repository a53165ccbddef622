/*
 * Builds UML syntax objects from the current work's stored DataItems: data types, enumerations and
 * their literals, interfaces, interface realizations, primitive types, receptions, signals, state
 * machines, states and pseudostates. Most creators follow one sequence: construct the object, copy
 * base attributes with SetBaseAttribute, and then branch. If isSimple is set, the item id is
 * registered with AddSimpleCreateData and a shell is returned. Otherwise DecideIsFullCreatedData
 * may end the build early, and if it does not, a FillChildItemsFor helper fills the children.
 * References held in properties are resolved by id through SingleApp.Instance().CurrentWork, and
 * results that fail IsNotNullNodeElement are never attached.
 */
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        #region 数据类型
        /// <summary>
        /// 创建数据类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private DataType CreateDataType(DataItem dataItem, bool isSimple = false)
        {
            // Subtype dispatch runs first, so an Enumeration or PrimitiveType schema never reaches
            // the plain DataType path below.
            if (dataItem.SchemaId.IsGeneralizationFrom("Enumeration".ToSchemaId(SchemaOrigin.UMLPackage)))
                return CreateEnumeration(dataItem, isSimple);
            else if (dataItem.SchemaId.IsGeneralizationFrom("PrimitiveType".ToSchemaId(SchemaOrigin.UMLPackage)))
                return CreatePrimitiveType(dataItem, isSimple);
            // Fallback when the schema is not an Enumeration: an item that owns EnumerationLiteral
            // children is still built as an Enumeration. If the data access service cannot be
            // obtained, this check is skipped.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                // The null-conditional Count means a null child list compares as not greater than
                // zero, so it counts as having no literals.
                if (access.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "EnumerationLiteral".ToSchemaId(SchemaOrigin.UMLPackage))?.Count > 0)
                    return CreateEnumeration(dataItem, isSimple);
            }
            // Only items matching neither the schema checks nor the literal check reach this point
            // and become a plain DataType.
            var result = new DataType();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            // In simple mode only the base attributes are kept, and the id is recorded so the
            // build is marked as simple.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                // When DecideIsFullCreatedData reports true for this id, filling is skipped and
                // the object keeps only its base attributes.
                return result;
            }
            // Classifier data is filled first, then the owned Property and Operation children.
            FillChildItemsForDataType(result, dataItem);
            return result;
        }
        #endregion
        #region 枚举
        /// <summary>
        /// 创建枚举
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Enumeration CreateEnumeration(DataItem dataItem, bool isSimple = false)
        {
            // Literals are collected before the isSimple check, so even a simple enumeration
            // carries its owned literals.
            var result = new Enumeration();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            //创建子级枚举文字
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))
            {
                foreach (var c in childItems)
                {
                    // Only EnumerationLiteral children are taken here. Properties and operations
                    // are picked up later by FillChildItemsForDataType, which ignores literals, so
                    // nothing is added twice.
                    if (c.SchemaId.IsGeneralizationFrom("EnumerationLiteral".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        // Each literal is built in full mode. Its classifier and enumeration
                        // references are then resolved only as simple enumerations.
                        var data = CreateEnumerationLiteral(c);
                        if (IsNotNullNodeElement(data))
                            result.addOwnedLiteral(data);
                    }
                }
            }
            // This branch runs after the literal loop, so a simple enumeration skips only the
            // data-type children, not the literals.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // The inherited DataType filling adds classifier data, properties and operations on
            // top of the literals gathered above.
            FillChildItemsForDataType(result, dataItem);
            return result;
        }

        /// <summary>
        /// 创建枚举文字
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private EnumerationLiteral CreateEnumerationLiteral(DataItem dataItem, bool isSimple = false)
        {
            // Enumeration literals have no subtype dispatch; every item passed in is built as an
            // EnumerationLiteral.
            var result = new EnumerationLiteral();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Instance-specification data is filled before the two back references below are
            // resolved.
            FillChildItemsForInstanceSpecification(result, dataItem);
            //赋予分类器
            if (TryGetPropertyDataByDataSpecification(dataItem, "classifier", out var classifierId) &&
               SingleApp.Instance().CurrentWork.TryGetDataItem(classifierId, out var classifier))
            {
                // The classifier reference is always built through CreateEnumeration in simple
                // mode, whatever schema the referenced item has.
                var data = CreateEnumeration(classifier, true);
                if (IsNotNullNodeElement(data))
                    result.setClassifier(data);
            }

            //赋予所属枚举
            if (TryGetPropertyDataByDataSpecification(dataItem, "enumeration", out var enumerationId) &&
               SingleApp.Instance().CurrentWork.TryGetDataItem(enumerationId, out var enumeration))
            {
                // The owning enumeration is also created as a simple shell. Because literal
                // collection in CreateEnumeration happens before its isSimple check, that shell
                // still contains its literals.
                var data = CreateEnumeration(enumeration, true);
                if (IsNotNullNodeElement(data))
                    result.setEnumeration(data);
            }
            // A literal whose classifier or enumeration id is missing or unresolvable is still
            // returned, just without those links.
            return result;
        }
        #endregion

        #region 接口
        /// <summary>
        /// 创建接口
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Interface_ CreateInterface(DataItem dataItem, bool isSimple = false)
        {
            // Interfaces have no subtype dispatch, and unlike the data-type path they fill their
            // own owned children here.
            var result = new Interface_();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Classifier-level data is filled before the owned children are walked.
            FillChildItemsForClassifier(result, dataItem);
            //处理子元素
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))//拿到所有子级
            {
                // Each child is tested against all four schemas independently, not with else-if. A
                // child whose schema derives from more than one of them is added in each matching
                // role.
                foreach (var c in childItems)
                {
                    //子级是分类器
                    if (c.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        // Nested classifiers are added as simple shells built by CreateClassifier.
                        var data = CreateClassifier(c, true);
                        if (IsNotNullNodeElement(data))
                            result.addNestedClassifier(data);
                    }
                    //子级是属性
                    if (c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        // Owned attributes are simple properties, while owned operations below are
                        // built in full.
                        var data = CreateProperty(c, true);
                        if (IsNotNullNodeElement(data))
                            result.addOwnedAttribute(data);
                    }
                    //子级是操作
                    if (c.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var data = CreateOperation(c);
                        if (IsNotNullNodeElement(data))
                            result.addOwnedOperation(data);
                    }
                    //子级是接待
                    if (c.SchemaId.IsGeneralizationFrom("Reception".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        // Receptions are simple, but a simple reception still resolves and
                        // attaches its signal.
                        var data = CreateReception(c, true);
                        if (IsNotNullNodeElement(data))
                            result.addOwnedReception(data);
                    }
                }
            }
            //拿到协议
            if (ExtendMethodService.TryGetDataProperty(dataItem, "protocol", out var protocolPro) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(protocolPro.Value, out var protocol))
            {
                // The protocol state machine is built in full mode, not as a shell.
                var data = CreateProtocolStateMachine(protocol);
                if (IsNotNullNodeElement(data))
                    result.setProtocol(data);
            }
            //拿到重定义接口
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedInterface", out var redefinedInterfacePro))
            {
                //接口
                foreach (var i in redefinedInterfacePro.Value.ToListBySplit(";").ToList())
                {
                    // The redefinedInterface value holds ids joined by ';'. For example, "a;b"
                    // yields two lookups, and any id missing from the current work is skipped.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(i, out var redefinedInterface))
                    {
                        // Redefined interfaces are simple shells, so their own children and
                        // references are not filled here.
                        var data = CreateInterface(redefinedInterface, true);
                        if (IsNotNullNodeElement(data))
                            result.addRedefinedInterface(data);
                    }
                }
            }
            return result;
        }
        #endregion

        #region 接口实现
        /// <summary>
        /// 创建接口实现
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private InterfaceRealization CreateInterfaceRealization(DataItem dataItem, bool isSimple = false)
        {
            // The same null rule applies in both modes: a realization lacking a client or a
            // supplier is returned as null.
            var result = new InterfaceRealization();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                // Unlike most simple creators, simple mode here still fills the dependency ends
                // and the contract, because the client/supplier check below depends on them.
                AddSimpleCreateData(dataItem.Id);
                SimpleFillChildItemsForDependency(result, dataItem);
                if (TryGetPropertyDataByDataSpecification(dataItem, "contract", out var contractId) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(contractId, out var contract))
                {
                    // The contract is resolved as a simple interface.
                    var data = CreateInterface(contract, true);
                    if (IsNotNullNodeElement(data))
                        result.setContract(data);
                }
                // Returns null instead of a half-built realization.
                // FillChildItemsForBehaviorClassifier passes the result through
                // IsNotNullNodeElement before adding it.
                if (result.client == null || result.supplier == null)
                    return null;
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                // On this early-return path the client/supplier null check is not applied.
                return result;
            }
            // Realization-level data, including dependency ends, is filled before the implementing
            // classifier is set.
            FillChildItemsForRealization(result, dataItem);
            //拿到实现分类器
            if (TryGetPropertyDataByDataSpecification(dataItem, "implementingClassifier", out var implId) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(implId, out var impl))
            {
                // The implementing classifier is created as a simple behaviored classifier.
                var data = CreateBehavioredClassifier(impl, true);
                if (IsNotNullNodeElement(data))
                    result.setImplementingClassifier(data);
            }
            // The check runs after all filling, so the ends set by FillChildItemsForRealization
            // decide whether null is returned.
            if (result.client == null || result.supplier == null)
                return null;
            return result;
        }
        #endregion

        #region 基本类型
        /// <summary>
        /// 创建基本类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private PrimitiveType CreatePrimitiveType(DataItem dataItem, bool isSimple = false)
        {
            // Reached directly or via CreateDataType's PrimitiveType dispatch, and follows the
            // same simple, early-return and fill sequence as a plain DataType.
            var result = new PrimitiveType();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Primitive types reuse the DataType filling: classifier data, then owned properties
            // and operations.
            FillChildItemsForDataType(result, dataItem);
            return result;
        }
        #endregion

        #region 接待
        /// <summary>
        /// 创建接待
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Reception CreateReception(DataItem dataItem, bool isSimple = false)
        {
            // Simple and full modes differ in filling and in how deeply the signal is built.
            var result = new Reception();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                // A simple reception still links its signal, created as a simple signal.
                if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var signalPro) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(signalPro.Value, out var signal))
                {
                    var data = CreateSignal(signal, true);
                    if (IsNotNullNodeElement(data))
                        result.setSignal(data);
                }
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Behavioral-feature data is filled before the signal is attached.
            FillChildItemsForBehavioralFeature(result, dataItem);
            //拿到信号
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var signalPro2) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(signalPro2.Value, out var signal2))
            {
                // On the full path the signal itself is built in full mode, including its
                // classifier filling.
                var data = CreateSignal(signal2);
                if (IsNotNullNodeElement(data))
                    result.setSignal(data);
            }
            return result;
        }
        #endregion

        #region 信号
        /// <summary>
        /// 创建信号
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Signal CreateSignal(DataItem dataItem, bool isSimple = false)
        {
            // Signals are the one creator here that adds owned attributes between the isSimple
            // check and DecideIsFullCreatedData.
            var result = new Signal();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //创建子项
            if (TryGetChildDataItems(dataItem, "Property".ToSchemaId(SchemaOrigin.UMLPackage), out var childItems))
            {
                foreach (var item in childItems)
                {
                    var data = CreateProperty(item, true);
                    if (IsNotNullNodeElement(data))
                        result.addOwnedAttribute(data);
                }
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Classifier filling is called last, after the owned attributes are already attached.
            FillChildItemsForClassifier(result, dataItem);
            return result;
        }
        #endregion

        #region 行为分类
        /// <summary>
        /// 填充子项-行为分类
        /// </summary>
        /// <param name="behavioredClassifier"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForBehaviorClassifier(BehavioredClassifier behavioredClassifier, DataItem dataItem)
        {
            //填充分类器
            FillChildItemsForClassifier(behavioredClassifier, dataItem);
            //拿到分类器行为
            if (ExtendMethodService.TryGetDataProperty(dataItem, "classifierBehavior", out var behaviorPro)&&
                SingleApp.Instance().CurrentWork.TryGetDataItem(behaviorPro.Value, out var behavior))
            {
                // The classifier behavior is only a simple shell, while owned behaviors below are
                // created in full.
                var data = CreateBehavior(behavior, true);
                if (IsNotNullNodeElement(data))
                    behavioredClassifier.setClassifierBehavior(data);
            }
            //拿到自己的行为
            if (TryGetChildDataItems(dataItem, "Behavior".ToSchemaId(SchemaOrigin.UMLPackage), out var behaviors))
            {
                // Each Behavior child is built in full and appended directly to ownedBehavior.
                foreach (var b in behaviors)
                {
                    var data = CreateBehavior(b);
                    if (IsNotNullNodeElement(data))
                        behavioredClassifier.ownedBehavior.Add(data);
                }
            }
            //拿到接口实现
            if (TryGetPropertyDataByDataSpecification(dataItem, "interfaceRealization", out var interfaceRealizationIds))
            {
                // The interfaceRealization value is split on ';'. For example, "r1;r2" gives two
                // ids, each looked up separately, and unresolvable ids are skipped.
                foreach (var ids in interfaceRealizationIds.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(ids, out var interfaceRealization))
                    {
                        // A simple realization may come back as null when it has no client or
                        // supplier, and IsNotNullNodeElement filters it out.
                        var data = CreateInterfaceRealization(interfaceRealization, true);
                        if (IsNotNullNodeElement(data))
                            behavioredClassifier.addInterfaceRealization(data);
                    }
                }
            }
        }
        #endregion

        #region 数据类型
        /// <summary>
        /// 填充子项-数据类型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForDataType(DataType type, DataItem dataItem)
        {
            //填充分类器
            FillChildItemsForClassifier(type, dataItem);
            //处理子元素
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))//拿到所有子级
            {
                // Every owned child is scanned, but only Property and Operation schemas are used,
                // so enumeration literals and other children are ignored here.
                foreach (var c in childItems)
                {
                    //子级是属性
                    if (c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        // Properties are built in full here, not as simple shells as in the
                        // Interface and Signal paths.
                        var data = CreateProperty(c, false);
                        if (IsNotNullNodeElement(data))
                            type.addOwnedAttribute(data);
                    }
                    //子级是操作
                    if (c.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.UMLPackage)))
                    {
                        var data = CreateOperation(c);
                        if (IsNotNullNodeElement(data))
                            type.addOwnedOperation(data);
                    }
                }
            }
        }
        #endregion

        #region 状态机
        /// <summary>
        /// 创建状态机
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private StateMachine CreateStateMachine(DataItem dataItem, bool isSimple = false)
        {
            // Protocol state machines are dispatched first with the same isSimple flag.
            if (dataItem.SchemaId.IsGeneralizationFrom("ProtocolStateMachine".ToSchemaId(SchemaOrigin.UMLPackage)))
                return CreateProtocolStateMachine(dataItem, isSimple);
            var result = new StateMachine();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            // The name comes from the item's Value. It is set before the isSimple branch, so
            // shells carry it too.
            result.name = dataItem.Value;
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            // There is no DecideIsFullCreatedData check here, so every non-simple call fills the
            // state machine.
            FillChildItemsForStateMachine(result, dataItem);
            return result;
        }
        #endregion

        #region 状态
        /// <summary>
        /// 创建状态
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private State CreateState(DataItem dataItem, bool isSimple = false)
        {
            // Final states are dispatched first, so a FinalState item never becomes a plain State.
            if (dataItem.SchemaId.IsGeneralizationFrom("FinalState".ToSchemaId(SchemaOrigin.UMLPackage)))
                return CreateFinalState(dataItem, isSimple);
            var result = new State();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // The name from Value is assigned only on the full path. Simple or early-returned
            // states do not get it here.
            result.name = dataItem.Value;
            FillChildItemsForState(result, dataItem);
            return result;
        }
        #endregion

        #region 伪状态
        /// <summary>
        /// 创建伪状态
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Pseudostate CreatePseudostate(DataItem dataItem, bool isSimple = false)
        {
            // Pseudostates have no subtype dispatch; every item passed in is built as a
            // Pseudostate.
            var result = new Pseudostate();
            //加入基础信息
            SetBaseAttribute(result, dataItem);
            // Set before the isSimple branch, so simple pseudostates keep the name taken from
            // Value.
            result.name = dataItem.Value;
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
                return result;
            }
            //确定是否全部创建数据
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return result;
            }
            // Vertex data is filled before kind and the state and state-machine references.
            FillChildItemsForVertex(result, dataItem);
            //拿到kind
            if (ExtendMethodService.TryGetDataProperty(dataItem, "kind", out var kindPro))
            {
                // The kind property may hold either the kind text itself or the id of another
                // item. When it resolves to an item, that item's Value is parsed instead.
                var value = kindPro.Value;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(value, out var kindD))
                    value = kindD.Value;
                // Enum.TryParse is case-sensitive here and also accepts numeric text. If parsing
                // fails, kind keeps its default value.
                if (System.Enum.TryParse(value, out PseudoStateKindType kind))
                    result.kind = kind;
            }
            //拿到状态
            if (TryGetPropertyDataByDataSpecification(dataItem, "state", out var stateId) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(stateId, out var state))
            {
                // The owning state is a simple shell. A FinalState item is routed to
                // CreateFinalState by CreateState.
                var data = CreateState(state, true);
                if (IsNotNullNodeElement(data))
                    result.setState(data);
            }
            //拿到状态机
            if (TryGetPropertyDataByDataSpecification(dataItem, "stateMachine", out var stateMachineId) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(stateMachineId, out var stateMachine))
            {
                // The owning state machine is a simple shell, and its name is still set from
                // Value.
                var data = CreateStateMachine(stateMachine, true);
                if (IsNotNullNodeElement(data))
                    result.setStateMachine(data);
            }
            // Missing kind, state or stateMachine properties leave those members unset without
            // failing.
            return result;
        }
        #endregion
    }
}
