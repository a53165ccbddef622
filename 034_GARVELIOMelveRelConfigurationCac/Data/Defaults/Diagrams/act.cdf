# 活动图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: f63310fe-6e01-4095-8e30-d8af644ba312
Name: SysML Activity Diagram
Caption: 活动图
Abbreviation: act
Category: SysML图
BaseType: Activity
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
FixedBelong: uml.Activity
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.act.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.act.OpaqueAction, Name: 动作, MapType: OpaqueAction, MetaClass: uml.OpaqueAction, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.CallBehaviorAction, Name: 调用行为动作, MapType: CallBehaviorAction, MetaClass: uml.CallBehaviorAction, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.AcceptEventAction, Name: 接收事件动作, MapType: AcceptEventAction, MetaClass: uml.AcceptEventAction, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.SendSignalAction, Name: 发送信号动作, MapType: SendSignalAction, MetaClass: uml.SendSignalAction, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.InitialNode, Name: 初始节点, MapType: InitialNode, MetaClass: uml.InitialNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.ActivityFinalNode, Name: 活动终止节点, MapType: ActivityFinalNode, MetaClass: uml.ActivityFinalNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.FlowFinalNode, Name: 流终止节点, MapType: FlowFinalNode, MetaClass: uml.FlowFinalNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.DecisionNode, Name: 判断节点, MapType: DecisionNode, MetaClass: uml.DecisionNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.MergeNode, Name: 合并节点, MapType: MergeNode, MetaClass: uml.MergeNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.ForkNode, Name: 分叉节点, MapType: ForkNode, MetaClass: uml.ForkNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.JoinNode, Name: 汇合节点, MapType: JoinNode, MetaClass: uml.JoinNode, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.InputPin, Name: 输入引脚, MapType: InputPin, MetaClass: uml.InputPin, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.OutputPin, Name: 输出引脚, MapType: OutputPin, MetaClass: uml.OutputPin, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.ActivityParameterNode, Name: 活动参数节点, MapType: ActivityParameterNode, MetaClass: uml.ActivityParameterNode, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.act.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.act.ControlFlow, Name: 控制流, MapType: ControlFlowLine, MetaClass: uml.ControlFlow, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.act.ObjectFlow, Name: 对象流, MapType: ObjectFlowLine, MetaClass: uml.ObjectFlow, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: OpaqueAction
    Template: '<element typeID="OpaqueAction" baseTypeID="OpaqueAction" mapType="1" defaultWidth="120" defaultHeight="60" />'
  - MapType: CallBehaviorAction
    Template: '<element typeID="CallBehaviorAction" baseTypeID="Action" mapType="1" defaultWidth="120" defaultHeight="60" />'
  - MapType: AcceptEventAction
    Template: '<element typeID="AcceptEventAction" baseTypeID="AcceptEventAction" mapType="1" defaultWidth="120" defaultHeight="50" />'
  - MapType: SendSignalAction
    Template: '<element typeID="SendSignalAction" baseTypeID="SendEventAction" mapType="1" defaultWidth="120" defaultHeight="50" />'
  - MapType: InitialNode
    Template: '<element typeID="InitialNode" baseTypeID="SmallCircle" mapType="1" defaultWidth="20" defaultHeight="20" />'
  - MapType: ActivityFinalNode
    Template: '<element typeID="ActivityFinalNode" baseTypeID="FinalNode" mapType="1" defaultWidth="24" defaultHeight="24" />'
  - MapType: FlowFinalNode
    Template: '<element typeID="FlowFinalNode" baseTypeID="FlowFinal" mapType="1" defaultWidth="24" defaultHeight="24" />'
  - MapType: DecisionNode
    Template: '<element typeID="DecisionNode" baseTypeID="Diamond" mapType="1" defaultWidth="30" defaultHeight="30" />'
  - MapType: MergeNode
    Template: '<element typeID="MergeNode" baseTypeID="Diamond" mapType="1" defaultWidth="30" defaultHeight="30" />'
  - MapType: ForkNode
    Template: '<element typeID="ForkNode" baseTypeID="Fork" mapType="1" defaultWidth="80" defaultHeight="6" />'
  - MapType: JoinNode
    Template: '<element typeID="JoinNode" baseTypeID="Join" mapType="1" defaultWidth="80" defaultHeight="6" />'
  - MapType: InputPin
    Template: '<element typeID="InputPin" baseTypeID="Port" mapType="1" defaultWidth="14" defaultHeight="14" />'
  - MapType: OutputPin
    Template: '<element typeID="OutputPin" baseTypeID="Port" mapType="1" defaultWidth="14" defaultHeight="14" />'
  - MapType: ActivityParameterNode
    Template: '<element typeID="ActivityParameterNode" baseTypeID="ActivityParameterNode" mapType="1" defaultWidth="60" defaultHeight="24" />'
  - MapType: ControlFlowLine
    Template: '<element typeID="ControlFlowLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: ObjectFlowLine
    Template: '<element typeID="ObjectFlowLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
