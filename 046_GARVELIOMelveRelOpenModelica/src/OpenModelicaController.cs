using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.OpenModelica
{
    /// <summary>
    /// Drives the OpenModelica compiler (omc). Each request is written as a .mos script and run
    /// by omc; the model files loaded since Init are loaded again at the start of every script,
    /// so the requests share one model state. omc is the program set for OpenModelica in 工具集成,
    /// else it is looked up in %OPENMODELICAHOME%/bin and then on the PATH.
    /// </summary>
    public class OpenModelicaController
    {
        private const string BeginMarker = "@@OMC_BEGIN@@";
        private const string EndMarker = "@@OMC_END@@";

        private static readonly Lazy<OpenModelicaController> Lazy = new(() => new OpenModelicaController());

        public static OpenModelicaController Instance => Lazy.Value;

        private readonly List<string> _loadedFiles = new();
        private string _omcPath;
        private string _lastError = string.Empty;

        private OpenModelicaController()
        {
        }

        /// <summary>
        /// Finds omc and checks that it runs. Returns 1 when omc is usable, 0 when it is not
        /// installed and -1 when it is found but does not run.
        /// </summary>
        public int Init()
        {
            _loadedFiles.Clear();
            _lastError = string.Empty;
            _omcPath = FindOmc();
            if (_omcPath == null)
            {
                _lastError = "OpenModelica (omc) is not installed: it is set neither in 工具集成 nor found in %OPENMODELICAHOME%/bin or on the PATH.";
                return 0;
            }

            try
            {
                var (exitCode, output, error) = RunProcess(_omcPath, "--version", Path.GetTempPath());
                if (exitCode != 0)
                {
                    _lastError = string.IsNullOrWhiteSpace(error) ? output : error;
                    _omcPath = null;
                    return -1;
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                _omcPath = null;
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Loads a .mo file and returns the name of the first class it declares, or an empty
        /// string when the file does not load.
        /// </summary>
        public string LoadModel(string path)
        {
            var output = RunScript(Path.GetDirectoryName(path), new List<string> { $"loadFile({Quote(path)})" },
                new List<string> { $"parseFile({Quote(path)})" });
            var names = ReadArray(output);
            if (names.Count == 0)
                return string.Empty;

            if (!_loadedFiles.Contains(path))
                _loadedFiles.Add(path);
            return names[0];
        }

        /// <summary>
        /// Returns the JSON instance description (getModelInstance) of a loaded class.
        /// </summary>
        public string GetModelInstanceJson(string className)
        {
            return RunPrintScript(null, $"getModelInstance({className}, prettyPrint=false)").Trim();
        }

        /// <summary>
        /// Simulates a loaded class in workDirectory and returns the result file, or an empty
        /// string when omc reports no result file. A positive stepSize sets the number of
        /// intervals from start to stop; otherwise numberOfIntervals is used.
        /// simFlags is passed on as written, e.g. "-override=a=1,b=2".
        /// </summary>
        public string Simulate(string workDirectory, string className, double startTime, double stopTime,
            double stepSize, int numberOfIntervals, string outputFormat, string simFlags)
        {
            int intervals = numberOfIntervals;
            if (stepSize > 0 && stopTime > startTime)
                intervals = Math.Max(1, (int)Math.Round((stopTime - startTime) / stepSize));

            var workDir = workDirectory.Replace('\\', '/');
            var call = string.Format(CultureInfo.InvariantCulture,
                "simulate({0}, startTime={1}, stopTime={2}, numberOfIntervals={3}, outputFormat=\"{4}\", simflags=\"{5}\")",
                className, startTime, stopTime, intervals, outputFormat, simFlags ?? string.Empty);
            var output = RunScript(workDirectory, new List<string> { $"cd({Quote(workDir)})" }, new List<string> { call });

            var match = Regex.Match(output, "resultFile\\s*=\\s*\"([^\"]*)\"");
            if (!match.Success || string.IsNullOrEmpty(match.Groups[1].Value))
                return string.Empty;

            var resultFile = match.Groups[1].Value;
            return Path.IsPathRooted(resultFile) ? resultFile : Path.Combine(workDirectory, resultFile);
        }

        /// <summary>
        /// Names of all variables in a simulation result file, including the derivatives
        /// ("der(x)") and the status variables.
        /// </summary>
        public List<string> GetModelVars(string resultFile)
        {
            var path = resultFile.Replace('\\', '/');
            var output = RunScript(Path.GetDirectoryName(resultFile), new List<string>(),
                new List<string> { $"readSimulationResultVars({Quote(path)}, readParameters=true, openModelicaStyle=true)" });
            return ReadArray(output);
        }

        /// <summary>
        /// The errors omc reported for the last request.
        /// </summary>
        public string GetErrorString()
        {
            return _lastError;
        }

        /// <summary>
        /// Ends the session: the loaded models are forgotten until the next Init.
        /// </summary>
        public void Quit()
        {
            _loadedFiles.Clear();
        }

        /// <summary>
        /// Runs a script whose result is a string printed by omc's print().
        /// </summary>
        private string RunPrintScript(string workDirectory, string stringExpression)
        {
            return RunScript(workDirectory, new List<string>(), new List<string>(), $"print({stringExpression});");
        }

        /// <summary>
        /// Writes and runs a .mos script: the loaded files, the statements whose results are not
        /// wanted, then the echoed statements between markers, then getErrorString(). Returns
        /// the text between the markers; the error text is kept for GetErrorString.
        /// </summary>
        private string RunScript(string workDirectory, List<string> silentStatements, List<string> echoedStatements,
            string printStatement = null)
        {
            if (_omcPath == null)
                throw new InvalidOperationException("OpenModelica (omc) is not available: Init did not succeed. " + _lastError);

            var script = new StringBuilder();
            script.AppendLine("echo(false);");
            foreach (var file in _loadedFiles)
                script.AppendLine($"loadFile({Quote(file)});");
            foreach (var statement in silentStatements)
                script.AppendLine(statement + ";");
            script.AppendLine($"print(\"{BeginMarker}\\n\");");
            if (echoedStatements.Count > 0)
            {
                script.AppendLine("echo(true);");
                foreach (var statement in echoedStatements)
                    script.AppendLine(statement + ";");
                script.AppendLine("echo(false);");
            }
            if (printStatement != null)
                script.AppendLine(printStatement);
            script.AppendLine($"print(\"\\n{EndMarker}\\n\");");
            script.AppendLine("print(getErrorString());");

            var scriptPath = Path.Combine(Path.GetTempPath(), "omc_" + Guid.NewGuid().ToString("N") + ".mos");
            File.WriteAllText(scriptPath, script.ToString());
            try
            {
                var directory = string.IsNullOrEmpty(workDirectory) || !Directory.Exists(workDirectory)
                    ? Path.GetTempPath()
                    : workDirectory;
                var (exitCode, output, error) = RunProcess(_omcPath, Quote(scriptPath), directory);

                int begin = output.IndexOf(BeginMarker, StringComparison.Ordinal);
                int end = output.IndexOf(EndMarker, StringComparison.Ordinal);
                if (begin < 0 || end < begin)
                {
                    _lastError = $"omc exited with code {exitCode}: {error}{output}".Trim();
                    return string.Empty;
                }

                _lastError = (output.Substring(end + EndMarker.Length) + error).Trim();
                var text = output.Substring(begin + BeginMarker.Length, end - begin - BeginMarker.Length);
                // The markers are printed on lines of their own.
                if (text.StartsWith("\n")) text = text.Substring(1);
                if (text.EndsWith("\n")) text = text.Substring(0, text.Length - 1);
                return text;
            }
            finally
            {
                File.Delete(scriptPath);
            }
        }

        /// <summary>
        /// Reads an echoed array such as {A,B} or {"x","der(x)"}: the last {...} in the text.
        /// </summary>
        private static List<string> ReadArray(string output)
        {
            var match = Regex.Matches(output, "\\{([^{}]*)\\}").LastOrDefault();
            if (match == null)
                return new List<string>();

            var body = match.Groups[1].Value;
            var quoted = Regex.Matches(body, "\"((?:[^\"\\\\]|\\\\.)*)\"");
            if (quoted.Count > 0)
                return quoted.Select(m => m.Groups[1].Value.Replace("\\\"", "\"").Replace("\\\\", "\\")).ToList();

            return body.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static (int exitCode, string output, string error) RunProcess(string fileName, string arguments, string workDirectory)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = workDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = Process.Start(startInfo)!;
            var errorTask = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output.Replace("\r\n", "\n"), errorTask.Result);
        }

        private static string FindOmc()
        {
            var configured = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "OpenModelica")?.Path;
            if (!string.IsNullOrEmpty(configured) && File.Exists(configured))
                return configured;

            var exeName = OperatingSystem.IsWindows() ? "omc.exe" : "omc";
            var home = Environment.GetEnvironmentVariable("OPENMODELICAHOME");
            if (!string.IsNullOrEmpty(home))
            {
                var candidate = Path.Combine(home, "bin", exeName);
                if (File.Exists(candidate))
                    return candidate;
            }

            var paths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator);
            foreach (var directory in paths.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                var candidate = Path.Combine(directory.Trim(), exeName);
                if (File.Exists(candidate))
                    return candidate;
            }

            return null;
        }
    }
}
