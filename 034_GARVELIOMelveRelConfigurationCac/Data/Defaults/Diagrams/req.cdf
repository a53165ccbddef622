# 需求图: a diagram kind (DiagramObject); its Id is the SysMLDiagramingConst id, the toolbox buttons' MetaClass the
# element kinds' target schema ids, MapType the shape template below (base types registered in Configer/DiagramBase.xml).
Id: dbda92be-f397-4832-938c-a076cfa242f9
Name: SysML Requirement Diagram
Caption: 需求图
Abbreviation: req
Category: SysML图
BaseType: ClassDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
RequiredResources: [UML_Standard_Profile.garvelio, SysML_Profile.garvelio]
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.req.e
    Name: 元素
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.req.Requirement, Name: 需求, MapType: Requirement, MetaClass: sysml.Requirement, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.Block, Name: 模块, MapType: Block, MetaClass: sysml.Block, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.TestCase, Name: 测试用例, MapType: TestCase, MetaClass: sysml.TestCase, Stereotypes: [sysml.TestCase], UseDefaultPropertyValue: true}
    - {Id: tb.req.Package, Name: 包, MapType: Package, MetaClass: uml.Package, Stereotypes: [], UseDefaultPropertyValue: true}
  - Id: tg.req.r
    Name: 关系
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.req.Satisfy, Name: 满足, MapType: SatisfyLine, MetaClass: sysml.Satisfy, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.DeriveReqt, Name: 派生需求, MapType: DeriveReqtLine, MetaClass: sysml.DeriveReqt, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.Verify, Name: 验证, MapType: VerifyLine, MetaClass: sysml.Verify, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.Refine, Name: 精化, MapType: RefineLine, MetaClass: sysml.Refine, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.req.Trace, Name: 追踪, MapType: TraceLine, MetaClass: sysml.Trace, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: Requirement
    Template: '<element typeID="Requirement" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="180" defaultHeight="100" />'
  - MapType: Block
    Template: '<element typeID="Block" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="160" defaultHeight="100"><stereotype name="block" /></element>'
  - MapType: TestCase
    Template: '<element typeID="TestCase" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="140" defaultHeight="70" />'
  - MapType: Package
    Template: '<element typeID="Package" baseTypeID="Package" mapType="1" defaultWidth="160" defaultHeight="110" />'
  - MapType: SatisfyLine
    Template: '<element typeID="SatisfyLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: DeriveReqtLine
    Template: '<element typeID="DeriveReqtLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: VerifyLine
    Template: '<element typeID="VerifyLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: RefineLine
    Template: '<element typeID="RefineLine" baseTypeID="LineMeta" mapType="2" />'
  - MapType: TraceLine
    Template: '<element typeID="TraceLine" baseTypeID="LineMeta" mapType="2" />'
SidebarConfiguration:
  SidebarTemplates: []
