using System.Collections.Concurrent;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// Connection point references of sub state machines and the entry points they lead to. The
    /// animation marks the reference it passes; the next sub state machine call then starts at
    /// the entry point behind it. Keys and values have the form "id@@name".
    /// </summary>
    public static class InoutPointCache
    {
        private static readonly ConcurrentDictionary<string, string> _points = new ConcurrentDictionary<string, string>();
        private static string _current;

        public static void AddInOutPoint(string connectionPointReference, string entryPoint)
        {
            if (connectionPointReference != null)
                _points[connectionPointReference] = entryPoint;
        }

        public static void SetCurrInOutPoint(string connectionPointReference)
        {
            _current = connectionPointReference;
        }

        /// <summary>
        /// The entry point behind the marked reference (the reference itself when it leads
        /// nowhere known), or null when none is marked. The mark is used up by this call.
        /// </summary>
        public static string GetCurrInOutPoint()
        {
            var current = Interlocked.Exchange(ref _current, null);
            if (string.IsNullOrEmpty(current))
                return null;
            return _points.TryGetValue(current, out var entry) && !string.IsNullOrEmpty(entry) ? entry : current;
        }
    }
}
