/*
 * Acts as the static hub between the data model and the host program. Host code assigns the public
 * callback properties, and BindingEvent hooks ValueChangedTriggerAction to EventService so that
 * field changes on a DataItem are passed to DataItemFieldUpdateAction and
 * RefreshModifyDataItemAction, unless PauseEventTrigger has cleared IsTrigger. Instance() creates
 * one DefaultApplication on first use. When that instance raises Initalized, six parallel tasks
 * load schema, perspective, customization, diagram, validation and node-order data into
 * CurrentWork. RedoUndoUpdateRecordingAction turns property changes into old/new snapshots for
 * RecordService, and both handlers look objects up through Instance().CurrentWork.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ServiceLocator;
using MelveRel.AppFrame.Core.ResourceService;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Application service singleton class
    /// </summary>
    public class SingleApp
    {
        /// <summary>
        /// Win32 psapi call that trims the current process working set; ReleaseMemory is its only
        /// caller here and ignores the returned status.
        /// </summary>
        [DllImport("psapi.dll")]
        private static extern int EmptyWorkingSet(IntPtr hwProc);

        /// <summary>
        /// 收集改变属性数据动作
        /// </summary>
        private static List<Action<object, ObjectChangedEventArgs>> actions = null;

        #region public Action

        /// <summary>
        /// 实际的修改动作
        /// </summary>
        public static Action<ElementItem> RefreshModifyMapElementAction { get; set; }
        /// <summary>
        /// 实际的增加动作
        /// </summary>
        public static Action<ElementItem> RefreshAddMapElementAction { get; set; }
        /// <summary>
        /// 实际的移除动作
        /// </summary>
        public static Action<ElementItem> RefreshRemoveMapElementAction { get; set; }

        /// <summary>
        /// 实际的修改数据项Action
        /// </summary>
        public static Action<DataItem> RefreshModifyDataItemAction { get; set; }

        /// <summary>
        /// 实际的增加数据项Action
        /// </summary>
        public static Action<DataItem> RefreshAddDataItemAction { get; set; }
        /// <summary>
        /// 实际的删除数据项Action
        /// </summary>
        public static Action<DataItem, ElementItem[], DataRelation[], BusinessModel> RefreshRemoveDataItemAction { get; set; }

        /// <summary>
        /// 实际的修改数据属性的Action
        /// </summary>
        public static Action<DataItem, DataProperty, string> RefreshPropertyDataAction { get; set; }

        /// <summary>
        /// 实际的增加关系的数据项Action
        /// </summary>
        public static Action<DataRelation, BusinessModel> RefreshAddRelationAction { get; set; }
        /// <summary>
        /// 实际的删除关系数据项Action
        /// </summary>
        public static Action<DataRelation[], BusinessModel> RefreshRemoveRelationAction { get; set; }

        /// <summary>
        /// 实际的增加图集元素
        /// </summary>
        public static Action<ElementItem, MapSetModel> RefreshAddElementAction { get; set; }
        /// <summary>
        /// 实际的修改图集元素
        /// </summary>
        public static Action<MapSetModel, ElementItem, ElementItem> RefreshModifyElementAction { get; set; }
        /// <summary>
        /// 实际的移除图集元素
        /// </summary>
        public static Action<ElementItem[], MapSetModel> RefreshRemoveElementAction { get; set; }
        /// <summary>
        /// 实际的移除图集元素之前的处理
        /// </summary>
        public static Action<MapSetModel> BeforeRemoveElementAction { get; set; }

        /// <summary>
        /// 实际替换图片的Action
        /// </summary>
        public static Action<string, byte[], byte[]> RefreshUpdateImageAction { get; set; }


        /// <summary>
        /// 修改数据项状态
        /// </summary>
        public static Action<DataItem, string, string, string> DataItemFieldUpdateAction { get; set; }

        /// <summary>
        /// 转移数据集合Action
        /// </summary>
        public static Action<DataItem[], MapSetModel[], DataRelation[], BusinessModel, BusinessModel> RefreshDataTransferAction { get; set; }
        /// <summary>
        /// Action进行项目改变时发生主程序动作的处理
        /// </summary>
        public static Action ObjectChangedAction { get; set; }

        /// <summary>
        /// Action进行项目验证通知发生主程序动作的处理
        /// </summary>
        public static Action<List<ValidationResult>, List<ValidationResult>> ValidationResultsAction { get; set; }

        #endregion

        /// <summary>
        /// 释放内存
        /// </summary>
        public static void ReleaseMemory()
        {
            // The native result is discarded and any exception, such as a failure to load
            // psapi.dll, is swallowed, so ReleaseMemory never throws and gives no sign of success.
            try
            {
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            }
            catch { }
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        public static void BindingEvent()
        {
            // Removing the handler before adding it means repeated BindingEvent calls leave at
            // most one subscription of this delegate; with default event semantics, removing a
            // handler that is not subscribed does nothing.
            EventService.Single().ObjectChangedHandler -= ValueChangedTriggerAction;
            EventService.Single().ObjectChangedHandler += ValueChangedTriggerAction;
        }

        /// <summary>
        /// 暂停事件触发
        /// </summary>
        public static void PauseEventTrigger()
        {
            // While IsTrigger is false, ValueChangedTriggerAction skips its whole body, including
            // ObjectChangedAction. Changes raised during the pause are dropped, not queued.
            IsTrigger = false;
        }

        /// <summary>
        /// 继续事件触发
        /// </summary>
        public static void ContinueEventTrigger()
        {
            // Only affects events raised after this call; nothing missed during the pause is
            // replayed.
            IsTrigger = true;
        }

        /// <summary>
        /// 是否触发修改动作
        /// </summary>
        internal static bool IsTrigger { get; private set; } = true;


        /// <summary>
        /// 撤销恢复后的信息记录更新
        /// </summary>
        private static Action<object, ObjectChangedEventArgs> RedoUndoUpdateRecordingAction = new Action<object, ObjectChangedEventArgs>
            ((object sender, ObjectChangedEventArgs e) =>
            {
                // Builds before/after snapshots for undo/redo recording. A change event with a
                // null or empty property name is ignored.
                if (string.IsNullOrEmpty(e.ObjectName)) return;
                // Property names not listed below fall through the switch and produce no record.
                switch (e.ObjectName)
                {
                    case "SourceId":
                    case "TargetId":
                        // The relation is looked up by Id in CurrentWork, so a DataRelation that
                        // is not registered there produces no record.
                        if (sender is DataRelation)
                        {
                            if (Instance().CurrentWork.TryGetDataRelationById((sender as DataRelation).Id, out var _dr))
                            {
                                // Both endpoints must be set on the stored relation; a relation
                                // with either end missing is not recorded.
                                if (!string.IsNullOrEmpty(_dr.SourceId) && !string.IsNullOrEmpty(_dr.TargetId))
                                {
                                    // Both snapshots start from Transform of the stored relation,
                                    // and only the endpoint named by ObjectName is then
                                    // overwritten on each.
                                    var oldDr = _dr.Transform();
                                    var newDr = _dr.Transform();
                                    if (e.ObjectName == "SourceId")
                                    {
                                        // A null old or new value becomes an empty string. For
                                        // example, OldValue null and NewValue "B" give
                                        // oldDr.SourceId "" and newDr.SourceId "B".
                                        oldDr.SourceId = ((e.OldValue ?? "").ToString());
                                        newDr.SourceId = ((e.NewValue ?? "").ToString());
                                    }
                                    else if (e.ObjectName == "TargetId")
                                    {
                                        oldDr.TargetId = ((e.OldValue ?? "").ToString());
                                        newDr.TargetId = ((e.NewValue ?? "").ToString());
                                    }
                                    // Endpoint changes are recorded with the AddRelation operation
                                    // type and the two relation snapshots.
                                    RecordService.Single().Record
                                        (new ValueChangedEventArgs(DataOpertationTypes.AddRelation, oldDr, newDr));
                                }
                            }
                        }
                        break;
                    case "Value":
                    case "SchemaId":
                    case "SortIndex":
                        // The changed Value, SchemaId or SortIndex is written into the old and new
                        // snapshots.
                        if (sender is DataItem)
                        {
                            // The stored item found by Id is used as the base, so every field
                            // other than the changed one comes from CurrentWork.
                            if (Instance().CurrentWork.TryGetDataItem((sender as DataItem).Id, out var di))
                            {
                                var _oldDataItem = di.Transform();
                                var _newDataItem = di.Transform();
                                if (e.ObjectName == "Value")
                                {
                                    _oldDataItem.Value = (e.OldValue ?? "").ToString();
                                    _newDataItem.Value = (e.NewValue ?? "").ToString();
                                }
                                else if (e.ObjectName == "SchemaId")
                                {
                                    _oldDataItem.SchemaId = (e.OldValue ?? "").ToString();
                                    _newDataItem.SchemaId = (e.NewValue ?? "").ToString();
                                }
                                else if (e.ObjectName == "SortIndex")
                                {
                                    // A null SortIndex becomes 0. Otherwise the text form goes
                                    // through int.Parse, so "3" gives 3, and non-numeric text
                                    // throws FormatException, which nothing in this handler
                                    // catches.
                                    _oldDataItem.SortIndex = e.OldValue == null ? 0 : int.Parse(e.OldValue.ToString());
                                    _newDataItem.SortIndex = e.NewValue == null ? 0 : int.Parse(e.NewValue.ToString());
                                }
                                // Value, SchemaId and SortIndex changes on a DataItem are all
                                // recorded as ModifyDataItem.
                                RecordService.Single().Record
                                    (new ValueChangedEventArgs(DataOpertationTypes.ModifyDataItem, _oldDataItem, _newDataItem));
                            }
                        }
                        else if (sender is DataProperty)
                        {
                            // For a DataProperty, the owning item is found through OwnerId, and
                            // the whole item is recorded rather than the property alone.
                            if (Instance().CurrentWork.TryGetDataItem((sender as DataProperty).OwnerId, out var di))
                            {
                                var _oldDataItem = di.Transform();
                                var _newDataItem = di.Transform();
                                // When the matching property is found, the old value is written
                                // onto that property of the item copy. The loop stops at the
                                // first matching Id.
                                for (int i = 0; i < _oldDataItem.DataProperties.Count; i++)
                                {
                                    if (_oldDataItem.DataProperties[i].Id == (sender as DataProperty).Id)
                                    {
                                        // A SchemaId change on a property matches neither branch,
                                        // so the property keeps its Transform value, but the
                                        // record below is still written.
                                        if (e.ObjectName == "Value")
                                        {
                                            _oldDataItem.DataProperties[i].Value = (e.OldValue ?? "").ToString();
                                        }
                                        else if (e.ObjectName == "SortIndex")
                                        {
                                            _oldDataItem.DataProperties[i].SortIndex = e.OldValue == null ? 0 : int.Parse(e.OldValue.ToString());
                                        }
                                        break;
                                    }
                                }
                                // Same search on the new snapshot, writing the new value into the
                                // matching property.
                                for (int i = 0; i < _newDataItem.DataProperties.Count; i++)
                                {
                                    if (_newDataItem.DataProperties[i].Id == (sender as DataProperty).Id)
                                    {
                                        if (e.ObjectName == "Value")
                                        {
                                            _newDataItem.DataProperties[i].Value = (e.NewValue ?? "").ToString();
                                        }
                                        else if (e.ObjectName == "SortIndex")
                                        {
                                            _newDataItem.DataProperties[i].SortIndex = e.NewValue == null ? 0 : int.Parse(e.NewValue.ToString());
                                        }
                                        break;
                                    }
                                }
                                // The property change is recorded as a ModifyDataItem of the
                                // owning item, with both full item snapshots.
                                RecordService.Single().Record
                                                        (new ValueChangedEventArgs(DataOpertationTypes.ModifyDataItem, _oldDataItem, _newDataItem));

                            }
                        }
                        break;
                    case "Caption":
                    case "Mark":
                        // Caption and Mark changes are recorded only for ElementItem senders that
                        // CurrentWork can find by Id.
                        if (sender is ElementItem)
                        {
                            if (Instance().CurrentWork.TryGetElementItem
                                ((sender as ElementItem).Id, out var _element))
                            {
                                // Local copier that fills a blank ElementItem field by field from
                                // the stored element. Mark is rebuilt as a new dictionary key by
                                // key, while ElementInfo is assigned as it stands.
                                Action<ElementItem, ElementItem> CopyElement = new Action<ElementItem, ElementItem>
                                    ((ElementItem oldObject, ElementItem newObject) =>
                                    {
                                        newObject.Id = oldObject.Id;
                                        newObject.OwnerId = oldObject.OwnerId;
                                        newObject.AttachId = oldObject.AttachId;
                                        newObject.BusinessId = oldObject.BusinessId;
                                        newObject.Caption = oldObject.Caption;
                                        newObject.DependId = oldObject.DependId;
                                        newObject.ElementType = oldObject.ElementType;
                                        newObject.Version = oldObject.Version;
                                        // Each copy gets its own Mark dictionary, so clearing or
                                        // refilling a snapshot's marks below leaves the live
                                        // element's Mark untouched.
                                        newObject.Mark = new Dictionary<string, string>();
                                        newObject.ElementInfo = oldObject.ElementInfo;

                                        foreach (var key in oldObject.Mark.Keys)
                                        {
                                            newObject.Mark[key] = oldObject.Mark[key];
                                        }
                                    });


                                // Element snapshots are built from new instances through
                                // CopyElement instead of Transform.
                                var _oldElementItem = new ElementItem();
                                var _newElementItem = new ElementItem();

                                CopyElement(_element, _oldElementItem);
                                CopyElement(_element, _newElementItem);

                                if (e.ObjectName == "Caption")
                                {
                                    // As with the other string fields, a null caption becomes an
                                    // empty string in the snapshot.
                                    _oldElementItem.Caption = (e.OldValue ?? "").ToString();
                                    _newElementItem.Caption = (e.NewValue ?? "").ToString();
                                }
                                else if (e.ObjectName == "Mark")
                                {
                                    // When OldValue is null, the old snapshot keeps the marks
                                    // copied from the current element.
                                    if (e.OldValue != null)
                                    {
                                        var oldMark = e.OldValue as Dictionary<string, string>;
                                        // Clearing first removes keys that exist only in the
                                        // current marks. For example, current marks {a, b} and old
                                        // marks {a} give an old snapshot of {a}.
                                        _oldElementItem.Mark.Clear();
                                        foreach (var key in oldMark.Keys)
                                        {
                                            _oldElementItem.Mark[key] = oldMark[key];
                                        }
                                    }
                                    // When NewValue is null, the new snapshot likewise keeps the
                                    // current element's marks.
                                    if (e.NewValue != null)
                                    {
                                        var newMark = e.NewValue as Dictionary<string, string>;
                                        _newElementItem.Mark.Clear();
                                        foreach (var key in newMark.Keys)
                                        {
                                            _newElementItem.Mark[key] = newMark[key];
                                        }
                                    }
                                }
                                // Caption and Mark changes are both recorded as ModifyElementItem.
                                RecordService.Single().Record
                               (new ValueChangedEventArgs(DataOpertationTypes.ModifyElementItem, _oldElementItem, _newElementItem));
                            }
                        }
                        break;
                }
            });

        /// <summary>
        /// 属性值改变触发的动作
        /// </summary>
        internal static Action<object, ObjectChangedEventArgs> ValueChangedTriggerAction = new Action<object, ObjectChangedEventArgs>
            ((object sender, ObjectChangedEventArgs e) =>
            {
                // Runs for every ObjectChangedHandler event once BindingEvent has subscribed it;
                // IsTrigger gates all of it.
                if (IsTrigger)
                {
                    //当前版本改变
                    ObjectChangedAction?.Invoke();

                    // ObjectChangedAction has already fired at this point, so even events with no
                    // property name count as a change for the host.
                    if (string.IsNullOrEmpty(e.ObjectName)) return;
                    switch (e.ObjectName)
                    {
                        // Only these six property names are forwarded; all other names stop after
                        // ObjectChangedAction.
                        case "SchemaId":
                        case "Value":
                        case "SourceId":
                        case "TargetId":
                        case "SortIndex":
                        case "State":
                            // Only DataItem senders are forwarded, so DataRelation or DataProperty
                            // changes with these names reach only ObjectChangedAction.
                            if (sender is DataItem)
                            {
                                // The instance stored in CurrentWork, not the sender itself, is
                                // passed to the host callbacks. An item that is not found there is
                                // skipped.
                                if (Instance().CurrentWork.TryGetDataItem((sender as DataItem).Id, out var _dataItem))
                                {
                                    // The arguments are the property name, then the new value,
                                    // then the old value. Nulls stay null here, unlike the empty
                                    // strings used by the record builder.
                                    DataItemFieldUpdateAction?.Invoke(_dataItem, e.ObjectName,
                                        e.NewValue?.ToString(), e.OldValue?.ToString());
                                    // The host's field-update callback runs before the general
                                    // modify refresh for the same item.
                                    RefreshModifyDataItemAction?.Invoke(_dataItem);
                                }

                            }
                            break;
                    }
                }
            });

        #region Application Instance

        /// <summary>
        /// 应用程序变量
        /// </summary>
        private static IApplicationService _inst = null;

        /// <summary>
        /// 默认实现的应用程序接口
        /// </summary>
        private class DefaultApplication : AbstractApplication
        {
            /// <summary>
            /// Wires the resource manager's sub-services, each rooted under
            /// SydevikEnvironment.BaseDirectory. Images use the base directory itself; schema,
            /// customization, validation and node order use Configer; perspectives and diagrams use
            /// the configured subdirectories; auxiliary resources use Profiles.
            /// </summary>
            public DefaultApplication()
            {
                ResourceManager = new ResourceManagerService();
                (ResourceManager as _IResourceManagerService).ImageService = new ImageFileResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, ""));
                (ResourceManager as _IResourceManagerService).SchemaService = new SchemaFileResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer"));
                (ResourceManager as _IResourceManagerService).PerspectiveService = new PerspectiveResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.PerspectivesDirectory));
                (ResourceManager as _IResourceManagerService).CustomizaitonService = new CustomizationResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer"));
                (ResourceManager as _IResourceManagerService).ValidationResourceService = new ValidationResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer"));
                (ResourceManager as _IResourceManagerService).MetaDiagramService = new MetaDiagramResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory));
                (ResourceManager as _IResourceManagerService).NodeOrderFileResourceService = new NodeOrderFileResourceService(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer"));
                (ResourceManager as _IResourceManagerService).AuxiliaryResourcesService = new AuxiliaryResourcesService(Path.Combine(SydevikEnvironment.BaseDirectory, "Profiles"));

                // These managers are only constructed here; InitalizeService below initializes
                // only the resource manager.
                PluginManager = new PluginManager();
                OperationManager = new OperationManagerService();
                CurrentWork = new CurrentService();
                CurrentLisence = new LisenceService("");
            }

            /// <summary>
            /// The order matters: Initalizing, then resource manager setup, then Initalized. The
            /// loaders attached in Instance() run on Initalized, so the resource services are
            /// already set up when they read.
            /// </summary>
            public override void InitalizeService()
            {
                Initalizing?.Invoke(this, EventArgs.Empty);
                (ResourceManager as IService)?.InitalizeService();
                Initalized?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Mirrors InitalizeService: Releasing, then the resource manager release, then
            /// Released.
            /// </summary>
            public override void ReleaseService()
            {
                Releasing?.Invoke(this, EventArgs.Empty);
                (ResourceManager as IService)?.ReleaseService();
                Released?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 单件实现应用服务
        /// </summary>
        /// <returns>应用服务实例</returns>
        public static IApplicationService Instance()
        {
            // Creation is deferred to the first call. This method only attaches the Initalized
            // handler; the data loads run when a caller invokes InitalizeService on the returned
            // instance.
            if (_inst == null)
            {
                _inst = new DefaultApplication();
                ((IService)_inst).Initalized += new EventHandler((o, e) =>
                {
                    // The six loaders run as separate tasks, so the Change calls on CurrentWork
                    // may run at the same time from different threads.
                    var tasks = new List<Task>();
                    //Action行为1初始化工具集信息
                    var t1 = Task.Factory.StartNew(
                        new Action(() =>
                        {
                            // Each loader catches its own exceptions and writes only the message
                            // to the console. A failed load leaves that part of CurrentWork
                            // unchanged, does not stop the others, and keeps WaitAll from
                            // throwing.
                            try
                            {
                                // The result of the as cast is dereferenced directly, so a missing
                                // or differently typed SchemaService causes a
                                // NullReferenceException, which the catch below handles.
                                var itemE = (_inst.ResourceManager?.SchemaService as SchemaFileResourceService).GetFullShcemaModel();
                                _inst.CurrentWork.ChangeSchema(itemE);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }));
                    //Action行为2初始化当前应用集信息
                    var t2 = Task.Factory.StartNew(
                        new Action(() =>
                        {
                            try
                            {
                                // Perspective items are loaded through PerspectiveService in the
                                // same way and pushed into CurrentWork.
                                var itemE = (_inst.ResourceManager?.PerspectiveService as PerspectiveResourceService).GetFullPerspectiveItems();
                                _inst.CurrentWork.ChangePerspective(itemE);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }));
                    //Action行为3初始化自定义业务集
                    var t3 = Task.Factory.StartNew(
                        new Action(() =>
                        {
                            try
                            {
                                // Customization items come from CustomizaitonService, which is
                                // rooted at Configer.
                                var itemE = (_inst.ResourceManager?.CustomizaitonService as CustomizationResourceService).GetFullCustomizationItems();
                                _inst.CurrentWork.ChangeCustomization(itemE);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }));
                    //Action行为4初始化元图模型
                    var t4 = Task.Factory.StartNew(
                        new Action(() =>
                        {
                            try
                            {
                                // The diagram model is read from the DiagramMode property rather
                                // than loaded by a method call.
                                var itemE = (_inst.ResourceManager?.MetaDiagramService as MetaDiagramResourceService).DiagramMode;
                                _inst.CurrentWork?.ChangeDiagram(itemE);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }));
                    //Action行为5初始化验证器模型
                    var t5 = Task.Factory.StartNew(
                        new Action(() =>
                        {
                            try
                            {
                                // The validation suite comes from ValidationResourceService, which
                                // is rooted at Configer.
                                var itemE = (_inst.ResourceManager?.ValidationResourceService as ValidationResourceService).GetFullValidationSuite();
                                _inst.CurrentWork?.ChangeValidationMode(itemE);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }));

                    //Action行为6初始化默认结点位置
                    var t6 = Task.Factory.StartNew(
                    new Action(() =>
                    {
                        try
                        {
                            //Configer / default.nog
                            var filePath = Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", "default.nog");
                            // The node-order service is called with a full file path instead of
                            // reading from its own root directory.
                            var itemE = (_inst.ResourceManager?.NodeOrderFileResourceService
                                as NodeOrderFileResourceService).ReadFrom(filePath);
                            _inst.CurrentWork.ChangeOrder(itemE);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }));

                    // The tasks already started when they were created; adding them to the list
                    // only collects them for WaitAll and does not set their order.
                    tasks.Add(t1);
                    tasks.Add(t2);
                    tasks.Add(t3);
                    tasks.Add(t4);
                    tasks.Add(t5);
                    tasks.Add(t6);

                    // Blocks the thread that raised Initalized, so InitalizeService returns only
                    // after all six loads have finished or failed.
                    Task.WaitAll(tasks.ToArray());
                });
            }
            // Later calls return this same instance without attaching the Initalized handler
            // again.
            return _inst;
        }
        #endregion
    }
}
