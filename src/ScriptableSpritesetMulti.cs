/*
 * Asset that groups several sprite sets. GetSprite finds a set by its asset name and then uses
 * that set's name or index lookup; it returns null when no set matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScriptableSpritesetMulti : ScriptableObject
{
    public List<ScriptableSpriteset> spritesetList;

    public ScriptableSpriteset GetSpritesetByName(string name)
    {
        // If two sets share a name, the first one in the list wins.
        return spritesetList.Find(s => s.name == name);
    }

    public Sprite GetSprite(string spritesetName, string spriteName)
    {
        ScriptableSpriteset spriteset = GetSpritesetByName(spritesetName);
        if (spriteset != null) { return spriteset.GetSpriteByName(spriteName); }
        return null;
    }

    public Sprite GetSprite(string spritesetName, int spriteIndex)
    {
        ScriptableSpriteset spriteset = GetSpritesetByName(spritesetName);
        if (spriteset != null) { return spriteset.GetSpriteByIndex(spriteIndex); }
        return null;
    }
}
