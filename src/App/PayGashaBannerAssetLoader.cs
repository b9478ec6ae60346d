/*
 * Reads a sprite-studio name, a background name and unit ids from the scene parameters. It queues
 * only the assets not already in the loaded-asset dictionaries and stores each loaded prefab under
 * its name or id. The getters then serve lookups, logging an error and returning null for a
 * missing key. Because the dictionaries live on the loader's field, a later Initialize on the same
 * loader skips anything already loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App
{
	public class PayGashaBannerLoadedAssets
	{
		public Dictionary<string, GameObject> ssPrefabDict = new Dictionary<string, GameObject>();
		public Dictionary<string, GameObject> bgPrefabDict = new Dictionary<string, GameObject>();
		public Dictionary<long, GameObject> unitPrefabDict = new Dictionary<long, GameObject>();

		public GameObject GetSsPrefab(string ssName)
		{
			GameObject prefab = null;
			if (!ssPrefabDict.TryGetValue(ssName, out prefab))
			{
				Debug.LogErrorFormat("{0} ss does not exists.", ssName);
			}
			return prefab;
		}

		public GameObject GetBgPrefab(string bgName)
		{
			GameObject prefab = null;
			if (!bgPrefabDict.TryGetValue(bgName, out prefab))
			{
				Debug.LogErrorFormat("{0} bg does not exists.", bgName);
			}
			return prefab;
		}

		/// <summary>
		/// Returns an array that matches unitIds in order and length, leaving null in the slot of
		/// any missing id after logging it. For example, ids {10, 20} with only 10 loaded give
		/// {prefab10, null}.
		/// </summary>
		public GameObject[] GetUnitPrefabs(long[] unitIds)
		{
			var prefabs = new GameObject[unitIds.Length];
			for (int i = 0; i < unitIds.Length; i++)
			{
				GameObject prefab = null;
				if (!unitPrefabDict.TryGetValue(unitIds[i], out prefab))
				{
					Debug.LogErrorFormat("{0} unit does not exists.", unitIds[i]);
				}
				prefabs[i] = prefab;
			}
			return prefabs;
		}
	}

	/// <summary>
	/// 担いだままガシャ引かせる画面用
	/// </summary>
	public class PayGashaBannerAssetLoader : BatchAssetLoader
	{
		/// <summary>
		/// Used as Hashtable keys, and boxed enum values only match the same enum value, so callers
		/// must pass these members rather than plain ints or strings.
		/// </summary>
		public enum Keys : int
		{
			SsName,
			BgName,
			UnitIds,
		}

		public PayGashaBannerLoadedAssets loadedAssets = new PayGashaBannerLoadedAssets();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="sceneParams"></param>
		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);

			var ssName = sceneParams[Keys.SsName] as string;
			var bgName = sceneParams[Keys.BgName] as string;
			var unitIds = sceneParams[Keys.UnitIds] as long[];

			// スプライトスタジオ
			string atlasName = ssName;
			// The atlas is the ss name itself and the model adds a suffix: ssName abc loads model
			// abc_banner from atlas abc.
			string ssModelName = ssName + "_banner";
			if (!loadedAssets.ssPrefabDict.ContainsKey(ssName))
			{
				AddPreloadSpriteStudio(atlasName, ssModelName, prefab => loadedAssets.ssPrefabDict[ssName] = prefab);
			}

			// 背景
			if (!loadedAssets.bgPrefabDict.ContainsKey(bgName))
			{
				AddPreloadPrafabBannerBg(bgName, prefab => loadedAssets.bgPrefabDict[bgName] = prefab);
			}

			// ライダー（カム含む）
			foreach (var unitId in unitIds)
			{
				if (!loadedAssets.unitPrefabDict.ContainsKey(unitId))
				{
					AddPreloadChara3DModel(unitId, OnLoadChara3DModel(unitId));
				}
			}
		}

		/// <summary>
		/// Each returned callback captures the id it was built with and stores the prefab under
		/// that id.
		/// </summary>
		private Action<GameObject> OnLoadChara3DModel(long id)
		{
			return (prefab) =>
			{
				loadedAssets.unitPrefabDict[id] = prefab;
			};
		}
	}
}
