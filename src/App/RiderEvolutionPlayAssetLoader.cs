/*
 * Reads the Evolve object from the Update scene parameter and queues the unit's models before and
 * after evolution, the base unit's card sprite, and one icon sprite per material item from the
 * global image bundle. itemTextureList is cleared first so icons from an earlier Initialize on the
 * same loader do not pile up. New icons are appended in the order their callbacks run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model.UnitUpdate.Evolve;
using App.Util;

namespace App
{
	public class RiderEvolutionPlayLoadedAssets
	{
		public GameObject sourceRiderModelObject;
		public GameObject arousalRiderModelObject;
		public Texture2D baseUnitCardTex;
		public List<Sprite> itemTextureList = new List<Sprite>();
	}

	public class RiderEvolutionPlayAssetLoader : BatchAssetLoader
	{
		private RiderEvolutionPlayLoadedAssets loadedAssets = new RiderEvolutionPlayLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			// A direct cast, so a value of another type throws InvalidCastException here rather
			// than yielding null.
			Evolve evolve = (Evolve)sceneParams["Update"];

			loadedAssets.itemTextureList.Clear();

			AddPreloadChara3DModel(evolve.GetBase().resource_unit_id, 
				prefab => loadedAssets.sourceRiderModelObject = prefab);
			AddPreloadChara3DModel(evolve.GetEvolvedUnit().resource_unit_id, 
				prefab => loadedAssets.arousalRiderModelObject = prefab);

			//ライダーのカード
			AddPreloadCharaDeckSprite(evolve.GetBase().resource_unit_id, 
				spr => loadedAssets.baseUnitCardTex = spr.texture);
			

			//消費アイテムのアイコンを予め読み込んでおく
			foreach (var item in evolve.GetMaterialItems())
			{
				AddPreloadAtlasImage(Resource.ImageBundleType.Global, 
					AtlasNameManager.ConvertItemIconAtlasName(item.idResource),
					$"icon_{item.idResource}", 
					sp=>loadedAssets.itemTextureList.Add(sp)
					);
			}

		}


		public RiderEvolutionPlayLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}
