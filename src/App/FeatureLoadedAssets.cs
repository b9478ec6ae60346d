/*
 * Holds the two guild event prefabs, each null until loaded.
 */
using UnityEngine;

namespace App
{
    public class FeatureLoadedAssets
    {
        public GameObject ssVScore = null;
        public GameObject battleBtn = null;
    }
}
