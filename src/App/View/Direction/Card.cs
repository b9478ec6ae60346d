/*
 * Holds the textures and layout entries for one card's face and back, with the frame, background
 * and type images each given as a list of Element entries. It has no methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace App.View.Direction
{
    public class Card : MonoBehaviour
    {
        // 絵柄
        public Texture2D chara;
        // 枠
        public Texture2D frame;
        // 背景
        public Texture2D bg;
        // 種類
        public Texture2D type;
        // 裏面
        public Texture2D back;

        const int maxVal = 32;

        /// <summary>
        /// Each entry pairs a texture with integer position and size values.
        /// </summary>
        [SerializeField]
        public List<Element> frameImage = new List<Element>();

        [SerializeField]
        public List<Element> bgImage = new List<Element>();

        [SerializeField]
        public List<Element> typeImage = new List<Element>();

        public string cardName;

        public int jumpElement;
    }

}
