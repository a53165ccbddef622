/*
 * Holds validation suites for integer-keyed MessagePack serialization; the list starts empty.
 */
using MessagePack;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    [MessagePackObject]
    [JsonSerializable(typeof(ValidationMode))]
    public class ValidationMode
    {
        public ValidationMode()
        {
            ValidationSuites = new List<ValidationSuite>();
        }

        /// <summary>
        /// Key 0 is the list's array position in MessagePack output, so changing it breaks reading
        /// of earlier data.
        /// </summary>
        [Key(0)]
        public List<ValidationSuite> ValidationSuites { get; set; }
    }
}
