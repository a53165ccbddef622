/*
 * Enumerates two kinds of default property value: string and real.
 */
using System;

namespace GARVELIO.MelveRel.DataCreation
{
    public enum DefaultValuePropertyType
    {
        String,
        Real
    }
}
