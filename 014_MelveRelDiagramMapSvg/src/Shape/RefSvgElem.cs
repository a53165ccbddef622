/*
 * Gives a reference shape its area size: the stored size while unattached, otherwise its own
 * current width and height.
 */
using MelveRel.DiagramMap.Svg.Base;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 引用单元（包引用）
    /// </summary>
    public class RefSvgElem : FragmentSvgElem
    {

        public override Avalonia.Size AreaSize
        {
            get
            {
                // With an empty AttachID the setter's value is returned; once attached, setting
                // AreaSize has no visible effect through this getter.
                if (string.IsNullOrEmpty(AttachID))
                    return m_size;
                else
                    return new Avalonia.Size(Width, Height);
            }
            set
            {
                m_size = value;
            }
        }

        /// <summary>
        /// Starts as ExtendClass.EmptySize until a size is assigned.
        /// </summary>
        private Avalonia.Size m_size = ExtendClass.EmptySize;
    }
}
