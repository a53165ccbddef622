using System;

namespace BelreVan.ScriptExcute
{
    /// <summary>
    /// The languages that a simulation script (opaque expression, constraint, guard) can be
    /// written in; the text form is what the model stores in a "language" property and in the
    /// "{language:...}" prefix of a collaboration script.
    /// </summary>
    public enum ScriptLanguage
    {
        PSL,
        CSharp,
        JavaScript,
        MATLAB,
        MatlabDll,
        Ide,
        Fmu,
        Modelica,
        Simulink,
        Python,
        FQL,
        WOLF,
        TEXT,
        EXEC,
        // Other spellings of JavaScript used by callers.
        Javascript = JavaScript,
        JAVASCRIPT = JavaScript
    }

    /// <summary>
    /// Converts between a <see cref="ScriptLanguage"/> and its text form. Languages that
    /// <see cref="CollaborationScriptContent"/> names by a constant use that text (e.g. "matlab",
    /// "fmu"); the others use the member name. Parsing ignores case and surrounding spaces.
    /// </summary>
    public static class ScriptLanguageMap
    {
        /// <summary>
        /// The text form of the language, e.g. Fmu gives "fmu" and CSharp gives "CSharp".
        /// </summary>
        public static string ToString(ScriptLanguage language)
        {
            return language switch
            {
                ScriptLanguage.MATLAB => CollaborationScriptContent.MATLAB,
                ScriptLanguage.Ide => CollaborationScriptContent.IDE,
                ScriptLanguage.Fmu => CollaborationScriptContent.FMU,
                ScriptLanguage.Modelica => CollaborationScriptContent.MODELICA,
                ScriptLanguage.Simulink => CollaborationScriptContent.SIMULINK,
                ScriptLanguage.JavaScript => "JavaScript",
                _ => language.ToString()
            };
        }

        /// <summary>
        /// The language that the text names, ignoring case ("MATLAB", "matlab" and "Matlab" all give
        /// MATLAB). Empty or unknown text gives PSL, the language of scripts that name none.
        /// </summary>
        public static ScriptLanguage Parse(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
                return ScriptLanguage.PSL;
            var text = language.Trim();
            foreach (ScriptLanguage item in Enum.GetValues(typeof(ScriptLanguage)))
            {
                if (string.Equals(ToString(item), text, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(item.ToString(), text, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            return ScriptLanguage.PSL;
        }
    }
}
