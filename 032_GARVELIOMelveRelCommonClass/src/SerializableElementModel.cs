/*
 * Pairs an element id with a serialized element record.
 */
namespace GARVELIO.MelveRel.CommonClass;

[Serializable]
public class SerializableElementModel
{
    public string ElementId { get; set; }

    public SerializableElementItem ElementItem { get; set; }
}
