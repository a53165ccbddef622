# 图形面板图: a diagram kind (DiagramObject); its Id is OtherDiagramingConst.UIDiagram, which the 仿真 menu creates under
# the package it picks. Toolbox: the UI and its widgets (kinds of uml.cust, category 界面).
Id: 1daba5e8-e793-4de3-853c-5bcdd199e7dd
Name: User Interface Diagram
Caption: 图形面板图
Abbreviation: uid
Category: 仿真图
BaseType: ClassDiagram
MetaType: DiagramObject
Version: "3.0"
Stereotypes: ['588a8c23-b572-b5bc-6133-e8f8e2faf29d']
ToolBarConfiguration:
  ToolBarGroups:
  - Id: tg.uid.e
    Name: 界面
    IsExpanded: true
    ToolBarButtons:
    - {Id: tb.uid.UI, Name: 界面, MapType: UI, MetaClass: uml.UI, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.Frame, Name: 框架, MapType: Frame, MetaClass: uml.Frame, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.Panel, Name: 面板, MapType: Panel, MetaClass: uml.Panel, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.Label, Name: 标签, MapType: Label, MetaClass: uml.Label, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.TextField, Name: 文本框, MapType: TextField, MetaClass: uml.TextField, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.Button, Name: 按钮, MapType: Button, MetaClass: uml.Button, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.CheckBox, Name: 复选框, MapType: CheckBox, MetaClass: uml.CheckBox, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.ComboBox, Name: 下拉框, MapType: ComboBox, MetaClass: uml.ComboBox, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.RadioButton, Name: 单选按钮, MapType: RadioButton, MetaClass: uml.RadioButton, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.Slider, Name: 滑块, MapType: Slider, MetaClass: uml.Slider, Stereotypes: [], UseDefaultPropertyValue: true}
    - {Id: tb.uid.ProgressBar, Name: 进度条, MapType: ProgressBar, MetaClass: uml.ProgressBar, Stereotypes: [], UseDefaultPropertyValue: true}
MapTemplateConfiguration:
  MapTemplates:
  - MapType: UI
    Template: '<element typeID="UI" baseTypeID="BaseMetaClass" mapType="1" defaultWidth="400" defaultHeight="300" />'
  - MapType: Frame
    Template: '<element typeID="Frame" baseTypeID="Rectangle" mapType="1" defaultWidth="300" defaultHeight="200" />'
  - MapType: Panel
    Template: '<element typeID="Panel" baseTypeID="Rectangle" mapType="1" defaultWidth="200" defaultHeight="150" />'
  - MapType: Label
    Template: '<element typeID="Label" baseTypeID="Rectangle" mapType="1" defaultWidth="100" defaultHeight="30" />'
  - MapType: TextField
    Template: '<element typeID="TextField" baseTypeID="Rectangle" mapType="1" defaultWidth="120" defaultHeight="30" />'
  - MapType: Button
    Template: '<element typeID="Button" baseTypeID="SimButton" mapType="1" defaultWidth="100" defaultHeight="32" />'
  - MapType: CheckBox
    Template: '<element typeID="CheckBox" baseTypeID="SimCheckBox" mapType="1" defaultWidth="80" defaultHeight="20" />'
  - MapType: ComboBox
    Template: '<element typeID="ComboBox" baseTypeID="SimComboBox" mapType="1" defaultWidth="100" defaultHeight="22" />'
  - MapType: RadioButton
    Template: '<element typeID="RadioButton" baseTypeID="SimRadioButton" mapType="1" defaultWidth="80" defaultHeight="20" />'
  - MapType: Slider
    Template: '<element typeID="Slider" baseTypeID="SimSlider" mapType="1" defaultWidth="200" defaultHeight="50" />'
  - MapType: ProgressBar
    Template: '<element typeID="ProgressBar" baseTypeID="SimProgressBar" mapType="1" defaultWidth="200" defaultHeight="20" />'
SidebarConfiguration:
  SidebarTemplates: []
