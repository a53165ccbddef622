# Writes the metamodel data of Configer/ (uml.schema, sysml.schema, uml.cust, sysml.cust) from the
# UML classes of 055 and the tables below. Not part of the build; run by hand after a change:
#   python3 034_GARVELIOMelveRelConfigurationCac/tools/gen_metamodel.py
# Keys of the YAML are the C# property names of SchemaModelItem / CustomizationMode (an unknown key drops the file).
import os, re

HERE = os.path.dirname(os.path.abspath(__file__))
REPO = os.path.dirname(os.path.dirname(HERE))
SRC055 = os.path.join(REPO, '055_GARVELIOMelveRelUMLSyntax', 'src')
PROPCONST = os.path.join(REPO, '032_GARVELIOMelveRelCommonClass', 'src', 'PropertyConst.cs')
OUT = os.path.join(os.path.dirname(HERE), 'Configer')

# ---- fixed ids the code compares with (ids.txt) --------------------------------------------------
FIXED = {  # metaclass name -> schema id (= id of its element kind, since the code compares DataItem.SchemaId)
    'Stereotype': 'bc203a52-f47b-915c-8fbe-fd54b8c59a71',
    'Customization': '901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a',
    'Extension': '202e9c2a-f16b-4582-77d1-fa72bddf4a55',
    'Generalization': '991a286f-3462-5d5c-400c-218e7883355f',
    'Property': 'e0753fae-4346-6c63-e4ee-efc986321279',
    'MetaProperty': 'edf212ac-681a-5ac6-e5a1-eba3203a4caf',
    'PropertyGroup': '0efed43e-54f6-26d0-195a-fb0b531fd17c',
    'DerivedPropertySpecification': 'e37da3b3-fa4c-3e1a-8fe5-e55b3372e3b6',
}
FIXED_PROP = {  # (owner name, property name) -> property id
    ('Element', 'Applied Stereotype'): '681aa9f0-1d88-485e-a7d8-2b6d52e82519',
    ('NamedElement', 'name'): '230275e5-7f36-2ebe-20a2-10747643f786',
    ('Stereotype', 'icon'): '7059a931-9574-ae45-d152-b7ea84a424a8',
    ('Pseudostate', 'kind'): 'acbfe9c9-7f0d-4ec9-c306-4e58a7c52ceb',
}

# Controls other than the plain ones: the name and qualified name are the element's own, the owner is worked out.
CONTROL = {
    ('NamedElement', 'name'): ", Specification: SelfName",
    ('NamedElement', 'qualifiedName'): ", IsReadOnly: true, Specification: SelfQualifiedName",
    ('Element', 'owner'): ", IsReadOnly: true, Specification: FindOwner, SpecPurpose: 2",
    # the 构造型 popups (tree, shape, line) offer the stereotypes applicable to the element (035 FindStereotype)
    ('Element', 'Applied Stereotype'): f", DataSourceType: {FIXED['Stereotype']!r}, Specification: FindStereotype",
    # a behavior's and an operation's parameters are the Parameters it owns (the validation rules, the XMI export read them)
    ('Behavior', 'ownedParameter'): ", Specification: FindChildren, SpecPurpose: 2",
    ('BehavioralFeature', 'ownedParameter'): ", Specification: FindChildren, SpecPurpose: 2",
}
# A relation keeps its ends as its SourceId/TargetId (036): these rows are worked out from them, the picker lists the
# DataSourceType's elements, and a pick moves the line's end (048 ChangeLineSource/ChangeLineTarget).
for (owner, src, tgt) in [('DirectedRelationship', 'source', 'target'), ('Dependency', 'client', 'supplier'),
                          ('Generalization', 'specific', 'general'), ('Include', 'includingCase', 'addition'),
                          ('Extend', 'extension', 'extendedCase'), ('InformationFlow', 'informationSource', 'informationTarget'),
                          ('ActivityEdge', 'source', 'target'), ('Transition', 'source', 'target')]:
    CONTROL[(owner, src)] = ", Specification: FindRelationSource, SpecPurpose: 2"
    CONTROL[(owner, tgt)] = ", Specification: FindRelationTarget, SpecPurpose: 2"
# Editors other than the plain ones: a constraint's specification and a default value are typed as text (048 SpecificationEditor);
# an instance's classifier is picked from the tree (048 MultiElementSelectEditor).
EDITOR = {('Constraint', 'specification'): 'DragdropSpeicificationEdit', ('Property', 'defaultValue'): 'DragdropSpeicificationEdit',
          ('Parameter', 'defaultValue'): 'DragdropSpeicificationEdit', ('InstanceSpecification', 'classifier'): 'TreestyleMultiSelectEdit'}
# 055 fields of Element that the code reads under other names (Sync Element, Active Hyperlink, Applied Stereotype).
DROP_055 = {('Element', 'SyncElement'), ('Element', 'TaggedValue'), ('Element', 'AppliedStereotype'), ('Element', 'ActiveHyperlink')}
# 055 fields named otherwise than the property the code reads (event is a C# keyword in 055)
RENAME_055 = {('Trigger', 'eventModel'): 'event'}

# Chinese display names (NameAs) of the properties most kinds show; Name stays the name the code looks up.
NAME_AS = {
    'name': '名称', 'owner': '所有者', 'visibility': '可见性', 'qualifiedName': '限定名', 'Documention': '文档', 'To Do': '待办',
    'Active Hyperlink': '超链接', 'Image': '图片', 'Author': '作者', 'Creation date': '创建日期',
    'Modification date': '修改日期', 'Last modified by': '最后修改人', 'Sync Element': '同步元素',
    'Applied Stereotype': '应用的构造型', 'type': '类型', 'multiplicity': '多重性', 'aggregation': '聚合类型',
    'isAbstract': '是否抽象', 'isLeaf': '是否叶', 'isStatic': '是否静态', 'isReadOnly': '是否只读', 'isDerived': '是否派生',
    'isComposite': '是否组合', 'isOrdered': '是否有序', 'isUnique': '是否唯一', 'isActive': '是否主动',
    'isEncapsulated': '是否封装', 'defaultValue': '默认值', 'direction': '方向', 'body': '正文', 'text': '文本',
    'id': '编号', 'reqID': '需求编号', 'language': '语言', 'isBehavior': '是否行为', 'isConjugated': '是否共轭',
    'isService': '是否服务', 'kind': '种类', 'guard': '守卫', 'effect': '效果', 'source': '源', 'target': '目标',
    'trigger': '触发器', 'event': '事件', 'entry': '进入', 'exit': '退出', 'doActivity': '执行活动',
    'behavior': '行为', 'operation': '操作', 'signal': '信号', 'represents': '代表', 'messageSort': '消息类型',
    'messageKind': '消息种类', 'classifier': '分类器', 'specification': '规范', 'value': '值', 'annotatedElement': '注释元素',
    'ownedComment': '注释', 'isReentrant': '是否可重入', 'isSingleExecution': '是否单次执行',
    'lowerBound': '下限', 'upperBound': '上限', 'ordering': '排序', 'isControlType': '是否控制类型',
    'upperValue': '上限值', 'lowerValue': '下限值', 'classifierBehavior': '分类器行为', 'submachine': '子状态机',
    'interaction': '交互', 'coveredBy': '覆盖', 'selector': '选择器', 'interactionOperator': '交互算子',
    'extendedCase': '扩展用例', 'addition': '包含用例', 'condition': '条件', 'risk': '风险', 'VerifyMethod': '验证方法',
}

# ---- SysML diagram kinds (SysMLDiagramingConst) ------------------------------------------------
D = dict(BDD='8ae70f22-58f5-41b8-baa8-f21e09c39781', IBD='59bad1d0-8b27-4b15-bd9e-2104e6183179',
         ACT='f63310fe-6e01-4095-8e30-d8af644ba312', SEQ='dd088e22-e419-49b2-876d-3cee0eb4a2e3',
         STM='d42ba338-6d4d-47e3-a2ae-5bd41e039d86', UC='50251E36-F033-C747-3ACD-7D1472933562',
         REQ='dbda92be-f397-4832-938c-a076cfa242f9', PKG='75AE4EF6-3131-623E-02E3-79A5CC40DBDA',
         PAR='902239dc-8290-48fd-a426-1fb56abf8876', REQTABLE='fbdd02bf-f672-4592-a8a5-d96039b04a29',
         INSTTABLE='08d914e5-1bd4-4fe7-8849-bbdd91c6b700', DEPMATRIX='4770ebcd-12a9-47b0-9ad2-edd9ae693d2d',
         ALLOCMATRIX='45fc7273-8b25-4d91-974c-682a3135d7f0', RELMAP='7d4f08ae-7d6f-4698-bb22-5e25139e241b',
         ACTMAP='b3a1488d-297b-4994-84e9-2b717709a136', STRUCTMAP='c9bca98c-af13-437c-bebb-c83cecc3047c',
         INSTMAP='502aa804-b1ec-4808-b55a-32c8fd3e1156',
         SCD='779b26a0-b399-4a12-b147-cf56ed74bec9', UID='1daba5e8-e793-4de3-853c-5bcdd199e7dd',  # OtherDiagramingConst: 仿真配置图, 图形面板图
         GANTT='1f0c8e52-3b7a-4c55-9d0e-6a2f4b8c7d31')  # Data/Defaults/Diagrams/gantt.cgf (no constant names it)
ALL_DIAGRAMS = list(D.values())

# ---- UML metaclasses not in 055, and extra generalizations (055 has single inheritance) -------------
EXTRA_UML = {  # name -> (base, abstract, properties [(name, kind, default)])
    'Customization': ('Class', False, [('CustomizationTarget', 'str', None), ('SuggestedOwnedTypes', 'str', None),
                      ('PossibleOwners', 'str', None), ('SuggestedOwnedDiagrams', 'str', None), ('HiddenOwnedTypes', 'str', None),
                      ('HiddenOwnedDiagrams', 'str', None), ('AllowedRelationships', 'str', None), ('DisallowedRelationships', 'str', None),
                      ('TypesForSource', 'str', None), ('TypesForTarget', 'str', None), ('QuickCreateByDrag', 'str', None),
                      ('Category', 'str', None), ('Caption', 'str', None), ('BindingElementType', 'str', None), ('HideMetatype', 'bool', None)]),
    'MetaProperty': ('Property', False, [('originProperty', 'str', None)]),
    'PropertyGroup': ('NamedElement', False, [('properties', 'str', None)]),
    'DerivedPropertySpecification': ('Property', False, [('expression', 'text', None)]),
    'TaggedValue': ('Element', True, [('tagDefinition', 'ref:Property', None)]),
    'IntegerTaggedValue': ('TaggedValue', False, [('value', 'int', None)]),
    'AttachedFile': ('NamedElement', False, [('file', 'str', None), ('body', 'text', None), ('size', 'str', None),  # 036 AttachedFileCreation
                     ('attachedAt', 'str', None), ('author', 'str', None), ('modifiedAt', 'str', None)]),
    'ElementGroup': ('NamedElement', False, [('member', 'list:Element', None)]),
    'Legend': ('NamedElement', False, []),
    'LegendItem': ('NamedElement', False, [('adornment', 'str', None)]),
    'Text': ('Element', False, [('text', 'text', None)]),
    'ValueItem': ('NamedElement', False, [('value', 'str', None)]),
    'RuntimeValue': ('ValueSpecification', False, [('value', 'str', None)]),
    'System': ('Class', False, []),
    'Term': ('NamedElement', False, [('description', 'text', None)]),
    'Measurement': ('Property', False, []),
    'MeasurementSet': ('Class', False, []),
    'MeasurableElement': ('NamedElement', True, []),
    'MetricSuite': ('Package', False, []),
    'MetricDefinition': ('Class', False, []),
    'MetricInstance': ('InstanceSpecification', False, []),
    'ParameterDefinition': ('Property', False, []),
    'ValidationBasedMetricDefinition': ('Class', False, []),
    'objectiveFunction': ('Constraint', False, []),
    'problem': ('Comment', False, []),
    'rationale': ('Comment', False, []),
    'TimeLine': ('NamedElement', False, []),
    'Direct Association': ('Association', False, []), 'Direct Composition': ('Association', False, []),
    'Direct Aggregation': ('Association', False, []),
    'UI': ('Class', False, []),
    'SimulationConfig': ('Class', False, [('executionTarget', 'ref:Element', None), ('startTime', 'real', None),
                         ('endTime', 'real', None), ('stepSize', 'real', None), ('autoStart', 'bool', 'false'),
                         ('silent', 'bool', 'false'), ('numberOfRuns', 'int', '1'), ('timeUnit', 'str', None),
                         ('clockRatio', 'real', None), ('UI', 'ref:Class', None)]),
    'Histogram': ('Property', False, []), 'TimelineChart': ('Property', False, []),
    'TimeSeriesChart': ('Property', False, [('yLabel', 'str', None), ('plotStyle', 'str', None)]),
    'StatusIndicators': ('Property', False, []),
}
UI_CONTROLS = ['Inactive', 'Vertical', 'ActiveImage', 'Button', 'CheckBox', 'ComboBox', 'Frame', 'GroupBox', 'ImageSwitcher', 'Label', 'Panel',
               'ProgressBar', 'RadioButton', 'ScrollPanel', 'Slider', 'TextArea', 'TextField']
for w in UI_CONTROLS:
    EXTRA_UML[w] = ('Class', False, [])
# the element a control is bound to (023 SimulationUIViewModel): a button's signal, the value property of the others;
# the controls, the UI and the simulation configuration are metaclasses (Origin 0), whose properties the property panel lists
EXTRA_UML['Button'] = ('Class', False, [('element', 'ref:Signal', None)])
for w in ['CheckBox', 'ComboBox', 'Label', 'ProgressBar', 'Slider', 'TextArea', 'TextField']:
    EXTRA_UML[w] = ('Class', False, [('element', 'ref:Property', None)])
EXTRA_UML['ComboBox'][2].append(('items', 'text', None))  # the list's items, one a line (048 HToNStartPorpertyTrigger)
EXTRA_GEN = [('Class', 'EncapsulatedClassifier'), ('Property', 'ConnectableElement'), ('StructuralFeature', 'TypedElement'),
             ('StructuralFeature', 'MultiplicityElement'), ('Parameter', 'MultiplicityElement'), ('Pin', 'MultiplicityElement'),
             ('Operation', 'BehavioralFeature'), ('Interaction', 'InteractionFragment'), ('State', 'Namespace'),
             ('Region', 'Namespace'), ('Package', 'TemplateableElement'), ('Classifier', 'Namespace'),
             ('ObjectNode', 'TypedElement'), ('ActivityGroup', 'Element'), ('ExtensionPoint', 'NamedElement'),
             ('Association', 'Relationship'), ('Dependency', 'DirectedRelationship'), ('InformationFlow', 'DirectedRelationship'),
             ('RedefinableTemplateSignature', 'TemplateSignature'), ('Node', 'DeploymentTarget')]
# extra properties the code reads by name (names.txt), on the metaclass that holds them
EXTRA_PROPS = {
    'Element': [('Applied Stereotype', 'str', None), ('Documention', 'text', None), ('To Do', 'text', None),
                ('Active Hyperlink', 'str', None), ('Image', 'str', None), ('Author', 'str', None),
                ('Creation date', 'str', None), ('Modification date', 'str', None), ('Last modified by', 'str', None),
                ('Sync Element', 'ref:Element', None)],
    'MultiplicityElement': [('multiplicity', 'str', '1')],
    'Stereotype': [('icon', 'str', None)],
    'Pseudostate': [('kind', 'str', 'initial')],  # UML: kind = initial unless set; 055 leaves it unset
    'CombinedFragment': [('interactionOperator', 'str', 'alt')],  # the fragment's shape draws alt unless set; 055 leaves it unset
}
# ReqIF stereotypes (Origin 7, ids reqif.<Name>), applied with no element kind of their own: name -> (extended metaclass, properties).
# 文件 > 导出 > 规范 exports the packages given «Specification» ("Specification".ToStereotypeId(SchemaOrigin.ReqIF)).
REQIF = {
    'Specification': ('Package', []),
}
# SysML stereotypes: name -> (base (uml metaclass name or 'sysml:<Name>'), caption, category, properties)
SYSML = {
    'Block': ('Class', '模块', '结构', [('isEncapsulated', 'bool', 'false')]),
    'InterfaceBlock': ('sysml:Block', '接口模块', '结构', []),
    '~InterfaceBlock': ('sysml:InterfaceBlock', '共轭接口模块', None, []),
    'ConstraintBlock': ('sysml:Block', '约束模块', '结构', []),
    'ValueType': ('DataType', '值类型', '结构', [('quantityKind', 'ref:InstanceSpecification', None), ('unit', 'ref:InstanceSpecification', None)]),
    'QuantityKind': ('InstanceSpecification', '量纲', '结构', [('symbol', 'str', None), ('definitionURI', 'str', None)]),
    'Unit': ('InstanceSpecification', '单位', '结构', [('symbol', 'str', None), ('quantityKind', 'ref:InstanceSpecification', None)]),
    'FlowSpecification': ('Interface', '流规范', None, []),
    'System': ('Class', '系统', None, []),
    'Subsystem': ('sysml:Block', '子系统', None, []),
    'System context': ('sysml:Block', '系统上下文', None, []),
    'External': ('sysml:Block', '外部', None, []),
    'Domain': ('sysml:Block', '领域', None, []),
    'PartProperty': ('Property', '部件属性', '结构', []),
    'ReferenceProperty': ('Property', '引用属性', '结构', []),
    'ValueProperty': ('Property', '值属性', '结构', []),
    'SharedProperty': ('Property', '共享属性', None, []),
    'ConstraintProperty': ('Property', '约束属性', '结构', []),
    'ConstraintParameter': ('Property', '约束参数', '结构', []),
    'FlowProperty': ('Property', '流属性', '结构', [('direction', 'str', 'inout')]),
    'ParticipantProperty': ('Property', '参与者属性', None, [('end', 'ref:Property', None)]),
    'ConnectorProperty': ('Property', '连接器属性', None, [('connector', 'ref:Connector', None)]),
    'DistributedProperty': ('Property', '分布属性', None, []),
    'ClassifierBehaviorProperty': ('Property', '分类器行为属性', None, []),
    'BoundReference': ('Property', '绑定引用', None, [('bindingPath', 'list:Property', None), ('boundEnd', 'ref:ConnectorEnd', None)]),
    'PropertySpecificType': ('Classifier', '属性特定类型', None, []),
    'ProxyPort': ('Port', '代理端口', '结构', []),
    'FullPort': ('Port', '完整端口', '结构', []),
    'FlowPort': ('Port', '流端口', None, [('direction', 'str', 'inout'), ('isAtomic', 'bool', 'false')]),
    'DirectedFeature': ('Feature', '有向特征', None, [('featureDirection', 'str', 'provided')]),
    'ItemFlow': ('InformationFlow', '项流', None, [('itemProperty', 'ref:Property', None)]),
    'BindingConnector': ('Connector', '绑定连接器', None, []),
    'NestedConnectorEnd': ('ConnectorEnd', '嵌套连接器端', None, [('propertyPath', 'list:Property', None)]),
    'Allocate': ('Abstraction', '分配', None, []),
    'AllocateActivityPartition': ('ActivityPartition', '分配泳道', '活动', []),
    'AbstractRequirement': ('Class', '抽象需求', None, [('id', 'str', None), ('text', 'text', None), ('reqID', 'str', None),
                            ('derived', 'list:Class', None), ('derivedFrom', 'list:Class', None), ('satisfiedBy', 'list:NamedElement', None),
                            ('refinedBy', 'list:NamedElement', None), ('tracedTo', 'list:NamedElement', None), ('verifiedBy', 'list:NamedElement', None),
                            ('master', 'ref:Class', None)]),
    'Requirement': ('sysml:AbstractRequirement', '需求', '需求', []),
    'businessRequirement': ('sysml:Requirement', '业务需求', '需求', []),
    'designConstraint': ('sysml:Requirement', '设计约束', '需求', []),
    'extendedRequirement': ('sysml:Requirement', '扩展需求', '需求', [('source', 'str', None), ('risk', 'str', None), ('VerifyMethod', 'str', None)]),
    'functionalRequirement': ('sysml:Requirement', '功能需求', '需求', []),
    'interfaceRequirement': ('sysml:Requirement', '接口需求', '需求', []),
    'performanceRequirement': ('sysml:Requirement', '性能需求', '需求', []),
    'physicalRequirement': ('sysml:Requirement', '物理需求', '需求', []),
    'usabilityRequirement': ('sysml:Requirement', '可用性需求', '需求', []),
    'TestCase': ('Behavior', '测试用例', '需求', []),
    'Satisfy': ('Abstraction', '满足', None, []),
    'Verify': ('Abstraction', '验证', None, []),
    'Refine': ('Abstraction', '细化', None, []),
    'Trace': ('Abstraction', '追溯', None, []),
    'Copy': ('Abstraction', '复制', None, []),
    'DeriveReqt': ('Abstraction', '派生需求', None, []),
    'Derive': ('Abstraction', '派生', None, []),
    'Conform': ('Generalization', '符合', None, []),
    'Expose': ('Dependency', '公开', None, []),
    'View': ('Class', '视图', '通用', [('stakeholder', 'list:Class', None), ('viewpoint', 'ref:Class', None)]),
    'Viewpoint': ('Class', '视点', '通用', [('stakeholder', 'list:Class', None), ('concernList', 'list:Comment', None), ('purpose', 'text', None),
                  ('language', 'str', None), ('presentation', 'str', None), ('method', 'list:Behavior', None)]),
    'Stakeholder': ('Classifier', '利益相关者', None, [('concernList', 'list:Comment', None)]),
    'Concern': ('Comment', '关注点', None, []),
    'ElementGroup': ('Comment', '元素组', None, [('criterion', 'str', None), ('size', 'int', None)]),
    'Continuous': ('ActivityEdge', '连续', None, []),
    'Discrete': ('ActivityEdge', '离散', None, []),
    'Rate': ('ActivityEdge', '速率', None, [('rate', 'str', None)]),
    'Probability': ('ActivityEdge', '概率', None, [('probability', 'str', None)]),
    'ControlOperator': ('Behavior', '控制算子', None, []),
    'NoBuffer': ('ObjectNode', '无缓冲', None, []),
    'Overwrite': ('ObjectNode', '覆盖', None, []),
    'Optional': ('Parameter', '可选', None, []),
    'streaming': ('ActivityParameterNode', '流式', None, []),
    'nonStreaming': ('ActivityParameterNode', '非流式', None, []),
    'TriggerOnNestedPort': ('Trigger', '嵌套端口触发器', None, [('onNestedPort', 'list:Port', None)]),
    'InvocationOnNestedPortAction': ('InvocationAction', '嵌套端口调用', None, [('onNestedPort', 'list:Port', None)]),
    'ORMRequirementDocument': ('Package', '需求文档', None, [('DocumentID', 'str', None), ('DocumentVersion', 'str', None)]),
    'ORMRequirement': ('DirectedRelationship', 'ORM需求', None, [('reqID', 'str', None)]),
    'ReqIf.Identifiable': ('Element', 'ReqIF标识', None, [('ReqIf.identifier', 'str', None), ('ReqIf.longName', 'str', None)]),
    'HierarchyElement': ('Element', '层级元素', None, []),
    'Specification': ('Comment', '规范', None, []),
    'ObjectProperties': ('Element', '对象属性', None, []),
    'Normal': ('Property', '正态分布', None, [('mean', 'real', None), ('standardDeviation', 'real', None)]),
    'Uniform': ('Property', '均匀分布', None, [('min', 'real', None), ('max', 'real', None)]),
    'PhSConstant': ('Property', '物理常量', None, []),
    'PhSVariable': ('Property', '物理变量', None, [('isContinuous', 'bool', 'true'), ('isConserved', 'bool', 'false')]),
    'fmu': ('Class', 'FMU', None, [('modelName', 'str', None), ('file', 'str', None)]),
    'Modelica': ('Class', 'Modelica', None, [('modelName', 'str', None)]),
    'ModelicaBlock': ('sysml:Block', 'Modelica模块', None, []),
    'ModelicaParameter': ('Property', 'Modelica参数', None, []),
    'ModelicaPort': ('Port', 'Modelica端口', None, []),
    'SimulinkBlock': ('sysml:Block', 'Simulink模块', None, [('modelName', 'str', None)]),
    'SimulinkParameter': ('Property', 'Simulink参数', None, []),
    'SimulinkPort': ('Port', 'Simulink端口', None, []),
    'SyswareIDE': ('Class', 'IDE', None, []),
    'NumberOwner': ('Element', '编号', None, [('customNumberingData', 'str', None)]),
    'Pattern': ('Class', '模式', None, []),
    'InvisibleStereotype': ('Element', '隐藏构造型', None, []),
    'NestedUIConfig': ('Class', '嵌套界面配置', None, []),
    'ExecutionEvent': ('Event', '执行事件', None, []),
    'OperationCall': ('CallOperationAction', '操作调用', None, []),
    'BehaviorCall': ('CallBehaviorAction', '行为调用', None, []),
    'SignalInstance': ('InstanceSpecification', '信号实例', None, []),
}

# ---- element kinds: caption, menu group, and where they may be created -----------------------------
PKG_OWNERS = ['Package']           # Model and Profile inherit the Package list by generalization
CLASSIFIER_OWNERS = ['Class', 'DataType', 'Interface', 'Signal', 'Actor', 'UseCase', 'Component', 'Node']
KINDS = {  # name -> (caption, category, possible owners)
    # 通用
    'Package': ('包', '通用', PKG_OWNERS), 'Model': ('模型', '通用', PKG_OWNERS), 'Profile': ('配置文件', '通用', PKG_OWNERS),
    'Comment': ('注释', '通用', None), 'Constraint': ('约束', '通用', PKG_OWNERS + CLASSIFIER_OWNERS + ['Operation', 'Behavior']),
    'Stereotype': ('构造型', '通用', ['Profile']), 'Customization': ('定制', '通用', ['Profile']),
    'AttachedFile': ('附属文件', '通用', None), 'Image': ('图片', '通用', None), 'Text': ('文本', '通用', None),
    'InstanceSpecification': ('实例', '通用', PKG_OWNERS), 'Slot': ('槽', '通用', ['InstanceSpecification']),
    'Legend': ('图例', '通用', PKG_OWNERS), 'LegendItem': ('图例项', '通用', ['Legend']),
    'ElementGroup': ('元素组', '通用', None), 'Term': ('术语', '通用', None), 'problem': ('问题', '通用', None), 'rationale': ('理由', '通用', None),
    # 结构
    'Class': ('类', '结构', PKG_OWNERS), 'Interface': ('接口', '结构', PKG_OWNERS), 'DataType': ('数据类型', '结构', PKG_OWNERS),
    'Enumeration': ('枚举', '结构', PKG_OWNERS), 'EnumerationLiteral': ('枚举文字', '结构', ['Enumeration']),
    'PrimitiveType': ('基本类型', '结构', PKG_OWNERS), 'Signal': ('信号', '结构', PKG_OWNERS),
    'Component': ('组件', '结构', PKG_OWNERS), 'Node': ('节点', '结构', PKG_OWNERS), 'Device': ('设备', '结构', PKG_OWNERS),
    'ExecutionEnvironment': ('执行环境', '结构', PKG_OWNERS), 'Artifact': ('制品', '结构', PKG_OWNERS),
    'Collaboration': ('协作', '结构', PKG_OWNERS), 'InformationItem': ('信息项', '结构', PKG_OWNERS),
    'Property': ('属性', '结构', CLASSIFIER_OWNERS + ['Association', 'Collaboration']), 'Port': ('端口', '结构', ['Class', 'Interface']),
    'Operation': ('操作', '结构', ['Class', 'Interface', 'DataType']), 'Reception': ('接收', '结构', ['Class', 'Interface']),
    'Parameter': ('参数', '结构', ['Operation', 'Behavior', 'Reception']), 'Connector': ('连接器', '结构', None),
    'CollaborationUse': ('协作使用', '结构', ['Class']),
    'OpaqueExpression': ('不透明表达式', '结构', None), 'LiteralString': ('字符串值', '结构', None), 'LiteralInteger': ('整数值', '结构', None),
    'LiteralReal': ('实数值', '结构', None), 'LiteralBoolean': ('布尔值', '结构', None), 'LiteralNull': ('空值', '结构', None),
    'LiteralUnlimitedNatural': ('无限自然数', '结构', None), 'InstanceValue': ('实例值', '结构', None), 'ElementValue': ('元素值', '结构', None),
    'Expression': ('表达式', '结构', None), 'StringExpression': ('字符串表达式', '结构', None), 'TimeExpression': ('时间表达式', '结构', None),
    'Duration': ('持续时间', '结构', None), 'Interval': ('区间', '结构', None), 'TimeInterval': ('时间区间', '结构', None),
    'DurationInterval': ('持续时间区间', '结构', None), 'RuntimeValue': ('运行值', '结构', None), 'ValueItem': ('值项', '结构', None),
    'TemplateSignature': ('模板签名', '结构', None), 'RedefinableTemplateSignature': ('可重定义模板签名', '结构', None),
    'ClassifierTemplateParameter': ('分类器模板参数', '结构', None), 'OperationTemplateParameter': ('操作模板参数', '结构', None),
    'ConnectableElementTemplateParameter': ('可连接元素模板参数', '结构', None), 'TemplateParameter': ('模板参数', '结构', None),
    'DeploymentSpecification': ('部署规范', '结构', PKG_OWNERS), 'ConnectorEnd': ('连接器端', '结构', None),
    'QualifierValue': ('限定值', '结构', None), 'ExtensionEnd': ('扩展端', '结构', None),
    'System': ('系统', '结构', None),
    # 活动
    'Activity': ('活动', '活动', PKG_OWNERS + ['Class']), 'OpaqueBehavior': ('不透明行为', '活动', PKG_OWNERS + ['Class']),
    'FunctionBehavior': ('函数行为', '活动', PKG_OWNERS + ['Class']),
    'CallBehaviorAction': ('调用行为动作', '活动', ['Activity']), 'CallOperationAction': ('调用操作动作', '活动', ['Activity']),
    'OpaqueAction': ('不透明动作', '活动', ['Activity']), 'SendSignalAction': ('发送信号动作', '活动', ['Activity']),
    'AcceptEventAction': ('接受事件动作', '活动', ['Activity']), 'AcceptCallAction': ('接受调用动作', '活动', ['Activity']),
    'BroadcastSignalAction': ('广播信号动作', '活动', ['Activity']), 'SendObjectAction': ('发送对象动作', '活动', ['Activity']),
    'CreateObjectAction': ('创建对象动作', '活动', ['Activity']), 'DestroyObjectAction': ('销毁对象动作', '活动', ['Activity']),
    'ReadSelfAction': ('读自身动作', '活动', ['Activity']), 'ReadStructuralFeatureAction': ('读结构特征动作', '活动', ['Activity']),
    'AddStructuralFeatureValueAction': ('添加结构特征值动作', '活动', ['Activity']),
    'RemoveStructuralFeatureValueAction': ('移除结构特征值动作', '活动', ['Activity']),
    'ClearStructuralFeatureAction': ('清除结构特征动作', '活动', ['Activity']), 'ReadVariableAction': ('读变量动作', '活动', ['Activity']),
    'AddVariableValueAction': ('添加变量值动作', '活动', ['Activity']), 'RemoveVariableValueAction': ('移除变量值动作', '活动', ['Activity']),
    'ClearVariableAction': ('清除变量动作', '活动', ['Activity']), 'ValueSpecificationAction': ('值规范动作', '活动', ['Activity']),
    'StartClassifierBehaviorAction': ('启动分类器行为动作', '活动', ['Activity']),
    'StartObjectBehaviorAction': ('启动对象行为动作', '活动', ['Activity']), 'TestIdentityAction': ('测试同一性动作', '活动', ['Activity']),
    'RaiseExceptionAction': ('抛出异常动作', '活动', ['Activity']), 'ReplyAction': ('回复动作', '活动', ['Activity']),
    'ReduceAction': ('归约动作', '活动', ['Activity']), 'ReadExtentAction': ('读范围动作', '活动', ['Activity']),
    'ReadIsClassifiedObjectAction': ('读分类对象动作', '活动', ['Activity']), 'ReclassifyObjectAction': ('重分类对象动作', '活动', ['Activity']),
    'ReadLinkAction': ('读链接动作', '活动', ['Activity']), 'CreateLinkAction': ('创建链接动作', '活动', ['Activity']),
    'CreateLinkObjectAction': ('创建链接对象动作', '活动', ['Activity']), 'DestroyLinkAction': ('销毁链接动作', '活动', ['Activity']),
    'ClearAssociationAction': ('清除关联动作', '活动', ['Activity']), 'ReadLinkObjectEndAction': ('读链接对象端动作', '活动', ['Activity']),
    'ReadLinkObjectEndQualifierAction': ('读链接对象端限定符动作', '活动', ['Activity']),
    'StructuredActivityNode': ('结构化活动节点', '活动', ['Activity']), 'ConditionalNode': ('条件节点', '活动', ['Activity']),
    'LoopNode': ('循环节点', '活动', ['Activity']), 'SequenceNode': ('顺序节点', '活动', ['Activity']),
    'ExpansionRegion': ('扩展区域', '活动', ['Activity']), 'ExpansionNode': ('扩展节点', '活动', ['ExpansionRegion']),
    'InputPin': ('输入引脚', '活动', ['Action']), 'OutputPin': ('输出引脚', '活动', ['Action']), 'ValuePin': ('值引脚', '活动', ['Action']),
    'ActionInputPin': ('动作输入引脚', '活动', ['Action']),
    'ActivityParameterNode': ('活动参数节点', '活动', ['Activity']), 'CentralBufferNode': ('中心缓冲节点', '活动', ['Activity']),
    'DataStoreNode': ('数据存储节点', '活动', ['Activity']),
    'InitialNode': ('初始节点', '活动', ['Activity']), 'ActivityFinalNode': ('活动终止节点', '活动', ['Activity']),
    'FlowFinalNode': ('流终止节点', '活动', ['Activity']), 'DecisionNode': ('决策节点', '活动', ['Activity']),
    'MergeNode': ('合并节点', '活动', ['Activity']), 'ForkNode': ('分叉节点', '活动', ['Activity']), 'JoinNode': ('汇合节点', '活动', ['Activity']),
    'ControlFlow': ('控制流', '活动', ['Activity']), 'ObjectFlow': ('对象流', '活动', ['Activity']),
    'ActivityPartition': ('活动分区', '活动', ['Activity', 'ActivityPartition']),
    'InterruptibleActivityRegion': ('可中断区域', '活动', ['Activity']), 'ExceptionHandler': ('异常处理器', '活动', None),
    'ParameterSet': ('参数集', '活动', ['Behavior', 'Operation']), 'Variable': ('变量', '活动', ['Activity', 'StructuredActivityNode']),
    'Clause': ('子句', '活动', None), 'LinkEndData': ('链接端数据', '活动', None), 'LinkEndCreationData': ('链接端创建数据', '活动', None),
    'LinkEndDestructionData': ('链接端销毁数据', '活动', None), 'UnmarshallAction': ('解组动作', '活动', ['Activity']),
    # 状态机
    'StateMachine': ('状态机', '状态机', PKG_OWNERS + ['Class']), 'ProtocolStateMachine': ('协议状态机', '状态机', PKG_OWNERS + ['Class']),
    'Region': ('区域', '状态机', ['StateMachine', 'State']), 'State': ('状态', '状态机', ['Region']),
    'FinalState': ('终止状态', '状态机', ['Region']), 'Pseudostate': ('伪状态', '状态机', ['Region']),
    'ConnectionPointReference': ('连接点引用', '状态机', ['State']), 'Transition': ('转换', '状态机', ['Region']),
    'ProtocolTransition': ('协议转换', '状态机', ['Region']), 'Trigger': ('触发器', '状态机', ['Transition', 'AcceptEventAction']),
    'SignalEvent': ('信号事件', '状态机', PKG_OWNERS), 'CallEvent': ('调用事件', '状态机', PKG_OWNERS),
    'TimeEvent': ('时间事件', '状态机', PKG_OWNERS), 'ChangeEvent': ('变化事件', '状态机', PKG_OWNERS),
    'AnyReceiveEvent': ('任意接收事件', '状态机', PKG_OWNERS),
    # 交互
    'Interaction': ('交互', '交互', PKG_OWNERS + ['Class', 'UseCase']), 'Lifeline': ('生命线', '交互', ['Interaction']),
    'Message': ('消息', '交互', ['Interaction']), 'CombinedFragment': ('组合片段', '交互', ['Interaction', 'InteractionOperand']),
    'InteractionOperand': ('交互操作数', '交互', ['CombinedFragment']), 'InteractionUse': ('交互使用', '交互', ['Interaction']),
    'PartDecomposition': ('部件分解', '交互', None), 'StateInvariant': ('状态不变式', '交互', ['Interaction']),
    'Continuation': ('延续', '交互', None), 'ConsiderIgnoreFragment': ('考虑忽略片段', '交互', None),
    'Gate': ('门', '交互', ['Interaction']), 'GeneralOrdering': ('一般顺序', '交互', None),
    'MessageOccurrenceSpecification': ('消息发生规范', '交互', None), 'DestructionOccurrenceSpecification': ('销毁发生规范', '交互', None),
    'OccurrenceSpecification': ('发生规范', '交互', None), 'ExecutionOccurrenceSpecification': ('执行发生规范', '交互', None),
    'ActionExecutionSpecification': ('动作执行规范', '交互', None), 'BehaviorExecutionSpecification': ('行为执行规范', '交互', None),
    'InteractionConstraint': ('交互约束', '交互', None), 'DurationConstraint': ('持续时间约束', '交互', ['Interaction']),
    'TimeConstraint': ('时间约束', '交互', ['Interaction']), 'IntervalConstraint': ('区间约束', '交互', None),
    'DurationObservation': ('持续时间观察', '交互', ['Interaction']), 'TimeObservation': ('时间观察', '交互', ['Interaction']),
    'Observation': ('观察', '交互', None),
    # 用例
    'UseCase': ('用例', '用例', PKG_OWNERS + ['Class']), 'Actor': ('参与者', '用例', PKG_OWNERS),
    'ExtensionPoint': ('扩展点', '用例', ['UseCase']),
    # 关系 (made on diagrams, listed in no create menu)
    'Association': ('关联', '关系', None), 'AssociationClass': ('关联类', '关系', None), 'CommunicationPath': ('通信路径', '关系', None),
    'Generalization': ('泛化', '关系', None), 'GeneralizationSet': ('泛化集', '关系', None), 'Dependency': ('依赖', '关系', None),
    'Abstraction': ('抽象', '关系', None), 'Realization': ('实现', '关系', None), 'InterfaceRealization': ('接口实现', '关系', None),
    'ComponentRealization': ('组件实现', '关系', None), 'Substitution': ('替换', '关系', None), 'Usage': ('使用', '关系', None),
    'Deployment': ('部署', '关系', None), 'Manifestation': ('体现', '关系', None), 'InformationFlow': ('信息流', '关系', None),
    'Extension': ('扩展', '关系', None), 'Include': ('包含', '关系', None), 'Extend': ('扩展关系', '关系', None),
    'PackageImport': ('包导入', '关系', None), 'ElementImport': ('元素导入', '关系', None), 'PackageMerge': ('包合并', '关系', None),
    'ProfileApplication': ('配置文件应用', '关系', None), 'TemplateBinding': ('模板绑定', '关系', None),
    'TemplateParameterSubstitution': ('模板参数替换', '关系', None), 'ProtocolConformance': ('协议一致', '关系', None),
    # 配置
    'MetaProperty': ('元属性', '配置', ['Customization']), 'PropertyGroup': ('属性组', '配置', ['Customization']),
    'DerivedPropertySpecification': ('派生属性', '配置', ['Customization']),
    'StringTaggedValue': ('字符串标记值', '配置', None), 'BooleanTaggedValue': ('布尔标记值', '配置', None),
    'RealTaggedValue': ('实数标记值', '配置', None), 'IntegerTaggedValue': ('整数标记值', '配置', None),
    'ElementTaggedValue': ('元素标记值', '配置', None),
    'SimulationConfig': ('仿真配置', '仿真', PKG_OWNERS), 'UI': ('界面', '仿真', PKG_OWNERS),
    'Histogram': ('直方图', '仿真', None), 'TimelineChart': ('时间线图表', '仿真', None), 'TimeSeriesChart': ('时间序列图表', '仿真', None),
    'StatusIndicators': ('状态指示器', '仿真', None), 'MetricSuite': ('度量套件', '通用', PKG_OWNERS),
    'MetricDefinition': ('度量定义', '通用', None), 'MetricInstance': ('度量实例', '通用', None),
    'ParameterDefinition': ('参数定义', '通用', None), 'ValidationBasedMetricDefinition': ('验证度量定义', '通用', None),
    'Measurement': ('测量', '通用', None), 'MeasurementSet': ('测量集', '通用', None), 'objectiveFunction': ('目标函数', '通用', None),
    'TimeLine': ('时间线', '交互', None),
    'Direct Association': ('定向关联', '关系', None), 'Direct Composition': ('定向组合', '关系', None),
    'Direct Aggregation': ('定向聚合', '关系', None),
}
KINDS = {k: v for k, v in KINDS.items() if v}
for w, c in [('Inactive', '非活动容器'), ('Vertical', '垂直布局'), ('ActiveImage', '动态图片'), ('Button', '按钮'), ('CheckBox', '复选框'), ('ComboBox', '下拉框'), ('Frame', '框架'),
             ('GroupBox', '分组框'), ('ImageSwitcher', '图片切换器'), ('Label', '标签'), ('Panel', '面板'), ('ProgressBar', '进度条'),
             ('RadioButton', '单选按钮'), ('ScrollPanel', '滚动面板'), ('Slider', '滑块'), ('TextArea', '文本区'), ('TextField', '文本框')]:
    KINDS[w] = (c, '界面', ['UI', 'Frame', 'Panel', 'GroupBox', 'ScrollPanel'])
# SysML kinds: (possible owners); caption/category from SYSML
SYSML_OWNERS = {
    'Block': PKG_OWNERS + ['sysml:Block'], 'InterfaceBlock': PKG_OWNERS, 'ConstraintBlock': PKG_OWNERS, 'ValueType': PKG_OWNERS,
    'QuantityKind': PKG_OWNERS, 'Unit': PKG_OWNERS,
    'PartProperty': ['Class'], 'ReferenceProperty': ['Class'], 'ValueProperty': ['Class', 'DataType'],
    'ConstraintProperty': ['Class'], 'ConstraintParameter': ['sysml:ConstraintBlock'], 'FlowProperty': ['Class', 'Signal'],
    'ProxyPort': ['Class'], 'FullPort': ['Class'], 'AllocateActivityPartition': ['Activity'],
    'Requirement': PKG_OWNERS + ['sysml:Requirement'], 'TestCase': PKG_OWNERS, 'View': PKG_OWNERS, 'Viewpoint': PKG_OWNERS,
    'businessRequirement': PKG_OWNERS + ['sysml:Requirement'], 'designConstraint': PKG_OWNERS + ['sysml:Requirement'],
    'extendedRequirement': PKG_OWNERS + ['sysml:Requirement'], 'functionalRequirement': PKG_OWNERS + ['sysml:Requirement'],
    'interfaceRequirement': PKG_OWNERS + ['sysml:Requirement'], 'performanceRequirement': PKG_OWNERS + ['sysml:Requirement'],
    'physicalRequirement': PKG_OWNERS + ['sysml:Requirement'], 'usabilityRequirement': PKG_OWNERS + ['sysml:Requirement'],
}
# stereotypes applied on top of an element of another kind (046's Modelica import marks its constraint block so,
# 044's Simulink import its block, 047's ReqManager import its requirements and links, whose server id is its reqID):
# they get no kind of their own, since TryAttachExtraStereotypes skips a stereotype that has one
EXTRA_ONLY = {'Modelica', 'SimulinkBlock', 'ORMRequirement'}
# diagram kinds a kind may own (新建视图); the diagram kinds themselves ship with the diagram data
DIAGRAMS = {
    'Package': ALL_DIAGRAMS, 'Model': ALL_DIAGRAMS, 'Profile': ALL_DIAGRAMS,
    'sysml:Block': [D['IBD'], D['PAR'], D['BDD'], D['ACT'], D['STM'], D['SEQ'], D['STRUCTMAP']],
    'sysml:ConstraintBlock': [D['PAR'], D['BDD']],
    'Class': [D['IBD'], D['BDD'], D['ACT'], D['STM'], D['SEQ']],
    'Activity': [D['ACT'], D['ACTMAP']], 'StateMachine': [D['STM']], 'ProtocolStateMachine': [D['STM']],
    'Interaction': [D['SEQ']], 'UseCase': [D['UC'], D['SEQ'], D['ACT']],
    'sysml:Requirement': [D['REQ'], D['REQTABLE']], 'sysml:TestCase': [D['ACT'], D['SEQ'], D['STM']],
}

# what the 新建元素 menu of a relation kind offers (SuggestedOwnedTypes; it reads no PossibleOwners for relations)
SUGGESTED = {'Transition': ['Trigger']}

# the name a stereotype is shown by on a shape («block», as the Block shape template writes it; Keyword)
KEYWORDS = {'Block': 'block'}

# the kinds a relation drawn on a diagram may start and end at (TypesForSource, TypesForTarget); the diagram checks both ends
ENDS = {
    'Association': ('Classifier', 'Classifier'), 'Generalization': ('Classifier', 'Classifier'),
    'Dependency': ('NamedElement', 'NamedElement'), 'Abstraction': ('NamedElement', 'NamedElement'),
    'Usage': ('NamedElement', 'NamedElement'), 'Realization': ('NamedElement', 'NamedElement'),
    'InterfaceRealization': ('Classifier', 'Interface'), 'Connector': ('ConnectableElement', 'ConnectableElement'),
    'sysml:BindingConnector': ('ConnectableElement', 'ConnectableElement'),
    'ControlFlow': ('ActivityNode', 'ActivityNode'), 'ObjectFlow': ('ActivityNode', 'ActivityNode'),
    'Transition': ('Vertex', 'Vertex'), 'Message': ('Element', 'Element'),
    'Include': ('UseCase', 'UseCase'), 'Extend': ('UseCase', 'UseCase'),
    'sysml:Satisfy': ('NamedElement', 'sysml:Requirement'), 'sysml:Verify': ('NamedElement', 'sysml:Requirement'),
    'sysml:Refine': ('NamedElement', 'sysml:Requirement'), 'sysml:Trace': ('NamedElement', 'NamedElement'),
    'sysml:DeriveReqt': ('sysml:Requirement', 'sysml:Requirement'), 'sysml:Copy': ('sysml:Requirement', 'sysml:Requirement'),
}
# ---- read 055 -------------------------------------------------------------------------------------
def read055():
    classes, enums = {}, {}
    for d, _, fs in os.walk(SRC055):
        for f in sorted(fs):
            if not f.endswith('.cs'):
                continue
            src = open(os.path.join(d, f), encoding='utf-8-sig').read()
            for m in re.finditer(r'public\s+enum\s+(\w+)\s*\{([^}]*)\}', src):
                body = re.sub(r'//[^\n]*|\[[^\]]*\]', '', m.group(2))
                enums[m.group(1)] = [x.split('=')[0].strip() for x in body.split(',') if x.strip()]
            for m in re.finditer(r'public\s+(abstract\s+)?class\s+(\w+)\s*(?::\s*([\w\.]+))?\s*\{', src):
                name, base = m.group(2), m.group(3)
                i, depth = m.end(), 1
                j = i
                while depth and j < len(src):
                    depth += {'{': 1, '}': -1}.get(src[j], 0)
                    j += 1
                fields, depth = [], 0
                for line in src[i:j - 1].split('\n'):
                    s = line.strip()
                    if depth == 0:
                        fm = re.match(r'public\s+([\w\.<>\[\]\?]+)\s+(\w+)\s*(=[^;]*)?(;|\{\s*get)', s)
                        if fm:
                            fields.append((fm.group(2), fm.group(1), (fm.group(3) or '')[1:].strip()))
                    depth += line.count('{') - line.count('}')
                classes[name] = dict(abstract=bool(m.group(1)), base=base.split('.')[-1] if base else None, fields=fields)
    return classes, enums

def uname(n):
    return n[:-1] if n.endswith('_') else n

def main():
    classes, enums = read055()
    # list-valued 055 fields are kept only where the code names them (PropertyConst), the rest would only add rows
    named = set(re.findall(r'const string \w+ = "([^"]*)"', open(PROPCONST, encoding='utf-8-sig').read()))
    meta = {}  # name -> dict(abstract, bases[], props[(name, kind, default)])
    for n, c in classes.items():
        if n.startswith('TEMP') or n.endswith('List') or n in ('UMLObject', 'OutputRemark', 'AdditionalStereotypeNode'):
            continue
        base = c['base']
        bases = [uname(base)] if base and base not in ('UMLObject', 'List', 'Attribute') else []
        props = []
        for fname, ftype, init in c['fields']:
            t = ftype.rstrip('?')
            lm = re.match(r'(?:System\.Collections\.Generic\.)?List<([\w\.]+)>', t)
            if lm:
                inner = lm.group(1).split('.')[-1]
                kind = 'list:' + uname(inner) if inner in classes else 'str'
            elif t in ('string', 'String'):
                kind = 'str'
            elif t == 'bool':
                kind = 'bool'
            elif t in ('int', 'long', 'UnlimitedNatural'):
                kind = 'int'
            elif t in ('double', 'float'):
                kind = 'real'
            elif t.split('.')[-1] in enums:
                kind = 'str'
            elif t.split('.')[-1] in classes:
                kind = 'ref:' + uname(t.split('.')[-1])
            else:
                kind = 'str'
            default = None
            if init and init not in ('null', '""', 'string.Empty') and not init.startswith('new '):
                default = init.split('.')[-1].strip('"')
                default = uname(default) if kind == 'str' else default
            if kind.startswith('list:') and uname(fname) not in named or (uname(n), fname) in DROP_055:
                continue
            props.append((RENAME_055.get((uname(n), fname), uname(fname)), kind, default))
        meta[uname(n)] = dict(abstract=c['abstract'], bases=bases, props=props)
    for n, (base, abstract, props) in EXTRA_UML.items():
        if n not in meta:
            meta[n] = dict(abstract=abstract, bases=[base], props=list(props))
    for s, t in EXTRA_GEN:
        if t not in meta[s]['bases']:
            meta[s]['bases'].append(t)
    for n, props in EXTRA_PROPS.items():
        meta[n]['props'] = list(props) + meta[n]['props']

    def ancestors(n, seen=None):
        seen = set() if seen is None else seen
        if n.startswith('sysml:'):
            return ancestors(SYSML[n[6:]][0], seen | {n})
        for b in meta[n]['bases']:
            if b in meta and b not in seen:
                seen.add(b)
                ancestors(b, seen)
        return seen
    # a property declared again below a class that already declares it is dropped (055 flattens bases)
    for n in meta:
        anc = ancestors(n)
        have = {p[0] for a in anc for p in meta[a]['props']}
        own, names = [], set()
        for p in meta[n]['props']:
            if p[0] not in have and p[0] not in names:
                own.append(p)
                names.add(p[0])
        meta[n]['own'] = own

    def uid(n):
        return FIXED.get(n, 'uml.' + n.replace(' ', ''))

    def sid(ref):  # 'Class' -> uml id, 'sysml:Block' -> sysml id
        return 'sysml.' + ref[6:] if ref.startswith('sysml:') else uid(ref)

    def prop_yaml(owner_id, owner_name, p):
        name, kind, default = p
        pid = FIXED_PROP.get((owner_name, name), owner_id + '.' + name)
        ctl = {'str': 'StringEdit', 'bool': 'StringEdit', 'int': 'IntegerEdit', 'real': 'RealEdit', 'text': 'MultiRowInputEdit'}.get(kind)
        src, vis = None, 1
        if kind.startswith('ref:'):
            ctl, src = 'ListyleSingleSelectEdit', sid(kind[4:])
        elif kind.startswith('list:'):
            ctl, src, vis = 'MultiElementDisplay', sid(kind[5:]), 2
        if name in ('name', 'body', 'text', 'Documention', 'To Do'):
            ctl = 'MultiRowInputEdit'
        if name == 'Applied Stereotype':
            vis = 0
        if (owner_name, name) == ('Element', 'owner'):
            ctl, src = 'SingleElementDisplay', 'uml.Element'
        ctl = EDITOR.get((owner_name, name), ctl)
        out = f"  - {{Id: {q(pid)}, Name: {q(name)}, NameAs: {q(NAME_AS.get(name, name))}"
        if default is not None:
            out += f", DefaultValue: {q(str(default).lower() if kind == 'bool' else str(default))}"
        out += f", Control: {{ControlType: {ctl}, Visblity: {vis}" + (f", DataSourceType: {q(src)}" if src else '') + (', Specification: FindAll' if ctl == 'ListyleSingleSelectEdit' and (owner_name, name) not in CONTROL else '') + CONTROL.get((owner_name, name), '') + '}}'
        return out

    lines = ['# UML metaclasses (generated by tools/gen_metamodel.py from 055 GARVELIO.MelveRel.UMLSyntax and its tables).',
             'Id: uml', 'Name: UML', 'NameAs: UML', 'Version: "1.0"', 'SchemaDatas:']
    rels = []
    extra_origin = {n for n in EXTRA_UML if n not in UI_CONTROLS + ['UI', 'SimulationConfig']}
    for n in sorted(meta):
        m = meta[n]
        origin = 1 if n in extra_origin and n not in ('Customization', 'MetaProperty', 'PropertyGroup', 'DerivedPropertySpecification', 'TaggedValue', 'IntegerTaggedValue', 'AttachedFile') else 0
        # IsRelationShip also looks at the ancestors; a Message is no relation (MessageCreation makes a drawn one under the interaction)
        rel = n in ('Relationship', 'Connector', 'ActivityEdge', 'Transition')
        lines.append(f"- Id: {q(uid(n))}\n  Name: {q(n)}\n  NameAs: {q(n)}\n  Origin: {origin}" + ('\n  IsAbstract: true' if m['abstract'] else '') + ('\n  IsRelation: true' if rel else ''))
        if m['own']:
            lines.append('  Properties:')
            lines += [prop_yaml(uid(n), n, p) for p in m['own']]
        else:
            lines.append('  Properties: []')
        for b in m['bases']:
            rels.append((uid(n), uid(b)))
    lines.append('SchemaRelations:')
    for i, (s, t) in enumerate(rels):
        lines.append(f"- {{Id: uml.g{i + 1}, SourceId: {q(s)}, TargetId: {q(t)}, RelationType: generalization}}")
    write('uml.schema', lines)

    lines = ['# SysML stereotypes (Origin 2) with their extensions of UML metaclasses (generated by tools/gen_metamodel.py).',
             'Id: sysml', 'Name: SysML', 'NameAs: SysML', 'Version: "1.6"', 'SchemaDatas:']
    rels = []
    for n, (base, cap, cat, props) in SYSML.items():
        if n in meta:   # a UML metaclass of the same name exists already (System, ElementGroup)
            continue
        ident = 'sysml.' + n
        lines.append(f"- Id: {q(ident)}\n  Name: {q(n)}\n  NameAs: {q(n)}\n  Origin: 2" + ('\n  IsAbstract: true' if n == 'AbstractRequirement' else ''))
        if props:
            lines.append('  Properties:')
            lines += [prop_yaml(ident, n, p) for p in props]
        else:
            lines.append('  Properties: []')
        rels.append((ident, sid(base), 'generalization' if base.startswith('sysml:') else 'extension'))
    for n, (base, props) in REQIF.items():
        ident = 'reqif.' + n
        lines.append(f"- Id: {q(ident)}\n  Name: {q(n)}\n  NameAs: {q(n)}\n  Origin: 7\n  Properties:" + ('' if props else ' []'))
        lines += [prop_yaml(ident, n, p) for p in props]
        rels.append((ident, uid(base), 'extension'))
    lines.append('SchemaRelations:')
    for i, (s, t, r) in enumerate(rels):
        lines.append(f"- {{Id: sysml.r{i + 1}, SourceId: {q(s)}, TargetId: {q(t)}, RelationType: {r}}}")
    write('sysml.schema', lines)

    # ---- element kinds ----
    def cust(name, target, cap, cat, owners, diagrams, cid=None, ends=None):
        out = f"- Id: {q(cid or 'c.' + name.replace(' ', ''))}\n  Name: {q(name)}\n  Caption: {q(cap)}\n  Category: {q(cat)}\n" \
              f"  CustomizationTarget: [{q(target)}]\n  HideMetatype: true"
        if ends:
            out += f"\n  TypesForSource: [{q(sid(ends[0]))}]\n  TypesForTarget: [{q(sid(ends[1]))}]"
        if owners:
            out += '\n  PossibleOwners: [' + ', '.join(q(sid(o)) for o in owners) + ']'
        if KEYWORDS.get(name):
            out += f"\n  Keyword: {q(KEYWORDS[name])}"
        if SUGGESTED.get(name):
            out += '\n  SuggestedOwnedTypes: [' + ', '.join(q(sid(o)) for o in SUGGESTED[name]) + ']'
        if diagrams:
            out += '\n  SuggestedOwnedDiagrams: [' + ', '.join(q(d) for d in diagrams) + ']'
        return out
    lines = ['# Element kinds of the UML metaclasses (generated by tools/gen_metamodel.py). DataItem.SchemaId holds a kind\'s Id.',
             'Customizations:']
    for n, (cap, cat, owners) in KINDS.items():
        if n not in meta or meta[n]['abstract']:
            continue
        cid = FIXED[n] if n in FIXED else None
        lines.append(cust(n, uid(n), cap, cat, owners, DIAGRAMS.get(n), cid, ENDS.get(n)))
    lines.append('Relations: []')
    write('uml.cust', lines)
    lines = ['# Element kinds of the SysML stereotypes (generated by tools/gen_metamodel.py).', 'Customizations:']
    for n, (base, cap, cat, props) in SYSML.items():
        if n in meta or n == 'AbstractRequirement' or n in EXTRA_ONLY:
            continue
        if not cat:  # kinds made on diagrams or by applying the stereotype: listed in no create menu
            cat = '关系' if 'Relationship' in ancestors(base) or base in ('Connector', 'ConnectorEnd') else 'SysML'
        lines.append(cust(n, 'sysml.' + n, cap, cat, SYSML_OWNERS.get(n), DIAGRAMS.get('sysml:' + n), ends=ENDS.get('sysml:' + n)))
    lines.append('Relations: []')
    write('sysml.cust', lines)

def q(s):
    s = str(s)
    if re.match(r'^[A-Za-z_][\w\.\-]*$', s) and s.lower() not in ('true', 'false', 'null', 'yes', 'no', 'on', 'off', 'y', 'n', '~'):
        return s
    return "'" + s.replace("'", "''") + "'"

def write(name, lines):
    with open(os.path.join(OUT, name), 'w', encoding='utf-8', newline='\n') as f:
        f.write('\n'.join(lines) + '\n')
    print(name, len(lines), 'lines')

if __name__ == '__main__':
    main()
