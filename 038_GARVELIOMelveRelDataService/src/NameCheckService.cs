using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Naming rules for model data: which kinds start without a name, which kinds may share a name
/// with a sibling, whether a name is already taken under the same owner, and the next free
/// numbered name ("Block", "Block1", "Block2", ...).
/// </summary>
public class NameCheckService
{
    private static NameCheckService _instance;

    public static NameCheckService Instance()
    {
        if (_instance == null)
        {
            _instance = new NameCheckService();
        }
        return _instance;
    }

    /// <summary>
    /// Kinds that are anonymous in UML (not distinguished by name): they start with an empty name
    /// and may repeat a sibling's name.
    /// </summary>
    private static readonly string[] AnonymousMetaClasses = { "Comment", "Slot", "ValueSpecification" };

    /// <summary>
    /// Kinds that are anonymous or, like overloaded operations, are told apart by more than
    /// their name.
    /// </summary>
    private static readonly string[] SameNameMetaClasses = { "Comment", "Slot", "ValueSpecification", "Operation" };

    /// <summary>
    /// 初始名称是否为空：关系及匿名元素（注释、槽、值规格）创建时不命名
    /// </summary>
    public bool IsEmptyInitialName(string schemaId)
    {
        if (string.IsNullOrEmpty(schemaId))
        {
            return false;
        }
        return IsRelation(schemaId) || IsGeneralizationFromAny(schemaId, AnonymousMetaClasses);
    }

    /// <summary>
    /// 是否允许同名：关系、匿名元素及操作（重载）允许与同级元素同名
    /// </summary>
    public bool IsAllowWithSameName(string schemaId)
    {
        if (string.IsNullOrEmpty(schemaId))
        {
            return true;
        }
        return IsRelation(schemaId) || IsGeneralizationFromAny(schemaId, SameNameMetaClasses);
    }

    /// <summary>
    /// 同一所属下是否已存在同类型、同名的其他数据
    /// </summary>
    public bool IsExistSameName(DataItem dataItem, string name)
    {
        if (dataItem == null
            || !DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out List<DataItem> siblings))
        {
            return false;
        }
        return siblings.Exists(o => o.Id != dataItem.Id && o.SchemaId == dataItem.SchemaId && o.Value == name);
    }

    /// <summary>
    /// 获取递增名称：以指定名称（为空时取定制标题/图标题）为初始名，同一所属下同类型已有该名称时依次追加1、2、3…
    /// </summary>
    public string GetIncrementName(DataItem dataItem, string specifiedName = "")
    {
        if (IsEmptyInitialName(dataItem.SchemaId))
        {
            return string.Empty;
        }
        string initialName = specifiedName;
        if (string.IsNullOrEmpty(initialName))
        {
            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customizationItem))
            {
                initialName = customizationItem.Caption;
            }
            else if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customDiagram))
            {
                initialName = customDiagram.Caption;
            }
        }
        initialName ??= string.Empty;

        // Without a resolvable owner there is nothing to compare with; the item keeps its name.
        if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out List<DataItem> siblings))
        {
            return string.IsNullOrEmpty(initialName) ? dataItem.Value : initialName;
        }
        string name = initialName;
        int index = 0;
        while (siblings.Exists(o => o.Id != dataItem.Id && o.SchemaId == dataItem.SchemaId && o.Value == name))
        {
            name = $"{initialName}{++index}";
        }
        return name;
    }

    private static bool IsRelation(string schemaId)
    {
        return DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, schemaId) == DataCategory.Relation;
    }

    private static bool IsGeneralizationFromAny(string schemaId, string[] metaClasses)
    {
        foreach (var metaClass in metaClasses)
        {
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId(metaClass)))
            {
                return true;
            }
        }
        return false;
    }
}
