# 参数图: a diagram kind (DiagramObject) on CompositeStructureDiagram, as the simulation looks for it under a block
# (SimInstanceService.TryGetCompositeStructureDiagram); its Id is SysMLDiagramingConst.SysMLParameterDiawgram.
# A constraint block dragged from the model tree onto it is a 约束属性 typed by it, whose 显示全部参数 shows the
# parameters as ports; 绑定连接器 binds them to the block's value properties.
Id: 902239dc-8290-48fd-a426-1fb56abf8876
Name: SysML Parametric Diagram
Caption: 参数图
Abbreviation: par
Category: SysML图
BaseType: CompositeStructureDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
RequiredResources: [UML_Standard_Profile.garvelio, SysML_Profile.garvelio]
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.par.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.par.ValueProperty, Name: 值属性, MapType: ValueProperty, MetaClass: sysml.ValueProperty, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.par.ConstraintProperty, Name: 约束属性, MapType: ConstraintProperty, MetaClass: sysml.ConstraintProperty, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.par.ConstraintParameter, Name: 约束参数, MapType: ConstraintParameter, MetaClass: sysml.ConstraintParameter, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.par.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.par.BindingConnector, Name: 绑定连接器, MapType: BindingConnectorLine, MetaClass: sysml.BindingConnector, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: ValueProperty
    Template: '<element typeID="ValueProperty" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="50" />'
  - MapType: ConstraintProperty
    Template: '<element typeID="ConstraintProperty" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="200" defaultHeight="90" />'
  - MapType: ConstraintParameter
    Template: '<element typeID="ConstraintParameter" baseTypeID="Port" mapType="1" defaultWidth="16" defaultHeight="16" />'
  - MapType: BindingConnectorLine
    Template: '<element typeID="BindingConnectorLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
