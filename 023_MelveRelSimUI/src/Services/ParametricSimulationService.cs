/*
 * Runs a one-off parametric simulation for a data item and reports the resulting parameter values
 * through an event. QuickRun builds a simulation instance, and Init clears the shared data center,
 * resets the job manager and registers one parameter execution engine, which the job manager then
 * builds and runs. When the engine completes, the handler walks the classifier's properties,
 * recursing into properties typed by classes or data types, and reads each primitive property's
 * runtime value from the data center. It then disposes the job manager and notification hub and
 * raises the result event. The simulationInstance field carries the instance from QuickRun to Init
 * and the completion handler, so it must be set before Init runs.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Engine.CalculateEngine;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.ScriptSolver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace MelveRel.Sim.UI.Services
{
    public class ParametricSimulationService
    {

        /// <summary>
        /// The dictionary holds a single entry keyed by the simulated element's id, whose list
        /// holds every nested parameter flattened. It is raised from a thread-pool task, so a
        /// handler that touches UI must marshal back itself.
        /// </summary>
        public event Action<Dictionary<string, List<SimulationParameter>>> GetSimulationResult;

        private SimulationInstance simulationInstance;
        public ParametricSimulationService()
        {

        }

        /// <summary>
        /// A null instance ends the call silently, with no run and no event. A failed build shows
        /// an error box, and the event is not raised.
        /// </summary>
        public void QuickRun(DataItem dataItem)
        {
            SimInstanceService service = new SimInstanceService();

            SimulationInstance instance = service.GenerateParametricSimInstance(dataItem);

            if (instance != null)
            {
                simulationInstance = instance;

                this.Init();

                if (JobManager.Build())
                {
                    JobManager.Run();
                }
                else
                {
                    SysMessageBox.Show("编译失败，请检查模型!", "提示", SysMessageBoxButtons.Confirm, SysMessageBoxIcon.Error);
                }
            }

        }

        private void Init()
        {
            // The data center is cleared before the run so that values left by an earlier run
            // cannot be read back by ExportParaInstances.
            DataCenter.Instance.Clear();
            JobManager.Initialize(new SolverFactory());

            // The converter is given the instance before the conversion calls below are made on
            // it.
            SimConvertService.Instance().SetSimInstance(simulationInstance);

            ParameterExecutionEngine calculateExecutionEngine = new ParameterExecutionEngine
            {
                ExecuteContext = SimConvertService.Instance().ConvertToExecuteContext(simulationInstance, simulationInstance.Element.Id, ""),
                Key = simulationInstance.Element.Id,
                ContextData = simulationInstance.SolutionModels,
                Solvers = SimConvertService.Instance().GetSolverAndAddDataList(simulationInstance.SolutionModels, simulationInstance.Context.Id + "_" + simulationInstance.Element.Id, simulationInstance.Element.Id)

            };

            // Removing the handler before adding it means at most one subscription of this handler
            // on the engine.
            calculateExecutionEngine.CalculateCompleted -= CalculateEngine_Completed;
            calculateExecutionEngine.CalculateCompleted += CalculateEngine_Completed;

            JobManager.AddJob(calculateExecutionEngine);
        }

        private void CalculateEngine_Completed()
        {
            // Values are exported before the job manager and notification hub are disposed.
            var sims = this.ExportParaInstances();

            JobManager.Dispose();
            NotificationEventHub.Dispose();

            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from invoking null.
            var handler = GetSimulationResult;
            if (handler != null)
            {
                Task.Run(() => handler(sims));
            }
        }

        private Dictionary<string, List<SimulationParameter>> ExportParaInstances()
        {
            List<SimulationParameter> paras = new List<SimulationParameter>();

            var classifier = this.simulationInstance.Element;

            // For an instance specification, properties are taken from the item its "classifier"
            // property points to. If that lookup fails, the element itself is used.
            if (classifier.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId(SchemaOrigin.System)))
            {
                if (simulationInstance.Element.TryGetDataProperty("classifier", out var property))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(property.Value, out var data))
                    {
                        classifier = data;
                    }
                }
            }

            if (TryGetAllChildren(classifier.Id, out var children))
            {
                foreach (var data in children)
                {
                    int kind = GetPropertyKind(data, out var typeClass);

                    if (kind == 1)// primitive types
                    {
                        // Values are stored under the top element's id plus the property id, so
                        // nested properties are also read with the top element's id. A null result
                        // is skipped.
                        var par = DataCenter.Instance.GetDataByParameterId(simulationInstance.Element.Id, data.Id, "");

                        if (par != null)
                        {
                            paras.Add(this.ConvertTo(par));
                        }

                    }
                    else if (kind == 2)
                    {
                        // Each top-level class-typed property starts with an empty key list, so a
                        // type reached through two different top-level properties is expanded
                        // under each.
                        GetSubParas(typeClass, paras, new List<string>());
                    }

                }

            }

            return new Dictionary<string, List<SimulationParameter>>()
            {
                {simulationInstance.Element.Id, paras }
            };
        }

        private void GetSubParas(DataItem classifier, List<SimulationParameter> lst, List<string> exists)
        {
            if (TryGetAllChildren(classifier.Id, out var children))
            {
                foreach (var data in children)
                {

                    int kind = GetPropertyKind(data, out var typeClass);

                    if (kind == 1)// primitive types
                    {
                        var par = DataCenter.Instance.GetDataByParameterId(simulationInstance.Element.Id, data.Id, "");

                        if (par != null)
                        {
                            lst.Add(this.ConvertTo(par));
                        }
                    }
                    else if (kind == 2)
                    {
                        // For example, class A owning property p of type B gives the key "A_p_B".
                        var typeKey = $"{classifier.Id}_{data.Id}_{typeClass.Id}";

                        if (exists.Contains(typeKey))
                            continue;

                        // Each nested level starts with the keys of the levels above it and this
                        // one, so a type that contains itself, directly or through a cycle, stops
                        // when its key comes round again; the keys also stop repeats among siblings.
                        this.GetSubParas(typeClass, lst, new List<string>(exists) { typeKey });

                        exists.Add(typeKey);
                    }
                }

            }
        }

        private SimulationParameter ConvertTo(ContextParameter par)
        {
            return new SimulationParameter()
            {
                DataId = par.Id,
                Type = par.Type,
                DisplayName = par.Name,
                Name = par.Name,
                Value = par.RuntimeValue?.ToString()
            };
        }

        /// <summary>
        /// Collects items inherited through generalization, then items owned directly. If the
        /// access service is unavailable, only owned items are returned. The result is true when at
        /// least one item was found.
        /// </summary>
        private bool TryGetAllChildren(string ownerId, out List<DataItem> lst)
        {
            lst = new List<DataItem>();

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                lst.AddRange(access.GetInheritedDataItemsByGeneralization(ownerId));
            }


            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out var list))
            {
                lst.AddRange(list);
            }



            return lst.Count > 0;
        }

        private int GetPropertyKind(DataItem data, out DataItem typeClass)
        {
            typeClass = null;

            //0-unknown; 1-primitive types; 2-other classes
            if (data.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.System)))
            {
                if (data.TryGetDataProperty("type", out var groupOwner))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(groupOwner.Value, out var owner))
                    {
                        var mtType = SingleApp.Instance().CurrentWork.GetMetaDataType(owner.Id);

                        // The && binds tighter than ||, so kind 1 means a metadata type strictly
                        // between Unknown and Void in enum order, or Character.
                        if ((int)mtType > (int)MetaDataType.Unknown && (int)mtType < (int)MetaDataType.Void || mtType == MetaDataType.Character)
                        {
                            return 1;
                        }

                        if (owner.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(SchemaOrigin.System)) ||
                            owner.SchemaId.IsGeneralizationFrom("DataType".ToSchemaId(SchemaOrigin.System)))
                        {
                            typeClass = owner;
                            return 2;
                        }
                    }

                }

                // A property whose type is missing, unresolved, or neither primitive nor a class
                // or data type still counts as primitive, so its value is looked up. Children that
                // are not properties return 0 and are ignored by both callers.
                return 1;
            }
            else
                return 0;
        }
    }
}
