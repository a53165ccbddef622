/*
 * Represents one annotated script variable and converts it to and from a single comment line of
 * the form "% variable: ...". Parsing splits that line into whitespace-separated tokens, keeping
 * straight-quoted spans whole. It joins the tokens around '=' into key=value entries, then fills
 * fields by key, or by position (name, type, direction) for bare entries. ToString writes the same
 * line format back, so its output can be parsed again. A None direction does not survive that
 * round trip, because it is written as "none" and read back as InOutput.
 */
using MelveRel.Collaboration.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 数据类型
    /// </summary>
    [Serializable]
    public sealed class DataPort
    {
        /// <summary>
        /// Parsing picks Real for any type text it does not recognise. A port whose type is never
        /// set keeps String, the zero value.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// 字符串
            /// </summary>
            String,
            /// <summary>
            /// 实数
            /// </summary>
            Real,
            /// <summary>
            /// 整数
            /// </summary>
            Int,
            /// <summary>
            /// 布尔
            /// </summary>
            Bool,

            // Named by the parts that use them.
            name = 4
        }
        /// <summary>
        /// 表达传输方向
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// 无
            /// </summary>
            None,
            /// <summary>
            /// 输入参数
            /// </summary>
            Input,
            /// <summary>
            /// 输出参数
            /// </summary>
            Output,
            /// <summary>
            /// 输入、输出参数
            /// </summary>
            InOutput
        }
        /// <summary>
        /// 初始化函数
        /// </summary>
        public DataPort() { }
        /// <summary>
        /// 编号
        /// </summary>
        public string NameAs
        {
            // Parsing never sets this value. SloverModel.Remove matches a port on it as well as on
            // Name.
            get;set;
        }

        /// <summary>
        /// 变量名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 变量数据类型
        /// </summary>
        public DataType DataTypes { get; set; }
        /// <summary>
        /// 缺省值
        /// </summary>
        public string Value
        {
            get;set;
        }
        /// <summary>
        /// 传输方向
        /// </summary>
        public Direction Directions { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Units { get; set; }


        /// <summary>
        /// 解析行
        /// </summary>
        /// <param name="strLine"></param>
        /// <returns></returns>
        public static DataPort Parsing(string strLine)
        {
            // Returns the index of the first non-whitespace character at or after starIndex, or
            // the line length if only whitespace remains.
            Func<string, int, int> searchFuncFirrsStart =new  Func<string, int, int>((line, starIndex) =>
            {
                int len = line.Length;
                int sIndex = starIndex;
                while (sIndex < len)
                {
                    if (char.IsWhiteSpace(line[sIndex]))
                    {
                        sIndex++;
                    }
                    else
                    {
                        break;
                    }
                }
                return sIndex;
            });

            // Collects one token from starIndex up to the next whitespace. Whitespace inside
            // straight double quotes is kept, so "\"a b\"" stays one token with its quotes, and an
            // unclosed quote runs to the end of the line. Curly quotes do not toggle quoting.
            Func<string, int, string> searchFuncLastWhile = new Func<string, int, string>((line, starIndex) =>
            {
                List<char> chars = new List<char>();
                int len = line.Length;
                int sIndex = starIndex;
                bool quotesStart = false;
                while (sIndex < len && (!char.IsWhiteSpace(line[sIndex])&&!quotesStart|| quotesStart))
                {
                    if (line[sIndex]=='"')
                    {
                        quotesStart = !quotesStart;
                    }
                    chars.Add(line[sIndex]);
                    sIndex++;
                }
                return string.Join("", chars.ToArray());
            });

            // Matches by substring, case-insensitively, in a fixed order. "double" gives Real,
            // "integer" gives Int, and "boolean" is caught by "bool". Text matching none of the
            // words falls back to Real.
            Func<string, DataType> searchDataType = new Func<string, DataType>((strValue) =>
            {
                //实数
                if (strValue.ToLower().IndexOf("real") >= 0 || strValue.ToLower().IndexOf("double") >= 0 || strValue.ToLower().IndexOf("实数") >= 0)
                {
                    return DataType.Real;
                }
                else if (strValue.ToLower().IndexOf("int") >= 0 || strValue.ToLower().IndexOf("整数") >= 0)
                {
                    return DataType.Int;
                }
                else if (strValue.ToLower().IndexOf("string") >= 0 || strValue.ToLower().IndexOf("字符串") >= 0)
                {
                    return DataType.String;
                }
                else if (strValue.ToLower().IndexOf("bool") >= 0 || strValue.ToLower().IndexOf("boolean") >= 0 || strValue.ToLower().IndexOf("布尔") >= 0)
                {
                    return DataType.Bool;
                }
                return DataType.Real;
            });
            // InOutput is tested first because "inoutput" also contains "output" and would
            // otherwise become Output. Unmatched text, including "none", gives InOutput.
            Func<string, Direction> searchDirection = new Func<string, Direction>((strValue) =>
            {
                //输入输出
                if (strValue.ToLower().IndexOf("inoutput") >= 0 || strValue.ToLower().IndexOf("outinput") >= 0 || strValue.ToLower().IndexOf("输入输出") >= 0 || strValue.ToLower().IndexOf("输出输入") >= 0)
                {
                    return Direction.InOutput;
                }
                //输入
                else if (strValue.ToLower().IndexOf("input") >= 0 || strValue.ToLower().IndexOf("输入") >= 0)
                {
                    return Direction.Input;
                }
                //输出
                else if (strValue.ToLower().IndexOf("output") >= 0 || strValue.ToLower().IndexOf("输出") >= 0)
                {
                    return Direction.Output;
                }
                return Direction.InOutput;
            });

            if (!string.IsNullOrEmpty(strLine) && strLine.Trim().Length > 0)
            {
                string strRow = strLine.Trim();
                // The prefix test ignores case here. A null or blank line, or a line without this
                // prefix, makes the method return null.
                if (strRow.StartsWith("% variable:", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    DataPort dataPort = new DataPort();
                    int len = strRow.Length;
                    // 11 is the length of "% variable:", so the scan starts just after the prefix.
                    int index = 11;
                    List<string> variables = new List<string>();
                    Boolean keyStart = false;
                    //逗号，引号，等号
                    while (index < len)
                    {
                        int firstStarIndex = searchFuncFirrsStart(strRow, index);
                        string key = searchFuncLastWhile(strRow, firstStarIndex);
                        // A token that is "=" or ends with '=' is glued onto the previous entry
                        // and marks the next token as its value. For example, the tokens
                        // "default", "=", "5" become the single entry "default=5".
                        if (key == "=" || key.EndsWith("="))
                        {
                            if (variables.Count == 0)
                            {
                                variables.Add(key);
                            }
                            else
                            {
                                variables[variables.Count - 1] = variables[variables.Count - 1] + key;
                            }
                            keyStart = true;
                        }
                        else if (keyStart || key.StartsWith("="))
                        {
                            variables[variables.Count - 1] = variables[variables.Count - 1] + key;
                            keyStart = false;
                        }
                        else
                        {
                            variables.Add(key);
                        }
                        // The token is never empty, because the scan starts on a non-whitespace
                        // character, so the index always moves forward.
                        index = firstStarIndex + key.Length;
                    }
                    for (int i = 0; i < variables.Count; i++)
                    {
                        string[] strEntries = variables[i].Split('=');
                        // An entry with exactly one '=' is a keyed entry. An entry containing two
                        // or more '=' characters matches neither branch and is ignored.
                        if (strEntries.Length == 2)
                        {
                            switch (strEntries[0].Trim().ToLower())
                            {
                                case "name":
                                    dataPort.Name = strEntries[1].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray()); break;
                                case "type":
                                    dataPort.DataTypes = searchDataType(strEntries[1].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray())); break;
                                // Both spellings of the key set the direction.
                                case "drection":
                                case "direction":
                                    dataPort.Directions = searchDirection(strEntries[1].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray())); break;
                                case "description":
                                    dataPort.Description = strEntries[1].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray()); break;
                                case "units":
                                    dataPort.Units = strEntries[1].Trim().TrimStart('"').TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray()); break;
                                case "default":
                                    dataPort.Value = strEntries[1].Trim().TrimStart('"').TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray());
                                    break;
                            }
                        }
                        else if (strEntries.Length == 1)
                        {
                            // Bare entries are mapped by their position in the list. "% variable:
                            // x int input" gives Name x, Int and Input, and bare entries from the
                            // fourth onward are ignored.
                            if (i == 0)
                            {
                                dataPort.Name = strEntries[0].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray());
                            }
                            else if (i == 1)
                            {
                                dataPort.DataTypes = searchDataType(strEntries[0].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray()));
                            }
                            else if (i == 2)
                            {
                                dataPort.Directions = searchDirection(strEntries[0].Trim().TrimStart(@"""“”".ToArray()).TrimEnd(@"""“”".ToArray()));
                            }
                        }
                    }
                    // Any field not found in the line keeps its default: String type, None
                    // direction and null strings.
                    return dataPort;
                }
            }
            return null;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The name is quoted and the enum names are lowercased, for example "% variable: \"x\"
            // int input ", which Parsing reads back positionally.
            stringBuilder.Append($"% variable: \"{Name}\" {this.DataTypes.ToString().ToLower()} {this.Directions.ToString().ToLower()} ");
            if (!string.IsNullOrEmpty(Value))
            {
                // The default value is written without quotes, while description and units are
                // quoted. Empty fields are left out.
                stringBuilder.Append($"default = {this.Value.Trim()} ");
            }
            if (!string.IsNullOrEmpty(this.Description))
            {
                stringBuilder.Append($"description = \"{this.Description.Trim()}\" ");
            }
            if (!string.IsNullOrEmpty(this.Units))
            {
                stringBuilder.Append($"units = \"{this.Units.Trim()}\"");
            }
            return stringBuilder.ToString();
        }
    }
}
