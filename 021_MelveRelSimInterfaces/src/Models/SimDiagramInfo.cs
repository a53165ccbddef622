/*
 * Ties an instance key to an origin id and a current diagram id; the private setters fix all three
 * at construction.
 */
namespace MelveRel.Sim.Interfaces.Models
{
    public class SimDiagramInfo
    {
        public string InstanceKey { get; private set; }

        public string OriginId { get; private set; }

        public string DiagramId { get; private set; }

        public SimDiagramInfo(string key, string origin, string currentId) 
        {
            InstanceKey = key;
            OriginId = origin;
            DiagramId = currentId;
        }
    }
}
