/*
 * Records one property change on the item named by Id, keeping the old and new values as strings;
 * the Serializable attribute lets serializers that honour it persist or copy these records.
 */
using System;

namespace GARVELIO.MelveRel.UI.Models;

[Serializable]
public class ModifyDataInfo
{
    public string Id { get; set; }

    public string PropertyName { get; set; }

    public string OldValue { get; set; }

    public string NewValue { get; set; }
    /// <summary>
    /// 修改属性记录
    /// </summary>
    /// <param name="id"></param>
    /// <param name="propertyName"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    public ModifyDataInfo(string id, string propertyName, string oldValue, string newValue)
    {
        Id = id;
        PropertyName = propertyName;
        OldValue = oldValue;
        NewValue = newValue;
    }

}
