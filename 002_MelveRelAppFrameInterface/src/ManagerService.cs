/*
 * A generic registry that keeps services of type T in a dictionary keyed by each service's own
 * Key. It is itself an IService, with its own Key, Kind, owner and four lifecycle event handlers.
 * AddService and RemoveService edit the dictionary, the indexer reads and re-keys entries, and
 * Services returns a copied array. InitalizeService and ReleaseService only raise their paired
 * events and do not touch the registered services.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelveRel.AppFrame.Interface
{
    public class ManagerService<T> : _IManagerService<T>, IManagerService<T>, IService where T : IService
    {

        #region  字段
        /// <summary>
        /// 服务目录
        /// </summary>
        private Dictionary<string, T> dics = null;
        #endregion

        /// <summary>
        /// mes service construction
        /// </summary>
        public ManagerService()
        {
            dics = new Dictionary<string, T>();
        }

        #region  IManagerService Region 
        /// <summary>
        /// Reading returns default(T), which is null for reference types, when the key is null,
        /// empty or not registered.
        /// </summary>
        public T this[string key]
        {
            get
            {
                if (!string.IsNullOrEmpty(key) && dics.ContainsKey(key))
                {
                    return dics[key];
                }
                return default(T);
            }
            set
            {
                // Writes act only on an existing key. Assigning to an unknown key adds nothing, so
                // new services must go through AddService.
                if (!string.IsNullOrEmpty(key) && dics.ContainsKey(key))
                {
                    // For example, setting entry "a" to a service whose Key is "b" removes "a" and
                    // stores the service under "b", replacing any service already there. Setting a
                    // null value only removes "a".
                    if (value == null || value.Key != key)
                    {
                        dics.Remove(key);
                    }
                    if (value != null)
                    {
                        dics[value.Key] = value;
                    }
                }
            }
        }

        public T[] Services
        {
            get
            {
                // Returns a snapshot, so changing the returned array does not change the registry.
                // Its order follows dictionary enumeration.
                List<T> list = new List<T>(dics.Values);
                return list.ToArray();
            }
        }

        public string Key
        {
            get; set;
        }

        public string Kind
        {
            get;set;
        }

        public IService OwnerService
        {
            get;set;
        }

        public EventHandler Initalizing
        {
            get;set;
        }

        public EventHandler Initalized
        {
            get;set;
        }

        public EventHandler Releasing
        {
            get;set;
        }

        public EventHandler Released
        {
            get;set;
        }

        public object Target
        {
            get;set;
        }

        #endregion

        #region 方法
        public void AddService(T s)
        {
            // A service with a null or empty Key is ignored, and a repeated Key overwrites the
            // earlier service.
            if (s != null && !string.IsNullOrEmpty(s.Key))
            {
                dics[s.Key] = s;
            }
        }

        public void ClearServices()
        {
            // Clearing does not raise Releasing or Released.
            dics.Clear();
        }

        public void InitalizeService()
        {
            // The two events fire back to back with no work between them, so Initalizing handlers
            // all run before Initalized handlers.
            Initalizing?.Invoke(this, EventArgs.Empty);
            Initalized?.Invoke(this, EventArgs.Empty);
        }
        public void ReleaseService()
        {
            Releasing?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveService(T s)
        {
            // Removal matches on s.Key only, so a different instance with the same Key removes the
            // registered one.
            if (s != null && !string.IsNullOrEmpty(s.Key) && dics.ContainsKey(s.Key))
            {
                dics.Remove(s.Key);
            }
        }
        #endregion

        #region  IManagerService

        public T CreateNew()
        {
            return default(T);
        }
        #endregion

    }
}
