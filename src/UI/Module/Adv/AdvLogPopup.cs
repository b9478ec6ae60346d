/*
 * Popup that shows adventure log entries in a scrolling list and hides itself when its confirm
 * button is pressed. UpdateView expects a Stack of AdvLog stored under Keys.LogStack.
 */
using UnityEngine;
using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine.UI;
using App.Model;
using System.Collections.Generic;

namespace UI.Module.Adv
{
    public class AdvLogPopup : PopupBase
    {
        ///////////////////////////////////////////////////////////////////////////
        // シリアライズ.

        [SerializeField]
        private ModelListController listController;

        [SerializeField]
        private Button confirmButton;

        ///////////////////////////////////////////////////////////////////////////
        // 定数.

        public enum Keys
        {
            LogStack,  //履歴
        }

        public override void Initialize()
        {
            // This guard keeps the confirm listener from being added a second time when Initialize
            // is called again.
            if (IsInitialize)
            {
                return;
            }
            base.Initialize();

            listController.Initialize();
            confirmButton.onClick.AddListener(OnConfirm);
        }

        public override void UpdateView(Hashtable datas)
        {
            Stack<AdvLog> stack = datas[Keys.LogStack] as Stack<AdvLog>;
            // Stack.ToArray returns the newest entry first, and reversing puts the oldest at the
            // top. For example, pushes A, B, C are listed as A, B, C.
            AdvLog[] advLogs = stack.ToArray();
            System.Array.Reverse(advLogs);
            listController.CreateList(new List<ModelBase>(advLogs));

            // A value of zero scrolls to the bottom, so the newest entries are in view.
            listController.scrollRect.verticalNormalizedPosition = 0;
        }

        private void OnConfirm()
        {
            Hide();
        }
    }
}
