using System;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Event builder - to provide required parameters to create TriggerEvents to send to IOProcessors.
    /// </summary>
    public class EventBuilder
    {
        public EventBuilder(String name, int type)
        {
            // Only name and type are set here; SendId, Port, Origin, OriginType, InvokeId and Data
            // stay null until the fluent setters assign them.
            this.Name = name;
            this.Type = type;
        }

        /// <summary>
        /// Event name
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Event type
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// SendId
        /// </summary>
        public String SendId { get; set; }

        /// <summary>
        /// Port number
        /// </summary>
        public String Port { get; set; }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="name">event name</param>
        /// <param name="type">event type</param>
        /// <param name="sendId">SendId</param>
        /// <param name="port">Port number</param>
        public EventBuilder(String name, int type, String sendId, String port)
        {
            this.Name = name;
            this.Type = type;
            this.SendId = sendId;
            this.Port = port;
        }

        /// <summary>
        /// Set event id
        /// </summary>
        /// <param name="sendId">Id</param>
        /// <returns></returns>
        public EventBuilder GetEventBuilderBySendId(String sendId)
        {
            // Each GetEventBuilderBy... setter changes this builder and returns the same instance,
            // so calls can be chained before Build.
            this.SendId = sendId;
            return this;
        }

        /// <summary>
        /// Event sourse
        /// </summary>
        public String Origin { get; set; }

        /// <summary>
        /// Set event sourse
        /// </summary>
        /// <param name="origin">event sourse</param>
        /// <returns></returns>
        public EventBuilder GetEventBuilderByOrigin(String origin)
        {
            this.Origin = origin;
            return this;
        }

        /// <summary>
        /// Event sourse type, e.g. #_invoke
        /// </summary>
        public String OriginType { get; set; }

        /// <summary>
        /// Set event sourse type
        /// </summary>
        /// <param name="originType">event sourse type</param>
        /// <returns></returns>
        public EventBuilder GetEventBuilderByOriginType(String originType)
        {
            this.OriginType = originType;
            return this;
        }

        /// <summary>
        /// Invocation id
        /// </summary>
        public String InvokeId { get; set; }

        /// <summary>
        /// Set invocation id
        /// </summary>
        /// <param name="invokeId">invocation id</param>
        /// <returns></returns>
        public EventBuilder GetEventBuilderByInvokeId(String invokeId)
        {
            this.InvokeId = invokeId;
            return this;
        }

        /// <summary>
        /// Event data
        /// </summary>
        public Object Data { get; set; }

        /// <summary>
        /// Set event data
        /// </summary>
        /// <param name="data">event data</param>
        /// <returns></returns>
        public EventBuilder GetEventBuilderByData(Object data)
        {
            this.Data = data;
            return this;
        }

        /// <summary>
        /// Create Event - TriggerEvent object
        /// </summary>
        /// <returns></returns>
        public TriggerEvent Build() {
            // Each call creates a new TriggerEvent from the current field values, so one builder
            // can produce several events that differ only in what was set between calls.
            return new TriggerEvent(Name, Type, Port, SendId, Origin, OriginType, InvokeId, Data);
        }
    }
}
