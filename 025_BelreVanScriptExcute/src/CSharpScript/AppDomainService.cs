/*
 * Runs a named method from an assembly file inside a temporary application domain and reports
 * success as a bool. Every overload follows the same steps. It creates a new AppDomain and creates
 * a ProxyObject in it from the calling assembly's file. The proxy loads the target DLL and
 * receives the method name, the caller's error buffer and up to ten arguments, and the domain is
 * unloaded in a finally block. ExecuteAction overloads return only the proxy's flag, while
 * ExecuteFunc overloads also hand back a typed value through an out parameter.
 */
using System;
using System.Text;
using System.Reflection;

namespace BelreVan.ScriptExcute.CSharpScript
{
    /// <summary>
    /// Static entry points with no fields, so nothing is kept between calls in this class. The
    /// twenty-two overloads are eleven ExecuteAction and eleven ExecuteFunc forms for zero to ten
    /// arguments, and they differ only in how many values they forward. A change to the create,
    /// load, call and unload steps has to be repeated in each of them to keep them consistent.
    /// </summary>
    sealed class AppDomainService
    {
        /// <summary>
        /// Runs the parameterless method strFuncName from dllFullPathName. It returns the proxy's
        /// own result, or false when any step throws. strError must be a non-null builder owned by
        /// the caller; messages are appended and never cleared here, so reusing one builder across
        /// calls accumulates their lines.
        /// </summary>
        static public bool ExecuteAction(string dllFullPathName, string strFuncName, StringBuilder strError)
        {
            // Declared before the try so the finally block can reach it; it is still null if
            // CreateDomain itself throws, which is why the finally checks for null before
            // unloading.
            AppDomain tmpDomain = null;
            try
            {
                // A new domain is made on every call, and a fresh GUID string gives each one a
                // distinct friendly name, so no two calls through this class produce the same
                // name.
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                // Assembly.GetCallingAssembly returns the assembly of whichever method called
                // ExecuteAction, and its CodeBase is the file the instance is created from inside
                // tmpDomain. The type is looked up by the exact string given, so that file must
                // contain a type with that full name or the call throws and the catch returns
                // false.
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                // Every overload has the proxy load the DLL first and only then asks it to run
                // strFuncName, using the same proxy instance for both calls.
                proxy.LoadAssembly(dllFullPathName);
                // The return expression is evaluated before the finally block runs, so tmpDomain
                // is unloaded only after the proxy call has completed and its flag has been taken.
                return proxy.ExecuteAction(strFuncName,  strError); ;

            }
            catch (Exception ex)
            {
                // Failures are echoed to standard output as well as recorded in strError; only
                // ex.Message is kept, so the stack trace and any inner exception are not recorded.
                Console.WriteLine(ex.Message);
                // With a null strError this line throws a NullReferenceException that leaves the
                // method instead of returning false; the finally block still unloads the domain
                // first.
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                // Runs after a normal return, after the catch, and when the catch itself throws.
                // An exception raised by AppDomain.Unload is not caught here and reaches the
                // caller in place of the boolean.
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                    tmpDomain = null;
                }
            }
        }

        /// <summary>
        /// Same steps as the parameterless overload, forwarding one argument. T1 is inferred at the
        /// call site, for example ExecuteAction(path, "Run", sb, 5) binds T1 to int and passes 5
        /// through to the proxy.
        /// </summary>
        static public bool ExecuteAction<T1>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteAction(strFuncName,strError, t1); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                // The domain is unloaded whether the proxy returned true, returned false or threw,
                // so each call starts from a new domain with nothing loaded from earlier calls.
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// The compiler picks among overloads by argument count and out arguments: two values after
        /// strError with no out argument select this one, with T1 and T2 inferred from those
        /// values.
        /// </summary>
        static public bool ExecuteAction<T1, T2>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                // The arguments are passed to the proxy in the order the caller gave them; nothing
                // here reorders or converts them.
                return proxy.ExecuteAction(strFuncName,strError, t1,t2); ;
           
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Three-argument form. The three values are forwarded unchanged after strError, and the
        /// shared create, load, call and unload steps are unchanged too.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                // Any type or count mismatch between these values and the target method's
                // parameters is not checked in this class; an exception from the proxy is turned
                // into false by the catch below.
                return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3); ;
             }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Four-argument form. Like every ExecuteAction overload it returns false for any exception
        /// thrown by the domain, proxy creation, loading or the call, after appending the message
        /// to strError.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Five-argument form; the steps match the parameterless overload and only the forwarded
        /// values differ.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                // A true or false returned by the proxy without an exception is passed straight
                // back; a false from here leaves strError unchanged by this class, since only the
                // catch appends to it.
                return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Six-argument form, following the same create, load, call and unload steps as the others.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5, T6>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5, t6); ;
            }
            catch (Exception ex)
            {
                // The console line and the strError line carry the same text, so the two outputs
                // always match for a given failure.
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Seven-argument form; a fresh domain is still built even when the same DLL was used by
        /// the previous call, since no domain or proxy is cached.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Eight-argument form, forwarding t1 to t8 in order after strError.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Nine-argument form; identical flow to the other ExecuteAction overloads.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Ten arguments is the largest ExecuteAction arity here, so a target method needing more
        /// parameters cannot be reached through these overloads.
        /// </summary>
        static public bool ExecuteAction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteAction(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, t10); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                return false;
            }
            finally
            {
                // Unloading here also covers a failure inside the proxy call itself, because the
                // domain was already created when that call began.
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }


        /// <summary>
        /// Works like ExecuteAction but also returns the target method's value through result. On a
        /// normal return, result holds whatever the proxy assigned; after an exception it is
        /// default(TResult), e.g. 0 for int or null for string. Callers should check the boolean
        /// before trusting result.
        /// </summary>
        static public bool ExecuteFunc<TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                // result is assigned by the proxy call, and that assignment completes before the
                // finally block unloads tmpDomain.
                return proxy.ExecuteFunc(strFuncName, strError,out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                // An out parameter must be assigned on every path that returns, and the proxy may
                // have thrown before assigning it, so the catch supplies the default value.
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// TResult can be inferred from a typed out argument: ExecuteFunc(path, "Square", sb, 3,
        /// out int r) binds T1 to int and TResult to int.
        /// </summary>
        static public bool ExecuteFunc<T1, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteFunc(strFuncName, strError, t1, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                // Resetting result here means a failed call never returns with result left
                // unassigned, whatever the proxy did before throwing.
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Two-input form of ExecuteFunc, with result always placed last after the inputs.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteFunc(strFuncName, strError, t1, t2, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Three-input form; apart from the extra value it runs the same steps as the single-input
        /// version.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Four-input form. A null strError makes the catch throw before result is reset, so in
        /// that case the method exits by exception rather than returning.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, t4, out result);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Five-input form, using the same create, load, call and unload steps as the other
        /// ExecuteFunc overloads.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteFunc(strFuncName,strError, t1, t2, t3, t4, t5, out result);}
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Six-input form; result is only meaningful when the method returns true.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, t4, t5, t6, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Seven-input form, forwarding t1 to t7 and then result to the proxy.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Eight-input form; a new domain is created and unloaded for this single call just as in
        /// the smaller arities.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Nine-input form, otherwise identical to the neighbouring ExecuteFunc overloads.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());
                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                return proxy.ExecuteFunc(strFuncName, strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                result = default(TResult);
                return false;
            }
            finally
            {
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }

        /// <summary>
        /// Ten inputs plus result is the largest ExecuteFunc arity, matching the ten-argument limit
        /// of the ExecuteAction overloads.
        /// </summary>
        static public bool ExecuteFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(string dllFullPathName, string strFuncName, StringBuilder strError,  T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, out TResult result)
        {
            AppDomain tmpDomain = null;

            try
            {
                tmpDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

                ProxyObject proxy = (ProxyObject)tmpDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetCallingAssembly().CodeBase, "CSharpScript.ProxyObject");
                proxy.LoadAssembly(dllFullPathName);
                 return proxy.ExecuteFunc(strFuncName,strError, t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, out result); ;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                strError.AppendLine(ex.Message);
                // Same default assignment as every other ExecuteFunc catch, so all arities behave
                // alike on failure.
                result = default(TResult);
                return false;
            }
            finally
            {
                // Unloading after the result is set keeps the last step the same for both the
                // success and failure paths.
                if (tmpDomain != null)
                {
                    AppDomain.Unload(tmpDomain);
                }
            }
        }
    }
}
