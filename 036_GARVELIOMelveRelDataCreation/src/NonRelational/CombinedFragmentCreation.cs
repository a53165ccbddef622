/*
 * After a combined fragment is placed from the toolbar, creates interaction operands under it
 * according to its fragment type.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class CombinedFragmentCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            var type = data.GetCombinedFragmentType();
            // "Alternatives" gets two operands and an empty type gets none; every other type value
            // gets exactly one.
            switch (type)
            {
                case "Alternatives":
                    // Each call fetches the InteractionOperand creator from the service again and
                    // creates a separate operand owned by the fragment.
                    DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InteractionOperand.ToSchemaId()).CreateNew(data.Id);
                    DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InteractionOperand.ToSchemaId()).CreateNew(data.Id);

                    break;
                case "":
                    break;
                default:
                    DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InteractionOperand.ToSchemaId()).CreateNew(data.Id);

                    break;
            }
        }
    }
}
