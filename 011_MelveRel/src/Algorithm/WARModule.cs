using System;
using System.Collections.Generic;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// A block with ports on its sides.
    /// </summary>
    public class WARModule : WARShape
    {
        public List<WARPort> Ports { get; set; } = new List<WARPort>();

        /// <summary>
        /// Enlarges the block so each side holds its ports in a row: offset, then per port its
        /// size, with spacing between ports, then offset again. Top and bottom decide the width,
        /// left and right the height. The block never shrinks.
        /// </summary>
        public void ResizeIfNeeded(Dictionary<SideType, List<WARPort>> portsBySide, int portSize, int portSpacing, int portOffset)
        {
            double needWidth = Math.Max(NeededLength(portsBySide, SideType.Top, portSize, portSpacing, portOffset),
                NeededLength(portsBySide, SideType.Bottom, portSize, portSpacing, portOffset));
            double needHeight = Math.Max(NeededLength(portsBySide, SideType.Left, portSize, portSpacing, portOffset),
                NeededLength(portsBySide, SideType.Right, portSize, portSpacing, portOffset));
            if (needWidth > Width)
                Width = needWidth;
            if (needHeight > Height)
                Height = needHeight;
        }

        static double NeededLength(Dictionary<SideType, List<WARPort>> portsBySide, SideType side, int portSize, int portSpacing, int portOffset)
        {
            if (!portsBySide.TryGetValue(side, out var ports) || ports.Count == 0)
                return 0;
            return 2 * portOffset + ports.Count * portSize + (ports.Count - 1) * portSpacing;
        }
    }
}
