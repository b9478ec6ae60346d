/*
 * Asset holding a sprite list that is searched by name or index. The Load methods assign the
 * result to a UI Image and disable the Image when the lookup gives null, so a failed lookup hides
 * it instead of leaving an old sprite visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScriptableSpriteset : ScriptableObject
{
    public List<Sprite> spriteList;

    public Sprite GetSpriteByName(string name)
    {
        // Null entries are skipped, and the first sprite with a matching name wins.
        return spriteList.Find(s => s != null ? s.name == name : false);
    }

    public Sprite GetSpriteByIndex(int index)
    {
        if (index >= spriteList.Count) 
        {
            Debug.LogErrorFormat("index out of range {0}/{1}", index, spriteList.Count);
            return null; 
        }

        return spriteList[index];
    }

    public void LoadSpriteByName(Image image, string name)
    {
        LoadSprite(image, GetSpriteByName(name));
    }

    public void LoadSpriteByIndex(Image image, int index)
    {
        LoadSprite(image, GetSpriteByIndex(index));
    }

    void LoadSprite(Image image, Sprite sprite)
    {
        if (image == null)
        {
            Debug.LogError("image is null.");
            return;
        }
        image.sprite = sprite;
        image.enabled = (sprite != null);
    }
}
