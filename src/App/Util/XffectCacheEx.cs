/*
 * Extends the Xft effect cache so that prefabs whose XffectComponent sits below the root, or that
 * have none, can be pooled too. CacheEffect files a new instance under EffectDic when the
 * component is on the root, and under EffectInstanceDic otherwise. ReleaseEffect first tries to
 * reuse a pooled inactive instance, then a base-class one, and only then instantiates a new copy;
 * StopEffect deactivates instances so they can be reused. Every ReleaseEffect stamps the prefab
 * name in lastAccessDic, and ClearCacheWithCacheCount uses those times to evict the least recently
 * used names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xft;

namespace App.Util
{
	public class XffectCacheEx : XffectCache 
	{
		/// <summary>
		/// Counts distinct cached names across both dictionaries, not individual instances.
		/// </summary>
		public int CacheCount { get { return EffectInstanceDic.Count + EffectDic.Count; } }

		protected Dictionary<string, List<GameObject>> EffectInstanceDic = new Dictionary<string, List<GameObject>>();
		/// <summary>
		/// Records the last ReleaseEffect time per prefab name, which sets the eviction order.
		/// </summary>
		protected Dictionary<string, DateTime> lastAccessDic = new Dictionary<string, DateTime>();

		public override void Init()
		{
			base.Init();
		}

		public void ClearCache()
		{
			// Destroy takes effect after the current update, so the children keep their indices
			// while this loop runs.
			for (int i = 0, i_max = transform.childCount; i < i_max; i++)
			{
				Destroy(transform.GetChild(i).gameObject);
			}

			EffectInstanceDic = new Dictionary<string, List<GameObject>>();
			EffectDic = new Dictionary<string, List<XffectComponent>>();
		}

		public void ClearCacheWithCacheCount(int cacheCount)
		{
			// With fewer names than cacheCount, nothing is evicted. With exactly cacheCount names,
			// the Skip below yields no keys.
			if (lastAccessDic.Count < cacheCount)
			{
				return;
			}

			// Holds the names to evict. The names are sorted newest first and the cacheCount most
			// recent are skipped, so five names with cacheCount 3 put the two least recently
			// released here.
			string[] remainKeys = lastAccessDic.OrderByDescending(pair => pair.Value).Select(pair => pair.Key).Skip(cacheCount).ToArray();

			lastAccessDic = lastAccessDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
			EffectInstanceDic = EffectInstanceDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
			EffectDic = EffectDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);

			// Instances are matched to evicted names by GameObject name, which CacheEffect and
			// AddXffectInstance set to the prefab name.
			for (int i = 0, i_max = transform.childCount; i < i_max; i++)
			{
				GameObject go = transform.GetChild(i).gameObject;

				if (remainKeys.Contains(go.name))
				{
					Destroy(go);
				}
			}
		}

		/// <summary>
		/// Returns an active instance of prefab. It tries, in order, a pooled inactive instance,
		/// the base-class pool, and then a new copy.
		/// </summary>
		public GameObject ReleaseEffect(GameObject prefab)
		{
			string name = prefab.name;

			if (!lastAccessDic.ContainsKey(prefab.name))
			{
				lastAccessDic.Add(prefab.name, DateTime.Now);
			}
			else
			{
				lastAccessDic[prefab.name] = DateTime.Now;
			}

			if (ContainsEffect(name))
			{
				// For a name held only in EffectDic, this returns null, which sends control to the
				// base-class ReleaseEffect below.
				GameObject go = GetEffectInstance(name);

				if (go != null)
				{
					go.SetActive(true);
					XffectComponent[] eft1 = go.GetComponentsInChildren<XffectComponent>(true);

					if (eft1.Length > 0)
					{
						eft1[0].Initialize();
						eft1[0].Active();
					}

					return go;
				}

				XffectComponent eft2 = ReleaseEffect(name);

				if(eft2 != null)
				{
					return eft2.gameObject;
				}

				Debug.LogWarning(string.Format("{0} is not cached.", name));
				// Neither pool produced an instance, so the name's entries are destroyed and
				// removed before a fresh copy is cached.
				RemoveFromCache(name);
			}

			return CacheEffect(prefab);
		}

		GameObject GetEffectInstance(string name)
		{
			if (!EffectInstanceDic.ContainsKey(name))
			{
				Debug.LogError("there is no effect:" + name + " in effect cache!");
				return null;
			}

			List<GameObject> list = EffectInstanceDic[name];

			if (list == null)
			{
				Debug.LogWarning("cache[" + name + "] list might be destroyed.");
				return null;
			}

			// Unity's == null is true for destroyed objects, so entries destroyed elsewhere are
			// skipped. The first inactive instance counts as free.
			foreach (GameObject go in list)
			{
				if (go == null)
				{
					continue;
				}

				if (!go.activeSelf)
				{
					return go;
				}
			}

			// Every live instance is in use, so the pool grows by one.
			return AddXffectInstance(name);
		}

		/// <summary>
		/// Clones the template found by FindXffect and returns the clone inactive; ReleaseEffect
		/// then activates it.
		/// </summary>
		GameObject AddXffectInstance(string name)
		{
			Transform trans = FindXffect(name);

			if (trans == null)
			{
				Debug.LogWarning("object:" + name + "doesn't exist!");
				return null;
			}

			Transform tmpTrans = UnityEngine.Object.Instantiate(trans, Vector3.zero, Quaternion.identity) as Transform;
			GameObject go = tmpTrans.gameObject;

			tmpTrans.parent = transform;
			XffectComponent.SetActive(go, false);
			// Instantiate appends "(Clone)" to names, so the name is restored for name-based
			// lookups and eviction.
			go.gameObject.name = trans.gameObject.name;

			EffectInstanceDic[name].Add(go);

			XffectComponent[] eft = go.GetComponentsInChildren<XffectComponent>(true);
		
			if (eft != null && eft.Length > 0)
			{
				eft[0].Initialize();
			}

			return go;
		}

		void RemoveFromCache(string name)
		{
			if (EffectInstanceDic.ContainsKey(name))
			{
				List<GameObject> list = EffectInstanceDic[name];

				foreach (GameObject go in list.Where(a => a != null))
				{
					UnityEngine.Object.Destroy(go);
				}

				list.Clear();
				EffectInstanceDic.Remove(name);
			}
			else if (EffectDic.ContainsKey(name))
			{
				List<XffectComponent> list = EffectDic[name];

				foreach (XffectComponent e in list.Where(a => a != null))
				{
					UnityEngine.Object.Destroy(e.gameObject);
				}

				list.Clear();
				EffectDic.Remove(name);
			}
		}

		/// <summary>
		/// When the base cache has no template, falls back to the first pooled instance under this
		/// name.
		/// </summary>
		public override Transform FindXffect(string name)
		{
			Transform trans = base.FindXffect(name);

			if (trans != null)
			{
				return trans;
			}

			if (EffectInstanceDic.ContainsKey(name))
			{
				GameObject go = EffectInstanceDic[name].First();

				if (go == null)
				{
					return null;
				}

				return go.transform;
			}

			Debug.LogWarning(name + " is not found.");

			return null;
		}

		public GameObject CacheEffect(GameObject prefab)
		{
			GameObject go = Instantiate(prefab) as GameObject;
			go.name = prefab.name;
			go.transform.parent = transform;

			XffectComponent eft = go.GetComponent<XffectComponent>();

			if (eft != null)
			{
				eft.AutoDestroy = false;
				eft.Initialize();

				// eft.name is the GameObject's name, which was already set to prefab.name above.
				if (!EffectDic.ContainsKey(eft.name))
				{
					EffectDic[eft.name] = new List<XffectComponent>();
				}

				EffectDic[eft.name].Add(eft);
			}
			else
			{
				// Without a root component, the object is pooled in EffectInstanceDic, whether or
				// not a child component exists.
				XffectComponent eft2 = go.GetComponentInChildren<XffectComponent>();

				if (eft2 != null)
				{
					eft2.AutoDestroy = false;
					eft2.Initialize();
				}

				if (!EffectInstanceDic.ContainsKey(go.name))
				{
					EffectInstanceDic[go.name] = new List<GameObject>();
				}

				EffectInstanceDic[go.name].Add(go);
			}

			return go;
		}

		public override bool ContainsEffect(string name)
		{
			bool base_v = base.ContainsEffect(name);

			if (base_v)
			{
				return base_v;
			}

			return EffectInstanceDic.ContainsKey(name);
		}

		public override void StopEffect(string eftName)
		{
			if (!EffectInstanceDic.ContainsKey(eftName))
			{
				base.StopEffect(eftName);				
			}
			else
			{
				List<GameObject> list = EffectInstanceDic[eftName];

				// Deactivated instances become free for GetEffectInstance to hand out again.
				foreach (GameObject go in list)
				{
					go.SetActive(false);
				}
			}
		}
	}
}
