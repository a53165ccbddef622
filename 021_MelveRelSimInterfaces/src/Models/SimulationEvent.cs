/*
 * Holds one simulation event as a tree row: its id, Pid, name and its data, schema and instance
 * ids, all as plain properties that raise no notifications.
 */
namespace MelveRel.Sim.Interfaces.Models
{
    public class SimulationEvent : BaseModel<SimulationEvent>
    {
        /// <summary>
        /// Leaves every string null, for callers that set the properties afterward.
        /// </summary>
        public SimulationEvent() { }

        /// <summary>
        /// All six arguments are strings in the order id, pid, name, dataId, schemaId, instanceId,
        /// so a swapped pair still compiles.
        /// </summary>
        public SimulationEvent(string id, string pid, string name, string dataId, string schemaId,  string instanceId)
        {
            Id = id;
            Pid = pid;
            Name = name;
            DataId = dataId;
            SchemaId = schemaId;
   
            InstanceId = instanceId;
            
        }

        public string Id { get; set; }

        public string Pid { get; set; }

        public string Name { get; set; }

        public string DataId { get; set; }

        public string SchemaId { get; set; }

        public string InstanceId { get; set; }
    }
}
