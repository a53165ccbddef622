/*
 * Holds one simulation session as a tree row and is the object that
 * ISessionOperate.SelectNodeChanged hands to listeners. Of the properties declared here, only
 * Caption notifies bound views when it changes.
 */
using ReactiveUI;

namespace MelveRel.Sim.Interfaces.Models
{
    public class SimulationSession : BaseModel<SimulationSession>
    {
        /// <summary>
        /// Leaves every string null; a Caption assigned later still raises its notification.
        /// </summary>
        public SimulationSession() { }

        /// <summary>
        /// Name and caption are separate values. Name is a plain property, so a change that a bound
        /// view must show has to go through Caption.
        /// </summary>
        public SimulationSession(string id, string pid, string name, string caption,  string dataId, string schemaId, string contextId, string instanceId) 
        {
            Id = id;
            Pid = pid;
            Name = name;
            Caption = caption;
            DataId = dataId;
            SchemaId = schemaId;
            ContextId = contextId;
            
            InstanceId = instanceId;
            
        }
        public string Id { get; set; }

        public string Pid { get; set; }

        public string Name { get; set; }

        public string Caption
        {
            get => _caption;
            set => this.RaiseAndSetIfChanged(ref _caption, value);
        }
        string _caption;

        public string DataId { get; set; }

        public string SchemaId { get; set; }

        public string ContextId { get; set; }

        public string InstanceId { get; set; }
    }
}
