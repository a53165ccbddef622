/*
 * Raises object-change notifications through ObjectChangedHandler. Callers can pause and resume
 * that triggering, and IsTrigger reports the current state.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IEventService
    {
        void OnObjectChanged(object sender, string name, object oldValue, object newValue, object tag=null);
        Action<object, ObjectChangedEventArgs> ObjectChangedHandler { get; set; }

        void TriggerPause();

        bool IsTrigger { get; }
        void TriggerContinue();
    }
}
