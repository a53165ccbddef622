/*
 * A disposable key-value store. Typed Set and Get each report success, and Store persists the
 * contents to a file name.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IStoreService : IDisposable
    {
        bool Set<T>(string key, T value);

        bool Get<T>(string key, out T value);

        bool Store(string dbFileName="");


        int Count { get; }

        int ParseWay { get; }


    }
}
