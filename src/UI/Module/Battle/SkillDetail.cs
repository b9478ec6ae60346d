/*
 * Fills a skill detail panel with a title, a description and an image tint from caller-supplied
 * values, and shows or hides the panel by toggling its GameObject. Show and Hide only change the
 * active state, so the content set by Setup stays as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// スキル詳細画面
    /// </summary>
    public class SkillDetail : MonoBehaviour
    {
        #region UI
        [SerializeField]
        private Text contentTitleText = null;
        [SerializeField]
        private Text contentText = null;
        [SerializeField]
        private Image contentImage = null;
        #endregion
        #region public
        /// <summary>
        /// 初期化
        /// </summary>
        public void Setup(string abilityName, string abilityDescription,Common.CardComboUIController.CardComboInfomation comboInfo = null)
        {
            // A null name or description is written as an empty string, so that text field is left
            // blank.
            contentTitleText.text = abilityName != null ? abilityName : string.Empty;
            contentText.text = abilityDescription != null ? abilityDescription : string.Empty;
            // Without combo info the image gets white, which leaves its sprite's own colours
            // unchanged.
            if(comboInfo == null)
            {
                contentImage.color = Color.white;
            }
            else
            {
                contentImage.color = Common.CardComboIcon.GetColor(comboInfo);  
            }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// 非表示
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
