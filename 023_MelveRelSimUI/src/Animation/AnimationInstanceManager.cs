/*
 * Keeps one SimulationAnimation per MapSetModel in a single process-wide registry, reached through
 * the static Instance. CreateInstance adds an animation only when the map set has none,
 * GetInstance looks one up, RemoveInstance disposes and drops one, and NotifyAllSimulationStart
 * passes a simulation start to every registered animation.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Sim.UI.ViewModels;
using System.Collections.Generic;

namespace MelveRel.Sim.UI.Animation
{
    /// <summary>
    /// 动画实例管理器
    /// Animation Instance Manager
    /// </summary>
    public class AnimationInstanceManager
    {
        public static AnimationInstanceManager Instance { get; } = new AnimationInstanceManager();

        /// <summary>
        /// 是否自动打开仿真流程图 / Whether to auto-open simulation diagrams
        /// </summary>
        public bool AutoOpenDiagrams { get; set; } = true;

        /// <summary>
        /// Keyed by map set, so each map set holds at most one animation.
        /// </summary>
        private readonly Dictionary<MapSetModel, SimulationAnimation> _instances = [];

        private AnimationInstanceManager()
        {
        }


        public void NotifyAllSimulationStart(SimulationContainerViewModel container)
        {
            foreach (var instance in _instances.Values)
            {
                instance.OnSimulationStart(container);
            }
        }

        public void CreateInstance(MapSetModel mapSet, Diagram diagram)
        {
            // A second call for the same map set keeps the first animation, and the diagram passed
            // this time is ignored.
            if(!_instances.ContainsKey(mapSet))
            {
                var animationInstance = new SimulationAnimation(mapSet, diagram);
                _instances[mapSet] = animationInstance;
            }
        }

        public void RemoveInstance(MapSetModel mapSet)
        {
            if (_instances.ContainsKey(mapSet))
            {
                // Disposed before removal, since once removed the manager holds no reference to
                // it.
                _instances[mapSet].Dispose();
                _instances.Remove(mapSet);
            }
        }

        public SimulationAnimation GetInstance(MapSetModel mapSet)
        {
            // TryGetValue leaves the out value at its default, so a map set with no animation
            // yields null.
            _instances.TryGetValue(mapSet, out var instance);
            return instance;
        }
    }
}
