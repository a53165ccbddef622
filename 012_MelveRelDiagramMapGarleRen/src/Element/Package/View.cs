/*
 * A meta-class shape with both main marks hidden that orders its texts: each added text gets, as
 * its Index, the position of its own update type in m_propertyTypes.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Element.Package
{
    /// <summary>
    /// 视图图形类
    /// 实际就是条, TAB 加 标题， 缺省情况下， 文本在标题上显示
    /// </summary>
    public class View : BaseMetaClass
    {
        protected List<int> m_propertyTypes = new()
        {
            196611
        };

        public View()
        {
            VisibleLeftMainMark = false;
            VisibleRightMainMark = false;
        }

        protected override void AddTextMetaComplete(ITextMeta text)
        {
            // FindIndex gives -1 for update types not in the list; the single listed type gets 0.
            int index = GetPropertyIndex(text.SelfUpdateTypeID);
            text.Index = index;
            base.AddTextMetaComplete(text);
        }

        protected virtual int GetPropertyIndex(int propertyType)
        {
            return m_propertyTypes.FindIndex(p => p == propertyType);
        }
    }
}
