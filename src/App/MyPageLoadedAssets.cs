/*
 * Holds the my page login bonus animations and prefabs. The constant key names match the keys that
 * DebugAnimationPlayBatchAssetLoader fills.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App
{
    public class MyPageLoadedAssets
    {
        public const string SSKeyNameCutin = "cutin";
        public const string SSKeyNameFirstFlash = "first_flash";
        public const string SSKeyNameLoopFlash = "loop_flash";

        public Dictionary<string, GameObject> LoginBonusAnimations { get; set; }

        public GameObject DefenseQuestButtonPrefab { get; set; }

        public GameObject CharacterAnimationPrefab { get; set; }
    }
}
