/*
 * Routes send requests by their type string. The model types (Invoke, SendSignal, ExitPoint,
 * Changing, Activity, Interaction, Statemachine, SubStatemachine) either run a script, post
 * messages to SchedulingMQ under the state machine's instance id, or schedule a delayed event. The
 * SCXML types (empty, the W3C processor URI, scxml, at, after) pick an I/O processor by target and
 * queue an event now or after a delay, and DurationConstraint turns a "min..max" range into a
 * duration request. Delayed events go through CreateTimer, which keeps one Timer per send id in a
 * dictionary shared with Cancel and ClearTimer. The scheduler later runs TimerCallBack, which
 * delivers only if the sending state is still active.
 */
namespace MelveRel.Engine.Scxml2.Env;

using MelveRel.Engine.Scxml2.Model;
using BelreVan.ScriptExcute;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.MQ;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Timer = System.Threading.Timer;
using System;

/// <summary>
/// Each instance, including each one made by NewInstance, owns its own timer dictionary, so Cancel
/// and ClearTimer only reach sends scheduled through the same instance.
/// </summary>
public class SimpleDispatcher : IEventDispatcher
{
	/// <summary>
	/// Keyed by send id and holds at most one timer per id. CreateTimer writes it, the scheduler
	/// callback compares against it, Cancel removes from it, and ClearTimer empties it.
	/// </summary>
	private ConcurrentDictionary<string, Timer> timers = new ConcurrentDictionary<string, Timer>();
	
	/// <summary>
	/// Late-arrival window in seconds for absolute "at" deadlines in SendAsyn and
	/// TimerCallBackSelf: 60 seconds allows up to 60000 ms past the deadline.
	/// </summary>
	private int responseSeconds = 60;

	private int stepMilliseconds = 50;

	public SimpleDispatcher()
	{
		responseSeconds = 60;
		stepMilliseconds = 50;
	}

	/// <summary>
	/// Removing the entry is what stops delivery: when the scheduler's duration callback later
	/// arrives, it finds no timer under sendId and skips TimerCallBack. An unknown id only logs.
	/// </summary>
	public void Cancel(string sendId)
	{
		if (LogUtils.AppLog.IsInfoEnabled)
		{
			LogUtils.AppLog.Info("cancel( sendId: " + sendId + ")");
		}
		if (!timers.ContainsKey(sendId))
		{
			return;
		}
		Timer timer;
		// Another thread may remove the entry between ContainsKey and here; timer is then null and
		// the null check skips the disposal.
		timers.TryRemove(sendId, out timer);
		if (timer != null)
		{
			timer.Change(-1, -1);
			timer.Dispose();
			if (LogUtils.AppLog.IsDebugEnabled)
			{
				LogUtils.AppLog.Debug("Cancelled event scheduled by <send> with id '" + sendId + "'");
			}
		}
	}

	public IEventDispatcher NewInstance()
	{
		return new SimpleDispatcher();
	}

	/// <summary>
	/// Model types are handled in the first branch. A type that passes the outer test but fails
	/// every inner guard does nothing: for example "Transition", Invoke with null data, or
	/// SendSignal with an empty event. Types outside every listed group queue error.execution on
	/// "#_internal" and throw.
	/// </summary>
	public void Send(IContext ctx, EnterableState es, System.Collections.Generic.Dictionary<string, ISCXMLIOProcessor> ioProcessors, string id, string target, string type, string @event, object data, object hints, long delay, object atguments, string durationTime)
	{
		if ((type.Equals("Interaction", StringComparison.OrdinalIgnoreCase) || type.Equals("Activity", StringComparison.OrdinalIgnoreCase) || type.Equals("Statemachine", StringComparison.OrdinalIgnoreCase) || type.Equals("SubStatemachine", StringComparison.OrdinalIgnoreCase) || type.Equals("Invoke", StringComparison.OrdinalIgnoreCase) || type.Equals("SendSignal", StringComparison.OrdinalIgnoreCase) || type.Equals("ExitPoint", StringComparison.OrdinalIgnoreCase) || type.Equals("Changing", StringComparison.OrdinalIgnoreCase)) || type.Equals("Transition", StringComparison.OrdinalIgnoreCase))
		{
			bool isInternal = false;
			isInternal = "#_internal".Equals(target);
			// For Invoke, data is script text. With a positive delay it is scheduled and evaluated
			// later by TimerCallBack; otherwise it is evaluated at once against ctx, and any
			// exception is only written to the console.
			if (type.Equals("Invoke", StringComparison.OrdinalIgnoreCase) && data != null)
			{
				ISCXMLIOProcessor iOProcessor = ioProcessors[type];
				if (delay > 0)
				{
					// A non-empty id is kept as is. A null or empty id gives "send__" followed by
					// a new GUID, so anonymous sends never share a timer slot.
					string sendId = ((!string.IsNullOrEmpty(id)) ? id : ("send_" + id + "_" + Guid.NewGuid()));
					// The 1 here and the Invoke origin type are what TimerCallBack's script branch
					// tests for, so this event is run as a script rather than queued.
					EventBuilder eventBuilder = new EventBuilder(@event, 1).GetEventBuilderBySendId(sendId).GetEventBuilderByData(data)
						.GetEventBuilderByOriginType(type);
					// This delay is passed through unscaled, unlike the ClockRatio scaling in the
					// scxml branch further down.
					CreateTimer(new DelayedEventTask(sendId, eventBuilder.Build(), iOProcessor, ctx), delay);
					return;
				}
				try
				{
					string content = data.ToString();
					SimpleEvaluatorProvider simpleEvaluatorProvider = new SimpleEvaluatorProvider();
					simpleEvaluatorProvider.Evaluator.EvalScript(ctx, content);
				}
				catch (System.Exception ex)
				{
					System.Console.WriteLine(ex.Message);
				}
				return;
			}
			if (type.Equals("SendSignal", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(@event))
			{
				// Splitting on the characters of "@@" splits on every '@' and drops empty parts.
				// "A@@B" and "A@B" both give ["A","B"] and are sent; "A@@B@@C" gives three parts
				// and is ignored.
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					string instanceId = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					// The first part becomes the signal Id and the second its Name. The message is
					// sent synchronously on the queue of the machine's instance, with the machine
					// id as sender.
					SignalMessageEventArg msg = new SignalMessageEventArg
					{
						Message = new SignalMessage
						{
							Id = eventParts[0],
							Name = eventParts[1],
							SendType = SignalSendType.Sync
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId, msg);
				}
				return;
			}
			// ExitPoint posts two messages in order: first an ExecuteMessage in the Wait state for
			// the first part, then the same signal SendSignal would send.
			if (type.Equals("ExitPoint", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(@event))
			{
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					string instanceId2 = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					ExecuteMessageEventArg exeMsg = new ExecuteMessageEventArg
					{
						Context = ctx.SCInstance.StateMachine.SCXMLContext.ContextId,
						State = ExecuteState.Wait,
						Message = new ExecuteMessage
						{
							Id = eventParts[0]
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId2, exeMsg);
					string instanceId3 = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					SignalMessageEventArg msg2 = new SignalMessageEventArg
					{
						Message = new SignalMessage
						{
							Id = eventParts[0],
							Name = eventParts[1],
							SendType = SignalSendType.Sync
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId3, msg2);
				}
				return;
			}
			// Changing ignores the delay argument and always schedules after 500. The event
			// carries code 2 with data as a condition, which TimerCallBack evaluates once in a new
			// evaluator context that shares ctx's SCInstance.
			if (type.Equals("Changing", StringComparison.OrdinalIgnoreCase) && data != null)
			{
				SimpleEvaluatorProvider simpleEvaluatorProvider2 = new SimpleEvaluatorProvider();
				IContext context = simpleEvaluatorProvider2.Evaluator.NewContext(ctx);
				context.SCInstance = ctx.SCInstance;
				ISCXMLIOProcessor iOProcessor2 = ioProcessors[type];
				string sendId = ((!string.IsNullOrEmpty(id)) ? id : ("send_" + id + "_" + Guid.NewGuid()));
				EventBuilder eventBuilder2 = new EventBuilder(@event, 2).GetEventBuilderBySendId(sendId).GetEventBuilderByData(data);
				CreateTimer(new DelayedEventTask(sendId, eventBuilder2.Build(), iOProcessor2, context), 500L);
				return;
			}
			// The entered state is marked pending before the scheduler message goes out. The
			// callback resumes it and triggers an executor step, and no step runs if
			// InternalIOProcessor is not an SCXMLExecutionContext.
			if (type.Equals("Activity", StringComparison.OrdinalIgnoreCase) || type.Equals("Interaction", StringComparison.OrdinalIgnoreCase) || type.Equals("Statemachine", StringComparison.OrdinalIgnoreCase))
			{
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					es?.Pending();
					string instanceId4 = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					SchedulerMessageEventArg msg3 = new SchedulerMessageEventArg
					{
						Message = new SchedulerMessage
						{
							Key = eventParts[0],
							CallBack = delegate
							{
								es?.Resume();
								(ctx.SCInstance.InternalIOProcessor as SCXMLExecutionContext)?.SCXMLExecutor.TriggerStep(false);
							},
							PreData = atguments
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId4, msg3);
				}
				return;
			}
			// Same pending and resume pattern as above. It also passes the cache's current in/out
			// point as PreCondition (an empty string when there is none) and marks the request
			// interruptible, but sends no PreData.
			if (type.Equals("SubStatemachine", StringComparison.OrdinalIgnoreCase))
			{
				bool hasInOutPoint = false;
				string currInOutPoint = InoutPointCache.GetCurrInOutPoint();
				if (!string.IsNullOrEmpty(currInOutPoint))
				{
					hasInOutPoint = true;
				}
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					es?.Pending();
					string instanceId5 = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					SchedulerMessageEventArg msg4 = new SchedulerMessageEventArg
					{
						Message = new SchedulerMessage
						{
							Key = eventParts[0],
							PreCondition = (hasInOutPoint ? currInOutPoint : string.Empty),
							CallBack = delegate
							{
								es?.Resume();
								(ctx.SCInstance.InternalIOProcessor as SCXMLExecutionContext)?.SCXMLExecutor.TriggerStep(false);
							},
							Interruptible = true
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId5, msg4);
				}
			}
		}
		else if (string.IsNullOrEmpty(type) || type.Equals("http://www.w3.org/TR/scxml/#SCXMLEventProcessor") || type.Equals("scxml", StringComparison.InvariantCultureIgnoreCase) || type.Equals("at", StringComparison.InvariantCultureIgnoreCase) || type.Equals("after", StringComparison.InvariantCultureIgnoreCase))
		{
			string originType = "scxml";
			ISCXMLIOProcessor iOProcessor3;
			bool isInternal = false;
			string origin = target;
			if (string.IsNullOrEmpty(target))
			{
				iOProcessor3 = ioProcessors["scxml"];
				origin = "scxml";
			}
			else if (ioProcessors.ContainsKey(target))
			{
				iOProcessor3 = ioProcessors[target];
				isInternal = "#_internal".Equals(target);
			}
			else if ("#_internal".Equals(target))
			{
				iOProcessor3 = ioProcessors["#_internal"];
				isInternal = true;
			}
			else if (ioProcessors.ContainsKey(type))
			{
				iOProcessor3 = ioProcessors[type];
				isInternal = "#_internal".Equals(type);
			}
			else
			{
				// Targets beginning with "#_" report error.communication tagged with the invoke
				// id, and every other unknown target reports error.execution tagged with the send
				// id. Both events go on the "#_internal" queue before the throw.
				if (target.StartsWith("#_"))
				{
					ioProcessors["#_internal"].AddEvent(new EventBuilder("error.communication", 5).GetEventBuilderByInvokeId(id ?? ""
					).Build());
					throw new ScActionExecutionError(isFatal: true, $"<send>: Unavailable target - {target}");
				}
				ioProcessors["#_internal"].AddEvent(new EventBuilder("error.execution", 5).GetEventBuilderBySendId(id).Build());
				throw new ScActionExecutionError(isFatal: true, $"<send>: Invalid or unsupported target - {target}");
			}
			EventBuilder eventBuilder3 = new EventBuilder(@event, 4).GetEventBuilderBySendId(id).GetEventBuilderByData(data);
			// Internal events get no origin and are never delayed: the delay is ignored and the
			// event is queued and fired below.
			if (!isInternal)
			{
				eventBuilder3.GetEventBuilderByOrigin(origin).GetEventBuilderByOriginType(originType);
				if ("#_parent".Equals(target))
				{
					// The processor registered under "#_parent" is expected to be a
					// ParentSCXMLIOProcessor, whose InvokeId tags the event.
					eventBuilder3.GetEventBuilderByInvokeId(((ParentSCXMLIOProcessor)iOProcessor3).InvokeId);
				}
				if (delay > 0)
				{
					// For "at", delay is an absolute time on SimulationTime.RunTime. With delay
					// 5000: RunTime 3000 gives a 2000 timer, RunTime 5005 gives -5 and fires at
					// once, and RunTime 5020 gives -20, so the event is dropped without notice.
					if (type.Equals("at", StringComparison.InvariantCultureIgnoreCase))
					{
						long remainingDelay = delay - SimulationTime.RunTime;
						if (remainingDelay > 0)
						{
							CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), remainingDelay);
						}
						else if (remainingDelay > -10)
						{
							CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), 0L);
						}
					}
					else
					{
						// Relative delays are multiplied by SimulationTime.ClockRatio; for
						// example, delay 1000 with ratio 2 schedules 2000.
						CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), delay * SimulationTime.ClockRatio);
					}
					return;
				}
			}
			iOProcessor3.AddEvent(eventBuilder3.Build());
			iOProcessor3.FireEvents(true);
		}
		else if (string.IsNullOrEmpty(type) || type.Equals("DurationConstraint"))
		{
			es?.Pending();
			// A durationTime without exactly one ".." gives two null bounds, and ParseDelay then
			// throws ArgumentNullException.
			var tuple = GetDurationString(durationTime);
			int minDelay = ParseDelay(tuple.Item1, ctx);
			int maxDelay = ParseDelay(tuple.Item2, ctx);
			string instanceId6 = "";
			DurationMessageEventArg msg5 = new DurationMessageEventArg
			{
				Sender = null,
				Context = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId,
				Message = new DurationMessage
				{
					MinValue = minDelay,
					MaxValue = maxDelay,
					CallBack = delegate
					{
						es?.Resume();
						(ctx.SCInstance.InternalIOProcessor as SCXMLExecutionContext)?.SCXMLExecutor.TriggerStep(false);
					}
				}
			};
			SchedulingMQ.SendMessage(instanceId6, msg5);
		}
		else
		{
			ioProcessors["#_internal"].AddEvent(new EventBuilder("error.execution", 5).GetEventBuilderBySendId(id).Build());
			throw new ScActionExecutionError(isFatal: true, "<send>: Unsupported type - " + type);
		}
	}

	/// <summary>
	/// Same dispatch as Send, minus ExitPoint, SubStatemachine and DurationConstraint. Unlike Send,
	/// its scxml branch rejects an empty event name, uses event code 3, accepts "at" events up to
	/// responseSeconds late and leaves relative delays unscaled.
	/// </summary>
	public void SendAsyn(IContext ctx, EnterableState es, System.Collections.Generic.Dictionary<string, ISCXMLIOProcessor> ioProcessors, string id, string target, string type, string @event, object data, object hints, long delay, object atguments)
	{
		if ((type.Equals("Interaction", StringComparison.OrdinalIgnoreCase) || type.Equals("Activity", StringComparison.OrdinalIgnoreCase) || type.Equals("Statemachine", StringComparison.OrdinalIgnoreCase) || type.Equals("Invoke", StringComparison.OrdinalIgnoreCase) || type.Equals("SendSignal", StringComparison.OrdinalIgnoreCase) || type.Equals("Changing", StringComparison.OrdinalIgnoreCase)) || type.Equals("Transition", StringComparison.OrdinalIgnoreCase))
		{
			bool isInternal = false;
			isInternal = "#_internal".Equals(target);
			if (type.Equals("Invoke", StringComparison.OrdinalIgnoreCase) && data != null)
			{
				ISCXMLIOProcessor iOProcessor = ioProcessors[type];
				if (delay > 0)
				{
					string sendId = ((!string.IsNullOrEmpty(id)) ? id : ("send_" + id + "_" + Guid.NewGuid()));
					EventBuilder eventBuilder = new EventBuilder(@event, 1).GetEventBuilderBySendId(sendId).GetEventBuilderByData(data)
						.GetEventBuilderByOriginType(type);
					CreateTimer(new DelayedEventTask(sendId, eventBuilder.Build(), iOProcessor, ctx), delay);
					return;
				}
				try
				{
					string content = data.ToString();
					SimpleEvaluatorProvider simpleEvaluatorProvider = new SimpleEvaluatorProvider();
					simpleEvaluatorProvider.Evaluator.EvalScript(ctx, content);
				}
				catch (System.Exception ex)
				{
					System.Console.WriteLine(ex.Message);
				}
				return;
			}
			if (type.Equals("SendSignal", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(@event))
			{
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					string instanceId = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					SignalMessageEventArg msg = new SignalMessageEventArg
					{
						Message = new SignalMessage
						{
							Id = eventParts[0],
							Name = eventParts[1],
							SendType = SignalSendType.Sync
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId, msg);
				}
				return;
			}
			if (type.Equals("Changing", StringComparison.OrdinalIgnoreCase) && data != null)
			{
				SimpleEvaluatorProvider simpleEvaluatorProvider2 = new SimpleEvaluatorProvider();
				IContext context = simpleEvaluatorProvider2.Evaluator.NewContext(ctx);
				context.SCInstance = ctx.SCInstance;
				ISCXMLIOProcessor iOProcessor2 = ioProcessors[type];
				string sendId2 = ((!string.IsNullOrEmpty(id)) ? id : ("send_" + id + "_" + Guid.NewGuid()));
				EventBuilder eventBuilder2 = new EventBuilder(@event, 2).GetEventBuilderBySendId(sendId2).GetEventBuilderByData(data);
				CreateTimer(new DelayedEventTask(sendId2, eventBuilder2.Build(), iOProcessor2, context), 500L);
				return;
			}
			if (type.Equals("Activity", StringComparison.OrdinalIgnoreCase) || type.Equals("Interaction", StringComparison.OrdinalIgnoreCase) || type.Equals("Statemachine", StringComparison.OrdinalIgnoreCase))
			{
				string[] eventParts = @event.Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (eventParts.Length == 2)
				{
					// es is dereferenced without a null check, so this path needs a non-null
					// state. The request is also marked interruptible, unlike Send's.
					es.Pending();
					string instanceId2 = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;
					SchedulerMessageEventArg msg2 = new SchedulerMessageEventArg
					{
						Message = new SchedulerMessage
						{
							Key = eventParts[0],
							Interruptible = true,
							CallBack = delegate
							{
								es?.Resume();
								(ctx.SCInstance.InternalIOProcessor as SCXMLExecutionContext)?.SCXMLExecutor.TriggerStep(false);
							},
							PreData = atguments
						},
						Sender = ctx.SCInstance.StateMachine.Id
					};
					SchedulingMQ.SendMessage(instanceId2, msg2);
				}
				return;
			}
		}
		else if (string.IsNullOrEmpty(type) || type.Equals("http://www.w3.org/TR/scxml/#SCXMLEventProcessor") || type.Equals("scxml", StringComparison.InvariantCultureIgnoreCase) || type.Equals("at", StringComparison.InvariantCultureIgnoreCase) || type.Equals("after", StringComparison.InvariantCultureIgnoreCase))
		{
			string originType = "scxml";
			ISCXMLIOProcessor iOProcessor3;
			bool isInternal = false;
			string origin = target;
			if (string.IsNullOrEmpty(target))
			{
				iOProcessor3 = ioProcessors["scxml"];
				origin = "scxml";
			}
			else if (ioProcessors.ContainsKey(target))
			{
				iOProcessor3 = ioProcessors[target];
				isInternal = "#_internal".Equals(target);
			}
			else if ("#_internal".Equals(target))
			{
				iOProcessor3 = ioProcessors["#_internal"];
				isInternal = true;
			}
			else if (ioProcessors.ContainsKey(type))
			{
				iOProcessor3 = ioProcessors[type];
				isInternal = "#_internal".Equals(type);
			}
			else
			{
				if (target.StartsWith("#_"))
				{
					ioProcessors["#_internal"].AddEvent(new EventBuilder("error.communication", 5).GetEventBuilderByInvokeId(id ?? ""
					).Build());
					throw new ScActionExecutionError(isFatal: true, $"<send>: Unavailable target - {target}");
				}
				ioProcessors["#_internal"].AddEvent(new EventBuilder("error.execution", 5).GetEventBuilderBySendId(id).Build());
				throw new ScActionExecutionError(isFatal: true, $"<send>: Invalid or unsupported target - {target}");
			}
			// This check runs after the processor is chosen, so an unknown target is reported
			// before a missing event name.
			if (string.IsNullOrEmpty(@event))
			{
				ioProcessors["#_internal"].AddEvent(new EventBuilder("error.execution", 5).GetEventBuilderBySendId(id ?? ""
				).Build());
				throw new ScActionExecutionError(isFatal: true, "<send>: Cannot send without event name");
			}
			EventBuilder eventBuilder3 = new EventBuilder(@event, 3).GetEventBuilderBySendId(id).GetEventBuilderByData(data);
			if (!isInternal)
			{
				eventBuilder3.GetEventBuilderByOrigin(origin).GetEventBuilderByOriginType(originType);
				if ("#_parent".Equals(target))
				{
					eventBuilder3.GetEventBuilderByInvokeId(((ParentSCXMLIOProcessor)iOProcessor3).InvokeId);
				}
				if (delay > 0)
				{
					if (type.Equals("at", StringComparison.InvariantCultureIgnoreCase))
					{
						long remainingDelay = delay - SimulationTime.RunTime;
						if (remainingDelay > 0)
						{
							CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), remainingDelay);
						}
						else if (remainingDelay > -responseSeconds * 1000)
						{
							CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), 0L);
						}
					}
					else
					{
						CreateTimer(new DelayedEventTask(id, eventBuilder3.Build(), iOProcessor3, ctx), delay);
					}
					return;
				}
			}
			iOProcessor3.AddEvent(eventBuilder3.Build());
			iOProcessor3.FireEvents(true);
		}
		else
		{
			ioProcessors["#_internal"].AddEvent(new EventBuilder("error.execution", 5).GetEventBuilderBySendId(id).Build());
			throw new ScActionExecutionError(isFatal: true, "<send>: Unsupported type - " + type);
		}
	}

	/// <summary>
	/// Schedules a task under its Id. Re-scheduling an existing Id replaces the timer already
	/// stored, together with its task. Ids are the dictionary key, so a null Id throws here.
	/// </summary>
	private void CreateTimer(DelayedEventTask eventTask, long dueTime)
	{
		// Taking the old timer out first means any scheduler callback still in flight for it fails
		// the identity check below, so only the latest schedule for an Id delivers.
		if (timers.TryRemove(eventTask.Id, out var old))
		{
			old.Change(-1, -1);
			old.Dispose();
		}
		// The variable is declared before the Timer is built so the nested callback can compare
		// the stored timer against this very instance.
		Timer timer = null;
		// The timer fires at once (due 0, no period) once stored, and only hands a duration request
		// of dueTime to the scheduling queue. The actual wait is measured by the scheduler, which
		// then runs TimerCallBack only if this timer is still stored under the Id. The int casts
		// truncate delays above int.MaxValue ms.
		timer = new Timer(delegate
		{
			string instanceId = "";
			DurationMessageEventArg msg = new DurationMessageEventArg
			{
				Sender = null,
				Message = new DurationMessage
				{
					MinValue = (int)dueTime,
					MaxValue = (int)dueTime,
					CallBack = delegate(int value)
					{
						// Delivery requires that the entry still exists and is this timer. A
						// Cancel, a ClearTimer or a newer schedule under the same Id suppresses
						// it.
						if (timers.TryGetValue(eventTask.Id, out var current) && current == timer)
						{
							TimerCallBack(eventTask);
						}
					}
				}
			};
			SchedulingMQ.SendMessage(instanceId, msg);
		}, eventTask, -1, -1);
		GC.KeepAlive(timer);
		timers.TryAdd(eventTask.Id, timer);
		// Starting it only after TryAdd means the identity check in the callback can find it.
		timer.Change(0L, -1L);
	}
	
	/// <summary>
	/// Runs on the scheduler's callback once the duration has passed, with a DelayedEventTask as
	/// state. The outcome depends on the event: code 2 is a condition, code 1 with Invoke origin is
	/// a script, and anything else is queued on the task's processor.
	/// </summary>
	private void TimerCallBack(object state)
	{
		// Returns true only if some active state has an onentry Send or SendAsyn action with this
		// id and that state's whole ancestor chain is active. An empty id is always false.
		Func<IContext, string, bool> checkChanged = delegate(IContext lst, string sendId)
		{
		    var result = false;
		    if (!string.IsNullOrEmpty(sendId))
		    {
		        foreach (var activeState in lst.SCInstance.StateConfiguration.ActiveStates)
		        {
		            foreach (var onEntry in activeState.OnEntries)
		            {
		                foreach (var action in onEntry.ScActions)
		                {
		                    if ((action as Send)?.Id == sendId || (action as SendAsyn)?.Id == sendId)
		                    {
		                        result = CheckActivated(activeState, lst.SCInstance.StateConfiguration.ActiveStates);
		                        if (result)
		                            return result;
		                    }
		                }
		            }
		        }
		    }
		    return result;
		};
		// Returns the last active state in list order whose onentry holds the matching action, or
		// null if there is none.
		Func<List<EnterableState>, string, EnterableState> visualState = delegate(List<EnterableState> lst, string sendId)
		{
		    EnterableState state = null;
		    if (!string.IsNullOrEmpty(sendId))
		    {
		        foreach (var enterableState in lst)
		        {
		            foreach (var onEntry in enterableState.OnEntries)
		            {
		                foreach (var action in onEntry.ScActions)
		                {
		                    if ((action as Send)?.Id == sendId || (action as SendAsyn)?.Id == sendId)
		                    {
		                        state = enterableState;
		                    }
		                }
		            }
		        }
		    }
		    return state;
		};
		var dire = state as DelayedEventTask;
		// The owning state has been left. The timer is stopped but kept in the dictionary, so a
		// later schedule with the same id replaces it.
		if (!checkChanged(dire.Context, dire.Id))
		{
		    if (timers.TryGetValue(dire.Id, out Timer value))
		    {
		        value.Change(-1, -1);
		    }
		    return;
		}
		// Code 2 comes from Changing. The condition is evaluated once: if true, activity is
		// rechecked and the event delivered; if false, nothing happens and there is no retry.
		// Errors are written to the console.
		if (dire.TriggerEvent.Type == 2)
		{
		    try
		    {
		        var scriptContent = dire.TriggerEvent.Data.ToString();
		        if (!string.IsNullOrEmpty(scriptContent))
		        {
		            try
		            {
		                var expressionScript = new SimpleEvaluatorProvider();
		                var bl = expressionScript.Evaluator.EvalCond(dire.Context, scriptContent);
		                if (bl)
		                {
		                    // The condition may have taken time to evaluate, so the owning state
		                    // is checked again before the event is queued.
		                    if (!checkChanged(dire.Context, dire.Id))
		                        return;
		                    dire.IOProcessor.AddEvent(dire.TriggerEvent);
		                    dire.IOProcessor.FireEvents(false);
		                }
		            }
		            catch (System.Exception ex)
		            {
		                System.Console.WriteLine(ex.Message);
		            }
		        }
		    }
		    catch (System.Exception ex)
		    {
		        System.Console.WriteLine(ex.Message);
		    }
		}
		else
		{
		    // Invoke scripts are run against the task's context, and no event is queued for them.
		    if (dire.TriggerEvent.Type == 1 && dire.TriggerEvent.OriginType.Equals("Invoke", StringComparison.OrdinalIgnoreCase) && dire.TriggerEvent.Data != null)
		    {
		        string content = dire.TriggerEvent.Data.ToString();
		        if (!string.IsNullOrEmpty(content))
		        {
		            try
		            {
		                SimpleEvaluatorProvider expressionScript = new SimpleEvaluatorProvider();
		                expressionScript.Evaluator.EvalScript(dire.Context, content);
		            }
		            catch (System.Exception ex)
		            {
		                System.Console.WriteLine(ex.Message);
		            }
		        }
		    }
		    else
		    {
		        if (!checkChanged(dire.Context, dire.Id))
		            return;
		        var pendingState = visualState(dire.Context.SCInstance.StateConfiguration.ActiveStates, dire.Id);
		        if (pendingState != null)
		        {
		            // Spins on this thread until neither the sending state nor the instance is
		            // pending, so the event is not queued while a scheduler request holds the
		            // state.
		            while (pendingState.IsPending || dire.Context.SCInstance.IsPending)
		            {

		            }
		        }
		        // FireEvents(false) here, whereas immediate sends in Send and SendAsyn call
		        // FireEvents(true).
		        dire.IOProcessor.AddEvent(dire.TriggerEvent);
		        dire.IOProcessor.FireEvents(false);
		    }
		}
	}

	/// <summary>
	/// Recursively walks up through Parent. For state B under A under a root with no Parent, and
	/// active list [A, B], the walk goes B→A→root and returns true; if A is missing, it returns
	/// false at B.
	/// </summary>
	private bool CheckActivated(EnterableState state, List<EnterableState> activeStates)
	{
		if (state.Parent == null)
		    return true;
		else
		{
			if (activeStates.Contains(state.Parent))
				return CheckActivated(state.Parent, activeStates);
			else
				return false;
		}
	}

	/// <summary>
	/// Pairs a delayed task with an absolute deadline, compared against SimulationTime.RunTime by
	/// TimerCallBackSelf.
	/// </summary>
	private class TimerTask
	{
		public DelayedEventTask DelayedEventTask
		{
			get;
			set;
		}

		public long Delay
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Set once in the constructor. Id is the dictionary key, and Context is where scripts and
	/// conditions are evaluated and where checkChanged reads active states.
	/// </summary>
	private class DelayedEventTask
	{
		public string Id
		{
			get;
			private set;
		}

		public TriggerEvent TriggerEvent
		{
			get;
			private set;
		}

		public ISCXMLIOProcessor IOProcessor
		{
			get;
			private set;
		}

		public IContext Context { get; private set; }

		public DelayedEventTask(string id, TriggerEvent triggerEvent, ISCXMLIOProcessor ioProcessor, IContext ctx)
		{
			Id = id;
			TriggerEvent = triggerEvent;
			IOProcessor = ioProcessor;
			Context = ctx;
		}
	}
	/// <summary>
	/// Fires only once the deadline has passed. It stops and removes any timer stored under "Timer"
	/// plus the Id, then, if at most responseSeconds late (Delay 10000 at RunTime 10500 gives
	/// -500), starts a one-shot timer that calls TimerCallBack at once.
	/// </summary>
	private void TimerCallBackSelf(object state)
	{
		TimerTask def = state as TimerTask;
		long offset = def.Delay - SimulationTime.RunTime;
		if (offset <= 0)
		{
			var timerName = "Timer" + def.DelayedEventTask.Id;
			if (timers.TryGetValue(timerName, out Timer value))
			{
				value.Change(-1, -1);
				timers.TryRemove(timerName, out Timer timerControl);
			}

			if (offset > (-responseSeconds * 1000))
			{
			    Timer timer = new Timer(TimerCallBack, def.DelayedEventTask, 0, 0);
			    // The indexer overwrites any timer already stored under the plain Id.
			    timers[def.DelayedEventTask.Id] = timer;
			}

		}
	}
	/// <summary>
	/// Splits on "..": "100ms..2s" gives ("100ms","2s"), " ..5s" gives (null,"5s"), and "5s" or
	/// "1..2..3" give (null,null). Blank bounds become null and others are trimmed.
	/// </summary>
	private Tuple<string, string> GetDurationString(string durationTime)
	{
		string[] split = durationTime.Split(new string[1] { ".." }, StringSplitOptions.None);
		if (split.Length != 2)
		{
			return new Tuple<string, string>(null, null);
		}
		string minBound = ((string.IsNullOrWhiteSpace(split[0])) ? null : split[0].Trim());
		string maxBound = ((string.IsNullOrWhiteSpace(split[1])) ? null : split[1].Trim());
		return new Tuple<string, string>(minBound, maxBound);
	}

	/// <summary>
	/// Stops and disposes every timer and empties the dictionary, so scheduler callbacks that
	/// arrive later fail the identity check. Any exception is swallowed.
	/// </summary>
	public void ClearTimer()
	{
		try
		{
			if (timers == null)
			{
				return;
			}
			foreach (Timer value in timers.Values)
			{
				value.Change(-1, -1);
				value.Dispose();
			}
			timers.Clear();
		}
		catch
		{
		}
	}
	/// <summary>
	/// Returns milliseconds. The "ms" suffix is tested before "s" so "100ms" is not read as
	/// seconds. A plain integer is taken as ms, and otherwise the number before the suffix is
	/// scaled: "2s" gives 2000, "5min" gives 300000, "1h" gives 3600000.
	/// </summary>
	private int ParseDelay(string delayString, IContext context)
	{
		if (string.IsNullOrWhiteSpace(delayString))
		{
			throw new ArgumentNullException("delayString不能为null");
		}
		string text = delayString.Trim();
		int factor = 1;
		string unit = "ms";
		string numberText = text;
		if (text.EndsWith("ms"))
		{
			numberText = text.Substring(0, text.Length - 2);
			factor = 1;
		}
		else if (text.EndsWith("s"))
		{
			unit = "s";
			numberText = text.Substring(0, text.Length - 1);
			factor = 1000;
		}
		else if (text.EndsWith("min"))
		{
			unit = "min";
			numberText = text.Substring(0, text.Length - 3);
			factor = 60000;
		}
		else if (text.EndsWith("h"))
		{
			unit = "h";
			numberText = text.Substring(0, text.Length - 1);
			factor = 3600000;
		}
		if (int.TryParse(text, out var result))
		{
			return result;
		}
		if (int.TryParse(numberText, out var amount))
		{
			// The product is computed in int, so in the default unchecked context values above
			// int.MaxValue wrap; "600h" is 2160000000, which is past that limit.
			return amount * factor;
		}
		// Non-numeric input is turned into a script from the full string, unit included. The
		// result is requested from the scheduler under the key "<machine id>_<parsed content>".
		string script = CollaborationScriptContent.GteTimeScript(delayString);
		CollaborationScriptContent collaborationScriptContent = CollaborationScriptContent.Parsing(script);
		string instanceId = context.SCInstance.StateMachine.SCXMLContext.InstanceId;
		string id = context.SCInstance.StateMachine.Id;
		string key = $"{id}_{collaborationScriptContent}";
		AutoResetEvent waitEvent = new AutoResetEvent(initialState: false);
		int calValue = 0;
		CalculationMessageEventArg msg = new CalculationMessageEventArg
		{
			Sender = id,
			Message = new CalculationMessage
			{
				Key = key,
				WaitEvent = waitEvent,
				CallBack = delegate(Dictionary<string, object> result)
				{
					// If the result lacks the key, calValue stays 0 and ParseDelay returns 0.
					if (result.TryGetValue(key, out var value))
					{
						calValue = Convert.ToInt32(value);
					}
				}
			}
		};
		SchedulingMQ.SendMessage(instanceId, msg);
		// Blocks this thread until waitEvent, which travels with the message, is signalled; there
		// is no timeout. The unit factor then applies, so a script yielding 2 with a "min" suffix
		// returns 120000.
		waitEvent.WaitOne();
		return calValue * factor;
	}
}
