# 仿真配置图: a diagram kind (DiagramObject); its Id is OtherDiagramingConst.SimulationConfigDiagram, which the 仿真 menu
# creates under the package it picks. Toolbox: the simulation configuration and the UI it shows (kinds of uml.cust).
Id: 779b26a0-b399-4a12-b147-cf56ed74bec9
Name: Simulation Configuration Diagram
Caption: 仿真配置图
Abbreviation: scd
Category: 仿真图
BaseType: ClassDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.scd.e
    Name: 仿真
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.scd.SimulationConfig, Name: 仿真配置, MapType: SimulationConfig, MetaClass: uml.SimulationConfig, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.scd.UI, Name: 界面, MapType: UI, MetaClass: uml.UI, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: SimulationConfig
    Template: '<element typeID="SimulationConfig" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="180" defaultHeight="120" />'
  - MapType: UI
    Template: '<element typeID="UI" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="160" defaultHeight="100" />'
SidebarConfiguration:
  SidebarTemplates: []
