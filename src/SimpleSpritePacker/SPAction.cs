/*
 * Serializable record of one add or remove step on a sprite, with its resource and sprite details.
 */
using System;
using UnityEngine;

namespace SimpleSpritePacker
{
    [Serializable]
    public class SPAction
    {
        public ActionType actionType;
        public UnityEngine.Object resource;
        public SPSpriteInfo spriteInfo;

        public enum ActionType
        {
            Sprite_Add,
            Sprite_Remove
        }
    }
}
