/*
 * Shows a triggered skill's details: the inherited Setup fills name, description and combo info,
 * and this overload also fills an extra text line for the evolution description.
 */
using App.Core;
using UI.Module.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
    /// <summary>
    /// 発動スキル詳細情報の表示制御
    /// </summary>
    public class SpecialSkillDetail : SkillDetail
    {
        [SerializeField]
        private UnityEngine.UI.Text additionalText;

        /// <summary>
        /// 表示内容をセットアップ
        /// </summary>
        public void Setup(string specialSkillName, string specialSkillDescription, 
            string specialSkillEvolutionDescription, CardComboUIController.CardComboInfomation comboInfo = null)
        {
            Setup(specialSkillName,specialSkillDescription,comboInfo);
            // A null or empty evolution description clears the text; otherwise it is shown with a
            // leading plus sign.
            additionalText.text = string.IsNullOrEmpty(specialSkillEvolutionDescription) ? string.Empty : "+" + specialSkillEvolutionDescription;
        }
    }
}
