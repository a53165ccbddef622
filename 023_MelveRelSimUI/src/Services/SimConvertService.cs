/*
 * Turns simulation model objects into scheduling-engine inputs: a JobContext for a simulation
 * instance, ISolver objects built from solution models, and ContextParameters built from solution
 * parameters. One lazily created instance holds the root SimulationInstance given through
 * SetSimInstance, and GetContext searches that tree. GetSolverAndAddDataList registers parameters
 * in DataCenter before building solvers, and it uses ConvertTo for both ordinary and pin
 * parameters. ConvertTo resolves types against SingleApp's current work.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using static MelveRel.Engine.SchedulingEngine.JobManager;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.UI.Services
{
    public class SimConvertService
    {
        /// <summary>
        /// Root of the instance tree that GetContext searches; it stays null until SetSimInstance
        /// is called, so that call must come first.
        /// </summary>
        private SimulationInstance simulationInstance;

        private static SimConvertService instance;
        private SimConvertService() {

        }

        public void SetSimInstance(SimulationInstance simInstance)
        {
            simulationInstance = simInstance;
        }
        /// <summary>
        /// The instance is created lazily on first call, with no locking.
        /// </summary>
        public static SimConvertService Instance()
        {
            //单例模式
            if (instance == null)
            {
                instance = new SimConvertService();
            }
            return instance;
        }

        /// <summary>
        /// ContextKind becomes Class or Property by schema generalization, with Class checked
        /// first; if neither matches, it keeps its default. Only the Property branch copies the
        /// context's "type" data property into ContextType, and only when that property exists.
        /// </summary>
        public JobContext ConvertToExecuteContext(SimulationInstance instance, string instanceId, string ownerInstance="")
        {
            JobContext jobContext = new JobContext();
            jobContext.InstanceId = instanceId;
            jobContext.ContextId = instance.Context.Id;
            // Auto-start is on only when the instance does not use a start-object behavior action.
            jobContext.IsAutoStart = !instance.UsedStartObjectBehaviorAction;
            if (instance.Context.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false, true))
            {
                jobContext.ContextKind = ContextKind.Class;
            }
            else if (instance.Context.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
            {
                jobContext.ContextKind = ContextKind.Property;
                if(instance.Context.TryGetDataProperty("type", out var type))
                {
                    jobContext.ContextType = type.Value;
                }
            }
            //如果是行为，上下文就应该是对象
            if (instance.Element.SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId()))
            {
                jobContext.ContextId = instance.Context.Id;
                // Caller is set only for Behavior elements and defaults to an empty string when no
                // owner is passed.
                jobContext.Caller = ownerInstance;
            }
            return jobContext;
        }

        /// <summary>
        /// Returns an empty list for null or empty input. Every parameter of every solution is
        /// added to DataCenter under insKey and sceneId, even for solutions with no script; a
        /// solution with a blank ScriptExpression yields no solver.
        /// </summary>
        public List<ISolver> GetSolverAndAddDataList(List<SolutionModel> scriptSolvers, string sceneId, string insKey)
        {
            List<ISolver> solvers = new List<ISolver>();
            if (scriptSolvers?.Count > 0)
            {
                //给计算模型中加入上下文中所有的属性，哪怕属性中并没有计算表达式
                foreach (var scriptSolver in scriptSolvers)
                {
                    foreach (var p in scriptSolver.Parameters)
                    {
                        DataCenter.Instance.AddData(new DataCenterModel() { InstanceId = insKey, sceneId = sceneId, Parameter = ConvertTo(p) });
                    }
                    if (string.IsNullOrWhiteSpace(scriptSolver.ScriptExpress))
                    {
                        continue;
                    }
                    else
                    {
                        // Both InstanceKey and ContextKey take insKey. ParaIdList keeps the
                        // DataIds in parameter order.
                        CalculationModel model = new CalculationModel() { Key = scriptSolver.Key, Language = scriptSolver.Language, Script = scriptSolver.ScriptExpress, ScriptType = (int)scriptSolver.ExpressType, ParaIdList = scriptSolver.Parameters.Select(s => s.DataId).ToList(), InstanceKey= insKey, ContextKey= insKey, ScriptTokens= scriptSolver.ScriptTokens, SolverPid= scriptSolver.Pid, ActionScope= scriptSolver.ActionScope, FullName= CommonFunction.GetFullName(scriptSolver.ActionScope, "", scriptSolver.DataId) };
                        foreach (var p in scriptSolver.PinParameters)
                        {
                            //参数针脚，有可能是重入进来的数据，因此不做处理，都是上一次计算的结果
                            model.InputPinParameters.Add(ConvertTo(p));
                        }
                        foreach (var p in scriptSolver.ConnectionLines)
                        {
                            // Each connection line becomes one assignment from source to target,
                            // keeping the action scope of each end.
                            model.AssignmentChain.Add(new AssignmentModel() { SourceId = p.SourceParameter.DataId, SourceScope = p.SourceParameter.ActionScope, TargetId = p.TargetParameter.DataId, TargetScope = p.TargetParameter.ActionScope });
                        }
                        // Solvers are appended in the order of scriptSolvers, skipping those
                        // without script.
                        solvers.Add(Calculation.CreateSolver(model));
                    }
                }
            }
            return solvers;
        }

        /// <summary>
        /// A non-empty fixedScope replaces the parameter's own ActionScope. The type mapping checks
        /// Enumeration first, so an enumeration becomes "String" even if other checks would match.
        /// Otherwise the type becomes Real, Integer or Boolean by inheritance, and any other type,
        /// or one not found in the current work, keeps par.Type.
        /// </summary>
        public ContextParameter ConvertTo(SolutionParameter par, string fixedScope="")
        {
            ContextParameter ret= new ContextParameter() { Id = par.DataId, Name = par.Name, Type = par.Type, InitialValue = par.Value, Direction = (int)par.Direction, ActionScope= string.IsNullOrEmpty(fixedScope)? par.ActionScope: fixedScope , OwnerId= par.OwnerId};
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(par.Type, out DataItem item))
            {
                if (item.SchemaId.IsGeneralizationFrom("Enumeration".ToSchemaId()))
                {
                    ret.Type = "String";
                }
                else if(item.Id.IsInheritedFrom(SingleApp.Instance().CurrentWork.GetTypeValueByName("Real")))
                {
                    ret.Type = "Real";
                }
                else if (item.Id.IsInheritedFrom(SingleApp.Instance().CurrentWork.GetTypeValueByName("Integer")))
                {
                    ret.Type = "Integer";
                }
                else if (item.Id.IsInheritedFrom(SingleApp.Instance().CurrentWork.GetTypeValueByName("Boolean")))
                {
                    ret.Type = "Boolean";
                }
            }

            //多重性
            if (par.MultipleSlots > 1)
            {
                // With MultipleSlots 3 and Value "1,,2", empty entries are dropped, so
                // AlternateValues is ["1","2"] and RuntimeValue is "1".
                if (par.Value != null && par.Value.Contains(","))
                {
                    ret.AlternateValues = par.Value.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
                    ret.RuntimeValue = ((object[])ret.AlternateValues)[0];
                }
                else
                {
                    // With no comma, for example Value "5" and MultipleSlots 3, AlternateValues is
                    // an array of three nulls and RuntimeValue is "5".
                    ret.AlternateValues = new object[par.MultipleSlots];
                    ret.RuntimeValue = par.Value;
                }
            }
            else
            {
                ret.RuntimeValue = par.Value;
                ret.AlternateValues = Array.Empty<object>();
            }
            // Only the "*" multiplicity gets an empty MultipleValues list; any other value leaves
            // it as it is.
            if (par.Multiplicity == "*")
            {
                ret.MultipleValues = new List<object>();
            }
            return ret;
        }

        /// <summary>
        /// Finds the instance whose direct SubInstances contain subInstance, then walks up until a
        /// context is a Class, Property or InstanceSpecification, and returns that context. Returns
        /// null if any step finds no parent.
        /// </summary>
        private DataItem GetContext(SimulationInstance subInstance)
        {
            //1. 找到父级根
            Func<SimulationInstance, SimulationInstance, SimulationInstance> action = null;
            action = (root, instance) => {

                foreach (SimulationInstance subIns in root.SubInstances)
                {
                    // A match compares element and context ids, not references, so the first equal
                    // pair found depth-first wins.
                    if (subIns.Element.Id == instance.Element.Id && subIns.Context.Id == instance.Context.Id)
                    {
                        return root;
                    }
                    var result = action(subIns, instance);
                    if (result != null) return result;
                }
                return null;
            };
            SimulationInstance parent = action(this.simulationInstance, subInstance);
            if(parent== null)
            {
                return null;
            }
            while(!parent.Context.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()) && !parent.Context.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()) && !parent.Context.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
            {
                // Each step searches again from the root to find the current parent's own parent;
                // the root itself has none, which ends the walk with null.
                parent = action(this.simulationInstance, parent);
                if (parent == null) return null;
            }
            return parent.Context;
        }
    }
}
