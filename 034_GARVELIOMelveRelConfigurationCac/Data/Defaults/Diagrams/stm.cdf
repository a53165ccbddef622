# 状态机图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: d42ba338-6d4d-47e3-a2ae-5bd41e039d86
Name: SysML State Machine Diagram
Caption: 状态机图
Abbreviation: stm
Category: SysML图
BaseType: StateMachine
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
FixedBelong: uml.StateMachine
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.stm.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.stm.State, Name: 状态, MapType: State, MetaClass: uml.State, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.stm.Pseudostate, Name: 初始状态, MapType: Pseudostate, MetaClass: uml.Pseudostate, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.stm.FinalState, Name: 终止状态, MapType: FinalState, MetaClass: uml.FinalState, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.stm.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.stm.Transition, Name: 转换, MapType: TransitionLine, MetaClass: uml.Transition, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: State
    Template: '<element typeID="State" baseTypeID="State" mapType="1" defaultWidth="120" defaultHeight="60" />'
  - MapType: Pseudostate
    Template: '<element typeID="Pseudostate" baseTypeID="SmallCircle" mapType="1" defaultWidth="20" defaultHeight="20" />'
  - MapType: FinalState
    Template: '<element typeID="FinalState" baseTypeID="FinalNode" mapType="1" defaultWidth="24" defaultHeight="24" />'
  - MapType: TransitionLine
    Template: '<element typeID="TransitionLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
