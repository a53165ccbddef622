# 内部模块图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: 59bad1d0-8b27-4b15-bd9e-2104e6183179
Name: SysML Internal Block Diagram
Caption: 内部模块图
Abbreviation: ibd
Category: SysML图
BaseType: CompositeStructureDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
RequiredResources: [UML_Standard_Profile.garvelio, SysML_Profile.garvelio]
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.ibd.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.ibd.PartProperty, Name: 部件属性, MapType: PartProperty, MetaClass: sysml.PartProperty, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.ibd.ReferenceProperty, Name: 引用属性, MapType: ReferenceProperty, MetaClass: sysml.ReferenceProperty, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.ibd.ValueProperty, Name: 值属性, MapType: ValueProperty, MetaClass: sysml.ValueProperty, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.ibd.ProxyPort, Name: 代理端口, MapType: ProxyPort, MetaClass: sysml.ProxyPort, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.ibd.FullPort, Name: 完整端口, MapType: FullPort, MetaClass: sysml.FullPort, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.ibd.Port, Name: 端口, MapType: Port, MetaClass: uml.Port, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.ibd.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.ibd.Connector, Name: 连接器, MapType: ConnectorLine, MetaClass: uml.Connector, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: PartProperty
    Template: '<element typeID="PartProperty" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="70" />'
  - MapType: ReferenceProperty
    Template: '<element typeID="ReferenceProperty" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="70" />'
  - MapType: ValueProperty
    Template: '<element typeID="ValueProperty" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="50" />'
  - MapType: ProxyPort
    Template: '<element typeID="ProxyPort" baseTypeID="Port" mapType="1" defaultWidth="16" defaultHeight="16" />'
  - MapType: FullPort
    Template: '<element typeID="FullPort" baseTypeID="Port" mapType="1" defaultWidth="16" defaultHeight="16" />'
  - MapType: Port
    Template: '<element typeID="Port" baseTypeID="Port" mapType="1" defaultWidth="16" defaultHeight="16" />'
  - MapType: ConnectorLine
    Template: '<element typeID="ConnectorLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
