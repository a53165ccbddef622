using System;
using System.Reflection;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Finds the project helper class by name at runtime, so this assembly needs no compile-time
    /// reference to it.
    /// </summary>
    public class ResourceFactory
    {
        private const string clsName = "SydevikApplication.Core.ResourceFactory";

        private const string methodNameOfCurrentProjectPath = "GetCurrentProjectFullName";

        private const string methodNameOfCurrentProjectDirectory = "GetCurrentProjectWorkDirectory";

        public static string GetWorkProjectFullName()
        {
            try
            {
                // Type.GetType returns null when the class cannot be loaded; Activator then
                // throws, and that is logged and ends in a null result.
                var type = Type.GetType(clsName);

                var obj = Activator.CreateInstance(type);
                if (obj != null)
                {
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

            // Null when the type, the method or its result is missing, or when any step throws.
            return null;
        }

        public static string GetWorkProjectDiretoryName()
        {
            try
            {
                var type = Type.GetType(clsName);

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

            // Null when the type, the method or its result is missing, or when any step throws.
            return null;
        }

    }
}
