/*
 * Describes one validation rule, which MessagePack serializes as an array whose positions are the
 * Key numbers 0 to 7. Each new rule gets a fresh GUID string as its Id, and the other fields stay
 * null or default.
 */
using MessagePack;
using System;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// The Key numbers fix the field positions in the serialized array, so renumbering or reusing
    /// one makes earlier data load into the wrong fields.
    /// </summary>
    [MessagePackObject]
    [JsonSerializable(typeof(ValidationRule))]
    public class ValidationRule
    {
        public ValidationRule()
        {
            // Guid.ToString() uses the default format: 32 hex digits in five hyphen-separated
            // groups, 36 characters in all.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 规则标识
        /// </summary>
        [Key(0)]
        public string Id { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>
        [Key(1)]
        public string Name { get; set; }
        /// <summary>
        /// 规则缩写
        /// </summary>
        [Key(2)]
        public string Abbreviation { get; set; }
        /// <summary>
        /// 英文错误信息
        /// </summary>
        [Key(3)]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 中文错误信息
        /// </summary>
        [Key(4)]
        public string ChineseErrorMessage { get; set; }
        /// <summary>
        /// 错误的严重程度
        /// </summary>
        [Key(5)]
        public SeverityKind Severity { get; set; }
        /// <summary>
        /// 适用的模型元素
        /// </summary>
        [Key(6)]
        public string[] ConstraintElements { get; set; }
        /// <summary>
        /// 规则实际的实现代码
        /// </summary>
        [Key(7)]
        public string Implementation { get; set; }
    }
}
