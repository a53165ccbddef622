/*
 * Wraps calls into a dynamic link library so that each call returns a Boolean and reports any
 * error as text. Load turns a file name into a full path and stores it in dllFullPathName. It
 * looks first at the calling assembly's location and then under the application base directory.
 * Every ExecuteAction and ExecuteFunc overload passes that stored path, the function name and up
 * to ten typed arguments to AppDomainService, which performs the call. Load must run before any
 * Execute call, or the stored path stays String.Empty. On failure each public method clears the
 * caller's StringBuilder, writes one message into it and returns false, and it also turns
 * exceptions into false.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace BelreVan.ScriptExcute.CSharpScript
{
    /// <summary>
    /// 通过 AppDomain 方式 调用 动态链接库里面 的接口函数 类
    /// </summary>
    [Serializable]
    public sealed class DynamicExecutionCLib: IDisposable
    {
        /// <summary>
        /// Full path found by Load and shared by every ExecuteAction and ExecuteFunc overload. It
        /// starts as String.Empty and changes only when Load finds a file, so a failed Load leaves
        /// the previous path in place. Because the class is [Serializable], this path is part of
        /// any serialized copy of the instance.
        /// </summary>
        private String dllFullPathName = String.Empty;

        #region 调用前加载、释放

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="strDllFile">动态链接库文件</param>
        /// <param name="strError">出错信息</param>
        /// <returns></returns>
        public Boolean Load(String strDllFile, StringBuilder strError)
        {
            // strErr is only a scratch string for building the message. strError is what the
            // caller reads, so it must not be null when an error path is taken.
            String strErr = String.Empty;
            // The file name is resolved through GetFullPathName, which returns String.Empty rather
            // than null when neither of its searches finds a match.
            var path = GetFullPathName(strDllFile).TrimStart("file://".ToCharArray());
            // An empty path means the file was not found. The buffer is cleared first, so
            // afterwards it holds only the "interface file does not exist" message.
            if (String.IsNullOrEmpty(path))
            {
                strErr = String.Empty;
                strErr = String.Format("接口文件不存在!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                // The path is stored only after resolution succeeds, and every later Execute call
                // uses it.
                dllFullPathName = path;
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Free has an empty body, because Load does nothing but record a path and so holds nothing
        /// to release.
        /// </summary>
        public void Free()
        { }
        /// <summary>
        /// Returns the first path found for dllFileName, or String.Empty if there is none. It tries
        /// three places in order. First, the calling assembly's own file, if that path ends with
        /// the name (ignoring case). Second, that assembly's directory and all its subdirectories.
        /// Third, the AppDomain base directory and all its subdirectories. For example, with the
        /// calling assembly at C:\app\bin\Host.dll, "Calc.dll" fails the suffix test and is
        /// searched for under C:\app\bin. GetFiles treats the name as a search pattern, so * or ?
        /// in it act as wildcards.
        /// </summary>
        private String GetFullPathName(String dllFileName)
        {
            String executablePath = Assembly.GetCallingAssembly().Location;
            // Lower-casing both sides makes this a case-insensitive suffix test, and Trim is
            // applied only to the requested name. For example, "C:\app\BelreVan.ScriptExcute.DLL"
            // matches "belrevan.scriptexcute.dll".
            if (executablePath.ToLower().EndsWith(dllFileName.ToLower().Trim()))
            {
                return executablePath;
            }
            else
            {
                // Searches the directory tree recursively. The loop below returns on its first
                // element, so only the first entry in GetFiles' order counts, and any other copies
                // deeper in the tree are ignored.
                var files = new FileInfo(executablePath).Directory.GetFiles(dllFileName, SearchOption.AllDirectories);
                foreach (var fileInfo in files)
                {
                    return fileInfo.FullName;
                }

                // Reached only when nothing was found under the calling assembly's directory. The
                // base directory tree is then searched the same way, again taking the first hit.
                String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                String[] aFilePath = Directory.GetFiles(baseDirectory, dllFileName, SearchOption.AllDirectories);
                foreach (String filePath in aFilePath)
                {
                    return filePath;
                }

                // String.Empty, not null, signals "not found", and Load checks for it with
                // String.IsNullOrEmpty.
                return String.Empty;
            }
        }

        #endregion

        #region 调 方法

        /// <summary>
        /// Calls a library function that takes no arguments, by name. Checking happens here and the
        /// call itself happens in AppDomainService.ExecuteAction. That method also receives
        /// strError, and its Boolean result is returned unchanged.
        /// </summary>
        public Boolean ExecuteAction(String strFuncName, StringBuilder strError)
        {
            String strErr = String.Empty;

            // A null or empty name fails before any call is made, leaving the buffer reset to the
            // "interface function is empty" message.
            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                // dllFullPathName holds whatever the last successful Load stored, and is
                // String.Empty if Load never succeeded.
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError);
            }
            catch (Exception e)
            {
                // Any exception that reaches this method becomes false plus "exception occurred:
                // <message>", replacing whatever the buffer held before.
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// One-argument form. t1 is passed with its static type T1 to the matching
        /// AppDomainService.ExecuteAction overload, and the empty-name check and exception handling
        /// are the same as in the form with no arguments.
        /// </summary>
        public Boolean ExecuteAction<T1>(String strFuncName, StringBuilder strError, T1 t1)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Two-argument form. t1 and t2 are forwarded in the order given, and the generic overloads
        /// differ only in how many values they pass on.
        /// </summary>
        public Boolean ExecuteAction<T1, T2>(String strFuncName, StringBuilder strError, T1 t1, T2 t2)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Three-argument form. The call-site order t1, t2, t3 is kept in the call to
        /// AppDomainService.ExecuteAction.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Four-argument form, with the same empty-name check and the same conversion of exceptions
        /// into a message.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Five-argument form. All five values are passed through without inspection or conversion.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Six-argument form, forwarding t1 through t6 in order.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5, T6>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Seven-argument form, forwarding t1 through t7 in order.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5, T6, T7>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Eight-argument form, forwarding t1 through t8 in order.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Nine-argument form, forwarding t1 through t9 in order.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8, T9>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Ten-argument form, the largest this class offers, so a library function with more
        /// parameters cannot be called through it.
        /// </summary>
        public Boolean ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10)
        {
            String strErr = String.Empty;

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteAction(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, t10);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }
        #endregion

        #region 调 函数

        /// <summary>
        /// Calls a library function that returns a value, passing the value back through result
        /// while the Boolean still reports success. C# requires an out parameter to be assigned
        /// before any return, which is why result is set before the empty-name check.
        /// </summary>
        public Boolean ExecuteFunc<TResult>(String strFuncName, StringBuilder strError, out TResult result)
        {
            String strErr = String.Empty;
            // For example, TResult = int gives 0 and TResult = string gives null whenever the
            // method returns early.
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                // result is passed straight through, so on success its value comes from
                // AppDomainService.ExecuteFunc.
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, out result);
            }
            catch (Exception e)
            {
                // On an exception, result holds the default or whatever the callee wrote before
                // throwing, so callers should read it only when true is returned.
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// One argument plus result. TResult is always the last type parameter and the out value
        /// always the last argument.
        /// </summary>
        public Boolean ExecuteFunc<T1, TResult>(String strFuncName, StringBuilder strError, T1 t1, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Two arguments plus result, forwarded in order with the out parameter last.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Three arguments plus result, with the same default assignment and the same error
        /// conversion.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Four arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Five arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Six arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, T6, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Seven arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Eight arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Nine arguments plus result.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        /// <summary>
        /// Ten arguments plus result, the largest ExecuteFunc form.
        /// </summary>
        public Boolean ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(String strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, out TResult result)
        {
            String strErr = String.Empty;
            result = default(TResult);

            if (String.IsNullOrEmpty(strFuncName))
            {
                strErr = String.Empty;
                strErr = String.Format("接口函数为空!");
                strError.Clear();
                strError.Append(strErr);

                return false;
            }

            try
            {
                return AppDomainService.ExecuteFunc(dllFullPathName, strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, out result);
            }
            catch (Exception e)
            {
                strErr = String.Empty;
                strErr = String.Format("发生异常: {0}", e.Message);
                strError.Clear();
                strError.Append(strErr);
                return false;
            }
        }

        #endregion
        #region 回收垃圾

        /// <summary>
        /// Dispose only calls GC.Collect. The instance's only field is a string, so disposing
        /// neither clears dllFullPathName nor stops later Execute calls from using it.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }

        #endregion
    }

}
