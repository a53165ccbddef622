/*
 * Represents an event handed to the executor, with a trimmed name, an integer kind code, a port,
 * optional send, origin and invoke details, and a data payload. Value equality compares kind,
 * name, the four optional strings and data but not Port, and the hash code comes from the same
 * text that ToString builds, which also leaves Port out.
 */
using System.Text;
namespace MelveRel.Engine.Scxml2
{
	/// <summary>
	/// Internal representation of an SCXML event. External events that are
	/// processed by the SCXMLProcessor have to be wrapped by an SCXMLEvent
	/// instance.
	/// </summary>
	[Serializable]
	public class TriggerEvent
	{

		/// <summary>
		/// Integer kind codes stored in Type; the constructor accepts any int and does not check it
		/// against them.
		/// </summary>
		public const int CALL_EVENT = 1;

		public const int CHANGE_EVENT = 2;

		public const int SIGNAL_EVENT = 3;

		public const int TIME_EVENT = 4;

		public const int ERROR_EVENT = 5;

		public const int CANCEL_EVENT = 6;

		public const string ERROR_EXECUTION = "error.execution";

		public const string ERROR_COMMUNICATION = "error.communication";

		public const string ERROR_PLATFORM = "error.platform";

		public TriggerEvent(string name, int type, string port, string sendId, string origin, string originType, string invokeId, object data)
		{
			// Surrounding whitespace is removed and a null name becomes empty, so Name is never
			// null, which Equals relies on when it calls Name.Equals.
			this.Name = name != null ? name.Trim() : "";//去除空格
			this.Type = type;
			this.Port = port;
			this.SendId = sendId;
			this.Origin = origin;
			this.OriginType = originType;
			this.InvokeId = invokeId;
			this.Data = data;
		}

		/// <summary>
		/// Leaves send id, origin, origin type, invoke id and data null.
		/// </summary>
		public TriggerEvent(string name, int type, string port) : this(name, type, port, null, null, null, null, null)
		{
		}
		public string Name { get; private set; }
		public int Type { get; private set; }
		public string Port { get; private set; }
		public string SendId { get; private set; }
		public string Origin { get; private set; }
		public string OriginType { get; private set; }
		public string InvokeId { get; private set; }
		public object Data { get; private set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("TriggerEvent{name=").Append(this.Name).Append(", ")
					.Append("type=").Append(this.Type);
			if (!string.IsNullOrEmpty(this.SendId))
			{
				sb.Append(", sendid=").Append(this.SendId);
			}
			if (!string.IsNullOrEmpty(this.Origin))
			{
				sb.Append(", origin=").Append(this.Origin);
			}
			if (!string.IsNullOrEmpty(this.OriginType))
			{
				sb.Append(", origintype=").Append(this.OriginType);
			}
			if (!string.IsNullOrEmpty(this.InvokeId))
			{
				sb.Append(", invokeid=").Append(this.InvokeId);
			}

			// Data is printed through its own ToString, so that text also feeds the hash code.
			if (this.Data != null)
			{
				sb.Append(", data=").Append(this.Data.ToString());
			}
			sb.Append("}");
			return sb.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is TriggerEvent)
			{
				TriggerEvent evt = obj as TriggerEvent;
				if (Type == evt.Type
					&& Name.Equals(evt.Name)
					&& string.Equals(SendId, evt.SendId)
					&& string.Equals(Origin, evt.Origin)
					&& string.Equals(OriginType, evt.OriginType)
					&& string.Equals(InvokeId, evt.InvokeId)
					&& TriggerEvent.ThisEquals(Data, evt.Data))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Two nulls are equal; a null first value never equals a non-null one; otherwise the first
		/// value's Equals decides.
		/// </summary>
		private static bool ThisEquals(object a, object b)
		{
			return ((a == null) && (b == null))
					|| (a != null && a.Equals(b));
		}
	}
}
