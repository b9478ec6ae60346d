/*
 * Queues the patrol screen's three sprite-studio animations and two sound cue sheets. Each prefab
 * callback instantiates the prefab at once and keeps the new instance's Script_SpriteStudio_Root
 * component, so PatrolLoadedAssets holds live scene objects rather than prefabs. The cue sheets
 * are registered with the sound manager under the names they were requested by.
 */
using System.Collections;

namespace App
{
	public class PatrolLoadedAssets
	{
		public Script_SpriteStudio_Root patrolAnimation;
		public Script_SpriteStudio_Root noizeAnimation;
		public Script_SpriteStudio_Root isPatrolingAnimation;
	}

	public class PatrolBatchAssetLoader : BatchAssetLoader
	{
		public PatrolLoadedAssets loadedAssets = new PatrolLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			
			// GetComponent yields null when the instantiated prefab has no
			// Script_SpriteStudio_Root on its root.
			AddPreloadSpriteStudio("main", "noise",prefab => loadedAssets.noizeAnimation	= UnityEngine.Object.Instantiate(prefab).GetComponent<Script_SpriteStudio_Root>());
			AddPreloadSpriteStudio("main", "patrol",prefab => loadedAssets.patrolAnimation	= UnityEngine.Object.Instantiate(prefab).GetComponent<Script_SpriteStudio_Root>());
			AddPreloadSpriteStudio("main", "J_patrolTxt",prefab => loadedAssets.isPatrolingAnimation = UnityEngine.Object.Instantiate(prefab).GetComponent<Script_SpriteStudio_Root>());
			
			//SE
			AddPreloadAdxSe("j_tansa_start", adxPlayData => Singleton<SoundManager>.Instance.AddAdxData("j_tansa_start",adxPlayData));
			AddPreloadAdxSe("j_tansa_return", adxPlayData => Singleton<SoundManager>.Instance.AddAdxData("j_tansa_return",adxPlayData));
		}

		public PatrolLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}
