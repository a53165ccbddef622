/*
 * Plugin contract with Key, Name and Run; InheritedExport makes every implementer an MEF export as
 * IPlugin.
 */
using System.ComponentModel.Composition;

namespace MelveRel.AppFrame.Core
{
    //继承是为了通过构造函数传导IPlugin，不然会出现两个实例，导致扩展不被加载。
    [InheritedExport]
    public interface IPlugin
    {
        string Key { get; }
        string Name { get; }
        void Run();
    }
}
