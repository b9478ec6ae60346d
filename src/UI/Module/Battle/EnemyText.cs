/*
 * Shows the normal and boss enemy counts on the battle HUD. SetData stores an Enemies object and
 * UpdateView copies its two counts into the NumberText fields, with Awake showing 0 and 0 first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// HUDのEnemyを表示するモジュール
    /// </summary>
    public class EnemyText : MonoBehaviour
    {
        [SerializeField]
        NumberText normal;
        [SerializeField]
        NumberText boss;

        /// <summary>
        /// Stored by reference, so nothing changes on screen until UpdateView runs.
        /// </summary>
        Enemies enemies;

        void Awake()
        {
            enemies = new Enemies(0, 0);
            UpdateView();
        }

        public void SetData(Enemies enemies)
        {
            this.enemies = enemies;
        }

        public void UpdateView()
        {
            normal.number = enemies.numNormal;
            boss.number = enemies.numBoss;
        }
    }

    /// <summary>
    /// ローカルクラス.DataListViewとやり取りするためにこれで情報を渡す。
    /// </summary>
    public class Enemies
    {
        public int numNormal;
        public int numBoss;

        public Enemies(int numNormal, int numBoss)
        {
            this.numNormal = numNormal;
            this.numBoss = numBoss;
        }
    }
}
