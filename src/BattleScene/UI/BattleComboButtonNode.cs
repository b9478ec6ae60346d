/*
 * Shows one card-combo button whose state follows a combo's shortage list. SetData stores the
 * combo info, refreshes the icon and sprites, and switches between enabled and disabled only when
 * the state actually changes. Enabling plays a sound and slides an effect object from y -100 to y
 * 100, while disabling stops it and puts it back. Clicks reach subscribers as the combo id.
 */
using System;
using App;
using UI.Module.Common;
using UnityEngine;
using UnityEngine.UI;

namespace BattleScene.UI
{
    public class BattleComboButtonNode : MonoBehaviour
    {
        private enum Status
        {
            Enable,
            Disable,
        }

        [SerializeField]
        private Image comboImage = null;
        [SerializeField]
        private Sprite[] comboSprites = null;
        [SerializeField]
        private Image onOffImage = null;
        [SerializeField]
        private Sprite[] onOffSprites = null;
        [SerializeField]
        private CardComboIcon comboIcon = null;
        [SerializeField]
        private Button onOffButton = null;
        [SerializeField]
        private Image disableImage = null;
        [SerializeField]
        private GameObject enableEffectObject = null;

        private const float EnableEffectPlayTime = 0.75f;
        private const float EnableEffectStartPosY = -100f;
        private const float EnableEffectEndPosY = 100f;

        public event Action<int> OnClickBattleComboButton = null;

        /// <summary>
        /// Starts as Disable and Awake calls SetDisable, so the first SetData with an empty
        /// shortage list counts as a change and plays the enable sound and effect.
        /// </summary>
        private Status currentStatus = Status.Disable;

        private CardComboUIController.CardComboInfomation comboInfo = null;

        void Awake()
        {
            onOffButton.onClick.AddListener(OnClickOnOffButton);
            SetDisable();
        }

        public int GetComboId()
        {
            if (comboInfo != null)
            {
                return comboInfo.ComboId;
            }

            // Returns 0 until SetData has stored combo info.
            return 0;
        }

        public void SetData(CardComboUIController.CardComboInfomation comboInfo)
        {
            this.comboInfo  = comboInfo;

            comboIcon.SetData( this.comboInfo );
            // The combo status integer indexes both sprite arrays, so each array needs an entry
            // for every status value.
            comboImage.sprite = comboSprites[(int)this.comboInfo.Status];
            onOffImage.sprite = onOffSprites[(int)this.comboInfo.Status];

            this.SetStatus(comboInfo);
        }

        private void SetStatus(CardComboUIController.CardComboInfomation comboInfo) {

            // Acts only on a change of state: Enable with shortages goes to Disable and Disable
            // with none goes to Enable, while the other two cases do nothing, so repeated SetData
            // calls do not replay the sound or effect.
            switch (this.currentStatus)
            {
                case Status.Enable :
                    if ( !comboInfo.ShortageMemberList.IsNullOrEmpty() )
                    {
                        this.SetDisable();
                    }
                    break;
                case Status.Disable :
                    if ( comboInfo.ShortageMemberList.IsNullOrEmpty() )
                    {
                        this.SetEnable();
                    }
                    break;
                default:
                    break;
            }
        }

        private void SetEnable()
        {
            this.currentStatus = Status.Enable;
            this.onOffButton.interactable = true;
            this.disableImage.gameObject.SetActive( false );
            Singleton<SoundManager>.Instance.PlaySE( SeId.WindowClose );
            this.PlayEnableEffect();
        }

        private void SetDisable()
        {
            this.currentStatus = Status.Disable;
            this.onOffButton.interactable = false;
            this.disableImage.gameObject.SetActive( true );
            this.StopEnableEffect();
        }

        private void OnClickOnOffButton()
        {
            if ( OnClickBattleComboButton != null )
            {
                // comboInfo is set by the time a click can arrive, since in this class the button
                // becomes interactable only through SetEnable, which is reached from SetData.
                OnClickBattleComboButton( comboInfo.ComboId );
            }
        }
        
        private void PlayEnableEffect()
        {
            // Stopping first resets the object to y -100, so a replay always runs the full
            // 0.75-second climb to y 100 instead of continuing from mid-way.
            this.StopEnableEffect();
            iTween.MoveTo( this.enableEffectObject, iTween.Hash(
                "y", EnableEffectEndPosY,
                "time", EnableEffectPlayTime,
                "easetype", "linear",
                "isAnchors", true )
            );
        }

        private void StopEnableEffect()
        {
            iTween.Stop( this.enableEffectObject );
            this.enableEffectObject.transform.localPosition = new Vector3(0, EnableEffectStartPosY, 0);
        }
    }
}
