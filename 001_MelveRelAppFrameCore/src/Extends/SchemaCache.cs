/*
 * Caches boolean verification results by string key in one lazily created, process-wide instance,
 * kept in three separate dictionaries chosen by two flags.
 */
using System;
using System.Collections.Concurrent;

namespace MelveRel.AppFrame.Core.Extends;

internal class SchemaCache
{
    private readonly ConcurrentDictionary<string, bool> _cache = new();
    private readonly ConcurrentDictionary<string, bool> _specialCache = new();
    private readonly ConcurrentDictionary<string, bool> _metaCache = new();

    public static SchemaCache Instance => _instance.Value;

    /// <summary>
    /// The default Lazy mode is thread-safe, so concurrent first access still creates one instance.
    /// </summary>
    private static readonly Lazy<SchemaCache> _instance = new(() => new SchemaCache());

    private SchemaCache()
    {
    }

    public bool TryGetVerifyResult(string key, bool isSpecial, bool isFirstMeta, out bool result)
    {
        // isSpecial wins over isFirstMeta, so with both true only the special dictionary is read,
        // matching how Add stores.
        if (isSpecial)
        {
            return _specialCache.TryGetValue(key, out result);
        }
        else if (isFirstMeta)
        {
            return _metaCache.TryGetValue(key, out result);
        }
        else
        {
            return _cache.TryGetValue(key, out result);
        }
    }

    public void Add(string key, bool value, bool isSpecial = false, bool isFirstMetaClass = false)
    {
        if (isSpecial)
        {
            // An existing entry is overwritten, so the last value added for a key wins.
            _specialCache.AddOrUpdate(key, value, (_, _) => value);
        }
        else if (isFirstMetaClass)
        {
            _metaCache.AddOrUpdate(key, value, (_, _) => value);
        }
        else
        {
            _cache.AddOrUpdate(key, value, (_, _) => value);
        }
    }
}
