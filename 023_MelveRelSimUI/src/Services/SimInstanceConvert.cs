/*
 * Flattens a simulation instance tree into four result collections for display: a session list,
 * parameter trees, signal events and output transport chains. GenerateOperationAreaData picks the
 * top instance or instances and stores each in simInstance before calling Convert. Convert walks
 * the tree, adds a session per converted instance, and fills the parameter and event dictionaries
 * under keys of the form "top element id_context id_element id". CreateParameterTree builds the
 * parameter lists and ObtainTransportChain builds the chains. The fields are never cleared, so
 * repeated runs on one object accumulate results, and TryGetResult hands out these live
 * collections rather than copies.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Sim.Interfaces.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace MelveRel.Sim.UI.Services
{
    public class SimInstanceConvert
    {
        /// <summary>
        /// Sessions in the order Convert creates them; each child session points at its parent
        /// session through Pid.
        /// </summary>
        List<SimulationSession> sessionList = new List<SimulationSession>();
        /// <summary>
        /// One parameter list per instance that has solution models. For top element "T", context
        /// "C" and element "E" the key is "T_C_E".
        /// </summary>
        Dictionary<string,List<SimulationParameter>> paramDic = new Dictionary<string, List<SimulationParameter>>();
        /// <summary>
        /// Signal events per instance, keyed the same way as paramDic.
        /// </summary>
        Dictionary<string, List<SimulationEvent>> eventDic = new Dictionary<string, List<SimulationEvent>>();
        /// <summary>
        /// Output chains keyed by the bare DataId of an output solution model, or by "Pid@DataId"
        /// when the model has a Pid.
        /// </summary>
        Dictionary<string, List<string>> transportDic = new Dictionary<string, List<string>>();
        /// <summary>
        /// Top instance of the current run. Convert reads its Element for every key and for the
        /// InstanceId of every record, so it must be set before Convert is called.
        /// </summary>
        SimulationInstance simInstance = null;
        public void GenerateOperationAreaData(SimulationInstance instance)
        {
            // A VirtualParent only groups top instances: each sub-instance is converted as a top
            // instance of its own, and the parent itself gets no record.
            if (instance.Type == ExecutionType.VirtualParent)
            {
                foreach(var item in instance.SubInstances)
                {
                    // Set before each Convert so that every key and InstanceId in this sub-tree
                    // uses this sub-instance's element id.
                    simInstance = item;
                    Convert(item,"","",true);
                }
            }else if (instance.Type == ExecutionType.ExecutionTarget)
            {
                // An ExecutionTarget names one of its sub-instances through its "executionTarget"
                // property. Only the sub-instance whose element id matches is converted, and
                // nothing is converted if the property or the match is missing.
                if(ExtendMethodService.TryGetDataProperty(instance.Element,"executionTarget", out DataProperty exeTargetProperty))
                {
                    var subIns = instance.SubInstances.Find(o => o.Element.Id == exeTargetProperty.Value);
                    if (subIns != null)
                    {
                        simInstance = subIns;
                        Convert(subIns, "", "", true);
                    }
                }
                
            }
            else
            {
                // Any other type is its own top instance.
                simInstance = instance;
                Convert(instance, "", "", true);
            }
        }

        /// <summary>
        /// owner becomes the Pid of the session created here, and a non-empty contextId replaces
        /// the instance's own context id on that session. isFirst forces a session even when the
        /// top instance is Virtual.
        /// </summary>
        public void Convert(SimulationInstance instance, string owner = "",string contextId="",bool isFirst= false)
        {


            // Virtual instances below the top get no session. Their children are converted in the
            // else branch with the same owner, so they hang directly under the nearest non-virtual
            // ancestor's session.
            if (instance.Type != ExecutionType.Virtual || isFirst)
            {
                // A VirtualConstraint returns before anything is recorded, including events and
                // chains. CreateParameterTree gathers its solution models into its parent's tree
                // instead.
                if(instance.Type == ExecutionType.VirtualConstraint)
                {
                    return;
                }
                var session = CreateSession(instance, owner, contextId);
                // Added before the children are converted, so a parent session always comes before
                // its children in sessionList.
                sessionList.Add(session);


                if (instance.SolutionModels.Count > 0)
                {
                    paramDic[$"{simInstance.Element.Id}_{instance.Context.Id}_{instance.Element.Id}"] = CreateParameterTree(instance);
                }

                // Children are visited only when some descendant at any depth is a SubInstance,
                // SubTarget or Interaction; otherwise the sub-tree ends at this session.
                if (IsRecursiveConvert(instance))
                {
                    foreach (var sub in instance.SubInstances)
                    {
                        // The direct children of a SubTarget carry the SubTarget's context id on
                        // their sessions, through CreateSession's contextId fallback. Children of
                        // other types keep their own context. In both cases this session becomes
                        // their parent.
                        if (instance.Type == ExecutionType.SubTarget)
                        {
                            Convert(sub, session.Id, instance.Context.Id);
                        }
                        else
                        {
                            Convert(sub, session.Id);
                        }
                    }
                }
            }
            else
            {
                foreach (var sub in instance.SubInstances)
                {
                    // owner passes through unchanged, which skips the virtual level in the session
                    // hierarchy.
                    Convert(sub, owner);
                }
            }

            // Each trigger id that resolves to a data item in the current work becomes a Signal
            // event named after that item, and unresolved ids are skipped. The list is stored
            // under the same composite key as the parameter tree.
            if (instance.Triggers.Count >0)
            {
                if (!eventDic.ContainsKey(instance.Element.Id))
                {
                    eventDic[$"{simInstance.Element.Id}_{instance.Context.Id}_{instance.Element.Id}"] = new List<SimulationEvent>();
                }
                foreach (var trg in instance.Triggers)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,trg,out DataItem item))
                    {
                        eventDic[$"{simInstance.Element.Id}_{instance.Context.Id}_{instance.Element.Id}"].Add(new SimulationEvent()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Pid = "",
                            Name = item.Value,
                            DataId = trg,
                            SchemaId = CustomizationExtend.ToSchemaId("Signal",SchemaOrigin.General),
                            InstanceId = simInstance.Element.Id
                        });
                    }
                }
            }

            // The non-virtual branch has already stored this key. This step therefore serves
            // Virtual instances below the top, which skipped that branch but may still carry
            // solution models.
            if(instance.SolutionModels.Count>0 && !paramDic.ContainsKey($"{simInstance.Element.Id}_{instance.Context.Id}_{instance.Element.Id}"))
            {
                paramDic[$"{simInstance.Element.Id}_{instance.Context.Id}_{instance.Element.Id}"] = CreateParameterTree(instance);
            }

            // Merged per key on every Convert call, including recursive ones, so each key holds the
            // chain of whichever instance's Convert finished last. For a top-level call that is
            // the top instance, since its call completes after its children; keys from other
            // top-level runs are kept.
            foreach (var kv in ObtainTransportChain(instance))
            {
                transportDic[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// Returns true in every case, with no check that a run took place. If nothing was
        /// converted, the collections come back empty.
        /// </summary>
        public bool TryGetResult(out List<SimulationSession> sessions, out Dictionary<string, List<SimulationParameter>> parameters, out Dictionary<string, List<SimulationEvent>> events, out Dictionary<string, List<string>> transport)
        {
            sessions = sessionList;
            parameters = paramDic;
            events = eventDic;
            transport = transportDic;
            return true;
        }

        /// <summary>
        /// 创建会话
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        private SimulationSession CreateSession(SimulationInstance instance, string pid,string contextId="")
        {
            // Example: an InstanceSpecification "car1" whose classifier property lists two ids
            // resolving to "Car" and "Vehicle" is named "car1:Car,Vehicle". Ids that don't resolve
            // are dropped, and if none resolve the bare element value stays.
            var name = instance.Element.Value;
            if (instance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification",SchemaOrigin.General)))
            {
                if(ExtendMethodService.TryGetDataProperty(instance.Element, "classifier", out DataProperty dataProperty))
                {
                    if(dataProperty.Value.IsGuids(out List<string> guids))
                    {
                        string classifierNames = string.Empty;
                        foreach(string item in guids)
                        {
                            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,item,out DataItem dataItem))
                            {
                                classifierNames += $"{dataItem.Value},";
                            }
                        }
                        classifierNames = classifierNames.TrimEnd(',');
                        if (!string.IsNullOrEmpty(classifierNames))
                        {
                            name += $":{classifierNames}";
                        }
                    }
                }
            }
            // Name and Caption both end in the bracketed hash text from GetMemoryAddress, for
            // example "car1:Car[@0001a2b3]", and Caption also adds a fixed status suffix.
            // InstanceId is always the top instance's element id.
            return new SimulationSession()
            {
                Id = Guid.NewGuid().ToString(),
                Pid = pid,
                Name = name+$"[{GetMemoryAddress(instance)}]",
                Caption = name + $"[{GetMemoryAddress(instance)}](就绪)",
                DataId = instance.Element.Id,
                SchemaId = instance.Element.SchemaId,
                InstanceId = simInstance.Element.Id,
                ContextId = string.IsNullOrEmpty(contextId)?instance.Context.Id: contextId
            };
        }

        /// <summary>
        /// Builds a flat list for one instance in which each node links to its parent through Pid.
        /// InterfaceRealize instances are expanded by convertAction, following the Pid hierarchy of
        /// their solution models. Every other type places each solver's parameters under a root
        /// node that stands for the instance or for the part the solver belongs to.
        /// </summary>
        private List<SimulationParameter> CreateParameterTree(SimulationInstance instance)
        {
            List<SimulationParameter> lst = new List<SimulationParameter>();
            // convertAction(ownerId, pid, multi, index) adds the solution models whose Pid equals
            // ownerId under the parameter whose Id is pid. multi and index carry the multiplicity
            // and element index of an enclosing array, so that nested parameters pick their slot
            // out of comma-separated values.
            Action<string, string,int,int> convertAction = null;
            convertAction = (ownerId, pid,multi,index) =>
            {
                var parms = instance.SolutionModels.FindAll(o => o.Pid == ownerId);
                foreach (var parm in parms)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parm.DataId, out DataItem dataItem))
                    {
                        string strType = string.Empty;
                        // Only top-level models (empty pid) take the instance's root name; deeper
                        // models use their own name.
                        string name = string.IsNullOrEmpty(pid) ? GetRootName(instance) : parm.Name;
                        string scriptShow = string.IsNullOrEmpty(parm.ScriptExpress) ? string.Empty : "{" + parm.ScriptExpress + "}";
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty dataProperty))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem typeItem))
                            {
                                strType = " : " + typeItem.Value;
                                // IsExistLoop walks up from pid through the parents already added.
                                // If any of them has this model's type id as its DataId, the type
                                // contains itself and expanding it would recurse without end, so
                                // the model is skipped with a warning.
                                if (IsExistLoop(typeItem.Id, pid, lst))
                                {
                                    Log.Warning($"组织仿真变量区识别到模型结构存在循环：【{parm.Name}:{typeItem.Value}】");
                                    continue;
                                }
                            }
                        }
                        // A repeated DataId is only written to the console; the model is still
                        // added.
                        if(lst.Exists(o => o.DataId == parm.DataId))
                        {
                            Console.WriteLine(parm.Name+"_"+parm.DataId);
                        }
                        // Value is the name followed by the hash text of the instance at top
                        // level, or of the model at deeper levels.
                        var newPar = new SimulationParameter()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Pid = pid,
                            DisplayName = name + strType+ scriptShow,
                            Name = name,
                            Value = name+(string.IsNullOrEmpty(pid) ? GetMemoryAddress(instance): GetMemoryAddress(parm)),
                            DataId = parm.DataId,
                            SchemaId = string.IsNullOrEmpty(pid) ? instance.Element.SchemaId : dataItem.SchemaId,
                            SortIndex= dataItem.SortIndex,
                            InstanceId = simInstance.Element.Id,
                            TypeValue = strType,
                            Type = parm.ExpressType.ToString(),
                            AttachedPart = parm.Pid
                        };
                        // Inside an array element every copy comes from the same model. Using the
                        // new parameter's own hash makes each copy's Value differ.
                        if (multi >1)
                        {
                            newPar.Value = name + GetMemoryAddress(newPar);
                        }
                        lst.Add(newPar);

                        // Array case, for example Multiplicity 3: three element nodes "[1]" to
                        // "[3]" are added under newPar with DataIds "{DataId}_1" to "{DataId}_3".
                        // Each element gets the model's parameters, with values picked by
                        // GetValueByIndex, so a value of "5,6,7" gives 5, 6 and 7 in turn.
                        if (parm.Multiplicity > 1)
                        {
                            for (int i = 0; i < parm.Multiplicity; i++)
                            {
                                var arrPar = new SimulationParameter()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    Pid = newPar.Id,
                                    DisplayName = $"[{i + 1}]",
                                    DataId = $"{parm.DataId}_{i + 1}",
                                    SchemaId = string.IsNullOrEmpty(pid) ? instance.Element.SchemaId : dataItem.SchemaId,
                                    SortIndex = dataItem.SortIndex,
                                    InstanceId = simInstance.Element.Id,
                                    Index = i + 1
                                };
                                // Each element's Value uses the element's own hash, so the three
                                // elements get different texts.
                                arrPar.Value = name + GetMemoryAddress(arrPar);
                                lst.Add(arrPar);

                                foreach (var para in parm.Parameters)
                                {
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, para.DataId, out DataItem paraItem))
                                    {
                                        var subPar = new SimulationParameter()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Pid = arrPar.Id,
                                            DisplayName = para.Name+" : "+GetTypeName(para.Type),
                                            Name = para.Name,
                                            Type = para.Type,
                                            DataId = $"{para.DataId}_{i + 1}",
                                            Value = GetValueByIndex(para.Value,i),
                                            SchemaId = paraItem.SchemaId,
                                            SortIndex = paraItem.SortIndex,
                                            InstanceId = simInstance.Element.Id,
                                            AttachedPart = para.ActionScope,
                                            IsMultiSlots = para.MultipleSlots>1,
                                            Index = i + 1
                                        };
                                        lst.Add(subPar);
                                    }
                                }

                                // Nested models are expanded once per element, with the element as
                                // their parent and the element's index passed down.
                                convertAction(parm.DataId, arrPar.Id,parm.Multiplicity,i);
                            }
                        }
                        else
                        {
                            foreach (var para in parm.Parameters)
                            {
                                // Parameters with ParameterKind 5 are left out here, and again in
                                // the solver loop below.
                                if (para.ParameterKind == 5)
                                {
                                    continue;
                                }
                                // Inside an enclosing array element, the parameter becomes a
                                // single node whose DataId suffix and value come from that
                                // element's index. No slot children are made for it.
                                if (multi > 1)
                                {
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, para.DataId, out DataItem paraItem))
                                    {
                                        var subPar = new SimulationParameter()
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            Pid = newPar.Id,
                                            DisplayName = para.Name + " : " + GetTypeName(para.Type),
                                            Name = para.Name,
                                            Type = para.Type,
                                            DataId = $"{para.DataId}_{index + 1}",
                                            Value = GetValueByIndex(para.Value, index),
                                            SchemaId = paraItem.SchemaId,
                                            SortIndex = paraItem.SortIndex,
                                            InstanceId = simInstance.Element.Id,
                                            AttachedPart = para.ActionScope,
                                            IsMultiSlots = para.MultipleSlots > 1,
                                            Index = index+1
                                        };
                                        lst.Add(subPar);
                                    }
                                    continue;
                                }
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, para.DataId, out DataItem paraItem2))
                                {
                                    // DisplayName appends the multiplicity text in brackets. A
                                    // multi-slot value containing commas is shown bracketed, so
                                    // "1,2" becomes "[1,2]".
                                    var parameter = new SimulationParameter()
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        Pid = newPar.Id,
                                        DisplayName = para.Name + " : " + GetTypeName(para.Type)+(!string.IsNullOrEmpty(para.Multiplicity) ? "["+para.Multiplicity+"]":""),
                                        Name = para.Name,
                                        Type = para.Type,
                                        DataId = para.DataId,
                                        Value = para.MultipleSlots>1 && para.Value != null && para.Value.Contains(",") ? "["+para.Value+"]": para.Value,
                                        SchemaId = paraItem2.SchemaId,
                                        SortIndex = paraItem2.SortIndex,
                                        InstanceId = simInstance.Element.Id,
                                        AttachedPart = para.ActionScope,
                                        IsMultiSlots = para.MultipleSlots > 1,
                                        IsMultiValues = !string.IsNullOrEmpty(para.Multiplicity)
                                    };
                                    lst.Add(parameter);

                                    // When the value has commas, one child is made per item and n
                                    // is not used. Otherwise n empty children are made, where n is
                                    // the larger of MultipleSlots and the number of non-obsolete
                                    // connection lines into this parameter with the same action
                                    // scope. Example: MultipleSlots 2 with three such lines gives
                                    // "[1]", "[2]" and "[3]".
                                    if (parameter.IsMultiSlots || parameter.IsMultiValues)
                                    {
                                        var count = parm.ConnectionLines.FindAll(o => o.TargetParameter.DataId == parameter.DataId&& o.TargetParameter.ActionScope== parameter.AttachedPart&&!o.IsObsolete).Count;
                                        var n = para.MultipleSlots > count ? para.MultipleSlots : count;
                                        if (para.Value != null && para.Value.Contains(","))
                                        {
                                            var strs = para.Value.ToListBySplit(',');
                                            for(int i = 0; i < strs.Length; i++)
                                            {
                                                lst.Add(new SimulationParameter()
                                                {
                                                    Id = Guid.NewGuid().ToString(),
                                                    Pid = parameter.Id,
                                                    DisplayName = $"[{i + 1}]",
                                                    Type = para.Type,
                                                    DataId = $"{para.DataId}_{i+1}",
                                                    Value = strs[i],
                                                    SchemaId = paraItem2.SchemaId,
                                                    SortIndex = paraItem2.SortIndex,
                                                    InstanceId = simInstance.Element.Id,
                                                    AttachedPart = para.ActionScope,
                                                    Index = i + 1
                                                });
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < n; i++)
                                            {
                                                lst.Add(new SimulationParameter()
                                                {
                                                    Id = Guid.NewGuid().ToString(),
                                                    Pid = parameter.Id,
                                                    DisplayName = $"[{i + 1}]",
                                                    Type = para.Type,
                                                    DataId = $"{para.DataId}_{i + 1}",
                                                    Value = string.Empty,
                                                    SchemaId = paraItem2.SchemaId,
                                                    SortIndex = paraItem2.SortIndex,
                                                    InstanceId = simInstance.Element.Id,
                                                    AttachedPart = para.ActionScope,
                                                    Index = i + 1
                                                });
                                            }
                                        }

                                    }
                                }
                            }
                            // The enclosing multiplicity is passed down when there is one,
                            // otherwise this model's own. A model with multiplicity 1 therefore
                            // passes 1, and its children are not treated as array elements.
                            convertAction(parm.DataId, newPar.Id, multi>1? multi: parm.Multiplicity, index);
                        }
                    }
                }
            };
            // InterfaceRealize trees start from the models with an empty Pid, placed at the top
            // with no parent.
            if (instance.Type == ExecutionType.InterfaceRealize)
            {
                convertAction(string.Empty, string.Empty,1,0);
                return lst;
            }

            // Solution models of direct VirtualConstraint sub-instances join the list, because
            // Convert creates no record for those instances.
            var solvers = new List<MelveRel.Engine.SchedulingEngine.Models.SolutionModel>();
            solvers.AddRange(instance.SolutionModels);

            //加入简接求解器
            foreach (var item in instance.SubInstances)
            {
                if (item.Type == ExecutionType.VirtualConstraint && item.SolutionModels.Count > 0)
                {
                    solvers.AddRange(item.SolutionModels);
                }
            }

            foreach (var solver in solvers)
            {

                // A solver with a Pid hangs under the first parameter already in the list whose
                // DataId equals that Pid, so a parent solver must be processed earlier. If no
                // parameter matches, pid is null and the root gets no listed parent.
                var pid = string.IsNullOrEmpty(solver.Pid) ? "" : lst.Find(o => o.DataId == solver.Pid)?.Id;
                // A part's instance is looked up at any depth under the instance (a part of a part, or a
                // part reached through an association end, sits below its direct sub-instances).
                Func<SimulationInstance, SimulationInstance> findIns = null;
                findIns = i => i.SubInstances.Find(o => o.Context.Id == solver.DataId) ?? i.SubInstances.Select(findIns).FirstOrDefault(o => o != null);
                var ins = string.IsNullOrEmpty(solver.Pid) ? instance : findIns(instance);
               
                // When no instance under the instance has the solver's DataId as its context, the
                // solver is shown under the instance itself.
                if (ins == null)
                {
                    ins = instance;
                }

                var parentInstance = ins;
                SimulationParameter root = null;

                // For a Behavior instance every solver shares one root named after the instance
                // element. After the first solver, that root is found again by its DataId.
                if (instance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior", SchemaOrigin.General)))
                {
                    if (lst.Exists(o => o.DataId == instance.Element.Id))
                    {
                        root = lst.Find(o => o.DataId == instance.Element.Id);
                    }
                    else
                    {
                        root = new SimulationParameter()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Pid = pid,
                            DisplayName = instance.Element.Value,
                            Name = instance.Element.Value,
                            Value = instance.Element.Value + GetMemoryAddress(instance),
                            DataId = instance.Element.Id,
                            SchemaId = instance.Element.SchemaId,
                            InstanceId = simInstance.Element.Id
                        };
                    }
                }
                else
                {
                    // Otherwise the root stands for the part instance. An InstanceSpecification
                    // element supplies the caption and schema; any other element falls back to its
                    // context. DataId is the context id in both cases, so solvers of the same part
                    // share one root.
                    var name = parentInstance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.General)) ? parentInstance.Element.GetCaptionOfNode() : parentInstance.Context.GetCaptionOfNode();
                    root = new SimulationParameter()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Pid = pid,
                        DisplayName = name,
                        Name = name,
                        Value = name + GetMemoryAddress(parentInstance),
                        DataId = parentInstance.Context.Id,
                        SchemaId = parentInstance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.General)) ? parentInstance.Element.SchemaId : parentInstance.Context.SchemaId,
                        InstanceId = simInstance.Element.Id
                    };
                }
                // Roots are de-duplicated by DataId. When an existing DataId matches, the existing
                // root is reused, and the parameters below attach to it.
                var existingRoot = lst.Find(o => o.DataId == root.DataId);
                if (existingRoot == null)
                    lst.Add(root);
                else
                    root = existingRoot;
                foreach (var item in solver.Parameters)
                {
                    if (item.ParameterKind == 5)
                    {
                        continue;
                    }

                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem dataItem))
                    {
                        // A parameter that already sits under this root with the same DataId is
                        // not added again. This happens when several solvers share one root.
                        if (lst.Any(c => c.DataId == item.DataId && c.Pid == root.Id))
                        {
                            continue;
                        }
                        // Here the name and type are joined by ":" with no spaces, while
                        // convertAction uses " : ".
                        lst.Add(new SimulationParameter()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Pid = root.Id,
                            DisplayName = item.Name + ":" + GetTypeName(item.Type),
                            Name = item.Name,
                            Type = item.Type,
                            DataId = item.DataId,
                            Value = item.Value,
                            SchemaId = dataItem.SchemaId,
                            SortIndex = dataItem.SortIndex,
                            InstanceId = simInstance.Element.Id,
                            AttachedPart = item.ActionScope
                        });
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// 检查当前节点是否包含循环引用
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="pid"></param>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        private bool IsExistLoop(string dataId,string pid, List<SimulationParameter> dataSource)
        {
            // Follows Pid links upward starting at pid. For a chain A (DataId "T") → B → C,
            // checking "T" from C's id reaches A and returns true. The walk ends with false at a
            // Pid that matches no Id, such as the empty Pid of a root.
            var item = dataSource.Find(o=>o.Id == pid);
            if (item != null)
            {
                if(item.DataId == dataId)
                {
                    return true;
                }
                else
                {
                    return IsExistLoop(dataId, item.Pid, dataSource);
                }
            }
            return false;
        }

        private string GetTypeName(string type)
        {
            // A type string that resolves to a data item is shown as that item's Value; any other
            // string is returned unchanged.
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type, out DataItem item))
            {
                return item.Value;
            }
            return type;
        }

        /// <summary>
        /// Covers the instance and every descendant of any type, VirtualConstraint included. Models
        /// sharing a key append to one list. Each Out parameter adds "ActionScope@DataId", followed
        /// by the source of each connection line whose target DataId matches, regardless of scope.
        /// Example: a model with Pid "P" and DataId "M", one Out parameter with scope "S" and id
        /// "X", and one line from scope "S2" and id "Y" gives "P@M" → ["S@X", "S2@Y"].
        /// </summary>
        private Dictionary<string, List<string>> ObtainTransportChain(SimulationInstance instance)
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

            //转换节点
            Action<SimulationInstance> setTransAction = null;
            setTransAction = (ins) =>
            {
                foreach(var ms in ins.SolutionModels)
                {
                    if (ms.ExpressType != Engine.SchedulingEngine.Models.ScriptExpressType.Output)
                    {
                        continue;
                    }
                    var key = string.IsNullOrEmpty(ms.Pid) ?ms.DataId :ms.Pid + "@" + ms.DataId;
                    if (!dic.ContainsKey(key))
                    {
                        dic[key] = new List<string>();
                    }
                    foreach(var par in ms.Parameters)
                    {
                        if(par.Direction != Engine.SchedulingEngine.Models.DirectionEnum.Out)
                        {
                            continue;
                        }
                        dic[key].Add(par.ActionScope+"@"+par.DataId);
                        //这里需要查找input节点的信息
                        var nodes = ms.ConnectionLines.FindAll(o => o.TargetParameter.DataId == par.DataId);
                        if (nodes.Count > 0)
                        {
                            foreach(var node in nodes)
                            {
                                dic[key].Add(node.SourceParameter.ActionScope+"@"+ node.SourceParameter.DataId);
                            }
                        }
                    }
                }
                foreach (var sub in ins.SubInstances)
                {
                    setTransAction(sub);
                }
            };
            setTransAction(instance);
            return dic;
        }

        private string GetValueByIndex(string value,int index)
        {
            // Returns the index-th comma-separated item: "a,b" gives "b" at index 1 and "" at
            // index 2. A value with no comma gives "" even at index 0, so a single value is never
            // copied into array elements.
            if(value != null && value.Contains(","))
            {
                string[] vals = value.ToListBySplit(',');
                if (vals.Length - 1 >= index)
                {
                    return vals[index];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取实例哈希码的16进制表示（作为内存地址显示）
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private string GetMemoryAddress(object instance)
        {
            // Example: a hash of 255 gives "@000000ff", and a negative hash such as -1 gives
            // "@ffffffff". The text depends only on GetHashCode, so two objects can show the same
            // text.
            int val = instance.GetHashCode();
            return "@" + val.ToString("x8"); // 转换为 16 进制，并填充到 8 位
        }

        private string GetRootName(SimulationInstance instance)
        {
            // Uses the same naming as CreateSession but without the hash suffix; it names the
            // top-level parameters of an InterfaceRealize tree.
            var name = instance.Element.Value;
            if (instance.Element.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.General)))
            {
                if (ExtendMethodService.TryGetDataProperty(instance.Element, "classifier", out DataProperty dataProperty))
                {
                    if (dataProperty.Value.IsGuids(out List<string> guids))
                    {
                        string classifierNames = string.Empty;
                        foreach (string item in guids)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem dataItem))
                            {
                                classifierNames += $"{dataItem.Value},";
                            }
                        }
                        classifierNames = classifierNames.TrimEnd(',');
                        if (!string.IsNullOrEmpty(classifierNames))
                        {
                            name += $":{classifierNames}";
                        }
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// 判断是否检索子级
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private bool IsRecursiveConvert(SimulationInstance instance)
        {
            // Depth-first search that returns true at the first descendant of type SubInstance,
            // SubTarget or Interaction, whether it is a direct child or sits below descendants of
            // other types. An instance with no sub-instances returns false.
            foreach (var sub in instance.SubInstances)
            {
                if (sub.Type == ExecutionType.SubInstance || sub.Type == ExecutionType.SubTarget || sub.Type == ExecutionType.Interaction)
                {
                    return true;
                }
                if (IsRecursiveConvert(sub))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
