/*
 * Declares the two ways a canvas drop is applied, plus a plain list type for data items.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 拖放到画布上的操作：显示元素，或在连线上创建。
    /// </summary>
    public enum DragOperate
    {
        DiaplayElement,
        CreateOnLine,
    }

    /// <summary>
    /// 一组数据项(信息流创建的参数)。
    /// </summary>
    public class DataList : List<DataItem>
    {
    }
}
