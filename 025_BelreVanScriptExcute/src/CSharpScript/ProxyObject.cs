/*
 * Calls exported functions of a native library whose path is set by LoadAssembly, with no
 * compile-time declaration of those functions. Each ExecuteAction and ExecuteFunc overload packs
 * its arguments and their generic types into two parallel arrays and hands them to ActionInvoke.
 * ActionInvoke emits a fresh in-memory P/Invoke method with that name and signature and invokes
 * it. Failures come back as a false return with the message in the caller's StringBuilder, not as
 * exceptions. LoadAssembly has to be called first; until then dllFullPathName is null, and every
 * call fails with false.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;

namespace BelreVan.ScriptExcute.CSharpScript
{
    internal sealed class ProxyObject : MarshalByRefObject
    {
        private System.Reflection.Assembly assembly = null;
        private string curPath;
        private string dllFullPathName;

        public ProxyObject()
        {
            curPath = System.Reflection.Assembly.GetCallingAssembly().CodeBase.TrimStart("file://".ToCharArray());
        }
        public void LoadAssembly(string dllPathName)
        {
            assembly = System.Reflection.Assembly.LoadFile(curPath);
            // Keeps the native library path for ActionInvoke, and every call goes to this one
            // library until LoadAssembly is called again. A leading "file://" prefix is removed,
            // together with any slashes that follow it; other paths are kept as given.
            dllFullPathName = dllPathName.StartsWith("file://", StringComparison.Ordinal) ? dllPathName.Substring(7).TrimStart('/') : dllPathName;
        }

        /// <summary>
        /// A null lease keeps a cross-domain proxy to this object valid for the life of its
        /// application domain, instead of letting it expire after the default lease time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }


        /// <summary>
        /// Calls a native function that takes no arguments and returns nothing. No return type is
        /// passed, so the emitted method is void. Returns true once the call comes back, and false
        /// with a message otherwise. strError must not be null; its earlier contents are cleared,
        /// not appended to.
        /// </summary>
        public bool ExecuteAction(string strFuncName, StringBuilder strError)
        {
            // A null or empty name is rejected before anything is emitted, and strError gets a
            // fixed message.
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                // Every overload passes Cdecl, so the native export has to use that calling
                // convention.
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { }, new Type[] { });
                return true;
            }
            catch (Exception e)
            {
                // Failures from emitting, resolving or running the function all end here; only the
                // exception's message is kept.
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Parameter types come from the generic arguments, not from the runtime values. For
        /// example, ExecuteAction&lt;int&gt;("f", err, 5) declares and calls void f(int). An
        /// argument typed as object would declare an object parameter and be marshalled as one.
        /// </summary>
        public bool ExecuteAction<T1>(string strFuncName, StringBuilder strError,T1 t1)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] {t1 }, new Type[] { typeof(T1) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Two-argument form. The value array and the type array keep the same order, so t1 is the
        /// first native parameter: &lt;int,double&gt; declares void f(int, double).
        /// </summary>
        public bool ExecuteAction<T1,T2>(string strFuncName, StringBuilder strError,T1 t1,T2 t2)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1,t2}, new Type[] { typeof(T1),typeof(T2)});
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Three-argument form. The flow is the same, and position i of the value array is
        /// marshalled with the type at position i of the type array.
        /// </summary>
        public bool ExecuteAction<T1,T2,T3>(string strFuncName, StringBuilder strError,T1 t1,T2 t2,T3 t3)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1,t2,t3 }, new Type[] { typeof(T1), typeof(T2),typeof(T3) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Four-argument form. It goes straight to the call, so a null or empty name reaches
        /// ActionInvoke, and that exception's message is what ends up in strError.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3,T4>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3,T4 t4)
        {
            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Five-argument form. It checks the name first, like the shorter overloads, and declares a
        /// void native function with five parameters typed T1 to T5.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4,T5>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4,T5 t5)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4,t5 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Six-argument form. The same check, call and error path apply; only the two arrays grow
        /// to six entries each.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4, T5,T6>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5,T6 t6)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5 ,t6}, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5),typeof(T6) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Seven-argument form. The return type is still void; use the ExecuteFunc overloads when
        /// the native function returns a value.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6,T7 t7)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5,t6,t7 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6),typeof(T7) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Eight-argument form. Arguments are marshalled by their static generic types, so a string
        /// parameter uses CharSet.Auto as chosen in ActionInvoke.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7,T8>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6,T7 t7, T8 t8)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6,t7, t8 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6),typeof(T7), typeof(T8) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Nine-argument form, otherwise identical. The value and type arrays must stay the same
        /// length, or the emitted signature and the argument list will not match.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7,T8,T9>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6,T7 t7,T8 t8,T9 t9)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6, t7,t8, t9 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7),typeof(T8), typeof(T9)});
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Ten-argument form, the largest ExecuteAction overload. Native functions with more
        /// parameters cannot be reached through this class.
        /// </summary>
        public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8, T9,T10>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9,T10 t10)
        {
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8), typeof(T9), typeof(T10) });
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        

        /// <summary>
        /// No-argument function with a result. typeof(TResult) becomes the native return type and
        /// the boxed return value is cast back; for example, ExecuteFunc&lt;int&gt;("count", err,
        /// out n) declares int count(). result is set to default(TResult) first, so it has a value
        /// on every false return.
        /// </summary>
        public bool ExecuteFunc<TResult>(string strFuncName, StringBuilder strError, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                 // If the cast fails, the exception is caught below and result keeps its default
                 // value.
                 result= (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { }, new Type[] { }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// One argument plus a result. For example, ExecuteFunc&lt;double,double&gt;("sq", err,
        /// 3.0, out r) declares double sq(double) and, on success, stores the returned double in r.
        /// </summary>
        public bool ExecuteFunc<T1,TResult>(string strFuncName, StringBuilder strError,T1 t1,out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1 }, new Type[] { typeof(T1) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Two arguments plus a result. For example, &lt;int,int,int&gt; with 2 and 3 declares int
        /// f(int, int) and puts whatever it returns into result.
        /// </summary>
        public bool ExecuteFunc<T1,T2,TResult>(string strFuncName, StringBuilder strError, T1 t1,T2 t2,out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1,t2}, new Type[] { typeof(T1), typeof(T2) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Three arguments plus a result. TResult is always the last generic argument, and it is
        /// used only for the return type.
        /// </summary>
        public bool ExecuteFunc<T1,T2,T3,TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2,T3 t3, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("接口函数为空!");
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1,t2,t3 }, new Type[] { typeof(T1), typeof(T2),typeof(T3) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;
                
                    strErrInfo = string.Format("发生异常: {0}", e.Message);
                

                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Four arguments plus a result. Unlike the four-argument ExecuteAction, this overload
        /// checks the name before calling.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3,T4, TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3,T4 t4, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3,t4 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Five arguments plus a result. On any failure the method returns false, result stays
        /// default(TResult), and strError holds the message.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4,T5, TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4,t5 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Six arguments plus a result, built in the same way as the smaller overloads: values and
        /// types in matching positions, with TResult passed separately.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4, T5,T6, TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4,t5,t6 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) ,typeof(T6)}, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Seven arguments plus a result. A fresh dynamic module is emitted for this single call,
        /// just as for every other overload.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7,TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6,t7 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6),typeof(T7) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Eight arguments plus a result. The returned object is unboxed or cast to TResult, so the
        /// declared return type must match what the native function gives back.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7,T8,TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7,T8 t8, out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6,t7,t8 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6),typeof(T7),typeof(T8) }, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }

        /// <summary>
        /// Nine arguments plus a result, otherwise identical to the forms above.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9,TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9,out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6, t7, t8,t9 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8),typeof(T9)}, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }
        /// <summary>
        /// Ten arguments plus a result, the largest ExecuteFunc overload.
        /// </summary>
        public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10,TResult>(string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9,T10 t10,out TResult result)
        {
            result = default(TResult);
            if (string.IsNullOrEmpty(strFuncName))
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("接口函数为空!");


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }

            try
            {
                result = (TResult)ActionInvoke(strFuncName, CallingConvention.Cdecl, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9,t10 }, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8), typeof(T9),typeof(T10)}, typeof(TResult));
                return true;
            }
            catch (Exception e)
            {
                string strErrInfo = string.Empty;

                strErrInfo = string.Format("发生异常: {0}", e.Message);


                strError.Clear();
                strError.Append(strErrInfo);
                return false;
            }
        }


        /// <summary>
        /// Builds a P/Invoke stub at run time and calls it once. Nothing is cached. Each call
        /// defines a new dynamic assembly and module named InnerInvoke, and declares a static
        /// global method bound to the export named name in dllFullPathName. It then finalizes the
        /// module and invokes the method with InputArray. A null ReturnType gives a void method
        /// whose call yields null.
        /// </summary>
        private object ActionInvoke(string name, System.Runtime.InteropServices.CallingConvention calling, object[] InputArray, Type[] InputType, Type ReturnType = null)
        {
            try
            {
                //根据config信息动态添加类型，函数
                string dllGeneratorName = "InnerInvoke";
                AssemblyName myAssemblyName = new AssemblyName(dllGeneratorName);
                // Run access means the assembly can be executed but not saved to disk.
                AssemblyBuilder myAssemble = AssemblyBuilder.DefineDynamicAssembly(myAssemblyName, AssemblyBuilderAccess.Run);
                ModuleBuilder myModule = myAssemble.DefineDynamicModule(dllGeneratorName);
                // Public (6), FamANDAssem (2) and Family (4) share the member-access bits, so
                // their OR is still 6 and the method is public. The managed side uses the standard
                // convention, the native side the one passed in calling, and CharSet.Auto picks
                // Unicode string marshalling on current Windows.
                MethodBuilder myMethod = myModule.DefinePInvokeMethod(name, dllFullPathName,
                    MethodAttributes.Public |
                    MethodAttributes.Static |
                    MethodAttributes.FamANDAssem |
                    MethodAttributes.Family |
                    MethodAttributes.PinvokeImpl,
                    CallingConventions.Standard, ReturnType, InputType,
                    calling, System.Runtime.InteropServices.CharSet.Auto);
                // PreserveSig passes the native return value through unchanged, with no
                // HRESULT-to-exception translation.
                myMethod.SetImplementationFlags(myMethod.GetMethodImplementationFlags() | MethodImplAttributes.PreserveSig);
                // Global methods can only be retrieved after this call, and none can be added to
                // the module afterwards.
                myModule.CreateGlobalFunctions();
                // The module holds only this one method, so the lookup by name cannot be
                // ambiguous.
                MethodInfo myMethodInfo = myModule.GetMethod(name);
                //动态调用函数
                object oRet = myMethodInfo.Invoke(null, InputArray);
                return oRet;
            }
            catch (Exception  ex)
            {
                // Prints the message, then throws the same exception object on to the public
                // overload, which turns it into false and a message in strError.
                Console.WriteLine(ex.Message);
                throw ex;
            }
        }
    }
}
