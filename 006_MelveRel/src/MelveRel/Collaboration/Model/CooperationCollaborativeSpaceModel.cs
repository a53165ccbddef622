/*
 * Cooperation-side collaborative-space record that, like CollaborativeSpaceModel, adds nothing to
 * FirstModel; both constructors only forward to the base constructors.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationCollaborativeSpaceModel : FirstModel
    {
        public CooperationCollaborativeSpaceModel()
            : base()
        {          
        }

        public CooperationCollaborativeSpaceModel(CooperationCollaborativeSpaceModel model)
            : base(model)
        {            
        }
    }
}
