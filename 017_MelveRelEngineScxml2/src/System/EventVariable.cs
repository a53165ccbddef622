/*
 * Holds the fields of an SCXML _event as read-only values set once by the constructor, and renders
 * them for logs. ToString always prints name and type, then adds sendid, origin, origintype and
 * invokeid only when they are non-empty, and never prints Data.
 */
using System.Text;

namespace MelveRel.Engine.Scxml2.SystemVariables
{
    [Serializable]
    public class EventVariable
    {
        /// <summary>
        /// String values meant for Type; the constructor does not check the type argument against
        /// them.
        /// </summary>
        public const string TYPE_PLATFORM = "platform";
        public const string TYPE_INTERNAL = "internal";
        public const string TYPE_EXTERNAL = "external";

        /// <summary>
        /// Arguments map to properties in order; orgin and orgintype fill Origin and OriginType.
        /// </summary>
        public EventVariable(string name, string type, string sendid, string orgin, string orgintype, string invokeid, object data)
        {
            this.Name = name;
            this.Type = type;
            this.SendId = sendid;
            this.Origin = orgin;
            this.OriginType = orgintype;
            this.InvokeId = invokeid;
            this.Data = data;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public string SendId { get; private set; }
        public string Origin { get; private set; }
        public string OriginType { get; private set; }
        public string InvokeId { get; private set; }
        public object Data { get; private set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("_event(");
            sb.Append($"name:{Name}");
            sb.Append($",type:{Type}");
            // Example: name "done", type "internal", sendid "s1" and the rest empty gives
            // _event(name:done,type:internal,sendid:s1).
            if (!string.IsNullOrEmpty(SendId))
            {
                sb.Append($",sendid:{SendId}");
            }
            if (!string.IsNullOrEmpty(Origin))
            {
                sb.Append($",origin:{Origin}");
            }
            if (!string.IsNullOrEmpty(OriginType))
            {
                sb.Append($",origintype:{OriginType}");
            }
            if (!string.IsNullOrEmpty(InvokeId))
            {
                sb.Append($",invokeid:{InvokeId}");
            }
            sb.Append(")");
            return sb.ToString();
        }

    }
}
