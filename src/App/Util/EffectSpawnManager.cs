/*
 * Creates one shared spawner on first use, holding an XffectCacheEx component on its own new
 * GameObject. Spawning pulls an instance from that cache, activates it, and records how long the
 * pull took under the prefab's name. SetCache runs a coroutine on the cache that waits for an
 * effect to deactivate and then moves it under the cache's transform, which is the test IsInCache
 * uses.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Util {
	/// <summary>
	/// エフェクト管理クラス
	/// </summary>
	class EffectSpawnManager {
		static EffectSpawnManager instance = null;
		XffectCacheEx cache;
		//<summary>パフォーマンス計測数値格納用ディクショナリ</summary>
		Dictionary<string, List<float>> performanceDict = new Dictionary<string, List<float>>();

		private EffectSpawnManager() {
			cache = new GameObject("XffectCache").AddComponent<XffectCacheEx>();
			SpawnEffectEnabled = true;
		}

		public static EffectSpawnManager Instance {
			get {
				// Unity's overloaded null check makes a destroyed cache component compare equal to
				// null, so a destroyed cache makes this getter drop the old instance and build a
				// new one with a fresh cache object.
				if (instance != null && !instance.IsExistCache()) {
					instance.Release();
				}
				if (instance == null) {
					instance = new EffectSpawnManager();
				}
				return instance;
			}
		}

		public static bool IsEnabled()
		{
			// Unlike Instance, this never creates the spawner, so it returns false before first
			// use.
			if (instance == null) return false;
			return instance.IsExistCache(); 
		}

		/// <summary>
		/// XffectCacheが健在ならtrue
		/// </summary>
		private bool IsExistCache() {
			return cache != null;
		}

		/// <summary>
		/// XffectCacheが存在しない場合、当クラスを破棄する
		/// </summary>
		private void Release() {
			cache = null;
			performanceDict.Clear();
			performanceDict = null;
			instance = null;
		}

		//Spawn()処理の実行を抑制するフラグ
		public bool SpawnEffectEnabled { get; set; }
		
		public GameObject Spawn(GameObject original) {
			if (!SpawnEffectEnabled) {
				return null;
			}
			float begin = Time.realtimeSinceStartup;

			var obj = cache.ReleaseEffect(original);
			//以前の仕様準拠、ReleaseEffect時にSetActive(true)
			if (!obj.activeSelf) {
				obj.SetActive(true);
			}
			// Elapsed time is in seconds from the real-time clock, so pausing or time scaling does
			// not change it.
			float time = Time.realtimeSinceStartup - begin;

			//パフォーマンス測定
			if (!performanceDict.ContainsKey(original.name)) {
				performanceDict.Add(original.name, new List<float>());
			}
			performanceDict[original.name].Add(time);

			
			return obj;
		}
		//パフォーマンスログ出力
		public string DumpPerformanceLog() {
			string strResult = string.Empty;
			lock (instance.performanceDict) {
				if (instance.performanceDict.Count > 0) {
					// Prefabs are ordered by slowest average first. For example, samples 0.002 and
					// 0.004 give a line of the name, about 3 (milliseconds), and 2.
					var sorted = from pair in instance.performanceDict
								 orderby pair.Value.Average() descending
								 select pair;
					strResult += sorted.Aggregate(string.Empty, (str, pair) =>
						str + string.Format("{0}\t{1}\t{2}\n",
							pair.Key,
							(pair.Value.Average() * 1000.0f),
							pair.Value.Count));
				}
			}
			return strResult;
		}
		//パフォーマンスログクリア
		public void ClearPerformanceLog() {
			instance.performanceDict.Clear();
		}

		public bool IsInCache(GameObject obj) {
			if( obj == null ) {
				Debug.LogError( "obj is null, might be destroyed." );
				// A null object or a destroyed cache is reported as true, the same answer as an
				// object already cached.
				return true;
			}
			if( cache == null ) {
				Debug.LogError( "cache (XffectCacheEx) is null, might be destoryed." );
				return true;
			}

			return obj.transform.parent == cache.transform;
		}

		public void SetCache(GameObject obj) {
			// Objects whose name the cache does not hold are never reparented.
			if( !cache.ContainsEffect( obj.name ) ) {
				return;
			}
			cache.StartCoroutine( SetCacheCoroutine( obj ) );
		}

		/// <summary>
		/// キャッシュクリア
		/// </summary>
		public void ClearCache(int cacheCount = 20) {
			cache.ClearCacheWithCacheCount(cacheCount);
		}

		/// <summary>
		/// 視点が狭くなるエフェクトはアニメーション終了後もしばらく再生しているため、時間がたったらキャッシュに登除する
		/// </summary>
		IEnumerator SetCacheCoroutine(GameObject obj) {
			yield return 0;//一時停止中すぎると困るため一旦一回処理させる
			if( obj == null ) {
				yield break;
			}
			// Checks once per frame, and after each wait returns early if the object has been
			// destroyed in the meantime.
			while (obj.activeSelf) {
				//BattleManager.Instance.BattleState.OnLateUpdateActionRoutine()中ではdestroyされている場合があるため
				yield return 0;
				if( obj == null ) {
					yield break;
				}
			}
			if( obj == null ) {
				yield break;
			}
			obj.transform.parent = cache.transform;
		}
	}
}
