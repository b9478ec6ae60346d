/*
 * Instantiates the card animation sync prefab from the loaded battle assets under animationRoot on
 * Awake. It then exposes that instance's BattleCardAnimationSync component, and drops both
 * references on destroy.
 */
using BattleScene;
using BattleScene.Logic;
using BattleScene.UI;
using UnityEngine;

namespace UI.Module.Rider.Common
{
    public class BattleRiderSlotAnimationSync: MonoBehaviour
    {
        [SerializeField] private GameObject animationRoot;
        
        private BattleCardAnimationSync cardAnimSync;
        
        private void Awake()
        {
            var loadedAssets = BattleResourceManager.Instance.GetLoadedAssets();
            
            var prefabSync = loadedAssets.CardAnimationSync;
            BattleAssert.UnexpectedCheck(prefabSync);
            
            var findAssets = Instantiate(prefabSync);
            // Passing false keeps the prefab's local transform values relative to animationRoot.
            findAssets.transform.SetParent(animationRoot.transform, false);
            
            cardAnimSync = findAssets.GetComponent<BattleCardAnimationSync>();
        }

        private void OnDestroy()
        {
            animationRoot = null;
            cardAnimSync = null;
        }
        
        public BattleCardAnimationSync GetCardAnimationSync()
        {
            return cardAnimSync;
        }
    }
}
