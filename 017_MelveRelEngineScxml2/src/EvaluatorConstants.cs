/*
 * Holds the data-model name for which SCInstance.CloneDataModel copies nothing.
 */
using System;

namespace MelveRel.Engine.Scxml2
{
    public class EvaluatorConstants
    {
        public const String NULL_DATA_MODEL = "null";

        private EvaluatorConstants()
        {

        }
    }
}
