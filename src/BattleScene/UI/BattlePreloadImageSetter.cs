/*
 * At Awake, fetches a sprite by its serialized name from the battle resource manager's loaded
 * assets and assigns it to every listed Image.
 */
using Logic = BattleScene.Logic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BattleScene.UI
{
    public class BattlePreloadImageSetter : MonoBehaviour
    {
        [SerializeField]
        private string TargetImageName;

        [SerializeField]
        private List<Image> imageList;

        void Awake()
        {
            var sprite = Singleton<Logic.BattleResourceManager>.Instance.GetLoadedAssets().GetSprite(TargetImageName);
            // The assets must already be loaded when this object wakes; a missing sprite is logged
            // and every image keeps its current sprite.
            if (sprite == null)
            {
                UnityEngine.Debug.LogError(" target sprite " + TargetImageName + " is not found.");
                return;
            }

            foreach (var image in imageList)
            {
                image.sprite = sprite;
            }
        }

    }
}
