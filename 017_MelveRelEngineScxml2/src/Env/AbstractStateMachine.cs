using System.Reflection;
using MelveRel.Engine.Scxml2.IO;
using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Base of a class whose behaviour is a state machine document: the document is read and run,
    /// and entering a state calls the method of this class named like the state (a public or
    /// non-public method without parameters). The machine runs on its own thread.
    /// </summary>
    public abstract class AbstractStateMachine
    {
        protected AbstractStateMachine(Uri scxmlDocument)
        {
            var stateMachine = SCXMLReader.Read(scxmlDocument);
            Engine = new SCXMLExecutor(new SimpleEvaluator(), new SimpleDispatcher(), new SimpleErrorReporter());
            Engine.SetStateMachine(stateMachine);
            Engine.SetRootContext(Engine.GetEvaluator().NewContext(null));
            Engine.AddListener(stateMachine, new EntryListener(this));
            new Thread(() =>
            {
                try
                {
                    Engine.Go();
                }
                catch (Exception e)
                {
                    LogUtils.AppLog.Error(e.Message, e);
                }
            }) { IsBackground = true, Name = GetType().Name }.Start();
        }

        /// <summary>The executor running the machine.</summary>
        public SCXMLExecutor Engine { get; }

        /// <summary>Sends an event to the machine; true when the machine has reached a final state.</summary>
        public bool FireEvent(string @event)
        {
            Engine.AddEvent(new EventBuilder(@event, TriggerEvent.SIGNAL_EVENT).Build());
            Engine.FireEvents();
            return Engine.GetStatus().IsFinal;
        }

        /// <summary>Calls the method named methodName; false when there is none or it failed.</summary>
        public bool Invoke(string methodName)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
                return false;
            try
            {
                method.Invoke(this, null);
                return true;
            }
            catch (TargetInvocationException e)
            {
                LogUtils.AppLog.Error("Method " + methodName + " failed: " + e.InnerException?.Message, e.InnerException);
                return false;
            }
        }

        private sealed class EntryListener : ISCXMLListener
        {
            private readonly AbstractStateMachine owner;

            public EntryListener(AbstractStateMachine owner)
            {
                this.owner = owner;
            }

            public void OnEntry(EnterableState state)
            {
                owner.Invoke(state.Id);
            }

            public void OnExit(EnterableState state)
            {
            }

            public void OnClose(EnterableState state)
            {
            }

            public void OnTransition(TransitionTarget from, TransitionTarget to, Transition transition, string @event)
            {
            }

            public void OnPause(List<EnterableState> states)
            {
            }
        }
    }
}
