# 模块定义图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: 8ae70f22-58f5-41b8-baa8-f21e09c39781
Name: SysML Block Definition Diagram
Caption: 模块定义图
Abbreviation: bdd
Category: SysML图
BaseType: ClassDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
RequiredResources: [UML_Standard_Profile.garvelio, SysML_Profile.garvelio]
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.bdd.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.bdd.Block, Name: 模块, MapType: Block, MetaClass: sysml.Block, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.InterfaceBlock, Name: 接口模块, MapType: InterfaceBlock, MetaClass: sysml.InterfaceBlock, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.ValueType, Name: 值类型, MapType: ValueType, MetaClass: sysml.ValueType, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.ConstraintBlock, Name: 约束模块, MapType: ConstraintBlock, MetaClass: sysml.ConstraintBlock, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.Package, Name: 包, MapType: Package, MetaClass: uml.Package, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.bdd.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.bdd.Association, Name: 关联, MapType: AssociationLine, MetaClass: uml.Association, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.Dependency, Name: 依赖, MapType: DependencyLine, MetaClass: uml.Dependency, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.bdd.Generalization, Name: 泛化, MapType: GeneralizationLine, MetaClass: '991a286f-3462-5d5c-400c-218e7883355f', Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: Block
    Template: '<element typeID="Block" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="160" defaultHeight="100"><stereotype name="block" /></element>'
  - MapType: InterfaceBlock
    Template: '<element typeID="InterfaceBlock" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="160" defaultHeight="100" />'
  - MapType: ValueType
    Template: '<element typeID="ValueType" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="80" />'
  - MapType: ConstraintBlock
    Template: '<element typeID="ConstraintBlock" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="160" defaultHeight="100" />'
  - MapType: Package
    Template: '<element typeID="Package" baseTypeID="Package" mapType="1" defaultWidth="160" defaultHeight="110" />'
  - MapType: AssociationLine
    Template: '<element typeID="AssociationLine" baseTypeID="AssociatedModuleLine" mapType="2" />'
  - MapType: DependencyLine
    Template: '<element typeID="DependencyLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: GeneralizationLine
    Template: '<element typeID="GeneralizationLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
