using UnityEngine;

namespace App.View
{
    /// <summary>
    /// Put on a battle background prefab: the ambient colour the battle models are tinted with
    /// while this background is shown.
    /// </summary>
    public class BackGroundColor : MonoBehaviour
    {
        public Color backGroundColor = Color.white;
    }
}
