/*
 * Builds and runs an interactive simulation panel from a model item. Initialize resolves the
 * item's frame element and map set, then builds nested Avalonia controls, binding tables and
 * button signals, loads the elements into the diagram and wires control events, in that order.
 * Data then moves two ways: user edits go from a control's element id through _bindingDic to a
 * parameter id and into DataCenter, while runtime changes arrive through
 * NotificationEventHub.ParameterChanged and are written back into every control bound to that
 * parameter on the UI thread. Button clicks send their prepared SignalMessage through
 * SchedulingMQ, and a successful compile in the container resets controls to the parameters'
 * default values.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.UI;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using LiveChartsCore.Defaults;
using ReactiveUI;
using Serilog;
using SkiaSharp;
using System.Data;
using DataRelation = MelveRel.AppFrame.Interface.DataRelation;
using System.Xml.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.UI.ViewModels
{
    /// <summary>
    /// Lifecycle entry points (Build, Initialize, Start, Stop, CloseWindow) come from the
    /// implemented interfaces; all model loading happens in Initialize, not in the constructor.
    /// </summary>
    public class SimulationUIViewModel : ISimulationUiOperate, IUiWindowService
    {
        /// <summary>
        /// Read once when the view model is created; some methods below call
        /// SingleApp.Instance().CurrentWork directly instead.
        /// </summary>
        private readonly ICurrentService _currentService = SingleApp.Instance().CurrentWork;
        private readonly Diagram _diagram;
        private Color _diagramColor;
        /// <summary>
        /// Filled by ElementBind with one entry per ImageSwitcher child whose associated element
        /// resolves and which has an Image property.
        /// </summary>
        private List<ElementImage> _imageList = [];
        /// <summary>
        /// Null until GetMapSetModelByItem succeeds; every later step of Initialize reads it.
        /// </summary>
        private MapSetModel _currentMapSetModel;
        /// <summary>
        /// Id of the frame element found by GetMapSetModelByItem; OpenDiagram looks it up for the
        /// window title, the frame bounds and the range used to drop outside elements.
        /// </summary>
        private string _frameMapId;
        public Window UiWindow { get; set; }
        /// <summary>
        /// Passed to nested view models, DataCenter updates and SchedulingMQ messages so they all
        /// address the same simulation instance.
        /// </summary>
        public string _instanceId { get; set; }
        /// <summary>
        /// Used as the Sender of every signal message this view model sends.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Raised with the frame's rect width and height while the model is resolved, before the
        /// diagram is opened; with no subscriber nothing happens.
        /// </summary>
        public Action<Size> ChangedSize;
        /// <summary>
        /// 用来存储信号元素，信号真正执行的逻辑在场景的FuncChart里
        /// </summary>
        private readonly Dictionary<string, SignalMessage> signalDic = [];
        /// <summary>
        /// 绑定的参数属性
        /// </summary>
        private readonly Dictionary<string, List<string>> _bindingDic = new();
        /// <summary>
        /// 存储嵌套的UI和元素id
        /// </summary>
        private Dictionary<string, Canvas> _canvasMap = [];
        /// <summary>
        /// Only wires events here; nothing is shown until Initialize receives a DataItem.
        /// </summary>
        public SimulationUIViewModel(Diagram diagram, string instanceId, Window window, SimulationContainerViewModel containerViewModel)
        {
            _diagram = diagram;
            UiWindow = window;
            _instanceId = instanceId;
            InitionGraphicEvent(_diagram);
            containerViewModel.CompileSucceedAction += ContainerViewModel_CompileSucceedAction;
        }
        /// <summary>
        /// 绑定canvas相关事件
        /// </summary>
        /// <param name="canvas"></param>
        private void InitionGraphicEvent(Diagram canvas)
        {
            // Text edits on free-text elements are pushed to their bound parameter through
            // Canvas_TextChanged.
            canvas.TextChanged += Canvas_TextChanged;
            canvas.GetEditType += Canvas_GetEditType;
        }

        /// <summary>
        /// After each successful compile every bound control is reset from its parameter's
        /// defaultValue.
        /// </summary>
        private void ContainerViewModel_CompileSucceedAction()
        {
            SetDefaultValue();
        }

        /// <summary>
        /// 转换MapSetModel
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private MapSetModel GetMapSetModelByItem(DataItem item)
        {
            List<DataRelation> relationList;
            // No relation at all gives null, which Initialize logs as a failed start.
            if (!_currentService.TryGetDataRelationBySource(item.Id!, out relationList))
            {
                return null;
            }
            foreach (var relation in relationList)
            {
                ElementItem? targetElement;
                if (!_currentService.TryGetElementItem(relation.TargetId!, out targetElement))
                {
                    continue;
                }
                MapSetModel targetMap;
                // The target element's OwnerId is looked up as the map set that holds it.
                if (!_currentService.TryGetMapSet(targetElement.OwnerId!, out targetMap))
                {
                    continue;
                }
                //修改绘图区大小
                _frameMapId = targetElement.Id;
                TextReader reader = new StringReader(targetElement.ElementInfo);
                // ElementInfo is read as XML; if it cannot be parsed, Load throws and nothing in
                // this method catches it.
                var xDoc = XDocument.Load(reader);
                if (xDoc.Root!=null)
                {
                    var rect = xDoc.Root.Attribute("rect");
                    if (rect?.Value != null)
                    {
                        // Avalonia parses "x,y,width,height"; for example "0,0,800,600" raises
                        // ChangedSize with 800 by 600, and the offset is ignored.
                        var bound = Rect.Parse(rect.Value);
                        ChangedSize?.Invoke(new Size(bound.Width,bound.Height));
                    }
                }

                if (xDoc.Root != null)
                {
                    var fillPattern = xDoc.Root.Element("fillPattern");
                    if (fillPattern != null)
                    {
                        var fillColor1Attribute = fillPattern.Attribute("fillColor1");
                        // The signed integer is split into ARGB bytes; for example -16777216 is
                        // 0xFF000000, giving a=255 and r=g=b=0, because the arithmetic shift keeps
                        // the sign bits that the mask then cuts off.
                        if (int.TryParse(fillColor1Attribute?.Value, out var fillColor1Int))
                        {
                            var a1 = (byte)((fillColor1Int >> 24) & 0xFF);  // 取最高 8 位
                            var r1 = (byte)((fillColor1Int >> 16) & 0xFF);  // 第二组 8 位
                            var g1 = (byte)((fillColor1Int >> 8) & 0xFF);   // 第三组 8 位
                            var b1 = (byte)(fillColor1Int & 0xFF);          // 最低 8 位
                            _diagramColor = Color.FromArgb(a1, r1, g1, b1);
                        }
                        else
                        {
                            // Reached only for text that is not a valid int, such as 4294967295,
                            // which overflows int but fits uint; that value becomes 0xFFFFFFFF,
                            // and text that is not numeric at all leaves the colour unchanged.
                            if (uint.TryParse(fillColor1Attribute?.Value, out var fillColor1Hex))
                            {
                                _diagramColor = Color.FromUInt32(fillColor1Hex);
                            }
                        }
                    }
                }

                // Returning here ends the loop, so later relations are never examined.
                return targetMap.CloneSimulationData();
            }
            // Every relation failed to resolve an element or map set.
            return null;
        }

        //获取嵌套按钮ui
        private void GetNestefUI()
        {
            foreach (var item in _currentMapSetModel.ElementModels.Values)
            {
                DataItem mapSetData;
                if (!item.TryGetDataItem(out mapSetData))
                {
                    continue;
                }
                if (!SingleApp.Instance().CurrentWork.IsApplyStereotypes(mapSetData, "NestedUIConfig".ToStereotypeId()))  //是否应用了指定的Stereotypes
                {
                    continue;
                }
                DataProperty config;
                if (!mapSetData.TryGetDataProperty("config", out config))
                {
                    continue;
                }
                DataItem targetMap;
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(config.Value, out targetMap))
                {
                    continue;
                }

                if (targetMap.SchemaId.IsGeneralizationFrom("ImageSwitcher".ToSchemaId(), false))
                {
                    Canvas canvas = new();
                    // The instance id is set before InitData so the view model knows its instance
                    // while loading the item.
                    ImageSwitchViewModel ctrlScheduleViewModel = new() { InstanceId = _instanceId };
                    ctrlScheduleViewModel.InitData(targetMap);
                    ImageSwitchView ctrlSchedule = new() { DataContext = ctrlScheduleViewModel };
                    canvas.Children.Add(ctrlSchedule);
                    // Keyed by the element id so OpenDiagram can find the diagram element that
                    // gives the canvas its place and size.
                    _canvasMap.TryAdd(item.Id, canvas);
                }
                else if (targetMap.SchemaId.IsGeneralizationFrom("TimeSeriesChart".ToSchemaId(), false))
                {
                    var canvas = new Canvas();
                    TimeSeriesChart ctrlSchedule = new(targetMap, _instanceId);
                    canvas.Children.Add(ctrlSchedule);
                    _canvasMap.TryAdd(item.Id, canvas);
                }
            }
        }
        //设置绑定关系
        private void ElementBind()
        {
            foreach (var element in _currentMapSetModel.ElementModels)
            {
                DataItem item;
                if (!element.Value.TryGetDataItem(out item))
                {
                    continue;
                }
                //图片按钮
                if (item.SchemaId.IsGeneralizationFrom("ImageSwitcher".ToSchemaId(), false))
                {
                    // Only children that carry an associatedElement which resolves to a data item,
                    // and that also have an Image property, produce an entry.
                    _currentService.TryGetChildDataItemsByOwner(item.Id!, out var childItems);
                    foreach (var childItem in childItems)
                    {
                        if (childItem.TryGetDataProperty("associatedElement", out var associatedElement))
                        {
                            DataItem targetItem;
                            if (!_currentService.TryGetDataItem(associatedElement.Value!, out targetItem))
                            {
                                continue;
                            }
                            if (childItem.TryGetDataProperty("Image", out var image))
                            {
                                // The Image property is only tested for presence; its value is not
                                // stored.
                                ElementImage elementImage = new() { Element = element.Value, ModelId = targetItem.Id!, ActiveId = childItem.Id! };
                                _imageList.Add(elementImage);
                            }
                        }
                    }
                }
                else if (item.SchemaId.IsGeneralizationFrom("Button".ToSchemaId(), false))
                {
                    if (item.TryGetDataProperty("element", out var tempData))
                    {
                        DataItem data;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(tempData.Value, out data))
                        {
                            // Built with SendType Constant; a click switches it to OnceImmediately
                            // before sending.
                            SignalMessage signalMessage = new() { Id = data.Id, Name = data.Value, SendType = SignalSendType.Constant };
                            if (item.TryGetDataProperty("values", out var op))
                            {
                                // values holds parameter-item ids; each one needs an element
                                // property pointing to the signal parameter, and its optional
                                // value property becomes the RuntimeValue.
                                if (op.Value.IsGuids(out var parameterIds))
                                {
                                    var parameters = new List<SignalParameter>();
                                    foreach (var parameterId in parameterIds)
                                    {
                                        DataItem parameter;
                                        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(parameterId, out parameter))
                                        {
                                            continue;
                                        }
                                        if (!parameter.TryGetDataProperty("element", out var taegetId))
                                        {
                                            continue;
                                        }
                                        DataItem targetdata;
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(taegetId.Value, out targetdata))
                                        {
                                            var scenarioSignalParameter = new SignalParameter() { Id = targetdata.Id, Name = targetdata.Value };
                                            if (parameter.TryGetDataProperty("value", out var value))
                                            {
                                                scenarioSignalParameter.RuntimeValue = value.Value;
                                            }
                                            parameters.Add(scenarioSignalParameter);
                                        }
                                    }
                                    // With no resolved parameters the message keeps its Parameters
                                    // unset.
                                    if (parameters.Count > 0)
                                    {
                                        signalMessage.Parameters = [.. parameters];
                                    }
                                }
                            }
                            // The indexer overwrites, so a repeated element id keeps the last
                            // message built.
                            signalDic[element.Value.Id!] = signalMessage;
                        }
                    }
                }
                else if (item.SchemaId.IsGeneralizationFrom("RadioButton".ToSchemaId(), false))
                {
                    // A radio button takes its binding from the element it is attached to
                    // (AttachId), reading that element's feature property rather than one of its
                    // own.
                    if (_currentMapSetModel.ElementModels.TryGetValue(element.Value.AttachId, out ElementItem targetItem))
                    {
                        var tempItem = new DataItem();
                        if (targetItem.TryGetDataItem(out tempItem))
                        {
                            if (tempItem.TryGetDataProperty("feature", out var featureData))
                            {
                                if (!_bindingDic.ContainsKey(featureData.Value!))
                                {
                                    _bindingDic[featureData.Value!] = [];
                                }
                                // Radio buttons attached to elements with the same feature collect
                                // under one parameter, which lets them act as a group for that
                                // value.
                                _bindingDic[featureData.Value!].Add(element.Value.Id!);
                            }
                        }
                    }
                }
                else
                {
                    // Every other schema with an element property is bound by that property's
                    // value, which labels, sliders, combo boxes and check boxes all rely on.
                    if (item.TryGetDataProperty("element", out var propertyTemp))
                    {
                        if (!_bindingDic.ContainsKey(propertyTemp.Value!))
                        {
                            _bindingDic[propertyTemp.Value!] = [];
                        }
                        _bindingDic[propertyTemp.Value!].Add(element.Value.Id!);
                    }
                }
            }
        }
        //打开
        private void OpenDiagram()
        {
            try
            {
                _diagram.ClearElement(false);
                Transform(_diagram, _currentMapSetModel);
                // The frame element supplies the window title and the range used in the next step.
                var title = _diagram.GetElement(_frameMapId);
                UiWindow.Title = title.Text;
                // Elements lying outside the frame shape are removed, so only the frame's contents
                // remain.
                _diagram.DeleteElementOutOfRange(title as IShape);
                //设置diagram
                _diagram.DisMargin = new Margin(0, 0, 0, 0);
                _diagram.DisMargin = new Margin(0, 0, 0, 0);
                if (_currentService.TryGetElementItem(title.ID, out var temp))
                {
                    TextReader reader = new StringReader(temp.ElementInfo);
                    var xDoc = XDocument.Load(reader);
                    if (xDoc.Root != null)
                    {
                        var rect = xDoc.Root.Attribute("rect");
                        if (rect?.Value != null)
                        {
                            var bound = Rect.Parse(rect.Value);
                            // For a rect of 400 by 300 this gives DisplayWidth 401, DisplayHeight
                            // 301, Width 400 and Height 270.
                            _diagram.DisplayWidth = (int)bound.Width + 1;
                            _diagram.DisplayHeight = (int)bound.Height + 1;
                            _diagram.Width = (int)bound.Width;
                            _diagram.Height = (int)bound.Height-30;
                        }
                    }
                }
                // Placed once the display is the frame's size, so Top centres the frame in it.
                _diagram.SetShapeLocation(title as IShape, PositionAllType.Top, new Point());
                // The frame and the window both move up by the same 30 units that were taken off
                // the diagram Height.
                title.MoveElement(0,-30);
                UiWindow.Height -= 30;
                // OpenDiagram is the only place that sets SimulationUI; RefreshElementValue and
                // Stop set the permission back to Null.
                _diagram.PermissionType = PermissionType.SimulationUI;
                // If the window has no Canvas named ContentArea, the nested canvases are still
                // sized but never added.
                var container = UiWindow.FindControl<Canvas>("ContentArea");
                foreach (var kv in _canvasMap)
                {
                    var control = kv.Value;
                    var element = _diagram.GetElement(kv.Key);
                    // The element's first diagram position is used as the canvas's top-left
                    // corner.
                    var point = element.GetDiagramPos()[0];
                    Canvas.SetLeft(control, point.X);
                    Canvas.SetTop(control, point.Y);
                    if (element is IShape shape)
                    {
                        Size layoutSize = shape.Size;
                        control.Background = new SolidColorBrush(Color.Parse("#F7F7F7"));
                        control.Height = layoutSize.Height;
                        control.Width = layoutSize.Width;
                        // Children[0] is the single view added in GetNestefUI; it is sized to fill
                        // the shape as well.
                        control.Children[0].Width = layoutSize.Width;
                        control.Children[0].Height = layoutSize.Height;
                    }
                    container?.Children.Add(control);
                }
                _diagram.DesignMode = false;
                _diagram.Invalidate();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="mapSetModel"></param>
        /// <param name="isClone"></param>
        private void Transform(Diagram diagram,MapSetModel mapSetModel, bool isClone = false)
        {
            var elements = new List<IElement>();
            foreach (var item in mapSetModel.ElementModels.Values)
            {
                try
                {
                    // Elements without an ElementType have the gray font colour swapped for
                    // DimGray. The text is matched in its &quot;-escaped form because that is how
                    // it appears inside ElementInfo.
                    if (item.ElementType == null && item.ElementInfo.Contains("FontColor&quot;:&quot;Gray"))
                    {
                        item.ElementInfo = item.ElementInfo.Replace("FontColor&quot;:&quot;Gray", "FontColor&quot;:&quot;DimGray");
                    }
                    var element = CustomizationCache.CreateElement(item.ElementType, item.ElementInfo);
                    if (element != null)
                    {
                        if (isClone)
                        {
                            element.DiagramID = diagram.DiagramID;
                        }
                        elements.Add(element);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Elements are added in the map set's enumeration order.
            diagram.AddElements([.. elements]);
        }
        /// <summary>
        /// Removing each handler before adding it keeps a single subscription even if this runs
        /// more than once. The radio case is tested before the check-box case, so if a radio button
        /// is also a SimCheckBox it takes the radio branch.
        /// </summary>
        private void EventBinding()
        {
            //图形事件绑定
            var temp = _diagram.GetAllElement(false);
            foreach (var element in temp.FindAll(c => c is BaseUI))
            {
                if (element is SimButton simButton)
                {
                    simButton.ButtonClicked -= SimButton_ButtonClicked;
                    simButton.ButtonClicked += SimButton_ButtonClicked;
                }
                else if (element is SimRadioButton simRadioButton)
                {
                    simRadioButton.CheckedChanged -= RadioButton_CheckedChanged;
                    simRadioButton.CheckedChanged += RadioButton_CheckedChanged;
                }
                else if (element is SimCheckBox simCheckBox)
                {
                    // Finds the parameter whose element list contains this check box; an unbound
                    // check box gets no handler.
                    var binding = _bindingDic.Where(c => c.Value.Contains(element.ID)).Select(d => new { key = d.Key }).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(binding?.key))
                    {
                        continue;
                    }
                    DataItem prameter;
                    if (!_currentService.TryGetDataItem(binding.key, out prameter))
                    {
                        continue;
                    }
                    if (!prameter.TryGetDataProperty("type", out DataProperty type))
                    {
                        continue;
                    }

                    DataItem dataTypeItem;
                    if (!_currentService.TryGetDataItem(type.Value, out dataTypeItem))
                    {
                        continue;
                    }
                    // A check box is wired only when its parameter's type item has the value
                    // Boolean and the parameter has a defaultValue.
                    if (dataTypeItem.Value != "Boolean")
                    {
                        continue;
                    }
                    if (!prameter.TryGetDataProperty("defaultValue", out var defaultValue))
                    {
                        continue;
                    }
                    // Text that is not "true" or "false" in any case leaves b false, so the box
                    // starts unchecked.
                    bool.TryParse(defaultValue.Value, out bool b);
                    simCheckBox.Checked = b;
                    simCheckBox.CheckedChanged -= CheckBox_CheckedChanged;
                    simCheckBox.CheckedChanged += CheckBox_CheckedChanged;
                }
                else if (element is SimComboBox simComboBox)
                {
                    simComboBox.SelectedIndexChanged -= ComboBox_SelectedIndexChanged;
                    simComboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
                }
                else if (element is SimSlider simSlider)
                {
                    simSlider.ValueChanged -= Slider_ValueChanged;
                    simSlider.ValueChanged += Slider_ValueChanged;
                }
            }
        }
        /// <summary>
        /// Each of the four control kinds gets ReadOnly set to the given flag; buttons, combo boxes
        /// and text elements are left as they are. Initialize calls it with true.
        /// </summary>
        private void SetUIEnable(bool enabled)
        {
            var temp = _diagram.GetAllElement(false);
            foreach (var element in temp)
            {
                if (element is SimCheckBox simCheckBox)
                {
                    simCheckBox.ReadOnly = enabled;
                }
                else if (element is SimRadioButton simRadioButton)
                {
                    simRadioButton.ReadOnly = enabled;
                }
                else if (element is SimSlider simSlider)
                {
                    simSlider.ReadOnly = enabled;
                }
                else if (element is SimProgressBar simProgressBar)
                {
                    simProgressBar.ReadOnly = enabled;
                }
            }
        }
        /// <summary>
        /// Finds the parameter bound to the element and sends the new value to DataCenter for this
        /// instance with the scope "All". Nothing is sent when the element is unbound, the
        /// parameter is missing, or its type property is missing or does not resolve.
        /// </summary>
        private void SetParameter(string elementId, string value)
        {
            var binding = _bindingDic.Where(c => c.Value.Contains(elementId)).Select(d => new { key = d.Key }).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(binding?.key))
            {
                return;
            }
            DataItem prameter;
            if (!_currentService.TryGetDataItem(binding.key, out prameter))
            {
                return;
            }
            if (prameter.TryGetDataProperty("type", out DataProperty type))
            {
                //判断数据类型
                DataItem dataTypeItem;
                if (_currentService.TryGetDataItem(type.Value, out dataTypeItem))
                {
                    // The resolved type item is checked only for existence; the value is sent as
                    // the string the caller passed.
                    DataCenter.Instance.UpdateDataByParameterId(_instanceId, prameter.Id, "All", value);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Called for parameter changes in the running simulation; every element bound to a changed
        /// parameter is refreshed. Real values are rounded to five decimals, so 3.1415926535 shows
        /// as 3.14159; other types use ToString, and a null RuntimeValue passes null.
        /// </summary>
        private void Instance_ParameterChangedAction(string instanceId, List<SceneData> datas)
        {
            foreach (var data in datas)
            {
                foreach (var parameter in data.ContextParameters)
                {
                    List<string> elementIds;
                    if (!_bindingDic.TryGetValue(parameter.Id, out elementIds))
                    {
                        continue;
                    }
                    if (elementIds is null)
                    {
                        continue;
                    }
                    foreach (var elementId in elementIds)
                    {
                        // An id with no element in the diagram yields null, which matches no case
                        // in RefreshElementValue, so nothing is written.
                        var element = _diagram.GetElement(elementId);
                        RefreshElementValue(element, parameter.Type == "Real" && parameter.RuntimeValue != null ? Math.Round((double)parameter.RuntimeValue, 5).ToString() : parameter.RuntimeValue?.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Notifications may arrive on any thread, so off the UI thread the call re-posts itself to
        /// the UI dispatcher and returns. The body therefore always runs on the UI thread, and
        /// there it sets the permission to Null without restoring SimulationUI.
        /// </summary>
        private void RefreshElementValue(IElement element, string value)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(
                    () => { RefreshElementValue(element, value); });
                return;
            }
            _diagram.PermissionType =  PermissionType.Null;
            switch (element)
            {
                case SimLabel label:
                    label.SetText(string.Empty, value);
                    break;
                case SimTextField textField:
                    textField.SetText(string.Empty, value);
                    break;
                case SimSlider slider:
                    // Text that is not a number leaves the slider, and likewise the progress bar
                    // below, unchanged.
                    if (float.TryParse(value, out var sliderValue))
                        slider.Value = sliderValue;
                    break;
                case SimProgressBar progressBar:
                    if (float.TryParse(value, out var progressValue))
                        progressBar.Value = progressValue;
                    break;
                case SimComboBox comBox:
                    // The combo box text is set directly, even if it matches none of its items.
                    comBox.Text = value;
                    break;
                case SimRadioButton radioButton:
                    SetRadioButtonValue(radioButton, value);
                    break;
                case SimCheckBox checkBox:
                    SetElementValue(checkBox, value);
                    break;
            }
        }

        /// <summary>
        /// bool.TryParse is tried first, ignoring case, so "True" or "false" work; otherwise "1"
        /// checks the box and any other integer unchecks it. Text that is neither, such as "yes",
        /// leaves the box as it was.
        /// </summary>
        private void SetElementValue(SimCheckBox ctrl,string value)
        {
            if (bool.TryParse(value, out var boolValue))
            {
                ctrl.Checked = boolValue;
            }
            else if (int.TryParse(value, out var intValue))
            {
                ctrl.Checked = intValue == 1 ? true : false;
            }

        }
        /// <summary>
        /// Only a radio button whose Text equals the value is checked; radio buttons whose text
        /// differs are not changed here.
        /// </summary>
        private void SetRadioButtonValue(SimRadioButton radioButton, string value)
        {
            if (radioButton.Text == value)
            {
                radioButton.SetChecked(true, false);
            }
        }
        /// <summary>
        /// Resets every bound control from its parameter's defaultValue display text, using an
        /// empty string when there is none. Check boxes and radios fall back to unchecked when the
        /// text is not a bool, sliders need a float, progress bars need an int (so "0.5" leaves one
        /// unchanged), and any other element simply gets the text.
        /// </summary>
        private void SetDefaultValue()
        {
            foreach (var kv in _bindingDic)
            {
                DataItem parameterDataItem;
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(kv.Key, out parameterDataItem))
                {
                    continue;
                }
                string value;
                ValueCategory category;
                if (!parameterDataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out value, out category))
                {
                    value = string.Empty;
                }
                foreach (var elementId in kv.Value)
                {
                    var element = _diagram.GetElement(elementId);
                    if (element != null)
                    {
                        if (element is SimCheckBox simCheckBox)
                        {
                            if (bool.TryParse(value, out var result))
                            {
                                simCheckBox.Checked = result;
                            }
                            else
                            {
                                simCheckBox.Checked = false;
                            }
                        }
                        else if (element is SimRadioButton simRadioButton)
                        {
                            if (bool.TryParse(value, out var result))
                            {
                                simRadioButton.Checked = result;
                            }
                            else
                            {
                                simRadioButton.Checked = false;
                            }
                        }
                        else if (element is SimSlider slider)
                        {
                            if (float.TryParse(value, out var result))
                            {
                                slider.Value = result;
                            }
                        }
                        else if (element is SimProgressBar progressBar)
                        {
                            if (int.TryParse(value, out var result))
                            {
                                progressBar.Value = result;
                            }

                        }
                        else
                        {
                            element.Text = value;
                        }
                    }
                    // Runs once per bound element id, including ids with no element in the
                    // diagram.
                    _diagram.Invalidate();
                }
            }
        }
        /// <summary>
        /// The stored message itself is changed to OnceImmediately, so it stays that way for later
        /// clicks. It is sent on a thread-pool task so the UI thread does not wait for
        /// SchedulingMQ.
        /// </summary>
        private void SimButton_ButtonClicked(SimButton obj)
        {
            if (obj == null)
            {
                return;
            }
            IElement element = obj as IElement;
            if (element != null)
            {
                SignalMessage signalMessage;
                if (signalDic.TryGetValue(element.ID, out signalMessage))
                {
                    signalMessage.SendType = SignalSendType.OnceImmediately;
                    Task.Run(() =>
                    {
                        SchedulingMQ.SendMessage(_instanceId, new SignalMessageEventArg() { Sender = Key, Message = signalMessage });
                    });
                }
            }
        }
        private bool Canvas_GetEditType(IElement arg)
        {
            // Returns false only for text fields and text areas, and true for every other element.
            return arg is not SimTextField && arg is not SimTextArea;
        }
        /// <summary>
        /// The radio button's Text is sent as the value, which is the same text SetRadioButtonValue
        /// compares against when values come back.
        /// </summary>
        private void RadioButton_CheckedChanged(SimCheckBox obj)
        {
            SetParameter(obj.ID, obj.Text);
        }
        private void Slider_ValueChanged(IBar arg1, float arg2)
        {
            // The float is sent in its ToString form; values from non-slider bars are ignored.
            if (arg1 is SimSlider slider)
                SetParameter(slider.ID, arg2.ToString());
        }
        private void ComboBox_SelectedIndexChanged(SimComboBox obj)
        {
            SetParameter(obj.ID, obj.Text);
        }
        private void CheckBox_CheckedChanged(SimCheckBox obj)
        {
            // Checked.ToString gives "True" or "False", which SetElementValue and SetDefaultValue
            // read back with bool.TryParse.
            SetParameter(obj.ID, obj.Checked.ToString());
        }
        /// <summary>
        /// Only AloneText elements are handled. The bound parameter is checked here, and
        /// SetParameter repeats the same lookup before sending.
        /// </summary>
        private void Canvas_TextChanged(IElement obj)
        {
            if (obj is AloneText text)
            {
                var binding = _bindingDic.Where(c => c.Value.Contains(text.ID)).Select(d => new { key = d.Key }).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(binding?.key))
                {
                    return;
                }
                DataItem prameter;
                if (!_currentService.TryGetDataItem(binding.key, out prameter))
                {
                    return;
                }
                SetParameter(obj.ID, obj.Text);
            }
        }

        /// <summary>
        /// For each selected element bound to a parameter, it sends a Constant signal whose Id is
        /// that parameter id and whose Name is the element's text; combo boxes also push their text
        /// as the parameter value.
        /// </summary>
        private void Diagram_SelectedElement(IElement[] obj, bool? arg2)
        {
            if (obj == null)
            {
                return;
            }
            foreach (var element in obj)
            {
                var scenarioId = _bindingDic.Where(c => c.Value.Contains(element.ID)).Select(d => new { key = d.Key }).FirstOrDefault()?.key;
                if (!string.IsNullOrWhiteSpace(scenarioId))
                {
                    var instanceId = _instanceId;
                    SchedulingMQ.SendMessage(instanceId, new SignalMessageEventArg
                    {
                        Sender = Key,
                        Message = new SignalMessage
                        {
                            SendType = SignalSendType.Constant,
                            Id = scenarioId,
                            Name = element.Text
                        }
                    });
                }
                if (element is SimComboBox)
                {
                    SetParameter(element.ID, element.Text);
                }
            }

        }

        public bool Build()
        {
            // Always reports success; building happens in Initialize.
            return true;
        }
        //通过事件总线传递构建数据
        public void Initialize(object dataItem)
        {
            if (dataItem is DataItem dataItem1)
            {
                _currentMapSetModel = GetMapSetModelByItem(dataItem1);
                if (_currentMapSetModel == null)
                {
                    Log.Error("UI初始化失败:" + GetType().Name + ".InitData");
                    return;
                }
                // Nested canvases must exist before OpenDiagram positions them, and ElementBind
                // must fill _bindingDic before EventBinding reads it for check boxes.
                GetNestefUI();
                ElementBind();
                OpenDiagram();
                EventBinding();
                SetUIEnable(true);
                // Removing the handler before adding it leaves one subscription even if Initialize
                // runs again.
                NotificationEventHub.ParameterChanged -= Instance_ParameterChangedAction;
                NotificationEventHub.ParameterChanged += Instance_ParameterChangedAction;
            }
        }

        public void Start()
        {
            // Does nothing once CloseWindow has cleared the window.
            UiWindow?.Show();
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Stop()
        {
            // Leaves the controls' permission at Null and hides the window without closing it, so
            // Start can show it again.
            _diagram.PermissionType = PermissionType.Null;
            UiWindow?.Hide();
        }

        public void CloseWindow()
        {
            UiWindow?.Close();
            // With the field cleared, later Start and Stop calls skip the window through their
            // null checks.
            UiWindow = null;
        }
    }
}
