/*
 * Splits JavaScript text into classified tokens with one regular expression. Whitespace and
 * comments are dropped, and each remaining match becomes a keyword, member, literal, identifier or
 * punctuator token. Instance is a shared analyzer, and the class keeps no state between calls.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelreVan.ScriptExcute.CodeAnalysis
{
    public enum ScriptTokenKind
    {
        Identifier,
        /// <summary>点号后的成员名</summary>
        Member,
        Keyword,
        Literal,
        Punctuator
    }

    /// <summary>
    /// JavaScript 脚本中的一个词
    /// </summary>
    public class ScriptToken
    {
        public ScriptTokenKind Kind { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 把 JavaScript 脚本切分成词。注释被跳过；点号后的成员名不算作标识符，
    /// 因此 "Math.sqrt(x)" 中只有 Math 和 x 是标识符。
    /// </summary>
    public class JsVariableAnalyzer
    {
        public static JsVariableAnalyzer Instance { get; } = new JsVariableAnalyzer();

        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do",
            "else", "export", "extends", "finally", "for", "function", "if", "import", "in", "instanceof",
            "let", "new", "return", "super", "switch", "this", "throw", "try", "typeof", "var", "void",
            "while", "with", "yield", "await", "of"
        };

        private static readonly HashSet<string> LiteralWords = new HashSet<string> { "true", "false", "null", "undefined", "NaN", "Infinity" };

        /// <summary>
        /// The alternatives are tried left to right at each position, so comments win over a "/"
        /// punctuator and strings are consumed whole. Any single character no other group matches
        /// becomes a punctuator, and Singleline lets block comments span lines.
        /// </summary>
        private static readonly Regex TokenRegex = new Regex(
            @"(?<space>\s+|//[^\n]*|/\*.*?\*/)|(?<str>""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*'|`(?:\\.|[^`\\])*`)|(?<num>\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|\.\d+)|(?<id>[A-Za-z_$][\w$]*)|(?<punc>.)",
            RegexOptions.Singleline | RegexOptions.Compiled);

        public IEnumerable<ScriptToken> Analyze(string script)
        {
            var tokens = new List<ScriptToken>();
            string previous = null;
            // A null script yields an empty token list.
            foreach (Match m in TokenRegex.Matches(script ?? string.Empty))
            {
                if (m.Groups["space"].Success)
                    continue;
                ScriptTokenKind kind;
                if (m.Groups["id"].Success)
                {
                    // Keywords are tested before the member check, and the member check before
                    // literal words, so in "a.true" the "true" is a member while in "a.new" the
                    // "new" stays a keyword.
                    if (Keywords.Contains(m.Value)) kind = ScriptTokenKind.Keyword;
                    else if (previous == ".") kind = ScriptTokenKind.Member;
                    else if (LiteralWords.Contains(m.Value)) kind = ScriptTokenKind.Literal;
                    else kind = ScriptTokenKind.Identifier;
                }
                else if (m.Groups["str"].Success || m.Groups["num"].Success)
                    kind = ScriptTokenKind.Literal;
                else
                    kind = ScriptTokenKind.Punctuator;
                tokens.Add(new ScriptToken { Kind = kind, Name = m.Value });
                previous = m.Value;
            }
            return tokens;
        }
    }
}
