using System.Collections;
using MelveRel.Engine.SchedulingEngine.Tools;

namespace MelveRel.Engine.SchedulingEngine.DC
{
    /// <summary>
    /// Holds the run-time values of every simulation instance: per instance a set of scenes
    /// (context and classifier), each with its parameters, plus the signals that can be sent.
    /// Writing a value raises NotificationEventHub.ParameterChanged for the scenes that changed.
    /// </summary>
    public class DataCenter
    {
        /// <summary>Scope that matches every scope.</summary>
        private const string AllScope = "All";

        public static DataCenter Instance { get; } = new DataCenter();

        private readonly object _sync = new object();

        /// <summary>instance id -> scene id -> scene</summary>
        private readonly Dictionary<string, Dictionary<string, SceneData>> _instances = new Dictionary<string, Dictionary<string, SceneData>>();

        /// <summary>instance id -> signal id -> signal</summary>
        private readonly Dictionary<string, Dictionary<string, SignalData>> _signals = new Dictionary<string, Dictionary<string, SignalData>>();

        /// <summary>instance id -> slot of multi-slot parameters in use</summary>
        private readonly Dictionary<string, int> _slots = new Dictionary<string, int>();

        /// <summary>context id -> id of the instance specification that stands for it</summary>
        private Dictionary<string, string> _contextMapping = new Dictionary<string, string>();

        private DataCenter()
        {
        }

        /// <summary>
        /// Id of the parameter that stands for the simulation time. Reading it gives the current
        /// simulation time in the configured time unit.
        /// </summary>
        public string SimTimeID => "SimulationTime";

        public void SetContextMapping(Dictionary<string, string> contextMapping)
        {
            lock (_sync)
            {
                _contextMapping = contextMapping != null ? new Dictionary<string, string>(contextMapping) : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Registers a parameter in its instance and scene. A parameter already registered there
        /// under the same id and scope is kept, so the first registration's value stands.
        /// </summary>
        public void AddData(DataCenterModel model)
        {
            if (model?.Parameter == null || model.InstanceId == null)
                return;
            lock (_sync)
            {
                var scene = GetOrCreateScene(model.InstanceId, model.sceneId ?? string.Empty);
                if (scene.ContextParameters.Exists(p => p.Id == model.Parameter.Id && p.ActionScope == model.Parameter.ActionScope))
                    return;
                // The initial value (model text, e.g. a default "3") takes its declared type as written values do.
                if (ValueConverter.TryConvert(model.Parameter.Type, model.Parameter.RuntimeValue, out var converted))
                    model.Parameter.RuntimeValue = converted;
                scene.ContextParameters.Add(model.Parameter);
            }
        }

        /// <summary>Registers a signal of an instance; a signal with the same id is replaced.</summary>
        public void AddData(string instanceId, SignalData signal)
        {
            if (instanceId == null || signal?.SignalId == null)
                return;
            lock (_sync)
            {
                if (!_signals.TryGetValue(instanceId, out var signals))
                {
                    signals = new Dictionary<string, SignalData>();
                    _signals[instanceId] = signals;
                }
                signals[signal.SignalId] = signal;
            }
        }

        public SignalData GetSignalById(string instanceId, string signalId)
        {
            lock (_sync)
            {
                if (instanceId != null && signalId != null && _signals.TryGetValue(instanceId, out var signals)
                    && signals.TryGetValue(signalId, out var signal))
                    return signal;
                return null;
            }
        }

        /// <summary>
        /// The parameters of one scene, or null when the instance has no such scene. A scene id
        /// "&lt;context&gt;_&lt;classifier&gt;" whose context stands for an instance specification is
        /// also found under that specification's id.
        /// </summary>
        public List<ContextParameter> GetData(string instanceId, string sceneId)
        {
            lock (_sync)
            {
                var scene = FindScene(instanceId, sceneId);
                if (scene == null)
                    return null;
                RefreshSimulationTime(scene.ContextParameters);
                return new List<ContextParameter>(scene.ContextParameters);
            }
        }

        /// <summary>
        /// One parameter of an instance by id. The parameter of the given scope is preferred, then
        /// one of scope "All", then any parameter with that id. Null when the id is unknown.
        /// </summary>
        public ContextParameter GetDataByParameterId(string instanceId, string id, string scope = "")
        {
            lock (_sync)
            {
                var candidates = Parameters(instanceId).Where(p => p.Parameter.Id == id).Select(p => p.Parameter).ToList();
                if (candidates.Count == 0)
                    return null;
                var found = (!string.IsNullOrEmpty(scope) ? candidates.Find(p => p.ActionScope == scope) : null)
                            ?? candidates.Find(p => p.ActionScope == AllScope)
                            ?? candidates[0];
                RefreshSimulationTime(new[] { found });
                return found;
            }
        }

        /// <summary>
        /// Writes value to the parameters with this id whose scope matches (scope "All" matches
        /// every parameter, and a parameter of scope "All" matches every scope). A non-empty
        /// solverPid narrows the write to parameters owned by that model. For a multi-slot parameter
        /// the value goes to slot index. Returns whether a parameter was found, whether every found
        /// parameter took the value, and the scenes that changed; the change is announced only when
        /// fireEvent is set.
        /// </summary>
        public (bool, bool, List<SceneData>) UpdateDataByParameterId(string instanceId, string id, string scope, object value,
            int index = 0, bool fireEvent = true, string solverPid = "")
        {
            var changed = new List<SceneData>();
            bool found;
            bool updated = true;
            lock (_sync)
            {
                var matches = Parameters(instanceId).Where(p => p.Parameter.Id == id && ScopeMatches(p.Parameter.ActionScope, scope)
                    && (string.IsNullOrEmpty(solverPid) || p.Parameter.OwnerId == solverPid)).ToList();
                found = matches.Count > 0;
                foreach (var (scene, parameter) in matches)
                {
                    updated &= SetValue(instanceId, scene, parameter, value, index, changed);
                }
            }
            if (fireEvent)
                Announce(instanceId, changed);
            return (found, found && updated, changed);
        }

        /// <summary>Writes value to every parameter of the instance with this name.</summary>
        public List<SceneData> UpdateDataByParameterName(string instanceId, string name, object value)
        {
            var changed = new List<SceneData>();
            lock (_sync)
            {
                foreach (var (scene, parameter) in Parameters(instanceId).Where(p => p.Parameter.Name == name || p.Parameter.ConvertName == name).ToList())
                {
                    SetValue(instanceId, scene, parameter, value, CurrentSlot(instanceId), changed);
                }
            }
            Announce(instanceId, changed);
            return changed;
        }

        /// <summary>Writes each value to the parameters its scope and id address.</summary>
        public List<SceneData> UpdateDataByParameterList(string instanceId, List<SimplifyParameter> parameters, bool fireEvent = true)
        {
            var changed = new List<SceneData>();
            if (parameters == null)
                return changed;
            lock (_sync)
            {
                foreach (var sp in parameters)
                {
                    foreach (var (scene, parameter) in Parameters(instanceId).Where(p => p.Parameter.Id == sp.Id && ScopeMatches(p.Parameter.ActionScope, sp.Scope)).ToList())
                    {
                        SetValue(instanceId, scene, parameter, sp.Value, CurrentSlot(instanceId), changed);
                    }
                }
            }
            if (fireEvent)
                Announce(instanceId, changed);
            return changed;
        }

        /// <summary>Announces changes collected from updates made without fireEvent.</summary>
        public void UpdateSceneDatas(string instanceId, List<SceneData> sceneDatas)
        {
            if (sceneDatas == null || sceneDatas.Count == 0)
                return;
            var merged = new List<SceneData>();
            foreach (var scene in sceneDatas)
            {
                foreach (var parameter in scene.ContextParameters)
                    AddChanged(merged, scene.SceneId, parameter);
            }
            Announce(instanceId, merged);
        }

        /// <summary>
        /// Writes values by parameter name into one scene. A name the scene does not have yet is
        /// added to it as a new parameter.
        /// </summary>
        public void UpdateData(string instanceId, string sceneId, Dictionary<string, object> values)
        {
            if (instanceId == null || values == null)
                return;
            var changed = new List<SceneData>();
            lock (_sync)
            {
                var scene = FindScene(instanceId, sceneId) ?? GetOrCreateScene(instanceId, sceneId ?? string.Empty);
                foreach (var kv in values)
                {
                    var parameters = scene.ContextParameters.FindAll(p => p.Name == kv.Key);
                    if (parameters.Count == 0)
                    {
                        var parameter = new ContextParameter { Id = kv.Key, Name = kv.Key, ActionScope = string.Empty };
                        scene.ContextParameters.Add(parameter);
                        parameters.Add(parameter);
                    }
                    foreach (var parameter in parameters)
                        SetValue(instanceId, scene, parameter, kv.Value, CurrentSlot(instanceId), changed);
                }
            }
            Announce(instanceId, changed);
        }

        /// <summary>
        /// Copies each source value to its target. A source with collected values hands the whole
        /// collection on; a target with multiplicity "*" collects the values it is given.
        /// </summary>
        public void UpdateDataByAssignRelations(string instanceId, string key, List<AssignmentModel> assignments)
        {
            if (assignments == null)
                return;
            var changed = new List<SceneData>();
            lock (_sync)
            {
                foreach (var assignment in assignments)
                {
                    var source = FindParameter(instanceId, assignment.SourceId, assignment.SourceScope);
                    if (source == null)
                        continue;
                    RefreshSimulationTime(new[] { source });
                    object value = source.MultipleValues != null ? new List<object>(source.MultipleValues) : source.RuntimeValue;
                    foreach (var (scene, parameter) in Parameters(instanceId).Where(p => p.Parameter.Id == assignment.TargetId
                                 && ScopeMatches(p.Parameter.ActionScope, assignment.TargetScope)).ToList())
                    {
                        if (ReferenceEquals(parameter, source))
                            continue;
                        SetValue(instanceId, scene, parameter, value, CurrentSlot(instanceId), changed);
                    }
                }
            }
            Announce(instanceId, changed);
        }

        /// <summary>
        /// Moves the instance to slot index: every multi-slot parameter takes the value of that
        /// slot, where the slot has one.
        /// </summary>
        public void PushValue(string instanceId, int index)
        {
            var changed = new List<SceneData>();
            lock (_sync)
            {
                _slots[instanceId] = index;
                foreach (var (scene, parameter) in Parameters(instanceId).ToList())
                {
                    if (parameter.AlternateValues != null && index >= 0 && index < parameter.AlternateValues.Length
                        && parameter.AlternateValues[index] != null)
                    {
                        if (ValueConverter.TryConvert(parameter.Type, parameter.AlternateValues[index], out var converted))
                        {
                            parameter.RuntimeValue = converted;
                            AddChanged(changed, scene.SceneId, parameter);
                        }
                    }
                }
            }
            Announce(instanceId, changed);
        }

        /// <summary>Empties the collected values of every parameter with multiplicity "*".</summary>
        public void ResetMultipleValues()
        {
            lock (_sync)
            {
                foreach (var scenes in _instances.Values)
                    foreach (var scene in scenes.Values)
                        foreach (var parameter in scene.ContextParameters)
                            parameter.MultipleValues?.Clear();
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _instances.Clear();
                _signals.Clear();
                _slots.Clear();
            }
        }

        private SceneData GetOrCreateScene(string instanceId, string sceneId)
        {
            if (!_instances.TryGetValue(instanceId, out var scenes))
            {
                scenes = new Dictionary<string, SceneData>();
                _instances[instanceId] = scenes;
            }
            if (!scenes.TryGetValue(sceneId, out var scene))
            {
                scene = new SceneData { SceneId = sceneId };
                scenes[sceneId] = scene;
            }
            return scene;
        }

        private SceneData FindScene(string instanceId, string sceneId)
        {
            if (instanceId == null || sceneId == null || !_instances.TryGetValue(instanceId, out var scenes))
                return null;
            if (scenes.TryGetValue(sceneId, out var scene))
                return scene;
            var split = sceneId.IndexOf('_');
            if (split > 0 && _contextMapping.TryGetValue(sceneId.Substring(0, split), out var mapped)
                && scenes.TryGetValue(mapped + sceneId.Substring(split), out scene))
                return scene;
            return null;
        }

        private ContextParameter FindParameter(string instanceId, string id, string scope)
        {
            var candidates = Parameters(instanceId).Where(p => p.Parameter.Id == id).Select(p => p.Parameter).ToList();
            if (candidates.Count == 0)
                return null;
            return candidates.Find(p => p.ActionScope == scope)
                   ?? candidates.Find(p => p.ActionScope == AllScope)
                   ?? (scope == AllScope || string.IsNullOrEmpty(scope) ? candidates[0] : null);
        }

        private IEnumerable<(SceneData Scene, ContextParameter Parameter)> Parameters(string instanceId)
        {
            if (instanceId == null || !_instances.TryGetValue(instanceId, out var scenes))
                yield break;
            foreach (var scene in scenes.Values)
                foreach (var parameter in scene.ContextParameters)
                    yield return (scene, parameter);
        }

        private static bool ScopeMatches(string parameterScope, string scope)
        {
            return scope == AllScope || parameterScope == AllScope || parameterScope == scope
                   || (string.IsNullOrEmpty(scope) && string.IsNullOrEmpty(parameterScope));
        }

        private int CurrentSlot(string instanceId)
        {
            return instanceId != null && _slots.TryGetValue(instanceId, out var slot) ? slot : 0;
        }

        /// <summary>
        /// Stores one value. Returns false, leaving the parameter unchanged, when the value cannot
        /// be read as the parameter's type.
        /// </summary>
        private bool SetValue(string instanceId, SceneData scene, ContextParameter parameter, object value, int index, List<SceneData> changed)
        {
            if (!ValueConverter.TryConvert(parameter.Type, value, out var converted))
                return false;
            if (parameter.MultipleValues != null)
            {
                if (converted is IEnumerable values && converted is not string)
                {
                    var copy = values.Cast<object>().ToList();
                    parameter.MultipleValues.Clear();
                    parameter.MultipleValues.AddRange(copy);
                }
                else
                {
                    parameter.MultipleValues.Add(converted);
                }
            }
            else if (parameter.AlternateValues != null && parameter.AlternateValues.Length > 0
                     && index >= 0 && index < parameter.AlternateValues.Length)
            {
                parameter.AlternateValues[index] = converted;
                if (index == CurrentSlot(instanceId))
                    parameter.RuntimeValue = converted;
            }
            else
            {
                parameter.RuntimeValue = converted;
            }
            AddChanged(changed, scene.SceneId, parameter);
            if (SimulationTime.IsTimeVariable(instanceId, parameter.Name) && converted != null
                && double.TryParse(Convert.ToString(converted, System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var time))
            {
                SimulationTime.SetExternalTime(time);
            }
            return true;
        }

        private static void AddChanged(List<SceneData> changed, string sceneId, ContextParameter parameter)
        {
            var scene = changed.Find(s => s.SceneId == sceneId);
            if (scene == null)
            {
                scene = new SceneData { SceneId = sceneId };
                changed.Add(scene);
            }
            if (!scene.ContextParameters.Contains(parameter))
                scene.ContextParameters.Add(parameter);
        }

        private void RefreshSimulationTime(IEnumerable<ContextParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (parameter?.Id == SimTimeID)
                    parameter.RuntimeValue = SimulationTime.CurrentTime;
            }
        }

        private static void Announce(string instanceId, List<SceneData> changed)
        {
            if (changed.Count > 0)
                NotificationEventHub.OnParameterChanged(instanceId, changed);
        }
    }
}
