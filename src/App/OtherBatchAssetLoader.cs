/*
 * Queues the model named other from the main sprite-studio atlas and keeps the prefab in
 * loadedAssets.ssAnimationPrefab once its callback runs; GetLoadedAssets returns that holder.
 */
using System.Collections;
using UnityEngine;

namespace App
{
	public class OtherLoadedAssets
	{
		public GameObject ssAnimationPrefab;
	}

	public class OtherBatchAssetLoader : BatchAssetLoader
	{
		public OtherLoadedAssets loadedAssets = new OtherLoadedAssets();
		
		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);


      AddPreloadSpriteStudio("main", "other", prefab => loadedAssets.ssAnimationPrefab = prefab);
      
    }
    public OtherLoadedAssets GetLoadedAssets()
    {
      return loadedAssets;
    }
  }
}
