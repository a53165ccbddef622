/*
 * Holds one simulation parameter as a tree row. Its identity, display, schema and slot flags are
 * plain properties, while Value notifies bound views. SimParameterCompare orders rows by SchemaId,
 * SortIndex and DisplayName.
 */
using MelveRel.AppFrame.Interface;
using System;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace MelveRel.Sim.Interfaces.Models
{
    public class SimulationParameter : BaseModel<SimulationParameter>
    {
        public SimulationParameter() 
        {
            // Every parameter row offers "true" and "false" as its drop-down choices, whatever its
            // Type holds.
            ComboBoxItems = new ObservableCollection<string>() { "true", "false" };
        }

        public string Id { get; set; }

        public string Pid { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsValidate { get; set; }

        public string Type { get; set; }

        public string SchemaId { get; set; }

        /// <summary>
        /// Defaults to 0 and is passed, with SchemaId and DisplayName, to the comparison in
        /// SimParameterCompare.
        /// </summary>
        public int SortIndex { get; set; }

        public string DataId { get; set; }

        public string InstanceId { get; set; }

        public bool IsMultiSlots { get; set; }

        public bool IsMultiValues { get; set; }

        public string TypeValue { get; set; }

        public string AttachedPart { get; set; }

        public int Index { get; set; }
        /// <summary>
        /// Value is the only property declared here that raises change notifications. Changes to
        /// the others after binding do not reach the view.
        /// </summary>
        public string Value 
        { 
            get => _value;
            set
            {
                this.RaiseAndSetIfChanged(ref _value, value);
            }
        }
        string _value;
    }
}
