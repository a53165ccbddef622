/*
 * Holds a script function read from a MATLAB-style .m file: its header text, its annotated
 * variables as DataPort objects, and its remaining code lines as Body. ParsingMFile builds the
 * model from a file, sending each line to FuncName, to DataPort.Parsing or to the body. ToString
 * writes function text back with the header, one variable comment per port, and the body closed by
 * "end".
 */
using MelveRel.Collaboration.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 作为提供者的模型
    /// </summary>
    [Serializable]
    public sealed class SloverModel
    {

        /// <summary>
        /// Keeps ports in insertion order, which is the order ToString writes them.
        /// </summary>
        List<DataPort> dataPorts = new List<DataPort>();

        public SloverModel() { }

        public string NameAs { get; set; }
        public string FuncName { get; set; }
        /// <summary>
        /// 脚本文件内容
        /// </summary>
        public string Body { get; set; }

        public void Add(DataPort dataPort)
        {
            dataPorts.Add(dataPort);
        }
        /// <summary>
        /// Removes only the first port whose Name or NameAs equals the given text by ordinal
        /// comparison. If no port matches, nothing is removed.
        /// </summary>
        public void Remove(string dataPortName)
        {
            for (int i = 0; i < dataPorts.Count; i++)
            {
                if (string.Equals(dataPorts[i].Name, dataPortName) || string.Equals(dataPorts[i].NameAs, dataPortName))
                {
                    dataPorts.RemoveAt(i);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns a new array on each call, so changing the array leaves the model's list
        /// unchanged. The DataPort objects in it are the same instances.
        /// </summary>
        public DataPort[] DataPorts { get { return dataPorts.ToArray(); } }

        /// <summary>
        /// 主要解决从原matlab标注数据输出参数的变量
        /// </summary>
        /// <param name="matlabFileName"></param>
        /// <returns></returns>
        public static SloverModel ParsingMFile(string matlabFileName)
        {
            // If the file does not exist, the method returns null.
            if (File.Exists(matlabFileName))
            {
                SloverModel sloverModel = new SloverModel();
                using (StreamReader sr = new StreamReader(matlabFileName, Encoding.Default))
                {
                    // Uses the file name including its extension.
                    sloverModel.NameAs = new FileInfo(matlabFileName).Name;
                    StringBuilder stringBuilder = new StringBuilder();
                    while (sr.Peek() >= 0)
                    {
                        string fileline = sr.ReadLine();
                        if (!string.IsNullOrEmpty(fileline) && fileline.Length > 0)
                        {
                            string tfileline = fileline.Trim();
                            //函数名称
                            if (tfileline.StartsWith("function"))
                            {
                                // Keeps the text after "function": "function y = f(x)" gives "y =
                                // f(x)". A later function line overwrites an earlier one.
                                sloverModel.FuncName = tfileline.Substring(8).Trim();
                            }
                            //变量
                            else if (tfileline.StartsWith("% variable:"))
                            {
                                // This prefix check is case-sensitive, unlike the one in
                                // DataPort.Parsing. A line that fails to parse is dropped.
                                DataPort dataPort = DataPort.Parsing(tfileline);
                                if (dataPort != null)
                                {
                                    sloverModel.Add(dataPort);
                                }
                            }
                            //书写其它脚本部分
                            else
                            {
                                // Other comment lines are dropped. Kept lines are stored trimmed,
                                // so indentation is lost, and blank lines were already skipped by
                                // the check above.
                                if (!tfileline.StartsWith("%"))
                                {
                                    stringBuilder.AppendLine(tfileline);
                                }
                            }
                        }
                    }
                    // Strips trailing carriage-return and line-feed characters before the closing
                    // "end" is detected.
                    string body = stringBuilder.ToString().TrimEnd("\r\n".ToCharArray());
                    if (body.Length >= 3)
                    {
                        // Drops a closing "end" line when the body ends with one, otherwise keeps
                        // the body whole. With "x = 1\r\nend" the body becomes "x = 1\r\n". A body
                        // shorter than three characters leaves Body null.
                        if (body == "end" || body.EndsWith("\nend", StringComparison.Ordinal))
                        {
                            sloverModel.Body = body.Substring(0, body.Length - 3);
                        }
                        else
                        {
                            sloverModel.Body = body;
                        }
                    }
                }
                return sloverModel;
            }
            return null;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // A null FuncName yields the line "function ".
            stringBuilder.AppendLine($"function {FuncName}");
            foreach (var dataPort in dataPorts) { stringBuilder.AppendLine(dataPort.ToString()); }
            // A null Body yields an empty line. The closing "end" is written here because
            // ParsingMFile strips it from the body.
            stringBuilder.AppendLine((Body ?? string.Empty).TrimEnd("\r\n".ToCharArray()));
            stringBuilder.Append("end");
            return stringBuilder.ToString();
        }


    }
}
