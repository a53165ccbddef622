/*
 * Static registry that keeps one ElementCache per diagram ID. Add creates a cache the first time
 * an element of a new diagram arrives, and every lookup is a linear search over the shared
 * collection. Reads return an empty list or null when the ID is null, empty or unknown; they do
 * not throw. Clear with containCanvas true also removes the diagram's cache, so ExistDiagram
 * reports false afterwards, while clearing without it keeps the cache registered. Renaming a
 * diagram rewrites the ID on its cache and on every element the cache holds.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;

namespace MelveRel.DiagramMap.Core.Core;

/// <summary>
/// 主要管理视图文档的相互关系
/// </summary>
public sealed class DiagramCache
{
    /// <summary>
    /// Shared by all callers for the life of the process; Add reuses a cache with a matching
    /// DiagramID before it creates a new one.
    /// </summary>
    private static ElementCache.Collection m_caches = new ();


    /// <summary>
    /// Elements whose DiagramID is null or empty are skipped without any error.
    /// </summary>
    public static void Add(IElement ele)
    {
        if(!string.IsNullOrEmpty(ele.DiagramID))
        {
            var cache = m_caches.FirstOrDefault(s=>s.DiagramID==ele.DiagramID);
            if (cache == null)
            {
                cache = new ElementCache(ele.DiagramID);
                m_caches.Add(cache);
            }
            cache.Add(ele);
        }
    }

    public static void Remove(IElement ele)
    {
        if(!string.IsNullOrEmpty(ele.DiagramID))
        {
            var cache = m_caches.FirstOrDefault(s=>s.DiagramID==ele.DiagramID);
            if(cache !=null)
            {
                cache.Remove(ele);
            }
        }
    }
    
    public static List<IElement> GetAllElements(string dgmID)
    {
        if (!string.IsNullOrEmpty(dgmID))
        {
            var cache = m_caches.FirstOrDefault(s => s.DiagramID == dgmID);
            if (cache != null)
            {
                return cache.GetAllElements();
            }
        }

        return new List<IElement>(0);
    }

    public static bool ExistDiagram(string dgmID)
    {
        if (!string.IsNullOrEmpty(dgmID))
        {
            return m_caches.FirstOrDefault(s => s.DiagramID == dgmID) != null;
        }
        else
        {
            return false;
        }
    }

    public static List<T> GetAllElements<T>(string dgmID)
    {
        if(!string.IsNullOrEmpty(dgmID))
        {
            var cache = m_caches.FirstOrDefault(s=>s.DiagramID==dgmID);
            if(cache !=null)
            {
                return cache.GetAllElements<T>();
            }
        }
        return new List<T>(0);
    }

    public static IElement GetElement(string dgmID, string id)
    {
        if (!string.IsNullOrEmpty(dgmID))
        {
            var cache = m_caches.FirstOrDefault(s => s.DiagramID == dgmID);
            if (cache != null)
            {
                return cache.GetElement(id);
            }
        }
        return null;
    }
    
    /// <summary>
    /// With containCanvas false the cache stays registered, even if nothing is left in it
    /// afterwards.
    /// </summary>
    public static void Clear(string dgmID,bool containCanvas)
    {
        if (!string.IsNullOrEmpty(dgmID))
        {
            if (containCanvas)
            {
                var cache = m_caches.FirstOrDefault(s => s.DiagramID == dgmID);
                if (cache != null)
                {
                    cache.Clear(containCanvas);
                    m_caches.Remove(cache);
                }
            }
            else
            {
                var cache = m_caches.FirstOrDefault(s => s.DiagramID == dgmID);
                if (cache != null)
                {
                    cache.Clear(containCanvas);
                }
            }
        }
    }
    
    /// <summary>
    /// oldDgmID is not checked for null or empty; when no cache matches, neither the cache nor any
    /// element's DiagramID changes.
    /// </summary>
    public static void UpdateDiagramID(string oldDgmID, string newDgmID)
    {
        var cache=m_caches.FirstOrDefault(s=>s.DiagramID==oldDgmID);
        if(cache !=null)
        {
            cache.DiagramID=newDgmID;
            foreach(var ele in cache.GetAllElements())
            {
                ele.DiagramID=newDgmID;
            }
        }
    }

    /// <summary>
    /// The lookup guards against an unknown oldID, because ElementCache.UpdateElementID indexes the
    /// dictionary directly and would throw KeyNotFoundException; only the dictionary key changes,
    /// not the element's own ID.
    /// </summary>
    public static void UpdateElementID(string dgmID, string oldID, string newID)
    {
        var cache=m_caches.FirstOrDefault(s => s.DiagramID == dgmID);
        if (cache != null)
        {
            var ele = cache.GetElement(oldID);
            if (ele != null)
                cache.UpdateElementID(oldID, newID);
        }
    }
}
