/*
 * Holds three static name tables, for classes, properties and data types, each mapping a plain
 * name to an 'Actual' name. The constructor does nothing, so callers use the static fields
 * directly.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.CommonClass
{
    public class ReadonlyDictionary
    {

        public ReadonlyDictionary()
        {

        }
        /// <summary>
        /// Each value except the last is the key with 'Actual' prefixed, while ResourcePerformer
        /// maps to 'ActualResource'. The default comparer is case-sensitive, so looking up 'risk'
        /// finds nothing.
        /// </summary>
        public static Dictionary<string, string> ClassMapping = new Dictionary<string, string>
        {

            { "Risk",  "ActualRisk"},
            { "StrategicPhase","ActualStrategicPhase"},
            { "Service","ActualService" },

            { "Post","ActualPost"},
            { "Person" ,"ActualPerson"},
            { "Project","ActualProject" },
            { "Responsibility" ,"ActualResponsibility"},
            { "Organization", "ActualOrganization" },
            { "ResourcePerformer", "ActualResource" }
        };

        public static Dictionary<string, string> PropertyMapping = new Dictionary<string, string>
        {
            { "ResourceRole","ActualResourceRole"},
            { "Measurement","ActualMeasurement"}
        };
        public static Dictionary<string, string> DataTypeMapping = new Dictionary<string, string>
        {
            { "MeasurementSet","ActualMeasurementSet"},
            { "Environment","ActualEnvironment"},
            { "Location", "ActualLocation" },
            { "Condition" ,"ActualCondition"}
        };

    }

}
