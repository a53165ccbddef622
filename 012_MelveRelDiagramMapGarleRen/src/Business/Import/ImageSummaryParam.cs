/*
 * Creates an image summary shape through the shared shape import, then sets its image type; a
 * failed creation is returned unchanged as null.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class ImageSummaryParam : BaseShapeParam<ImageSummary>
    {
        public ImageType ImageType { get; set; }

        public override ImageSummary CreateElement(IDiagram dgm)
        {
            var img = base.CreateElement(dgm);
            if (img is not null)
            {
                img.ImageType = ImageType;
            }
            return img;
        }
    }
}
