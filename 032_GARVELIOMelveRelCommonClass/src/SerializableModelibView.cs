/*
 * Bundles data items, element items and data relations. The constructor creates all three lists,
 * so a new view starts with empty, non-null collections.
 */
namespace GARVELIO.MelveRel.CommonClass;

[Serializable]
public class SerializableModelibView
{
    public SerializableModelibView()
    {
        DataItems = new List<SerializableDataItem>();
        ElementItems = new List<SerializableElementItem>();
        DataRelations = new List<SerializableDataItem>();
    }

    public List<SerializableDataItem> DataItems { get; set; }

    public List<SerializableElementItem> ElementItems { get; set; }

    public List<SerializableDataItem> DataRelations { get; set; }
}
