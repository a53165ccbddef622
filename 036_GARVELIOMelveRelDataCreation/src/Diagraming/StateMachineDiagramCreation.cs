/*
 * Decides which element owns a new state machine diagram. A TestCase owner whose actual stereotype
 * derives from StateMachine keeps the diagram. Any other owner that can be found gets the
 * base-class choice, and an owner id that cannot be found is returned unchanged. No processing is
 * done after creation.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataCreation.Diagraming
{
    public class StateMachineDiagramCreation : DiagramDataCreation
    {
        public override string GetFixedBelongOfDiagram(string owner)
        {
            var ret = owner;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,owner, out var ownerData))
            {
                if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId,
                        CustomizationExtend.ToSchemaId("TestCase")))
                {
                    if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, 
                                                                               ownerData.Id,out var _, out var si, out var _))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(si, CustomizationExtend.ToSchemaId("StateMachine")))
                        {
                            // Returns the original owner id here, so the base-class choice is not
                            // used.
                            return ret;
                        }
                    }
                }

                // Also reached by a TestCase whose stereotype lookup fails or does not derive from
                // StateMachine.
                ret = base.GetFixedBelongOfDiagram(owner);
            }
            return ret;
        }

        public override void SpecialProcessingAfterCreation(DataItem data)
        {
        }
    }
}
