/*
 * Popup that quits the application when OK is pressed, first running an optional action registered
 * through SetGameEndAction; registering again replaces the earlier action.
 */
using System;
using UnityEngine;
using UI.Module.Common.Popup;

namespace UI.Parts
{
    public class GameEndPopup : PopupBase 
    {
        private Action    onGameEndAction;

        //-----------------------------------------//
        /// <summary>
        /// 終了時のアクションを登録
        /// </summary>
        /// <param name="onGameEndAction"></param>
        public void SetGameEndAction(Action onGameEndAction)
        {
            this.onGameEndAction = onGameEndAction;
        }

        //OKボタンを押した際に、アクションが登録されていればそれを使用
        /// <summary>
        /// アプリを終了
        /// </summary>
        public void OnClickOKButton()
        {
            if(onGameEndAction != null) { onGameEndAction(); }
            // Quit runs whether or not an action was set.
            Application.Quit();
        }
    }
}
