/*
 * Callback signatures for asynchronous loads: each asset kind has a success delegate that carries
 * the result and a failure delegate that carries an error message.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App
{
    public delegate void LoadSpriteSuccessDelegate(Sprite sp);
    public delegate void LoadSpriteFailureDelegate(string errorMessage);

    public delegate void LoadGameObjectSuccessDelegate(GameObject go);
    public delegate void LoadGameObjectFailureDelegate(string errorMessage);

    public delegate void LoadEffectObjectListSuccessDelegate(List<EffectObject> effectObjestList);
    public delegate void LoadEffectObjectListFailureDelegate(string errorMessage);
}
