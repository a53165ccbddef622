/*
 * Diagram creator whose post-creation step is empty, so it does no processing after creation.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.Diagraming;

public class NormalDiagramCreation : DiagramDataCreation
{
    public override void SpecialProcessingAfterCreation(DataItem data)
    {
    }
}
