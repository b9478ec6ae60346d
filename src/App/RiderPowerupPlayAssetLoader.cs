/*
 * Reads the Enhance object from the Update scene parameter and queues the base unit's model and
 * card. It then queues card images for the materials: one deck sprite texture per material unit
 * and one item icon texture per material item. materialCardTextures is cleared first and filled by
 * callbacks, so its order follows the order in which they run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model.UnitUpdate.Enhance;

namespace App
{
	public class RiderPowerupPlayLoadedAssets
	{
		public GameObject baseRiderModelObject;
		public Texture2D baseCardTexture;
		public List<Texture2D> materialCardTextures = new List<Texture2D>();
	}

	public class RiderPowerupPlayAssetLoader : BatchAssetLoader
	{
		private RiderPowerupPlayLoadedAssets loadedAssets = new RiderPowerupPlayLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			Enhance enhance = (Enhance)sceneParams["Update"];

			loadedAssets.materialCardTextures.Clear();

			AddPreloadChara3DModel(enhance.GetBase().resource_unit_id, 
				prefab => loadedAssets.baseRiderModelObject = prefab);
			AddPreloadCharaDeckSprite(enhance.GetBase().resource_unit_id,
				spr => loadedAssets.baseCardTexture = spr.texture);
			foreach (var item in enhance.GetMaterialUnits())
			{
				AddPreloadCharaDeckSprite(item.idResource,
					spr => loadedAssets.materialCardTextures.Add(spr.texture));
			}
			foreach (var item in enhance.GetMaterialItems())
			{
				// Copied to a local that the callback captures, so the icon is added useCount
				// times. A useCount of 3 adds the same texture three times, and 0 adds none.
				int matcount = item.useCount;
				AddPreloadTexture2D("ItemCard", $"icon_{item.idResource}"  ,Resource.AccessType.Public,Resource.DownloadType.Basic,
					tex=>{
						for(int i = 0; i < matcount ; i++)
						{
							loadedAssets.materialCardTextures.Add(tex);
						}
					}
				);
			}
    }

    public RiderPowerupPlayLoadedAssets GetLoadedAssets()
    {
      return loadedAssets;
    }
	}
}
