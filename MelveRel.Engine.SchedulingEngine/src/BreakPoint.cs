using System.Collections.Concurrent;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// A debugging break on a state or node of a behaviour.
    /// </summary>
    public class BreakPoint
    {
        public BreakPoint(string behavior, string id, BreakKinds kind, bool enabled)
        {
            Behavior = behavior;
            Id = id;
            Kind = kind;
            Enabled = enabled;
        }

        /// <summary>Id of the behaviour (state machine or activity) the element belongs to.</summary>
        public string Behavior { get; }

        /// <summary>Id of the state or node.</summary>
        public string Id { get; }

        public BreakKinds Kind { get; }

        public bool Enabled { get; }
    }

    /// <summary>When a break point holds execution: on entering the element, on leaving it, or both.</summary>
    [Flags]
    public enum BreakKinds
    {
        None = 0,
        OnEntry = 1,
        BeforeOnEntry = OnEntry,
        OnExit = 2,
        AfterOnExit = OnExit
    }

    /// <summary>
    /// The break points set by the user and the ones execution is held at. EntryBreakPoints and
    /// ExitBreakPoints hold the ids of elements whose break point has been hit and not yet passed.
    /// </summary>
    public static class BreakPointController
    {
        private static readonly ConcurrentDictionary<string, BreakPoint> _breakPoints = new ConcurrentDictionary<string, BreakPoint>();
        private static readonly ConcurrentDictionary<string, BreakPoint> _hit = new ConcurrentDictionary<string, BreakPoint>();

        public static ConcurrentDictionary<string, string> EntryBreakPoints { get; } = new ConcurrentDictionary<string, string>();

        public static ConcurrentDictionary<string, string> ExitBreakPoints { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Raised when execution reaches a break point and is held there.</summary>
        public static event Action<BreakPoint> OnBreaking;

        public static void SetBreakPoint(BreakPoint breakPoint)
        {
            if (breakPoint?.Id != null)
                _breakPoints[breakPoint.Id] = breakPoint;
        }

        public static void RemoveBreakPoint(string id)
        {
            if (id != null)
                _breakPoints.TryRemove(id, out _);
        }

        public static bool TryGetBreakPoint(string id, out BreakPoint breakPoint)
        {
            breakPoint = null;
            return id != null && _breakPoints.TryGetValue(id, out breakPoint);
        }

        public static void FireOnBreaking(BreakPoint breakPoint)
        {
            if (breakPoint == null)
                return;
            _hit[breakPoint.Id] = breakPoint;
            OnBreaking?.Invoke(breakPoint);
        }

        /// <summary>
        /// Whether another behaviour than this one is held at a break point, so that this one must
        /// wait. Break points that have been passed are forgotten here.
        /// </summary>
        public static bool TryExitsRunningBreakPoints(string behaviorId)
        {
            var held = false;
            foreach (var kv in _hit)
            {
                if (!EntryBreakPoints.ContainsKey(kv.Key) && !ExitBreakPoints.ContainsKey(kv.Key))
                {
                    _hit.TryRemove(kv.Key, out _);
                    continue;
                }
                if (kv.Value.Behavior != behaviorId)
                    held = true;
            }
            return held;
        }
    }
}
