/*
 * Rider book popup that shows one unit's name, series logo, description, cost, rarity, properties
 * and a rotatable 3D model. The player can step through a sorted list of units and toggle between
 * a detail view and a model view. The public UpdateView only stores the current unit and rebuilds
 * the list. Drawing happens after the show animation and again after each next or previous click.
 * Each draw asks to return to the detail view, and a switching flag blocks toggles while a view
 * tween runs.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using Resource;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Profile
{
	public class RiderBookDetailPopup : PopupBase
	{
		#region Fields

		/// <summary>
		/// Hashtable keys callers use for the current Unit and for the List&lt;long&gt; of unit ids
		/// to browse.
		/// </summary>
		public const string UnitData = "UnitData";
		public const string BookList = "BookList";
		/// <summary>
		/// Duration in seconds of every fade, move, scale and wait between the two views.
		/// </summary>
		private const float ViewSwitchingTime = 0.25f;
		// RiderProfileContainerの開始位置が400で
		// Y軸回転のためにモデルの位置を155移動に設定.
		private const float ModelPositionX = 155f;

		[SerializeField] private GameObject riderStatusContainer;
		[SerializeField] private GameObject riderProfileContainer;

		[SerializeField] private Image seriesLogoImage;
		[SerializeField] private Scrollbar descriptionScrollbar;
		[SerializeField] private Text descriptionText;

		[SerializeField] private GameObject costViewContainer;
		[SerializeField] private Text costText;

		[SerializeField] private Transform propertyIconsRoot;
		[SerializeField] private UI.Parts.UnitPropertyIcons propertyIconsPrefab;

		[SerializeField] private Text viewModeButtonText;

		[SerializeField] private UnitRarities unitRaritiesPrefab;
		[SerializeField] private Transform unitRaritiesRoot;

		[SerializeField] private Transform modelRoot;

		protected UIRider3DModel riderModel;
		protected Unit unitData;
		protected List<Unit> unitBookList = new List<Unit>();

		protected UnitPropertyIcons propertyIcons;
		protected UnitRarities unitRarities;

		/// <summary>
		/// Scales the model root tweens to: smaller in the detail view, larger in the model view.
		/// </summary>
		private readonly Vector3 DetailViewScale = new Vector3(1.2f, 1.2f, 1.2f);
		private readonly Vector3 ModelViewScale = new Vector3(1.4f, 1.4f, 1.4f);

		private bool isModelView;

		/// <summary>
		/// True while a view tween runs. ChangeViewMode ignores requests until it is cleared.
		/// </summary>
		private bool viewModeSwitching;
		#endregion

		public override void Initialize()
		{
			base.Initialize();

			// The null-coalescing keeps instances from earlier Initialize calls, so createObject
			// runs only while the field is still null.
			this.propertyIcons = this.propertyIcons ??
				createObject(propertyIconsPrefab.gameObject, propertyIconsPrefab.name, propertyIconsRoot).GetComponent<UnitPropertyIcons>();

			this.unitRarities = this.unitRarities ?? createObject(unitRaritiesPrefab.gameObject, unitRaritiesPrefab.name, unitRaritiesRoot).GetComponent<UnitRarities>();
		}

		public override void UpdateView(Hashtable hashData)
		{
			// Only stores state. Drawing waits for ShowAnimation, which calls the private
			// UpdateView.
			this.unitData = hashData[UnitData] as Unit;

			if (this.unitBookList == null)
			{
				this.unitBookList = new List<Unit>();
			}
			else
			{
				this.unitBookList.Clear();
			}

			var bookList = hashData[BookList] as List<long>;

			// Ids with no matching unit are skipped, so the list can be shorter than the id list.
			if (bookList != null && bookList.Count > 0)
			{
				foreach (var bookItem in bookList)
				{
					var unit = App.Data.Unit.GetByKey(bookItem);
					if (unit != null)
					{
						this.unitBookList.Add(unit);
					}
				}

				// Sorts by series_id, then by id, which is the order next and previous step
				// through.
				this.unitBookList.Sort((unit1, unit2) =>
				{
					int retValue = unit1.series_id.CompareTo(unit2.series_id);
					if (retValue == 0)
					{
						retValue = unit1.id.CompareTo(unit2.id);
					}
					return retValue;
				});
			}
		}

		/// <summary>
		/// 詳細情報 表示時の処理.
		/// </summary>
		protected override IEnumerator ShowAnimation()
		{
			yield return StartCoroutine(base.ShowAnimation());
			// Drawing starts only after the base show animation has completed.
			this.UpdateView();
		}

		/// <summary>
		/// 詳細情報 表示更新.
		/// </summary>
		private void UpdateView()
		{
			// A missing unit or a non-positive id closes the popup instead of drawing.
			if (this.unitData == null
			    || this.unitData.id <= 0)
			{
				this.OnClickClose();
				return;
			}

			// "#n" in the unit name becomes a line break in the title.
			this.SetTitle(this.unitData.name.Replace("#n", "\n"));

			// シリーズロゴ.
			var imageDownloadService = new ImageDownloadService();
			// The logo is hidden until the new sprite arrives, so the previous unit's logo does
			// not linger. Series 3 requests the key "03".
			this.seriesLogoImage.enabled = false;
			App.Core.Coroutine.BeginCoroutine(imageDownloadService.GetSprite(
				ImageBundleType.SeriesLogo,
				string.Format("{0:D2}", this.unitData.series_id),
				(Sprite s) =>
			{
				if (this.seriesLogoImage != null)
				{
					this.seriesLogoImage.enabled = true;

					this.seriesLogoImage.sprite = s;
				}
			},
				(string err) =>
			{
				Debug.LogError("SeriesLogo LoadError in Rider Book Detail\n Id:" + this.unitData.series_id);
			}, true));

			// description text.
			this.descriptionText.text = this.unitData.GetDescriptionReplaceHarfSpaceForBook("333333");
			// Resets the description scrollbar to value 1 each time a unit is drawn.
			this.descriptionScrollbar.value = 1;

			// コスト表示.
			if (this.unitData.IsEnemy()
				|| unitData.deck_cost <= 0)
			{
				// Enemies and units with a deck cost of zero or less show a dash instead of a
				// number.
				this.costText.text = "-";
			}
			else
			{
				this.costText.text = this.unitData.deck_cost.ToString();
			}

			// レア度更新.
			this.unitRarities.SetRarity(this.unitData.rarity);

			// プロパティアイコン更新.
			this.propertyIcons.SetProperties(this.unitData);

			// モデル部分.
			if (this.riderModel == null)
			{
				// The model component is added to modelRoot on the first draw and reused for later
				// units.
				this.riderModel = this.modelRoot.gameObject.AddComponent<UIRider3DModel>();
			}

			this.riderModel.Reset();

			// LoadCompleteCallback positions, rotates and scales the loaded model.
			// LoadErrorCallback only logs.
			this.riderModel.Load(
				this.unitData.resource_unit_id,
				this.modelRoot,
				true,
				this.LoadCompleteCallback,
				this.LoadErrorCallback);

			// 詳細表示に戻す.
			this.viewModeButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("RIDER_BOOK_VIEW_MODEL");
			// If the model view was left open, this asks to return to the detail view.
			// ChangeViewMode ignores the request while a tween is still running.
			if (this.isModelView)
			{
				this.ChangeViewMode();
			}
		}

		/// <summary>
		/// 次の書籍情報を取得します.
		/// </summary>
		/// <param name="isNext">true 次の情報 / false 前の情報</param>
		private void GetDisplayRider(bool isNext)
		{
			if (this.unitBookList == null
				|| this.unitBookList.Count <= 0
				|| this.unitData == null)
			{
				Debug.LogError("Book data list or current rider data is invalid");
				return;
			}

			// FindIndex gives -1 if the current unit is not in the list. With 3 units, next from
			// index 2 wraps to 0, and previous from 0 wraps to 2. If the current unit is absent,
			// next picks index 0, while previous computes -2, which the range check below rejects.
			var currentRiderPosition = this.unitBookList.FindIndex(unit => unit.id == this.unitData.id);
			var nextIndex = 0;
			if (isNext)
			{
				if (currentRiderPosition == this.unitBookList.Count - 1)
				{
					nextIndex = 0;
				}
				else
				{
					nextIndex = currentRiderPosition + 1;
				}
			}
			else
			{
				if (currentRiderPosition == 0)
				{
					nextIndex = this.unitBookList.Count - 1;
				}
				else
				{
					nextIndex = currentRiderPosition - 1;
				}
			}

			// An out-of-range index leaves unitData unchanged, so the caller redraws the same
			// unit.
			if (0 <= nextIndex && nextIndex < this.unitBookList.Count)
			{
				this.unitData = this.unitBookList[nextIndex];
			}
			else
			{
				Debug.LogError("Next Rider index is invalid");
			}
		}

		#region -- On Click --

		/// <summary>
		///書籍モード 次ライダーボタンを押した際の処理.
		/// </summary>
		public void OnClickNext()
		{
			// Redraws straight away, showing the same unit if GetDisplayRider could not move.
			this.GetDisplayRider(true);
			this.UpdateView();
		}

		/// <summary>
		/// 書籍モード 前ライダーボタンを押した際の処理.
		/// </summary>
		public void OnClickPrevious()
		{
			this.GetDisplayRider(false);
			this.UpdateView();
		}

		public void OnClickView()
		{
			this.ChangeViewMode();
		}
		#endregion
		/// <summary>
		/// ビュー切替処理.
		/// </summary>
		private void ChangeViewMode()
		{
			if (viewModeSwitching)
			{
				return;
			}

			// The flag flips first, and each coroutine checks it before animating.
			isModelView = !isModelView;
			if (isModelView)
			{
				StartCoroutine(View3DModel());
			}
			else
			{
				StartCoroutine(ViewFullDetails());
			}
		}

		/// <summary>
		/// モデルロード処理.
		/// </summary>
		/// <param name="model">読込完了したモデルオブジェクト</param>
		private void LoadCompleteCallback(GameObject model)
		{
			// The model is placed at a fixed local offset and ends at scale 200.
			model.transform.localPosition = new Vector3(0, -185, -200);
			if (unitData.IsEnemy())
			{
				// Enemies start at 230 degrees on Y, inside their limited range. Other units start
				// at 150 degrees.
				model.transform.rotation = Quaternion.Euler(new Vector3(0, 230, 0));
				// モデル表示の仕様上角度(Y軸)は変更 185 〜 260度の範囲で.
				var yRotate = this.modelRoot.GetComponent<UIRider3DModel_YAxisRotateEventHandler>();
				// The range is set only when modelRoot carries the Y rotation handler.
				if (yRotate != null)
				{
					yRotate.rotateYRange = new Vector2(185, 260);
				}
			}
			else
			{
				model.transform.rotation = Quaternion.Euler(new Vector3(0, 150, 0));
			}
			model.transform.localScale = new Vector3(200, 200, 200);
		}

		/// <summary>
		/// モデルロードエラー処理.
		/// </summary>
		private void LoadErrorCallback()
		{
			Debug.LogError("Model load fail in Rider Book Detail");
		}

		/// <summary>
		/// 詳細情報にアニメーションで切替.
		/// </summary>
		private IEnumerator ViewFullDetails()
		{
			if (this.isModelView)
			{
				yield break;
			}

			this.viewModeButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("RIDER_BOOK_VIEW_MODEL");

			this.viewModeSwitching = true;

			// Fades both info panels back in, moves the model root to ModelPositionX while keeping
			// its y, and scales it to DetailViewScale.
			iTween.FadeTo(this.riderProfileContainer, 1, ViewSwitchingTime);
			iTween.FadeTo(this.riderStatusContainer, 1, ViewSwitchingTime);

			iTween.MoveTo(
				this.modelRoot.gameObject, iTween.Hash(
					"x", ModelPositionX,
					"y", this.modelRoot.position.y,
					"time", ViewSwitchingTime,
					"easetype", iTween.EaseType.easeInOutCirc,
					"isAnchors", true
				)
			);

			iTween.ScaleTo(this.modelRoot.gameObject, this.DetailViewScale, ViewSwitchingTime);

			// The flag clears only after the tween duration, so toggles during the animation are
			// ignored.
			yield return new WaitForSeconds(ViewSwitchingTime);
			this.viewModeSwitching = false;
		}

		/// <summary>
		/// 3Dモデル表示にアニメーションで切替.
		/// </summary>
		private IEnumerator View3DModel()
		{
			if (!this.isModelView)
			{
				yield break;
			}

			this.viewModeButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("RIDER_BOOK_VIEW_DETAIL");

			this.viewModeSwitching = true;

			// Mirrors ViewFullDetails: the panels fade out, the model centres at x 0, and it grows
			// to ModelViewScale.
			iTween.FadeTo(this.riderProfileContainer, 0, ViewSwitchingTime);
			iTween.FadeTo(this.riderStatusContainer, 0, ViewSwitchingTime);

			iTween.MoveTo(
				this.modelRoot.gameObject,
				iTween.Hash(
					"x", 0f,
					"y", this.modelRoot.position.y,
					"time", ViewSwitchingTime,
					"easetype", iTween.EaseType.easeInOutCirc,
					"isAnchors", true
				)
			);

			iTween.ScaleTo(this.modelRoot.gameObject, this.ModelViewScale, ViewSwitchingTime);

			// As in ViewFullDetails, toggling stays blocked until this wait ends.
			yield return new WaitForSeconds(ViewSwitchingTime);
			this.viewModeSwitching = false;
		}
	}
}
