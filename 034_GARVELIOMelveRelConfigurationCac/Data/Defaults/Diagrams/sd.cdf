# 序列图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: dd088e22-e419-49b2-876d-3cee0eb4a2e3
Name: SysML Sequence Diagram
Caption: 序列图
Abbreviation: sd
Category: SysML图
BaseType: SequenceDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.sd.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.sd.Lifeline, Name: 生命线, MapType: Lifeline, MetaClass: uml.Lifeline, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.sd.CombinedFragment, Name: 组合片段, MapType: CombinedFragment, MetaClass: uml.CombinedFragment, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.sd.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.sd.Message, Name: 消息, MapType: Message, MetaClass: uml.Message, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.sd.ReplyMessage, Name: 返回消息, MapType: ReplyMessage, MetaClass: uml.Message, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: Lifeline
    Template: '<element typeID="Lifeline" baseTypeID="Lifeline" mapType="1" defaultWidth="100" defaultHeight="300" />'
  - MapType: CombinedFragment
    Template: '<element typeID="CombinedFragment" baseTypeID="Fragment" mapType="1" defaultWidth="200" defaultHeight="120" />'
  - MapType: Message
    Template: '<element typeID="Message" baseTypeID="HorizontalMessage" mapType="2" />'
  - MapType: ReplyMessage
    Template: '<element typeID="ReplyMessage" baseTypeID="ReplyMessage" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
