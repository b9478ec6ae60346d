/*
 * Holds a start and an end LocationType set in the inspector.
 */
using UnityEngine;

namespace App.View.Common
{
    public class EffectLocation : MonoBehaviour
    {
        [SerializeField] public LocationType from;
        [SerializeField] public LocationType to;
    }
}
