/*
 * VisibilityConfigerItem pairs a Key with a list of VisibilityEntity entries. Each entry links an
 * Id to an integer Visibility value. The list starts empty, so entries can be added without a null
 * check.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache;

[Serializable]
public class VisibilityConfigerItem
{
    public VisibilityConfigerItem()
    {
        VisibilityEntities = [];
    }

    public string Key { get; set; }

    public List<VisibilityEntity> VisibilityEntities { get; set; }
}

[Serializable]
public class VisibilityEntity
{
    public string Id { get; set; }

    public int Visibility { get; set; }
}
