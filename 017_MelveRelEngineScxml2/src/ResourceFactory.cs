/*
 * Finds a helper class by its full name through reflection, creates it with its parameterless
 * constructor and calls one of two named parameterless methods to get the current project's path
 * or working directory as a string. Any exception along the way is written to the console and
 * gives null, as does a method that is missing or returns null.
 */
using System;
using System.Reflection;

namespace MelveRel.Engine.Scxml2
{
    public class ResourceFactory
    {
        private const string clsName = "SydevikApplication.Core.ResourceFactory";

        private const string methodNameOfCurrentProjectPath = "GetCurrentProjectFullName";

        private const string methodNameOfCurrentProjectDirectory = "GetCurrentProjectWorkDirectory";

        /// <summary>
        /// Type.GetType with a name that is not assembly-qualified searches only the calling
        /// assembly and the core library, so every loaded assembly is scanned next; the first match
        /// in load order wins, and null means none holds the class.
        /// </summary>
        private static Type FindHelperType()
        {
            var type = Type.GetType(clsName);
            if (type != null)
            {
                return type;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(clsName);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        public static string GetWorkProjectFullName()
        {
            try
            {
                // The lookup returns null when no loaded assembly holds the class; Activator then
                // throws, and that is logged and ends in a null result.
                var type = FindHelperType();

                var obj = Activator.CreateInstance(type);
                if (obj != null)
                {
                    // GetMethod by name alone throws when the method is overloaded, and Invoke
                    // with no arguments throws when the method takes parameters; both end in the
                    // catch and a null result.
                    var mi = obj.GetType().GetMethod(methodNameOfCurrentProjectPath);

                    if (mi != null)
                    {
                        var result = mi.Invoke(obj, null);
                        if (result != null)
                        {
                            return result.ToString();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return null;
        }

        public static string GetWorkProjectDiretoryName()
        {
            try
            {
                var type = FindHelperType();

                var obj = Activator.CreateInstance(type);
                if (obj != null)
                {
                    var mi = obj.GetType().GetMethod(methodNameOfCurrentProjectDirectory);


                    if (mi != null)
                    {
                        var result = mi.Invoke(obj, null);
                        if (result != null)
                        {
                            return result.ToString();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return null;
        }

    }
}
