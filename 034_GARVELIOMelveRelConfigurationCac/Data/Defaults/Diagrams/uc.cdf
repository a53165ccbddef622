# 用例图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: 50251E36-F033-C747-3ACD-7D1472933562
Name: SysML Use Case Diagram
Caption: 用例图
Abbreviation: uc
Category: SysML图
BaseType: UseCaseDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.uc.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.uc.Actor, Name: 参与者, MapType: Actor, MetaClass: uml.Actor, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uc.UseCase, Name: 用例, MapType: UseCase, MetaClass: uml.UseCase, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uc.Package, Name: 包, MapType: Package, MetaClass: uml.Package, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.uc.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.uc.Association, Name: 关联, MapType: AssociationLine, MetaClass: uml.Association, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uc.Include, Name: 包含, MapType: IncludeLine, MetaClass: uml.Include, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uc.Extend, Name: 扩展, MapType: ExtendLine, MetaClass: uml.Extend, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: Actor
    Template: '<element typeID="Actor" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="60" defaultHeight="80" />'
  - MapType: UseCase
    Template: '<element typeID="UseCase" baseTypeID="UseCase" mapType="1" defaultWidth="140" defaultHeight="60" />'
  - MapType: Package
    Template: '<element typeID="Package" baseTypeID="Package" mapType="1" defaultWidth="160" defaultHeight="110" />'
  - MapType: AssociationLine
    Template: '<element typeID="AssociationLine" baseTypeID="AssociatedModuleLine" mapType="2" />'
  - MapType: IncludeLine
    Template: '<element typeID="IncludeLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: ExtendLine
    Template: '<element typeID="ExtendLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
