using MelveRel.Sim.Interfaces;
using System.Runtime.CompilerServices;
namespace MelveRel.Sim.DataService
{
    // 定义一个枚举表示属性类型
    public enum PropertyKind
    {
        /// <summary>
        /// Being first, this is the default value, not None.
        /// </summary>
        ValueProperty,//表示普通类型，包括基本类型，强类型的结构体，
        PartOrRefProperty,//指向对象/值，用于指向生成的对象
        /// <summary>
        /// For properties that are neither values nor parts/references.
        /// </summary>
        None,
        // The export's names: a model's Detail rows are its value properties, its Child models
        // come from its part/reference properties.
        Detail = ValueProperty,
        Child = PartOrRefProperty,

        // Named by the parts that use them.
        Group = PartOrRefProperty,
        Value = ValueProperty
    }
}
