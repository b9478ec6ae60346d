/*
 * Mirrors a static cache and its expiry table into a serialized string list so they show in the
 * Inspector, rebuilding the list every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HttpCacheDebugDisplay : MonoBehaviour
{
	/**
	 * Inspectorに表示するキャッシュ情報
	 */
	[SerializeField]
	private List<string> cacheDisplay = new List<string>();

	/**
	 * キャッシュデータリスト
	 */
	private static Dictionary<string, object> cache;
	
	/**
	 * キャッシュデータをセットする
	 */
	public static void SetCache(Dictionary<string, object> cache, Dictionary<string, DateTime> expire)
	{
		// ?? keeps the first dictionaries passed in; later calls with other dictionaries change
		// nothing.
		HttpCacheDebugDisplay.cache = HttpCacheDebugDisplay.cache ?? cache;
		HttpCacheDebugDisplay.expire = HttpCacheDebugDisplay.expire ?? expire;
	}

	/**
	 * キャッシュの有効期限
	 */
	private static Dictionary<string, DateTime> expire;

	void Update()
	{
		// Does nothing until SetCache has supplied an expiry table.
		if (expire == null)
		{
			return;
		}

		cacheDisplay.Clear();

		// Walks the expiry table and lists only keys also present in the cache, as
		// key(expiry):value type.
		foreach (KeyValuePair<string, DateTime> kvp in expire)
		{
			if (cache.ContainsKey(kvp.Key))
			{
				var item = cache[kvp.Key];
				cacheDisplay.Add(kvp.Key + "(" + kvp.Value + "):" + item.GetType());
			}
		}
	}
}
