/*
 * Builds the solution models a simulation runs from the project's model items. A structural pass
 * walks a root item's properties into a tree of SolutionModel objects linked by Pid. Each model
 * holds parameters, constraint scripts and connection lines, with every line end addressed by
 * DataId plus an '@'-joined scope string. SolutionDataReplaceByInstanceSpe then copies slot values
 * from an instance specification into the models and spreads multi-value counts along the lines. A
 * separate behavior pass turns activities, state machines and opaque behaviors into flat lists of
 * script solvers. All passes share one instance and the simulation-time name, which SetSimTime
 * should set before any build.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using BelreVan.ScriptExcute;
using BelreVan.ScriptExcute.Analyzer;
using BelreVan.ScriptExcute.CodeAnalysis;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Sim.Interfaces.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace MelveRel.Sim.UI.Services
{
    /// <summary>
    /// Reached through the single object returned by Instance(). The fields below are shared by
    /// every build, so the last SetSimTime value and the last root item apply to whatever build
    /// runs next.
    /// </summary>
    public class SimulationParameterService
    {
        /// <summary>
        /// Resolved once in the constructor. It answers the queries the current-work service is not
        /// used for here: generalization-inherited items, attached constraints, associated items
        /// and connector ends.
        /// </summary>
        private IDataItemAccess _dataItemAccess;
        /// <summary>
        /// Script identifier that stands for simulation time. A script name equal to it becomes a
        /// "Real" parameter with the shared sim-time id and value "0", instead of being looked up
        /// in the model.
        /// </summary>
        private string simtime = string.Empty;
        private static SimulationParameterService _instance;

        /// <summary>
        /// Private, so the only way to get an object is Instance(), which fills the data item
        /// access service here.
        /// </summary>
        private SimulationParameterService()
        {
            DataAccessService.GetProxy().GetService(out _dataItemAccess);
        }
        /// <summary>
        /// Root item of the latest structural build; each of the two structural entry points
        /// overwrites it.
        /// </summary>
        private DataItem _startData = null;

        /// <summary>
        /// Read again on every access, so each call works against whatever work the application
        /// holds as current at that moment.
        /// </summary>
        private ICurrentService CurrentService => SingleApp.Instance().CurrentWork;

        /// <summary>
        /// Fetched from the proxy on each read rather than cached; only the accept-event branch of
        /// the activity builder reads it.
        /// </summary>
        private static IDataPropertyAccess DataPropertyAccess
        {
            get
            {
                DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess);
                return dataPropertyAccess;
            }
        }

        /// <summary>
        /// Creates the shared object on the first call without any locking; every later call
        /// returns that same object.
        /// </summary>
        public static SimulationParameterService Instance()
        {
            if (_instance == null)
                _instance = new SimulationParameterService();
            return _instance;
        }

        /// <summary>
        /// Call before building models: the constraint, activity and state-machine builders compare
        /// every parsed script name against this value.
        /// </summary>
        public void SetSimTime(string simtime) {
            this.simtime = simtime;
        }

        //项目--根据模型参数获取解算模型
        public List<SolutionModel> FillSolutionModelsByParameter(DataItem dataItem)
        {
            // Only the structural entry points set this field; the behavior and instance-overlay
            // paths leave it alone.
            _startData = dataItem;
            //获取当前项目以及首个结构模型模式下所有解算模型
            List<SolutionModel> solModels = new List<SolutionModel>();
            SolutionModel startSolModel = CreateSolutionModel(dataItem, "");
            // Roots are recognised by an empty Pid, both by SyncActionScopeOfConnEnds and by
            // SolutionDataReplaceByInstanceSpe, which starts matching from "".
            startSolModel.Pid = string.Empty;
            solModels.Add(startSolModel);
            // The set is handed down unchanged through every recursive level of the structural
            // walk.
            HashSet<string> visited = new HashSet<string>();
            // pid and scope both start as the root id. scope then grows by one '@'-joined property
            // id per level: root R holding part P1, whose type holds part P2, gives scopes "R@P1"
            // and "R@P1@P2". pid is only the immediate property id, so those two models get Pid R
            // and then P1.
            FillSubSolutionModels(dataItem, solModels, startSolModel, dataItem.Id, dataItem.Id, visited);
            // Runs last because it rewrites line-end scopes by matching them against parameters
            // that every level must already have added.
            SyncActionScopeOfConnEnds(solModels);
            return solModels;
        }

        /// <summary>
        /// Same walk as FillSolutionModelsByParameter, but it only gathers value parameters and
        /// child models. It produces no stereotype scripts, no constraints, no connector lines and
        /// no scope syncing.
        /// </summary>
        public List<SolutionModel> FillStructurePropertiesByClass(DataItem dataItem)
        {
            _startData = dataItem;
            //获取当前项目以及首个结构模型模式下所有解算模型
            List<SolutionModel> solModels = new List<SolutionModel>();
            SolutionModel startSolModel = CreateSolutionModel(dataItem, "");
            startSolModel.Pid = string.Empty;
            solModels.Add(startSolModel);
            FillSubStructureProperties(dataItem, solModels, startSolModel, dataItem.Id, dataItem.Id);
            return solModels;
        }

        /// <summary>
        /// The first schema test that matches decides the builder. An item that generalizes none of
        /// the three kinds yields an empty list.
        /// </summary>
        public List<SolutionModel> FillSolutionModelsDataByBehavior(DataItem dataItem, DataItem context)
        {
            List<SolutionModel> scriptSolvers = new List<SolutionModel>();
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                FillActivitySimulationData(dataItem, context, ref scriptSolvers);
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                FillStateMachineSimulationData(dataItem, dataItem, context, ref scriptSolvers);
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                FillOpaqueBehaviorSimulationData(dataItem, context, ref scriptSolvers);
            return scriptSolvers;
        }

        /// <summary>
        /// Expects the list produced by the structural pass. Instance slots are matched to models
        /// and parameters by property id (definingFeature), walking down from root models whose Pid
        /// is empty.
        /// </summary>
        public void SolutionDataReplaceByInstanceSpe(List<SolutionModel> allSolModel, DataItem instance)
        {
            // An empty list returns before any lookup, so nothing is marked or propagated.
            if (allSolModel?.Count == 0)
                return;
            // Declared as null first so the lambda body can call itself for nested instance
            // specifications.
            Action<string, DataItem, int> RecursiveReplace = null;
            RecursiveReplace = (solverPid, insSpe, index) =>   //solverPid是结构模式solver的父Pid
            {
                // Maps the property id named by each Slot's definingFeature to that slot. If two
                // slots name the same property, the later one wins.
                Dictionary<string, DataItem> dic = new Dictionary<string, DataItem>();
                //如果存在实例规格，则将Instance中的相关值，赋值给属性类型参数
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(insSpe.Id, out List<DataItem> values))
                {
                    foreach (DataItem item in values)
                    {
                        if (!item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot")))
                            continue;
                        if (ExtendMethodService.TryGetDataProperty(item, "definingFeature", out DataProperty feature))
                            dic[feature.Value] = item;
                    }
                }

                // An instance with no slots leaves everything under it untouched, including deeper
                // levels.
                if (dic.Count == 0)
                    return;

                // At the top call solverPid is "", which selects the root models. Deeper calls
                // pass a model's DataId, which selects its child models.
                List<SolutionModel> solvers = allSolModel.FindAll(o => o.Pid == solverPid);
                if (solvers.Count > 0)
                {
                    foreach (SolutionModel model in solvers)
                    {
                        // A slot for the model's own property holds references to other instance
                        // specifications. Their count becomes the model's Multiplicity, and each
                        // referenced instance fills the model's parameters and is then walked for
                        // the next level.
                        if (dic.TryGetValue(model.DataId, out DataItem insSlot))
                        {
                            GetInstanceValue(insSlot.Id, out string value, out int multipleSlots);
                            // When the slot value parses as a list of ids, each id is looked up.
                            // Ids that do not resolve still count toward Multiplicity but fill
                            // nothing.
                            if (value.IsGuids(out List<string> ids))
                            {
                                //值乘数
                                model.Multiplicity = ids.Count;
                                List<DataItem> ins = new List<DataItem>();
                                for (int i = 0; i < ids.Count; i++)
                                {
                                    if (CurrentService.TryGetDataItem(ids[i], out DataItem item))
                                    {
                                        // At the top index is 0, so the loop position i is used.
                                        // For two referenced instances, i=0 sets each matching
                                        // parameter value and i=1 appends ",value" and raises
                                        // MultipleSlots. Below the top the inherited index is kept
                                        // instead.
                                        FillSolutionParameterData(model, item, index > 0 ? index : i);
                                        RecursiveReplace(model.DataId, item, index > 0 ? index : i);
                                    }
                                }
                             }
                        }
                        else
                        {
                            // With no slot for the model itself, slots that name its parameters
                            // are copied straight in, replacing the value, the initialization flag
                            // and the slot count.
                            foreach (SolutionParameter par in model.Parameters)
                            {
                                if (dic.TryGetValue(par.DataId, out DataItem slot))
                                {
                                    GetInstanceValue(slot.Id, out string value, out int multipleSlots);
                                    par.Value = value;
                                    par.IsInitialized = true;
                                    par.MultipleSlots = multipleSlots;
                                }
                            }

                            // Child models of this model are expanded too when this same instance
                            // has a slot for their property; no nested instance is involved at
                            // this point.
                            List<SolutionModel> lineSolvers = allSolModel.FindAll(o => o.Pid == model.DataId);
                            foreach (SolutionModel lineSolver in lineSolvers)
                            {
                                if (dic.TryGetValue(lineSolver.DataId, out DataItem lineSlot))
                                {
                                    GetInstanceValue(lineSlot.Id, out string value, out int multipleSlots);
                                    // Same handling as for the model's own slot: the id count
                                    // becomes the child's Multiplicity and each resolved instance
                                    // is filled in and walked.
                                    if (value.IsGuids(out List<string> ids))
                                    {
                                        //值乘数
                                        lineSolver.Multiplicity = ids.Count;
                                        List<DataItem> ins = new List<DataItem>();
                                        for (int i = 0; i < ids.Count; i++)
                                        {
                                            if (CurrentService.TryGetDataItem(ids[i], out DataItem item))
                                            {
                                                FillSolutionParameterData(lineSolver, item, index > 0 ? index : i);
                                                RecursiveReplace(lineSolver.DataId, item, index > 0 ? index : i);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // Starts at the root models (Pid "") with the given instance and index 0.
            RecursiveReplace("", instance, 0);

            //连接线参数父子关系
            SetInitializedForConnParamter(allSolModel);
            // After the line ends have been marked as initialized, any parameter whose
            // MultipleSlots was raised above 1 by the recursion seeds the spread of that count to
            // linked parameters.
            TransferMultiplicity(allSolModel);
        }

        /// <summary>
        /// 将实例规格中Slot的值赋给解算模型的参数，多个实例时以逗号拼接
        /// </summary>
        /// <param name="solModel"></param>
        /// <param name="instance"></param>
        /// <param name="index"></param>
        private void FillSolutionParameterData(SolutionModel solModel, DataItem instance, int index)
        {
            // Builds the same property-id-to-slot map as the recursive replace, here for a single
            // referenced instance.
            Dictionary<string, DataItem> dic = new Dictionary<string, DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(instance.Id, out List<DataItem> values))
            {
                foreach (DataItem item in values)
                {
                    if (!item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot")))
                        continue;
                    if (ExtendMethodService.TryGetDataProperty(item, "definingFeature", out DataProperty feature))
                        dic[feature.Value] = item;
                }
            }

            // An instance without slots adds nothing; with index above 0, the values placed by
            // earlier instances stay as they are.
            if (dic.Count == 0)
                return;

            foreach (SolutionParameter par in solModel.Parameters)
            {
                if (dic.TryGetValue(par.DataId, out DataItem slot))
                {
                    GetInstanceValue(slot.Id, out string value, out int multipleSlots);
                    // Later instances append their values. If the first instance gave "3" and the
                    // second gives "5", Value becomes "3,5" and MultipleSlots goes from 1 to 2.
                    // Only the first instance sets IsInitialized.
                    if (index > 0)
                    {
                        par.Value = par.Value + "," + value;
                        par.MultipleSlots++;
                    }
                    else
                    {
                        par.Value = value;
                        par.IsInitialized = true;
                        par.MultipleSlots = multipleSlots;
                    }
                }
            }
        }

        /// <summary>
        /// 从解算模型的行为指向上下文Instance设置的值
        /// </summary>
        /// <param name="simInstance"></param>
        /// <param name="instance"></param>
        public void BehaviorDataReplaceByInstanceSpe(SimulationInstance simInstance, DataItem instance)
        {
            // Nothing to overlay when the simulation instance has no solution models.
            if (simInstance.SolutionModels.Count == 0)
                return;
            // Only behavior elements take values this way; for any other element the call leaves
            // all parameters as they were.
            if (simInstance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior")))
            {
                // Keys are property ids, so every parameter with the same DataId gets the same
                // value in every model, whatever its scope. MultipleSlots and IsInitialized are
                // not touched.
                Dictionary<string, string> dic = ObtainAllParameterOfInstanceSpe(instance, simInstance.Context);
                foreach (var item in simInstance.SolutionModels)
                {
                    foreach (var par in item.Parameters)
                    {
                        if (dic.TryGetValue(par.DataId, out string value))
                        {
                            par.Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取当前实例规格【instance】下所有关联上下文【context】的实例参数集
        /// 将其设置到相关参数上
        /// </summary>
        /// <param name="instance">当前实例规格</param>
        /// <param name="context">当前实例规格关联的上下文（Instance、activity）</param>
        /// <returns> K:参数Id   V:参数值 </returns>
        private Dictionary<string, string> ObtainAllParameterOfInstanceSpe(DataItem instance, DataItem context)
        {
            // Walks from the instance specification through slot values that bind to further
            // items, and keeps only the values held directly by the context item.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Action<DataItem> action = null;
            // Recursive lambda; each call reads the Slots owned by one item.
            action = (data) =>
            {
                if (CurrentService.TryGetChildDataItemsByOwner(data.Id, out List<DataItem> ins))
                {
                    foreach (DataItem item in ins)
                    {
                        if (!item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot")))
                            continue;

                        //获取当前数据，找到对应的定义属性
                        if (!ExtendMethodService.TryGetDataProperty(item, "definingFeature", out DataProperty definingFeature))
                            continue;
                        // A slot with no value children contributes nothing.
                        if (!CurrentService.TryGetChildDataItemsByOwner(item.Id, out List<DataItem> valueSpecs))
                            continue;

                        foreach (DataItem spec in valueSpecs)
                        {
                            // ValueDesign values point at another item through bindingValue, and
                            // that item is walked next. Any other category is a plain value.
                            if (ExtendMethodService.TryGetValueOfValueSpecification(spec, out string specValue, out string bindingValue, out ValueCategory curCategory))
                            {
                                if (curCategory == ValueCategory.ValueDesign)
                                {
                                    if (CurrentService.TryGetDataItem(bindingValue, out DataItem nextData))
                                    {
                                        action(nextData);
                                    }
                                }
                                else
                                {
                                    // Plain values count only on the context item itself. Slots on
                                    // the starting instance or on intermediate items are passed
                                    // through but not recorded, and for a repeated property the
                                    // last value read wins.
                                    if (data.Id == context.Id)
                                        dic[definingFeature.Value] = specValue;
                                }
                            }
                        }
                    }
                }
            };
            action(instance);
            return dic;
        }

        /// <summary>
        /// 连接线参数中的参数，设置其父级参数初始化值
        /// </summary>
        /// <param name="solModels"></param>
        private void SetInitializedForConnParamter(List<SolutionModel> solModels)
        {
            // Collects every parameter already marked initialized across all models; only those
            // with a non-empty Value mark line ends below.
            List<SolutionParameter> childPars = solModels.SelectMany(o => o.Parameters).Where(a => a.IsInitialized).ToList();
            foreach (SolutionModel solver in solModels)
            {
                foreach (SolutionParameter par in childPars)
                {
                    // An end matches by both DataId and ActionScope. When both ends of one line
                    // match the same parameter, only the source end is marked, because of the
                    // else.
                    foreach (ConnectionLine line in solver.ConnectionLines)
                    {
                        if (line.SourceParameter.DataId == par.DataId && line.SourceParameter.ActionScope == par.ActionScope && !string.IsNullOrEmpty(par.Value))
                            line.SourceParameter.IsInitialized = true;
                        else if (line.TargetParameter.DataId == par.DataId && line.TargetParameter.ActionScope == par.ActionScope && !string.IsNullOrEmpty(par.Value))
                            line.TargetParameter.IsInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// 格式：Part1=v1;Part2=v2  ;分割列表，引用属性用=赋值
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="value"></param>
        /// <param name="multi"></param>
        private void GetInstanceValue(string slotId, out string value, out int multi)
        {
            // Slot children that are ValueSpecifications are read in order. On the same child, a
            // "value" property is taken before an "instance" property.
            List<string> values = new List<string>();
            bool isInstSpe = false;
            if (CurrentService.TryGetChildDataItemsByOwner(slotId, out List<DataItem> datas))
            {
                foreach (DataItem item in datas)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueSpecification")))
                    {
                        if (ExtendMethodService.TryGetDataProperty(item, "value", out DataProperty string_value))
                        {
                            values.Add(string_value.Value);
                        }
                        else if (ExtendMethodService.TryGetDataProperty(item, "instance", out DataProperty inst))
                        {
                            values.Add(inst.Value);
                            // One instance reference anywhere in the slot switches the join
                            // separator for the whole slot.
                            isInstSpe = true;
                        }
                    }
                }
            }
            // An empty slot reports an empty string and a count of 1, the same count as a single
            // value, so MultipleSlots rises above 1 only for real lists.
            if (values.Count == 0)
            {
                value = string.Empty;
                multi = 1;
            }
            else if (values.Count == 1)
            {
                value = values[0];
                multi = 1;
            }
            else
            {
                // Plain values "1" and "2" give "1,2" with multi 2. Two instance references A and
                // B give "A;B" with multi 2.
                value = isInstSpe? string.Join(";", values) : string.Join(",", values);
                multi = values.Count;
            }
        }

        /// <summary>
        /// 针对实例规格，值为多值的参数，将乘数值赋给与之关联的参数
        /// </summary>
        /// <param name="solvers"></param>
        private void TransferMultiplicity(List<SolutionModel> solvers)
        {
            // Recursive lambda: given a parameter whose MultipleSlots is set, it pushes that count
            // along connection lines and into sibling outputs, choosing each step by the
            // parameter's direction.
            Action<SolutionParameter, SolutionModel> action = null;
            action = (par, curSolver) =>
            {
                // For a direction-less parameter, the code takes the first line where the
                // parameter is the source and the target is still single-valued. The source
                // matches when its scope is the same, or when the line's source scope ends with
                // "{curSolver.Pid}@{scope}".
                if (par.Direction == DirectionEnum.NA)//设置流入连接线的流出参数
                {
                    foreach (SolutionModel model in solvers)
                    {
                        if (model.ConnectionLines.Count > 0)
                        {
                            foreach (ConnectionLine conn in model.ConnectionLines)
                            {
                                if (conn.SourceParameter.DataId == par.DataId && (conn.SourceParameter.ActionScope == par.ActionScope || conn.SourceParameter.ActionScope.EndsWith($"{curSolver.Pid}@{par.ActionScope}")) && conn.TargetParameter.MultipleSlots <= 1)
                                {
                                    conn.SourceParameter = par;
                                    // The parameter object itself becomes the line's source, so
                                    // later changes to the parameter show on the line end too.
                                    conn.TargetParameter.MultipleSlots = par.MultipleSlots;
                                    // The real target parameter is found by DataId and by a scope
                                    // that equals, or ends with, its own scope.
                                    if (TryFindParameter(solvers, conn.TargetParameter.DataId, conn.TargetParameter.ActionScope, out SolutionParameter targetPar, out SolutionModel solver))
                                    {
                                        targetPar.MultipleSlots = par.MultipleSlots;

                                        //乘数值不可以进一步传递
                                        if (targetPar.Multiplicity == "*")
                                            return;
                                        // A target declared with '*' multiplicity takes the count
                                        // but stops the walk. Otherwise the walk continues from
                                        // the target, and the return ends the scan after this
                                        // first match.
                                        action(targetPar, solver);
                                        return;
                                    }
                                }
                                else if (conn.TargetParameter.DataId == par.DataId && conn.TargetParameter.ActionScope == par.ActionScope && conn.SourceParameter.MultipleSlots <= 1)//设置流出连接线的流入参数
                                {
                                    // Matching the parameter as a line's target works the other
                                    // way round. Here the found source continues the walk only
                                    // when it is not an output.
                                    conn.TargetParameter = par;
                                    conn.SourceParameter.MultipleSlots = par.MultipleSlots;
                                    if (TryFindParameter(solvers, conn.SourceParameter.DataId, conn.SourceParameter.ActionScope, out SolutionParameter sourcePar, out SolutionModel solver))
                                    {
                                        if (sourcePar.Direction != DirectionEnum.Output)
                                        {
                                            sourcePar.MultipleSlots = par.MultipleSlots;
                                            action(sourcePar, solver);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (par.Direction != DirectionEnum.Output)//设置同层inout参数的值
                {
                    // For inputs and in-outs, output and in-out siblings in the same model take
                    // the count. The inequality test stops two in-out parameters from
                    // re-triggering each other once their counts agree, and '*' multiplicity
                    // blocks the spread.
                    List<SolutionParameter> pars = curSolver.Parameters.FindAll(o => o.Direction == DirectionEnum.Output || o.Direction == DirectionEnum.InOut);
                    foreach (var item in pars)
                    {
                        if (par.Multiplicity != "*" && item.MultipleSlots != par.MultipleSlots)
                        {
                            item.MultipleSlots = par.MultipleSlots;
                            action(item, curSolver);
                        }
                    }
                }
                else if (par.Direction != DirectionEnum.Input)//设置连接线源以及目的参数的值
                {
                    // For outputs, only models that hold this exact parameter (same DataId and
                    // scope) are searched. The first line touching it at either end copies the
                    // count and continues from the other end.
                    foreach (SolutionModel model in solvers)
                    {
                        if (!model.Parameters.Exists(o=>o.DataId == par.DataId && o.ActionScope== par.ActionScope))
                            continue;
                        foreach (ConnectionLine conn in model.ConnectionLines)
                        {
                            if (conn.SourceParameter.DataId == par.DataId && conn.SourceParameter.ActionScope == par.ActionScope)
                            {
                                conn.SourceParameter = par;
                                conn.TargetParameter.MultipleSlots = par.MultipleSlots;
                                if (TryFindParameter(solvers, conn.TargetParameter.DataId, conn.TargetParameter.ActionScope, out SolutionParameter targetPar, out SolutionModel solver))
                                {
                                    targetPar.MultipleSlots = par.MultipleSlots;
                                    action(targetPar, solver);
                                    return;
                                }
                            }
                            else if (conn.TargetParameter.DataId == par.DataId && conn.TargetParameter.ActionScope == par.ActionScope)
                            {
                                conn.TargetParameter = par;
                                conn.SourceParameter.MultipleSlots = par.MultipleSlots;
                                if (TryFindParameter(solvers, conn.SourceParameter.DataId, conn.SourceParameter.ActionScope, out SolutionParameter sourcePar, out SolutionModel solver))
                                {
                                    sourcePar.MultipleSlots = par.MultipleSlots;
                                    action(sourcePar, solver);
                                    return;
                                }
                            }
                        }
                    }
                }
            };

            // Seeds are every parameter whose MultipleSlots exceeds 1, taken in model order.
            foreach (SolutionModel solver in solvers)
            {
                foreach (SolutionParameter par in solver.Parameters)
                {
                    if (par.MultipleSlots > 1)
                        action(par, solver);
                }
            }
        }

        /// <summary>
        /// Recursive structural walk for one level. It turns the item's properties into parameters
        /// or child models, applies stereotype-specific script setup, then attaches the item's
        /// constraints, adding connection lines through GetParameterRelation as parameters appear.
        /// </summary>
        private void FillSubSolutionModels(DataItem dataItem, List<SolutionModel> solModels, SolutionModel curSolModel,
            string pid, string scope, HashSet<string> visited, string defaultInstanceValue = "", DataItem redefinedClass = null)
        {
            //获取块属性下的parts
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> parts))
            {
                List<DataItem> allParts = _dataItemAccess.GetInheritedDataItemsByGeneralization(dataItem.Id);
                // Properties inherited through generalization go in front of the item's own
                // children, so they are handled first. allParts is kept so that lines belonging to
                // a generalization scope can be recognised later.
                parts.InsertRange(0, allParts);
                //类属性及泛化属性
                List<DataItem> properties = parts.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, true));
                foreach (var property in properties)  //DataItem
                {
                    //添加对应part的参数
                    if (ExtendMethodService.TryGetDataProperty(property, "type", out DataProperty type))
                    {
                        //判断当前Part的类型
                        var partType = SingleApp.Instance().CurrentWork.GetMetaDataType(type.Value);//MetaClass_Property   MetaClass_Class MetaClass_Block MetaClass_ValueType
                        //如果是泛化属性，跳过
                        if (type.Value == dataItem.Id)
                            continue;
                        // A property typed by the item itself is passed over before this test.
                        // Types whose MetaDataType lies strictly between None and Metaclass, plus
                        // ExistingFile and Pin, become value parameters; every other type is
                        // treated as a part with its own child model.
                        if ((partType > MetaDataType.None && partType < MetaDataType.Metaclass) || partType == MetaDataType.ExistingFile || partType == MetaDataType.Pin)
                        {
                            //地址类型
                            if (!curSolModel.Parameters.Exists(o => o.DataId == property.Id))
                            {
                                // defaultInstanceValue carries the instance specification named by
                                // the owning property's default, so the new parameter can take its
                                // slot value at creation.
                                SolutionParameter solParameter = ConvertSolverParameter(property, scope,defaultInstanceValue);
                                curSolModel.Parameters.Add(solParameter);

                                //对于inout参数类型重定义的处理
                                if (ExtendMethodService.TryGetDataProperty(property, "redefinedProperty", out DataProperty redefinedProperty))
                                {
                                    // A property that redefines others takes their place. Lines in
                                    // child models that ended on a redefined id are copied onto
                                    // the new parameter; with no child models, a redefined
                                    // parameter is created and linked to it.
                                    if(redefinedProperty.Value.IsGuids(out List<string> ids))
                                    {
                                        // Marked initialized here whether or not a value was
                                        // found.
                                        solParameter.IsInitialized = true;          //对于inout参数
                                        foreach (string id in ids)
                                        {
                                            // Child models of the current model, found by Pid
                                            // equal to its DataId.
                                            List<SolutionModel> models = solModels.FindAll(o => o.Pid == curSolModel.DataId);
                                            if (models.Count > 0)
                                            {
                                                foreach (SolutionModel model in models)
                                                {
                                                    List<ConnectionLine> lines = new List<ConnectionLine>();
                                                    foreach (ConnectionLine conn in model.ConnectionLines)
                                                    {
                                                        //确认属性位置，确认哪个作为解算参数
                                                        if (conn.SourceParameter.DataId == id)
                                                        {
                                                            //来自泛化类作用域的连接，需要保留原来的信息
                                                            if (allParts.Exists(o => o.Id == conn.SourceParameter.ActionScope))
                                                                continue;
                                                            // Lines whose redefined end sits in a generalization
                                                            // scope keep their original end. A source end must
                                                            // also lie inside the new parameter's scope, tested
                                                            // as a suffix match.
                                                            if (!conn.SourceParameter.ActionScope.EndsWith(solParameter.ActionScope))
                                                                continue;
                                                            ConnectionLine connection = new ConnectionLine();
                                                            connection.TargetParameter = conn.TargetParameter;
                                                            connection.SourceParameter = solParameter;
                                                            lines.Add(connection);
                                                            // The old line is flagged obsolete instead of
                                                            // removed, and the copies are added only after the
                                                            // loop, because ConnectionLines is being enumerated
                                                            // here and cannot change until the loop ends.
                                                            conn.IsObsolete = true;
                                                        }
                                                        else if (conn.TargetParameter.DataId == id)
                                                        {
                                                            //来自泛化类作用域的连接，需要保留原来的信息
                                                            if (allParts.Exists(o => o.Id == conn.TargetParameter.ActionScope))
                                                                continue;
                                                            ConnectionLine connection = new ConnectionLine();
                                                            connection.TargetParameter = solParameter;
                                                            connection.SourceParameter = conn.SourceParameter;
                                                            lines.Add(connection);
                                                            conn.IsObsolete = true;
                                                        }
                                                    }
                                                    // Copies are added once per child model, after all
                                                    // of its lines were scanned.
                                                    if (lines.Count > 0)
                                                        model.ConnectionLines.AddRange(lines);
                                                }         
                                            }
                                            else
                                            {//当前interface
                                                //如果只是当前对象的parameter进行了重定义，当前对象的reference未进行重定义，则Interface本身也应该包含Reference相关的连接线，取得对应的数据项，添加对应的连线
                                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem redefinedProp))
                                                {
                                                    //判断当前链接库中是否存在重定义的参数作为参数，如果没有则当前的就作为参数
                                                    List<ConnectionLine> connections = solModels.SelectMany(model => model.ConnectionLines).Where(conn => conn.SourceParameter.DataId == redefinedProp.Id).ToList();
                                                    // Reuses the scope of the first existing line that
                                                    // has the redefined property as its source, so the
                                                    // new end matches lines already built. With no such
                                                    // line the scope is "All".
                                                    string ActionScope = "All";
                                                    if (connections.Count > 0)
                                                    {
                                                        ActionScope = connections[0].SourceParameter.ActionScope;
                                                    }

                                                    SolutionParameter redefinedParameter = ConvertSolverParameter(redefinedProp, ActionScope,"");
                                                    redefinedParameter.ParameterKind = ParameterKind.RedefinedParameter;//设置为重定义参数
                                                    // If the upstream walk from the redefined parameter
                                                    // finds an output, the redefined parameter feeds the
                                                    // new one; otherwise the new parameter feeds it.
                                                    if (GetDirectionByConn(solModels, redefinedParameter, new List<ConnectionLine>()) == DirectionEnum.Output)
                                                        curSolModel.ConnectionLines.Add(new ConnectionLine() { SourceParameter = redefinedParameter, TargetParameter = solParameter });
                                                    else
                                                        curSolModel.ConnectionLines.Add(new ConnectionLine() { SourceParameter = solParameter, TargetParameter = redefinedParameter });
                                                    // The redefined parameter joins the current model
                                                    // after its line exists.
                                                    curSolModel.Parameters.Add(redefinedParameter);
                                                }
                                            }
                                        }
                                    } 
                                }
                            }
                        }
                        else
                        {
                            //判断是否已经处理该solver
                            if (solModels.Exists(o => o.DataId == property.Id && o.Pid == scope))
                                continue;

                            //找出其中类型为部件的数据项进行处理
                            if (!CurrentService.TryGetDataItem(type.Value, out DataItem childPart))
                                continue;

                            // Skips the part when its type can be reached from the current item by
                            // following generalizations. A part already expanded (a model with the
                            // same DataId whose Pid equals the scope string) or an unresolved type
                            // was skipped just before.
                            if (IsGenerateFrom(dataItem.Id, childPart.Id))
                                continue;

                            // Also skips a part whose type or property already appears on the
                            // scope path; recursing into it would never end.
                            if (IsExistLoop(scope, childPart.Id, property.Id))
                                continue;

                            //类的实例规格引用关系对其他类的enclosedElement的影响，需要将该影响考虑到当前类内，
                            //将类内参数与目标解算模型的参数之间，添加关联关系的连接线
                            string childScope = $"{scope}@{property.Id}";
                            // Example: scope "R@P1" and property P2 give childScope "R@P1@P2". The
                            // child model's Pid is the current pid argument, not the scope string.
                            SolutionModel childSolModel = CreateSolutionModel(property, pid);
                            childSolModel.ActionScope = childScope.TrimEndString($"@{childSolModel.DataId}");
                            solModels.Add(childSolModel);
                            string curInstanceValue = string.Empty;
                            // When the property's default is an InstanceValue, its "instance" id
                            // is handed down so nested value parameters read that instance's
                            // slots.
                            if (ExtendMethodService.TryGetDataProperty(property, "defaultValue", out DataProperty default_value))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(default_value.Value, out DataItem spe) && spe.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), true))
                                    if (ExtendMethodService.TryGetDataProperty(spe, "instance", out DataProperty instSpe))
                                        curInstanceValue = instSpe.Value;
                            }

                            // Recurses into the part's type with the child model as the current
                            // model. The part's redefining type is looked up in the same parts
                            // list.
                            FillSubSolutionModels(childPart, solModels, childSolModel,property.Id, childScope,visited, curInstanceValue ,GetRedefinedTypeOfPart(parts, property));

                            //如果是具体子类，则将子类属性，设置为继承属性的关联属性值，获取所有与继承属性相关的连接线及依赖关系
                            if (ExtendMethodService.TryGetDataProperty(property, "subsettedProperty", out DataProperty subsettedProperty))
                            {
                                // For a property that subsets another, lines in the current
                                // model's child models are duplicated when their source scope ends
                                // with the subsetted id. The duplicate takes a matching parameter
                                // of the new child model as its source, and the original is
                                // flagged obsolete.
                                List<SolutionModel> models = solModels.FindAll(o => o.Pid == curSolModel.DataId);
                                foreach (var model in models)
                                {
                                    List<ConnectionLine> lines = new List<ConnectionLine>();
                                    foreach (ConnectionLine conn in model.ConnectionLines)
                                        if (conn.SourceParameter.ActionScope.EndsWith(subsettedProperty.Value))
                                        {
                                            ConnectionLine connection = new ConnectionLine();
                                            connection.TargetParameter = conn.TargetParameter;
                                            var sourcePar = FindEqualParameter(childSolModel, conn.SourceParameter);
                                            if (sourcePar != null)
                                            {
                                                conn.IsObsolete = true;
                                                connection.SourceParameter = sourcePar;
                                                lines.Add(connection);
                                            }
                                        }
                                    if (lines.Count > 0)
                                        model.ConnectionLines.AddRange(lines);
                                }
                            }
                        }
                    }
                    else
                    {
                        //非引用类型，构建解算参数
                        if (!curSolModel.Parameters.Exists(o => o.DataId == property.Id))
                            curSolModel.Parameters.Add(ConvertSolverParameter(property, scope, ""));
                    }
                }

                //如果是Fmu类型，构建相关脚本数据
                if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("fmu")))
                {
                    // FMU items: every constraint parameter becomes an in-out parameter and is
                    // linked through GetParameterRelation. The model description in the archive
                    // then sets the final directions.
                    curSolModel.Language = ScriptLanguageMap.ToString(ScriptLanguage.Fmu);
                    curSolModel.ScriptExpress = "fmu";
                    foreach (DataItem item in parts.Where(item => item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter"))))
                    {
                        SolutionParameter param = ConvertSolverParameter(item, scope, "");
                        param.Direction = DirectionEnum.InOut;  //将Fmu类型中对ConstraintParameter的Direction指定为InOut，方便建议连接线
                        GetParameterRelation(param, curSolModel, solModels);
                        curSolModel.Parameters.Add(param);
                    }
                    // Runs after the parameters are added, because it matches model variables to
                    // them by name.
                    GetFmuFilePath(dataItem, curSolModel);
                }

                else if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("Modelica")))
                {
                    // Same handling as the fmu branch, but no description file is read, so
                    // constraint parameters keep InOut.
                    curSolModel.Language = ScriptLanguageMap.ToString(ScriptLanguage.Modelica);
                    curSolModel.ScriptExpress = "Modelica";
                    var parms = parts.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter")));
                    foreach (var item in parms)
                    {
                        SolutionParameter param = ConvertSolverParameter(item, scope, "");
                        param.Direction = DirectionEnum.InOut;  //将Fmu类型中对ConstraintParameter的Direction指定为InOut，方便建议连接线
                        GetParameterRelation(param, curSolModel, solModels);
                        curSolModel.Parameters.Add(param);
                    }
                }

                else if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("SimulinkBlock")))
                {
                    // In this branch Port children, not constraint parameters, become the model's
                    // parameters, and their directions come from ConvertSolverParameter.
                    curSolModel.Language = ScriptLanguageMap.ToString(ScriptLanguage.Simulink);
                    curSolModel.ScriptExpress = "simulink";
                    var parms = parts.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")));
                    foreach (var item in parms)
                    {
                        SolutionParameter param = ConvertSolverParameter(item, scope, "");
                        GetParameterRelation(param, curSolModel, solModels);
                        curSolModel.Parameters.Add(param);
                    }
                }

                else if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("SyswareIDE")))
                {
                    // Each constraint parameter's own script replaces the model's script.
                    // Parameters whose script is empty are left out, and directions come from
                    // analysing that script.
                    curSolModel.Language = ScriptLanguageMap.ToString(ScriptLanguage.Python);
                    var parms = parts.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter")));
                    foreach (var item in parms)
                    {
                        SolutionParameter param = ConvertSolverParameter(item, scope, "");

                        //根据dsl管责IDE的处理方式，暂时将constraintParam参数作为脚本块使用
                        //从约束脚本中解析出该参数对应约束脚本的语言类型和表达式内容
                        GetConstraintValue(item, curSolModel);
                        if (string.IsNullOrWhiteSpace(curSolModel.ScriptExpress))
                            continue;
                        // The script is analysed before this parameter is added, so its directions
                        // apply to parameters already in the model.
                        GetParametersDirections(curSolModel);
                        GetParameterRelation(param, curSolModel, solModels);
                        curSolModel.Parameters.Add(param);
                    }
                }

                else
                {
                    //添加related constraint
                    IEnumerable<DataItem> constraints = parts.Where(item => item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint")));
                    // When none of the four stereotypes is applied, every Constraint child is
                    // parsed. Each one replaces ScriptExpress, so after the loop the model holds
                    // the last non-empty script.
                    foreach (var item in constraints)
                    {
                        // isBlock records whether the constraint points at a ConstraintBlock; only
                        // parameters owned by those blocks are merged into this model.
                        bool isBlock = false;
                        List<string> constraintBlockChildren = new List<string>();
                        //是否是约束块类型，如果是则脚本应该合并，否则脚本应该分开
                        if (item.TryGetDataProperty("constrainedElement", out DataProperty constrainedElement))
                        {
                            if (constrainedElement.Value.IsGuids(out List<string> ids))
                            {
                                foreach (var id in ids)
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem conBlockItem))
                                    {
                                        if (conBlockItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintBlock")))
                                        {
                                            isBlock = true;
                                            constraintBlockChildren.Add(id);
                                        }
                                    }
                                }
                            }
                        }

                        //从约束脚本中解析出该参数对应约束脚本的语言类型和表达式内容
                        GetConstraintValue(item, curSolModel);
                        if (string.IsNullOrWhiteSpace(curSolModel.ScriptExpress))
                            continue;
                        // A result of 1 from GetExpressType marks the script as an expression; any
                        // other result leaves ExpressType unchanged.
                        if (CollaborationParameters.GetExpressType(curSolModel.ScriptExpress) == 1)
                            curSolModel.ExpressType = ScriptExpressType.Expression;
                        //通过ScriptExpress解析出其引用作用域，为只读参数，输入参数，还是输出参数
                        Dictionary<string, int> directionDic = CollaborationParameters.GetParametersDirection(curSolModel.ScriptExpress);
                        // Each name used by the script maps to an integer, which is cast straight
                        // to DirectionEnum below.
                        foreach (var directionEntry in directionDic)
                        {
                            SolutionParameter para = GetFindParameterByName(directionEntry.Key, item, "");
                            if (para == null)
                            {
                                // A name that resolves to no property but equals simtime adds a
                                // sim-time input scoped to the model's DataId.
                                if (directionEntry.Key == simtime)
                                {
                                    // The Exists check keeps a single sim-time parameter per
                                    // model.
                                    if (!curSolModel.Parameters.Exists(o => o.DataId == DataCenter.Instance.SimTimeID))
                                        curSolModel.Parameters.Add(new SolutionParameter() { DataId = DataCenter.Instance.SimTimeID, Name = simtime, Type = "Real", Value = "0", Direction = DirectionEnum.Input, ActionScope = curSolModel.DataId });
                                }
                            }
                            else
                            {
                                //常变量的影响，将constraint中的这些参数合并到Class中
                                if (!isBlock || !constraintBlockChildren.Contains(para.OwnerId))
                                {
                                    // Parameters outside the referenced constraint blocks, and
                                    // every parameter of a non-block constraint, are not merged
                                    // here.
                                    continue;
                                }

                                // An existing parameter keeps its object and scope and only takes
                                // the new direction. A new one gets the current scope and a
                                // FullName built from it before its lines are looked up.
                                SolutionParameter findPar = curSolModel.Parameters.Find(o => o.DataId == para.DataId);
                                if (findPar == null)
                                {
                                    para.Direction = (DirectionEnum)directionEntry.Value;
                                    para.ActionScope = scope;
                                    para.FullName = CommonFunction.GetFullName(scope, para.Name, "");
                                    curSolModel.Parameters.Add(para);
                                    GetParameterRelation(para, curSolModel, solModels);
                                }
                                else
                                {
                                    findPar.Direction = (DirectionEnum)directionEntry.Value;
                                    GetParameterRelation(findPar, curSolModel, solModels);
                                }
                            }
                        }
                    }
                }
            }

            //添加当前part下的constraint
            List<DataItem> constrs = _dataItemAccess.GetContraintsBy(dataItem.Id);
            // Constraints attached to this item each get a separate ContraintSolutionModel. Each
            // one is also merged into the current model's combined script.
            if (constrs?.Count> 0)
            {
                for (int i = 0; i < constrs.Count; i++)
                {
                    DataItem constraint = constrs[i];
                    // OwnedContraints is filled by GetConstraintValue, so a constraint already
                    // taken from the Constraint children above is not repeated.
                    if (curSolModel.OwnedContraints.Contains(constraint.Id))
                        continue;
                    // The constraint model links to the current model through the current model's
                    // GUID Id, not its DataId.
                    ContraintSolutionModel model = new ContraintSolutionModel() { DataId = constraint.Id, Key = constraint.Id, Parameters = new List<SolutionParameter>(), Pid = curSolModel.Id, OwnedContraints = new List<string>() };
                    solModels.Add(model);
                    // The first call gives the constraint model its own script. The second call
                    // appends the same script to the current model with " && ", so the combined
                    // script covers every attached constraint.
                    GetConstraintValue(constraint, model);  //分开脚本
                                                        //同时也计算在当前节点下，当前约束对应solver的脚本语句和脚本参数
                    GetConstraintValue(constraint, curSolModel, true); //合并脚本

                    if (i <= constrs.Count - 1)
                    {
                        // A constraint model with a blank script gets no parameters.
                        if (!string.IsNullOrWhiteSpace(model.ScriptExpress))
                        {
                            //ConstraintParameter应该是创建在每个约束脚本块内部，然后再与其他关联的参数建立关系，创建CollaborationConnector
                            //Class内部参数应该是区分不同约束创建的，不能简单的通过Pid和DataId进行相等比较后，决定是否重复加入Solver
                            //因为连接线会记录单独的参数
                            if (CollaborationParameters.GetExpressType(model.ScriptExpress) == 1) model.ExpressType = ScriptExpressType.Expression;
                            Dictionary<string, int> dic = CollaborationParameters.GetParametersDirection(model.ScriptExpress);

                            foreach (var pair in dic)
                            {
                                // Names are looked up first among items owned by the current
                                // model's DataId, then under the constraint and its owners.
                                SolutionParameter para = GetFindParameterByName(pair.Key, constraint, curSolModel.DataId);
                                if (para == null)
                                {
                                    if (pair.Key == simtime)
                                    {
                                        if (!curSolModel.Parameters.Exists(o => o.DataId == DataCenter.Instance.SimTimeID))
                                            curSolModel.Parameters.Add(new SolutionParameter() { DataId = DataCenter.Instance.SimTimeID, Name = simtime, Type = "Real", Value = "0", Direction = DirectionEnum.Input, ActionScope = curSolModel.DataId });
                                    }
                                }
                                else
                                {
                                    // Presence is checked on the current model, even though the
                                    // parameter is then placed in the constraint model.
                                    SolutionParameter findPar = curSolModel.Parameters.Find(o => o.DataId == para.DataId);
                                    if (findPar == null)
                                    {
                                        para.Direction = (DirectionEnum)pair.Value;
                                        para.ActionScope = scope;
                                        para.FullName = CommonFunction.GetFullName(scope, para.Name, "");
                                        // A parameter new to the current model goes only into the
                                        // constraint model.
                                        model.Parameters.Add(para);     //将Parameter加入对应的Solver中
                                        GetParameterRelation(para, model, solModels);
                                    }
                                    else
                                    {
                                        // The same object now sits in both models, so any later
                                        // change to it shows in both; the last constraint that
                                        // names it sets its direction.
                                        model.Parameters.Add(para);     //将Solver的找到参数加入到相同的Solver中
                                        findPar.Direction = (DirectionEnum)pair.Value; //此处最后一个约束，修改了Class中该参数的Direction
                                                                                       //获取findPar参数所在的连接线，不重新创建连接线
                                        GetParameterRelation(findPar, model, solModels);
                                    }
                                }
                            }
                        }
                    }
                    // After the last constraint, the combined script is parsed once, giving the
                    // current model directions for every name any of its constraints uses.
                    if (i == constrs.Count - 1)
                    {
                        if (!string.IsNullOrWhiteSpace(curSolModel.ScriptExpress))
                        {
                            if(CollaborationParameters.GetExpressType(curSolModel.ScriptExpress) == 1)
                                curSolModel.ExpressType = ScriptExpressType.Expression;
                            Dictionary<string, int> dic = CollaborationParameters.GetParametersDirection(curSolModel.ScriptExpress);
                            foreach (var pair in dic)
                            {
                                SolutionParameter para = GetFindParameterByName(pair.Key, constraint , curSolModel.DataId);
                                if (para == null)
                                {
                                    if (pair.Key == simtime)
                                    {
                                        if (!curSolModel.Parameters.Exists(o => o.DataId == DataCenter.Instance.SimTimeID))
                                            curSolModel.Parameters.Add(new SolutionParameter() { DataId = DataCenter.Instance.SimTimeID, Name = simtime, Type = "Real", Value = "0", Direction = DirectionEnum.Input, ActionScope = curSolModel.DataId });
                                    }
                                }
                                else
                                {
                                    SolutionParameter findPar = curSolModel.Parameters.Find(o => o.DataId == para.DataId);
                                    if (findPar == null)
                                    {
                                        para.Direction = (DirectionEnum)pair.Value;
                                        para.ActionScope = scope;
                                        // FullName joins the Value of each scope id that resolves
                                        // with '@', then adds the name: scope "R@P1" with items
                                        // named "Sys" and "motor" and parameter "x" gives
                                        // "Sys@motor@x".
                                        string[] scopeSplit = scope.ToListBySplit('@');
                                        string fullName = string.Empty;
                                        foreach(string part in scopeSplit)
                                        {
                                            if(CurrentService.TryGetDataItem(part, out DataItem dataItemPart))
                                            {
                                                fullName = fullName + dataItemPart.Value + "@";
                                            }
                                        }
                                        fullName = fullName + para.Name;
                                        para.FullName = fullName;
                                        curSolModel.Parameters.Add(para);
                                        GetParameterRelation(para, curSolModel, solModels);
                                    }
                                    else
                                    {
                                        findPar.Direction = (DirectionEnum)pair.Value;
                                        GetParameterRelation(findPar, curSolModel, solModels);
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
        
        /// <summary>
        /// 判断是否存在循环引用
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="curClass"></param>
        /// <param name="curProperty"></param>
        /// <returns></returns>
        private bool IsExistLoop(string scope,string curClass, string curProperty)
        {
            // Only scopes with at least two segments are checked; a single-segment scope never
            // reports a loop.
            string[] scopeParts = scope.Split('@');
            if (scopeParts.Length > 1)//说明在块属性空间意义中存在前置类，则此时假如当前至为此前置类，则此时该块属性不继续执行，结束添加
            {
                // The first segment is the root. Meeting the root's class again as a part type
                // means the walk has come back to its start.
                if (scopeParts[0] == curClass)
                    return true;
                // Only middle segments are checked; the first and last are skipped. A segment
                // equal to the property, or a segment whose type is the part's class, marks a
                // loop. For scope "R@P1@P2" only P1 is checked.
                for (int i = 1; i < scopeParts.Length -1; i++)
                {
                    if(scopeParts[i] == curProperty)
                    {
                        return true;
                    }
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(scopeParts[i], out var datt))
                    {
                        if(datt.TryGetDataProperty("type",out var dp) && dp.Value == curClass)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 简化算法复杂度，仅返回第一个方向
        /// 获取与Part参数关联连接线的Direction
        /// </summary>
        /// <param name="solModels"></param>
        /// <param name="targetPar"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        private DirectionEnum GetDirectionByConn(List<SolutionModel> solModels, SolutionParameter targetPar, List<ConnectionLine> lines)
        {
            // Lines in any model whose target is this parameter (same DataId and scope) are tried
            // in order. The first source with a known direction is returned; a direction-less
            // source is followed further upstream.
            List<ConnectionLine> connLines = solModels.SelectMany(model => model.ConnectionLines).Where(conn => conn.TargetParameter.DataId == targetPar.DataId && conn.TargetParameter.ActionScope == targetPar.ActionScope).ToList();
            if (connLines?.Count > 0)
            {
                foreach (ConnectionLine conn in connLines)
                {
                    //去重 从SourceModel1.P1 [out] -- TargetModel1.P2(redefined P1) [in]       SourceModel2.P1 [out] -- TargetModel1.P2(redefined P1) [in] 
                    if (lines.Exists(o => o.SourceParameter.DataId == conn.SourceParameter.DataId && o.SourceParameter.ActionScope == conn.SourceParameter.ActionScope && o.TargetParameter.DataId == conn.TargetParameter.DataId && o.TargetParameter.ActionScope == conn.TargetParameter.ActionScope))
                        continue;
                    // lines grows as a visited list for the whole search, so a line already seen
                    // is not followed again and circular chains end.
                    lines.Add(conn);
                    if (conn.SourceParameter.Direction != DirectionEnum.NA)
                        return conn.SourceParameter.Direction;
                    else
                    {
                        var dir = GetDirectionByConn(solModels, conn.SourceParameter, lines);
                        if (dir != DirectionEnum.NA)
                            return dir;
                    }
                }
            }
            // NA means no upstream line gave a direction.
            return DirectionEnum.NA;
        }

        /// <summary>
        /// part
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="solModels"></param>
        /// <param name="curSolModel"></param>
        /// <param name="pid"></param>
        /// <param name="scope"></param>
        /// <param name="defaultInstanceValue"></param>
        private void FillSubStructureProperties(DataItem dataItem, List<SolutionModel> solModels, SolutionModel curSolModel, string pid, string scope, string defaultInstanceValue = "")
        {
            //获取块属性下的parts
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> allParts))
            {
                // Inherited properties are put first, as in the full walk, but the Property test
                // below uses a different third flag.
                List<DataItem> general = _dataItemAccess.GetInheritedDataItemsByGeneralization(dataItem.Id);
                allParts.InsertRange(0, general);
                //类属性及泛化属性
                List<DataItem> parts = allParts.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, false));
                foreach (var part in parts)
                {
                    //添加对应part的参数
                    if (ExtendMethodService.TryGetDataProperty(part, "type", out DataProperty type))
                    {
                        //判断当前Part的类型
                        var partType = SingleApp.Instance().CurrentWork.GetMetaDataType(type.Value);//MetaClass_Property   MetaClass_Class MetaClass_Block MetaClass_ValueType
                        //如果是泛化属性，跳过
                        if (type.Value == dataItem.Id)
                            continue;
                        if ((partType > MetaDataType.None && partType < MetaDataType.Metaclass) || partType == MetaDataType.ExistingFile || partType == MetaDataType.Pin)
                        {
                            //地址类型
                            if (!curSolModel.Parameters.Exists(o => o.DataId == part.Id))
                            {
                                SolutionParameter param = ConvertSolverParameter(part, scope, defaultInstanceValue);
                                curSolModel.Parameters.Add(param);
                            }
                        }
                        else
                        {
                            //判断是否已经处理该solver
                            if (solModels.Exists(o => o.DataId == part.Id && o.Pid == scope))
                                continue;
                            //部件的类型已在遍历路径上（仿真的模块或作用域路径上部件的类型，如两模块经关联互相引用），跳过以免重复遍历
                            if (scope.Split('@').Any(id => id == type.Value || SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem onPath) && ExtendMethodService.TryGetDataProperty(onPath, "type", out DataProperty onPathType) && onPathType.Value == type.Value))
                                continue;

                            //找出其中类型为部件的数据项进行处理
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem childPart))
                                continue;

                            // Beyond the generalization check, parts whose type already appears on
                            // the scope path were skipped just above.
                            if (IsGenerateFrom(dataItem.Id, childPart.Id))
                                continue;

                            //类的实例规格引用关系对其他类的enclosedElement的影响，需要将该影响考虑到当前类内，
                            //将类内参数与目标解算模型的参数之间，添加关联关系的连接线
                            string childScope = $"{scope}@{part.Id}";
                            SolutionModel childSolModel = CreateSolutionModel(part, pid);
                            childSolModel.ActionScope = childScope.TrimEndString($"@{childSolModel.DataId}");
                            solModels.Add(childSolModel);
                            string curInstanceValue = string.Empty;
                            if (ExtendMethodService.TryGetDataProperty(part, "defaultValue", out DataProperty default_value))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(default_value.Value, out DataItem spe) && spe.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), true))
                                    if (ExtendMethodService.TryGetDataProperty(spe, "instance", out DataProperty instSpe))
                                        curInstanceValue = instSpe.Value;
                            }
                            // Recursion without redefined-class, stereotype or constraint
                            // handling. The part's default instance is passed down as in the full
                            // walk.
                            FillSubStructureProperties(childPart, solModels, childSolModel, part.Id, childScope, curInstanceValue);

                            //如果是具体子类，则将子类属性，设置为继承属性的关联属性值，获取所有与继承属性相关的连接线及依赖关系
                            if (ExtendMethodService.TryGetDataProperty(part, "subsettedProperty", out DataProperty subsettedProperty))
                            {
                                // Unlike the full walk, a line is carried over only when its
                                // source scope equals the subsetted id exactly.
                                List<SolutionModel> models = solModels.FindAll(o => o.Pid == curSolModel.DataId);
                                foreach (var model in models)
                                {
                                    List<ConnectionLine> lines = new List<ConnectionLine>();
                                    foreach (ConnectionLine conn in model.ConnectionLines)
                                        if (conn.SourceParameter.ActionScope == subsettedProperty.Value)
                                        {
                                            ConnectionLine connection = new ConnectionLine();
                                            connection.TargetParameter = conn.TargetParameter;
                                            var sourcePar = FindEqualParameter(childSolModel, conn.SourceParameter);
                                            if (sourcePar != null)
                                            {
                                                conn.IsObsolete = true;
                                                connection.SourceParameter = sourcePar;
                                                lines.Add(connection);
                                            }
                                        }
                                    if (lines.Count > 0)
                                        model.ConnectionLines.AddRange(lines);
                                }
                            }
                        }
                    }
                    else
                    {
                        //非引用类型，构建解算参数
                        if (!curSolModel.Parameters.Exists(o => o.DataId == part.Id))
                            curSolModel.Parameters.Add(ConvertSolverParameter(part, scope, ""));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the type of the first item whose redefinedProperty text contains the part id as
        /// a substring; null when none resolves.
        /// </summary>
        private DataItem GetRedefinedTypeOfPart(List<DataItem> allItems, DataItem part)
        {
            foreach (DataItem item in allItems)
            {
                if (ExtendMethodService.TryGetDataProperty(item, "redefinedProperty", out DataProperty redefinedProperyies))
                {
                    if (redefinedProperyies.Value.Contains(part.Id))
                    {
                        if (ExtendMethodService.TryGetDataProperty(item, "type", out DataProperty type))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem redefinedClass))
                            {
                                return redefinedClass;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 最后调用，处理split连接线中的源目标解算参数作用域不一致的在问题
        /// </summary>
        /// <param name="solModels"></param>
        private void SyncActionScopeOfConnEnds(List<SolutionModel> solModels)
        {
            // visited holds "parentId_childId" pairs of model GUIDs, so each parent–child step is
            // taken once even when DataIds repeat.
            HashSet<string > visited = new HashSet<string>();
            Action<SolutionModel, List<SolutionModel>> action = null;
            action = (model, models) =>
            {
                // Parameters are searched only among the models in the list passed in, which is
                // the sibling group the model belongs to.
                List<SolutionParameter> pars = models.SelectMany(o => o.Parameters).ToList();
                foreach (ConnectionLine conn in model.ConnectionLines)
                {
                    //目标参数
                    SolutionParameter par1 = pars.Find(o => o.DataId == conn.TargetParameter.DataId && o.ActionScope != conn.TargetParameter.ActionScope && o.ActionScope.EndsWith(conn.TargetParameter.ActionScope));
                    // A target end whose scope is a proper suffix of a sibling parameter's scope
                    // takes the longer scope. End scope "P2" against parameter scope "R@P1@P2"
                    // becomes "R@P1@P2"; the first such parameter wins.
                    if (par1 != null)
                        conn.TargetParameter.ActionScope = par1.ActionScope;

                    //经过Interface添加的连接线，源参数类型
                    SolutionParameter par2 = pars.Find(o => o.DataId == conn.SourceParameter.DataId && o.ActionScope != conn.SourceParameter.ActionScope && o.ActionScope.EndsWith(conn.SourceParameter.ActionScope));
                    // Source ends get the same widening, using the same suffix rule.
                    if (par2 != null)
                        conn.SourceParameter.ActionScope = par2.ActionScope;
                }
                //处理下级
                List<SolutionModel> childModels = solModels.FindAll(o => o.Pid == model.DataId);
                foreach (var childModel in childModels)
                {
                    // Skips a child that itself has a child model with this model's DataId, so two
                    // models nesting each other are not walked.
                    if (solModels.Exists(o => o.Pid == childModel.DataId && o.DataId == model.DataId))
                        continue;
                    if (visited.Contains(model.Id + "_" + childModel.Id))
                        continue;
                    visited.Add(model.Id + "_" + childModel.Id);
                    // Each child is processed against its own sibling group.
                    action(childModel, childModels);
                }
            };

            //第一级别
            List<SolutionModel> rootModels = solModels.FindAll(o => string.IsNullOrEmpty(o.Pid));

            // Root models themselves are not processed; work starts at their direct children.
            foreach(var root in rootModels)
            {
                // 直接下级别
                List<SolutionModel> childModels = solModels.FindAll(o => o.Pid == root.DataId);
                foreach (var child in childModels)
                {
                    action(child, childModels);
                }
            }
        }

        /// <summary>
        /// Returns the first parameter that has the same Value as the source and either the same
        /// DataId or a redefinedProperty text containing the source's id. Two null Values count as
        /// equal.
        /// </summary>
        private SolutionParameter FindEqualParameter(SolutionModel model, SolutionParameter sourcePar)
        {
            foreach (var par in model.Parameters)
            {
                if (par.Value == sourcePar.Value)
                {
                    if (par.DataId == sourcePar.DataId)
                        return par;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(par.DataId, out DataItem item))
                    {
                        if (ExtendMethodService.TryGetDataProperty(item, "redefinedProperty", out DataProperty redefined) && redefined.Value.Contains(sourcePar.DataId))
                            return par;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 从子Class A沿着继承关系/重新定义/Parts属性指向到的类为B，沿着类属性的指向类B不能泛化到A的类A为终点
        /// bug：ElementA更新影响B的属性b更新，然后ElementB中添加约束，不需要再ElementB中上传对于属性b的结果
        /// </summary>
        /// <param name="classA"></param>
        /// <param name="classB"></param>
        /// <returns></returns>
        private bool IsGenerateFrom(string classA, string classB)
        {
            // Depth-first search from classA along Generalization relations, following each from
            // source to target.
            Func<string, bool> action = null;
            HashSet<string> visitedIds = new HashSet<string>();
            action = (dataId) =>
            {
                // Add returns false for an id already seen, so generalization cycles end with
                // false.
                if (!visitedIds.Add(dataId))
                    return false;
                //判断dataId是否可以泛化到classB，classA是否可以泛化到dataId
                if(SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataId,out List<DataItem> outList))
                {
                    foreach (DataItem item in outList)
                    {
                        if (!item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
                            continue;
                        // True as soon as any path reaches classB, either directly or through
                        // further generalizations.
                        if (item.TargetId == classB)
                            return true;
                        else if (action(item.TargetId))
                            return true;
                    }
                }
                return false;
            };
            return action(classA);
        }

        /// <summary>
        /// 由属性参数找到相关参数连接线
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="solver"></param>
        /// <param name="solvers"></param>
        private void GetParameterRelation(SolutionParameter parameter, SolutionModel solver, List<SolutionModel> solvers)
        {
            // Relations where the parameter is either end are collected; only connectors among
            // them are used.
            List<DataItem> relations = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(parameter.DataId, out var _outList))
                relations.AddRange(_outList);
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(parameter.DataId, out var _targetList))
                relations.AddRange(_targetList);
            if (relations.Count > 0)
            {
                foreach (DataItem relation in relations)
                {
                    var cname = ProductTreeServiceProxyer.Instance().GetTreeNodeName(relation.Id);//存储的是数据字典
                    if (!relation.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector"), false, false))
                        continue;
                    //SourecPartRef ActivityStructCommunication_In  StructCommunicationWithAction_InStream  StructCommunicationWithAction_OutStream
                    DataItem dataItem;
                    // The far end is the connector's target, unless the target is the parameter
                    // itself, in which case the source is used. A target that does not resolve
                    // drops the connector.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.TargetId, out dataItem))
                    {
                        if (dataItem.Id == parameter.DataId)
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(relation.SourceId, out dataItem))//跳过重定义的参数
                                continue;
                    }
                    else
                        continue;

                    #region  获取与parameter相关的值

                    //连线的两端值类型为 StructuralFeatureAction,Tpye必须参数为StructuralFeature             TaskStruct、MessageInOut
                    List<DataItem> list = _dataItemAccess.GetChildDataItemsByGeneralSchemaId(relation.Id, CustomizationExtend.ToSchemaId("ConnectorEnd"));
                    // Connectors without exactly two ConnectorEnd children are skipped, since the
                    // scope logic reads list[0] and list[1].
                    if (list.Count != 2)
                        continue;
                    string targetScope = string.Empty;
                    // The end whose role is the parameter decides how the far end's scope is built
                    // from the propertyPath values, turning ';'-separated ids into '@'-joined
                    // ones.
                    if (ExtendMethodService.TryGetDataProperty(list[0], "role", out DataProperty role) && role?.Value == parameter.DataId)
                    {
                        if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out var propPath))
                        {
                            // Example: solver.ActionScope "R" with far path "P1;P2;" gives
                            // targetScope "R@P1@P2".
                            if (propPath.Value == solver.DataId)
                            {
                                if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath2))
                                    targetScope = solver.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                                else
                                    targetScope = solver.ActionScope;
                            }
                            else if (propPath.Value == parameter.ActionScope || parameter.ActionScope.EndsWith(propPath.Value) || propPath.Value == parameter.ActionScope.Replace("@", ";"))//一个形式作为内部的连线
                            {
                                //（ActivityEnclosedElement）ActivityClassB@func5Activity1@Activity1csa1_ActivityClassBe1:In -> ActivityClassB:In
                                //（StructCommunication）InternalBlockB_Inst@Class_2nge_B%123asda:MusterWert -> InternalBlockB_Inst@Class_2nge_B%123asda@MusterWert:MusterWert
                                if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath2))
                                    targetScope = solvers.Find(o => o.DataId == solver.Pid)?.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                            }
                            else if (propPath.Value.StartsWith(solver.Pid))
                            {
                                // A near path starting with the solver's Pid is resolved from the
                                // parent model's scope plus that near path itself.
                                targetScope = solvers.Find(o => o.DataId == solver.Pid)?.ActionScope + "@" + propPath.Value.Replace(";", "@").TrimEnd('@');
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // Without a near path, the far path goes under the solver's scope.
                            // With neither path, the line is kept only when both ends share an
                            // owner, and the solver's Pid becomes the scope.
                            if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath2))
                                targetScope = solver.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                            else if (dataItem.OwnerId == parameter.OwnerId)//只有来自同一个属性的参数，才会被添加连接线
                                targetScope = solver.Pid;
                            else
                                continue;
                        }
                    }
                    else if (ExtendMethodService.TryGetDataProperty(list[1], "role", out role) && role?.Value == parameter.DataId)
                    {
                        // Same rules as the branch above, with the two ends swapped.
                        if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath))
                        {
                            if (propPath.Value == solver.DataId)
                            {
                                if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out DataProperty propPath2))
                                    targetScope = solver.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                                else
                                    targetScope = solver.ActionScope;
                            }
                            else if (propPath.Value == parameter.ActionScope || parameter.ActionScope.EndsWith(propPath.Value) || propPath.Value == parameter.ActionScope.Replace("@", ";"))//只有块属性的实例规格引用的属性
                            {
                                if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out DataProperty propPath2))
                                    targetScope = solvers.Find(o => o.DataId == solver.Pid)?.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                            }
                            else if (propPath.Value.StartsWith(solver.Pid))
                            {
                                targetScope = solvers.Find(o => o.DataId == solver.Pid)?.ActionScope + "@" + propPath.Value.Replace(";", "@").TrimEnd('@');
                            }
                            else
                                continue;
                        }
                        else
                        {
                            if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out DataProperty propPath2))
                            {
                                string[] pathdispatch = propPath2.Value.ToListBySplit(';');
                                string fullName = string.Empty;
                                foreach(string each in pathdispatch)
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(each, out var b))
                                    {
                                        fullName = fullName + b.Value + "@";
                                    }
                                }
                                targetScope = solver.ActionScope + "@" + propPath2.Value.Replace(";", "@").TrimEnd('@');
                            }
                            else if (dataItem.OwnerId == parameter.OwnerId)//只有来自同一个属性的参数，才会被添加连接线
                                targetScope = solver.Pid;
                            else
                                continue;
                        }
                    }
                    #endregion

                    ConnectionLine line = new ConnectionLine();
                    // LineId ties the solver line to the connector it came from.
                    line.LineId = relation.Id;

                    //【20250620】如果来自引用的parameter，将其ActionScope属性作为自身属性，添加到对应参数的ActionScope
                    if(ExtendMethodService.IsInheritedFrom(solver.Pid, relation.OwnerId))
                    {
                        // When IsInheritedFrom holds for the solver's Pid and the connector's
                        // owner, the Pid goes in front of the scope, unless the scope already is
                        // the Pid.
                        if(solver.Pid!= targetScope)
                        {
                            targetScope = solver.Pid + "@" + targetScope;
                        }
                    }

                    //ConnectionLine 的解算参数作用域包括属性自身，不包含Part
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(solver.Pid, out DataItem pidItem) && ExtendMethodService.TryGetDataProperty(pidItem, "type", out DataProperty type) && ExtendMethodService.IsInheritedFrom(type.Value, relation.OwnerId))//只有包含该线段的单元会通过solver.Pid找到，此处直接拼接
                    {
                        // A second prefix is added when the parent property's type passes the same
                        // test, so when both tests pass the Pid is prefixed twice.
                        targetScope = solver.Pid + "@" + targetScope;
                    }


                    // An input parameter is the target of the new line; the far end becomes a new
                    // parameter at targetScope.
                    if (parameter.Direction == DirectionEnum.Input)  //方向的判断，如果遇到inout参数，此处会出现问题
                    {
                        line.TargetParameter = parameter;
                        line.SourceParameter = ConvertSolverParameter(dataItem, targetScope, "");
                        // Duplicates are skipped before the recursion, which keeps the connector
                        // walk from going round in circles.
                        if (IsExistRelation(solver, line))
                            continue;
                        // The walk continues from the far end unless that end is a Port, so
                        // connector chains through non-port properties are followed to their last
                        // link.
                        solver.ConnectionLines.Add(line);
                        //ports 类型 stub & proxyPort  这两种类型Port比较特殊，都是关于组合关系，proxyPort指向Ref，StubPort指向Part，
                        //虽然ProcPort可以连接到单元内部的ProcPort
                        if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                            GetParameterRelation(line.SourceParameter, solver, solvers); //递归停止条件为没有引用关系，当为Proxyport类型时，此处递归是对StubPort连线关系的查找
                    }
                    else if (parameter.Direction == DirectionEnum.Output)
                    {
                        // Outputs are the source instead, and the walk continues downstream from
                        // the far end.
                        line.SourceParameter = parameter;
                        line.TargetParameter = ConvertSolverParameter(dataItem, targetScope, "");
                        if (IsExistRelation(solver, line))
                            continue;
                        solver.ConnectionLines.Add(line);
                        if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                            GetParameterRelation(line.TargetParameter, solver, solvers);
                    }
                    else if (parameter.Direction == DirectionEnum.InOut || parameter.Direction == DirectionEnum.NA)
                    {
                        // Direction-less and in-out parameters take the direction implied by lines
                        // the solver already holds.
                        DirectionEnum  dir = InferDirectionByRelation(parameter, solver);

                        //根据同属性的其他参数关联关系判断，当前的方向
                        if (dir == DirectionEnum.Input)
                        {
                            line.TargetParameter = parameter;
                            line.SourceParameter = ConvertSolverParameter(dataItem, targetScope, "");
                            //此处是临时处理，应该建立类内约束参数与关联Class之间1对1的关系
                            //SourceParameter应该属性独一无二的属性
                            ConnectionLine findLine = solver.ConnectionLines.Find(o => o.SourceParameter.DataId==line.SourceParameter.DataId && o.SourceParameter.ActionScope == line.SourceParameter.ActionScope);
                            // If a line with the same source already ends on this parameter with a
                            // scope ending in the solver's Pid, the new line is not added.
                            if (findLine != null)
                            {
                                if (findLine.TargetParameter.DataId == line.TargetParameter.DataId && findLine.TargetParameter.ActionScope.EndsWith(solver.Pid))
                                    continue;
                            }


                            if (IsExistRelation(solver, line))
                                continue;
                            solver.ConnectionLines.Add(line);
                            if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                                GetParameterRelation(line.SourceParameter, solver, solvers);
                        }
                        else if (dir == DirectionEnum.Output)
                        {
                            line.SourceParameter = parameter;
                            line.TargetParameter = ConvertSolverParameter(dataItem, targetScope, "");
                            if (IsExistRelation(solver, line))
                                continue;
                            solver.ConnectionLines.Add(line);
                            if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                                GetParameterRelation(line.TargetParameter, solver, solvers);
                        }
                        else
                        {
                            //若还未能支出出方向，则将方向计算问题推出去
                            line.TargetParameter = parameter;
                            // With no direction found, lines are added both ways: the far end into
                            // the parameter, then the parameter into the far end. The second line
                            // is added without the duplicate check.
                            line.SourceParameter = ConvertSolverParameter(dataItem, targetScope, "");
                            if (IsExistRelation(solver, line))
                                continue;
                            solver.ConnectionLines.Add(line);
                            if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                                GetParameterRelation(line.SourceParameter, solver, solvers);

                            //无论行为入口特性继承可指向的属性，都应该添加为行为参数
                            ConnectionLine inoutLine = new ConnectionLine() { SourceParameter = parameter, TargetParameter= ConvertSolverParameter(dataItem, targetScope, "") };
                            solver.ConnectionLines.Add(inoutLine);
                            if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                                GetParameterRelation(line.TargetParameter, solver, solvers);
                        }
                    }
                    // The far end is also registered as a parameter of the model whose DataId is
                    // its owner, if such a model exists.
                    FillAssignEndParameters(dataItem, solvers);
                }
            }
        }

        /// <summary>
        /// Forward-only variant used for script actions. It follows connectors from a written
        /// parameter, requires the near end's path to name the given scope, and records each
        /// assignment so chains are not repeated.
        /// </summary>
        private void GetParameterOutputRelation(SolutionParameter parameter, SolutionModel solver, string scope, List<string> assginmentList)
        {
            List<DataItem> relations = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(parameter.DataId, out var _outList))
                relations.AddRange(_outList);
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(parameter.DataId, out var _targetList))
                relations.AddRange(_targetList);
            if (relations.Count > 0)
            {
                foreach (DataItem relation in relations)
                {
                    if (!relation.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector"), false, false))
                        continue;
                    //SourecPartRef ActivityStructCommunication_In  StructCommunicationWithAction_InStream  StructCommunicationWithAction_OutStream
                    DataItem dataItem;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.TargetId, out dataItem))
                    {
                        if (dataItem.Id == parameter.DataId)
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(relation.SourceId, out dataItem))//跳过重定义的参数
                                continue;
                    }
                    else
                        continue;

                    //连线的两端值类型为 StructuralFeatureAction,Tpye必须参数为StructuralFeature             TaskStruct、MessageInOut
                    List<DataItem> list = _dataItemAccess.GetChildDataItemsByGeneralSchemaId(relation.Id, CustomizationExtend.ToSchemaId("ConnectorEnd"));
                    if (list.Count != 2)
                        continue;
                    string targetScope = string.Empty;
                    if (ExtendMethodService.TryGetDataProperty(list[0], "role", out DataProperty role) && role?.Value == parameter.DataId)
                    {
                        if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out var propPath))
                        {
                            // Only ends whose propertyPath equals the current scope are followed.
                            // The far scope is the last id in the far path, or the solver's Pid
                            // when the far end has no path.
                            if (propPath.Value == scope)
                            {
                                if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath2))
                                    targetScope = propPath2.Value.ToListBySplit(';').Last();
                                else
                                    targetScope = solver.Pid;
                            }
                            else
                                continue;
                        }
                        else
                            continue;
                    }
                    else if (ExtendMethodService.TryGetDataProperty(list[1], "role", out role) && role?.Value == parameter.DataId)
                    {
                        if (ExtendMethodService.TryGetDataProperty(list[1], "propertyPath", out DataProperty propPath))
                        {
                            if (propPath.Value == scope)
                            {
                                if (ExtendMethodService.TryGetDataProperty(list[0], "propertyPath", out DataProperty propPath2))
                                    targetScope = propPath2.Value.ToListBySplit(';').Last();
                                else
                                    targetScope = solver.Pid;
                            }
                            else
                                continue;
                        }
                        else
                            continue;
                    }

                    ConnectionLine line = new ConnectionLine();
                    line.LineId = relation.Id;
                    // Only in-out and direction-less parameters produce lines here; other
                    // directions pass through with no effect.
                    if (parameter.Direction == DirectionEnum.InOut || parameter.Direction == DirectionEnum.NA)
                    {
                        line.SourceParameter = parameter;
                        line.TargetParameter = ConvertSolverParameter(dataItem, targetScope, "");
                        // Entries are "scope_dataId" strings; each added line appends its source
                        // entry and then its target entry.
                        string toParam = scope + "_" + line.SourceParameter.DataId;
                        string toParam1 = line.TargetParameter.ActionScope + "_" + line.TargetParameter.DataId;
                        //判断toParam1是否是对应解算模型的首次赋值
                        if (assginmentList.IndexOf(toParam1) == 0)
                            continue;
                        // A target recorded as the very first entry is where the chain began, so
                        // no line closes back onto it. A target recorded later is checked against
                        // its neighbours.
                        int index = assginmentList.LastIndexOf(toParam1);
                        if (index >= 0)
                        {
                            // A recorded target directly followed by this source means the
                            // assignment was already made. A recorded target while the last entry
                            // is this source is skipped as well.
                            if (index + 1 < assginmentList.Count && assginmentList[index + 1] == line.SourceParameter.ActionScope + "_" + line.SourceParameter.DataId)//对应参数描述了完整的赋值过程
                                continue;
                            if (assginmentList[assginmentList.Count - 1] == toParam)
                                continue;
                        }
                        solver.ConnectionLines.Add(line);
                        assginmentList.Add(toParam);
                        // Example: from scope "C" parameter S to scope "A" parameter T, the list
                        // becomes ["C_S","A_T"], and the walk continues from T in scope "A".
                        assginmentList.Add(toParam1);

                        //最后的源赋值给目标，目标可能又是后续解算模型的源
                        if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                        {
                            GetParameterOutputRelation(line.TargetParameter, solver, targetScope, assginmentList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断解算模型中是否已存在等价的连接线
        /// </summary>
        /// <param name="solModel"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool IsExistRelation(SolutionModel solModel, ConnectionLine line)
        {
            // Treats a line as present when an equal line exists, or a reversed line exists (with
            // one exception), or a scope-suffix variant of a reversed line exists, or the source
            // is already a non-output parameter of the model.
            try
            {
                if (solModel.ConnectionLines.Count == 0)
                    return false;
                if (solModel.ConnectionLines.Exists(o => o.SourceParameter.DataId == line.SourceParameter.DataId && o.SourceParameter.ActionScope == line.SourceParameter.ActionScope && o.TargetParameter.DataId == line.TargetParameter.DataId && o.TargetParameter.ActionScope == line.TargetParameter.ActionScope))
                    return true;
                var findLine = solModel.ConnectionLines.Find(o => o.TargetParameter.DataId == line.SourceParameter.DataId && o.TargetParameter.ActionScope == line.SourceParameter.ActionScope && o.SourceParameter.DataId == line.TargetParameter.DataId && o.SourceParameter.ActionScope == line.TargetParameter.ActionScope);
                if (findLine != null)
                {
                    // The one reversed pair allowed: an existing reference-to-attribute line does
                    // not block the attribute-to-reference line.
                    if (findLine.SourceParameter.ParameterKind == ParameterKind.ReferenceParameter
                        && findLine.TargetParameter.ParameterKind == ParameterKind.AttributeParameter
                        && line.SourceParameter.ParameterKind == ParameterKind.AttributeParameter
                        && line.TargetParameter.ParameterKind == ParameterKind.ReferenceParameter)
                    {
                        return false;
                    }
                    return true;
                }
                //从源链接库角度来看，Pin（Stub） 中的解算参数作用域为 Class.Pin，与Proxy中解算参数作用域属性，有父子关系约束，也应该返回true
                if (solModel.ConnectionLines.Exists(o => o.TargetParameter.DataId == line.SourceParameter.DataId && o.TargetParameter.ActionScope == line.SourceParameter.ActionScope && o.SourceParameter.DataId == line.TargetParameter.DataId && o.SourceParameter.ActionScope != null && o.SourceParameter.ActionScope.EndsWith(line.TargetParameter.ActionScope)))
                    return true;
                if (solModel.ConnectionLines.Exists(o => o.TargetParameter.DataId == line.SourceParameter.DataId && o.TargetParameter.ActionScope == line.SourceParameter.ActionScope && o.SourceParameter.DataId == line.TargetParameter.DataId && o.TargetParameter.ActionScope != null && o.TargetParameter.ActionScope.EndsWith(line.SourceParameter.ActionScope)))
                    return true;
                if (solModel.ConnectionLines.Exists(o => o.TargetParameter.DataId == line.SourceParameter.DataId && o.TargetParameter.ActionScope != null && o.TargetParameter.ActionScope.EndsWith(line.SourceParameter.ActionScope) && o.SourceParameter.DataId == line.TargetParameter.DataId && o.SourceParameter.ActionScope == line.TargetParameter.ActionScope))
                    return true;
                // A source the model already holds at that scope as a non-output parameter counts
                // as already connected.
                if (solModel.Parameters.Exists(o => o.ActionScope == line.SourceParameter.ActionScope && o.DataId == line.SourceParameter.DataId && o.Direction != DirectionEnum.Output))
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated as "no such line", so the caller goes on to
                // add it.
                SimLog.Output(LogKind.Error, "IsExistRelation函数异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 简化算法复杂度，仅返回第一个方向
        /// 参数关联属性的Direction确定
        /// </summary>
        /// <param name="par"></param>
        /// <param name="solModel"></param>
        /// <returns></returns>
        private DirectionEnum InferDirectionByRelation(SolutionParameter par, SolutionModel solModel)
        {
            // The first line in the model that uses the parameter decides: as a source it yields
            // Input, as a target it yields Output. With no such line, the parameter's own
            // direction is returned.
            foreach (ConnectionLine conn in solModel.ConnectionLines)
            {
                if(conn.SourceParameter.DataId== par.DataId && conn.SourceParameter.ActionScope == par.ActionScope)
                    return DirectionEnum.Input;
                if(conn.TargetParameter.DataId== par.DataId && conn.TargetParameter.ActionScope==par.ActionScope)
                    return DirectionEnum.Output;
            }
            return par.Direction;
        }

        /// <summary>
        /// 行为参数，需要另外添加参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="solvers"></param>
        private void FillAssignEndParameters(DataItem data, List<SolutionModel> solvers)
        {
            // Finds the model for the item's owner by DataId, so only owners that have their own
            // model gain the parameter.
            SolutionModel curSolver = solvers.FirstOrDefault(c => c.DataId == data.OwnerId);
            if (curSolver != null)
            {
                SolutionParameter param = curSolver.Parameters.Find(c => c.DataId == data.Id);
                if (param == null)
                {
                    // Scoped by the owner model's DataId.
                    SolutionParameter nparam = ConvertSolverParameter(data, curSolver.DataId, "");
                    curSolver.Parameters.Add(nparam);
                }
            }
        }

        /// <summary>
        /// 按名称查找参数，当前节点下找不到时逐级向上查找
        /// </summary>
        /// <param name="parName"></param>
        /// <param name="dataItem"></param>
        /// <param name="parent"></param>
        private SolutionParameter GetFindParameterByName(string parName, DataItem dataItem, string parent = "")
        {
            try
            {
                // With a parent given, properties owned by the parent are searched first. If none
                // has the name, the search moves up to the item's owner with no parent.
                if (!string.IsNullOrEmpty(parent)) {
                    if (CurrentService.TryGetAllDataItemsByOwner(parent, out var outList))
                    {
                        List<DataItem> parameters = outList.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, false) && c.Value == parName);
                        if (parameters.Count > 0)
                        {
                            if (parameters.Count > 1)
                            {
                                DataItem curPar = parameters.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter"), false, false));
                                // When several properties share the name, a ConstraintParameter is
                                // preferred, otherwise the first, and the class-type check is not
                                // applied. The returned parameter has an empty scope that callers
                                // set.
                                return ConvertSolverParameter(curPar ?? parameters.First(), "", "");
                            }
                            //检查返回的数据，如果是class类型，应该跳过这个return
                            if (ExtendMethodService.TryGetDataProperty(parameters.First(), "type", out DataProperty type))
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem typeData))
                                    if (typeData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, false))
                                        return null;
                            // A single match typed by a Class gives null, so part properties are
                            // not taken as script parameters.
                            return ConvertSolverParameter(parameters.First(), "", "");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(dataItem.OwnerId))
                            {
                                DataItem owner;
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out owner))
                                {
                                    return GetFindParameterByName(parName, owner, "");
                                }
                            }
                        }
                    }
                }

                // Searches under the item itself, then up its owner chain until an item with no
                // owner; null if nothing matches.
                if (CurrentService.TryGetAllDataItemsByOwner(dataItem.Id, out var _outList))
                {
                    List<DataItem> parameters = _outList.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, false) && c.Value == parName);
                    if(parameters.Count > 0){
                        if (parameters.Count > 1)
                        {
                            DataItem curPar = parameters.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter"), false, false));
                            return ConvertSolverParameter(curPar ?? parameters.First(), "","");
                        }
                        //检查返回的数据，如果是class类型，应该跳过这个return
                        if (ExtendMethodService.TryGetDataProperty(parameters.First(), "type", out DataProperty type))
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem typeData))
                                if (typeData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, false))
                                    return null;
                        return ConvertSolverParameter(parameters.First(),"","");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dataItem.OwnerId))
                        {
                            DataItem owner;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out owner))
                            {
                                return GetFindParameterByName(parName, owner, "");
                            }
                        }
                    }
                }
                 return null;
            }
            catch(Exception ex)
            {
                // Errors are logged with the name and item and reported as not found.
                SimLog.Output(LogKind.Error, $"查找参数【{parName}】失败：{dataItem.Value}_{dataItem.Id}", ex);
                return null;
            }
        }

        /// <summary>
        /// 构建解算模型
        /// </summary>
        /// <returns></returns>
        private SolutionModel CreateSolutionModel(DataItem part, string pid)
        {
            // Each call creates a new GUID Id, so two models for the same item differ in Id while
            // sharing DataId and Key.
            SolutionModel solu = new SolutionModel();
            solu.Id = Guid.NewGuid().ToString();
            solu.Name = part.Value;
            solu.DataId = part.Id;
            solu.Key = part.Id;
            solu.Pid = pid;
            return solu;
        }

        /// <summary>
        /// 获取约束的脚本数据
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="solver"></param>
        /// <param name="isAdd"></param>
        private void GetConstraintValue(DataItem constraint, SolutionModel solver, bool isAdd = false)
        {
            // Only a non-blank script changes the solver; a blank or missing one leaves language,
            // script and owned constraints alone.
            Tuple<string, string> pair = GetConstraintScriptData(constraint);
            if (!string.IsNullOrWhiteSpace(pair?.Item1))
            {
                // A blank language falls back to PSL.
                solver.Language = string.IsNullOrWhiteSpace(pair.Item2) ? ScriptLanguageMap.ToString(ScriptLanguage.PSL) : pair.Item2;
                //如果是添加表达式模式，则添加到ScriptExpress中，如果不是则直接替换
                if (isAdd)
                {
                    solver.ScriptExpress = isAdd ? solver.ScriptExpress + " && " + pair.Item1 : pair.Item1;
                    // Trimming leading spaces and '&' keeps the first append from starting with
                    // "&&". Appending "a>b" to an empty script gives "a>b"; appending "c<d" after
                    // that gives "a>b && c<d".
                    solver.ScriptExpress = solver.ScriptExpress.TrimStart(' ', '&');
                }
                else
                {
                    solver.ScriptExpress = pair.Item1;
                }
                // Recorded so the constraint loop in the structural walk does not take the same
                // constraint twice.
                solver.OwnedContraints.Add(constraint.Id);
            }
        }

        /// <summary>
        /// 获取OpaqueExpress
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private Tuple<string, string> GetConstraintScriptData(DataItem dataItem)
        {
            //对应规格表达式
            if (!CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> values))
                return null;
            // Only the first owned child is read; if it is not an OpaqueExpression, the constraint
            // has no script.
            if (!CurrentService.TryGetDataItem(values.FirstOrDefault()?.Id, out DataItem exp))
                return null;
            if (!exp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")))
                return null;
            ExtendMethodService.TryGetDataProperty(exp, "body", out DataProperty body);
            ExtendMethodService.TryGetDataProperty(exp, "language", out DataProperty language);
            // Item1 is the body text and Item2 the language, which is null when the expression
            // names none.
            return new Tuple<string, string>(body.Value, language?.Value);
        }

        /// <summary>
        /// 属性转换为解算参数
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="attachedId">作用域</param>
        /// <param name="ownerInstance">实例规格</param>
        /// <returns></returns>
        private SolutionParameter ConvertSolverParameter(DataItem dataItem,string attachedId = "", string ownerInstance = "")
        {
            CurrentService.TryGetDataItem(dataItem.OwnerId, out DataItem owner);
            // ActionScope is the scope id string as given; FullName below repeats it with item
            // names.
            SolutionParameter par = new SolutionParameter() { DataId = dataItem.Id, Name = dataItem.Value, ActionScope = attachedId, OwnerId = dataItem.OwnerId};

            // Example: attachedId "R@P1", where R is named "Sys" and P1 "motor", plus an item
            // named "x", gives FullName "Sys@motor@x". Ids that do not resolve are left out.
            string[] strings = attachedId.ToListBySplit('@');
            string res = string.Empty;
            foreach(string each in strings)
            {
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(each, out var b))
                {
                    res = res + b.Value + "@";
                }
            }
            res += par.Name;
            par.FullName = res;

            // Properties become attribute parameters and other items reference parameters. A
            // Normal or Uniform stereotype turns a property into an initialized satisfy parameter
            // carrying its distribution values in Mark.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, true))
            {
                par.ParameterKind = ParameterKind.AttributeParameter;
                if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("Normal")))
                {
                    par.Mark = new Dictionary<string, object>();
                    par.ParameterKind = ParameterKind.SatisfyParameter;
                    par.IsInitialized = true;
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "mean", out DataProperty mean))
                        ((Dictionary<string, object>)par.Mark)["mean"] = mean.Value;
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "standardDeviation", out DataProperty standardDeviation))
                        ((Dictionary<string, object>)par.Mark)["standardDeviation"] = standardDeviation.Value;
                }
                else if (CurrentService.IsApplyStereotypes(dataItem, CustomizationExtend.ToStereotypeId("Uniform")))
                {
                    par.Mark = new Dictionary<string, object>();
                    par.ParameterKind = ParameterKind.SatisfyParameter;
                    par.IsInitialized = true;
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "max", out DataProperty max))
                        ((Dictionary<string, object>)par.Mark)["max"] = max.Value;
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "min", out DataProperty min))
                        ((Dictionary<string, object>)par.Mark)["min"] = min.Value;
                }
            }
            else
            {
                par.ParameterKind = ParameterKind.ReferenceParameter;
            }

            // Flow ports, flow properties and proxy ports read "direction": "in" gives Input,
            // "out" gives Output, anything else InOut. Other items keep the default direction.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowPort"), false, false) || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowProperty"), false, false) || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ProxyPort"), false, false))
            {
                ExtendMethodService.TryGetDataProperty(dataItem, "direction", out DataProperty dirction);
                switch (dirction.Value)
                {
                    case "in":
                        par.Direction = DirectionEnum.Input;
                        break;
                    case "out":
                        par.Direction = DirectionEnum.Output;
                        break;
                    default:
                        par.Direction = DirectionEnum.InOut;
                        break;
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty type))
            {
                // A resolved type is recorded by its MetaDataType name, except file and pin types,
                // which keep the type item's id.
                if (CurrentService.TryGetDataItem(type.Value, out DataItem dataType))
                {
                    par.Type = dataType.Value;
                    var ownerType = CurrentService.GetMetaDataType(dataType.Id);
                    if (ownerType == MetaDataType.ExistingFile)
                    {
                        par.Type = dataType.Id;
                    }
                    else if(ownerType == MetaDataType.Pin)
                        par.Type = dataType.Id;
                    else
                        par.Type = ownerType.ToString();
                }
                // A built-in type (fixed id) not attached to the project is recorded by its kind, as GetMetaDataType knows it.
                else
                    par.Type = CurrentService.GetMetaDataType(type.Value).ToString();
            }
            else
            {
                // Untyped items are recorded as "Real".
                par.Type = "Real";
            }

            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin"), false, false) && par.Type == null)
                par.Type = "object";

            // Any multiplicity text containing '*' marks the parameter, which stops multiplicity
            // propagation at it in TransferMultiplicity.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "multiplicity", out DataProperty multiplicity))//参数是否包含多值
                if (multiplicity.Value.Contains("*"))
                    par.Multiplicity = "*";

            //如果是实例规格，将属性的值赋给对应的参数
            if (!string.IsNullOrEmpty(ownerInstance))
                if (CurrentService.TryGetChildDataItemsByOwner(ownerInstance, out var valueSpecs))
                {
                    // With an owning instance, the first slot for this item whose first value
                    // child has a "value" property sets the value and marks the parameter
                    // initialized.
                    foreach (DataItem spec in valueSpecs)
                        if (ExtendMethodService.TryGetDataProperty(spec, "definingFeature", out DataProperty definingFeature) && definingFeature.Value == dataItem.Id)
                            if (CurrentService.TryGetChildDataItemsByOwner(spec.Id, out var values))
                                if (ExtendMethodService.TryGetDataProperty(values[0], "value", out DataProperty value))
                                {
                                    par.Value = value.Value;
                                    par.IsInitialized = true;
                                    break;
                                }
                }

            // An initialized value, whether from a stereotype or a slot, is kept; only
            // uninitialized parameters fall back to the item's defaultValue.
            if (par.IsInitialized)
                return par;
            if (dataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out string specValue, out ValueCategory curCategory))
                par.Value = specValue;
            return par;
        }

        /// <summary>
        /// 按数据Id及作用域查找解算参数及其所在解算模型
        /// </summary>
        /// <returns></returns>
        private bool TryFindParameter(List<SolutionModel> solvers, string dataId, string actionScope, out SolutionParameter parameter, out SolutionModel solution)
        {
            // Returns the first match in model order. The scope matches when it is equal, or when
            // the given scope ends with the parameter's scope: "R@P1@x" matches a parameter scoped
            // "P1@x".
            parameter = null;
            solution = null;
            foreach (SolutionModel solver in solvers)
            {
                foreach (SolutionParameter par in solver.Parameters)
                    if (par.DataId == dataId && (par.ActionScope == actionScope || actionScope.EndsWith(par.ActionScope)))
                    {
                        solution = solver;
                        parameter = par;
                        return true;
                    }
            }
            return false;
        }

        private void GetParametersDirections(SolutionModel solutionModel)
        {
            // The script text is extracted and analysed into words; only variables, globals and
            // constants change a direction.
            string cc = ParameterAnalyzer.GetScriptContent(solutionModel.ScriptExpress);
            List<AnalyResultModel> analyResult = ParameterAnalyzer.AnalyzeParameters(cc);
            foreach (var item in analyResult)
            {
                switch (item.WordType)
                {
                    case WordTypes.Variable:
                    case WordTypes.Global:
                    case WordTypes.Const:
                        break;
                    default:
                        continue;
                }
                // Matched by name to the first parameter with that caption; words with no matching
                // parameter are ignored.
                SolutionParameter par = solutionModel.Parameters.Find(a => a.Name == item.Caption);
                if (par == null)
                {
                    continue;
                }
                else
                {
                    SolutionParameter newPar = par;
                    // A constant gives InOut, a variable Input and a global Output.
                    newPar.Direction = item.WordType switch
                    {
                        WordTypes.Const => DirectionEnum.InOut,
                        WordTypes.Variable => DirectionEnum.Input,
                        WordTypes.Global => DirectionEnum.Output,
                        _ => DirectionEnum.NA
                    };
                }

            }
        }

        /// <summary>
        /// 取出Fmu模型中的描述参数的文件，确认模型中参数的方向
        /// </summary>
        /// <param name="fmuDataItem"></param>
        /// <param name="solutionModel"></param>
        private void GetFmuFilePath(DataItem fmuDataItem, SolutionModel solutionModel)
        {
            ExtendMethodService.TryGetDataProperty(fmuDataItem, "modelName", out DataProperty modelName);
            // The archive is expected at <work dir>\Modelibs\<item id>\<modelName>.fmu.
            string fmuTempPath = $@"{SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir}\Modelibs\{fmuDataItem.Id}\";
            string fmuPath = fmuTempPath + modelName.Value + ".fmu";
            // Replaces fmuTempPath with a folder under the system temp path named after the
            // archive file, and extracts the archive there with overwrite.
            ExtractToDirectory(fmuPath, ref fmuTempPath);


            string xmlPath = System.IO.Path.Combine(fmuTempPath, "modelDescription.xml");
            // The description file must sit at the archive root, or Load throws.
            XDocument doc = XDocument.Load(xmlPath);
            if (doc.Root == null) return;
            // 获取 <ModelVariables> 节点下的所有 <ScalarVariable>
            XElement modelVariables = doc.Root.Element("ModelVariables");
            foreach (var variable in modelVariables?.Elements())
            {
                // 读取 ScalarVariable 的 name 和 causality 属性
                string varName = variable.Attribute("name")?.Value;
                string causality = variable.Attribute("causality")?.Value;
                SolutionParameter par = solutionModel.Parameters.FirstOrDefault(c => c.Name == varName);
                if (par == null)
                    continue;
                // causality is compared with the lowercased enum names "input", "output" and
                // "inout". Any other value, or none, makes the parameter direction-less.
                if (causality == DirectionEnum.Input.ToString().ToLower())
                    par.Direction = DirectionEnum.Input;
                else if (causality == DirectionEnum.Output.ToString().ToLower())
                    par.Direction = DirectionEnum.Output;
                else if (causality == DirectionEnum.InOut.ToString().ToLower())
                    par.Direction = DirectionEnum.InOut;
                else
                    par.Direction = DirectionEnum.NA;
                //regular 传递参数类型 initialUnknown 隐式代数环  innerParameter 内部参数  calculatedParameter 中间参数
            }
        }

        private void ExtractToDirectory(string fmuPath, ref string tempPath)
        {
            // Example: ...\Modelibs\id\pump.fmu extracts into <temp>\ScriptExcute\pump.fmu, a
            // folder named like the archive; a later archive with the same file name lands in the
            // same folder.
            tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ScriptExcute", System.IO.Path.GetFileName(fmuPath));
            ZipExtractToDirectory(fmuPath, tempPath, true);
        }

        private void ZipExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles)
        {
            using (var archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (var entry in archive.Entries)
                {
                    // Created for each entry; CreateDirectory does nothing when the folder already
                    // exists.
                    var destinationDirectoryInfo = Directory.CreateDirectory(destinationDirectoryName);
                    var destinationDirectoryFullName = destinationDirectoryInfo.FullName;
                    // Appending the separator makes the prefix check below match whole folder
                    // names, so "dest2" is not taken as lying inside "dest".
                    if (!destinationDirectoryFullName.EndsWith(Path.DirectorySeparatorChar)) destinationDirectoryFullName += Path.DirectorySeparatorChar;
                    //这里与原函数不同
                    var fileDestinationPath = Path.GetFullPath(Path.Combine(destinationDirectoryFullName, entry.FullName));
                    // An entry whose resolved path leaves the destination folder stops the
                    // extraction with an IOException; entries before it are already written.
                    if (!fileDestinationPath.StartsWith(destinationDirectoryFullName, StringComparison.OrdinalIgnoreCase)) throw new IOException("文件路径不正确");
                    // An entry with an empty file name names a folder, and such an entry carrying
                    // data is rejected.
                    if (Path.GetFileName(fileDestinationPath)?.Length == 0)
                    {
                        if (entry.Length != 0) throw new IOException("文件路径不正确");
                        Directory.CreateDirectory(fileDestinationPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileDestinationPath) ?? destinationDirectoryName);
                        // A file already at the destination is replaced when overwriteFiles is
                        // set, so files left from an earlier extraction of the same archive name
                        // give way to this one; otherwise it is kept and this entry is skipped.
                        if (overwriteFiles || !File.Exists(fileDestinationPath))
                            entry.ExtractToFile(fileDestinationPath, overwriteFiles);
                    }
                }
            }
        }

        /// <summary>
        /// 动作数据全部筛选出来
        /// 通过类型以及执行的动作--》获取条件
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="context"></param>
        /// <param name="scriptSolvers"></param>
        private void FillActivitySimulationData(DataItem dataItem,DataItem context, ref List<SolutionModel> scriptSolvers)
        {
            // The activity model comes first in the list. Its parameters and structural features
            // are gathered into it, while each script-bearing node adds a separate solver after
            // it.
            SolutionModel activityModel = CreateSolver(string.Empty, string.Empty, null, dataItem);
            scriptSolvers.Add(activityModel);
            //获取activity下所有节点树
            if (!SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataItem.Id, out List<DataItem> child))
                return;
            foreach (DataItem item in child)
            {
                //行为调用
                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
                {
                    if (!ExtendMethodService.TryGetDataProperty(item, "behavior", out DataProperty behavior))
                        continue;
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(behavior.Value, out DataItem behaviorIns))
                        continue;
                    if (!behaviorIns.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                        continue;
                    // The solver is built from the called OpaqueBehavior's body, using the calling
                    // action node as the lookup root for names.
                    SolutionModel solver = GetSolverByOpaqueAction(behaviorIns, item, dataItem, context);
                    scriptSolvers.Add(solver);
                }
                //操作调用
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction")))
                {
                    if (!ExtendMethodService.TryGetDataProperty(item, "operation", out DataProperty operation))
                        continue;
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(operation.Value, out DataItem opera))
                        continue;
                    if (!ExtendMethodService.TryGetDataProperty(opera, "method", out DataProperty method))
                        continue;
                    // The method property may list several behaviors separated by ';'; each opaque
                    // one adds its own solver.
                    string[] ids = method.Value.Split(';');
                    foreach(string id in ids)
                    {
                        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem ins))
                            continue;
                        if (!ins.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                            continue;
                        SolutionModel solver = GetSolverByOpaqueAction(ins, item, dataItem, context);
                        scriptSolvers.Add(solver);
                    }
                }
                //脚本行动
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction")))
                {
                    SolutionModel model = GetSolverByOpaqueAction(item, item, dataItem, context);
                    scriptSolvers.Add(model);
                }
                //异常事件
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
                {
                    if (!SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(item.Id, out List<DataItem> childData))
                        continue;
                    // Only the first Trigger child is used. Each change event it references
                    // contributes its opaque change expression as a solver.
                    DataItem trigger = childData.ToList().Find(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
                    if (trigger == null)
                        continue;
                    List<DataItem> events = _dataItemAccess.GetAssociatedDataItemBySource(trigger.Id, "ref", "");
                    foreach (DataItem eve in events)
                    {
                        if (!eve.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
                            continue;
                        DataProperty exp = DataPropertyAccess.GetDataPropertyBy(eve, "changeExpression");
                        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(exp.Value, out DataItem expItem))
                            continue;
                        if (!expItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")))
                            continue;
                        SolutionModel model = GetSolverByOpaqueAction(expItem, item, dataItem, context);
                        scriptSolvers.Add(model);
                    }
                }
                //控制流以及数据流
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")) || item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                {
                    if (!ExtendMethodService.TryGetDataProperty(item, "guard", out DataProperty guard))
                        continue;
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(guard.Value, out DataItem guardItem))
                        continue;
                    if (!guardItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")))
                        continue;
                    SolutionModel solver = GetSolverByOpaqueAction(guardItem, item, dataItem, context);
                    // Guards on control and object flows become expression solvers.
                    solver.ExpressType = ScriptExpressType.Expression;
                    scriptSolvers.Add(solver);
                }
                //定义特征值
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadStructuralFeatureAction")))
                    FeatureValueAction(activityModel, item);
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AddStructuralFeatureValueAction")))
                    FeatureValueAction(activityModel, item);
                //活动参数
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    // Scoped by the activity model's Key; a parameter whose name is already
                    // present is not added again.
                    SolutionParameter par = ConvertSolverParameter(item, activityModel.Key, "");
                    if(activityModel.Parameters.All(c=>c.Name != item.Value))
                        activityModel.Parameters.Add(par);
                }
                //timeEvent
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
                {
                    item.TryGetDisplayValueOfValueSpecification("when", out string when, out ValueCategory valueCategory);
                    string script = CollaborationScriptContent.GteTimeScript(when);
                    // The time script built from the event's "when" value is parsed for names like
                    // any other script.
                    SolutionModel model = CreateSolver(null, script, item, dataItem);
                    GetSolverParameters(script, item, model);
                    model.ExpressType = ScriptExpressType.Time;
                    scriptSolvers.Add(model);
                }
            }
        }

        /// <summary>
        /// 状态机：
        /// （1）跳转事件（表达式）
        /// （2）跳转效应脚本（opaque）
        /// （3）状态内部事件触发（InternalBody）
        /// （4）状态
        /// （5）持续时间约束
        /// dataItem=当前参与解算的状态机元素  stateMachineItem=处于顶层的状态机解算元素  context=上下文Instance
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="stateMachineItem"></param>
        /// <param name="context"></param>
        /// <param name="scriptSolvers"></param>
        private void FillStateMachineSimulationData(DataItem dataItem, DataItem stateMachineItem,DataItem context, ref List<SolutionModel> scriptSolvers)
        {
            // dataItem is the state or machine being scanned, and stateMachineItem is the top
            // machine. Every solver takes the top machine's id as its DataId, so solvers from
            // nested states group under it.
            if (!SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> allItems))
                return;
            var regions = allItems.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Region")));//取出区域
            foreach (var i in regions)
            {
                if (!SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(i.Id, out List<DataItem> child))
                    continue;
                foreach (DataItem t in child)
                {
                    if (t.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition")))
                    {
                        //过渡条件
                        if (ExtendMethodService.TryGetDataProperty(t, "guard", out DataProperty guard))
                        {
                            // A guard gives an expression solver. Without a guard, a change or
                            // time trigger takes its place, and an effect adds a script solver in
                            // either case.
                            ExtendMethodService.TryGetDataProperty(t, "language", out DataProperty language);
                            if (CurrentService.TryGetDataItem(guard.Value, out DataItem guardItem))
                            {
                                guardItem.TryGetDisplayValueOfValueSpecification("specification", out string txt, out ValueCategory valueCategory);
                                // Names in the guard are resolved from the transition.
                                SolutionModel model = CreateSolver(language?.Value, txt, t, stateMachineItem);
                                GetSolverParameters(txt, t, model);
                                model.ExpressType = ScriptExpressType.Expression;
                                scriptSolvers.Add(model);
                            }
                        }
                        //触发脚本
                        else if (ExtendMethodService.TryGetDataProperty(t, "trigger", out DataProperty trigger))
                        {
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(trigger.Value, out DataItem triggerItem))
                                continue;
                            if (triggerItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
                            {
                                triggerItem.TryGetDisplayValueOfValueSpecification("changeExpression", out string casdas, out ValueCategory valueCategory);
                                SolutionModel model = CreateSolver(null, casdas, t, stateMachineItem);
                                GetSolverParameters(casdas, t, model);
                                model.ExpressType = ScriptExpressType.Expression;
                                scriptSolvers.Add(model);
                            }
                            //timeExpress
                            else if (triggerItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
                            {
                                triggerItem.TryGetDisplayValueOfValueSpecification("when", out string when, out ValueCategory valueCategory);
                                string script = CollaborationScriptContent.GteTimeScript(when);
                                SolutionModel model = CreateSolver(null, script, t, stateMachineItem);
                                GetSolverParameters(script, t, model);
                                model.ExpressType = ScriptExpressType.Time;
                                scriptSolvers.Add(model);
                            }
                        }
                        //效应
                        if (ExtendMethodService.TryGetDataProperty(t, "effect", out DataProperty effect))
                        {
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(effect.Value, out DataItem behaviorItem))
                                continue;
                            if (behaviorItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                                if (ExtendMethodService.TryGetDataProperty(behaviorItem, "body", out DataProperty body))
                                {
                                    ExtendMethodService.TryGetDataProperty(behaviorItem, "language", out DataProperty language);
                                    SolutionModel model = CreateSolver(language?.Value, body.Value, behaviorItem, stateMachineItem);
                                    // A blank effect body is dropped after its solver is built,
                                    // and the loop moves to the next region child.
                                    if (string.IsNullOrWhiteSpace(body.Value))
                                        continue;
                                    GetSolverParameters(body.Value, t, model);
                                    scriptSolvers.Add(model);
                                }
                        }
                    }
                    else if (t.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State")))
                    {
                        if (!SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(t.Id, out List<DataItem> child1))
                            continue;
                        // Opaque behaviors, expressions and actions owned by a state each add a
                        // script solver, with names resolved from the state.
                        foreach (DataItem t1 in child1.Where(item => item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")) || item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")) || item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction"))))
                            if (ExtendMethodService.TryGetDataProperty(t1, "body", out DataProperty body))
                            {
                                ExtendMethodService.TryGetDataProperty(t1, "language", out DataProperty language);
                                SolutionModel model = CreateSolver(language?.Value, body.Value, t1, stateMachineItem);
                                if (string.IsNullOrWhiteSpace(body.Value))
                                    continue;
                                GetSolverParameters(body.Value, t, model);
                                scriptSolvers.Add(model);
                            }
                        // Composite and orthogonal states are scanned the same way, still keyed to
                        // the top machine.
                        if (ExtendMethodService.EqualType(t,"CompositeState",StateType.CompositeState) || ExtendMethodService.EqualType(t, "OrthogonalState", StateType.OrthogonalState))
                            FillStateMachineSimulationData(t, stateMachineItem, context, ref scriptSolvers);  //继续查找下级状态节点，同时继承最顶层的解算节点
                    }

                    //约束块构建
                    else if (t.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationConstraint")))
                    {
                        if (ExtendMethodService.TryGetDataProperty(t, "specification", out DataProperty durationSpecification))
                        {
                            if(SingleApp.Instance().CurrentWork.TryGetDataItem(durationSpecification.Value, out DataItem expression))
                            {
                                // The duration's max and min each become a time solver, max first.
                                expression.TryGetDisplayValueOfValueSpecification("max", out string maxScript, out ValueCategory maxValueCategory);
                                expression.TryGetDisplayValueOfValueSpecification("min", out string minScript, out ValueCategory minValueCategory);
                                string maxConvert = CollaborationScriptContent.GteTimeScript(maxScript);
                                SolutionModel maxModel = CreateSolver(null, maxConvert, t, stateMachineItem);
                                GetSolverParameters(maxConvert, t, maxModel);
                                maxModel.ExpressType = ScriptExpressType.Time;
                                scriptSolvers.Add(maxModel);

                                string minConvert = CollaborationScriptContent.GteTimeScript(minScript);
                                SolutionModel minModel = CreateSolver(null, minConvert, t, stateMachineItem);
                                GetSolverParameters(minConvert, t, minModel);
                                minModel.ExpressType = ScriptExpressType.Time;
                                scriptSolvers.Add(minModel);
                            }
                        }
                    }
                }
            }
        }

        private void FillOpaqueBehaviorSimulationData(DataItem dataItem, DataItem context, ref List<SolutionModel> scriptSolvers)
        {
            // The language is "SESL" unless the behavior names one.
            SolutionModel solver = new SolutionModel();
            solver.DataId = dataItem.Id;
            solver.ExpressType = ScriptExpressType.General;
            solver.Language = "SESL";
            if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out DataProperty language))
                solver.Language = language.Value;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out DataProperty body))
            {
                solver.ScriptExpress = body.Value;
                // Names in the body are resolved from the behavior item itself.
                GetSolverParameters(body.Value, dataItem, solver);
            }
            // Owned Parameter items become pin parameters with no scope.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> ownedParameters))
                foreach (DataItem item in ownedParameters)
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                        solver.PinParameters.Add(ConvertSolverParameter(item));
            // The Key is the item id, '_' and the raw script text.
            solver.Key = $"{dataItem.Id}_{solver.ScriptExpress}";
            scriptSolvers.Add(solver);
        }

        /// <summary>
        /// 活动动作及参数
        /// </summary>
        /// <param name="opaqueAction"></param>
        /// <param name="nodeItem"></param>
        /// <param name="behavior"></param>
        /// <param name="context"></param>
        private SolutionModel GetSolverByOpaqueAction(DataItem opaqueAction, DataItem nodeItem, DataItem behavior, DataItem context)
        {
            // A missing body gives an empty script, which produces no parameters.
            ExtendMethodService.TryGetDataProperty(opaqueAction, "body", out DataProperty body);
            ExtendMethodService.TryGetDataProperty(opaqueAction, "language", out DataProperty language);
            string script = body?.Value ?? string.Empty;
            SolutionModel activityActionData = CreateSolver(language?.Value, script, opaqueAction, behavior);
            string[] parameters = CollaborationParameters.GetVariableParameters(script);

            // Names are looked up from the action node, whose own pins take priority.
            GetSolverParameters(script, nodeItem, activityActionData);

            // Directions come from analysing the script once all its parameters exist.
            GetParametersDirections(activityActionData);

            // Every non-input parameter is followed through connectors, using the context id as
            // the starting scope and a fresh assignment record for each parameter.
            foreach (SolutionParameter par in activityActionData.Parameters)
            {
                if (par.Direction == DirectionEnum.Input)
                    continue;
                else
                    GetParameterOutputRelation(par, activityActionData, context.Id,new List<string>());
            }
            return activityActionData;
        }

        /// <summary>
        /// 构建解算
        /// </summary>
        /// <param name="language"></param>
        /// <param name="body"></param>
        /// <param name="exp"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private SolutionModel CreateSolver(string language,string body,DataItem exp, DataItem dataItem)
        {
            // A blank language becomes PSL before the key is built.
            language = string.IsNullOrWhiteSpace(language) ? ScriptLanguageMap.ToString(ScriptLanguage.PSL) : language;
            CollaborationScriptContent scriptContent = CollaborationScriptContent.Parsing($"{{language:{language}}}{{{body}}}");
            // DataId is the owning behavior or top machine, Pid the owner of the node holding the
            // script, and Name that node's value. With no node, Pid and Name are both null.
            SolutionModel solver = new SolutionModel() { Language = language, ScriptExpress = body, Id = Guid.NewGuid().ToString(), Key = $"{dataItem.Id}_{scriptContent}", DataId = dataItem.Id, Pid = exp?.OwnerId, Name = exp?.Value };
            return solver;
        }

        /// <summary>
        /// 简单获取参数数据【量纲，单位、值类型、初始值、精度...】数据等后续扩展
        /// </summary>
        /// <param name="body"></param>
        /// <param name="dataItem"></param>
        /// <param name="solver"></param>
        private void GetSolverParameters(string body, DataItem dataItem, SolutionModel solver)
        {
            if (string.IsNullOrEmpty(body))
                return;

            //对SESL进行分析将Constraint修改为Global
            IEnumerable<string> par = Enumerable.Empty<string>();
            // JavaScript is tokenised and its distinct identifiers are used, with the tokens kept
            // on the solver. Other languages go through the generic variable extractor.
            switch (ScriptLanguageMap.Parse(solver.Language))
            {
                case ScriptLanguage.JavaScript:
                    List<ScriptToken> tmpTokens = JsVariableAnalyzer.Instance.Analyze(solver.ScriptExpress).ToList();
                    solver.ScriptTokens = tmpTokens;
                    par = tmpTokens.Where(t => t.Kind == ScriptTokenKind.Identifier).Select(t => t.Name).Distinct().ToList();
                    break;
                default:
                    par = CollaborationParameters.GetVariableParameters(solver.ScriptExpress);
                    break;
            }

            foreach (var parName in par)
            {
                bool find = false;
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> scriptVariables))
                {
                    // A local Pin with the same name under the lookup item wins and goes to
                    // PinParameters.
                    DataItem curPar = scriptVariables.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin"))).FirstOrDefault(p => p.Value == parName);
                    if (curPar != null)
                    {
                        solver.PinParameters.Add(ConvertSolverParameter(curPar));//处理自定义的本地PIN变量
                        find = true;
                        continue;
                    }
                }
                if (find)
                    continue;
                DataItem item = FindDataItemByName(parName, dataItem);//当前节点下找不到，去上级逐步查找
                if (item != null)
                {
                    SolutionParameter sPar = ConvertSolverParameter(item);
                    // Parameters found by lookup are scoped to the solver's Key and keep the
                    // script's spelling of the name.
                    sPar.ActionScope = solver.Key;//确认脚本中的作用域
                    sPar.Name = parName;//针对部分重定义的clss，此处会存在参数名与数据库中实际参数名称不一致的情况
                    solver.Parameters.Add(sPar);
                }
                else if (parName == simtime)
                {
                    // A name equal to simtime that matches no item becomes the sim-time parameter,
                    // scoped "All" with value "0".
                    solver.Parameters.Add(new SolutionParameter() { DataId = DataCenter.Instance.SimTimeID, Name = parName, Type = "Real", Value = "0", ActionScope = "All" });
                }
            }
        }

        /// <summary>
        /// 获取控制类当前节点，添加子类脚本参数的作用域
        /// 【20250305】
        /// A-AA-AA1(char1)-SA(char2)：通过点号表达式解决部分场景，但是应该也需要有相对固定链路
        /// 此处查找属性名称，其中构成要素为：块属性、行为属性【非常定义类型的】、其他
        /// 沿着给定的路线查找，如果不通过，也进行路线缩短的查找
        /// 【如果找到了，则需要检查当前使用的关系使用的是否允许跨单元的关系，再继续执行，目前未处理的问题是跨包关系】
        /// 理想方案：即加载动态仿真模型时，根据当前的包下使用类型的必要属性创建模型，形成连接线的依附属性
        /// </summary>
        /// <param name="parName"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private DataItem FindDataItemByName(string parName, DataItem dataItem)
        {
            // Dotted names are searched across every Class in the project: the first segment is
            // the class name and the last the member name, so "A.b.c" looks for class "A" holding
            // an item named "c".
            if (parName.Contains("."))
            {
                //取出 activityClassB.value1的activityClassB，直接笔画其下级属性，出现点号表达式，是由于活动无法继承IB类型的属性(剔除示例规格，类型匹配不上)
                string[] dispatch = parName.Split('.');
                var outList = _dataItemAccess.GetAllDataItemsByGeneralSchemaId(SingleApp.Instance().CurrentWork.ProjectMode.Key, CustomizationExtend.ToSchemaId("Class"));
                return FindDataItemByClass(outList, dispatch.FirstOrDefault() , dispatch.LastOrDefault());
            }
            if (CurrentService.TryGetAllDataItemsByOwner(dataItem.Id, out var _outList))
            {
                // A property owned by the item, among everything TryGetAllDataItemsByOwner
                // returns, is tried first.
                DataItem item = _outList.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false) && c.Value == parName);
                if (item != null)
                {
                    return item;
                }
            }
            // Classes then try properties inherited through generalization.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false))
            {
                List<DataItem> _rforList = _dataItemAccess.GetInheritedDataItemsByGeneralization(dataItem.Id);
                DataItem itemr = _rforList.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false) && c.Value == parName);
                if (itemr != null)
                {
                    return itemr;
                }
            }
            // Then the search climbs to the owner; an item with no resolvable owner ends the
            // search with null.
            if (CurrentService.TryGetDataItem(dataItem.OwnerId, out var _dataItem))
            {
                return FindDataItemByName(parName, _dataItem);
            }

            return null;
        }

        private void FeatureValueAction(SolutionModel solver, DataItem structuralFeatureItem)
        {
            // Only features that are properties add a parameter, unscoped, to the activity model,
            // with no duplicate check.
            if (ExtendMethodService.TryGetDataProperty(structuralFeatureItem, "structuralFeature", out DataProperty text))
                if (CurrentService.TryGetDataItem(text.Value, out DataItem format))
                    if (format.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                        solver.Parameters.Add(ConvertSolverParameter(format));
        }

        private DataItem FindDataItemByClass(List<DataItem> classList,string className,string paraName)
        {
            // Classes with the name are tried in order; the first one with a direct child of the
            // given name, of any kind, decides.
            var classes = classList.Where(c => c.Value == className);
            foreach (var cls in classes)
            {
                if(!CurrentService.TryGetChildDataItemsByOwner(cls.Id, out List<DataItem> dataItems))
                {
                    continue;
                }
                var findDataItem = dataItems.FirstOrDefault(c => c.Value == paraName);
                if (findDataItem != null) return findDataItem;
            }
            return null;
        }

    }
}
