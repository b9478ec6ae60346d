/*
 * Takes the Enhance object passed under the Update scene parameter and queues its base unit's 3D
 * model and deck card sprite by resource_unit_id. The model prefab and the sprite's texture are
 * kept in loadedAssets.
 */
using System.Collections;
using UnityEngine;
using App.Model.UnitUpdate.Dliver;

namespace App
{
	public class RiderDliverEnhancePlayLoadedAssets
	{
		public GameObject baseRiderModelObject;
		public Texture2D baseCardTexture;
	}

	public class RiderDliverEnhancePlayAssetLoader : BatchAssetLoader
	{
		private RiderDliverEnhancePlayLoadedAssets loadedAssets = new RiderDliverEnhancePlayLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			// The as cast gives null for a missing value or one of another type, and the GetBase
			// call below would then throw.
			Enhance dliver = sceneParams["Update"] as Enhance;
	
			AddPreloadChara3DModel(dliver.GetBase().resource_unit_id, 
				prefab => loadedAssets.baseRiderModelObject = prefab);
			AddPreloadCharaDeckSprite(dliver.GetBase().resource_unit_id,
				spr => loadedAssets.baseCardTexture = spr.texture);
		}

		public RiderDliverEnhancePlayLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}
