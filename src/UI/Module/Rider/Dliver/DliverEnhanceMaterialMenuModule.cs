/*
 * Shows the materials, cost and next-grade preview for raising a rider's Dliver level along its
 * chosen growth tree, and passes enhance button presses to OnClickEnhanceButtonCallback.
 * UpdateView clears the material list on every call, then fills the panel only when the rider has
 * a Dliver with a growth tree selected. Below max level it lists materials and cost; at max level
 * it shows a max-grade message instead. The enhance button becomes interactable only below max
 * level when both cash and materials are enough.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using App.Model;
using UI.Module.Base;
using App.Model.UnitUpdate;

namespace UI.Module.Rider.Dliver
{
    public class DliverEnhanceMaterialMenuModule : AbstractConsumeMaterialListModule
    {
        /// <summary>
        /// Groups the serialized references for the growth tree panel; the spriteset is indexed by
        /// growth tree number.
        /// </summary>
        [System.Serializable]
        class GrowthTreeStatus
        {
            public Image iconImage;
            public ScriptableSpriteset spriteset;
            public Text nameText;
            public Text descriptionText;
            public Text nowGradeText;
            public Text enhanceGradeText;
        }

        [SerializeField]
        GrowthTreeStatus growthTreeStatus;

        [SerializeField]
        protected Text costText;

        [SerializeField]
        protected Button enhanceButton;

        [SerializeField]
        protected Text enhanceButtonText;

        public UnityAction OnClickEnhanceButtonCallback { protected get; set; }

        public override void Initialize()
        {
            base.Initialize();
            //強化ボタン
            AddBtnEventListener(enhanceButton.gameObject, OnClickEnhanceButton);
        }

        public override void UpdateView(UpdateBase updateData)
        {
            // Stays false on every path except below-max with enough cash and materials, so a null
            // rider, no Dliver, no selected tree or max level all leave the button disabled.
            bool isInteract = false;

            // Cleared first so the max-level branch and the no-rider case show no materials.
            list.RemoveAll();
            var user_rider = updateData.GetBase();
            if (user_rider != null
                && user_rider.unit.HasDliver()
                && user_rider.IsSelectDliverGrowthTree())
            {
                //成長の樹の種類
                var growth_tree_num = user_rider.dliver_growth_tree_num;
                growthTreeStatus.spriteset.LoadSpriteByIndex(growthTreeStatus.iconImage, growth_tree_num);
                growthTreeStatus.nameText.text = App.Data.DliverGrowthDetail.GetByKey(growth_tree_num).name;
                growthTreeStatus.nowGradeText.text = user_rider.dliver_level.ToString();
                if (user_rider.IsDliverGrowthMaxLevel() == false)
                {
                    int next_level = user_rider.dliver_level + 1;
                    growthTreeStatus.enhanceGradeText.text = next_level.ToString();
                    DliverGrowth dliverGrowth = user_rider.GetDliverGrowth(next_level);
                    // Each "#n" marker in the description becomes a real newline.
                    growthTreeStatus.descriptionText.text = dliverGrowth.description.Replace("#n", "\n");
                    list.CreateList(updateData.GetMaterialItems());
                    costText.text = updateData.CalcCash().ToString();
                    if (updateData.HasEnoughtCash())
                    {
                        isInteract = updateData.HasEnoughMaterial();
                        costText.color = Color.white;
                    }
                    else
                    {
                        costText.color = Color.red;
                    }
                }
                else
                {
                    growthTreeStatus.enhanceGradeText.text = "--";
                    growthTreeStatus.descriptionText.text = Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GRADEUP_GRADEMAX");
                    costText.text = 0.ToString();
                    costText.color = Color.white;
                }
            }
            enhanceButton.interactable = isInteract;
            enhanceButtonText.color = enhanceButton.interactable ? Color.white : App.Colors.Disable;
        }

        private void OnClickEnhanceButton()
        {
            if (OnClickEnhanceButtonCallback != null)
            {
                OnClickEnhanceButtonCallback();
            }
        }
    }
}
