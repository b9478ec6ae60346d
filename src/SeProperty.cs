using System;

/// <summary>
/// A sound of a staging asset (EffectObject.se): the SE id and when it plays, in seconds from the
/// start of the staging.
/// </summary>
[Serializable]
public class SeProperty
{
    public float time;
    public string id;
}
