 /*
  * Material selection list for enhancing a unit. It caps selection at SelectMaterialMax and has
  * one button that either auto-selects or cancels everything. InitializeEnhance must run first: it
  * stores the Enhance, sets up the list controller, initializes, applies the cap and wires the
  * button. Auto-select adds experience items by value until the unit would reach max level or the
  * cap is hit. UpdateList drops the selection when the base unit changes, and the selection is
  * synced into the Enhance's consume list before each experience calculation.
  */
 using System.Collections.Generic;
using System.Linq;
using App;
using static App.Data;
using App.Model.UnitUpdate;
using UI.Module.Rider.Common;
using UI.Parts.Common;
using UnityEngine;
 using UnityEngine.UI;
using Enhance = App.Model.UnitUpdate.Enhance.Enhance;
using UnitFilter = App.Model.UnitUpdate.UnitFilter;

namespace UI.Module.Rider.Powerup
{
    public class EnhanceMaterialUnitSelectModule : UnitSelectModule
    {
        // Const
        public const int SelectMaterialMax = 12;

        // Variable
        [SerializeField] protected Button autoSelectButton;
        [SerializeField] protected Text autoSelectText;
        [SerializeField] protected FractionCounter counter;
        protected Enhance enhance;
        protected int currentBaseUnitId;
        /// <summary>
        /// Filter state applied when the list first initializes; GetInitializeFilterKeys returns
        /// this same list instance.
        /// </summary>
        protected readonly List<UnitFilter.FilterKey> initialFilterKeys = new List<UnitFilter.FilterKey>
        {
            new UnitFilter.FilterKey(UnitFilter.Keys.ItemSSUp, true),
            new UnitFilter.FilterKey(UnitFilter.Keys.ItemExpUp, true),
            new UnitFilter.FilterKey(UnitFilter.Keys.ItemRankUp, true),
            new UnitFilter.FilterKey(UnitFilter.Keys.InDeck, false),
            new UnitFilter.FilterKey(UnitFilter.Keys.AtPower, true),
            new UnitFilter.FilterKey(UnitFilter.Keys.AtSkill, true),
            new UnitFilter.FilterKey(UnitFilter.Keys.AtSpeed, true)
        };

        /// <summary>
        /// 強化オブジェクトの初期化
        /// </summary>
        public void InitializeEnhance(Enhance e)
        {
            enhance = e;
            ((UnitMaterialSelectListController)List).isShowPatrol = true;
            ((UnitMaterialSelectListController)List).SetUpdateData(enhance);
            // The list controller is set up with the Enhance before Initialize runs.
            Initialize();
            // The cap is applied after Initialize.
            list.SetMaxCount(SelectMaterialMax);
            autoSelectButton.onClick.AddListener(OnClickAutoSelectButton);
        }

        public UnitMaterialSelectListController GetList()
        {
            return (UnitMaterialSelectListController)List;
        }

        protected override List<UnitFilter.FilterKey> GetInitializeFilterKeys()
        {
            return initialFilterKeys;
        }

        public void Clear()
        {
            List.Clear();
            UpdateView();
        }

        public override void UpdateList()
        {
            
            // The previous base id is kept so a base change can be detected; 0 means no base.
            int baseUnitIdTmp = currentBaseUnitId;
            currentBaseUnitId = enhance.HasBase() ? enhance.GetBaseUnitId() : 0;
            //base変わったらリストクリア
            if (baseUnitIdTmp != currentBaseUnitId && baseUnitIdTmp > 0)
            {
                // The selection is cleared only when a real base is replaced or removed. For
                // example, 0 to 15 goes to the normal update, while 15 to 20 or 15 to 0 clears the
                // list.
                list.ClearList();
                UpdateView();
            }
            else
            {
                base.UpdateList();
            }
        }


        public List<UnitMaterial> GetSelectList()
        {
            // Trims to the cap even if the controller holds more.
            return List.GetSelectUnitList().Take(SelectMaterialMax).ToList();
        }

        public override void OnClickSelectButton()
        {
            if (OnClickSelectCallback != null)
            {
                OnClickSelectCallback();
            }
        }

        /// <summary>
        /// 自動選択ボタンが押された時の処理
        /// </summary>
        public void OnClickAutoSelectButton()
        {
            // The list starts empty, so when auto-select is not possible, UpdateSelects receives
            // an empty list and every selection is removed; this is the cancel-all path.
            var selectedList = new List<UnitMaterial>();
            if (CanAutoSelect())
            {
                var currentSelectList = List.GetSelectUnitList();
                selectedList.AddRange(currentSelectList);
                var materials = enhance.GetMaterials();
                // The current selection is synced into the Enhance's materials so that CalcExp
                // below counts it.
                UnitMaterial.SyncListToConsumeMaterial(currentSelectList, materials);
                var baseUser = enhance.GetBase();
                // Experience still needed to reach max level: the growth value at max level minus
                // the unit's current experience. For example, 10000 at max and 6000 now gives
                // 4000.
                var maxExp = Growth.GetValueByKeys(baseUser.unit.exp_growth_id, baseUser.GetMaxLevel()) -
                             baseUser.exp;

                // detemine which item to be auto selected, and order them by value
                var autoUnitList = modelList.Where(m =>
                {
                    // Candidates are experience items not already selected, highest value first.
                    return m.IsItem && m.item.Item.IsExp() && !selectedList.Contains(m);
                }).OrderByDescending(m => m.item.Item.value).ToList();

                foreach (var material in autoUnitList)
                {
                    selectedList.Add(material);
                    material.AddToConsumeMaterial(materials);
                    // Each item is added before the check, so the last one can overshoot maxExp.
                    // The cap stops the loop too: with 10 already selected and a cap of 12, at
                    // most 2 are added.
                    if (enhance.CalcExp() >= maxExp || selectedList.Count >= SelectMaterialMax)
                    {
                        break;
                    }
                }
            }

            List.UpdateSelects(selectedList);
            UpdateView();
        }

        public override void UpdateView()
        {
            // The counter shows how many are selected out of the cap.
            counter.UpdateView(list.GetSelectCount(), SelectMaterialMax);
            if (CanAutoSelect())
            {
                autoSelectText.text = Singleton<LocaleTextManager>.Instance.GetText("SELECT_AUTO");
                autoSelectButton.interactable = true;
            }
            else
            {
                autoSelectText.text = Singleton<LocaleTextManager>.Instance.GetText("CANCEL_ALL");
                // In cancel mode the button is enabled only while something is selected.
                autoSelectButton.interactable =
                    List.GetSelectUnitList().Count > 0;
            }
            autoSelectText.color = autoSelectButton.interactable ? Color.white : Colors.Disable;
        }

        /// <summary>
        /// 自動選択ボタンを押せる状態かどうかを返す
        /// </summary>
        protected bool CanAutoSelect()
        {
            // 選択しているリストが最大の場合
            if (List.IsMax())
            {
                // No auto-select once the selection is full.
                return false;
            }

            var baseUser = enhance.GetBase();
            // 選択予定のリストの合計が現在のリストの合計と一緒、または超えている場合
            if (baseUser != null)
            {
                // The selection is synced before CalcTotalExp so the total reflects it.
                UnitMaterial.SyncListToConsumeMaterial(List.GetSelectUnitList(), enhance.GetMaterials());
                // Here the total is compared with the full growth value at max level, while
                // auto-select uses the remaining amount; both stop once max level is reached.
                if (enhance.CalcTotalExp() >= Growth.GetValueByKeys(baseUser.unit.exp_growth_id, baseUser.GetMaxLevel()))
                {
                    return false;
                }
            }
            
            // 選択していない経験値ユーザー、素材ユーザーがいることを確認
            return modelList.Any(m => m.IsItem && m.item.Item.IsExp() && !List.IsSelected(m) && List.IsEffectiveItem(m));
        }

        /// <summary>
        /// チュートリアルでのみ使用
        /// </summary>
        public void AddTutorialMaterials(List<UnitMaterial> tutorialMaterials)
        {
            foreach (UnitMaterial material in tutorialMaterials)
            {
                // Tutorial materials are added to modelList as well, so auto-select and
                // CanAutoSelect can see them.
                modelList.Add(material);
            }
            List.AddList(tutorialMaterials, true);
            // The label is set directly here, without running UpdateView.
            autoSelectText.text = Singleton<LocaleTextManager>.Instance.GetText("SELECT_AUTO");
        }

        /// <summary>
        /// チュートリアルのみ
        /// </summary>
        public void TutorialAutoSelect(List<UnitMaterial> tutorialMaterials)
        {
            foreach (var material in tutorialMaterials)
            {
                list.UpdateSelect(material);
            }

            // UpdateView sets the label from CanAutoSelect, and the next line then forces the
            // cancel text.
            UpdateView();
            autoSelectText.text = Singleton<LocaleTextManager>.Instance.GetText("CANCEL_ALL");
        }
    }
}
