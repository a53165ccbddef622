/*
 * Turns an '@'-separated list of data-item ids into an '@'-joined path of their values, looked up
 * in the current work, then appends an explicit name or the value looked up for currentId.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;

namespace MelveRel.Sim.UI;

public class CommonFunction
{
    public static string? GetFullName(string scopePath, string currentName = "", string currentId="")
    {
        if (string.IsNullOrEmpty(scopePath)) return string.Empty;

        // Empty segments are dropped, and ids that aren't found are skipped without error.
        string[] scops = scopePath.Split('@', StringSplitOptions.RemoveEmptyEntries);
        string scopPath = string.Empty;
        foreach (string sc in scops)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(sc, out var scop))
            {
                scopPath += ((DataProperty)scop).Value + "@";
            }
        }
        if(!string.IsNullOrEmpty(currentName))
        {
            scopPath += currentName;
        }
        else if(!string.IsNullOrEmpty(currentId))
        {
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(currentId, out var currentItem))
            {
                scopPath += ((DataProperty)currentItem).Value;
            }
        }
        else
        {
            // The trailing '@' is trimmed only when nothing follows it, so values X and Y give
            // "X@Y".
            scopPath = scopPath.TrimEnd('@');
        }
        return scopPath;
    }
}
