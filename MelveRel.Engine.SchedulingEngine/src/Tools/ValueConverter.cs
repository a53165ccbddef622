using System.Collections;
using System.Globalization;

namespace MelveRel.Engine.SchedulingEngine.Tools
{
    /// <summary>
    /// Brings values written to the data center into the form of the parameter's declared type,
    /// so that solvers and displays read a double for a Real, a bool for a Boolean, and so on.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// Converts value to the parameter type. Null stays null, and types other than Real,
        /// Integer, Boolean and String, as well as collections, are kept as they are. Returns false
        /// when the value cannot be read as the declared type.
        /// </summary>
        public static bool TryConvert(string type, object value, out object result)
        {
            result = value;
            if (value == null || string.IsNullOrEmpty(type) || (value is IEnumerable && value is not string))
                return true;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
            switch (type.ToLowerInvariant())
            {
                case "real":
                case "double":
                case "float":
                    if (value is double) return true;
                    if (value is bool b1) { result = b1 ? 1d : 0d; return true; }
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    {
                        result = d;
                        return true;
                    }
                    return false;
                case "integer":
                case "int":
                    if (value is int) return true;
                    if (value is bool b2) { result = b2 ? 1 : 0; return true; }
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                    {
                        result = i;
                        return true;
                    }
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var di)
                        && di >= int.MinValue && di <= int.MaxValue)
                    {
                        result = (int)Math.Round(di);
                        return true;
                    }
                    return false;
                case "boolean":
                case "bool":
                    if (value is bool) return true;
                    if (bool.TryParse(text, out var bo))
                    {
                        result = bo;
                        return true;
                    }
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var bd))
                    {
                        result = bd != 0d;
                        return true;
                    }
                    return false;
                case "string":
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return true;
                default:
                    return true;
            }
        }
    }
}
