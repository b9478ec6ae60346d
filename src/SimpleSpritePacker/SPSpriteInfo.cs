/*
 * Holds a sprite entry, its source object plus the sprite it became, and orders entries by name.
 * The name comes from the target sprite when set, or else from the source. The comparison size
 * prefers the source's own dimensions and uses the target sprite's rectangle only when there is no
 * source.
 */
using System;
using UnityEngine;

namespace SimpleSpritePacker
{
    [Serializable]
    public class SPSpriteInfo : IComparable<SPSpriteInfo>
    {
        public UnityEngine.Object source;
        public UnityEngine.Sprite targetSprite;

        /// <summary>
        /// Sorting a list of entries uses this, so entries with neither object set sort by the
        /// empty name.
        /// </summary>
        public int CompareTo(SPSpriteInfo other)
        {
            return this.name.CompareTo(other.name);
        }

        public string name
        {
            get
            {
                if (targetSprite != null)
                    return targetSprite.name;
                else
                    if (source != null)
                        return source.name;
                return string.Empty;
            }
        }

        public UnityEngine.Vector2 sizeForComparison
        {
            get
            {
                // A source that is neither a Texture2D nor a Sprite gives zero here, even if
                // targetSprite is set, because the target branch is never reached.
                if (source != null)
                {
                    if (source is Texture2D)
                    {
                        return new UnityEngine.Vector2((float)(source as Texture2D).width, (float)(source as Texture2D).height);
                    }
                    if (source is Sprite)
                    {
                        return (source as Sprite).rect.size;
                    }
                    else
                    {
                        return UnityEngine.Vector2.zero;
                    }
                }
                if (targetSprite != null)
                {
                    return targetSprite.rect.size;
                }
                return UnityEngine.Vector2.zero;
            }
        }
    }
}
