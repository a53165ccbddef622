/*
 * Groups validation rules under an id and a name for integer-keyed MessagePack serialization; the
 * constructor sets a fresh GUID string as the Id and creates an empty rule list.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    [MessagePackObject]
    [JsonSerializable(typeof(ValidationSuite))]
    public class ValidationSuite
    {
        public ValidationSuite()
        {
            Id = Guid.NewGuid().ToString();
            ValidationRules = new List<ValidationRule>();
        }

        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string Name { get; set; }

        [Key(2)]
        public List<ValidationRule> ValidationRules { get; set; }
    }
}
