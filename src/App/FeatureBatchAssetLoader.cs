/*
 * Queues two guild event sprite animations and stores each prefab in a FeatureLoadedAssets
 * instance when it loads; callers read that instance back.
 */
using System.Collections;
using UnityEngine;
using App;

namespace App
{
    public class FeatureBatchAssetLoader : BatchAssetLoader
    {
        private FeatureLoadedAssets loadedAssets = new FeatureLoadedAssets();

        public override void Initialize(Hashtable sceneParams)
        {
            base.Initialize(sceneParams);
            AddPreloadSpriteStudio("guildeventanime", "VScore", delegate (GameObject prefab)
            {
                this.loadedAssets.ssVScore = prefab;
            });
            AddPreloadSpriteStudio("guildeventanime", "G_ButtleBtn_set", delegate (GameObject prefab)
            {
                this.loadedAssets.battleBtn = prefab;
            });
        }
        /// <summary>
        /// Returns the same instance every time, so a field stays null until its load completes.
        /// </summary>
        public FeatureLoadedAssets GetLoadedAssets()
        {
            return this.loadedAssets;
        }
    }
}
