/*
 * Exposes two empty showFx and showRider methods on a MonoBehaviour.
 */
using BattleScene.UI;
using UnityEngine;

public class BattleStartCarrierEvent : MonoBehaviour
{
    public void showFx()
    {
    }

    public void showRider()
    {
    }
}
