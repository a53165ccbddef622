/*
 * Turns a list of solution models into a flat, ordered list of steps and runs them against the
 * shared DataCenter. Build keeps only the models that have a script and puts them in dependency
 * order. Each model becomes random-number steps, a pre-assign step, a calculate or validate step,
 * and a post-assign step, and Build also records the step index each parameter should restart
 * from. Start runs the steps once per slot, or, when the dependencies loop back on themselves,
 * repeats them until the output values stop changing. Once a run finishes, a ParameterChanged
 * event for this instance re-runs from the earliest affected step. Build must be called before
 * Start. Pause and Stop work only through the shared isExecuting flag and stepIndex.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SchedulingEngine.Tools;
using System.Text;

namespace MelveRel.Engine.CalculateEngine
{
    /// <summary>
    /// Implements IExecutionJob. All mutable state lives in instance fields, so a single run must
    /// not overlap with another Start on the same object.
    /// </summary>
    public class ParameterExecutionEngine : IExecutionJob
    {
        /// <summary>
        /// Flat step list filled by ConvertToSteps. Its indices are what inputMapping, startIndex
        /// and stepIndex refer to, so rebuilding it makes any stored index stale.
        /// </summary>
        private List<IStep> steps = new List<IStep>();
        /// <summary>
        /// Every model passed to Build, including those without a script. LoopPreAssign and
        /// LoopPostAssign search only the script-less ones.
        /// </summary>
        private List<SolutionModel> _allSolutionModels;
        /// <summary>
        /// Only models with a non-blank ScriptExpress. They are in topological order when the sort
        /// succeeds.
        /// </summary>
        private List<SolutionModel> _runSolutionModels;
        /// <summary>
        /// Cleared by Pause and Stop and set again by Start. Start checks it after each step, or
        /// after each full pass in Terminate mode.
        /// </summary>
        private bool isExecuting = true;
        /// <summary>
        /// Index of the first step Start runs. Build resets it to 0, and the change handler moves
        /// it forward to the step mapped to a changed parameter.
        /// </summary>
        private int startIndex = 0;
        /// <summary>
        /// Index just after the last completed step. Stop uses it to find the step to interrupt,
        /// and RunStep uses it to continue one step at a time.
        /// </summary>
        private int stepIndex = 0;
        /// <summary>
        /// Number of slot passes in Start. It starts at 1 and is only ever raised, to the largest
        /// MultipleSlots value, by ExtractNumberOfExecute.
        /// </summary>
        private int executeNum = 1;
        private AlgorithmType algorithmType = AlgorithmType.Simple;
        /// <summary>
        /// Snapshot of every Out or InOut value in Terminate mode. IsTerminateCycle compares it
        /// with the runtime values to decide whether another pass is needed.
        /// </summary>
        private List<SolutionResult> previousResult = new List<SolutionResult>();
        /// <summary>
        /// Set by IsBraytonCycleAlgorithm to the first model whose In parameters all trace back to
        /// initialized sources.
        /// </summary>
        private SolutionModel firstModel = null;
        private SolutionModel _curSolutionModel;

        /// <summary>
        /// Maps a key of the form scope, underscore, id to the step index a rerun should start
        /// from. Only the first index recorded for a key is kept.
        /// </summary>
        private Dictionary<string, int> inputMapping = new Dictionary<string, int>();
        public bool IsSynchronized => false;

        public JobContext ExecuteContext { get; set; }

        public JobKinds JobKind => JobKinds.ParameterExecutionEngine;

        public string Key { get; set; }

        public object ContextData { get; set; }

        public string PreCondition { get; set; }

        public string PostCondition { get; set; }

        public object PreData { get; set; }

        public RunningStates RunningState { get; private set; }

        public List<ISolver> Solvers { get; set; }

        /// <summary>
        /// Raised at the end of every Start, including a run cut short by Pause or Stop.
        /// </summary>
        public event Action CalculateCompleted;
        /// <summary>
        /// Becomes Finish only when Start returns. The change handler reruns the steps only in that
        /// state.
        /// </summary>
        private ExecuteState _executeState = ExecuteState.NotPerformed;

        public ParameterExecutionEngine()
        {
        }

        /// <summary>
        /// Reruns the steps when a parameter of this instance changes. Events are ignored unless
        /// this job is Running, belongs to this instance and FireValueChangeEvent is on.
        /// RunningState stays Running after Start returns, so a finished run keeps reacting to
        /// changes.
        /// </summary>
        private void NotificationEventHub_ParameterChanged(string instanceId,List<SceneData> datas)
        {
            if(RunningState != RunningStates.Running)
            {
                return;
            }
            if(instanceId != ExecuteContext.InstanceId)
            {
                return;
            }
            if(SchedulingMQ.FireValueChangeEvent == false)
            {
                return;
            }
            // Finish is set only once Start has completed. Start also detaches this handler while
            // steps run, so a change pushed mid-run does not start a nested run.
            if(_executeState == ExecuteState.Finish)
            {
                startIndex = -1;
                // Takes the first inputMapping entry, in dictionary enumeration order, whose key
                // matches a changed parameter. For example, a change with ActionScope "S" and Id
                // "p" matches key "S_p", and if that key maps to 4 the rerun starts at step 4.
                // With no match the rerun starts at 0.
                foreach(var kv in inputMapping)
                {
                    if(datas.Exists(a => a.ContextParameters.Exists(o => o.ActionScope + "_"+o.Id == kv.Key)))
                    {
                        startIndex = kv.Value;
                        break;
                    }
                }
                if(startIndex < 0)
                {
                    startIndex = 0;
                }
                _executeState = ExecuteState.NotPerformed;
                // In RollUp mode the multiple values are reset and the rerun always starts from
                // step 0, whatever the mapping found.
                if (algorithmType == AlgorithmType.RollUp)
                {
                    DataCenter.Instance.ResetMultipleValues();
                    startIndex = 0;
                }
                // Runs synchronously on the thread that raised the event.
                Start();
            }
        }

        /// <summary>
        /// Returns false without touching the solvers when ContextData is not a List of
        /// SolutionModel. The order of the steps matters: sorting fills _runSolutionModels, which
        /// ConvertToSteps reads, and ExtractInputStep reads the finished step list. Steps are built
        /// even when a solver fails, but RunningState becomes Ready only when every solver built.
        /// </summary>
        public bool Build()
        {
            steps.Clear();
            bool allBuilt = true;
            if (ContextData is List<SolutionModel> solutionModels)
            {
                foreach (var solver in Solvers)
                {
                    // The non-short-circuit &= runs every solver's Build even after one of them
                    // has returned false.
                    allBuilt&= solver.Build();
                }

                _allSolutionModels = solutionModels;
                SortAndIdentifyAlgorithmType(solutionModels);

                ConvertToSteps();
                PrintExcuteStep();
                ExtractNumberOfExecute();
                ExtractInputStep();
                if(allBuilt)
                    RunningState = RunningStates.Ready;
                startIndex = 0;
                return allBuilt;

            }
            return false;
        }


        /// <summary>
        /// Detaches the change handler first, both through the event and through
        /// RemoveSpecificEvents, so values written during the run do not trigger reruns. It is
        /// attached again only after the run finishes.
        /// </summary>
        public void Start()
        {
            isExecuting = true;
            RunningState = RunningStates.Running;
            NotificationEventHub.ParameterChanged-= NotificationEventHub_ParameterChanged;
            NotificationEventHub.RemoveSpecificEvents(NotificationEventHub_ParameterChanged);
            if (algorithmType != AlgorithmType.Terminate)
            {
                // Selects slot 0 in the DataCenter before the first pass. Each later slot is
                // pushed after the pass before it. For example, executeNum 3 gives three passes,
                // with PushValue 1 after pass 0, PushValue 2 after pass 1, and nothing after the
                // last.
                DataCenter.Instance.PushValue(ExecuteContext.InstanceId, 0);

                for (int i =0;i< executeNum; i++)
                {
                    for (int j = startIndex; j < steps.Count; j++)
                    {
                        // Only a ValidateStep receives the slot index. Every other step gets null.
                        if (steps[j] is ValidateStep validateStep)
                        {
                            steps[j].Execute(i);
                        }
                        else
                        {
                            steps[j].Execute(null);
                        }
                        // Recorded after each step so that Stop and RunStep know where execution
                        // stands.
                        stepIndex = j + 1;
                        // A Pause or Stop during a step breaks out of the inner loop, and the
                        // outer slot loop then stops without pushing the remaining slots.
                        if (!isExecuting)
                        {
                            break;
                        }
                    }

                    if (!isExecuting)
                    {
                        break;
                    }

                    if (i + 1 < executeNum)
                    {
                        //继续进行下个循环
                        DataCenter.Instance.PushValue(ExecuteContext.InstanceId, i+1);
                    }
                }
            }
            else
            {
                // Terminate mode, chosen when the models form a cycle. Every step from startIndex
                // runs, then IsTerminateCycle compares the outputs, and the loop repeats while any
                // output changed. A Pause or Stop is noticed only at the end of a full pass.
                do
                {
                    for (int i = startIndex; i < steps.Count; i++)
                    {
                        steps[i].Execute(null);
                        stepIndex = i + 1;
                    }
                    if (!isExecuting)
                    {
                        break;
                    }
                } while (IsTerminateCycle());
            }

            // After any run, finished or broken off, the state is reset, completion is signalled
            // and the handler is attached again, in that order.
            stepIndex = 0;
            _executeState = ExecuteState.Finish;
            CalculateCompleted?.Invoke();
            NotificationEventHub.ParameterChanged += NotificationEventHub_ParameterChanged;
        }

        /// <summary>
        /// Runs the step at stepIndex with a null argument and advances. This passes null even to a
        /// ValidateStep and does not push a slot value.
        /// </summary>
        public void RunStep()
        {
            if (stepIndex < steps.Count - 1)
            {
                steps[stepIndex].Execute(null);
                stepIndex++;
            }
        }

        /// <summary>
        /// Only sets the flag. The step currently running is not interrupted, and Start leaves its
        /// loop after that step returns.
        /// </summary>
        public void Pause()
        {
            isExecuting = false;
            RunningState = RunningStates.Pause;
        }

        /// <summary>
        /// Calls Start, which begins again at startIndex and slot 0, not at the step where the
        /// pause happened.
        /// </summary>
        public void Continue()
        {
            isExecuting = true;
            RunningState = RunningStates.Running;
            Start();
        }

        /// <summary>
        /// Interrupts the step at stepIndex, but only when it is a CalculateStep. While Start runs
        /// steps in sequence, stepIndex equals the index of the step in progress.
        /// </summary>
        public void Stop()
        {
            if (steps.Count > 0 && stepIndex < steps.Count && steps[stepIndex] != null 
                && steps[stepIndex] is CalculateStep step)
            {
                step.Interrupt();
            }
            isExecuting = false;
            stepIndex = 0;
            RunningState = RunningStates.Stop;
        }

        /// <summary>
        /// For each scripted model, in sorted order, appends its random-number steps, a pre-assign
        /// step, the calculate or validate step, and a post-assign step. A model with no
        /// ConnectionLines gets only a CalculateStep. The solver is matched by ActionScope and Key,
        /// and Find yields null when nothing matches.
        /// </summary>
        private void ConvertToSteps()
        {
            foreach (var solver in _runSolutionModels)
            {
                _curSolutionModel = solver;
                if (solver.ConnectionLines != null)
                {
                    RandomNumStep(solver);
                    PreAssign(solver);
                    // A validation model becomes a ValidateStep carrying ContextKey, which
                    // ExtractInputStep uses to build its mapping keys.
                    if (solver.ExpressType == ScriptExpressType.Validation)
                    {
                        steps.Add(new ValidateStep()
                        {
                            Key = Key,
                            ContextKey = ExecuteContext.ContextId,
                            Solver = Solvers.Find(o => o.Calculate.ActionScope == solver.ActionScope && o.Calculate.Key == solver.Key)
                        });
                    }
                    else
                    {
                        steps.Add(new CalculateStep()
                        {
                            Key = Key,
                            Solver = Solvers.Find(o => o.Calculate.ActionScope == solver.ActionScope && o.Calculate.Key == solver.Key)
                        });
                    }
                    PostAssign(solver);
                }
                else
                {
                    steps.Add(new CalculateStep()
                    {
                        Key = Key,
                        Solver = Solvers.Find(o => o.Calculate.ActionScope == solver.ActionScope && o.Calculate.Key == solver.Key)
                    });
                }
            }
        }

        /// <summary>
        /// Adds a step for each non-obsolete In or InOut connection whose source has a
        /// ParameterKind of 2 or 3. It also looks one hop upstream, at connections into that source
        /// where the upstream source is initialized and the target is not.
        /// </summary>
        private void RandomNumStep(SolutionModel solver)
        {
            var lst = solver.ConnectionLines.FindAll(c => c.TargetParameter.Direction == DirectionEnum.In || c.TargetParameter.Direction == DirectionEnum.InOut);
            foreach (var conn in lst)
            {
                if (conn.IsObsolete)
                {
                    continue;
                }
                if(conn.SourceParameter.ParameterKind > 1 && conn.SourceParameter.ParameterKind < 4)
                {
                    steps.Add(new RandomNumStep()
                    {
                        InstanceKey = ExecuteContext.InstanceId,
                        Key = Key,
                        Parameter = conn.SourceParameter
                    });
                }
                var otherConns = solver.ConnectionLines.FindAll(c => c.TargetParameter.DataId == conn.SourceParameter.DataId && c.TargetParameter.ActionScope == conn.SourceParameter.ActionScope);
                foreach (var conn1 in otherConns)
                {
                    if (conn1.SourceParameter.IsInitialized && !conn1.TargetParameter.IsInitialized)
                    {
                        if (conn1.SourceParameter.ParameterKind > 1 && conn1.SourceParameter.ParameterKind < 4)
                        {
                            steps.Add(new RandomNumStep()
                            {
                                InstanceKey = ExecuteContext.InstanceId,
                                Key = Key,
                                Parameter = conn1.SourceParameter
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the step immediately before is checked for an existing AssignStep. Connections
        /// already listed there are skipped, so a value copied by the previous model's post-assign
        /// is not copied again.
        /// </summary>
        private void PreAssign(SolutionModel solver)
        {
            AssignStep assignStep = null;
            if (steps.Count > 1 && steps[steps.Count - 1] is AssignStep prevStep)
            {
                assignStep = prevStep;
            }

            List<AssignmentModel> lst = new List<AssignmentModel>();

            var list = solver.ConnectionLines.FindAll(c => c.TargetParameter.Direction == DirectionEnum.In || c.TargetParameter.Direction == DirectionEnum.InOut);
            foreach (var conn in list)
            {
                if(conn.IsObsolete)
                {
                    continue;
                }
                // Both branches add the same model. The previous AssignStep only decides whether
                // the duplicate check above runs.
                if (assignStep != null)
                {
                    var sm = assignStep.AssignmentModels.Find(o => o.SourceId == conn.SourceParameter.DataId
                    && o.SourceScope == conn.SourceParameter.ActionScope
                    && o.TargetId == conn.TargetParameter.DataId
                    && o.TargetScope == conn.TargetParameter.ActionScope);
                    if (sm != null)
                    {
                        continue;
                    }

                    lst.Add(new AssignmentModel()
                    {
                        SourceId = conn.SourceParameter.DataId,
                        SourceScope = conn.SourceParameter.ActionScope,
                        SourceFullName = conn.SourceParameter.FullName,
                        TargetId = conn.TargetParameter.DataId,
                        TargetScope = conn.TargetParameter.ActionScope,
                        TargetFullName = conn.TargetParameter.FullName
                    });
                }
                else
                {
                    lst.Add(new AssignmentModel()
                    {
                        SourceId = conn.SourceParameter.DataId,
                        SourceScope = conn.SourceParameter.ActionScope,
                        SourceFullName = conn.SourceParameter.FullName,
                        TargetId = conn.TargetParameter.DataId,
                        TargetScope = conn.TargetParameter.ActionScope,
                        TargetFullName = conn.TargetParameter.FullName
                    });
                }

                // Upstream connections inside the model are inserted at the front so they run
                // before the direct copy. For example, B to A followed by an initialized C to B
                // gives the list C to B, then B to A. When no upstream connection qualifies, the
                // search continues in other models starting from the direct source.
                bool noUpstreamAssign = true;
                var takeConns = solver.ConnectionLines.FindAll(c => c.TargetParameter.DataId == conn.SourceParameter.DataId && c.TargetParameter.ActionScope == conn.SourceParameter.ActionScope);
                if(takeConns.Count > 0)
                {
                    foreach (var takeConn in takeConns)
                    {
                        if (!takeConn.SourceParameter.IsInitialized || takeConn.TargetParameter.IsInitialized)
                        {
                            continue;
                        }
                        noUpstreamAssign = false;
                        lst.Insert(0,new AssignmentModel()
                        {
                            SourceId = takeConn.SourceParameter.DataId,
                            SourceScope = takeConn.SourceParameter.ActionScope,
                            SourceFullName = takeConn.SourceParameter.FullName,
                            TargetId = takeConn.TargetParameter.DataId,
                            TargetScope = takeConn.TargetParameter.ActionScope,
                            TargetFullName = takeConn.TargetParameter.FullName
                        });
                        LoopPreAssign(takeConn.SourceParameter, lst, solver.Id);
                    }
                }
                if(noUpstreamAssign)
                {
                    LoopPreAssign(conn.SourceParameter, lst, solver.Id);
                }
            }
            
            // No AssignStep is added when nothing needs copying.
            if (lst.Count > 0)
            {
                steps.Add(
                    new AssignStep()
                    {
                        InstanceKey = ExecuteContext.InstanceId,
                        Key = Key,
                        AssignmentModels = lst
                    });

            }
        }

        /// <summary>
        /// Walks upstream through script-less models other than the one just visited. Each hop
        /// needs an initialized source and an uninitialized target, and a target scope of "All"
        /// matches any scope. Each hop is inserted at the front, so the deepest source is copied
        /// first. The target is recorded with targetPar's id and scope, so an "All" connection is
        /// stored under the concrete scope.
        /// </summary>
        private void LoopPreAssign(SolutionParameter targetPar, List<AssignmentModel> lst, string exceptSolution)
        {
            var solutions = _allSolutionModels.FindAll(c => c.Id != exceptSolution && string.IsNullOrWhiteSpace(c.ScriptExpress));
            foreach (var solution in solutions)
            {
                var takeConns = solution.ConnectionLines.FindAll(c => c.TargetParameter.DataId == targetPar.DataId 
                                                && (c.TargetParameter.ActionScope == targetPar.ActionScope||c.TargetParameter.ActionScope=="All"));
                foreach (var takeConn in takeConns)
                {
                    if (!takeConn.SourceParameter.IsInitialized || takeConn.TargetParameter.IsInitialized)
                    {
                        continue;
                    }
                    lst.Insert(0, new AssignmentModel()
                    {
                        SourceId = takeConn.SourceParameter.DataId,
                        SourceScope = takeConn.SourceParameter.ActionScope,
                        SourceFullName = takeConn.SourceParameter.FullName,
                        TargetId = targetPar.DataId,
                        TargetScope = targetPar.ActionScope,
                        TargetFullName = takeConn.TargetParameter.FullName
                    });
                    LoopPreAssign(takeConn.SourceParameter, lst, solution.Id);
                }
            }
        }

        /// <summary>
        /// Copies this model's Out or InOut values forward. Downstream connections inside the model
        /// are appended after the direct copy, so the order of the list follows the data flow. When
        /// none qualify, the search goes on through other models from the direct target.
        /// </summary>
        private void PostAssign(SolutionModel solver)
        {
            List<AssignmentModel> lst = new List<AssignmentModel>();
            var conns = solver.ConnectionLines.FindAll(c => c.SourceParameter.Direction == DirectionEnum.Out || c.SourceParameter.Direction == DirectionEnum.InOut);
            foreach (var conn in conns)
            {
                if(conn.IsObsolete)
                {
                    continue;
                }
                lst.Add(new AssignmentModel()
                {
                    SourceId = conn.SourceParameter.DataId,
                    SourceScope = conn.SourceParameter.ActionScope,
                    SourceFullName = conn.SourceParameter.FullName,
                    TargetId = conn.TargetParameter.DataId,
                    TargetScope = conn.TargetParameter.ActionScope,
                    TargetFullName = conn.TargetParameter.FullName
                });

                bool noOnwardAssign = true;
                var pushConns = solver.ConnectionLines.FindAll(c => c.SourceParameter.DataId == conn.TargetParameter.DataId && c.SourceParameter.ActionScope == conn.TargetParameter.ActionScope);
                foreach (var item in pushConns)
                {
                    if (item.TargetParameter.IsInitialized )
                    {
                        continue;
                    }
                    // A target that is one of this model's own Out parameters is not written.
                    var par = solver.Parameters.Find(o => o.DataId == item.TargetParameter.DataId && o.ActionScope == item.TargetParameter.ActionScope);
                    if (par != null && par.Direction== DirectionEnum.Out)
                    {
                        continue;
                    }

                    noOnwardAssign = false;
                    lst.Add(new AssignmentModel()
                    {
                        SourceId = item.SourceParameter.DataId,
                        SourceScope = item.SourceParameter.ActionScope,
                        SourceFullName = item.SourceParameter.FullName,
                        TargetId = item.TargetParameter.DataId,
                        TargetScope = item.TargetParameter.ActionScope,
                        TargetFullName = item.TargetParameter.FullName
                    });
                    LoopPostAssign(item.TargetParameter, lst,  solver.Id);
                }
                if (noOnwardAssign)
                {
                    LoopPostAssign(conn.TargetParameter, lst, solver.Id);
                }
            }

            if (lst.Count > 0)
            {

                steps.Add(
                    new AssignStep()
                    {
                        InstanceKey = ExecuteContext.InstanceId,
                        Key = Key,
                        AssignmentModels = lst
                    });
            }
        }

        /// <summary>
        /// Walks downstream through script-less models other than the caller's. It is the mirror of
        /// LoopPreAssign, but keeps only connections whose target is initialized and whose source
        /// is not. The source is recorded as sourcePar, so a match through an "All" scope is stored
        /// under the concrete scope.
        /// </summary>
        private void LoopPostAssign(SolutionParameter sourcePar,List<AssignmentModel> lst, string exceptSolution)
        {
            var solutions = _allSolutionModels.FindAll(c => c.Id != exceptSolution && string.IsNullOrWhiteSpace(c.ScriptExpress));
            foreach (var solution in solutions)
            {
                var pushConns = solution.ConnectionLines.FindAll(c => c.SourceParameter.DataId == sourcePar.DataId 
                                                && (c.SourceParameter.ActionScope == sourcePar.ActionScope || c.SourceParameter.ActionScope=="All"));
                foreach (var item in pushConns)
                {
                    if (!item.TargetParameter.IsInitialized || item.SourceParameter.IsInitialized)
                    {
                        continue;
                    }

                    lst.Add(new AssignmentModel()
                    {
                        SourceId = sourcePar.DataId,
                        SourceScope = sourcePar.ActionScope,
                        SourceFullName = sourcePar.FullName,
                        TargetId = item.TargetParameter.DataId,
                        TargetScope = item.TargetParameter.ActionScope,
                        TargetFullName = item.TargetParameter.FullName
                    });
                    LoopPostAssign(item.TargetParameter, lst, solution.Id);
                }
            }
        }

        /// <summary>
        /// Ordering test used by IsCycleAlgorithm. It returns 1 when solver1 feeds solver2 and -1
        /// when solver2 feeds solver1, and solver1 is checked first. For example, if solver1 has an
        /// Out parameter in scope S with id x and any of solver2's connections names S/x, the
        /// result is 1. It returns 0 when neither direction links them.
        /// </summary>
        private int Compare(SolutionModel solver1, SolutionModel solver2)
        {
            var outParameters1 = solver1.Parameters.FindAll(c => (c.Direction & DirectionEnum.Out) == DirectionEnum.Out);
            var outParameters2 = solver2.Parameters.FindAll(c => (c.Direction & DirectionEnum.Out) == DirectionEnum.Out);

            if (outParameters1.Any(xParameter => solver2.ConnectionLines.Any(c =>
                    (c.TargetParameter.DataId == xParameter.DataId && c.TargetParameter.ActionScope == xParameter.ActionScope)
                    || (c.SourceParameter.DataId == xParameter.DataId && c.SourceParameter.ActionScope == xParameter.ActionScope))))
            {
                return 1;
            }

            // Second test: a solver1 target that is the source of a solver2 connection. It counts
            // only if solver2 does not also feed that target from the same source, and no solver2
            // connection into it starts at an Out parameter.
            var conn = solver1.ConnectionLines.Find(o => solver2.ConnectionLines.Exists(a => a.SourceParameter.DataId == o.TargetParameter.DataId && a.SourceParameter.ActionScope == o.TargetParameter.ActionScope));
            if (conn != null)
            {
                var linked = true;
                var drr = solver2.ConnectionLines.FindAll(o => o.TargetParameter.DataId == conn.TargetParameter.DataId && o.TargetParameter.ActionScope == conn.TargetParameter.ActionScope);
                linked &= !drr.Exists(o => o.SourceParameter.DataId == conn.SourceParameter.DataId && o.SourceParameter.ActionScope == conn.SourceParameter.ActionScope);
                linked &= !drr.Exists(o => o.SourceParameter.Direction == DirectionEnum.Out);
                if (linked)
                {
                    return 1;
                }
            }

            if (outParameters2.Any(yParameter => solver1.ConnectionLines.Any(c =>
                    (c.TargetParameter.DataId == yParameter.DataId && c.TargetParameter.ActionScope == yParameter.ActionScope)
                    || (c.SourceParameter.DataId == yParameter.DataId && c.SourceParameter.ActionScope == yParameter.ActionScope))))
            {
                return -1;
            }

            // Mirror of the test above with the roles swapped. Here solver1 must not already link
            // the same pair, and none of solver1's connections from that source may end at an In
            // parameter.
            var conn1 = solver2.ConnectionLines.Find(o => solver1.ConnectionLines.Exists(a => a.SourceParameter.DataId == o.TargetParameter.DataId && a.SourceParameter.ActionScope == o.TargetParameter.ActionScope));
            if (conn1 != null)
            {
                var linked = true;
                var drr = solver1.ConnectionLines.FindAll(o => o.SourceParameter.DataId == conn1.SourceParameter.DataId && o.SourceParameter.ActionScope == conn1.SourceParameter.ActionScope);
                linked &= !drr.Exists(o => o.TargetParameter.DataId == conn1.TargetParameter.DataId && o.TargetParameter.ActionScope == conn1.TargetParameter.ActionScope);
                linked &= !drr.Exists(o => o.TargetParameter.Direction == DirectionEnum.In);
                if (linked)
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the largest MultipleSlots value over every parameter of the scripted models. For
        /// example, slots of 1, 3 and 2 give 3. Values of 1 or less are ignored, so with no
        /// multi-slot parameter executeNum stays at its current value.
        /// </summary>
        private void ExtractNumberOfExecute()
        {
            foreach (var solution in _runSolutionModels)
            {
                foreach (var parameter in solution.Parameters)
                {
                    if (parameter.MultipleSlots > 1)
                    {
                        if (executeNum < parameter.MultipleSlots)
                        {
                            executeNum = parameter.MultipleSlots;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the steps in order, so each key keeps the earliest index. In an AssignStep the
        /// source key maps to the step itself and the target key to the next step, the one that
        /// consumes it, clamped to the last index. For example, an AssignStep at 3 copying S/a to
        /// T/b gives S_a mapped to 3 and T_b mapped to 4. A ValidateStep maps its ContextKey plus
        /// each parameter id to its own index.
        /// </summary>
        private void ExtractInputStep()
        {
            for (int i = 0; i < steps.Count; i++)
            {
                if (steps[i] is AssignStep assignStep)
                {
                    foreach (var am in assignStep.AssignmentModels)
                    {
                        if (!this.inputMapping.ContainsKey(am.SourceScope + "_" + am.SourceId))
                        {
                            inputMapping[am.SourceScope + "_" + am.SourceId] = i;
                        }
                        if (!this.inputMapping.ContainsKey(am.TargetScope + "_" + am.TargetId))
                        {
                            inputMapping[am.TargetScope + "_" + am.TargetId] = i + 1 < steps.Count ? i + 1 : i;
                        }
                    }
                }
                else if (steps[i] is ValidateStep validateStep)
                {
                    foreach (var s in validateStep.Solver.Calculate.ParaIdList)
                    {
                        if (!this.inputMapping.ContainsKey(validateStep.ContextKey + "_" + s))
                        {
                            inputMapping[validateStep.ContextKey + "_" + s] = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null result from the topological sort means the dependencies form a cycle. That case
        /// selects Terminate mode and snapshots the current outputs. Otherwise the mode is RollUp
        /// or Simple.
        /// </summary>
        private void SortAndIdentifyAlgorithmType(List<SolutionModel> solutionModels)
        {
            _runSolutionModels = solutionModels.FindAll(c => !string.IsNullOrWhiteSpace(c.ScriptExpress));
            // 拓扑排序
            var lst = ExpressionSorter.TopologicalSort(_runSolutionModels);
            //循环出现循环依赖
            if (lst != null)
            {
                _runSolutionModels = lst;
                if(IsRollUpAlgorithm(solutionModels))
                {
                    algorithmType = AlgorithmType.RollUp;
                }
                else
                {
                    algorithmType = AlgorithmType.Simple;
                }
                return;
            }
            algorithmType = AlgorithmType.Terminate;
            previousResult.Clear();
            foreach (var m in _runSolutionModels)
            {
                //符合循环终结结果
                foreach (var par in m.Parameters)
                {
                    if (par.Direction == DirectionEnum.Out || par.Direction == DirectionEnum.InOut)
                    {
                        // The snapshot stores Value as it is. IsTerminateCycle later compares it
                        // with RuntimeValue converted by ToString.
                        previousResult.Add(new SolutionResult() { Id = par.DataId, Scope = par.ActionScope,Value = par.Value });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a model M has both scripted and script-less children (Pid equal to M's
        /// DataId), and one of the script-less children has a scripted child whose DataId is also
        /// among M's scripted children. For example, if M has scripted child s and plain child C,
        /// and another scripted model with DataId s has C as its parent, the result is true.
        /// </summary>
        private bool IsRollUpAlgorithm(List<SolutionModel> solutionModels)
        {
            foreach (var model in solutionModels)
            {
                var subScriptModels = solutionModels.FindAll(o => o.Pid == model.DataId && !string.IsNullOrEmpty(o.ScriptExpress));
                if(subScriptModels.Count ==0)
                {
                    continue;
                }
                var subModels = solutionModels.FindAll(o=>o.Pid == model.DataId && string.IsNullOrEmpty(o.ScriptExpress));
                if(subModels.Count == 0)
                {
                    continue;
                }
                foreach (var subModel in subModels)
                {
                    if (solutionModels.Exists(o=>o.Pid==subModel.DataId && !string.IsNullOrEmpty(o.ScriptExpress)
                    && subScriptModels.Exists(a=>a.DataId==o.DataId)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// FindAll returns a new list, so the reordering does not affect the caller's list. After a
        /// swap, i is stepped back so the same position is compared again, and finally the first
        /// and last models are compared. The local firstModel shadows the field and leaves it
        /// unchanged.
        /// </summary>
        private bool IsCycleAlgorithm(List<SolutionModel> solutionModels)
        {
            var models = solutionModels.FindAll(c => !string.IsNullOrWhiteSpace(c.ScriptExpress));

            var firstModel = models[0];
            for (int i = 1; i < models.Count - 1; i++)
            {
                bool swapped = false;
                for (int j = i + 1; j < models.Count; j++)
                {
                    int res = Compare(models[i], models[j]);
                    if (res == -1)
                    {
                        var temp = models[i];
                        models[i] = models[j];
                        models[j] = temp;
                        swapped = true;
                        break;
                    }
                }
                if (swapped)
                    i--;
            }
            int result = Compare(models[0], models[models.Count - 1]);
            if (result == -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each scripted model, follows each In parameter backward through the model's own
        /// connections until it reaches an initialized source. The first input that cannot be
        /// resolved stops counting for that model. The first model whose resolved count equals its
        /// number of In parameters is stored in firstModel.
        /// </summary>
        private bool IsBraytonCycleAlgorithm(List<SolutionModel> solutionModels)
        {
            var models = solutionModels.FindAll(c => !string.IsNullOrWhiteSpace(c.ScriptExpress));
            foreach (var model in models)
            {
                int count = 0;
                foreach (var par in model.Parameters)
                {
                    if (par.Direction == DirectionEnum.In)
                    {
                        var line = model.ConnectionLines.Find(o => o.TargetParameter.DataId == par.DataId && o.TargetParameter.ActionScope == par.ActionScope);
                        if (line != null)
                        {
                            while (!line.SourceParameter.IsInitialized)
                            {
                                line = model.ConnectionLines.Find(o => o.TargetParameter.DataId == line.SourceParameter.DataId && o.TargetParameter.ActionScope == line.SourceParameter.ActionScope);
                                if (line == null)
                                {
                                    break;
                                }
                            }
                            if (line != null && line.SourceParameter.IsInitialized)
                                count++;
                            else
                                break;
                        }

                    }
                }
                if (count == model.Parameters.Count(o => o.Direction == DirectionEnum.In))
                {
                    firstModel = model;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first parameter matching both id and scope across the models in list order,
        /// or null.
        /// </summary>
        private SolutionParameter GetSolutionParameter(List<SolutionModel> solutionModels, string dataId, string scope)
        {
            foreach (var model in solutionModels)
            {
                var par = model.Parameters.Find(o => o.DataId == dataId && o.ActionScope == scope);
                if (par != null)
                {
                    return par;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when another pass is needed. Each snapshot value is compared with the
        /// runtime value as a string, and the snapshot is updated on every difference. For example,
        /// a snapshot of "1.0" against a runtime value of 1.5 becomes "1.5" and asks for another
        /// pass; the next pass, still at "1.5", ends the loop. Missing data or a null RuntimeValue
        /// counts as unchanged.
        /// </summary>
        private bool IsTerminateCycle()
        {
            if (!isExecuting)
            {
                return true;
            }
            bool equals = true;
            for (int i = 0; i < previousResult.Count; i++)
            {
                var data = DataCenter.Instance.GetDataByParameterId(ExecuteContext.InstanceId, previousResult[i].Id, previousResult[i].Scope);
                if (data != null )
                {
                    if (data.RuntimeValue != null && data.RuntimeValue.ToString() != previousResult[i].Value)
                    {
                        equals = false;
                        previousResult[i].Value = data.RuntimeValue.ToString();
                    }
                }
            }
            return !equals;
        }


        /// <summary>
        /// Writes each scripted model's key, expression type and script to the console.
        /// </summary>
        private void PrintSolverStep()
        {
            foreach (var step in _runSolutionModels)
            {
                Console.WriteLine($"{step.Key}:{step.ExpressType} : {step.ScriptExpress}");
            }
        }

        /// <summary>
        /// Logs one line per step with its index, showing "@" as "::". The assignments of one step
        /// are joined with a line break and indentation. RandomNumStep entries are not listed.
        /// </summary>
        private void PrintExcuteStep()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("执行步骤开始------------------------------------------------");
            for (int i = 0; i < this.steps.Count; i++)
            {
                if (steps[i] is CalculateStep step)
                {
                    sb.AppendLine($"【{i}】{step.Solver.Calculate.FullName.Replace("@", "::")}->解算脚本: {step.Solver.Calculate.Script}");
                }
                else if (steps[i] is AssignStep assignStep)
                {
                    string txt = string.Empty;
                    for (int j = 0; j < assignStep.AssignmentModels.Count; j++)
                    {
                        txt += assignStep.AssignmentModels[j].SourceFullName.Replace("@", "::") + " --> " + assignStep.AssignmentModels[j].TargetFullName.Replace("@", "::") + ";"
                            + (j == assignStep.AssignmentModels.Count - 1 ? "" : "\r\n          ");
                    }
                    sb.AppendLine($"【{i}】赋值: {txt}");
                }
                else if (steps[i] is ValidateStep validateStep)
                {
                    sb.AppendLine($"【{i}】验证: {validateStep.Solver.Calculate.Script}");
                }
            }
            sb.AppendLine("执行步骤结束------------------------------------------------");
            SimLog.Output(LogKind.Info, sb.ToString(), null);
        }

        /// <summary>
        /// Detaches the change handler. Start attaches it again when it finishes, so this must be
        /// called after the last run to stop further reruns.
        /// </summary>
        public void Unsubscribe()
        {
            NotificationEventHub.ParameterChanged -= NotificationEventHub_ParameterChanged;
            NotificationEventHub.RemoveSpecificEvents(NotificationEventHub_ParameterChanged);
        }
    }
}
