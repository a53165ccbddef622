using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.OpenModelica
{
    /// <summary>
    /// How the Modelica export writes properties that carry no Modelica stereotype: as plain
    /// variables, not at all, or (any other value) as parameters. The export receives the option
    /// of ExportModelicaView (0 变量, 1 参数, 2 不导出) as an int.
    /// </summary>
    public enum PropertyExportEnum
    {
        VariableParameterExport = 0,
        DoNotExport = 2,
    }

    /// <summary>
    /// A general block (PDataItem) with the blocks that specialize it (DataItems, the first
    /// specializing block and the general block itself come first) and the diagram they were
    /// found on.
    /// </summary>
    class GeneralizationDataItem
    {
        public DataItem PDataItem { get; set; }

        public MapSetModel MapSet { get; set; }

        public List<DataItem> DataItems { get; } = new List<DataItem>();
    }

    /// <summary>
    /// Text helpers for constraint expressions and event values.
    /// </summary>
    static class ParameterParser
    {
        private static readonly Regex IdentifierRegex = new Regex(@"[A-Za-z_][A-Za-z0-9_]*", RegexOptions.Compiled);
        private static readonly Regex NumberRegex = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?", RegexOptions.Compiled);

        /// <summary>
        /// Replaces every whole identifier of the expression that is a key of parameters with its
        /// value, in one pass, e.g. "a = b * 2" with {a: x, b: y} gives "x = y * 2".
        /// </summary>
        public static string ReplaceParameter(string expression, Dictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(expression) || parameters == null || parameters.Count == 0)
                return expression;

            return IdentifierRegex.Replace(expression,
                m => parameters.TryGetValue(m.Value, out var replacement) ? replacement : m.Value);
        }

        /// <summary>
        /// The first number written in the text, e.g. "after(2.5s)" gives 2.5; 0 when there is none.
        /// </summary>
        public static float GetFloat(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            var match = NumberRegex.Match(text);
            return match.Success && float.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : 0;
        }
    }
}
