/*
 * Holds one card's mark sprite object plus the effect objects that MarkCard tints with the card
 * color.
 */
using UnityEngine;

namespace App.View.Direction
{
    public class ArousalCard : MonoBehaviour
    {
        public GameObject markObject;
        public GameObject flashObject;
        public GameObject flareObject;
        public GameObject xTrailObject;
        public GameObject xffextParticleLayerObject;
    }
}
