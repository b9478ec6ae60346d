/*
 * Takes the Evolution object from the Update scene parameter and queues its base unit's 3D model
 * and deck card sprite by resource_unit_id. The model prefab and the sprite's texture are stored
 * in loadedAssets.
 */
using System.Collections;
using UnityEngine;
using App.Model.UnitUpdate.SpecialSkill;

namespace App
{
	public class RiderSpecialSkillEvolutionPlayLoadedAssets
	{
		public GameObject baseRiderModelObject;
		public Texture2D baseCardTexture;
	}

	public class RiderSpecialSkillEvolutionPlayAssetLoader : BatchAssetLoader
	{
		private RiderSpecialSkillEvolutionPlayLoadedAssets loadedAssets = new RiderSpecialSkillEvolutionPlayLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			// The as cast gives null for a missing or mistyped value, and GetBase would then
			// throw.
			Evolution evolution = sceneParams["Update"] as Evolution;
	
			AddPreloadChara3DModel(evolution.GetBase().resource_unit_id, 
				prefab => loadedAssets.baseRiderModelObject = prefab);
			AddPreloadCharaDeckSprite(evolution.GetBase().resource_unit_id,
				spr => loadedAssets.baseCardTexture = spr.texture);
		}

		public RiderSpecialSkillEvolutionPlayLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}
