using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 元图模式：全部定制图（图、表、矩阵、关系图、甘特图）。
    /// </summary>
    [Serializable]
    public sealed class DiagramMode
    {
        /// <summary>
        /// The list starts empty, not null.
        /// </summary>
        public DiagramMode()
        {
            DiagramItems = new List<MetaDiagram>();
        }

        public List<MetaDiagram> DiagramItems { get; set; }
    }
}
