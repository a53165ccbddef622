/*
 * Hands out data-access services through one shared proxy: GetProxy returns a lazily created
 * instance whose GetService checks a per-type cache, builds the concrete object on first request
 * and caches it only when one was built. Unsupported types give false.
 */
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataAccess
{
	public class DataAccessService
	{
		public DataAccessService()
		{
		}

		public static IDataAccess GetProxy()
		{
			return SingleProxy.Instance();
		}

		sealed class SingleProxy : IDataAccess
		{
			static SingleProxy _instance = null;
			Dictionary<Type, object> serviceDic;

			private SingleProxy()
			{
				serviceDic = new Dictionary<Type, object>();
			}

			public static SingleProxy Instance()
			{
				// The instance is created on the first call, and later calls reuse it together
				// with its cache.
				if (_instance == null)
				{
					_instance = new SingleProxy();
				}

				return _instance;
			}

			public bool GetService<T>(out T service)
			{
				Type type = typeof(T);
				if (serviceDic.ContainsKey(type))
				{
					service = (T)serviceDic[type];
				}
				else
				{
					service = CreateService<T>();
					// Null results are not stored, so an unsupported type goes through
					// CreateService again on every request.
					if (service != null)
					{
						serviceDic[type] = service;
					}
				}

				if (service == null)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Matches T against five interfaces by exact type. For example, IElementAccess gets a
			/// new ElementAccess, while any other T returns default, which is null for reference
			/// types.
			/// </summary>
			T CreateService<T>()
			{
				if (typeof(T) == typeof(ICustomizationAccess))
				{
					return (T)(object)new CustomizationAccess();
				}

				if (typeof(T) == typeof(IDataPropertyAccess))
				{
					return (T)(object)new DataPropertyAccess();
				}

				if (typeof(T) == typeof(IDataItemAccess))
				{
					return (T)(object)new DataItemAccess();
				}

				if(typeof(T) == typeof(IElementAccess))
				{
					return (T)(object)new ElementAccess();
				}
				
				if(typeof(T) == typeof(IMapSetAccess))
				{
					return (T)(object)new MapSetAccess();
				}

				return default(T);
			}
		}
	}
}
