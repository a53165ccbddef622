using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Numbering of requirements (their "id" property). The rule in force for an element is the
/// "customNumberingData" of the nearest element up its owner chain that applies the NumberOwner
/// stereotype; without one, the default rule is owner-path numbering with no prefix and "." as
/// separator. Under an owner that is itself a requirement, owner-path numbering builds on the
/// owner's id ("A.2" gives "A.2.1", "A.2.2", ...); otherwise the id is prefix + child number.
/// </summary>
public class ElementNumberingService
{
    private const string IdPropertyName = "id";
    private const string RulePropertyName = "customNumberingData";
    private const string DefaultSeparator = ".";

    private static ElementNumberingService _instance;

    public static ElementNumberingService Instance()
    {
        if (_instance == null)
        {
            _instance = new ElementNumberingService();
        }
        return _instance;
    }

    /// <summary>
    /// Writes a numbering rule as the JSON kept in "customNumberingData".
    /// </summary>
    public string SerializeToJson(NumberingRule rule)
    {
        return JsonConvert.SerializeObject(rule);
    }

    /// <summary>
    /// Reads a numbering rule from "customNumberingData"; null for an empty or unreadable value.
    /// </summary>
    public NumberingRule DeserializeToRuleData(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<NumberingRule>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The next child number under owner: one more than the highest number among the owner's
    /// numbered requirement children, read after the owner's id and separator (owner-path
    /// numbering under a requirement) or after the rule's prefix.
    /// </summary>
    public string GetChildNumber(DataItem owner, NumberingRule rule)
    {
        return (GetHighestChildNumber(owner, rule, null) + 1).ToString();
    }

    /// <summary>
    /// A new id for a requirement placed under ownerId, by the rule in force there, that no other
    /// requirement holds. dataItem is the element being numbered, if it already exists; its own
    /// id is not counted.
    /// </summary>
    public string GetUniqueNumber(string ownerId, DataItem dataItem = null)
    {
        var work = SingleApp.Instance().CurrentWork;
        work.TryGetDataItem(ownerId, out DataItem owner);
        NumberingRule rule = GetRuleFor(owner) ?? new NumberingRule("", "", NumberingScheme.OwnerPath);
        string head = GetNumberHead(owner, rule);
        int number = GetHighestChildNumber(owner, rule, dataItem) + 1;
        string id = head + number;
        while (IsExistSameID(id, dataItem))
        {
            id = head + (++number);
        }
        return id;
    }

    /// <summary>
    /// Whether a requirement other than dataItem already has id as its id.
    /// </summary>
    public bool IsExistSameID(string id, DataItem dataItem)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }
        if (!DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork, new[] { "AbstractRequirement".ToSchemaId() }, out var requirements, true))
        {
            return false;
        }
        return requirements.Exists(o => o.Id != dataItem?.Id
            && o.TryGetDataProperty(IdPropertyName, out var property)
            && property.Value == id);
    }

    /// <summary>
    /// The rule of the nearest NumberOwner at or above data, or null if there is none.
    /// </summary>
    private NumberingRule GetRuleFor(DataItem data)
    {
        var work = SingleApp.Instance().CurrentWork;
        string stereotypeId = "NumberOwner".ToStereotypeId();
        var visited = new HashSet<string>();
        while (data != null && visited.Add(data.Id))
        {
            if (data.TryGetDataProperty("Applied Stereotype", out var applied)
                && applied.Value != null && applied.Value.Contains(stereotypeId))
            {
                return data.TryGetDataProperty(RulePropertyName, out var ruleProperty)
                    ? DeserializeToRuleData(ruleProperty.Value)
                    : null;
            }
            if (string.IsNullOrEmpty(data.OwnerId) || !work.TryGetDataItem(data.OwnerId, out data))
            {
                break;
            }
        }
        return null;
    }

    /// <summary>
    /// What goes before the child number: the owner's id and separator for owner-path numbering
    /// under a numbered requirement, otherwise the rule's prefix.
    /// </summary>
    private static string GetNumberHead(DataItem owner, NumberingRule rule)
    {
        if (rule.NumberingScheme == NumberingScheme.OwnerPath
            && owner != null
            && owner.SchemaId.IsGeneralizationFrom("AbstractRequirement".ToSchemaId())
            && owner.TryGetDataProperty(IdPropertyName, out var ownerId)
            && !string.IsNullOrEmpty(ownerId.Value))
        {
            string separator = string.IsNullOrEmpty(rule.Separator) ? DefaultSeparator : rule.Separator;
            return ownerId.Value + separator;
        }
        return rule.Prefix ?? "";
    }

    private static int GetHighestChildNumber(DataItem owner, NumberingRule rule, DataItem except)
    {
        int highest = 0;
        if (owner == null || rule == null
            || !DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, owner.Id, out var children))
        {
            return highest;
        }
        string head = GetNumberHead(owner, rule);
        string requirementSchemaId = "AbstractRequirement".ToSchemaId();
        foreach (var child in children)
        {
            if (child.Id == except?.Id || !child.SchemaId.IsGeneralizationFrom(requirementSchemaId))
            {
                continue;
            }
            if (child.TryGetDataProperty(IdPropertyName, out var property)
                && property.Value != null
                && property.Value.StartsWith(head)
                && int.TryParse(property.Value.Substring(head.Length), out int number)
                && number > highest)
            {
                highest = number;
            }
        }
        return highest;
    }
}
