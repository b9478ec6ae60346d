/*
 * Carries one scene change request: the target scene label, a caller-supplied Hashtable of data,
 * and an effect the constructor always sets to Wipe.
 */
using UI.TransitionEffect;
using UnityEngine;
using System.Collections;

public class SceneTransitionData
{
    public readonly SceneLabel label;
    public readonly Hashtable datas;
    public readonly EffectType effect;

    public SceneTransitionData(SceneLabel label, Hashtable datas)
    {
        this.label = label;
        this.datas = datas;

        // ※エフェクトは必要な時に引数で渡せるようにする
        this.effect = EffectType.Wipe;
    }
}
