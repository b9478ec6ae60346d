/*
 * Runs a popup that pages through image-and-text slides in a Carousel, with one indicator toggle
 * per slide and a confirm button. Initialize wires the carousel callbacks once and sizes every
 * node to the carousel's own size. UpdateView then takes the slides and button label from a
 * Hashtable keyed by Keys, rebuilds the indicators and resets the carousel. Carousel moves call
 * OnMove to switch the lit indicator and OnUpdateCarouselNode to fill each node with its slide.
 * The close button stays hidden until the last slide is reached, and confirming sets IsConfirmed
 * before closing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts;

namespace UI.Module.Common
{
	public class CarouselPopup : global::UI.Module.Common.Popup.PopupBase, ICarouselController
	{
		/// <summary>
		/// 子要素のトグルとボタンの組み合わせクラス
		/// </summary>
		[System.Serializable]
		private class ToggleButton
		{
			[SerializeField]
			private Toggle toggle; //トグル
			[SerializeField]
			private Button button; //ボタン

			/// <summary>
			/// Active設定.
			/// </summary>
			/// <param name="active">アクティブの場合はtrue.非アクティブの場合はfalse</param>
			public void SetActive(bool active)
			{
				toggle.gameObject.SetActive(active);
			}

			/// <summary>
			/// on/offを設定
			/// </summary>
			/// <param name="isOn">on/offの値</param>
			public void On(bool isOn)
			{
				toggle.isOn = isOn;
				// A lit indicator's button is disabled, so tapping the current page's dot does
				// nothing.
				button.interactable = !isOn;
			}

			/// <summary>
			/// ボタンのイベントをすべて削除する
			/// </summary>
			public void RemoveButtonAllListeners()
			{
				button.onClick.RemoveAllListeners();
			}

			public void AddButtonListener(int index, System.Action<int> call)
			{
				// The index is captured per listener, so each indicator jumps to its own slide.
				button.onClick.AddListener(() => call(index));
			}
		}

		/// <summary>
		/// Hashtableのキー.
		/// </summary>
		public enum Keys
		{
			BtnTxt, //ボタンのテキスト
			Data, //カルーセル用のデータ
		}

		[SerializeField]
		private Carousel carousel;

		[SerializeField]
		private List<ToggleButton> indicators;

		/// <summary>
		/// カルーセルのデータリスト.
		/// </summary>
		private List<ImgTxtCarouselData> dataList = new List<ImgTxtCarouselData>();

		[SerializeField]
		private PlaySETrigger leftButtonSE;
		[SerializeField]
		private PlaySETrigger rightButtonSE;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private Button confirmButton;

		[SerializeField]
		private Text buttonText;

		/// <summary>
		/// 確認が完了したか
		/// </summary>
		public bool IsConfirmed { get; private set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			// Returns early once initialized, so the confirm listener is not added twice.
			if (IsInitialize)
			{
				return;
			}

			base.Initialize();

			carousel.onUpdateCarouselNode = OnUpdateCarouselNode;
			carousel.onMove = OnMove;
			carousel.Initialize();

			var dataSize = carousel.GetComponent<RectTransform>().sizeDelta;

			foreach(var node in carousel.GetCarouselNodeDictionary().Values)
			{
				node.GetComponent<RectTransform>().sizeDelta = dataSize;
			}

			confirmButton.onClick.AddListener(() =>
			{
				IsConfirmed = true;
				OnClickClose();
			});
		}

		/// <summary>
		/// Update
		/// </summary>
		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			// Reset on every showing, so IsConfirmed only reports a confirm made during this
			// showing.
			IsConfirmed = false;

			var list = datas[Keys.Data] as List<ImgTxtCarouselData>;
			this.buttonText.text = datas[Keys.BtnTxt] as string;
			if (list == null)
			{
				Debug.LogError("list is null.");
				return;
			}
			this.dataList.Clear();
			//インジケータ制御の初期化
			for (var i = 0; i < this.indicators.Count; i++)
			{
				this.indicators[i].RemoveButtonAllListeners();

				// Slides beyond the indicator count are dropped; for example, 7 slides with 5
				// indicators keep only the first 5 in dataList.
				if (i < list.Count)
				{
					this.dataList.Add(list[i]);
					this.indicators[i].SetActive(true);
					this.indicators[i].AddButtonListener(i, carousel.MoveAtIndex);
				}
				else
				{
					this.indicators[i].SetActive(false);
				}
				this.indicators[i].On(false);
			}

			carousel.maxCount = this.dataList.Count;
			carousel.Reset();
			carousel.UpdateCarouselNodeList();

			if (this.dataList.Count > 0)
			{
				ChangeActiveIndicator(0, true);
			}

			// With 0 or 1 slides CheckLastIndex(0) is true, so the close button appears at once.
			closeButton.gameObject.SetActive(CheckLastIndex(0));
		}

		/// <summary>
		/// インジケータの on/off を切り替える
		/// </summary>
		private void ChangeActiveIndicator(int index,bool enable)
		{
			this.indicators[index].On(enable);
		}

		/// <summary>
		/// 切り替えが終了したコールバック
		/// </summary>
		void OnMove(int currentIndex, int beforeIndex)
		{
			ChangeActiveIndicator(currentIndex, true);
			ChangeActiveIndicator(beforeIndex, false);

			// Once shown, the close button stays visible even if the user pages back.
			if (!closeButton.gameObject.activeSelf)
			{
				closeButton.gameObject.SetActive(CheckLastIndex(currentIndex));
			}
		}

		/// <summary>
		/// 最後のインデックスならば true
		/// </summary>
		private bool CheckLastIndex(int index)
		{
			return this.dataList.Count == 0 || this.dataList.Count - 1 == index;
		}

		/// <summary>
		/// カルーセルノードの更新
		/// </summary>
		public void OnUpdateCarouselNode(int index, GameObject obj)
		{
			// Nodes past the last slide are left untouched.
			if (index >= this.dataList.Count) { return; }

			obj.SetActive(true);

			var node = obj.GetComponent<ImgTxtCarouselNode>();

			node.SetSwipe(
				onPrev:()=> {
					this.leftButtonSE.PlaySE(this.leftButtonSE.onClickSE);
					carousel.MovePrev();
				},
				onNext:()=> {
					this.rightButtonSE.PlaySE(rightButtonSE.onClickSE);
					carousel.MoveNext();
				}
			);

			node.UpdateBanner(this.dataList[index]);

		}
	}
}
