/*
 * Records one validation finding: rule id, element string, severity, abbreviation, English and
 * Chinese messages, and an ignore flag. Having no constructor, it starts with null strings,
 * IsIgnored false, and Severity at SeverityKind's zero value.
 */
namespace MelveRel.AppFrame.Interface
{
    public class ValidationResult
    {
        public string RuleId { get; set; }

        public string Element { get; set; }
        /// <summary>
        /// 错误的严重程度
        /// </summary>
        public SeverityKind Severity { get; set; }
        /// <summary>
        /// 规则缩写
        /// </summary>
        public string Abbreviation { get; set; }

        /// <summary>
        /// 英文错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 中文错误信息
        /// </summary>
        public string ChineseMessage { get; set; }

        public bool IsIgnored { get; set; }
    }
}
