/*
 * Declares three events that the host handles: building a data object from elements, listing the
 * formats it accepts, and accepting incoming data.
 */
using System;
using Avalonia.Input;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 与业务交换的剪贴数据：由业务提供选中图元的数据对象、可接受的数据格式，并接收放入画布的数据。
    /// </summary>
    public partial class Diagram
    {
        public event Func<IElement[], IDataObject> GetDataObject;

        public event Func<string[]> GetFormats;

        public event Action<IDataObject> SetData;
    }
}
