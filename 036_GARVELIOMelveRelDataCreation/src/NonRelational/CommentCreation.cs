/*
 * Creates comments whose "annotatedElement" is set to the id of the item they are created under,
 * so a new comment annotates its own owner.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

    public  class CommentCreation: NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.自动)
        {
            var data=base.CreateNew(ownerId, name);
            data.TrySetDataPropertyValue("annotatedElement", ownerId);
            return data;
        }
    }
