/*
 * Holds the run-time state of one activity execution. This covers accept-event actions waiting on
 * signals, change expressions or delays, and the queues of node tasks that a polling loop runs one
 * step at a time. Register parks an accept-event action under its first trigger. FireSignalEvent,
 * FireChangeEvent and the scheduler's delay callback mark it ready again, then either queue it
 * (when the in-memory repository runs in parallel) or run it at once. The Push methods feed three
 * queues, which TriggerStep drains in order: breakpoints, then priority, then normal.
 * WaitAndExcuteQueue loops until nothing waits or is queued and then reports completion. Delay
 * expressions and change conditions are evaluated by messages to the scheduling engine, blocking
 * until it signals back.
 */
using Fuml.Semantics.Actions;
using Fuml.Semantics.Activities;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.Values;
using BelreVan.ScriptExcute;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Semantics.CommonBehavior;
using Fuml.Semantics.Loci.LociL1;
using Fuml.Elbenix.Environment;
using Fuml.Semantics.Loci.LociL3;
using Fuml.Semantics.Values;
using System.Text.Json;
using MelveRel.Engine.SchedulingEngine;
using System.Runtime.CompilerServices;

namespace Fuml.Elbenix.Repository.Model
{
    public sealed class ActivityMemoryRepository
    {   
        /// <summary>
        /// Waiting signal triggers, keyed by signal id, "@" and trigger port. For example, signal
        /// S1 on port p gives "S1@p", and on a null port gives "S1@". Each bag holds every action
        /// parked on that key.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentBag<TriggerEventTask>> signalDics = new ConcurrentDictionary<string, ConcurrentBag<TriggerEventTask>>();
        /// <summary>
        /// Waiting change triggers, mapping each parked task to its parsed change expression text.
        /// An entry leaves only when its expression evaluates true in FireChangeEvent, or through
        /// ClearWaiting or Stop.
        /// </summary>
        private readonly ConcurrentDictionary<TriggerEventTask, string> _dicChangeEvents = new ConcurrentDictionary<TriggerEventTask, string>();
        /// <summary>
        /// Timers grouped under an outer key. Any inner entry counts as pending work in
        /// IsStopChecked and WaitAndExcuteQueue, and Stop stops and disposes them all.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, System.Threading.Timer>> timerDics = new ConcurrentDictionary<string, ConcurrentDictionary<string, System.Threading.Timer>>();
      
        /// <summary>
        /// Normal task queue, served last by TriggerStep.
        /// </summary>
        private ConcurrentQueue<TriggerEventTask> ActivityQueue = new ConcurrentQueue<TriggerEventTask>();
        /// <summary>
        /// Priority queue, served after breakpoints but before the normal queue. PushTask routes
        /// here while isFirst is set, and elapsed delays push here directly.
        /// </summary>
        private ConcurrentQueue<TriggerEventTask> ActivityQueueVIP = new ConcurrentQueue<TriggerEventTask>();
        /// <summary>
        /// Tasks pushed by PushBreakTask; TriggerStep always serves these first.
        /// </summary>
        private ConcurrentQueue<TriggerEventTask> ActivityBreakPoints = new ConcurrentQueue<TriggerEventTask>();

        /// <summary>
        /// Interrupt actions keyed by node id. A later push for the same id replaces the earlier
        /// action.
        /// </summary>
        private ConcurrentDictionary<string,Action> InterruptedActions = new ConcurrentDictionary<string,Action>();

        /// <summary>
        /// The most recently dequeued task. WaitAndExcuteQueue finishes only after this task
        /// reports it is no longer running.
        /// </summary>
        private TriggerEventTask LastTask = null;
        private bool isRunning = false;
        private bool isPause = false;
        private bool isRunningStep = false;
        internal bool isFirst = false;
        private bool interruptedActionRunning = false;
        /// <summary>
        /// Count of queued tasks: incremented on each accepted push and decremented after each
        /// step. WaitAndExcuteQueue uses it both as the busy test and as the number of polls
        /// between automatic steps.
        /// </summary>
        int ActivityTaskNum = 0;
        
        public ActivityMemoryRepository(string activityId, JobContext context)
        {
            ActivityId = activityId;
            this.ActivityContext = context;
            IsMainActivity = false;

        }
        public string ActivityId { get; private set; }
        public JobContext ActivityContext { get; private set; }
        public bool IsMainActivity { get; set; }
        public EventOccurrence EventOccurrence { get; set; }
        /// <summary>
        /// 停止执行当前接收时间动作节点，将其添加到消息表中记录
        /// </summary>
        /// <param name="aeaa"></param>
        /// <param name="activations"></param>
        internal bool Register(AcceptEventActionActivation aeaa, ActivityNodeActivationList activations)
        {
            // Returns false only when the action belongs to another activity. Every other path
            // returns true, including triggers of none of the handled kinds, where nothing is
            // registered.
            if (aeaa.node.activity?.getXmiId() != ActivityId)
            {
                return false;
            }
            if (aeaa.node is Fuml.Syntax.Actions.AcceptEventAction aea)
            {
                // Only the first trigger of the action is considered; an action with no triggers
                // is left untouched.
                if (aea.trigger.Count > 0)
                {
                    if (aea.trigger[0].eventModel is SignalEvent se)
                    {
                        string signalId = se.signal?.getXmiId();
                        if (!string.IsNullOrEmpty(signalId))
                        {
                            // Lookup, add and store happen under one lock, so two registrations on
                            // the same key cannot each create a bag and overwrite the other's.
                            // FireSignalEvent removes under the same lock.
                            lock (signalDics)
                            {
                            signalDics.TryGetValue(signalId + "@" + aea.trigger[0].port, out ConcurrentBag<TriggerEventTask> taskBag);
                            if (taskBag == null)
                            {
                                taskBag = new ConcurrentBag<TriggerEventTask>();
                            }
                            taskBag.Add(new TriggerEventTask(aeaa, activations, ActivityContext));
                            signalDics[signalId + "@" + aea.trigger[0].port] = taskBag;
                            }
                            // Parks the action: it stays not ready and waiting until a matching
                            // signal sets IsReadyRun again.
                            aeaa.IsReadyRun = false;
                            aeaa.waiting = true;
                            return true;
                        }
                    }
                    else
                    {
                        if (aea.trigger[0].eventModel is ChangeEvent ce)
                        {
                            if (ce.changeExpression is LiteralString express)
                            {
                                // The expression is parsed here and stored as text;
                                // FireChangeEvent reparses it to find which variables it reads.
                                string expressValue = CollaborationScriptContent.Parsing(express.value).ToString();
                                TriggerEventTask triggerEvent = new TriggerEventTask(aeaa, activations, ActivityContext);
                                _dicChangeEvents.TryAdd(triggerEvent, expressValue);
                                aeaa.IsReadyRun = false;
                                aeaa.waiting = true;
                            }
                        }
                        else
                        {
                            if (aea.trigger[0].eventModel is TimeEvent te)
                            {
                                string tId = te.getXmiId();
                                //计算时间
                                string delayString = te.when?.expr?.value;
                                // ParseDelay yields milliseconds and throws when the time
                                // expression is null, empty or blank.
                                int delay = ParseDelay(delayString);
                                // An absolute time becomes a remaining delay. For example, a time
                                // of 5000 against RunTime 3000 is scheduled after 2000. If RunTime
                                // has already reached the time, nothing is scheduled and true is
                                // returned.
                                if (aeaa.IsAbsoluteTime)
                                {
                                    if (delay > SimulationTime.RunTime)
                                    {
                                        delay = (int)(delay - SimulationTime.RunTime);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    //相对时间保持不变
                                }
                                string activityId = aeaa.node?.activity.getXmiId();
                                DelayedEventTask eventTask = new DelayedEventTask(activityId, tId, aeaa, activations, te);
                                string sender = "";
                                // The delay goes to the scheduling engine as a fixed duration,
                                // with minimum equal to maximum. When it elapses, the callback
                                // ignores its argument and runs TimerCallBack with the captured
                                // task.
                                MelveRel.Engine.SchedulingEngine.MQ.DurationMessageEventArg eventArg = new()
                                {
                                    Sender = null,
                                    Message = new()
                                    {
                                        MinValue = delay,
                                        MaxValue = delay,
                                        CallBack = (v) => { TimerCallBack(eventTask); }
                                    }
                                };
                                MelveRel.Engine.SchedulingEngine.MQ.SchedulingMQ.SendMessage(sender, eventArg);
                            }
                        }
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Turns a delay text into milliseconds. A bare integer is taken as milliseconds, and an
        /// integer followed by ms, s, min or h is scaled by that unit. Anything else is sent to the
        /// calculation engine as a time script, and the integer answer is scaled. For example,
        /// "250" gives 250, "5s" gives 5000 and "2min" gives 120000.
        /// </summary>
        private int ParseDelay(string delayString)
        {
            // 实现解析延期字符串为毫秒数 检查并处理 ms s min h 四种情况 若只包含表达式则调用计算引擎求出结果
             if (string.IsNullOrWhiteSpace(delayString))
            {
                throw new ArgumentNullException("delayString不能为null");
            }

            delayString = delayString.Trim();
            int multiplier = 1;

            // 去除时间单位后缀并调整乘数
            string unit = "ms";
            string delayStringTrim = delayString;
            // ms is tested before s because "10ms" also ends with s.
            if (delayString.EndsWith("ms"))
            {
                delayStringTrim = delayString.Substring(0, delayString.Length - 2);
                multiplier = 1;
            }
            else if (delayString.EndsWith("s"))
            {
                unit = "s";
                delayStringTrim = delayString.Substring(0, delayString.Length - 1);
                multiplier = 1000;
            }
            else if (delayString.EndsWith("min"))
            {
                unit = "min";
                delayStringTrim = delayString.Substring(0, delayString.Length - 3);
                multiplier = 60000;
            }
            else if (delayString.EndsWith("h"))
            {
                unit = "h";
                delayStringTrim = delayString.Substring(0, delayString.Length - 1);
                multiplier = 3600000;
            }

            // 尝试解析为整数
            if (int.TryParse(delayString, out int value))
            {
                // 不含单位的字符串默认为ms
                return value;
            }

            // Reached when the whole text is not an integer. For example, "5s" fails the first
            // parse and succeeds here on "5", then is multiplied by 1000.
            if (int.TryParse(delayStringTrim, out int result))
            {
                return result * multiplier;
            }
            //  包含时间单位的字符串不为数字，可能是表达式，需要计算引擎来求解

            string key;
            int calValue;
            // The whole text, unit included, becomes the script. The result key joins ActivityId
            // with the parsed script, so the callback can pick its own value out of the result
            // dictionary.
            var scriptContent = CollaborationScriptContent.GteTimeScript(delayString);
            var context = CollaborationScriptContent.Parsing(scriptContent);
            var contextId = ActivityContext.InstanceId;
            key = $"{ActivityId}_{context}";
            // The calculation runs elsewhere, and this thread blocks on waitEvent, which travels
            // with the message, until the engine signals it. calValue is then read, and it stays 0
            // if the callback found no value under the key.
            AutoResetEvent waitEvent = new AutoResetEvent(false);
            calValue = 0;
            var calculationMessage = new MelveRel.Engine.SchedulingEngine.MQ.CalculationMessage()
            {
                Key = key,
                WaitEvent = waitEvent,
                CallBack = (result) =>
                {
                    if (result.TryGetValue(key, out object resultValue))
                    {
                        calValue = Convert.ToInt32(resultValue);
                    }
                }
            };
            var calculationMessageEventArg = new MelveRel.Engine.SchedulingEngine.MQ.CalculationMessageEventArg()
            {
                Sender = ActivityId,
                Message = calculationMessage
            };
            MelveRel.Engine.SchedulingEngine.MQ.SchedulingMQ.SendMessage(contextId, calculationMessageEventArg);
            waitEvent.WaitOne();
            return calValue * multiplier;
        }

        /// <summary>
        /// Holds everything TimerCallBack needs to resume one time-triggered accept-event action:
        /// the action, its activation list and the time event.
        /// </summary>
        private class DelayedEventTask
        {
            public string ActivityId { get; private set; }  
            public string Id { get; private set; }
            public AcceptEventActionActivation AcceptEventActionActivation { get; private set; }

            public ActivityNodeActivationList ActivityNodeActivationList { get; private set; }

            public TimeEvent TimeEvent { get; private set; }

            /// <summary>
            /// 抽象的时间事件
            /// </summary>
            public DelayedEventTask(string activityId, string id, AcceptEventActionActivation acceptEventActionActivation, ActivityNodeActivationList activations, TimeEvent timeEvent)
            {
                ActivityId = activityId;
                Id = id;
                this.AcceptEventActionActivation = acceptEventActionActivation;
                this.ActivityNodeActivationList = activations;
                this.TimeEvent = timeEvent;
            }

        }
        /// <summary>
        /// Runs when a scheduled delay elapses and marks the action ready. In parallel mode the
        /// action is queued as a priority task; otherwise it runs at once on the calling thread.
        /// </summary>
        private void TimerCallBack(object state)
        {
            DelayedEventTask eventTask = state as DelayedEventTask;
            lock (eventTask.Id)
            {
                eventTask.AcceptEventActionActivation.IsReadyRun = true;
                if (InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).IsParallelRunning)
                {
                    PushVIPTask(new TriggerEventTask(eventTask.AcceptEventActionActivation, eventTask.ActivityNodeActivationList, ActivityContext));
                }
                else
                {
                    eventTask.AcceptEventActionActivation.AutoRun(eventTask.ActivityNodeActivationList);
                }
            }
        }
        /// <summary>
        /// Evaluates a change condition through the scheduling engine, blocking until waitResult is
        /// signalled. An empty expression counts as true. A null result dictionary or a missing key
        /// leaves the result false, and a value that is not a bool makes the unboxing cast throw.
        /// </summary>
        private bool EvalCond(TriggerEventTask triggerEvent, string express)
        {
            if (string.IsNullOrEmpty(express))
                return true;
            string nodeId = triggerEvent.ActivityNodeActivation.node.getXmiId();
            bool result = false;
            AutoResetEvent waitResult = new AutoResetEvent(false);
            string contextId = ActivityContext.InstanceId;
            MelveRel.Engine.SchedulingEngine.MQ.CalculationMessageEventArg eventArg = new()
            {
                Sender = ActivityId,
                Context = ActivityContext.ContextId,
                Message = new()
                {
                    Key = ActivityId + "_" + express,
                    WaitEvent = waitResult,
                    CallBack = (resultDictionary) =>
                    {
                        if (resultDictionary != null && resultDictionary.TryGetValue(ActivityId + "_" + express, out object value))
                            result = (bool)value;
                    },
                    CalculationMessageType = MelveRel.Engine.SchedulingEngine.MQ.CalculationMessageType.EvalCond,
                    IsStateMachineOrActivity = true
                }
            };
            MelveRel.Engine.SchedulingEngine.MQ.SchedulingMQ.SendMessage(contextId, eventArg);
            waitResult.WaitOne();
            return result;
        }
        /// <summary>
        /// 触发通知
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fromPort"></param>
        /// <param name="eventOccurrence"></param>
        public void FireSignalEvent(string id, string fromPort, object eventOccurrence)
        {
            // The occurrence is kept for the woken actions to read. A null or empty id still
            // stores it but wakes nothing.
            EventOccurrence = (EventOccurrence)eventOccurrence;
            if (!string.IsNullOrEmpty(id))
            {
                string key = id + "@" + fromPort;
                if (!signalDics.ContainsKey(key))
                {
                    key = id + "@";
                }
                ConcurrentBag<TriggerEventTask> taskBag;
                bool found;
                lock (signalDics)
                {
                    // Removal shares Register's lock. A concurrent registration therefore either
                    // lands in the bag before removal and is fired, or starts a fresh bag that
                    // waits for the next signal.
                    found = signalDics.TryRemove(key, out taskBag);
                }
                if (found)
                {
                    foreach (var task in taskBag)
                    {
                        //注销消息注册表
                        if (task.ActivityNodeActivation is AcceptEventActionActivation aea)
                        {
                            aea.IsReadyRun = true;
                        }
                        // In parallel mode the task is queued for the polling loop; otherwise the
                        // action runs immediately on this thread.
                        if (InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).IsParallelRunning)
                        {
                            PushTask(task);
                        }
                        else
                        {
                            task.ActivityNodeActivation.AutoRun(task.ActivityNodeActivationList);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When the message carries no occurrence, this builds an anonymous Signal with one
        /// property per parameter, plus a signal instance holding the runtime values, and then
        /// fires as above.
        /// </summary>
        public void FireSignalEvent(MelveRel.Engine.SchedulingEngine.MQ.SignalMessage message)
        {
            if (message.EventOccurrence != null)
                FireSignalEvent(message.Id, message.FormPort, message.EventOccurrence);
            else
            {
                Fuml.Syntax.SimpleClassifiers.Signal signal = new();
                SignalInstance signalInstance = new SignalInstance();
                signalInstance.type = signal;
                if (message.Parameters != null)
                {
                    foreach (var item in message.Parameters)
                    {
                        Fuml.Syntax.Classification.Property property = new();
                        property.setName(item.Name);
                        property.setXmiId(item.Id);
                        signal.ownedMember.addValue(property);
                        ValueList value = new ValueList();
                        // int, double, float, string and bool map to the matching fUML values,
                        // with float and double both becoming RealValue. Any other type leaves the
                        // list empty, but the feature is still set, so the property exists without
                        // a value.
                        switch (item.RuntimeValue)
                        {
                            case int intValue:
                                int tempValue = intValue;
                                Fuml.Semantics.SimpleClassifiers.IntegerValue parm = new()
                                {
                                    value = tempValue
                                };
                                value.addValue(value.Count, parm);
                                break;
                            case double doubleValue:
                                double tempDoubleVal = doubleValue;
                                Fuml.Semantics.SimpleClassifiers.RealValue parmDouble = new()
                                {
                                    value = tempDoubleVal
                                };
                                value.addValue(value.Count, parmDouble);
                                break;
                            case float floatValue:
                                float tempFloatVal = floatValue;
                                Fuml.Semantics.SimpleClassifiers.RealValue parmRealFloat = new()
                                {
                                    value = tempFloatVal
                                };
                                value.addValue(value.Count, parmRealFloat);
                                break;
                            case string stringValue:
                                Fuml.Semantics.SimpleClassifiers.StringValue parmStr = new()
                                {
                                    value = stringValue
                                };
                                value.addValue(value.Count, parmStr);
                                break;
                            case bool boolValue:
                                bool tempBoolVal = boolValue;
                                Fuml.Semantics.SimpleClassifiers.BooleanValue parmBool = new()
                                {
                                    value = tempBoolVal
                                };
                                value.addValue(value.Count, parmBool);
                                break;
                            default:
                                break;
                        }
                        signalInstance.setFeatureValue(property, value, 0);
                    }
                }
                //创建一个事件实例和一个命名的属性添加到事件实例中作为信号的参数添加到事件实例中
                Fuml.Semantics.CommonBehavior.SignalEventOccurrence signalEventOccurrence = new()
                {
                    signalInstance = signalInstance
                };
                FireSignalEvent(message.Id, message.FormPort, signalEventOccurrence);
            }

        }
        /// <summary>
        /// 改变通知
        /// </summary>
        public void FireChangeEvent(List<string> paraNames)
        {
            List<TriggerEventTask> keysToRemove = new List<TriggerEventTask> { };
            foreach (var dicChangeEvent in _dicChangeEvents)
            {
                var scriptContent = CollaborationScriptContent.Parsing(dicChangeEvent.Value);
                string[] parameters = CollaborationParameters.GetVariableParameters(scriptContent.Body);
                foreach (string paraName in paraNames)
                {
                    if (parameters.Contains(paraName))
                    {
                        if (EvalCond(dicChangeEvent.Key, dicChangeEvent.Value))
                        {
                            if (dicChangeEvent.Key.ActivityNodeActivation is AcceptEventActionActivation aea)
                            {
                                aea.IsReadyRun = true;
                            }
                            if (InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).IsParallelRunning)
                            {
                                PushTask(dicChangeEvent.Key);
                            }
                            else
                            {
                                dicChangeEvent.Key.ActivityNodeActivation.AutoRun(dicChangeEvent.Key.ActivityNodeActivationList);
                            }
                            keysToRemove.Add(dicChangeEvent.Key);
                        }
                        // Stops after the first matching name, so a trigger is evaluated at most
                        // once per call even when several of its variables changed.
                        break;
                    }
                }
            }
            // Removal waits until the scan ends instead of changing the dictionary inside its own
            // foreach.
            keysToRemove.ForEach(key => { _dicChangeEvents.TryRemove(key, out _); }); // 一次删除多个
        }
        /// <summary>
        /// 是否本地已经运行完毕，剩余事件为等待事件
        /// 停止条件为信号列表为0，且活动任务数为0
        /// </summary>
        /// <returns></returns>
        public bool IsStopChecked()
        {
            bool result = false;
            result = signalDics.Count > 0 || _dicChangeEvents.Count > 0;

            if (!result)
            {
                foreach (var timerDic in timerDics.Values)
                {
                    if (timerDic.Keys.Count > 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            if (!result)
            {
                result = !ActivityQueueVIP.IsEmpty || !ActivityQueue.IsEmpty;
            }
            return !result;
        }

        internal void PushBreakTask(TriggerEventTask task)
        {
            // A task is dropped only when it belongs to another activity and the repository is
            // stopped. Otherwise it is counted and stamped with the current isFirst.
            if (task.ActivityId != ActivityId && !isRunning)
            {
                return; // 不属于当前上下文的任务，不入队 或者停止状态
            }
            ActivityTaskNum++;
            task.IsFirst = this.isFirst;
            ActivityBreakPoints.Enqueue(task);
        }
        internal void PushVIPTask(TriggerEventTask task)
        {
            if (task.ActivityId != ActivityId && !isRunning)
            {
                return; // 不属于当前上下文的任务，不入队 或者停止状态
            }
            ActivityTaskNum++;
            task.IsFirst = this.isFirst;
            ActivityQueueVIP.Enqueue(task);
        }
        internal void PushTask(TriggerEventTask task)
        {
            if (task.ActivityId != ActivityId && !isRunning)
            {
                return; // 不属于当前上下文的任务，不入队 或者停止状态
            }
            // Dropped when it has an activation that passes neither IsAllInputPinsTrue nor
            // IsAllIncomingEdgesTrue. It is kept if either check passes or if the activation is
            // null.
            if (task.ActivityNodeActivation!=null && ! task.ActivityNodeActivation.IsAllInputPinsTrue()
                && !task.ActivityNodeActivation.IsAllIncomingEdgesTrue())//如果满足节点条件则入队
            {
                return;
            }
            task.IsFirst = this.isFirst;
            // PushVIPTask does its own counting, so ActivityTaskNum is incremented here only in
            // the else branch.
            if (isFirst)
            {
                //属于优先执行
                PushVIPTask(task);
            }
            else
            {
                ActivityTaskNum++;
                ActivityQueue.Enqueue(task);
            }
        }
        /// <summary>
        /// Starting twice does nothing, and a fresh start also clears pause. Tasks run only through
        /// TriggerStep, which WaitAndExcuteQueue calls while isRunning holds.
        /// </summary>
        public void Start()
        {
            if (isRunning)
            {
                return;
            }

            isRunning = true;
            isPause = false;
        }
        public void Pause(bool isPausing = true)
        {
            isPause = isPausing;
        }
        /// <summary>
        /// While set, WaitAndExcuteQueue stops stepping on its own, leaving steps to explicit
        /// TriggerStep(true) calls made while paused.
        /// </summary>
        public void RunningStep(bool isRunStep = false)
        {
            isRunningStep = isRunStep;
        }
        /// <summary>
        /// Resets to idle: flags are cleared, waiting triggers and the task count are dropped, and
        /// each timer is stopped with Change(-1, -1) before disposal. Both queues are replaced with
        /// empty ones, this activity's entry keyed ContextId_ActivityId is removed from the
        /// in-memory repository, and the environment is cleared. Clearing isRunning also ends a
        /// running WaitAndExcuteQueue loop at its next check.
        /// </summary>
        public void Stop()  
        {
            isRunning = false;
            isPause = false;
            isFirst = false;
            signalDics.Clear();
            _dicChangeEvents.Clear();
            LastTask = null;
            ActivityTaskNum = 0;
            foreach (ConcurrentDictionary<string, System.Threading.Timer> timerDic in timerDics.Values)
            {
                foreach (var timer in timerDic.Values)
                {
                    timer.Change(-1, -1);
                    timer.Dispose();
                }
                timerDic.Clear();
            }
            timerDics.Clear();
            ActivityQueue = new ConcurrentQueue<TriggerEventTask>();
            ActivityQueueVIP = new ConcurrentQueue<TriggerEventTask>();
            InterruptedActions.Clear();
            InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).Activities.TryRemove(ActivityContext.ContextId + "_" + ActivityId, out _);
            EnvironmentManager.Clear();
        }
        public bool IsRunning()
        {
            return isRunning;
        }

        /// <summary>
        /// The activity has ended (an activity final node was reached): actions still waiting for
        /// signals, changes or times wait no longer.
        /// </summary>
        internal void ClearWaiting()
        {
            signalDics.Clear();
            _dicChangeEvents.Clear();
            // Only the inner timer sets are emptied, without disposal. The outer keys remain, but
            // an empty inner set counts as no pending timer in the stop checks.
            foreach (var timerDic in timerDics.Values)
                timerDic.Clear();
        }
        /// <summary>
        /// Runs at most one task, taken from breakpoints, then the priority queue, then the normal
        /// queue. It proceeds only while running and when isStep equals isPause: automatic steps
        /// need no pause, and manual steps need a pause. After each task the thread sleeps
        /// StepMilliseconds and the count drops by one.
        /// </summary>
        public void TriggerStep(bool isStep = false)
        {
            if (!isRunning || (isPause && !isStep) || (!isPause & isStep))
                return;
            if (ActivityBreakPoints.TryDequeue(out TriggerEventTask task))
            {
                // LastTask is recorded before running, so WaitAndExcuteQueue can wait for it to
                // finish.
                LastTask = task;
                task.TriggerNext();
                Thread.Sleep(InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).StepMilliseconds);
                ActivityTaskNum--;
            }
            else if (ActivityQueueVIP.TryDequeue(out TriggerEventTask taskVIP))
            {
                LastTask = taskVIP;
                taskVIP.TriggerNext();
                Thread.Sleep(InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).StepMilliseconds);
                ActivityTaskNum--;
            }
            else if (ActivityQueue.TryDequeue(out TriggerEventTask excutTask))
            {
                LastTask = excutTask;
                excutTask.TriggerNext();
                Thread.Sleep(InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).StepMilliseconds);
                ActivityTaskNum--;
            }
        }
        /// <summary>
        /// Polling loop that drives the activity until it is stopped or finishes. Each pass waits
        /// while a running breakpoint holds this activity and steps while tasks are pending. It
        /// keeps going while any trigger, timer, queued task or interrupt action remains, and
        /// returns once the last task has stopped and no interrupt action is in progress.
        /// </summary>
        public void WaitAndExcuteQueue()
        {
            int stepCount = 0;
            while (isRunning)
            {
                if (BreakPointController.TryExitsRunningBreakPoints(ActivityId))
                {
                    Thread.Sleep(InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).StepMilliseconds);
                    continue;
                }
                // With pending tasks and no manual stepping, one step runs every ActivityTaskNum
                // passes; for example, with 3 pending tasks every third pass calls TriggerStep.
                // While paused, TriggerStep() returns without running anything, so the loop only
                // sleeps.
                if (isPause || ActivityTaskNum > 0)
                {
                    if (ActivityTaskNum > 0 && !isRunningStep)
                    {
                        stepCount++;
                        if (stepCount >= ActivityTaskNum)
                        {
                            TriggerStep();
                            stepCount = 0;
                        }
                    }
                    Thread.Sleep(InMemoryRepositoryManage.GetInMemoryRepository(ActivityContext).StepMilliseconds);
                    continue;
                }
                //判断结束条件，condition为true采取结束执行
                if (signalDics.Count > 0|| _dicChangeEvents.Count >0)
                {
                    continue;
                }
                // Besides waiting signal and change triggers, timer entries, queued tasks and
                // pending interrupt actions also keep the loop going.
                bool temp = false;
                foreach (var timerDic in timerDics.Values)
                {
                    if (timerDic.Keys.Count > 0)
                    {
                        temp = true;
                        break;
                    }
                }
                if (!temp)
                {
                    temp = !(ActivityQueueVIP.IsEmpty && ActivityQueue.IsEmpty) || !InterruptedActions.IsEmpty;
                }

                if (temp)
                {
                    continue;
                }

                // Finishing needs a last task that has stopped running and no interrupt action in
                // progress. If no task ever ran, LastTask stays null and the loop polls until
                // stopped. Completion is reported to the scheduling engine only when that task is
                // an activity node, but the method returns either way.
                if (!interruptedActionRunning && LastTask != null && !LastTask.IsRunning)
                {
                    if(LastTask != null && LastTask.IsActivityNode)
                    {
                        string contextId = ActivityContext.InstanceId;
                        MelveRel.Engine.SchedulingEngine.MQ.ExecuteMessageEventArg execute = new()
                        {
                            Context = ActivityContext.ContextId,
                            State = MelveRel.Engine.SchedulingEngine.MQ.ExecuteState.Completed,
                            Sender = ActivityId,
                            Message = new() { Id = ActivityId }
                        };
                        MelveRel.Engine.SchedulingEngine.MQ.SchedulingMQ.SendMessage(contextId, execute);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// 中断源动作集合
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="nodeAction"></param>
        public void PushInterruptedAction(string nodeId, Action nodeAction)
        {
            // A stored action also keeps WaitAndExcuteQueue from finishing until
            // TriggerInterruptedAction takes it.
            InterruptedActions[nodeId] = nodeAction;
        }
        public void TriggerInterruptedAction(string nodeId)
        {
            // TryRemove makes each registered action run at most once. The flag spans the call so
            // WaitAndExcuteQueue cannot report completion mid-action; if the action throws, the
            // flag stays set.
            if (InterruptedActions.TryRemove(nodeId, out Action action))
            {
                interruptedActionRunning = true;
                action();
                interruptedActionRunning = false;
            }
        }
    }
}
