/*
 * Serializable group of continue-button widgets: UpdateView refreshes both counters and the
 * button's clickability and image together, while UpdateCoin changes only the remaining count and
 * leaves the price and the button as they were.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// コンテニュー状況.
    /// </summary>
    [System.Serializable]
    public class ContinueCondition
    {
        public Sprite buttonActive;        //!< コンティニューできる場合のボタン画像
        public Sprite buttonInactive;      //!< コンティニューできない場合のボタン画像

        public NumberText remainingCount;  //!< [8/8]残り回数表示
        public NumberText priceCount;      //!< [50]支払表示

        public Button button;              //!< ボタン
        public Image buttonImage;          //!< ボタン画像

        /// <summary>
        /// 表示を更新する.
        /// </summary>
        /// <param name="remainingCount">ダイヤ：残りコンティニュ可能回数／コイン：残りコイン</param>
        /// <param name="priceCount">必要素材</param>
        /// <param name="isClickable">コンティニューボタン入力情報</param>
        public void UpdateView(int remainingCount, int priceCount, bool isClickable)
        {
            this.remainingCount.number = remainingCount;
            this.priceCount.number = priceCount;
            // Switches the Button component itself on or off rather than its interactable flag;
            // the visible cue comes from the sprite swap below.
            button.enabled = isClickable;
            // overrideSprite is shown in place of the Image's own sprite, which stays untouched.
            buttonImage.overrideSprite = isClickable ? buttonActive : buttonInactive;
        }

        /// <summary>
        /// コインの表示を更新する.
        /// </summary>
        /// <param name="remainingCount">ダイヤ：残りコンティニュ可能回数／コイン：残りコイン</param>
        public void UpdateCoin(int remainingCount)
        {
            this.remainingCount.number = remainingCount;
        }
    }
}
