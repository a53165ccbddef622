/*
 * Flat records of string and integer fields. SerializableDataProperty holds one owned value with
 * its schema, version, sort order and state. SerializableDataItem adds a relation's source, target
 * and type, plus nested properties.
 */
namespace GARVELIO.MelveRel.CommonClass;

[Serializable]
public class SerializableDataItem : SerializableDataProperty
{
    #region Relation

    public string SourceId { get; set; }

    public string TargetId { get; set; }

    public string RelationType { get; set; }

    #endregion Relation

    public List<SerializableDataProperty> DataProperties { get; set; }
}

public class SerializableDataProperty
{
    public string OwnerId { get; set; }

    public string Id { get; set; }

    public string SchemaId { get; set; }

    public string Version { get; set; }

    public string Value { get; set; }

    public int SortIndex { get; set; }

    public int State { get; set; }
}
