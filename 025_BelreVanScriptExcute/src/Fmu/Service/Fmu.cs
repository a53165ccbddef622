/*
 * Helpers for finding a named ancestor folder and for creating co-simulation instances, plus a
 * logger callback that discards every message the instance sends.
 */
namespace BelreVan.ScriptExcute.Fmu.Service
{
    public static class Tools
    {
        /// <summary>
        /// 得到路径中文件所属的文件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetBaseFolder(string folder, string name)
        {
            // Only ancestors are compared, never the starting path's own file name. For example,
            // from "C:\a\bin\x\f.dll" with name "bin", "x" does not match, the next level "bin"
            // does, and "C:\a\bin" is returned. At the root, GetDirectoryName gives an empty
            // result and null is returned.
            string currentFolder = System.IO.Path.GetDirectoryName(folder);
            if (string.IsNullOrEmpty(currentFolder))
                return null;

            var filename = System.IO.Path.GetFileName(currentFolder);

            if (filename == name)
                return currentFolder;

            return GetBaseFolder(currentFolder, name);
        }

        /// <summary>
        /// 创建Fmu组件实例
        /// </summary>
        /// <param name="model"></param>
        /// <param name="name">实例名称，需要唯一</param>
        /// <returns></returns>
        public static IInstance CreateInstance(IModel model, string name)
        {
            // The name becomes the instance name; FmuSimulationCore passes a new GUID for it.
            return model.CreateCoSimulationInstance(name, new ConsoleCallbacks());
        }
    }

    public class ConsoleCallbacks : ICallbacks
    {
        /// <summary>
        /// The body is empty, so no status or message from the instance is kept.
        /// </summary>
        public void Logger(IInstance instance, Status status, string category, string message)
        {
        }
    }
}
