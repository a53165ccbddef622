/*
 * Evaluates an expression string directly: RawParser splits it, space components are dropped, and
 * a recursive-descent Evaluator reads the remaining tokens from the lowest-precedence rule (the
 * conditional) down to primaries, computing values as it goes instead of building a tree. Any
 * construct it cannot handle throws a private exception that Evaluate turns into null, and text
 * left over after a full expression also gives null. Values stay int or long while operands are
 * integral and become double otherwise, with concatenation for '+' and ordinal comparison when a
 * string is involved. Variables are fetched through the caller's callback, once per occurrence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelreVan.ScriptExcute.Component.Implementation;

namespace BelreVan.ScriptExcute.Component
{
    /// <summary>
    /// Evaluates plain expressions (literals, variables, arithmetic, comparison and logic
    /// operators, brackets and the Math functions) without compiling them. Text that is not such
    /// an expression (statements, assignments, unknown names or functions) gives null, so that
    /// the caller can fall back to compiled execution.
    /// </summary>
    public static class Parser
    {
        /// <summary>The components of <paramref name="code"/>; empty when it cannot be split.</summary>
        public static List<IComponent> GetRawComponents(string code)
        {
            // A split failure and empty text both give an empty list here; the error message is
            // discarded.
            return RawParser.Parse(code, out _) ?? new List<IComponent>();
        }

        public static object Evaluate(string expression, Func<string, object> VariableCallBack)
        {
            // The error message is discarded; a failed split just means the text is not an
            // expression.
            var tokens = RawParser.Parse(expression, out _);
            if (tokens == null)
                return null;
            // Whitespace and comments carry no meaning for evaluation, and removing them lets each
            // rule look at the next token by index.
            tokens.RemoveAll(t => t.Type == ComponentType.Space);
            if (tokens.Count == 0)
                return null;
            try
            {
                var e = new Evaluator(tokens, VariableCallBack);
                var value = e.Conditional();
                // Leftover tokens mean the text was only partly an expression, as in "x = 1",
                // where parsing stops at "=", so the result is null and not the value of x.
                return e.AtEnd ? value : null;
            }
            catch (NotAnExpression)
            {
                return null;
            }
        }

        /// <summary>
        /// Thrown anywhere inside Evaluator to abandon the whole evaluation; Evaluate is where it
        /// is caught.
        /// </summary>
        private sealed class NotAnExpression : Exception { }

        /// <summary>
        /// A one-shot cursor over the token list. Each precedence level calls the next tighter one
        /// for its operands and loops while its own operators follow, which makes every binary
        /// operator left-associative.
        /// </summary>
        private sealed class Evaluator
        {
            private readonly List<IComponent> _tokens;
            private readonly Func<string, object> _variables;
            private int _pos;

            public Evaluator(List<IComponent> tokens, Func<string, object> variables)
            {
                _tokens = tokens;
                _variables = variables;
            }

            /// <summary>
            /// True once every token has been consumed; checked after the top-level rule returns.
            /// </summary>
            public bool AtEnd => _pos == _tokens.Count;

            /// <summary>
            /// Consumes the current token only when its text matches and it is not a literal, so
            /// operators and brackets are matched by text whatever their component type.
            /// </summary>
            private bool Next(string text)
            {
                if (_pos < _tokens.Count && _tokens[_pos].Text == text && _tokens[_pos].Type != ComponentType.Constant)
                {
                    _pos++;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Running out of tokens where an operand is required, as in "1 +", ends the evaluation
            /// as not an expression.
            /// </summary>
            private IComponent Take() => _pos < _tokens.Count ? _tokens[_pos++] : throw new NotAnExpression();

            /// <summary>
            /// Right-associative: "a ? b : c ? d : e" groups the second conditional into the else
            /// branch. Both branches are evaluated before the condition picks one, so an error in
            /// the unused branch still makes the result null.
            /// </summary>
            public object Conditional()
            {
                var cond = Or();
                if (!Next("?"))
                    return cond;
                var yes = Conditional();
                if (!Next(":")) throw new NotAnExpression();
                var no = Conditional();
                return ToBool(cond) ? yes : no;
            }

            private object Or()
            {
                var left = And();
                while (Next("||"))
                {
                    var right = And();
                    // The right operand is always evaluated, but ToBool(right) is skipped when
                    // left is true, so "true || 5" yields true while "false || 5" is not an
                    // expression.
                    left = ToBool(left) || ToBool(right);
                }
                return left;
            }

            private object And()
            {
                var left = Equality();
                while (Next("&&"))
                {
                    var right = Equality();
                    // Same shape as Or: with a false left side the right side is evaluated but not
                    // converted.
                    left = ToBool(left) && ToBool(right);
                }
                return left;
            }

            private object Equality()
            {
                var left = Relational();
                while (true)
                {
                    // Each comparison result is a bool and becomes the left side of the next, so
                    // "1 == 1 == true" compares true with true.
                    if (Next("==")) left = AreEqual(left, Relational());
                    else if (Next("!=")) left = !AreEqual(left, Relational());
                    else return left;
                }
            }

            private object Relational()
            {
                var left = Additive();
                while (true)
                {
                    string op = _pos < _tokens.Count ? _tokens[_pos].Text : null;
                    // Checks the component type as well as the text; any token that is not one of
                    // the four comparison operators ends the loop.
                    if (op != "<" && op != "<=" && op != ">" && op != ">=" || _tokens[_pos].Type != ComponentType.Binary)
                        return left;
                    _pos++;
                    var right = Additive();
                    // If either side is a string both are compared as invariant strings in ordinal
                    // order, so "10" < 9 is true, while 10 < 9 compares as doubles and is false.
                    int cmp = left is string || right is string
                        ? string.CompareOrdinal(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture))
                        : ToDouble(left).CompareTo(ToDouble(right));
                    left = op == "<" ? cmp < 0 : op == "<=" ? cmp <= 0 : op == ">" ? cmp > 0 : cmp >= 0;
                }
            }

            private object Additive()
            {
                var left = Multiplicative();
                while (true)
                {
                    if (Next("+"))
                    {
                        var right = Multiplicative();
                        // A string on either side turns '+' into concatenation with invariant
                        // formatting, so "a" + 1.5 gives "a1.5"; '-' never concatenates.
                        if (left is string || right is string)
                            left = Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
                        else
                            left = Arithmetic('+', left, right);
                    }
                    else if (Next("-")) left = Arithmetic('-', left, Multiplicative());
                    else return left;
                }
            }

            private object Multiplicative()
            {
                var left = Unary();
                while (true)
                {
                    if (Next("*")) left = Arithmetic('*', left, Unary());
                    else if (Next("/")) left = Arithmetic('/', left, Unary());
                    else if (Next("%")) left = Arithmetic('%', left, Unary());
                    else return left;
                }
            }

            /// <summary>
            /// Prefix operators apply right to left through recursion, so "- -5" gives 5, while
            /// "--5" is one "--" token that no rule accepts.
            /// </summary>
            private object Unary()
            {
                if (Next("!")) return !ToBool(Unary());
                if (Next("-"))
                {
                    var v = Unary();
                    // Convert.ToInt64 widens first, so negating an int gives a long: "-5" yields
                    // long -5.
                    return IsInteger(v) ? (object)(-Convert.ToInt64(v)) : -ToDouble(v);
                }
                // Unary plus only checks that the operand is numeric: integers pass unchanged, a
                // numeric string becomes a double and a bool fails.
                if (Next("+")) return Number(Unary());
                return Primary();
            }

            private object Primary()
            {
                var token = Take();
                switch (token.Type)
                {
                    case ComponentType.Constant:
                        return Literal(token.Text);
                    // Only a round bracket opens a sub-expression; '[' or '{' fall to the default
                    // case.
                    case ComponentType.BracketOpen when token.Text == "(":
                        var inner = Conditional();
                        if (!Next(")")) throw new NotAnExpression();
                        return inner;
                    case ComponentType.Variable:
                        // A name directly followed by "(" is a function call and is never looked
                        // up as a variable.
                        if (Next("("))
                            return Call(token.Text);
                        // Each occurrence of a name calls the callback again; a null answer, or no
                        // callback at all, means the name is unknown and the whole text is not an
                        // expression.
                        var value = _variables?.Invoke(token.Text);
                        if (value == null)
                            throw new NotAnExpression();
                        return value;
                    default:
                        throw new NotAnExpression();
                }
            }

            private object Call(string name)
            {
                var args = new List<object>();
                // "f()" has no arguments; otherwise the arguments are full conditional expressions
                // separated by commas.
                if (!Next(")"))
                {
                    do args.Add(Conditional()); while (Next(","));
                    if (!Next(")")) throw new NotAnExpression();
                }
                // Every argument is converted to double before the function is chosen, so a bool
                // or non-numeric string argument fails for any function name.
                var d = args.Select(ToDouble).ToArray();
                // Names match case-insensitively, so "Sqrt(4)" and "SQRT(4)" both give 2.0.
                switch (name.ToLowerInvariant())
                {
                    // abs keeps an integer argument integral as a long, so abs(-3) gives long 3,
                    // while abs(-2.5) gives 2.5.
                    case "abs": return IsInteger(args.Single()) ? (object)Math.Abs(Convert.ToInt64(args[0])) : Math.Abs(d.Single());
                    case "sqrt": return Math.Sqrt(d.Single());
                    case "pow": return Math.Pow(d[0], d[1]);
                    case "sin": return Math.Sin(d.Single());
                    case "cos": return Math.Cos(d.Single());
                    case "tan": return Math.Tan(d.Single());
                    case "asin": return Math.Asin(d.Single());
                    case "acos": return Math.Acos(d.Single());
                    case "atan": return Math.Atan(d.Single());
                    case "atan2": return Math.Atan2(d[0], d[1]);
                    case "exp": return Math.Exp(d.Single());
                    // With two arguments the second is the base: log(8, 2) gives 3.
                    case "log": return d.Length == 2 ? Math.Log(d[0], d[1]) : Math.Log(d.Single());
                    case "log10": return Math.Log10(d.Single());
                    case "floor": return Math.Floor(d.Single());
                    case "ceiling":
                    case "ceil": return Math.Ceiling(d.Single());
                    // A second argument is the number of decimals, truncated to int: round(1.26,
                    // 1) gives 1.3.
                    case "round": return d.Length == 2 ? Math.Round(d[0], (int)d[1]) : Math.Round(d.Single());
                    // min and max with no arguments fail; when every argument is integral the
                    // result is a long, otherwise a double.
                    case "min": return d.Length == 0 ? throw new NotAnExpression() : args.All(IsInteger) ? (object)args.Min(Convert.ToInt64) : d.Min();
                    case "max": return d.Length == 0 ? throw new NotAnExpression() : args.All(IsInteger) ? (object)args.Max(Convert.ToInt64) : d.Max();
                    // sum of no arguments gives long 0, since All is true on an empty list.
                    case "sum": return args.All(IsInteger) ? (object)args.Sum(Convert.ToInt64) : d.Sum();
                    default: throw new NotAnExpression();
                }
            }

            /// <summary>
            /// Turns a Constant token's text into a value: "5" gives int 5, "3000000000" gives
            /// long, "5L" gives long 5, and "2f" or "1.5" give double.
            /// </summary>
            private static object Literal(string text)
            {
                switch (text)
                {
                    case "true": return true;
                    case "false": return false;
                    // null cannot take part in any operator here, so a null literal makes the text
                    // not an expression.
                    case "null": throw new NotAnExpression();
                }
                if (text[0] == '"' || text[0] == '\'')
                    return System.Text.RegularExpressions.Regex.Unescape(text.Substring(1, text.Length - 2));
                if (text[0] == '@' || text[0] == '$')
                {
                    if (text[0] == '$') throw new NotAnExpression();
                    // Verbatim text loses its "@\"" prefix and closing quote, and each doubled
                    // quote becomes one; interpolated strings are not evaluated.
                    return text.Substring(2, text.Length - 3).Replace("\"\"", "\"");
                }
                string number = text.TrimEnd('d', 'D', 'f', 'F', 'm', 'M', 'l', 'L', 'u', 'U');
                // A suffix other than l or L skips the integer path, so the text is parsed as a
                // double.
                if (number == text || char.ToLowerInvariant(text[text.Length - 1]) == 'l')
                {
                    if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                        return l >= int.MinValue && l <= int.MaxValue && number == text ? (object)(int)l : l;
                }
                return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Only these four types count as integral; any other numeric type from the variable
            /// callback takes the double path.
            /// </summary>
            private static bool IsInteger(object v) => v is int || v is long || v is short || v is byte;

            private static object Number(object v) => IsInteger(v) ? v : (object)ToDouble(v);

            /// <summary>
            /// Integer operands are computed in long and narrowed back to int only if both were int
            /// and the result fits: 100000 * 100000 gives long 10000000000 and 7 / 2 gives int 3.
            /// Integer division or remainder by zero is not an expression; with a non-integer
            /// operand 7 / 2.0 gives 3.5 and 1 / 0.0 gives infinity.
            /// </summary>
            private static object Arithmetic(char op, object a, object b)
            {
                if (IsInteger(a) && IsInteger(b))
                {
                    long x = Convert.ToInt64(a), y = Convert.ToInt64(b);
                    if ((op == '/' || op == '%') && y == 0) throw new NotAnExpression();
                    long r = op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : op == '/' ? x / y : x % y;
                    return r >= int.MinValue && r <= int.MaxValue && a is int && b is int ? (object)(int)r : r;
                }
                double p = ToDouble(a), q = ToDouble(b);
                return op == '+' ? p + q : op == '-' ? p - q : op == '*' ? p * q : op == '/' ? p / q : p % q;
            }

            private static bool AreEqual(object a, object b)
            {
                // Mixed numeric types compare by double value, so 1 == 1.0 is true.
                if ((IsInteger(a) || a is double || a is float || a is decimal) && (IsInteger(b) || b is double || b is float || b is decimal))
                    return ToDouble(a) == ToDouble(b);
                // A bool on one side forces both to bool, so the string "True" equals true, while
                // 1 == true is not an expression.
                if (a is bool || b is bool)
                    return ToBool(a) == ToBool(b);
                // All other pairs compare as invariant strings, so "1" == 1 is true.
                return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.Ordinal);
            }

            private static bool ToBool(object v)
            {
                if (v is bool b) return b;
                // A string counts as a bool only if bool.TryParse accepts it, ignoring case;
                // numbers are never treated as true or false.
                if (v is string s && bool.TryParse(s, out bool p)) return p;
                throw new NotAnExpression();
            }

            private static double ToDouble(object v)
            {
                // Bools and nulls are never numbers here; numeric strings are parsed with the
                // invariant culture, so "1.5" is accepted and "1,5" fails.
                if (v is bool || v == null) throw new NotAnExpression();
                if (v is string s)
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : throw new NotAnExpression();
                try { return Convert.ToDouble(v, CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is InvalidCastException || e is FormatException) { throw new NotAnExpression(); }
            }
        }
    }
}
