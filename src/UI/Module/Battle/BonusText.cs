/*
 * Shows five bonus counters (rainbow, gold, silver, copper, none) on the battle HUD. SetData only
 * stores a Bonuses object, and nothing is displayed until UpdateView copies its counts into the
 * NumberText fields, so callers set the data first and then update the view. Awake shows all zeros
 * before any data arrives. Counts above 99 are capped at 99 and the matching "plus" object is
 * switched on to mark the overflow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// HUDのBonusを表示するモジュール
    /// </summary>
    public class BonusText : MonoBehaviour
    {
        /// <summary>
        /// Largest count a counter shows; for example, 150 gold bonuses are displayed as 99 with
        /// bonusGoldPlus active.
        /// </summary>
        private const int DisplayBonusMax = 99;

        [SerializeField]
        NumberText bonusRainbow;
        [SerializeField]
        NumberText bonusGold;
        [SerializeField]
        NumberText bonusSilver;
        [SerializeField]
        NumberText bonusCopper;
        [SerializeField]
        NumberText bonusNone;

        [SerializeField]
        GameObject bonusRainbowPlus;
        [SerializeField]
        GameObject bonusGoldPlus;
        [SerializeField]
        GameObject bonusSilverPlus;
        [SerializeField]
        GameObject bonusCopperPlus;
        [SerializeField]
        GameObject bonusNonePlus;

        /// <summary>
        /// Kept by reference from SetData, so changes the caller makes to that object appear at the
        /// next UpdateView.
        /// </summary>
        Bonuses bonuses;

        void Awake()
        {
            bonuses = new Bonuses(0, 0, 0, 0, 0);
            UpdateView();
        }

        public void SetData(Bonuses bonuses)
        {
            this.bonuses = bonuses;
        }

        public void UpdateView()
        {
            // Every tier follows the same pattern: a count strictly greater than 99 is capped and
            // turns on the plus marker, while 99 or less is shown exactly. The activeSelf check
            // skips a redundant SetActive call.
            if (bonuses.numBonusRainbow > DisplayBonusMax)
            {
                bonusRainbow.number = DisplayBonusMax;
                if (!bonusRainbowPlus.activeSelf)
                {
                    bonusRainbowPlus.SetActive(true);
                }
            }
            else
            {
                bonusRainbow.number = bonuses.numBonusRainbow;
            }

            if (bonuses.numBonusGold > DisplayBonusMax)
            {
                bonusGold.number = DisplayBonusMax;
                if (!bonusGoldPlus.activeSelf)
                {
                    bonusGoldPlus.SetActive(true);
                }
            }
            else
            {
                bonusGold.number = bonuses.numBonusGold;
            }

            if (bonuses.numBonusSilver > DisplayBonusMax)
            {
                bonusSilver.number = DisplayBonusMax;
                if (!bonusSilverPlus.activeSelf)
                {
                    bonusSilverPlus.SetActive(true);
                }
            }
            else
            {
                bonusSilver.number = bonuses.numBonusSilver;
            }

            if (bonuses.numBonusCopper > DisplayBonusMax)
            {
                bonusCopper.number = DisplayBonusMax;
                if (!bonusCopperPlus.activeSelf)
                {
                    bonusCopperPlus.SetActive(true);
                }
            }
            else
            {
                bonusCopper.number = bonuses.numBonusCopper;
            }

            if (bonuses.numBonusNone > DisplayBonusMax)
            {
                bonusNone.number = DisplayBonusMax;
                if (!bonusNonePlus.activeSelf)
                {
                    bonusNonePlus.SetActive(true);
                }
            }
            else
            {
                bonusNone.number = bonuses.numBonusNone;
            }
        }
    }

    /// <summary>
    /// ローカルクラス.DataListViewとやり取りするためにこれで情報を渡す。
    /// </summary>
    public class Bonuses
    {
        public int numBonusRainbow;
        public int numBonusGold;
        public int numBonusSilver;
        public int numBonusCopper;
        public int numBonusNone;

        /// <summary>
        /// Assigns the five counts in rainbow, gold, silver, copper, none order, the same argument
        /// order Awake uses for its all-zero start.
        /// </summary>
        public Bonuses(int numBonusRainbow, int numBonusGold, int numBonusSilver, int numBonusCopper, int numBonusNone)
        {
            this.numBonusRainbow = numBonusRainbow;
            this.numBonusGold = numBonusGold;
            this.numBonusSilver = numBonusSilver;
            this.numBonusCopper = numBonusCopper;
            this.numBonusNone = numBonusNone;
        }
    }
}
