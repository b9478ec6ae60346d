/*
 * Shows one UserRider's stats, badges, special skill state and 3D model, and lets subclasses leave
 * any UI reference unset. SetUnit stores the rider and normally calls UpdateStatus, which fills
 * the texts, then runs UpdateStatusImages for rank, badges, rarity and properties, then the option
 * parts, and last reloads the model. Awake creates the render texture and the rarity and property
 * parts these steps need. OnDestroy releases the texture, and OnFinishHide drops the model and the
 * detail popup. The ability and special skill popups share one DetailPopup that is created on
 * first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Parts.Unit.Common;

namespace UI.Module.Base
{
    /// <summary>
    /// ライダー詳細表示
    /// </summary>
    public abstract class AbstractRiderStatusModule : ModuleBase
    {
        /// <summary>
        /// どのライダー画面のタブ
        /// </summary>
        [SerializeField]
        protected UI.Parts.AbstractRiderStatusOptionParts optionParts;

        /// <summary>
        /// ユニット名
        /// </summary>
        [SerializeField]
        protected Text unitName;

        /// <summary>
        /// 現在のレベル
        /// </summary>
        [SerializeField]
        protected Text levelCurrent;

        /// <summary>
        /// 最大レベル
        /// </summary>
        [SerializeField]
        protected Text levelMax;

        /// <summary>
        /// ライダーのレア度表示
        /// </summary>
        [SerializeField]
        protected UI.Parts.UnitRarities unitRaritiesPrefab;

        /// <summary>
        /// ライダーのレア度表示用prefabの生成先
        /// </summary>
        [SerializeField]
        protected Transform unitRaritiesRoot;

        /// <summary>
        /// ランクアイコン
        /// </summary>
        [SerializeField]
        protected UI.Parts.RankIcons rankIcons;

        /// <summary>
        /// ユニット属性アイコン表示先
        /// </summary>
        [SerializeField]
        private Transform propertyIconsRoot;

        /// <summary>
        /// 属性アイコンのprefab
        /// </summary>
        [SerializeField]
        private UI.Parts.UnitPropertyIcons propertyIconsPrefab;

        /// <summary>
        /// リーダー表示
        /// </summary>
        [SerializeField]
        protected Image leaderImage;

        /// <summary>
        /// パーティー定義済み表示
        /// </summary>
        [SerializeField]
        protected Image partyImage;

        /// <summary>
        /// プロテクト表示
        /// </summary>
        [SerializeField]
        protected Image lockImage;

        /// <summary>
        /// HP
        /// </summary>
        [SerializeField]
        protected Text hp;

        /// <summary>
        /// 攻撃力
        /// </summary>
        [SerializeField]
        protected Text attack;

        /// <summary>
        /// 防御力
        /// </summary>
        [SerializeField]
        protected Text defense;

        /// <summary>
        /// 攻撃速度
        /// </summary>
        [SerializeField]
        protected Text attackSpeed;

        /// <summary>
        /// 移動速度
        /// </summary>
        [SerializeField]
        protected Text moveSpeed;

        /// <summary>
        /// クリティカル率
        /// </summary>
        [SerializeField]
        protected Text ciriticalRate;

        /// <summary>
        /// 同時攻撃
        /// </summary>
        [SerializeField]
        protected Text concurrentAttack;

        /// <summary>
        /// 必殺技レベルの接頭辞
        /// </summary>
        [SerializeField]
        protected GameObject specialSkillLevelPrefix;

        /// <summary>
        /// 必殺技レベル
        /// </summary>
        [SerializeField]
        protected Text specialSkillLevel;

        /// <summary>
        /// 必殺技ラベル
        /// </summary>
        [SerializeField]
        protected Text specialSkillLabel;

        /// <summary>
        /// コスト
        /// </summary>
        [SerializeField]
        protected Text cost;

        /// <summary>
        /// 装備中の紋章の表示部分
        /// </summary>
        [SerializeField]
        protected EmblemIcons emblemIcons;

        /// <summary>
        /// モデル表示先
        /// </summary>
        [SerializeField]
        protected Transform modelRoot;

        /// <summary>
        /// アバター表示部分
        /// </summary>
        [SerializeField]
        protected UI.Parts.UIRider3DModel uiRider3DModel;

        /// <summary>
        /// 能力説明表示ボタン
        /// </summary>
        [SerializeField]
        protected Button abilityButton;

        /// <summary>
        /// 必殺技説明表示ボタン
        /// </summary>
        [SerializeField]
        protected Button specialSkillButton;

        /// <summary>
        /// 経験値表示ゲージ
        /// </summary>
        [SerializeField]
        protected Slider expSlider;

        /// <summary>
        /// 描画するユニット
        /// </summary>
        protected App.Model.UserRider unit;

        /// <summary>
        /// 描画するユニットのプロパティ
        /// </summary>
        protected UI.Parts.UnitPropertyIcons propertyIcons;

        /// <summary>
        /// UIRider3Dを表示するRawImage
        /// </summary>
        [SerializeField]
        private RenderTextureUtil renderTexture;

        /// <summary>
        /// 必殺技レベル表示用のImageの一覧
        /// </summary>
        [SerializeField]
        protected List<Image> specialSkillImages = new List<Image>();

        /// <summary>
        /// パラメータ名色
        /// </summary>
        [SerializeField]
        private Color paramLabelColor = new Color32(228, 217, 175, 255);

        /// <summary>
        /// 非アクティブ時の各コンポーネントの色
        /// </summary>
        [SerializeField]
        private Color inactiveColor = new Color32(119, 119, 119, 100);

        /// <summary>
        /// 各種説明用のポップアップ
        /// </summary>
        protected DetailPopup detailPopup;

        /// <summary>
        /// ライダーのレア度表示用prefabを配置したもの
        /// </summary>
        protected UI.Parts.UnitRarities unitRarities;

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Destroy is deferred to the end of the frame, so the rest of Awake still runs after
            // this branch.
            if (this.uiRider3DModel == null)
            {
                Debug.LogError("UIRider3DModel component is null");
                Destroy(this.gameObject);
            }

            // RenderTextureを再利用しないと手持ちの全てライダーで生成する羽目になるので初期化
            this.renderTexture.Create();

            // ?? creates a part under its root only when the field is still empty, giving
            // LoadRarityImage and LoadUnitProperty a target.
            this.propertyIcons = this.propertyIcons ?? this.createObject(this.propertyIconsPrefab.gameObject, this.propertyIconsPrefab.name, propertyIconsRoot).GetComponent<UI.Parts.UnitPropertyIcons>();
            this.unitRarities = this.unitRarities ?? this.createObject(this.unitRaritiesPrefab.gameObject, this.unitRaritiesPrefab.name, this.unitRaritiesRoot).GetComponent<UI.Parts.UnitRarities>();
        }

        /// <summary>
        /// 解放
        /// </summary>
        void OnDestroy()
        {
            // Pairs with the Create call in Awake.
            this.renderTexture.Release();
        }

        /// <summary>
        /// ユニット設定
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="updateStatus"></param>
        public virtual void SetUnit(App.Model.UserRider unit, bool updateStatus = true)
        {
            // With updateStatus false only the reference is stored, and the view keeps showing the
            // previous rider until UpdateStatus runs.
            this.unit = unit;
            if (updateStatus)
            {
                this.UpdateStatus(this.unit);
            }
        }

        /// <summary>
        /// ライダーのステータス欄の情報を更新
        /// </summary>
        /// <param name="unit"></param>
        public virtual void UpdateStatus(App.Model.UserRider unit)
        {
            // A rider without a special skill gets an empty level text, a hidden prefix, and
            // inactiveColor on the label and the skill images.
            var specialSkillLevelView = unit.HasSpecialSkill() ? unit.special_skill_level.ToString() : string.Empty;
            // Every target is null-checked, so a layout may leave out any of these fields; "#n" in
            // the master name becomes a line break.
            if (this.unitName != null) { this.unitName.text = unit.unit.name.Replace("#n", "\n"); }
            if (this.levelCurrent != null) { this.levelCurrent.text = unit.level.ToString(); }
            if (this.levelMax != null) { this.levelMax.text = unit.GetMaxLevel().ToString(); }
            if (this.hp != null) { this.hp.text = unit.GetHp().ToString(); }
            if (this.attack != null) { this.attack.text = unit.GetAttack().ToString(); }
            if (this.defense != null) { this.defense.text = unit.GetDefense().ToString(); }
            if (this.attackSpeed != null) { this.attackSpeed.text = unit.GetAttackCoolTime().ToString(); }
            if (this.moveSpeed != null) { this.moveSpeed.text = unit.GetMoveSpeed().ToString(); }
            if (this.ciriticalRate != null) { this.ciriticalRate.text = unit.GetCriticalRate().ToString(); }
            if (this.concurrentAttack != null) { this.concurrentAttack.text = unit.GetConcurrentAttack().ToString(); }
            if (this.cost != null) { this.cost.text = unit.unit.deck_cost.ToString(); }
            // GetExpRate is cast to float, and the Slider clamps it to its own min and max range.
            if (this.expSlider != null) { this.expSlider.value = (float)unit.GetExpRate(); }
            if (this.specialSkillLabel != null) { this.specialSkillLabel.color = this.unit.HasSpecialSkill() ? this.paramLabelColor : this.inactiveColor; }
            if (this.specialSkillLevelPrefix != null) { this.specialSkillLevelPrefix.SetActive(unit.HasSpecialSkill()); }
            if (this.specialSkillLevel != null) { this.specialSkillLevel.text = specialSkillLevelView; }
            if (this.specialSkillImages != null)
            {
                foreach (var s in this.specialSkillImages)
                {
                    s.color = unit.HasSpecialSkill() ? Color.white : this.inactiveColor;
                }
            }
            if (this.emblemIcons != null) { this.emblemIcons.UpdateView(unit); }

            // The image updates read the stored unit field, not the argument, and return early
            // when SetUnit has not stored a rider.
            this.UpdateStatusImages();

            if (this.optionParts != null)
            {
                this.optionParts.UpdateStatus(unit);
            }

            // The model reload comes last and also uses the stored unit.
            this.TryLoadModel();
        }

        /// <summary>
        /// ステータステキスト一覧以外のステータス欄の情報を更新
        /// </summary>
        public void UpdateStatusImages()
        {
            if (unit == null)
            {
                return;
            }

            if (this.rankIcons != null) { rankIcons.SetRank(unit); }
            if (this.leaderImage != null) { leaderImage.enabled = unit.IsLeader(); }
            if (this.partyImage != null) { partyImage.enabled = unit.IsInDeck(); }
            if (this.lockImage != null) { lockImage.enabled = unit.IsProtected(); }
            this.LoadRarityImage();
            this.LoadUnitProperty();
        }

        /// <summary>
        /// レア度の設定
        /// </summary>
        protected void LoadRarityImage()
        {
            if (unit == null || this.unitRarities == null)
            {
                return;
            }

            this.unitRarities.SetRarity(unit.unit.rarity);
        }

        /// <summary>
        /// ユニット属性表示
        /// </summary>
        protected void LoadUnitProperty()
        {
            if (unit == null)
            {
                return;
            }

            // propertyIcons is not null-checked here; Awake creates it.
            this.propertyIcons.SetProperties(unit.unit);
        }

        /// <summary>
        /// 紋章表示
        /// </summary>
        public void SwitchShowEmblemIcons(bool show)
        {
            if (this.emblemIcons != null)
            {
                this.emblemIcons.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// UIRider3Dモデルロード
        /// </summary>
        public void TryLoadModel()
        {
            // 抽出エフェクトのモデル生成画面には描画しない
            if (this.modelRoot == null || unit == null)
            {
                return;
            }

            // 複数回読まれるのを防ぐため、読み込み前にはクリア
            this.ClearModel();

            // Loads by resource_unit_id into modelRoot. On success LoadModelCompleteCallback
            // places the model; on failure the load is only logged.
            this.uiRider3DModel.Load(unit.resource_unit_id, this.modelRoot, true, LoadModelCompleteCallback, LoadModelErrorCallback);
        }

        /// <summary>
        /// モデル読み込み完了時の描画調整処理
        /// </summary>
        /// <param name="obj"></param>
        protected void LoadModelCompleteCallback(GameObject obj)
        {
            // Fixed local position, Y rotation and uniform scale are applied to every loaded
            // model.
            obj.transform.localPosition = new Vector3(0f, -185f, -200f);
            obj.transform.rotation = Quaternion.Euler(new Vector3(0f, 150f, 0f));
            obj.transform.localScale = new Vector3(200f, 200f, 200f);
        }

        /// <summary>
        /// Modelデータの読み込みに失敗した場合のフォールバック
        /// </summary>
        protected void LoadModelErrorCallback()
        {
            // Reads the stored unit and logs unit_id, while the load itself used resource_unit_id.
            Debug.LogWarningFormat("Model load fail unit id = {0}:", unit.unit_id);
        }

        /// <summary>
        /// 個々のDetailPopupをキャッシュして取得
        /// </summary>
        /// <returns></returns>
        protected DetailPopup GetDetailPopup()
        {
            // Unity's overloaded null check also treats a destroyed popup as null, so a popup
            // destroyed in OnFinishHide is created again here.
            if (this.detailPopup == null)
            {
                this.detailPopup = ModuleFactory.CreateModule<DetailPopup>();
            }
            return this.detailPopup;
        }

        /// <summary>
        /// 能力表示POPUP表示
        /// </summary>
        protected void ShowAbilityPopup()
        {
            if (this.unit == null) { return; }

            var title = string.Empty;
            // When the unit has no ability, the popup shows this "no ability" locale text with an
            // empty title.
            var description = Singleton<LocaleTextManager>.Instance.GetText("ABILITY_NONE_POPUP_TEXT");
            if (this.unit.unit.HasAbility())
            {
                title = this.unit.unit.GetAbility().name;
                description = this.unit.unit.GetAbility().GetReplacedDescription(1);
            }

            var param = new Hashtable();
            param.Add(DetailPopup.Keys.ContentTitle, title);
            param.Add(DetailPopup.Keys.Content, description);
            // Shown on the Overlay canvas, with the locale "ABILITY" text as the header.
            Singleton<SceneManager>.Instance.AddPopup(this.GetDetailPopup(), Singleton<LocaleTextManager>.Instance.GetText("ABILITY"), null, CanvasLabel.Overlay, param);
        }

        /// <summary>
        /// 必殺技表示POPUP表示
        /// </summary>
        protected void ShowSpecialSkillPopup()
        {
            if (this.unit == null) { return; }

            var title = string.Empty;
            var description = Singleton<LocaleTextManager>.Instance.GetText("SPECIAL_SKILL_NONE_POPUP_TEXT");
            if (this.unit.HasSpecialSkill())
            {
                var specialSkill = this.unit.GetSpecialSkill();
                // The locale format string receives the skill name and the level as format
                // arguments 0 and 1.
                title = string.Format(Singleton<LocaleTextManager>.Instance.GetText("DETAIL_SPECIALSKILL"), specialSkill.name, specialSkill.level);
                description = specialSkill.description;
            }

            var param = new Hashtable();
            param.Add(DetailPopup.Keys.ContentTitle, title);
            param.Add(DetailPopup.Keys.Content, description);
            Singleton<SceneManager>.Instance.AddPopup(this.GetDetailPopup(), Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL"), null, CanvasLabel.Overlay, param);
        }

        /// <summary>
        /// Moduleを閉じる終了イベント
        /// </summary>
        protected override void OnFinishHide()
        {
            // The popup field keeps its reference after the destroy below; GetDetailPopup treats
            // the destroyed object as null and creates a new one.
            this.ClearModel();
            if(this.detailPopup != null)
            {
                Destroy(this.detailPopup.gameObject);
            }
        }

        /// <summary>
        /// モデルデータ破棄
        /// </summary>
        protected void ClearModel()
        {
            // Returns quietly when the model reference is missing, a case Awake has already
            // logged.
            if (this.uiRider3DModel == null) { return; }
            this.uiRider3DModel.ForceStopLoad();
            this.uiRider3DModel.Reset();
        }
    }
}
