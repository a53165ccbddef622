/*
 * Holds one breakpoint as a reactive tree row. Its identifiers, caption, name and condition are
 * plain properties, while Enabled and Suspend notify bound views when they change.
 */
using ReactiveUI;
using System.Collections.ObjectModel;

namespace MelveRel.Sim.Interfaces.Models
{
    public class BreakpointModel : BaseModel<BreakpointModel>
    {
        public BreakpointModel()
        {
            // Each breakpoint gets its own list of these three fixed drop-down choices. Suspend is
            // not set here, so it starts null.
            ComboBoxItems = new ObservableCollection<string>()
            {
                "在入口处",
                "在出口处",
                "全部"
            };
        }

        public string ID { get; set; }

        public string DiagramId { get; set; }

        public string Caption { get; set; }

        public string FullName { get; set; }

        public string Condition { get; set; }

        public string SchemaId { get; set; }

        public bool Enabled 
        { 
            get => _enabled; 
            set => this.RaiseAndSetIfChanged(ref _enabled, value);
        }
        /// <summary>
        /// The field defaults to false, so a new breakpoint starts disabled until Enabled is set.
        /// </summary>
        bool _enabled;

        public string Suspend
        {
            get => _suspend;
            set => this.RaiseAndSetIfChanged(ref _suspend, value);
        }
        string _suspend;
    }
}
