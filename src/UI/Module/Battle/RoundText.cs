/*
 * Shows the current and maximum round on the battle HUD. SetData stores a Rounds object and
 * UpdateView writes both numbers, with Awake starting at 0 of 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// HUDのRoundを表示するモジュール
    /// </summary>
    public class RoundText : MonoBehaviour
    {
        [SerializeField]
        NumberText roundNow;
        [SerializeField]
        NumberText roundMax;

        Rounds rounds;

        void Awake()
        {
            // Before the first display, the current-round text material's shader is reassigned to
            // the one found by its own name; only roundNow's material is treated this way.
            roundNow.numberText.material.shader = Shader.Find(roundNow.numberText.material.shader.name);
            rounds = new Rounds(0, 0);
            UpdateView();
        }

        public void SetData(Rounds rounds)
        {
            this.rounds = rounds;
        }

        public void UpdateView()
        {
            roundNow.number = rounds.numRoundNow;
            roundMax.number = rounds.numRoundMax;
        }
    }

    /// <summary>
    /// ローカルクラス.DataListViewとやり取りするためにこれで情報を渡す。
    /// </summary>
    public class Rounds
    {
        public int numRoundNow;
        public int numRoundMax;

        public Rounds(int numRoundNow, int numRoundMax)
        {
            this.numRoundNow = numRoundNow;
            this.numRoundMax = numRoundMax;
        }
    }
}
