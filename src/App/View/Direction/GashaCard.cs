using UnityEngine;

namespace App.View.Direction
{
    /// <summary>
    /// A card of the gasha staging; cardObject is the mesh that shows the drawn rider's card.
    /// </summary>
    public class GashaCard : MonoBehaviour
    {
        public GameObject cardObject;
    }
}
