// Stand-in for the Xffect effect system (namespace Xft): XffectCache, a pool of effects kept as
// children of the cache object, by name. Init takes the XffectComponents already under it;
// ReleaseEffect hands out a free (inactive) one, or a new copy of the first, and starts it.
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
	public class XffectCache : MonoBehaviour
	{
		protected Dictionary<string, List<XffectComponent>> EffectDic = new Dictionary<string, List<XffectComponent>>();

		private bool inited;

		private void Awake()
		{
			Init();
		}

		public virtual void Init()
		{
			if (inited)
			{
				return;
			}
			inited = true;
			foreach (Transform child in transform)
			{
				XffectComponent effect = child.GetComponent<XffectComponent>();
				if (effect == null)
				{
					continue;
				}
				effect.Initialize();
				if (!EffectDic.ContainsKey(child.name))
				{
					EffectDic[child.name] = new List<XffectComponent>();
				}
				EffectDic[child.name].Add(effect);
				XffectComponent.SetActive(child.gameObject, false);
			}
		}

		public virtual Transform FindXffect(string name)
		{
			List<XffectComponent> list;
			if (!EffectDic.TryGetValue(name, out list) || list == null)
			{
				return null;
			}
			foreach (XffectComponent effect in list)
			{
				if (effect != null)
				{
					return effect.transform;
				}
			}
			return null;
		}

		public virtual bool ContainsEffect(string name)
		{
			return EffectDic.ContainsKey(name);
		}

		public XffectComponent ReleaseEffect(string name)
		{
			List<XffectComponent> list;
			if (!EffectDic.TryGetValue(name, out list) || list == null)
			{
				Debug.LogError("there is no effect:" + name + " in effect cache!");
				return null;
			}
			foreach (XffectComponent effect in list)
			{
				if (effect != null && !effect.gameObject.activeSelf)
				{
					effect.Active();
					return effect;
				}
			}
			Transform source = FindXffect(name);
			if (source == null)
			{
				return null;
			}
			GameObject copy = (GameObject)Instantiate(source.gameObject);
			copy.name = name;
			copy.transform.parent = transform;
			XffectComponent added = copy.GetComponent<XffectComponent>();
			list.Add(added);
			added.Active();
			return added;
		}

		public virtual void StopEffect(string name)
		{
			List<XffectComponent> list;
			if (!EffectDic.TryGetValue(name, out list) || list == null)
			{
				return;
			}
			foreach (XffectComponent effect in list)
			{
				if (effect != null)
				{
					effect.DeActive();
				}
			}
		}
	}
}
