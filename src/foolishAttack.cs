/*
 * Plays an attack and hit loop between two animators: the rider attacks, the enemy is hit 0.9
 * seconds later with an effect spawned at the socket, and a pause of 2 to 4 seconds follows.
 */
using System;
using System.Collections;
using UnityEngine;
public class foolishAttack : MonoBehaviour
{
    public Animator rider;
    public Animator enemy;
    public Transform effect;
    public Transform socket;
    private bool bActFool;

    private void Awake()
    {
        this.bActFool = false;
    }

    private IEnumerator ActingFool()
    {
        this.rider.SetTrigger("attack");
        yield return new WaitForSeconds(0.9f);
        this.enemy.SetTrigger("hit");
        Transform sfx = UnityEngine.Object.Instantiate<Transform>(this.effect);
        sfx.position = this.socket.position;
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
        this.bActFool = false;
    }

    private void Update()
    {
        // The flag stays set while the coroutine runs, so Update starts a new cycle only after the
        // previous one clears it.
        if (!this.bActFool)
        {
            this.bActFool = true;
            this.StartCoroutine("ActingFool");
        }
    }
}
