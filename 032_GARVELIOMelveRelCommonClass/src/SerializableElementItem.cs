/*
 * Plain serializable record of one model element with its owner, attachment, dependency and type
 * ids. Mark carries extra key/value pairs as a list of SerializableDictionary entries, which keeps
 * insertion order and does not reject duplicate keys.
 */
namespace GARVELIO.MelveRel.CommonClass;

[Serializable]
public class SerializableElementItem
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string OwnerId { get; set; }

    public string AttachId { get; set; }

    public string DependId { get; set; }

    public string ElementType { get; set; }

    public string BaseType { get; set; }

    public string BusinessId { get; set; }

    public string Version { get; set; }

    public string Caption { get; set; }

    public string ElementInfo { get; set; }

    public List<SerializableDictionary> Mark { get; set; }
}

[Serializable]
public class SerializableDictionary
{
    public string key { get; set; }

    public string Value { get; set; }
}
