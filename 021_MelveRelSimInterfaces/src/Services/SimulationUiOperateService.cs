/*
 * Forwards simulation UI commands to registered subscribers through one shared, lazily created
 * instance. Subscribers are stored by their Key, and Build, Start, Pause, Continue and Stop call
 * the same method on each registered subscriber in turn. Dispose closes every subscriber's window
 * and then empties the registry.
 */
using System.Collections.Generic;

namespace MelveRel.Sim.Interfaces.Services
{
    /// <summary>
    /// 仿真管理订阅者
    /// </summary>
    public sealed class SimulationUiOperateService : ISimulationUiOperateSubscriber
    {
        /// <summary>
        /// 当前仿真管理订阅者的实例
        /// </summary>
        static SimulationUiOperateService _instance;

        /// <summary>
        /// Keyed by each subscriber's Key, so adding a subscriber whose key is already present
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, ISimulationUiOperate> _subscribers = new();

        /// <summary>
        /// Being private, this constructor leaves Instance as the only way for outside code to get
        /// an object.
        /// </summary>
        private SimulationUiOperateService()
        {
        }

        /// <summary>
        /// 仿真管理订阅者的实例
        /// </summary>
        public static SimulationUiOperateService Instance => _instance ?? (_instance = new SimulationUiOperateService());

        /// <inheritdoc/>
        public string Key { get; set; }

        /// <inheritdoc/>
        public void AddSubscriber(ISimulationUiOperate operate)
        {
            // Null subscribers and subscribers with a null or empty key are ignored without error.
            if (operate == null || string.IsNullOrEmpty(operate.Key))
                return;

            _subscribers[operate.Key] = operate;
        }

        /// <inheritdoc/>
        public void RemoveSubscriber(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Removing a key that is not registered does nothing.
            _subscribers.Remove(key);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            foreach (var subscriber in _subscribers.Values)
            {
                subscriber.CloseWindow();
            }
            // After clearing, later commands reach no subscriber until new ones are added.
            _subscribers.Clear();
        }

        /// <inheritdoc/>
        public bool Build()
        {
            var result = true;
            foreach (var subscriber in _subscribers.Values)
            {
                // Every subscriber is built even after one fails, so three subscribers with one
                // failure return false, and an empty registry returns true.
                if (!subscriber.Build())
                {
                    result = false;
                }
            }
            return result;
        }

        /// <inheritdoc/>
        public void Start()
        {
            foreach (var subscriber in _subscribers.Values)
            {
                subscriber.Start();
            }
        }

        /// <inheritdoc/>
        public void Pause()
        {
            foreach (var subscriber in _subscribers.Values)
            {
                subscriber.Pause();
            }
        }

        /// <inheritdoc/>
        public void Continue()
        {
            foreach (var subscriber in _subscribers.Values)
            {
                subscriber.Continue();
            }
        }

        /// <inheritdoc/>
        public void Stop()
        {
            foreach (var subscriber in _subscribers.Values)
            {
                subscriber.Stop();
            }
        }
    }
}
