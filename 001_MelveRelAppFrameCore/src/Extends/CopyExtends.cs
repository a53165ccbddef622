/*
 * Copies model objects (data properties, data items, elements, relations, map sets and business
 * models) under fresh GUID ids, and rewrites references that still point at the old ids. The
 * CopyNew overloads build each copy, give nested properties and elements the new parent id as
 * owner, and keep the original owner when no new owner is passed. The map-set copy records
 * old-to-new ids in a caller-held dictionary. The Replace overloads then use that dictionary to
 * rewrite OwnerId, SourceId, TargetId and the id text inside element info strings. Copying must
 * therefore finish, so the dictionary is filled, before Replace runs. Clone instead makes an exact
 * deep copy by a JSON round trip.
 */
using MelveRel.AppFrame.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace MelveRel.AppFrame.Core.Extends;
public static class CopyExtends
{
    /// <summary>
    /// Gives the copy a new GUID id. The owner becomes newOwnerId, or the original OwnerId when
    /// newOwnerId is null or empty. SchemaId, State, Value and Version are assigned from the
    /// source.
    /// </summary>
    public static DataProperty CopyNew(this DataProperty p, string newOwnerId = "")
    {
        DataProperty dp = new()
        {
            Id = Guid.NewGuid().ToString(),
            OwnerId = newOwnerId,
            SchemaId = p.SchemaId,
            State = p.State,
            Value = p.Value,
            Version = p.Version
        };
        if (string.IsNullOrEmpty(newOwnerId))
        {
            dp.OwnerId = p.OwnerId;
        }
        return dp;
    }
    public static DataItem CopyNew(this DataItem di, string newOwnerId = "")
    {
        int index;
        // The Boolean result is not checked, so SortIndex takes whatever the out parameter holds
        // after the call.
        SingleApp.Instance().CurrentWork.TryGetIncrementIndex(out index);

        DataItem newitem = new()
        {
            Id = Guid.NewGuid().ToString(),
            OwnerId = newOwnerId,
            SchemaId = di.SchemaId,
            Value = di.Value,
            Version = di.Version,
            SourceId = di.SourceId,
            TargetId = di.TargetId,
            SortIndex = index
        };
        if (string.IsNullOrEmpty(newOwnerId))
        {
            newitem.OwnerId = di.OwnerId;
        }

        // A null property list stays null on the copy. Otherwise each property is copied with the
        // new item's id as owner, so the copies belong to the copy and not to the source item.
        if (di.DataProperties != null)
        {
            newitem.DataProperties = new List<DataProperty>();
            foreach (var p in di.DataProperties)
            {
                newitem.DataProperties.Add(p.CopyNew(newitem.Id));
            }
        }

        return newitem;
    }
    public static ElementItem CopyNew(this ElementItem ele, string newOwnerId = "")
    {
        ElementItem newele = new()
        {
            Id = Guid.NewGuid().ToString(),
            OwnerId = newOwnerId,
            BusinessId = ele.BusinessId,
            Caption = ele.Caption,
            ElementType = ele.ElementType,
            BaseType = ele.BaseType,
            Version = ele.Version,
            DependId = ele.DependId,
            AttachId = ele.AttachId,
            Mark = ele.Mark
        };
        // ElementInfo is text that embeds the element's own id. Every occurrence of the old id is
        // swapped for the new GUID, e.g. "id=\"E1\"" becomes "id=\"<new guid>\"".
        newele.ElementInfo = ele.ElementInfo.Replace(ele.Id, newele.Id);
        // The check runs on the original text. Without a new owner, the owner id is replaced by
        // itself, so the text is unchanged.
        if (ele.ElementInfo.Contains(ele.OwnerId))
        {
            newele.ElementInfo = newele.ElementInfo.Replace(ele.OwnerId, string.IsNullOrEmpty(newOwnerId) ? ele.OwnerId : newOwnerId);
        }
        else
        {
            // When the owner id is absent from the text, the old owner is read from the diagramID
            // attribute. For "diagramID=\"D1\" x", inxop points just after the opening quote and
            // the substring runs to the next quote, giving "D1". Every "D1" is then replaced.
            int inxop = newele.ElementInfo.IndexOf("diagramID=\"") + "diagramID=\"".Length;
            var oldownerId = newele.ElementInfo.Substring(inxop, newele.ElementInfo.IndexOf('\"', inxop) - inxop);
            newele.ElementInfo = newele.ElementInfo.Replace(oldownerId, string.IsNullOrEmpty(newOwnerId) ? oldownerId : newOwnerId);
        }
        if (string.IsNullOrEmpty(newOwnerId))
        {
            newele.OwnerId = ele.OwnerId;
        }
        return newele;
    }
    /// <summary>
    /// SourceId and TargetId still hold the old ids. A later Replace call with the id dictionary
    /// rewrites them.
    /// </summary>
    public static DataRelation CopyNew(this DataRelation relation, string newOwnerId = "")
    {
        var nrelaion = new DataRelation()
        {
            Id = Guid.NewGuid().ToString(),
            OwnerId = newOwnerId,
            RelationType = relation.RelationType,
            SchemaId = relation.SchemaId,
            Value = relation.Value,
            Version = relation.Version,
            SourceId = relation.SourceId,
            TargetId = relation.TargetId
        };
        if (string.IsNullOrEmpty(newOwnerId))
        {
            nrelaion.OwnerId = relation.OwnerId;
        }
        return nrelaion;
    }
    /// <summary>
    /// ids is passed by ref, so a null argument comes back as a new dictionary holding this copy's
    /// mappings. A non-empty newId fixes the copy's id instead of generating one.
    /// </summary>
    public static MapSetModel CopyNew(this MapSetModel map, string newOwnerId, ref Dictionary<string, string> ids, string newId = "")
    {
        if (ids == null)
        {
            ids = new Dictionary<string, string>();
        }
        int index;
        SingleApp.Instance().CurrentWork.TryGetIncrementIndex(out index);

        var nmap = new MapSetModel()
        {
            Id = string.IsNullOrEmpty(newId) ? Guid.NewGuid().ToString() : newId,
            OwnerId = newOwnerId,
            SchemaId = map.SchemaId,
            Value = map.Value,
            SortIndex = index,
            Mark = map.Mark,
            Version = map.Version
        };
        if (map.MapSetInfo != null)
        {
            if (map.MapSetInfo.Contains(map.Id))
            {
                // Unlike the element copy, the fallback below replaces the diagramID value with
                // the new map id, not with the new owner.
                nmap.MapSetInfo = map.MapSetInfo.Replace(map.Id, nmap.Id);
            }
            else
            {
                int inxop = map.MapSetInfo.IndexOf("diagramID=\"") + "diagramID=\"".Length;
                var oldownerId = map.MapSetInfo.Substring(inxop, map.MapSetInfo.IndexOf('\"', inxop) - inxop);
                nmap.MapSetInfo = map.MapSetInfo.Replace(oldownerId, nmap.Id); ;
            }
        }
        if (string.IsNullOrEmpty(newOwnerId))
        {
            nmap.OwnerId = map.OwnerId;
        }
        if (map != null)
        {
            nmap.SourceId = map.SourceId;
            nmap.TargetId = map.TargetId;
        }
        if (map.DataProperties != null)
        {
            nmap.DataProperties = new List<DataProperty>();
            foreach (var p in map.DataProperties)
            {
                nmap.DataProperties.Add(p.CopyNew(nmap.Id));
            }
        }
        // The map's own mapping is recorded first. Each element is then copied with the new map as
        // owner, stored under its new id, and the old dictionary key is mapped to that new id.
        ids[map.Id] = nmap.Id;
        foreach (var ele in map.ElementModels)
        {
            var nele = ele.Value.CopyNew(nmap.Id);
            nmap.ElementModels[nele.Id] = nele;
            ids[ele.Key] = nele.Id;
        }

        // This second pass runs after every element has a new id, because an element's text can
        // name sibling elements whose new ids are only known now. It also applies any mappings the
        // dictionary already held from earlier calls.
        foreach (var e in nmap.ElementModels.Values)
        {
            foreach (var p in ids)
            {
                if (e.ElementInfo.Contains(p.Key))
                {
                    e.ElementInfo = e.ElementInfo.Replace(p.Key, p.Value);
                }
            }
        }

        return nmap;
    }

    [Obsolete("方法未迭代完成")]
    public static BusinessModel CopyNew(this BusinessModel bm, string newOwnerId = null)
    {
        // The old owner and old id are mapped to their replacements. SourceId or TargetId that
        // equal either one are then redirected.
        Dictionary<string, string> oldAndNewIds = new Dictionary<string, string>();
        var nbusiness = new BusinessModel()
        {
            Id = Guid.NewGuid().ToString(),
            OwnerId = newOwnerId,
            Value = bm.Value,
            Version = bm.Version,
            SchemaId = bm.SchemaId,
            DataProperties = new List<DataProperty>()
        };
        if (string.IsNullOrEmpty(newOwnerId))
        {
            nbusiness.OwnerId = bm.OwnerId;
        }
        if (!string.IsNullOrEmpty(bm.OwnerId))
        {
            // The old owner maps to the copy's owner, which is the original owner when no new
            // owner is given.
            oldAndNewIds[bm.OwnerId] = nbusiness.OwnerId;
        }
        oldAndNewIds[bm.Id] = nbusiness.Id;

        if (bm != null)
        {
            nbusiness.SourceId = bm.SourceId;
            nbusiness.TargetId = bm.TargetId;
        }
        foreach (var p in bm.DataProperties)
        {
            var np = p.CopyNew(nbusiness.Id);
            nbusiness.DataProperties.Add(np);
        }
        if (!string.IsNullOrEmpty(nbusiness.OwnerId) && oldAndNewIds.ContainsKey(nbusiness.OwnerId))
        {
            nbusiness.OwnerId = oldAndNewIds[nbusiness.OwnerId];
        }
        // Example: with OwnerId "M1", SourceId "M1" and newOwnerId "M2", the map holds M1→M2, so
        // SourceId becomes "M2". A SourceId naming any other object is left as is.
        if (!string.IsNullOrEmpty(nbusiness.SourceId) && oldAndNewIds.ContainsKey(nbusiness.SourceId))
        {
            nbusiness.SourceId = oldAndNewIds[nbusiness.SourceId];
        }
        if (!string.IsNullOrEmpty(nbusiness.TargetId) && oldAndNewIds.ContainsKey(nbusiness.TargetId))
        {
            nbusiness.TargetId = oldAndNewIds[nbusiness.TargetId];
        }
        return nbusiness;
    }

    /// <summary>
    /// Changes the item in place and returns the same instance. Only fields whose values are keys
    /// in ids change. A null ids leaves the item untouched.
    /// </summary>
    public static DataItem Replace(this DataItem di, Dictionary<string, string> ids)
    {
        if (ids != null)
        {
            if (!string.IsNullOrEmpty(di.OwnerId) && ids.ContainsKey(di.OwnerId))
            {
                di.OwnerId = ids[di.OwnerId];
            }
        }
        if (ids != null)
        {
            if (!string.IsNullOrEmpty(di.SourceId) && ids.ContainsKey(di.SourceId))
            {
                di.SourceId = ids[di.SourceId];
            }
            if (!string.IsNullOrEmpty(di.TargetId) && ids.ContainsKey(di.TargetId))
            {
                di.TargetId = ids[di.TargetId];
            }
        }
        return di;
    }
    public static ElementItem Replace(this ElementItem ele, Dictionary<string, string> ids)
    {
        if (ids != null)
        {
            if (!string.IsNullOrEmpty(ele.OwnerId) && ids.ContainsKey(ele.OwnerId))
            {
                ele.OwnerId = ids[ele.OwnerId];
            }
            // The text is rewritten before the field, because the old AttachId is still needed as
            // the lookup key.
            if (!string.IsNullOrEmpty(ele.AttachId) && ids.ContainsKey(ele.AttachId))
            {
                //替换属性中的AttachId
                ele.ElementInfo = ele.ElementInfo.Replace(ele.AttachId, ids[ele.AttachId]);
                ele.AttachId = ids[ele.AttachId];
            }
            //LinkElement,替换AttachId,开始结束节点
            if (ele.BaseType == "7")
            {

                // When BaseType is "7", the attachID values of the sEndPoint and eEndPoint
                // attributes are read the same way as diagramID. For sEndPoint attachID="A" and
                // A→A2 in ids, every "A" in the text becomes "A2". Unmapped ids stay.
                int inxos = ele.ElementInfo.IndexOf("sEndPoint attachID=\"") + "sEndPoint attachID=\"".Length;
                var sownerId = ele.ElementInfo.Substring(inxos, ele.ElementInfo.IndexOf('\"', inxos) - inxos);
                if (ids.ContainsKey(sownerId))
                {
                    ele.ElementInfo = ele.ElementInfo.Replace(sownerId, ids[sownerId]);
                }
                int inxoe = ele.ElementInfo.IndexOf("eEndPoint attachID=\"") + "eEndPoint attachID=\"".Length;
                var eownerId = ele.ElementInfo.Substring(inxoe, ele.ElementInfo.IndexOf('\"', inxoe) - inxoe);
                if (ids.ContainsKey(eownerId))
                {
                    ele.ElementInfo = ele.ElementInfo.Replace(eownerId, ids[eownerId]);
                }
            }
        }
        return ele;
    }
    public static DataRelation Replace(this DataRelation relation, Dictionary<string, string> ids)
    {
        if (ids != null)
        {
            if (!string.IsNullOrEmpty(relation.OwnerId) && ids.ContainsKey(relation.OwnerId))
            {
                relation.OwnerId = ids[relation.OwnerId];
            }
            if (!string.IsNullOrEmpty(relation.SourceId) && ids.ContainsKey(relation.SourceId))
            {
                relation.SourceId = ids[relation.SourceId];
            }
            if (!string.IsNullOrEmpty(relation.TargetId) && ids.ContainsKey(relation.TargetId))
            {
                relation.TargetId = ids[relation.TargetId];
            }
        }
        return relation;
    }
    public static MapSetModel Replace(this MapSetModel map, Dictionary<string, string> ids)
    {
        // Only the map's own links are guarded by these null checks. The element loop below still
        // runs when ids is null, and there each element's Replace leaves the element unchanged.
        if (ids != null && map != null)
        {
            //修改MapSetModel的关系
            if (!string.IsNullOrEmpty(map.OwnerId) && ids.ContainsKey(map.OwnerId))
            {
                map.OwnerId = ids[map.OwnerId];
            }
            if (!string.IsNullOrEmpty(map.SourceId) && ids.ContainsKey(map.SourceId))
            {
                map.SourceId = ids[map.SourceId];
            }
            if (!string.IsNullOrEmpty(map.TargetId) && ids.ContainsKey(map.TargetId))
            {
                map.TargetId = ids[map.TargetId];
            }
        }

        foreach (var ele in map.ElementModels.Values)
        {
            ele.Replace(ids);
        }

        return map;
    }


    /// <summary>
    /// Builds a new instance from deep clones of the service and of each business model. Each clone
    /// is keyed by the source model's Id, not by the original dictionary key. A clone that fails is
    /// stored as null.
    /// </summary>
    public static ProjectInstance CloneProjectInstance(this ProjectInstance instance)
    {
        ProjectInstance projectInstance = new();
        projectInstance.ProjectService = instance.ProjectService.Clone();

        foreach (var bm in instance.ProjectBusiness.Values)
        {
            projectInstance.ProjectBusiness[bm.Id] = bm.Clone();
        }
        return projectInstance;
    }

    /// <summary>
    /// Round-trips the object through System.Text.Json. Ids are kept, unlike CopyNew, and only what
    /// the serializer writes and reads back is carried over. A failure is logged and yields null,
    /// as a null input does.
    /// </summary>
    public static T? Clone<T>(this T obj) where T : class
    {
        if (obj == null)
        {
            return null;
        }
        try
        {
            // 将对象序列化为JSON字符串
            string jsonString = System.Text.Json.JsonSerializer.Serialize(obj);
            return System.Text.Json.JsonSerializer.Deserialize<T>(jsonString);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Clone异常");
            return null;
        }
    }
}
