/*
 * Turns one script line into C# text that reads and writes script variables through a dictionary
 * referenced as @vars, with names missing there read from PinParameters. The line is tokenised,
 * cut into statements at each semicolon, and each statement is reparsed and routed by its text:
 * "++" to the increment translator, "--" to the decrement translator, everything else to the
 * general one. Each translator adds variable names to Parameters and appends its output to
 * TargetLineText, while errors from all statements are gathered and joined under one heading that
 * quotes the source line. The runtime type of each value in vars decides which Parse call the
 * output uses.
 */
using BelreVan.ScriptExcute.Component;
using BelreVan.ScriptExcute.Component.Implementation;
using BelreVan.ScriptExcute.InternalExtendScript;
using System.Collections.Generic;

namespace BelreVan.ScriptExcute.SESL
{
    /// <summary>
    /// 行转换。
    /// </summary>
    internal class LineTranslate
    {
        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="strLine">脚本行文本。</param>
        public LineTranslate(string strLine)
        {
            SrcLineText = strLine;
        }

        /// <summary>
        /// 待转换的行代码。
        /// </summary>
        public string SrcLineText { get; private set; }

        /// <summary>
        /// 转换成功后返回的行代码。
        /// </summary>
        public string TargetLineText { get; private set; } = string.Empty;

        /// <summary>
        /// Consulted only for plain names missing from vars; reads of them are written out as
        /// PinParameters[...] expressions, so the generated code refers to a dictionary of that
        /// name.
        /// </summary>
        public Dictionary<string, object> PinParameters { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// 过程调用中的实参参数。
        /// </summary>
        public List<string> Parameters { get; private set; } = new List<string>();

        /// <summary>
        /// 尝试将当前的SrcLineText转换成目标运行平台的语言。
        /// </summary>
        /// <param name="errinfo">转换失败的信息。</param>
        /// <returns>true成功，false失败.</returns>
        public bool TryTranslate(Dictionary<string, object> vars, out string errinfo)
        {
            // A null or empty line succeeds at once with an empty message and no output.
            if (!string.IsNullOrEmpty(SrcLineText))
            {
                // errinfo starts as the parser's message, and each failing statement appends its
                // own lines ending in "\r\n".
                var components = RawParser.Parse(SrcLineText, out errinfo);

                // Statement failures clear this; the final result also needs the first parse to be
                // non-null.
                bool noError = true;

                if (components != null)
                {
                    // For "int a=1;a++;" this gives "int a=1;" and "a++;", each handled separately
                    // below.
                    var linusCodeList = ParsingLines(components); //将解析后的正常语句或错误语句分离

                    foreach (var linuscode in linusCodeList)
                    {
                        // Each statement is parsed again on its own; a null result records its
                        // message and fails the line, while the other statements are still
                        // processed.
                        var components1 = RawParser.Parse(linuscode, out var grammarMsg);
                        if (components1 != null)
                        {
                            // "++" is tested before "--", so a statement holding both goes to the
                            // increment translator.
                            if (linuscode.Contains("++"))
                            {
                                string convertString;
                                List<string> errorStrings;
                                if(TryTranslateSelfPlusString(vars, linuscode, out convertString, out errorStrings))
                                {
                                    // Outputs are concatenated in order with no separator; each
                                    // carries its own ";" or ")" from the source.
                                    TargetLineText += convertString;
                                }
                                else
                                {
                                    foreach (var err in errorStrings)
                                    {
                                        errinfo += (err + "\r\n");
                                    }
                                    noError = false;
                                }
                            }
                            else if (linuscode.Contains("--"))
                            {
                                string convertString;
                                List<string> errorStrings;
                                if (TryTranslateSelfMinusString(vars, linuscode, out convertString, out errorStrings))
                                {
                                    TargetLineText += convertString;
                                }
                                else
                                {
                                    foreach (var err in errorStrings)
                                    {
                                        errinfo += (err + "\r\n");
                                    }
                                    noError = false;
                                }
                            }
                            else
                            {
                                string convertString;
                                List<string> errorStrings;
                                if (TryTranslateOtherString(vars, linuscode, out convertString, out errorStrings))
                                {
                                    TargetLineText += convertString;
                                }
                                else
                                {
                                    foreach (var err in errorStrings)
                                    {
                                        errinfo += (err + "\r\n");
                                    }
                                    noError = false;
                                }
                            }
                        }
                        else
                        {
                            noError = false;
                            errinfo += (grammarMsg + "\r\n");
                        }
                    }

                }
                else // 语法错误
                {
                    noError = false;//errinfo以SESL中的原错误信息为准。
                }
                // The heading is added only when the message is longer than a bare "\r\n"; the
                // Remove then drops the last "\r\n" left by the loops above.
                if (!noError && errinfo.Length > 2)
                {
                    errinfo = "代码[" + SrcLineText + "]转换出错：\r\n" + errinfo;
                    //将末尾的"\r\n"从errinfo中去掉
                    errinfo = errinfo.Remove(errinfo.Length - 2, 2); 
                }
                // A failed first parse yields false even when no message was gathered.
                return components != null && noError;
            }
            else
            {
                errinfo = string.Empty;
                return true; //添加判断，可以去除注释行和空格行
            }
        }

        /// <summary>
        /// 将解析后的正常语句或错误语句分离
        /// </summary>
        /// <param name="cc"></param>
        /// <returns>将正常语句或错误语句分离的代码数组</returns>
        private List<string> ParsingLines(List<IComponent> cc)
        {
            // Rebuilds statement text from token texts, ending a statement at each Semicolon token
            // and flushing the remainder at the last token, so a line ending in ";" adds no empty
            // entry and an empty token list gives an empty list.
            var result = new List<string>();

            string one_line_code = string.Empty;

            for (int i = 0; i < cc.Count; i++)
            {
                one_line_code += cc[i].Text;

                if (cc[i].Type == ComponentType.DeclareType)
                {
                    one_line_code += " "; //由于自写的解析页面会把关键字后面的空字符解析去，因此这里需要添加空字符串，否则即使语句解析正确，但生成的代码运行时会报错，这在int a和列表声明时表现得比较突出
                }

                if (cc[i].Type == ComponentType.Semicolon)
                {
                    // The semicolon stays with its statement, and Trim removes space carried over
                    // after the previous one.
                    result.Add(one_line_code.Trim());
                    one_line_code = string.Empty; //一行正常语句遇到分号结束
                }
                else if (i==cc.Count-1)
                {
                    // A tail without a semicolon still becomes a statement: "a=1;b=2" yields
                    // ["a=1;", "b=2"].
                    result.Add(one_line_code.Trim()); 
                }
                
            }

            return result;
        }

        /// <summary>
        /// 对++语句进行转换
        /// </summary>
        /// <param name="vars">一个语义块的全部变量参数集合</param>
        /// <param name="sourceString">源字符串数组</param>
        /// <param name="targetString">目标字符串数组</param>
        /// <param name="errorStrings">错误字符串数组</param>
        private bool TryTranslateSelfPlusString(Dictionary<string, object> vars, string sourceString,out string targetString,out List<string> errorStrings)
        {
            // Example: "x++;" with an int x in vars becomes
            // @vars["x"]=int.Parse(@vars["x"].ToString())+1; which reads the boxed value through
            // its text, adds one and stores the result back.
            targetString = string.Empty;
            errorStrings = new List<string>();

            var gg = sourceString.Split(new string[] { "++" }, System.StringSplitOptions.RemoveEmptyEntries);//自加符号语句中，如果存在连加符号语句中，那么它后面要么是分号，要么是单括号，要么什么都没有

            // && binds tighter than ||, so this accepts either two pieces where the second is
            // exactly ";" or ")", or one piece ending in one of them. "x++;" gives ["x", ";"] and
            // "++x;" gives ["x;"], both accepted; a bare "x++" gives ["x"] and is rejected with
            // the syntax message.
            if (gg.Length == 2 && (gg[1] == ";" || gg[1] == ")") || (gg.Length == 1 && (gg[0].EndsWith(";") || gg[0].EndsWith(")"))))
            {
                // Only ";" is trimmed before reparsing, so the piece must reduce to a single name;
                // "x++)" passes, while "++x)" leaves "x)" and fails the check below.
                var components = RawParser.Parse(gg[0].TrimEnd(';'),out var grammarMsg);

                if (components != null)
                {
                    // Anything other than one Variable token, such as "a+b" in "a+b++;", is
                    // reported as a syntax error.
                    if (components.Count == 1 && components[0].Type == ComponentType.Variable)
                    {
                        if (components[0].Text.Contains("@"))//@变量表示全局变量
                        {
                            #region tatget
                            // The "@" is removed before lookup, so "@x" and "x" address the same
                            // vars entry and produce the same output.
                            string var_name = components[0].Text.Replace("@", string.Empty);
                            
                            // The name is listed before the lookup, so an undefined "@" name still
                            // appears in Parameters.
                            if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                            if (vars.ContainsKey(var_name))
                            {
                                // Only the short type name of the stored value is compared: an int
                                // selects integer parsing and +1, a double selects double parsing
                                // and +1.0.
                                if (vars[var_name].GetType().Name == typeof(int).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=int.Parse(@vars[\"" + var_name + "\"].ToString())+1";
                                    // A ")" after the operator takes the place of the ";" in the
                                    // output.
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else if (vars[var_name].GetType().Name == typeof(double).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=double.Parse(@vars[\"" + var_name + "\"].ToString())+1.0";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else
                                {
                                    // Any other stored type, bool or string for example, cannot be
                                    // incremented; the statement produces no output.
                                    var err = "全局变量" + var_name + "类型不支持++";
                                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                                }
                            }
                            else
                            {
                                // A "@" name must exist in vars; the plain-name branch below is
                                // more lenient.
                                var err = "全局变量" + var_name + "未定义";
                                if (!errorStrings.Contains(err)) errorStrings.Add(err);
                            }
                            #endregion
                        }
                        else
                        {
                            string var_name = components[0].Text;

                            if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                            if (vars.ContainsKey(var_name))
                            {
                                if (vars[var_name].GetType().Name == typeof(int).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=int.Parse(@vars[\"" + var_name + "\"].ToString())+1";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else if (vars[var_name].GetType().Name == typeof(double).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=double.Parse(@vars[\"" + var_name + "\"].ToString())+1.0";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else
                                {
                                    var err = "全局变量" + var_name + "类型不支持++";
                                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                                }
                            }
                            else
                            {
                                // A plain name missing from vars is passed through as the whole
                                // statement, so "i++;" stays as written and is compiled as
                                // ordinary C#.
                                targetString = sourceString;
                            }
                        }
                    }
                    else
                    {
                        var err = "不符合++语法规范";
                        if (!errorStrings.Contains(err)) errorStrings.Add(err);
                    }
                }
                else
                {
                    // A null parser message still leaves one empty entry, so the method reports
                    // failure.
                    var err = grammarMsg != null? grammarMsg : "";
                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                }
            }
            else
            {
                var err = "不符合++语法规范";
                if (!errorStrings.Contains(err)) errorStrings.Add(err);
            }

            // On every failure path targetString is still empty.
            return errorStrings.Count == 0;
        }

        /// <summary>
        /// 对--语句进行转换
        /// </summary>
        /// <param name="vars">一个语义块的全部变量参数集合</param>
        /// <param name="sourceString">源字符串数组</param>
        /// <param name="targetString">目标字符串数组</param>
        /// <param name="errorStrings">错误字符串数组</param>
        private bool TryTranslateSelfMinusString(Dictionary<string, object> vars, string sourceString, out  string targetString, out List<string> errorStrings)
        {
            // Mirrors the "++" translator with "--", -1 and -1.0: "n--;" with a double n becomes
            // @vars["n"]=double.Parse(@vars["n"].ToString())-1.0; and only statements without "++"
            // reach here.
            targetString = string.Empty;
            errorStrings = new List<string>();

            // Pieces follow the same rule as for "++": "x--;" gives ["x", ";"], "--x;" gives
            // ["x;"], and a bare "x--" is rejected.
            var gg = sourceString.Split(new string[] { "--" }, System.StringSplitOptions.RemoveEmptyEntries);//自减符号语句中，如果存在连减符号语句中，那么它后面要么是分号，要么是单括号，要么什么都没有

            if (gg.Length == 2 && (gg[1] == ";" || gg[1] == ")") || (gg.Length == 1 && (gg[0].EndsWith(";") || gg[0].EndsWith(")"))))
            {
                // Trimming the ";" lets "x--;" and "--x;" both reduce to the single token x.
                var components = RawParser.Parse(gg[0].TrimEnd(';'), out var grammarMsg);

                if (components != null)
                {
                    // Anything other than one Variable token is a syntax error.
                    if (components.Count == 1 && components[0].Type == ComponentType.Variable)
                    {
                        if (components[0].Text.Contains("@"))//@变量表示全局变量
                        {
                            #region tatget
                            string var_name = components[0].Text.Replace("@", string.Empty);

                            // Listed before the lookup, as in the increment path.
                            if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                            if (vars.ContainsKey(var_name))
                            {
                                // Type test by short name: int gives integer parsing with -1,
                                // double gives double parsing with -1.0.
                                if (vars[var_name].GetType().Name == typeof(int).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=int.Parse(@vars[\"" + var_name + "\"].ToString())-1";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else if (vars[var_name].GetType().Name == typeof(double).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=double.Parse(@vars[\"" + var_name + "\"].ToString())-1.0";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else
                                {
                                    // Other stored types cannot be decremented and yield no
                                    // output.
                                    var err = "全局变量" + var_name + "类型不支持--";
                                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                                }
                            }
                            else
                            {
                                // An undefined "@" name is an error here too.
                                var err = "全局变量" + var_name + "未定义";
                                if (!errorStrings.Contains(err)) errorStrings.Add(err);
                            }
                            #endregion
                        }
                        else
                        {
                            // Once found in vars, a plain name gets the same output as its "@"
                            // form.
                            string var_name = components[0].Text;

                            if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                            if (vars.ContainsKey(var_name))
                            {
                                if (vars[var_name].GetType().Name == typeof(int).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=int.Parse(@vars[\"" + var_name + "\"].ToString())-1";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else if (vars[var_name].GetType().Name == typeof(double).Name)
                                {
                                    targetString = "@vars[\"" + var_name + "\"]=double.Parse(@vars[\"" + var_name + "\"].ToString())-1.0";
                                    if ((gg.Length == 2 && gg[1] == ")") || (gg.Length == 1 && gg[0].EndsWith(")")))
                                    {
                                        targetString += ")"; //如果有括号结尾要保留括号
                                    }
                                    else
                                    {
                                        targetString += ";"; //如果不是以括号结尾则以分号结尾
                                    }
                                }
                                else
                                {
                                    var err = "全局变量" + var_name + "类型不支持--";
                                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                                }
                            }
                            else
                            {
                                // An unknown plain name is left unchanged for the C# compiler.
                                targetString = sourceString;
                            }
                        }
                    }
                    else
                    {
                        var err = "不符合--语法规范";
                        if (!errorStrings.Contains(err)) errorStrings.Add(err);
                    }
                }
                else
                {
                    // A null parser message still leaves one empty entry, so failure is reported.
                    var err = grammarMsg!=null?grammarMsg:"";
                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                }
            }
            else
            {
                var err = "不符合--语法规范";
                if (!errorStrings.Contains(err)) errorStrings.Add(err);
            }

            // As with "++", targetString stays empty on every failure path.
            return errorStrings.Count == 0;
        }

        /// <summary>
        /// 对其他语句进行转换
        /// </summary>
        /// <param name="vars">一个语义块的全部变量参数集合</param>
        /// <param name="sourceString">源字符串数组</param>
        /// <param name="targetString">目标字符串数组</param>
        /// <param name="errorStrings">错误字符串数组</param>
        private bool TryTranslateOtherString(Dictionary<string, object> vars, string sourceString, out string targetString, out List<string> errorStrings)
        {
            // Rewrites a statement token by token: variable tokens become dictionary reads or
            // writes, the type word real becomes double, declared type words get a trailing space,
            // and all other tokens are copied unchanged.
            targetString = string.Empty;
            errorStrings = new List<string>();

            //其他语句中一定不包含自加和自减运算
            var components = RawParser.Parse(sourceString, out var grammarMsg);
            if(components != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < components.Count; i++)
                {
                    switch (components[i].Type)
                    {
                        case ComponentType.Variable:

                            #region target1
                            // Both "@name" and a plain name look in vars first; only the plain
                            // form falls back to PinParameters, the function table, pi and e.
                            if (components[i].Text.Contains("@"))//@变量表示全局变量
                            {
                                string var_name = components[i].Text.Replace("@", string.Empty);

                                if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                                // An "@" name missing from vars is an error, while a plain name
                                // found nowhere is copied unchanged.
                                if (vars.ContainsKey(var_name))
                                {
                                    // Decides whether this token is being assigned to: a target
                                    // gets the raw slot, a read gets a typed conversion.
                                    bool isLeftValue = false;
                                    try
                                    {
                                        // Removes the texts of the earlier tokens from the front,
                                        // so s starts at this token, provided those texts spell
                                        // out the start of sourceString exactly.
                                        string s = sourceString;
                                        for (int j = 0; j < i; j++)
                                        {
                                            s=s.Remove(0,components[j].Text.Length);
                                        }
                                        int n= s.IndexOf("=");
                                        // Trace with "y=y+1;" and an int y: for the first y, s is
                                        // the whole text, n is 1 and the part before "=" is "y",
                                        // so y is a target; for the second y, s is "y+1;" with no
                                        // "=", so y is read, giving
                                        // @vars["y"]=int.Parse(@vars["y"].ToString())+1;. Trailing
                                        // compound-operator characters and then spaces are trimmed
                                        // first, so "y+=2" and "y = 2" also mark y.
                                        if(n>0 && s.Substring(0, n).TrimEnd('+', '-', '*', '/', '%', '&', '|', '^').TrimEnd() == components[i].Text)
                                        {
                                            // Rules out "==" by the next character and "!=", ">=",
                                            // "<=" by the previous one; n>0 keeps n-1 in range,
                                            // and a "=" that ends the string makes Substring(n+1,
                                            // 1) throw, which the catch turns into a read.
                                            if ("=" != s.Substring(n + 1, 1) && "!" != s.Substring(n - 1, 1) && ">" != s.Substring(n - 1, 1) && "<" != s.Substring(n - 1, 1))
                                            {
                                                isLeftValue = true;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        isLeftValue = false;
                                    }

                                    if (isLeftValue)
                                    {
                                        // The raw slot lets the generated statement store straight
                                        // into the dictionary.
                                        sb.Append("@vars[\"" + var_name + "\"]");
                                    }
                                    else
                                    {
                                        // Reads are converted by the type of the value held in
                                        // vars at translation time: int.Parse, double.Parse or
                                        // bool.Parse, and ToString() for any other type, so a
                                        // string value is read as text.
                                        if (vars[var_name].GetType().Name == typeof(int).Name)
                                        {
                                            sb.Append("int.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else if (vars[var_name].GetType().Name == typeof(double).Name)
                                        {
                                            sb.Append("double.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else if (vars[var_name].GetType().Name == typeof(bool).Name)
                                        {
                                            sb.Append("bool.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else
                                        {
                                            sb.Append("@vars[\"" + var_name + "\"].ToString()");
                                        }
                                    }
                                }
                                else
                                {
                                    var err = "全局变量" + var_name + "未定义";
                                    if (!errorStrings.Contains(err)) errorStrings.Add(err);
                                }
                            }
                            else
                            {
                                string var_name = components[i].Text;

                                // Every plain Variable token is listed before the lookups,
                                // including names that turn out to be functions, pi or e.
                                if (!Parameters.Contains(var_name)) Parameters.Add(var_name);

                                if (vars.ContainsKey(var_name))
                                {
                                    bool isLeftValue = false;
                                    try
                                    {
                                        string s = sourceString;
                                        for (int j = 0; j < i; j++)
                                        {
                                            s = s.Remove(0, components[j].Text.Length);
                                        }
                                        int n = s.IndexOf("=");
                                        if (n > 0 && s.Substring(0, n).TrimEnd('+', '-', '*', '/', '%', '&', '|', '^').TrimEnd() == components[i].Text)
                                        {
                                            if ("=" != s.Substring(n + 1, 1) && "!" != s.Substring(n - 1, 1) && ">" != s.Substring(n - 1, 1) && "<" != s.Substring(n - 1, 1))
                                            {
                                                isLeftValue = true;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        isLeftValue = false;
                                    }

                                    if (isLeftValue)
                                    {
                                        sb.Append("@vars[\"" + var_name + "\"]");
                                    }
                                    else
                                    {
                                        if (vars[var_name].GetType().Name == typeof(int).Name)
                                        {
                                            sb.Append("int.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else if (vars[var_name].GetType().Name == typeof(double).Name)
                                        {
                                            sb.Append("double.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else if (vars[var_name].GetType().Name == typeof(bool).Name)
                                        {
                                            sb.Append("bool.Parse(@vars[\"" + var_name + "\"].ToString())");
                                        }
                                        else
                                        {
                                            sb.Append("@vars[\"" + var_name + "\"].ToString()");
                                        }
                                    }
                                    
                                }
                                //加入全局变量解析==============================================================
                                else if (PinParameters != null && PinParameters.ContainsKey(var_name))
                                {
                                    // Pin values are only read here, never assigned; conversions
                                    // follow their stored type as for vars, and a dictionary value
                                    // is rendered with TransToString.
                                    if (PinParameters[var_name].GetType().Name == typeof(int).Name)
                                    {
                                        sb.Append("int.Parse(PinParameters[\"" + var_name + "\"].ToString())");
                                    }
                                    else if (PinParameters[var_name].GetType().Name == typeof(double).Name)
                                    {
                                        sb.Append("double.Parse(PinParameters[\"" + var_name + "\"].ToString())");
                                    }
                                    else if (PinParameters[var_name].GetType().Name == typeof(bool).Name)
                                    {
                                        sb.Append("bool.Parse(PinParameters[\"" + var_name + "\"].ToString())");
                                    }
                                    else if(PinParameters[var_name].GetType().Name==typeof(Dictionary<string,object>).Name)
                                    {
                                        sb.Append("((Dictionary<string, object>)PinParameters[\"" + var_name + "\"]).TransToString()");
                                    }
                                    else
                                    {
                                        sb.Append("PinParameters[\"" + var_name + "\"].ToString()");
                                    }
                                }
                                //===========================================================================
                                else if (ScriptUnits.FunctionDictionary.ContainsKey(components[i].Text))
                                {
                                    // A name in ScriptUnits.FunctionDictionary is replaced by the
                                    // text it maps to; vars and pins are checked first, so a
                                    // variable with the same name wins.
                                    sb.Append(ScriptUnits.FunctionDictionary[components[i].Text]);
                                }
                                else if (components[i].Text == "pi")
                                {
                                    // pi and e come last, so a vars entry or pin named e shadows
                                    // Math.E.
                                    sb.Append("Math.PI");
                                }
                                else if (components[i].Text == "e")
                                {
                                    sb.Append("Math.E");
                                }
                                else
                                {
                                    // Names found nowhere are copied as written and left to the C#
                                    // compiler.
                                    sb.Append(components[i].Text);
                                }
                            }
                            #endregion
                            break;
                        case ComponentType.DeclareType:

                            if (components[i].Text == "real") //real代表类型，在代码里要写成double
                            {
                                sb.Append("double");
                            }
                            else
                            {
                                sb.Append(components[i].Text);
                            }
                            break;
                        default:
                            sb.Append(components[i].Text);
                            break;
                    }

                    if (components[i].Type == ComponentType.DeclareType) //特殊词汇后面的空格需保留
                        sb.Append(" ");
                }

                // Example: "z=@x*2;" with an int x and no z anywhere gives
                // z=int.Parse(@vars["x"].ToString())*2;.
                targetString = sb.ToString();
            }
            else
            {
                var err = grammarMsg != null ? grammarMsg : "";
                if (!errorStrings.Contains(err)) errorStrings.Add(err);
            }

            return errorStrings.Count == 0;
        }
    }
}
