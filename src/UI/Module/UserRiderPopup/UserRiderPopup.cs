/*
 * Popup showing the details of one unit: level and stats, experience bar, skill names, deck and
 * favourite markers, property, rarity, rank and emblem icons, BGM name, and a 3D model. UpdateView
 * takes the rider, unit master and user from a Hashtable keyed by Keys, sets up the buttons
 * (including the gacha-result layout), and then fills the display through UpdateStatus.
 * ShowAnimation loads the model and waits for its load callback before sliding the window into
 * place. Toggling protection only changes the local isProtect. The change is sent to the server
 * when the popup is closed, and the rider and cached user data are changed only after a successful
 * reply. Child popups are created on first use and destroyed when the popup finishes hiding.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static App.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.UserRiderPopup
{
	/// <summary>
	/// ユニット詳細のポップアップUI制御クラス
	/// ※ユニット、ライダー、ゲストキャラクター、サポートキャラクターを共通で取り扱う
	/// </summary>
	public class UserRiderPopup : UI.Module.Common.Popup.PopupBase
	{
		#region inner class

		/// <summary>
		/// 実行に必要なデータキー
		/// </summary>
		public enum Keys
		{
			Rider,
			Unit,
			User,
			/// <summary>
			/// When true, the protect and close buttons are hidden and the gacha result layout is
			/// shown. CanGashaAgain then controls the again button; it has no effect on its own.
			/// </summary>
			IsFromGashaResult,
			CanGashaAgain,
			/// <summary>
			/// When true, the protect button is forced non-interactable. This is applied after the
			/// favourite check, so it always wins.
			/// </summary>
			IsProtectDisable,
		}

		#endregion inner class

		#region field

		// 3Dモデルのロード完了フラグ
		private bool isLoadModel;

		// ライダー情報
		private App.Model.UserRider rider;

		// ユニットマスターデータ
		private App.Model.Unit unit;

		// ユーザー情報
		private App.Model.User user;

		// ライダーモデル制御クラス
		private UI.Parts.UIRider3DModel riderModel;

		// モデルの親オブジェクト
		[SerializeField]
		private Transform modelRoot;

		/// <summary>
		/// ステータスオプション付きUI
		/// ガチャ結果アイテム一覧用
		/// </summary>
		[SerializeField]
		protected UI.Parts.AbstractRiderStatusOptionParts optionParts;

		/// <summary>
		/// レベル値表示テキスト
		/// </summary>
		[SerializeField]
		private Text levelText;

		/// <summary>
		/// デッキ編成コスト表示テキスト
		/// </summary>
		[SerializeField]
		private Text deckCostText;

		/// <summary>
		/// HP値表示テキスト
		/// </summary>
		[SerializeField]
		private Text hpText;

		/// <summary>
		/// 攻撃力表示テキスト
		/// </summary>
		[SerializeField]
		private Text atkText;

		/// <summary>
		/// 防御力表示テキスト
		/// </summary>
		[SerializeField]
		private Text defText;

		/// <summary>
		/// 攻撃速度表示テキスト
		/// </summary>
		[SerializeField]
		private Text atkSpeedText;

		/// <summary>
		/// 移動速度表示テキスト
		/// </summary>
		[SerializeField]
		private Text moveSpeedText;

		/// <summary>
		/// クリティカル率表示テキスト
		/// </summary>
		[SerializeField]
		private Text criticalRateText;

		/// <summary>
		/// 攻撃回数表示テキスト
		/// </summary>
		[SerializeField]
		private Text concurrentAttackText;

		/// <summary>
		/// 経験値表示用画像
		/// </summary>
		[SerializeField]
		private Image expBar;

		/// <summary>
		/// デッキリーダーアイコン
		/// </summary>
		[SerializeField]
		private GameObject leaderImage;

		/// <summary>
		/// デッキ編成アイコン
		/// </summary>
		[SerializeField]
		private GameObject partyImage;

		/// <summary>
		/// お気に入りアイコン
		/// </summary>
		[SerializeField]
		private GameObject favImage;

		/// <summary>
		/// プロテクトロック
		/// </summary>
		[SerializeField]
		private GameObject lockImage;

		/// <summary>
		/// アビリティスキル名テキスト
		/// </summary>
		[SerializeField]
		private Text abilitySkillNameText;

		/// <summary>
		/// スペシャルスキルタイトルテキスト
		/// "Lv◯◯スキル" の表記
		/// </summary>
		[SerializeField]
		private Text specialSkillTitleText;

		/// <summary>
		/// スペシャルスキル名テキスト
		/// </summary>
		[SerializeField]
		private Text specialSkillNameText;

		/// <summary>
		/// リーダースキル名テキスト
		/// </summary>
		[SerializeField]
		private Text leaderAbilityNameText;

		/// <summary>
		/// リーダースキル表示用オブジェクト
		/// </summary>
		[SerializeField]
		private GameObject leaderAbilityObj;

		/// <summary>
		/// コンボ表示ボタン
		/// </summary>
		[SerializeField]
		private GameObject comboButtonObj;

		/// <summary>
		/// プロパティアイコンの親オブジェクト
		/// </summary>
		[SerializeField]
		private Transform propertyIconsRoot;

		/// <summary>
		/// プロパティアイコン群
		/// </summary>
		[SerializeField]
		private UI.Parts.UnitPropertyIcons propertyIconsPrefab;

		/// <summary>
		/// プロテクトテキスト
		/// </summary>
		[SerializeField]
		private Text protectButtonText;

		/// <summary>
		/// ランクアイコン群
		/// </summary>
		[SerializeField]
		private UI.Parts.RankIcons rankIcons;

		/// <summary>
		/// Emblem icons for the rider. Their click callback opens the emblem detail popup, and they
		/// are released when the popup finishes hiding.
		/// </summary>
		[SerializeField]
		protected UI.Parts.Unit.Common.EmblemIcons icons;

		/// <summary>
		/// プロテクトボタン
		/// </summary>
		[SerializeField]
		protected Button protectButton;

		/// <summary>
		/// ガチャ結果アイテム一覧用
		/// </summary>
		[SerializeField]
		protected HorizontalLayoutGroup gashaResultLayoutGroup;

		/// <summary>
		/// ガチャ結果アイテム一覧のもう1度ガチャボタン
		/// </summary>
		[SerializeField]
		private GameObject gashaAgainRoot;

		/// <summary>
		/// 閉じるボタン
		/// </summary>
		[SerializeField]
		protected Button closeButton;

		/// <summary>
		/// モデルロード用の透明なRectTransform
		/// </summary>
		[SerializeField]
		private RectTransform ModelCollider = null;

        /// <summary>
        /// BGMを表示するテキスト
        /// </summary>
        [SerializeField]
        private ScrollText bgmText;

        /// <summary>
        /// BGM
        /// </summary>
        [SerializeField]
        private GameObject bgm;

        /// <summary>
        /// Prefab instantiated once under unitRaritiesRoot in Initialize.
        /// </summary>
        [SerializeField]
        private UI.Parts.UnitRarities unitRaritiesPrefab;

        [SerializeField]
        private Transform unitRaritiesRoot;

        /// <summary>
        /// Created in Awake and released in OnDestroy, so it lives for as long as this component
        /// does.
        /// </summary>
        [SerializeField]
        private RenderTextureUtil renderTexture;

        /// <summary>
        /// プロパティアイコン群
        /// </summary>
        protected UI.Parts.UnitPropertyIcons propertyIcons;

		/// <summary>
		/// ポップアップ・詳細メッセージ
		/// </summary>
		protected UI.Module.Common.DetailPopup detailPopup;

		/// <summary>
		/// ポップアップ・ユニット特技毎の詳細メッセージ
		/// </summary>
		protected UI.Module.Rider.Common.UnitAbilitiesPopup abilitiesPopup;

		/// <summary>
		/// ポップアップ・エンブレム詳細
		/// </summary>
		protected UI.Module.Rider.Emblem.UnitEmblemDetailPopup emblemPopup;

		/// <summary>
		/// ポップアップ・コンボ詳細
		/// </summary>
		protected UI.Module.Rider.Common.ComboDetailPopup comboDetailPopup;

		/// <summary>
		/// 現在選択しているプロテクトの番号
		/// </summary>
		protected int isProtect;

		/// <summary>
		/// ユニットレアリティ
		/// </summary>
		protected UI.Parts.UnitRarities unitRarities;

		/// <summary>
		/// ガチャ結果から遷移してきた際に、もう1度ガチャボタンを表示できるか
		/// 表示したりしなかったりする
		/// </summary>
		protected bool gashaAgain;

		/// <summary>
		/// コンボユニットの情報リスト
		/// </summary>
		private List<Common.CardComboUIController.CardComboInfomation> comboInfoList;

		#endregion field

		#region property

		/// <summary>
		/// UIからもう1度ガチャが押されたか
		/// </summary>
		public bool GashaAgain
		{
			// Becomes true only in OnClickAgainButton and is never reset in this class.
			get { return this.gashaAgain; }
		}

		/// <summary>
		/// プロテクト更新完了後のコールバック
		/// </summary>
		public UnityAction UpdateProtectCallback { private get; set; }

		#endregion property

		#region action

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake ()
		{
			base.Awake ();

			// Paired with the Release in OnDestroy.
			renderTexture.Create ();
		}

		/// <summary>
		/// OnDestroy this instance.
		/// </summary>
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			renderTexture.Release ();
		}

		#endregion action

		#region public method

		/// <summary>
		/// 子ビューの初期化
		/// </summary>
		public override void Initialize ()
		{
			base.Initialize ();

			// The null-coalescing check means the prefabs are instantiated only on the first
			// Initialize; later calls reuse the same instances.
			this.propertyIcons = this.propertyIcons ?? this.createObject (this.propertyIconsPrefab.gameObject, this.propertyIconsPrefab.name, this.propertyIconsRoot).GetComponent<UI.Parts.UnitPropertyIcons> ();
			this.unitRarities = this.unitRarities ?? this.createObject (this.unitRaritiesPrefab.gameObject, this.unitRaritiesPrefab.name, this.unitRaritiesRoot).GetComponent<UI.Parts.UnitRarities> ();
		}

		/// <summary>
		/// View表示時に呼ばれるコールバック
		/// </summary>
		/// <param name="datas">データ群</param>
		public override void UpdateView (Hashtable datas)
		{
			base.UpdateView (datas);

			// A key that is absent leaves the previous value in place, so a reused popup keeps its
			// last rider, unit or user unless the caller replaces it.
			if (datas.ContainsKey (Keys.Rider)) {
				this.rider = datas [Keys.Rider] as App.Model.UserRider;
			}
			if (datas.ContainsKey (Keys.Unit)) {
				this.unit = datas [Keys.Unit] as App.Model.Unit;
			}
			if (datas.ContainsKey (Keys.User)) {
				this.user = datas [Keys.User] as App.Model.User;
			}

			// A missing flag counts as false. A present flag must hold a bool, or the cast throws.
			var isFromGashaResult = datas.ContainsKey (Keys.IsFromGashaResult) && (bool)datas [Keys.IsFromGashaResult];
			var canGashaAgain = datas.ContainsKey (Keys.CanGashaAgain) && (bool)datas [Keys.CanGashaAgain];

			if (isFromGashaResult == true)
			{
				this.protectButton.SafeGetGameObject(g => g.SetActive(false));
				this.gashaResultLayoutGroup.SafeGetGameObject(g => g.SetActive(true));
				this.gashaAgainRoot.SafeGetGameObject(g => g.SetActive(canGashaAgain));
				this.closeButton.SafeGetGameObject(g => g.SetActive(false));
			}

			// Buttons are enabled first, then narrowed by the favourite check and IsProtectDisable
			// below; this order matters.
			this.SetInteractableButtons(true);

			if (this.rider != null)
			{
				// isProtect starts from the server value. TryUpdateProtect sends a request only if
				// it differs from rider.is_protected at close.
				this.isProtect = this.rider.is_protected;
				this.icons.UpdateView(this.rider);

				this.comboButtonObj.SafeGetGameObject(g =>
							{
								// The combo button appears only when the combo table lists at
								// least one combo for this unit's resource id.
								g.SetActive(App.Data.ComboMember.GetComboIdByUnitId(this.rider.resource_unit_id).Any());
							});

                // Protection cannot be toggled on a favourite unit.
                this.protectButton.SafeGetComponent(v => v.interactable = !this.rider.IsFavorite());
			}

			if (datas.ContainsKey (Keys.IsProtectDisable) && (bool)datas [Keys.IsProtectDisable]) {
				this.protectButton.SafeGetComponent (c => c.interactable = false);
			}

			this.icons.OnClickEmblemIconCallback = this.OnClickEmblemDetail;

			this.UpdateStatus ();

			this.optionParts.SafeGetComponent (c => c.UpdateStatus (this.rider));
		}

		/// <summary>
		/// Updates the status.
		/// </summary>
		private void UpdateStatus ()
		{
			if (this.rider == null)
			{
				return;
			}

			// The "#n" marker in master data names is turned into a line break. This is done again
			// for leader and ability names.
			base.Title = this.unit.name.Replace ("#n", "\n");

			this.UpdateStatusText ();
			this.UpdateExpBar ();
			this.LoadUnitProperty ();
			this.UpdateProtectedLock ();
			this.UpdateAbilitiesText ();
			this.UpdateDeckInfo ();
			this.UpdateProtectButton ();

            this.unitRarities.SetRarity(this.unit.rarity);

            this.rankIcons.SetRank(this.rider);
		}

		/// <summary>
		/// ステータス系のテキスト更新
		/// </summary>
		protected void UpdateStatusText ()
		{
			if (this.rider == null) {
				return;
			}

			this.levelText.text = this.rider.level.ToString ();
			this.hpText.text = this.rider.GetHp ().ToString ();
			this.atkText.text = this.rider.GetAttack ().ToString ();
			this.moveSpeedText.text = this.rider.GetMoveSpeed ().ToString ();
		}

		/// <summary>
		/// Updates the exp bar.
		/// </summary>
		protected void UpdateExpBar ()
		{
			this.expBar.fillAmount = 0f;
			// GetExpRate is divided by 100 for fillAmount, so it is a percentage. Example: 45
			// fills 0.45 of the bar. Rates below 1 leave the bar empty.
			if (this.rider == null || this.rider.GetExpRate () < 1) {
				return;
			}
			this.expBar.fillAmount = this.rider.GetExpRate () / 100f;
		}

		/// <summary>
		/// Load the specified resourceUnitId.
		/// </summary>
		/// <param name="resourceUnitId">Resource unit identifier.</param>
		private void LoadModel (long resourceUnitId)
		{
			// Cleared so ShowAnimation waits for this load rather than a previous one.
			this.isLoadModel = false;
			// The model component is added to modelRoot once and reused for later loads.
			if (riderModel == null) {
				this.riderModel = modelRoot.gameObject.AddComponent<UI.Parts.UIRider3DModel> ();
			}

			// モデルロード用オブジェクトを指定
			if (this.ModelCollider != null) {
				// When a collider target is set, the model loader is pointed at the transparent
				// rect.
				this.riderModel.colliderTarget = this.ModelCollider;
			}

			// モデルロード
			this.riderModel.Load (
				resourceUnitId,
				this.modelRoot,
				true,
				LoadCompleteCallback,
				LoadErrorCallback);
		}

		/// <summary>
		/// OnFinishHide this instance.
		/// </summary>
		protected override void OnFinishHide ()
		{
			base.OnFinishHide ();
			// The model is removed before the child popups are torn down.
			this.DeleteModel ();

			if (this.detailPopup != null) {
				// Each child popup is destroyed and its field set to null, so the next use creates
				// a fresh one.
				this.detailPopup.Destroy ();
				Destroy (this.detailPopup.gameObject);
				this.detailPopup = null;
			}

			if (this.abilitiesPopup != null) {
				this.abilitiesPopup.Destroy ();
				Destroy (this.abilitiesPopup.gameObject);
				this.abilitiesPopup = null;
			}

			if (this.emblemPopup != null) {
				this.emblemPopup.Destroy ();
				Destroy (this.emblemPopup.gameObject);
				this.emblemPopup = null;
			}

			if (this.comboDetailPopup != null) {
				this.comboDetailPopup.Destroy ();
				Destroy (this.comboDetailPopup.gameObject);
				this.comboDetailPopup = null;
			}

            // Releases the emblem icons that were filled in UpdateView.
            this.icons.Release();
			base.OnFinishHide ();
		}

		/// <summary>
		/// モデル削除
		/// </summary>
		protected void DeleteModel ()
		{
			// Runs only after a load has finished. isLoadModel is also set after a failed load, so
			// a failure is cleaned up the same way.
			if (this.isLoadModel) {
				this.isLoadModel = false;
				// The count is read once. Unity defers Destroy to the end of the frame, so the
				// child indexes stay valid through the loop, and DetachChildren then empties
				// modelRoot at once.
				int length = this.modelRoot.childCount;
				for (int i = 0; i < length; i++) {
					Transform model = this.modelRoot.GetChild (i);
					if (model != null) {
						Destroy (model.gameObject);
					}
				}
				this.modelRoot.DetachChildren ();
			}
		}

		/// <summary>
		/// Ons the click close.
		/// </summary>
		public override void OnClickClose ()
		{
			// Closing runs as a coroutine so a pending protect change is sent before the popup
			// closes.
			this.StartCoroutine (this.OnClickCloseRoutine ());
		}

		/// <summary>
		/// Ons the click close routine.
		/// </summary>
		/// <returns>The click close routine.</returns>
		protected IEnumerator OnClickCloseRoutine ()
		{
			// Disabling the buttons blocks a second close or protect toggle while the request
			// runs.
			this.SetInteractableButtons (false);

			yield return this.StartCoroutine (this.TryUpdateProtect ());
			base.OnClickClose ();
		}

		/// <summary>
		/// Ons the click protect button.
		/// </summary>
		public void OnClickProtectButton ()
		{
			// Toggles between 1 and 0. Any value other than 1 becomes 1.
			if (this.isProtect == 1) {
				this.isProtect = 0;
			} else {
				this.isProtect = 1;
			}
			this.UpdateProtectButton ();
			this.UpdateProtectedLock ();
		}

		/// <summary>
		/// もう1度ガチャ
		/// </summary>
		public void OnClickAgainButton ()
		{
			// Records the choice so the caller can read GashaAgain after the popup closes.
			this.gashaAgain = true;
			base.OnClickClose ();
		}

		#region Add UnitModel completion.

		/// <summary>
		/// Raises the load completed callback event.
		/// </summary>
		/// <param name="obj">Object.</param>
		private void LoadCompleteCallback (GameObject obj)
		{
			// モデルロード完了後の処理
			this.isLoadModel = true;
			// Places the loaded model at a fixed offset, rotation and scale under modelRoot.
			obj.transform.localPosition = new Vector3(0f, -185f, -200);
			obj.transform.rotation = Quaternion.Euler(new Vector3(0f, 150f, 0f));
			obj.transform.localScale = new Vector3(200f, 200f, 200f);
		}

		/// <summary>
		/// Raises the load error callback event.
		/// </summary>
		private void LoadErrorCallback ()
		{
			// モデルロード失敗後の処理
			this.isLoadModel = true;
			// isLoadModel is set above even on failure, so ShowAnimation's wait ends without a
			// model.
			Debug.LogError ("Model load fail unit id:" + this.rider.id);
		}

		#endregion Add UnitModel completion.

		/// <summary>
		/// 表示オブジェクトの拡張アニメーション開始直前のコールバック
		/// </summary>
		protected override void OnStartShow ()
		{
			base.OnStartShow ();

			// Resets the window to its original size before the show animation starts.
			this.contentTopRect.sizeDelta = this.originWindowSize;
		}

		/// <summary>
		/// 表示オブジェクトの拡張アニメーション開始コルーチン
		/// </summary>
		protected override IEnumerator ShowAnimation ()
		{
			// The window starts at the animation start position and is moved to its original
			// position below.
			this.contentTop.transform.localPosition = this.animationStartPos;

			// ユニットモデルがNULLでなければ、アニメーションの前処理を入れる
			if (this.unit != null) {
				// モデルロード
				this.LoadModel (this.unit.resource_unit_id);
				// 3Dモデル表示待ち
				yield return new WaitUntil (
					() => {
						// Blocks until LoadCompleteCallback or LoadErrorCallback sets the flag.
						return this.isLoadModel;
					}
				);
			}

			// 中画面サイズにする
			iTween.MoveTo (this.contentTop, iTween.Hash (
				"x", this.originWindowPos.x,
				"y", this.originWindowPos.y,
				"time", 0.30f,
				"isAnchors", true));
			// The wait matches the tween's 0.30 second duration, so the coroutine ends when the
			// move finishes.
			yield return new WaitForSeconds (0.30f);
		}

		/// <summary>
		/// 表示オブジェクトの縮小アニメーション開始コルーチン
		/// </summary>
		protected override IEnumerator HideAnimation ()
		{
			yield return base.StartCoroutine (base.HideAnimation ());
		}

		protected IEnumerator TryUpdateProtect ()
		{
			// No request is sent without a rider or when the protect state is unchanged.
			if (this.rider == null || this.rider.is_protected == this.isProtect) {
				yield break;
			}

			var us = new App.Service.UnitService ();
			// Sends the rider id and the desired protect value. An error or null reply ends the
			// coroutine before any local data changes.
			yield return base.StartCoroutine (us.RequestLock (this.rider.id, this.isProtect));
			if (us.ResponseLock == null || us.ResponseLock.IsError) {
				yield break;
			}
			// Because the state is changed only after success, a failed request leaves isProtect
			// different from the rider's value, and a later close retries it.
			this.rider.is_protected = this.isProtect;

			App.Model.UserRider userDataUnit;
			// The cached user copy of the unit is kept in step. A missing entry is only logged.
			if (UserData.Unit.TryGetById (rider.id, out userDataUnit)) {
				userDataUnit.is_protected = this.isProtect;
			} else {
				Debug.LogErrorFormat ("not exist. unit id = {0}", rider.id);
			}

			// The caller is notified only after a successful update.
			if (this.UpdateProtectCallback != null) {
				this.UpdateProtectCallback ();
			}
		}

		/// <summary>
		/// テキスト情報更新
		/// アビリティスキル、スペシャルスキル、リーダースキル
		/// </summary>
		protected void UpdateAbilitiesText ()
		{
			if (this.unit == null) {
				return;
			}

			// This localized word is used both as the plain title when there is no special skill
			// and as an argument to the levelled title format.
			var skillText = Singleton<LocaleTextManager>.Instance.GetText ("SPECIALSKILL");

			// 表示文言の取得
			if (this.rider.HasSpecialSkill ()) {
				var skillLevelText = Singleton<LocaleTextManager>.Instance.GetText ("USERRIDER_SPECIALSKILL");
				// The localized format receives the skill level and the skill word, and the
				// limit-break label is appended.
				this.specialSkillTitleText.text = string.Format (skillLevelText, this.rider.special_skill_level, skillText)
                                                   + this.rider.GetSpecialSkillLimitBreakLabel();
				this.specialSkillNameText.text = this.rider.GetSpecialSkill ().name;
			} else {
				this.specialSkillTitleText.text = skillText;
				this.specialSkillNameText.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
			}

			// サーバ情報でリーダースキルの表示切り替え対応
			var showLeaderAbility = App.Data.Constant.GetBoolValue ("unit_show_leader_ability", false);
			leaderAbilityObj.SetActive (showLeaderAbility);
			if (this.unit.HasLeaderAbility ()) {
				this.leaderAbilityNameText.text = this.unit.GetLeaderAbility ().name.Replace ("#n", "\n");
			} else {
				this.leaderAbilityNameText.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
			}

			if (this.unit.HasAbility ()) {
				this.abilitySkillNameText.text = this.unit.GetAbility ().name.Replace ("#n", "\n");
			} else {
				this.abilitySkillNameText.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
			}
		}

		/// <summary>
		/// デッキ情報更新
		/// </summary>
		protected void UpdateDeckInfo ()
		{
			// Deck cost and BGM are read from rider.unit, not from the unit field passed in the
			// data.
			this.deckCostText.text = this.rider.unit.deck_cost.ToString ();
			this.leaderImage.SetActive (this.CheckIsLeader ());
			this.partyImage.SetActive (this.CheckInDeck ());
			this.favImage.SafeGetGameObject (s => s.SetActive (this.rider.IsFavorite ()));
            this.bgm.SetActive(this.rider.unit.HasBgm());
            if (this.rider.unit.HasBgm()) {
                // The BGM name comes from the Bgm table by the unit's bgm_id and is shown only
                // when the unit has one.
                this.bgmText.SetTextWithAnimation(Bgm.GetByKey(this.rider.unit.bgm_id).name);
            }
        }

		/// <summary>
		/// プロパティアイコン情報更新
		/// </summary>
		protected void LoadUnitProperty ()
		{
			if (this.unit == null) {
				return;
			}

			this.propertyIcons.SetProperties (this.unit);
		}

		/// <summary>
		/// Updates the protected lock.
		/// </summary>
		protected void UpdateProtectedLock ()
		{
			if (this.rider == null || this.lockImage == null)
				return;

			// Follows the local isProtect, so the lock reflects a toggle before it is sent.
			this.lockImage.SetActive (this.isProtect == 1);
		}

		/// <summary>
		/// ユニットがロディのリーダーかどうか
		/// </summary>
		/// <returns>判定結果</returns>
		public virtual bool CheckIsLeader ()
		{
			// Without a user, both leader and deck checks report false. The decks searched come
			// from UserData, not from this user object.
			if (this.user == null)
				return false;

			// True if the rider leads any of the player's decks.
			foreach (var deck in UserData.Deck.List) {
				if (deck.IsLeader (this.rider.id)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ユニットがロディのデッキ編成ユニットかどうか
		/// </summary>
		/// <returns>判定結果</returns>
		public virtual bool CheckInDeck ()
		{
			if (this.user == null)
				return false;

			foreach (var deck in UserData.Deck.List) {
				// True if the rider appears in any deck.
				if (deck.GetRiderByID (this.rider.id) != null) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ポップアップを表示
		/// ユニット特技の詳細ポップアップを開く
		/// </summary>
		public void OnClickAbilitiesDetailButton ()
		{
			if (this.unit == null || this.rider == null) {
				return;
			}

			if (this.abilitiesPopup == null) {
				// Created on first use and reused until OnFinishHide destroys it.
				this.abilitiesPopup = ModuleFactory.CreateModule<UI.Module.Rider.Common.UnitAbilitiesPopup> ();
			}
			var title = Singleton<LocaleTextManager>.Instance.GetText ("SPECIALSKILL");

			var data = new Hashtable ();
			data.Add ("Unit", this.rider);
			Singleton<SceneManager>.Instance.AddPopup (this.abilitiesPopup, title, null, data);
		}

		/// <summary>
		/// ポップアップを表示
		/// エンブレム詳細ポップアップを開く
		/// </summary>
		public void OnClickEmblemDetailButton ()
		{
			if (this.unit == null || this.rider == null) {
				return;
			}

			if (this.emblemPopup == null) {
				this.emblemPopup = ModuleFactory.CreateModule<UI.Module.Rider.Emblem.UnitEmblemDetailPopup> ();
			}

			var data = new Hashtable ();
			data.Add ("Emblems", this.rider.GetEmblems ());
			// The emblem popup gets the rider's emblems and no title.
			Singleton<SceneManager>.Instance.AddPopup (this.emblemPopup, data, null);
		}

		/// <summary>
		/// ポップアップを表示
		/// コンボ詳細ポップアップを開く
		/// </summary>
		public void OnClickComboDetailButton ()
		{
			if (this.unit == null || this.rider == null) {
				return;
			}

			if (this.comboDetailPopup == null) {
				this.comboDetailPopup = ModuleFactory.CreateModule<UI.Module.Rider.Common.ComboDetailPopup> ();
			}
			var title = Singleton<LocaleTextManager>.Instance.GetText ("COMBO_DETAIL_POPUP_TITLE");

			// The same combo lookup that decides whether the combo button is visible.
			var comboIds = ComboMember.GetComboIdByUnitId (this.rider.resource_unit_id);

			var data = new Hashtable ();
			data.Add ("Unit", this.rider);
			data.Add ("ComboIds", comboIds);
			// Passes whatever SetComboInfomationList last stored, which may be null if it was
			// never called.
			data.Add ("ComboInfoList", this.comboInfoList);
			Singleton<SceneManager>.Instance.AddPopup (this.comboDetailPopup, title, null, data);
		}

		/// <summary>
		/// コンボユニットの情報リストをセットする
		/// </summary>
		/// <param name="comboInfoList">
		/// Combo information list.
		/// </param>
		public void SetComboInfomationList(List<Common.CardComboUIController.CardComboInfomation> comboInfoList)
		{
			this.comboInfoList = comboInfoList;
		}

		/// <summary>
		/// エンブレムの詳細UIを開く
		/// </summary>
		private void OnClickEmblemDetail ()
		{
			// Only a selected icon with an emblem opens the detail popup.
			var icon = this.icons.GetSelectedIcon ();
			if (icon == null) {
				return;
			}

			var emblem = icon.GetEmblem ();
			if (emblem == null) {
				return;
			}
			var result = emblem.Emblem;
			// The localized detail title is formatted with the emblem's name and level, and the
			// description is taken for that level.
			this.ShowDetailPopup (Singleton<LocaleTextManager>.Instance.GetText ("EMBLEM"), string.Format (Singleton<LocaleTextManager>.Instance.GetText ("DETAIL_EMBLEM"), result.name, emblem.level), result.GetDescription (emblem.level));
		}

		/// <summary>
		/// 詳細ポップアップボタンのハンドラ
		/// </summary>
		private void ShowDetailPopup (string title, string contentTitle, string contentBody)
		{
			if (this.detailPopup == null) {
				this.detailPopup = ModuleFactory.CreateModule<UI.Module.Common.DetailPopup> ();
			}
			Hashtable data = new Hashtable () {
				{ UI.Module.Common.DetailPopup.Keys.ContentTitle, contentTitle },
				{ UI.Module.Common.DetailPopup.Keys.Content, contentBody },
			};
			// Shown on the overlay canvas, so it appears above this popup.
			Singleton<SceneManager>.Instance.AddPopup (this.detailPopup, title, null, CanvasLabel.Overlay, data);
		}

		/// <summary>
		/// プロテクト表示
		/// </summary>
		protected void UpdateProtectButton ()
		{
			if (this.rider == null || this.protectButtonText == null) {
				return;
			}

			// 詳細ポップアップ表示で、状態を見てクリックされた時の文言を切り替える
			if (this.isProtect == 1) {
				// The button offers the opposite of the current local state: unlock while
				// protected, lock otherwise.
				this.protectButtonText.text = Singleton<LocaleTextManager>.Instance.GetText ("USERRIDER_UNLOCK");
			} else {
				this.protectButtonText.text = Singleton<LocaleTextManager>.Instance.GetText ("USERRIDER_LOCK");
			}
		}

		/// <summary>
		/// ボタンの入力有効無効設定
		/// </summary>
		/// <param name="isInteractable">入力を有効にするかどうか</param>
		protected void SetInteractableButtons (bool isInteractable)
		{
			// Only the close and protect buttons are affected. The again button and the detail
			// buttons are left as they are.
			this.closeButton.SafeGetComponent (c => c.interactable = isInteractable);
			this.protectButton.SafeGetComponent (c => c.interactable = isInteractable);
		}

		#endregion public method
	}
}
