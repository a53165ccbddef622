/*
 * Declares string constants for the default event-processor URI, the "#_" alias targets and named
 * processor kinds.
 */
using System;

namespace MelveRel.Engine.Scxml2
{
    public class SCXMLIOProcessorConst
    {
        /// <summary>
        /// Constants related to pre-defined IO Processors
        /// </summary>
        public const String DEFAULT_EVENT_PROCESSOR = "http://www.w3.org/TR/scxml/#SCXMLEventProcessor";
        /// <summary>
        /// The reserved alias targets below are all built from this prefix.
        /// </summary>
        public const String EVENT_PROCESSOR_ALIAS_PREFIX = "#_";
        // Reserved targets
        public const String SCXML_EVENT_PROCESSOR = "scxml";
        /// <summary>
        /// Concatenates at compile time to "#_scxml_"; the next two lines likewise give
        /// "#_internal" and "#_parent".
        /// </summary>
        public const String SCXML_SESSION_EVENT_PROCESSOR_PREFIX = EVENT_PROCESSOR_ALIAS_PREFIX + SCXML_EVENT_PROCESSOR + "_";
        public const String INTERNAL_EVENT_PROCESSOR = EVENT_PROCESSOR_ALIAS_PREFIX + "internal";
        public const String PARENT_EVENT_PROCESSOR = EVENT_PROCESSOR_ALIAS_PREFIX + "parent";
        public const String INTERACTION_EVENT_PROCESSOR = "Interaction";
        public const String ACTIVITY_EVENT_PROCESSOR = "Activity";
        public const String STATEMACHINE_EVENT_PROCESSOR = "Statemachine";
        /// <summary>
        /// Same text that the external Fire and Invoke IO processors return from GetLocation.
        /// </summary>
        public const String INVOKE_EVENT_PROCESSOR = "Invoke";
        public const String TRANSITION_EVENT_PROCESSOR = "Transition";
        public const String SENDSIGNAL_EVENT_PROCESSOR = "SendSignal";
        public const String CHANGE_EVENT_PROCESSOR = "Changing";
        public const String EXITPOINT_EVENT_PROCESSOR = "ExitPoint";
        public const String SUB_STATEMACHINE_EVENT_PROCESSOR = "SubStatemachine";

        /// <summary>
        /// Duration constraint processor
        /// </summary>
        public const String DURATIONCONSTRAINT = "DurationConstraint";

        /// <summary>
        /// The private constructor stops instances from being created, since the class holds only
        /// constants.
        /// </summary>
        private SCXMLIOProcessorConst()
        {

        }
    }

}
