using System;
using MelveRel.Engine.SchedulingEngine.Models;

namespace BelreVan.ScriptExcute
{
    /// <summary>
    /// The functions that a JavaScript simulation script may call, with the names that SESL
    /// scripts use for them (print, input_int, ...). They hand on to the host's
    /// <see cref="CustomizeFunctions"/>; a function the host has not set does nothing (print) or
    /// throws InvalidOperationException (the input functions, which must return a value).
    /// </summary>
    public static class BuiltinFunctions
    {
        /// <summary>
        /// The calculation whose script runs now; set by the solver before each run.
        /// </summary>
        public static CalculationModel Calculation { get; set; }

        public static void Print(object value) => CustomizeFunctions.Logger_Output?.Invoke(value);

        public static int InputInt(string prompt) => Require(CustomizeFunctions.Input_Int, "input_int")(prompt);

        public static double InputReal(string prompt) => Require(CustomizeFunctions.Input_Real, "input_real")(prompt);

        public static bool InputBool(string prompt) => Require(CustomizeFunctions.Input_Bool, "input_bool")(prompt);

        public static string InputString(string prompt) => Require(CustomizeFunctions.Input_String, "input_string")(prompt);

        private static Func<string, T> Require<T>(Func<string, T> function, string name)
        {
            return function ?? throw new InvalidOperationException($"The script function {name} is not available.");
        }
    }
}
