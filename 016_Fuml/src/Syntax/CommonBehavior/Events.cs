using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Syntax.Values;

namespace Fuml.Syntax.CommonBehavior
{
    public abstract class Event : PackageableElement
    {
    }

    public abstract class MessageEvent : Event
    {
    }

    /// <summary>The receipt of an instance of a signal.</summary>
    public class SignalEvent : MessageEvent
    {
        public Signal signal = null;

        public void setSignal(Signal signal)
        {
            this.signal = signal;
        }
    }

    /// <summary>The call of an operation.</summary>
    public class CallEvent : MessageEvent
    {
        public Operation operation = null;

        public void setOperation(Operation operation)
        {
            this.operation = operation;
        }
    }

    /// <summary>A condition (changeExpression) becoming true.</summary>
    public class ChangeEvent : Event
    {
        public ValueSpecification changeExpression = null;

        public void setChangeExpression(ValueSpecification changeExpression)
        {
            this.changeExpression = changeExpression;
        }
    }

    /// <summary>A point in time: relative ("after") to when the event is waited for, or absolute ("at").</summary>
    public class TimeEvent : Event
    {
        public bool isRelative = false;
        public TimeExpression when = null;

        public void setWhen(TimeExpression when)
        {
            this.when = when;
        }
    }

    /// <summary>A time value given by an expression text (e.g. "5s").</summary>
    public class TimeExpression : ValueSpecification
    {
        public LiteralString expr = null;

        public void setExpr(LiteralString expr)
        {
            this.expr = expr;
        }
    }

    /// <summary>The event a behavior waits for, optionally only through a port.</summary>
    public class Trigger : NamedElement
    {
        public Event eventModel = null;
        public string port = null;

        public void setEvent(Event eventModel)
        {
            this.eventModel = eventModel;
        }

        public void setPort(string port)
        {
            this.port = port;
        }
    }

    public class TriggerList : List<Trigger>
    {
        public Trigger getValue(int i) => this[i];

        public void addValue(Trigger v) => Add(v);
    }
}

namespace Fuml.Syntax.CommonBehavior
{
    /// <summary>The list access of the fUML lists (getValue) for plain lists, such as the bodies of opaque behaviors.</summary>
    public static class ListExtensions
    {
        public static T GetValue<T>(this List<T> list, int index) => list[index];
    }
}
