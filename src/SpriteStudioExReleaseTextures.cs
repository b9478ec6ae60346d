/*
 * Unloads the main texture of each material in a SpriteStudio root's material table. This happens
 * on demand through Unload, or in OnDestroy when isUnloadOnDestroy is set. ssRoot comes from
 * AddReleaseComponent, the inspector, or a GetComponent lookup in Awake.
 */
using UnityEngine;

/// <summary>
/// Unity Sprite Studio用の参照しているプレハブが参照しているTexture2Dを破棄する
/// </summary>
public class SpriteStudioExReleaseTextures : MonoBehaviour
{
    [SerializeField]
    private Script_SpriteStudio_Root ssRoot;

    [SerializeField]
    private bool isUnloadOnDestroy;
    
    public static SpriteStudioExReleaseTextures AddReleaseComponent(Script_SpriteStudio_Root ssRoot, bool isUnloadOnDestroy)
    {
        // AddComponent runs Awake before ssRoot is assigned, so Awake's lookup on this same object
        // fills it first. The next line then sets it to the same root.
        SpriteStudioExReleaseTextures component = ssRoot.gameObject.AddComponent<SpriteStudioExReleaseTextures>();
        component.ssRoot = ssRoot;
        component.isUnloadOnDestroy = isUnloadOnDestroy;
        return component;
    }

    public void Unload()
    {
        if (ssRoot == null)
        {
            Debug.LogError("required sprite studio root component.");
            return;
        }
        foreach (var mateiral in ssRoot.TableMaterial)
        {
            // Null materials and materials without a main texture are skipped rather than failing
            // the loop.
            if (mateiral != null && mateiral.mainTexture != null)
            {
                Resources.UnloadAsset(mateiral.mainTexture);
            }
        }
    }

    void Awake()
    {
        if (ssRoot == null)
        {
            ssRoot = GetComponent<Script_SpriteStudio_Root>();
            if (ssRoot == null)
            {
                Debug.LogError("required sprite studio root component.");
            }
        }
    }

    void OnDestroy()
    {
        if (isUnloadOnDestroy)
        {
            Unload();
        }
    }
}
