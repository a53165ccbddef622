using System.Collections.Generic;

namespace BelreVan.ScriptExcute.CommandScript
{
    /// <summary>
    /// One command library: the type name a command asks for, the library file, its main class and
    /// the methods that take input (SetMethodList) and give output (GetMethodList), in call order.
    /// </summary>
    public class CommandStruct
    {
        public string TypeName { get; set; }

        public string MainTypeName { get; set; }

        public string DllFilePath { get; set; }

        public List<string> SetMethodList { get; set; } = new List<string>();

        public List<string> GetMethodList { get; set; } = new List<string>();
    }
}
