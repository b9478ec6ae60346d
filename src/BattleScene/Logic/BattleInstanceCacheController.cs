using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
	/// <summary>
	/// インスタンスキャッシュ制御: instances made from prefabs are kept by key and handed out
	/// again after their BattleInstanceCache is released, instead of being instantiated anew.
	/// Registered removers limit how many released instances of a key DeleteCache keeps.
	/// </summary>
	public class BattleInstanceCacheController
	{
		private readonly Dictionary<string, List<BattleInstanceCache>> pool = new Dictionary<string, List<BattleInstanceCache>>();
		private readonly List<IBattleInstanceCacheRemover> removers = new List<IBattleInstanceCacheRemover>();

		public GameObject GetObject(string key, Func<string, GameObject> prefabGetter, Action<string, GameObject> onCreated = null)
		{
			return GetObject<BattleInstanceCache>(key, prefabGetter, onCreated);
		}

		/// <summary>
		/// A released instance of the key is reused when there is one; otherwise the prefab is
		/// instantiated, the cache component T is attached and onCreated runs once on it.
		/// </summary>
		public GameObject GetObject<T>(string key, Func<string, GameObject> prefabGetter, Action<string, GameObject> onCreated = null)
			where T : BattleInstanceCache
		{
			List<BattleInstanceCache> list;
			if (pool.TryGetValue(key, out list) && list.Count > 0)
			{
				var cached = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				cached.gameObject.SetActive(true);
				return cached.gameObject;
			}

			GameObject prefab = prefabGetter(key);
			if (prefab == null)
			{
				return null;
			}
			GameObject obj = UnityEngine.Object.Instantiate(prefab);
			T cache = obj.AddComponent<T>();
			cache.Setup(this, key);
			if (onCreated != null)
			{
				onCreated(key, obj);
			}
			return obj;
		}

		/// <summary>
		/// Takes back a released instance.
		/// </summary>
		public void Return(BattleInstanceCache cache)
		{
			List<BattleInstanceCache> list;
			if (!pool.TryGetValue(cache.Key, out list))
			{
				list = new List<BattleInstanceCache>();
				pool.Add(cache.Key, list);
			}
			if (!list.Contains(cache))
			{
				list.Add(cache);
			}
		}

		public void AddRemover(IBattleInstanceCacheRemover remover)
		{
			if (!removers.Contains(remover))
			{
				removers.Add(remover);
			}
		}

		public void RemoveRemover(IBattleInstanceCacheRemover remover)
		{
			removers.Remove(remover);
		}

		/// <summary>
		/// For each key a remover targets, released instances beyond its reusable count are
		/// destroyed (-1 keeps them all). Resident (fast) caches are kept.
		/// </summary>
		public void DeleteCache()
		{
			foreach (var pair in pool)
			{
				foreach (var remover in removers)
				{
					if (!remover.IsTarget(pair.Key))
					{
						continue;
					}
					int reusable = remover.GetReusableCount(pair.Key);
					if (reusable < 0)
					{
						continue;
					}
					var list = pair.Value;
					for (int i = list.Count - 1; i >= 0 && list.Count > reusable; i--)
					{
						if (list[i] is BattleInstanceFastCache)
						{
							continue;
						}
						UnityEngine.Object.Destroy(list[i].gameObject);
						list.RemoveAt(i);
					}
				}
			}
		}

		public void Release()
		{
			foreach (var list in pool.Values)
			{
				foreach (var cache in list)
				{
					if (cache != null)
					{
						UnityEngine.Object.Destroy(cache.gameObject);
					}
				}
				list.Clear();
			}
			pool.Clear();
			removers.Clear();
		}
	}

	/// <summary>
	/// Attached to every instance the cache controller makes; Release hands it back for reuse
	/// after removing the components added to it while it was in use.
	/// </summary>
	public class BattleInstanceCache : MonoBehaviour
	{
		private BattleInstanceCacheController controller;
		private readonly List<MonoBehaviour> removeComponents = new List<MonoBehaviour>();

		public string Key { get; private set; }

		public void Setup(BattleInstanceCacheController controller, string key)
		{
			this.controller = controller;
			this.Key = key;
		}

		public void AddRemoveComponent(MonoBehaviour component)
		{
			removeComponents.Add(component);
		}

		public void Release()
		{
			foreach (var component in removeComponents)
			{
				if (component != null)
				{
					Destroy(component);
				}
			}
			removeComponents.Clear();

			gameObject.SetActive(false);
			if (controller != null)
			{
				controller.Return(this);
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Cache for resident objects (UI and the like): DeleteCache never destroys them.
	/// </summary>
	public class BattleInstanceFastCache : BattleInstanceCache
	{
	}
}
