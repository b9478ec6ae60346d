/*
 * Shows raid info for a feature quest. Show builds an update callback from the rival plate and
 * feeds it the current rival. The confirm button appears only when ChangeRivalState reports Win or
 * Lose. Pressing it clears the stored rival and refreshes the plate with no rival.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Module.QuestSelect
{
    public class FeatureRaidInfoPlate : FeatureInfoPlateBase
    {
        [SerializeField] private FeatureRivalInfoPlate rivalInfoPlate;
        [SerializeField] private Button confirmButton;

        private UserFeature userFeature;
        private System.Action<UserFeatureRival> updateRivalInfoCallback;

        private void Awake()
        {
            // Registered once in Awake, so repeated Show calls do not add more listeners.
            confirmButton.onClick.AddListener(OnClickOk);
        }

        public override void Show(Quest quest, UserFeature userFeature)
        {
            if (quest == null)
            {
                Debug.LogError("quest is null");
                return;
            }

            //ボタンを非表示
            confirmButton.gameObject.SetActive(false);

            this.userFeature = userFeature;
            // A new callback is built on each Show, and OnClickOk reuses the latest one, so Show
            // must run before the button can be pressed.
            updateRivalInfoCallback = rivalInfoPlate.CreateUpdateInfoCallback(this, quest);
            updateRivalInfoCallback(this.userFeature != null ? this.userFeature.rival : null);
        }

        public override void ChangeRivalState(UserFeatureRival.State state)
        {
            switch (state)
            {
                case UserFeatureRival.State.Win:
                case UserFeatureRival.State.Lose:
                    confirmButton.gameObject.SetActive(true);
                    break;
            }
        }

        private void OnClickOk()
        {
            if (userFeature != null)
            {
                // Clearing the rival on the shared UserFeature keeps a later Show from bringing
                // back the finished result.
                userFeature.rival = null;
            }

            //ボタンを非表示
            confirmButton.gameObject.SetActive(false);
            updateRivalInfoCallback(null);
        }
    }
}
