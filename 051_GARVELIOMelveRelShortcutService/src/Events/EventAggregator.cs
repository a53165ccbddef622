/*
 * Keeps handlers per event type under one lock. Publish copies the matching list inside the lock
 * and calls the copies outside it, so a handler may subscribe while an event is being published;
 * new handlers first run on the next publish.
 */
namespace GARVELIO.MelveRel.ShortcutService.Events
{
    /// <summary>
    /// 事件聚合器：按事件类型分发给订阅者
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new();
        private readonly object _lock = new();

        public void Subscribe<TEvent>(Action<TEvent> handler)
        {
            lock (_lock)
            {
                if (!_handlers.TryGetValue(typeof(TEvent), out var list))
                {
                    list = new List<Delegate>();
                    _handlers[typeof(TEvent)] = list;
                }
                list.Add(handler);
            }
        }

        public void Publish<TEvent>(TEvent e)
        {
            Delegate[] handlers;
            lock (_lock)
            {
                // Lookup uses the static TEvent, so handlers for a base type never see events
                // published as a derived type, and events nobody subscribed to are dropped.
                if (!_handlers.TryGetValue(typeof(TEvent), out var list))
                    return;
                handlers = list.ToArray();
            }
            foreach (var handler in handlers)
            {
                ((Action<TEvent>)handler)(e);
            }
        }
    }
}
