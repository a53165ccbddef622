/*
 * Carries pending data for one project key as a list of packages, each a data item holding its own
 * data items, relations and mapsets. The package constructor creates those three lists, but the
 * inherited DataProperties and each mapset's ElementModels and Mark stay null until assigned.
 */
namespace GARVELIO.MelveRel.CommonClass;

[Serializable]
public class SerializablePendingDataView
{
    public List<SerializablePackage> Packages { get; set; } = new List<SerializablePackage>();

    public string ProjectKey { get; set; }
}

[Serializable]
public class SerializablePackage : SerializableDataItem
{
    public string Key { get; set; }

    public string DataState { get; set; }

    public List<SerializableDataItem> DataItems { get; set; }

    public List<SerializableDataItem> Relations { get; set; }

    public List<SerializableMapsetModel> Mapsets { get; set; }

    public SerializablePackage()
    {
        DataItems = new List<SerializableDataItem>();
        Relations = new List<SerializableDataItem>();
        Mapsets = new List<SerializableMapsetModel>();
    }
}

[Serializable]
public class SerializableMapsetModel : SerializableDataItem
{
    public List<SerializableElementModel> ElementModels { get; set; }

    public string MapSetInfo { get; set; }

    public List<SerializableDictionary> Mark { get; set; }
}
