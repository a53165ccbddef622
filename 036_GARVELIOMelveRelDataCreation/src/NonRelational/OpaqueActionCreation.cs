/*
 * Empties the post-creation hook, so opaque actions get no extra processing after toolbutton
 * creation.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class OpaqueActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
    }
}
