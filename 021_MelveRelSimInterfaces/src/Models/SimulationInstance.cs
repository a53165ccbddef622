/*
 * Describes one simulation target: its element and context data items, execution kind, map set,
 * solution models, trigger strings and config key-value pairs. It also holds nested sub-instances,
 * which form a tree of the same type.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.Models;
using System;
using System.Collections.Generic;

namespace MelveRel.Sim.Interfaces.Models
{
    public class SimulationInstance
    {
        /// <summary>
        /// Creates empty SolutionModels, Triggers, SubInstances and SimConfigItems so that callers
        /// can add to them at once. DefaultMapset and ContextMapping are not created and stay null
        /// until assigned.
        /// </summary>
        public SimulationInstance()
        {
            SolutionModels = new List<SolutionModel>();
            Triggers = new List<string>();
            SubInstances = new List<SimulationInstance>();
            SimConfigItems = new Dictionary<string, string>();
        }
        public DataItem Element { get; set; }

        public DataItem Context { get; set; }

        public MapSetModel MapSetModel { get; set; }

        /// <summary>
        /// Defaults to ExecutionType.None, value 0, which is the same value as BlockSimulation.
        /// </summary>
        public ExecutionType Type { get; set; }

        public bool UsedStartObjectBehaviorAction { get; set; }

        public List<SolutionModel> SolutionModels { get; set; }

        public List<string> Triggers { get; set; }

        public List<SimulationInstance> SubInstances { get; set; }

        public Dictionary<string, string> SimConfigItems { get; set; }

        public List<MapSetModel> DefaultMapset { get; set; }

        public Dictionary<string, string> ContextMapping { get; set; }
    }
}
