/*
 * Unpacks an FMU archive into a temp folder and runs a co-simulation on the extracted model. A
 * caller first calls ExtractToDirectory, which also creates the cancellation source that
 * FmuSimulationCore and CancelExecute read. FmuSimulationCore then writes the script's parameters
 * into a new instance and steps it until the end time. After each step it reads back every written
 * variable and passes the value to a callback. SetValue, SetArgumentType and CreateTuples write
 * each parameter and record it, with its CLR type, in the list of variables read back at each
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using BelreVan.ScriptExcute.Fmu.Service;
using MelveRel.Engine.SchedulingEngine;

namespace BelreVan.ScriptExcute.Fmu
{
    public class FmuExecuteService
    {
        /// <summary>
        /// Created on the first call to Instance and returned on every later call.
        /// </summary>
        private static FmuExecuteService _instance;
        /// <summary>
        /// Replaced on each ExtractToDirectory call, so CancelExecute cancels only the run that
        /// follows the latest extraction.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;


        public static FmuExecuteService Instance()
        {
            if (_instance == null)
            {
                _instance = new FmuExecuteService();
            }

            return _instance;
        }

        public void ExtractToDirectory(string fmuPath, ref string tempPath)
        {
            cancellationTokenSource = new CancellationTokenSource();

            // The folder is named after the archive file, e.g. model.fmu goes to
            // <temp>/ScriptExcute/model.fmu/; repeated extractions of the same file share this
            // folder.
            tempPath = Path.Combine(Path.GetTempPath(), "ScriptExcute", Path.GetFileName(fmuPath));
            ZipExtractToDirectory(fmuPath, tempPath, true);
        }

        private void ZipExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles)
        {
            using (ZipArchive archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(destinationDirectoryName);
                    string destinationDirectoryPath = directoryInfo.FullName;
                    if (!destinationDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        destinationDirectoryPath += Path.DirectorySeparatorChar;
                    }

                    // GetFullPath resolves any ".." in the entry name before the prefix check
                    // below.
                    string destinationPath = Path.GetFullPath(Path.Combine(destinationDirectoryPath, entry.FullName));

                    // An entry such as "../x.dll" resolves outside the destination folder and
                    // aborts the extraction with IOException; entries before it stay extracted.
                    if (!destinationPath.StartsWith(destinationDirectoryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("文件路径不正确");
                    }

                    // An entry name ending in a separator, such as "resources/", has an empty file
                    // name and is treated as a folder; a folder entry with nonzero length is
                    // rejected.
                    if (Path.GetFileName(destinationPath)?.Length == 0)
                    {
                        if (entry.Length != 0)
                        {
                            throw new IOException("文件路径不正确");
                        }

                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        // Parent folders are created first, since ExtractToFile needs them to
                        // exist.
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath) ?? destinationDirectoryName);
                        //执行le文件直接抽出
                        if (overwriteFiles || !File.Exists(destinationPath))
                        {
                            // With overwriteFiles, files left by an earlier extraction to the same
                            // folder are replaced; without it, they are kept unchanged.
                            entry.ExtractToFile(destinationPath, overwriteFiles);
                        }
                    }
                }
            }
        }

        public void FmuSimulationCore(string fmiPath, Dictionary<string, object> paramScript, Action<string, object> resultAction)
        {
            // A zero step would never advance the time, so the run returns at once.
            if (SimulationTime.StepSize == 0) return;
            
            try
            {
                using (var model = FmuModel.Load(fmiPath))
                {
                    // fmiPath is the extracted folder, since modelDescription.xml is read from
                    // inside it.
                    Fmi2Model FModel = AnalyzingFmuDescription.LoadFmiFile(Path.Combine(fmiPath, "modelDescription.xml"));
                    using (var fmuInstance = Fmu.Service.Tools.CreateInstance(model, Guid.NewGuid().ToString()))
                    {
                        List<ArgumentType> arguments = new List<ArgumentType>();
                        // Keys that do not name a model variable are skipped. Values that are not
                        // double, bool, string or int are skipped inside SetValue, so they are
                        // neither written nor read back. For example {"k": 2.0, "n": 5L} writes
                        // and tracks only k.
                        foreach (var obj in paramScript)
                        {
                            if (!model.Variables.ContainsKey(obj.Key))
                                continue;

                            SetValue(obj, arguments, model, fmuInstance);
                        }

                        //设置开始时间
                        fmuInstance.StartTime(SimulationTime.StartTime);

                        // The comparison is inclusive, so a step that lands exactly on the end
                        // time is still read and reported.
                        while (fmuInstance.CurrentTime <= SimulationTime.EndTime)
                        {
                            // Cancellation is checked once per step, before reading, so the values
                            // of the current step are not reported.
                            if (cancellationTokenSource.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            object value = DBNull.Value;
                            foreach (var arg in arguments)
                            {
                                if (arg.Type == typeof(double))
                                    value = fmuInstance.ReadReal(arg.Variable).FirstOrDefault();
                                else if (arg.Type == typeof(string))
                                    value = fmuInstance.ReadString(arg.Variable).FirstOrDefault();
                                else if (arg.Type == typeof(int))
                                    value = fmuInstance.ReadInteger(arg.Variable).FirstOrDefault();
                                else if (arg.Type == typeof(bool))
                                    value = fmuInstance.ReadBoolean(arg.Variable).FirstOrDefault();

                                // The callback runs once per tracked variable per step, with the
                                // variable's name and its first read value.
                                resultAction.Invoke(arg.Variable.Name, value);
                                // External time is updated only inside this loop, so with no
                                // tracked variables it never changes.
                                SimulationTime.SetExternalTime(fmuInstance.CurrentTime);
                            }

                            // The model advances by one step, then the loop pauses for StepDelay
                            // to pace the run.
                            fmuInstance.AdvanceTime(SimulationTime.StepSize);
                            System.Threading.Thread.Sleep(SimulationTime.StepDelay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取消执行
        /// </summary>
        public void CancelExecute()
        {
            cancellationTokenSource.Cancel();
        }

        private void SetValue(KeyValuePair<string, object> obj, List<ArgumentType> arguments, Service.IModel _model, Service.IInstance _fmuInstance)
        {
            // Callers have already checked that the key exists, so this lookup finds the variable.
            var argument = _model.Variables[obj.Key];
            if (obj.Value is double vd)
            {
                var data = this.CreateTuples(argument, vd);
                _fmuInstance.WriteReal(data);

                this.SetArgumentType<double>(arguments, argument);
            }
            else if (obj.Value is bool vb)
            {
                var data = this.CreateTuples(argument, vb);
                _fmuInstance.WriteBoolean(data);

                this.SetArgumentType<bool>(arguments, argument);
            }
            else if (obj.Value is string vs)
            {
                var data = this.CreateTuples(argument, vs);
                _fmuInstance.WriteString(data);

                this.SetArgumentType<string>(arguments, argument);
            }
            else if (obj.Value is int vi)
            {
                var data = this.CreateTuples(argument, vi);
                _fmuInstance.WriteInteger(data);

                this.SetArgumentType<int>(arguments, argument);
            }
        }

        private void SetArgumentType<T>(List<ArgumentType> arguments, Service.IVariable argument)
        {
            arguments.Add(new ArgumentType
            {
                Variable = argument,
                Type = typeof(T)
            });
        }

        /// <summary>
        /// Pairs a variable with its value in the shape the Write calls take.
        /// </summary>
        private Tuple<T1, T2> CreateTuples<T1, T2>(T1 t1, T2 t2)
        {
            return Tuple.Create(t1, t2);
        }

        class ArgumentType
        {
            public Service.IVariable Variable { get; set; }

            public Type Type { get; set; }
        }
    }
}
