/*
 * Destroys its GameObject immediately, `time` seconds after each time the component is enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using BattleScene;

public class Destroyer : MonoBehaviour {
    /// <summary>
    /// 生存時間(秒)
    /// </summary>
    public float time;

    void OnEnable()
    {
         StartCoroutine(Despawn(time));
    }

    //死亡演出＆削除
    private IEnumerator Despawn(float fSecond)
    {
        yield return new WaitForSeconds(fSecond);
        DestroyImmediate(gameObject);
    }
}
