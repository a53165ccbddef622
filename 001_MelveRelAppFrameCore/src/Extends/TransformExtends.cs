using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Core.Extends
{
    /// <summary>
    /// Detached snapshots of relations, e.g. the old and new states recorded for undo (data items:
    /// ProjectExtends.Transform). A snapshot keeps the Id and every field and is built without
    /// raising change events, since it is not part of the model.
    /// </summary>
    internal static class TransformExtends
    {
        internal static DataRelation Transform(this DataRelation relation)
        {
            return Silently(() => new DataRelation()
            {
                Id = relation.Id,
                OwnerId = relation.OwnerId,
                SchemaId = relation.SchemaId,
                Version = relation.Version,
                Value = relation.Value,
                SortIndex = relation.SortIndex,
                State = relation.State,
                SourceId = relation.SourceId,
                TargetId = relation.TargetId,
                RelationType = relation.RelationType
            });
        }

        /// <summary>
        /// Pauses the event service while building, and resumes it only if it was running.
        /// </summary>
        private static T Silently<T>(Func<T> build)
        {
            IEventService events = EventService.Single();
            bool wasTriggering = events.IsTrigger;
            events.TriggerPause();
            try
            {
                return build();
            }
            finally
            {
                if (wasTriggering)
                {
                    events.TriggerContinue();
                }
            }
        }
    }
}
