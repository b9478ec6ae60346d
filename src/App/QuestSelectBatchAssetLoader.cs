/*
 * Queues the C_ButtleBtn sprite-studio prefab from the main atlas and keeps it in a private
 * QuestLoadedAssets, which the screen reads through GetLoadedAssets.
 */
using System.Collections;
using UnityEngine;

namespace App
{
	public class QuestLoadedAssets
	{
		public GameObject ssStartBattleButton;
	}

	public class QuestSelectBatchAssetLoader :BatchAssetLoader 
	{
		private QuestLoadedAssets loadedAssets = new QuestLoadedAssets();
		
		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			AddPreloadSpriteStudio("main", "C_ButtleBtn", prefab => loadedAssets.ssStartBattleButton = prefab);
		}
		public QuestLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}
