/*
 * Groups the two end-point infers used for a fragment, a straight one and a rectangular one, both
 * bound to the same fragment. The rectangular one adds nothing to its base class.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class FragmentInferer : BaseEndPointPositionInfer
    {
        public FragmentInferer(Fragment.Fragment ele)
          : base(ele)
        {
            this.StraightInfer = new StraightFragmentInferer(ele);
            this.RectangularInfer = new RectangleFragmentInferer(ele);
        }
    }

    public class RectangleFragmentInferer : BaseRectangularInfer
    {
        public RectangleFragmentInferer(Fragment.Fragment fragment)
          : base(fragment)
        {
        }
    }
}
