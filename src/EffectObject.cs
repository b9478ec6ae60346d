/*
 * Asset data for a special attack's presentation. It lists the characters with their animation
 * clips, timed effects and sound entries, hit and guard effect objects, camera animation clips,
 * and timed camera zoom and shake curves. Every list and string starts non-null, so a new asset
 * can be iterated without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectObject : ScriptableObject
{
    public float spAttackTime;
    /// <summary>
    /// Starts empty rather than null, as do the other lists here.
    /// </summary>
    public List<ComboCharacterProperty> character = new List<ComboCharacterProperty>();
    public List<EffectProperty> effect = new List<EffectProperty>();
    public List<SeProperty> se = new List<SeProperty>();
    public List<ObjectProperty> spAttackHitEffectObject = new List<ObjectProperty>();
    /// <summary>
    /// Empty by default; an empty string means no clip is assigned.
    /// </summary>
    public string cameraAnimeClip = string.Empty;
    public string enemyPosAnimeClip = string.Empty;
    public string spAttackRange = string.Empty;
    public List<CaneraZoomProperty> cameraZoom = new List<CaneraZoomProperty>();
    public List<CaneraShakeProperty> cameraShake = new List<CaneraShakeProperty>();
    public List<ObjectProperty> hitEffectObject = new List<ObjectProperty>();
    public List<ObjectProperty> guardEffectObject = new List<ObjectProperty>();
}

[Serializable]
public class ComboCharacterProperty
{
    public string id;
    public string animationClip;
}

[Serializable]
public class EffectProperty
{
    public float time;
    public string id;
    /// <summary>
    /// Index into the character list for the character the effect belongs to.
    /// </summary>
    public int characterNumber;
    /// <summary>
    /// Name of the attach point used for the effect.
    /// </summary>
    public string attach;
    /// <summary>
    /// Whether the effect follows the attach point's position and rotation.
    /// </summary>
    public bool posConstraint;
    public bool rotConstraint;
}

[Serializable]
public class ObjectProperty
{
    public float time;
    public string id;
}

[Serializable]
public class CaneraZoomProperty
{
    public float time;
    public float duration;
    /// <summary>
    /// Camera position for the zoom, shaped over duration by animationCurve.
    /// </summary>
    public Vector3 pos;
    public AnimationCurve animationCurve;
}

[Serializable]
public class CaneraShakeProperty
{
    public float time;
    public float duration;
    /// <summary>
    /// Curve shaping the shake over its duration.
    /// </summary>
    public AnimationCurve animationCurve;
}
