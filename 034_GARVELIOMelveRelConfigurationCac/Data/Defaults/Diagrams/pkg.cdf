# 包图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: 75AE4EF6-3131-623E-02E3-79A5CC40DBDA
Name: SysML Package Diagram
Caption: 包图
Abbreviation: pkg
Category: SysML图
BaseType: PackageDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.pkg.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.pkg.Package, Name: 包, MapType: Package, MetaClass: uml.Package, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.pkg.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.pkg.Dependency, Name: 依赖, MapType: DependencyLine, MetaClass: uml.Dependency, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: Package
    Template: '<element typeID="Package" baseTypeID="Package" mapType="1" defaultWidth="160" defaultHeight="110" />'
  - MapType: DependencyLine
    Template: '<element typeID="DependencyLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
