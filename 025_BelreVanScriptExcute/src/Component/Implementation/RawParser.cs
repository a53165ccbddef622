/*
 * Turns script text into a flat list of components in one left-to-right pass. At each position the
 * first branch whose test matches the current character reads as far as its kind allows, adds one
 * component and moves the index past it. The order of the branches matters: comments are tried
 * before the '/' operator, strings before '@' or '$' names, and numbers before the '.' operator.
 * Bracket nesting is tracked on a stack while scanning, and any failure returns null with a
 * message instead of a partial list. For example "a<=b // c" gives a, <=, b, a space and the
 * comment.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelreVan.ScriptExcute.Component.Implementation
{
    /// <summary>
    /// Splits script text into its components. Nothing is dropped: the texts of the components,
    /// joined, give back the source, whitespace and comments included (as Space components).
    /// A name may hold dots and a leading '@' ("@a.b.speed" is one Variable).
    /// </summary>
    public static class RawParser
    {
        /// <summary>
        /// Names in this set are tagged DeclareType; the lookup is case-sensitive, so "Int" stays a
        /// Variable.
        /// </summary>
        private static readonly HashSet<string> DeclareTypes = new HashSet<string>
        {
            "int", "real", "double", "float", "decimal", "long", "short", "byte", "uint", "ulong",
            "bool", "string", "char", "object", "var", "void", "dynamic"
        };

        /// <summary>
        /// Checked after DeclareTypes, so a word found in both sets would come out as a
        /// DeclareType.
        /// </summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "if", "else", "for", "foreach", "in", "while", "do", "switch", "case", "default", "break",
            "continue", "return", "new", "goto", "throw", "try", "catch", "finally", "is", "as",
            "typeof", "const", "static", "public", "private", "protected", "internal", "using"
        };

        /// <summary>
        /// These words become Constant components, the same kind as numbers and quoted strings.
        /// </summary>
        private static readonly HashSet<string> Literals = new HashSet<string> { "true", "false", "null" };

        // Longest operators first, so that "<=" is not read as "<" and "=".
        private static readonly string[] Operators =
        {
            "<<=", ">>=", "??=",
            "++", "--", "==", "!=", "<=", ">=", "&&", "||", "+=", "-=", "*=", "/=", "%=", "&=", "|=", "^=",
            "<<", ">>", "=>", "??",
            "+", "-", "*", "/", "%", "=", "<", ">", "!", "~", "&", "|", "^", "?", ":", "."
        };

        /// <summary>
        /// Splits <paramref name="text"/>; on a syntax error (unclosed string or comment,
        /// unbalanced bracket, unknown character) returns null and says why in
        /// <paramref name="errString"/>.
        /// </summary>
        public static List<IComponent> Parse(string text, out string errString)
        {
            errString = null;
            var list = new List<IComponent>();
            // Null input is not an error: it gives an empty list with errString left null.
            if (text == null)
                return list;
            // Holds the opening bracket characters not yet closed; a closer must match the top
            // one, and anything left at the end is an error.
            var brackets = new Stack<char>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                    // A run of whitespace of any length becomes one Space component.
                    list.Add(new Component(ComponentType.Space, text.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    // The line comment stops before the '\n', so the newline itself is read next
                    // as whitespace.
                    list.Add(new Component(ComponentType.Space, text.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        errString = "注释未结束: " + text.Substring(start);
                        return null;
                    }
                    i = end + 2;
                    list.Add(new Component(ComponentType.Space, text.Substring(start, i - start)));
                }
                else if (c == '"' || c == '\'' || ((c == '@' || c == '$') && i + 1 < text.Length && text[i + 1] == '"'))
                {
                    // An '@' prefix marks a verbatim string, where backslashes are plain and a
                    // doubled quote stands for one quote; a '$' prefix is read like a normal
                    // string.
                    bool verbatim = c == '@';
                    if (c == '@' || c == '$') i++;
                    // The same character that opened the literal, " or ', is the one that closes
                    // it.
                    char quote = text[i++];
                    bool closed = false;
                    while (i < text.Length)
                    {
                        char d = text[i++];
                        // Outside verbatim strings a backslash skips the next character, so \"
                        // does not end the string; a backslash as the last character leaves i past
                        // the end and the string unclosed.
                        if (d == '\\' && !verbatim) { i++; continue; }
                        if (d == quote)
                        {
                            // In a verbatim string a doubled quote does not close it, so @"a""b"
                            // is one literal.
                            if (verbatim && i < text.Length && text[i] == quote) { i++; continue; }
                            closed = true;
                            break;
                        }
                    }
                    if (!closed)
                    {
                        errString = "字符串未结束: " + text.Substring(start);
                        return null;
                    }
                    // The Constant keeps its quotes and prefix; decoding is left to whoever
                    // evaluates it.
                    list.Add(new Component(ComponentType.Constant, text.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    // A leading dot is allowed, so ".5" starts a number here instead of being the
                    // member operator.
                    i = ReadNumber(text, i);
                    list.Add(new Component(ComponentType.Constant, text.Substring(start, i - start)));
                }
                else if (IsNameStart(c) || (c == '@' && i + 1 < text.Length && IsNameStart(text[i + 1])))
                {
                    i++;
                    // A dot joins the name only when a name character follows it, so "a.b.c" is
                    // one Variable while "a.5" gives the name "a" and then the number ".5".
                    while (i < text.Length && (IsNamePart(text[i]) ||
                           (text[i] == '.' && i + 1 < text.Length && IsNameStart(text[i + 1]))))
                        i++;
                    string name = text.Substring(start, i - start);
                    // Classification uses the whole text, so a dotted name such as "int.x" is a
                    // Variable while plain "int" is a DeclareType.
                    var type = DeclareTypes.Contains(name) ? ComponentType.DeclareType :
                               Keywords.Contains(name) ? ComponentType.Keyword :
                               Literals.Contains(name) ? ComponentType.Constant : ComponentType.Variable;
                    list.Add(new Component(type, name));
                }
                else if (c == '(' || c == '[' || c == '{')
                {
                    brackets.Push(c);
                    i++;
                    list.Add(new Component(ComponentType.BracketOpen, c.ToString()));
                }
                else if (c == ')' || c == ']' || c == '}')
                {
                    char open = c == ')' ? '(' : c == ']' ? '[' : '{';
                    // A closer with no open bracket, or one matching another kind as in "(]",
                    // stops the parse with an error naming its position.
                    if (brackets.Count == 0 || brackets.Pop() != open)
                    {
                        errString = "括号不匹配: 位置" + i + "处的'" + c + "'";
                        return null;
                    }
                    i++;
                    list.Add(new Component(ComponentType.BracketClose, c.ToString()));
                }
                else if (c == ',')
                {
                    i++;
                    list.Add(new Component(ComponentType.Comma, ","));
                }
                else if (c == ';')
                {
                    i++;
                    list.Add(new Component(ComponentType.Semicolon, ";"));
                }
                else
                {
                    string op = null;
                    // The first match wins, which is why the list is longest first: at "<<=" the
                    // three-character operator matches before "<<" or "<".
                    foreach (var o in Operators)
                        if (string.CompareOrdinal(text, i, o, 0, o.Length) == 0) { op = o; break; }
                    // Any character not handled above and not starting an operator, such as '#',
                    // fails the whole parse.
                    if (op == null)
                    {
                        errString = "无法识别的字符'" + c + "'(位置" + i + ")";
                        return null;
                    }
                    i += op.Length;
                    // Only !, ~, ++ and -- are tagged Unary; a leading '-' or '+' is still Binary
                    // here and the evaluator decides by position.
                    var type = op == "!" || op == "~" || op == "++" || op == "--" ? ComponentType.Unary : ComponentType.Binary;
                    list.Add(new Component(type, op));
                }
            }
            // The reported bracket is the innermost one still open, the top of the stack.
            if (brackets.Count > 0)
            {
                errString = "括号未闭合: '" + brackets.Peek() + "'";
                return null;
            }
            return list;
        }

        /// <summary>
        /// Returns the index just past a numeric literal starting at i: integer digits, an optional
        /// fraction, an optional exponent and one optional suffix letter, so "1.5e-3f" is read
        /// whole.
        /// </summary>
        private static int ReadNumber(string text, int i)
        {
            while (i < text.Length && char.IsDigit(text[i])) i++;
            // The dot is taken only when a digit follows, so in "1." the number ends before the
            // dot.
            if (i + 1 < text.Length && text[i] == '.' && char.IsDigit(text[i + 1]))
            {
                i++;
                while (i < text.Length && char.IsDigit(text[i])) i++;
            }
            // The exponent is consumed only if digits follow its optional sign; in "2e" or "2e+"
            // the number is just "2" and the rest is read afterwards.
            if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
            {
                int j = i + 1;
                if (j < text.Length && (text[j] == '+' || text[j] == '-')) j++;
                if (j < text.Length && char.IsDigit(text[j]))
                {
                    i = j;
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                }
            }
            // A suffix letter counts only when no name character follows it, so "10L" keeps its L
            // but in "10Lx" the number ends at "10".
            if (i < text.Length && "dDfFmMlLuU".IndexOf(text[i]) >= 0 && (i + 1 >= text.Length || !IsNamePart(text[i + 1])))
                i++;
            return i;
        }

        /// <summary>
        /// '$' may start and continue a name; a '$' directly before a quote has already been taken
        /// as a string prefix.
        /// </summary>
        private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_' || c == '$';

        private static bool IsNamePart(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$';
    }
}
