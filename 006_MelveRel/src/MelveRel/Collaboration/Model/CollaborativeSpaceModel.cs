/*
 * Collaborative-space record that adds no fields to FirstModel, so it serializes only the
 * inherited keys 0 to 3.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CollaborativeSpaceModel : FirstModel
    {
        public CollaborativeSpaceModel()
            : base()
        { }

        public CollaborativeSpaceModel(CollaborativeSpaceModel model)
            : base(model)
        { }
    }
}
