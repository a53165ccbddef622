/*
 * After a use case is created from a toolbox button onto a shape, links it to the source of a
 * relation that targets the shape's attached item. When that source is a Classifier, it becomes
 * the use case's subject and receives the use case id in its semicolon-separated useCase list.
 * Each precondition that fails returns without changing anything.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class UseCaseCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        if (element is not IShape shape)
        {
            return;
        }

        if (string.IsNullOrEmpty(shape.AttachID))
        {
            return;
        }

        if (!DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, shape.AttachID, out var dataRelations))
        {
            return;
        }

        // Only the first relation targeting the attached item is used.
        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataRelations[0].SourceId, out var source))
        {
            return;
        }

        if (source.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Classifier")))
        {
            data.TrySetDataPropertyValue("subject", source.Id);
            var value = data.Id;
            if (source.TryGetDataProperty("useCase", out var proValue))
            {
                // Trailing semicolons are trimmed before appending, so an existing "A;B;" plus id
                // X becomes "A;B;X"; without the property the value is just the id.
                value = $"{proValue.Value.TrimEnd(';')};{data.Id}";
            }

            source.TrySetDataPropertyValue("useCase", value);
        }

        // Calls SetAllowDagOutFromStruct(true) only when the element is a BaseMetaClass.
        if (source.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
        {
            (element as BaseMetaClass)?.SetAllowDagOutFromStruct(true);
        }

        // Runs whenever a source was found, even if it matched neither schema check.
        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
    }
}
