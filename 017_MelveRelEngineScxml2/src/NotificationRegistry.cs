/*
 * Keeps a list of ISCXMLListener for each observable id. As the executor enters, exits or changes
 * states, it publishes progress messages through SchedulingMQ to the job instance and then calls
 * the matching listener callbacks. SetBehaviorId supplies the sender id and JobContext stamped on
 * those messages, so it has to run before the entry, exit, transition and close notifications.
 * Entry, exit and transition callbacks reach only the listeners registered for the given source,
 * while pause and close reach every registered listener. In each Fire method the messages go out
 * before any listener is called.
 */
using System;
using System.Collections.Generic;
using MelveRel.Engine.Scxml2.Model;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using BelreVan.ScriptExcute;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Notification listeners.
    /// Some listeners will be on notification while they want to be synchronized with the state machine
    /// while others are more interested in knowing about changes and want to be able to process the state machine independently.
    /// </summary>
    public class NotificationRegistry
    {
        /// <summary>
        /// Listener registry for state objects, key is observableId
        /// </summary>
        private Dictionary<int, List<ISCXMLListener>> regs;
        /// <summary>
        /// Stamped as Sender, and for some messages as Receiver or Content, on outgoing messages;
        /// it stays null until SetBehaviorId runs.
        /// </summary>
        private string _behaviorId;
        /// <summary>
        /// Supplies the ContextId put on each message and the InstanceId the message is routed to.
        /// </summary>
        private JobContext jobContext;
        public NotificationRegistry()
        {
            regs = new Dictionary<int, List<ISCXMLListener>>();
        }
        /// <summary>
        /// 设置行为ID
        /// </summary>
        /// <param name="behaviorId"></param>
        public void SetBehaviorId(string behaviorId, JobContext context)
        {
            // Both values are only stored here; every Fire method except FireOnPause dereferences
            // jobContext, so calling one before this throws a NullReferenceException.
            _behaviorId = behaviorId;
            jobContext = context;
        }

        /// <summary>
        /// Add listener to listener registry for given observable
        /// </summary>
        /// <param name="source">The observable</param>
        /// <param name="listener">The listener</param>
        internal void AddListener(IObservable source, ISCXMLListener listener)
        {
            // A null source registers nothing. The list accepts duplicates, so a listener added
            // twice gets every callback twice.
            if (source != null)
            {
                // initialize the listener register when it is not created yet.
                if (!regs.ContainsKey(source.ObservableId))
                {
                    regs.Add(source.ObservableId, new List<ISCXMLListener>());
                }
                // add the listener to the listener register
                List<ISCXMLListener>? tmp = regs[source.ObservableId];
                if (tmp != null)
                {
                    tmp.Add(listener);
                }
            }
        }

        /// <summary>
        /// Remove listener to listener registry for given observable
        /// </summary>
        /// <param name="source">The observable</param>
        /// <param name="listener">The listener</param>
        internal void RemoveListener(IObservable source, ISCXMLListener listener)
        {
            // A null source or an unknown id leaves the registry unchanged. List.Remove drops only
            // the first matching entry, so a listener added twice stays registered once.
            if (source != null)
            {
                if (regs.ContainsKey(source.ObservableId))
                {
                    List<ISCXMLListener>? tmp = regs[source.ObservableId];
                    if (tmp != null)
                    {
                        tmp.Remove(listener);
                        // no listener for this observable yet, remove this observable from the registry
                        if (tmp.Count == 0)
                        {
                            // Removing the emptied list means a later AddListener for this id
                            // starts with a fresh list.
                            regs.Remove(source.ObservableId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when certain state {@link EnterableState} is entered
        /// </summary>
        /// <param name="source">current state</param>
        /// <param name="state">the state entered</param>
        public void FireOnEntry(IObservable source, EnterableState state)
        {
            // States whose Id starts with "VirtualState@@" send no Enter or EnterState message,
            // but they still go through the Final check and the listener callbacks below.
            if(!state.Id.StartsWith("VirtualState@@"))
            {
                var message = new ExecuteMessageEventArg();
                message.Context = jobContext.ContextId;
                message.State = ExecuteState.Enter;
                message.Message = new ExecuteMessage()
                {
                    Id = state.Id
                };
                message.Sender = _behaviorId;
                SchedulingMQ.SendMessage(jobContext.InstanceId, message);//立即发送，捕获等待队列前刷新
                // A listen-type message reports the same entry as EnterState, with the state id as
                // Content, after the execute message.
                var listenMessage = new ListenMessageEventArg();
                listenMessage.Context = jobContext.ContextId;
                listenMessage.Message = new ListenMessage()
                {
                    Type = ListenMessage.MessageType.EnterState,
                    Content = state.Id,
                    Sender = _behaviorId,
                };
                SchedulingMQ.SendMessage(jobContext.InstanceId, listenMessage);//立即发送，捕获等待队列前刷新
            }
            // Entering a Final state also announces StateMachineClose, with the behavior id as
            // both Sender and Content, whether or not the state is virtual.
            if (state is Final)
            {
                var message = new ListenMessageEventArg();
                message.Context = jobContext.ContextId;
                message.Message = new ListenMessage
                {
                    Type = ListenMessage.MessageType.StateMachineClose,
                    Sender = _behaviorId,
                    Content = _behaviorId
                };
                message.Sender = _behaviorId;
                SchedulingMQ.SendMessage(jobContext.InstanceId, message);//立即发送，捕获等待队列前刷新
            }
            if (source != null)
            {
                if (regs.ContainsKey(source.ObservableId))
                {
                    List<ISCXMLListener>? tmp = regs[source.ObservableId];
                    if (tmp != null)
                    {
                        // Each listener gets OnEntry and, for a Final state, OnClose straight
                        // after. With listeners A and B the order is A.OnEntry, A.OnClose,
                        // B.OnEntry, B.OnClose. A callback that adds or removes listeners for this
                        // source changes the list being enumerated, and the foreach then throws.
                        foreach (ISCXMLListener? l in tmp)
                        {
                            l.OnEntry(state);
                            // state是final表示结束
                            if (state is Final)
                            {
                                l.OnClose(state);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On Notification when certain state {@link EnterableState} is exited
        /// </summary>
        /// <param name="source">The current stated</param>
        /// <param name="state">The state exited</param>
        public void FireOnExit(IObservable source, EnterableState state)
        {
            // Unlike entry, the Exit message is sent for every state, virtual ones included, and
            // there is no Final handling.
            var message = new ExecuteMessageEventArg();
            message.Context = jobContext.ContextId;
            message.State = ExecuteState.Exit;
            message.Message = new ExecuteMessage()
            {
                Id = state.Id
            };
            message.Sender = _behaviorId;
            SchedulingMQ.SendMessage(jobContext.InstanceId, message);//立即发送，捕获等待队列前刷新
            if (source != null)
            {
                if (regs.ContainsKey(source.ObservableId))
                {
                    List<ISCXMLListener>? tmp = regs[source.ObservableId];
                    if (tmp != null)
                    {
                        foreach (ISCXMLListener? l in tmp)
                        {
                            l.OnExit(state);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On Notification when certain transition is taken
        /// </summary>
        /// <param name="source">Current state</param>
        /// <param name="from">Source state</param>
        /// <param name="to">Target state</param>
        /// <param name="transition">The transition taken</param>
        public void FireOnTransition(IObservable source, TransitionTarget from, TransitionTarget to, Transition transition)
        {
            // Eventless transitions send no listen message. For the others, the trigger event's
            // Type picks the message kind, and types other than 2, 3 and 4 send nothing here.
            if (!transition.IsNoEventsTransition)
            {
                switch (transition.TriggerEvent.Type)
                {
                    // Type 4 is reported as SendIOProcessor, with the behavior id as both Sender
                    // and Receiver.
                    case 4:
                        var message1 = new ListenMessageEventArg();
                        message1.Context = jobContext.ContextId;
                        message1.Message = new ListenMessage
                        {
                            Type = ListenMessage.MessageType.SendIOProcessor,
                            Content = transition.TriggerEvent.Name,
                            Receiver = _behaviorId,
                            Sender = _behaviorId,
                        };
                        SchedulingMQ.SendMessage(jobContext.InstanceId, message1);//立即发送，捕获等待队列前刷新
                        break;
                    // Type 3 becomes RecvEvent, with the trigger's SendId as Sender and this
                    // behavior as Receiver.
                    case 3:
                        var message2 = new ListenMessageEventArg();
                        message2.Context = jobContext.ContextId;
                        message2.Message = new ListenMessage
                        {
                            Type = ListenMessage.MessageType.RecvEvent,
                            Content = transition.TriggerEvent.Name,
                            Sender = transition.TriggerEvent.SendId,
                            Receiver = _behaviorId
                        };
                        SchedulingMQ.SendMessage(jobContext.InstanceId, message2);//立即发送，捕获等待队列前刷新
                        break;
                    case 2:
                        // Type 2 parses the transition's Event text and wraps the parsed Body as a
                        // condition; a Body of x>1 gives the Content when(x>1).
                        var script = CollaborationScriptContent.Parsing(transition.Event);
                        var message3 = new ListenMessageEventArg();
                        message3.Context = jobContext.ContextId;
                        message3.Message = new ListenMessage
                        {
                            Type = ListenMessage.MessageType.RecvCondition,
                            Content = $"when({script.Body})",
                            Sender = transition.TriggerEvent.SendId,
                            Receiver = _behaviorId,
                        };
                        SchedulingMQ.SendMessage(jobContext.InstanceId, message3);//立即发送，捕获等待队列前刷新
                        break;
                }
            }
            // The TransitionChanging message is sent for every transition; for an eventless one
            // its Event field is the empty string instead of transition.Event.
            var message = new ExecuteMessageEventArg();
            message.Context = jobContext.ContextId;
            message.State = ExecuteState.TransitionChanging;
            message.Message = new ExecuteMessage()
            {
                Id = transition.Id,
                SourceId = from.Id,
                TargetId = to.Id,
                Cond = transition.Cond,
                Event = transition.IsNoEventsTransition ? string.Empty : transition.Event
            };
            message.Sender = _behaviorId;
            SchedulingMQ.SendMessage(jobContext.InstanceId, message);//立即发送，捕获等待队列前刷新

            // Listeners receive transition.Event unchanged, without the empty-string substitution
            // used in the message above.
            if (source != null && regs.TryGetValue(source.ObservableId, out var tmp))
            {
                if (tmp == null) return;
                foreach (ISCXMLListener l in tmp)
                {
                    l.OnTransition(from, to, transition, transition.Event);
                }
            }
        }

        /// <summary>
        /// OnPause
        /// </summary>
        /// <param name="states"></param>
        public void FireOnPause(List<EnterableState> states)
        {
            // Pause reaches every listener of every observable, whatever the source, and sends no
            // MQ message.
            foreach (List<ISCXMLListener> tmp in regs.Values)
            {
                foreach (ISCXMLListener l in tmp)
                {
                    l.OnPause(states);
                }
            }
        }

        /// <summary>
        /// OnClose
        /// </summary>
        public void FireOnClose(EnterableState state)
        {
            // ChangeEnd carries no Message payload, only context, state and sender, and it goes
            // out before any listener's OnClose.
            var message1= new ExecuteMessageEventArg();
            message1.Context = jobContext.ContextId;
            message1.State = ExecuteState.ChangeEnd;
            message1.Sender = _behaviorId;
            SchedulingMQ.SendMessage(jobContext.InstanceId, message1);//立即发送，捕获等待队列前刷新
            // Every registered listener is closed, whichever observable it was added for.
            foreach (List<ISCXMLListener> tmp in regs.Values)
            {
                foreach (ISCXMLListener l in tmp)
                {
                    l.OnClose(state);
                }
            }
        }
    }
}
