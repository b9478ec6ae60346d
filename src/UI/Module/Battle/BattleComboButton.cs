/*
 * Lays out combo buttons on horizontally scrolling pages and lets the player page left and right.
 * Initialize fills page nodes from the combo list and relays each page's click event through
 * OnClickBattleComboButton; Release undoes that wiring and destroys the pages. Show returns the
 * view to the first page, and the page buttons start a coroutine that eases the scroll view to the
 * chosen page while the left and right buttons' interactable state is updated.
 */
namespace UI.Module.Battle
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using CardComboInfomation = UI.Module.Common.CardComboUIController.CardComboInfomation;

	public class BattleComboButton : MonoBehaviour
	{
		/// <summary>ページスクロールにかける時間.</summary>
		private const float ScrollTime = 0.2f;

		/// <summary>コンボボタンページ横幅のPrefab.</summary>
		[SerializeField]
		private GameObject comboButtonPageNodePrefab;

		/// <summary>コンボボタンPrefab配置コンテンツ.</summary>
		[SerializeField]
		private Transform contentRoot;

		/// <summary>コンボボタンスクロールビュー.</summary>
		[SerializeField]
		private ScrollRect scrollRect;

		/// <summary>左へページめくりボタン.</summary>
		[SerializeField]
		private Button leftButton;

		/// <summary>右へページめくりボタン.</summary>
		[SerializeField]
		private Button rightButton;

		/// <summary>コンボボタンページリスト.</summary>
		private List<BattleScene.UI.BattleComboButtonPageNode> pageNodeList = new List<BattleScene.UI.BattleComboButtonPageNode>();

		/// <summary>現在ページ番号.</summary>
		private int currentPage;

		/// <summary>コンボボタン押下通知.</summary>
		public event Action<int> OnClickBattleComboButton;

		/// <summary>初期化.</summary>
		/// <param name="comboInfoList">コンボ情報リスト.</param>
		public void Initialize(List<CardComboInfomation> comboInfoList)
		{
			GameObject instance = null;
			BattleScene.UI.BattleComboButtonPageNode lastPageNode = null;
			foreach (CardComboInfomation comboInfo in comboInfoList)
			{
				// A new page is created for the first entry and whenever the last page reports it
				// is full, so pages fill in order.
				if (lastPageNode == null || !lastPageNode.CanAddButton())
				{
					instance = Instantiate(this.comboButtonPageNodePrefab);
					instance.transform.SetParent(this.contentRoot, false);
					lastPageNode = instance.GetComponent<BattleScene.UI.BattleComboButtonPageNode>();
					// The index is the count before the add, so pages are numbered from 0.
					lastPageNode.Initialize(this.pageNodeList.Count);
					// This adds the handlers subscribed to this component's event at this moment,
					// so listeners should be attached before Initialize is called.
					lastPageNode.OnClickBattleComboButton += this.OnClickBattleComboButton;
					this.pageNodeList.Add(lastPageNode);
				}

				lastPageNode.AddButton(comboInfo);
			}

			// The page buttons are only shown and wired when there are two or more pages;
			// otherwise their active state is left unchanged.
			if (this.pageNodeList.Count >= 2)
			{
				this.leftButton.gameObject.SetActive(true);
				this.leftButton.onClick.AddListener(this.OnClickLeftButton);

				this.rightButton.gameObject.SetActive(true);
				this.rightButton.onClick.AddListener(this.OnClickRightButton);
			}
		}

		/// <summary>解放.</summary>
		public void Release()
		{
			foreach (BattleScene.UI.BattleComboButtonPageNode pageNode in this.pageNodeList)
			{
				pageNode.OnClickBattleComboButton -= this.OnClickBattleComboButton;
				Destroy(pageNode.gameObject);
			}

			this.pageNodeList.Clear();
			this.leftButton.onClick.RemoveListener(this.OnClickLeftButton);
			this.rightButton.onClick.RemoveListener(this.OnClickRightButton);
		}

		/// <summary>コンボ進行ごとのデータを更新する.</summary>
		/// <param name="comboInfoList">コンボ情報リスト.</param>
		public void SetData(List<CardComboInfomation> comboInfoList)
		{
			// Each combo entry is passed to every page node, so the cost is entries times pages.
			foreach (CardComboInfomation comboInfo in comboInfoList)
			{
				foreach (BattleScene.UI.BattleComboButtonPageNode pageNode in this.pageNodeList)
				{
					pageNode.SetData(comboInfo);
				}
			}
		}

		/// <summary>表示する.</summary>
		public void Show()
		{
			// Resets both the scroll position and the page index so they agree with the first
			// page.
			this.scrollRect.horizontalNormalizedPosition = 0f;
			this.currentPage = 0;
			this.UpdateLeftRightButton();

			this.gameObject.SetActive(true);
		}

		/// <summary>非表示にする.</summary>
		public void Hide()
		{
			this.gameObject.SetActive(false);
		}

		/// <summary>左ページボタン押下.</summary>
		private void OnClickLeftButton()
		{
			// Stops any scroll still running so two coroutines never write the position at once.
			this.StopAllCoroutines();
			this.StartCoroutine(this.ScrollPage(this.currentPage - 1));

			// StartCoroutine runs ScrollPage up to its first yield, so currentPage already holds
			// the new page here.
			this.UpdateLeftRightButton();
		}

		/// <summary>右ページボタン押下.</summary>
		private void OnClickRightButton()
		{
			this.StopAllCoroutines();
			this.StartCoroutine(this.ScrollPage(this.currentPage + 1));

			this.UpdateLeftRightButton();
		}

		/// <summary>指定ページにスクロールさせる.</summary>
		/// <param name="targetPage">スクロールさせる先のページ.</param>
		/// <returns>イテレータ.</returns>
		private IEnumerator ScrollPage(int targetPage)
		{
			this.currentPage = targetPage;

			// Maps the page index to a normalized position; with 3 pages, page 1 gives 1 / 2 =
			// 0.5.
			float target = targetPage / (this.pageNodeList.Count - 1f);
			var now = this.scrollRect.horizontalNormalizedPosition;

			// 浮動小数の誤差
			if (Mathf.Abs(target - now) < float.Epsilon)
			{
				yield break;
			}

			var targetTime = ScrollTime;
			var t = 0f;
			// t counts elapsed seconds; Lerp clamps its factor, so the view reaches the target
			// once t passes ScrollTime and then holds there until t reaches 1.
			while (t < 1f)
			{
				t += Time.deltaTime;
				this.scrollRect.horizontalNormalizedPosition = Mathf.Lerp(now, target, (t / targetTime));
				yield return new WaitForFixedUpdate();
			}

			// Sets the exact target after the loop ends.
			this.scrollRect.horizontalNormalizedPosition = target;
		}

		/// <summary>左右ページめくりボタンの表示切替.</summary>
		private void UpdateLeftRightButton()
		{
			// The first page disables left and the last disables right; the first-page check is
			// made first.
			if (this.currentPage == 0)
			{
				this.leftButton.interactable = false;
				this.rightButton.interactable = true;
			}
			else if (this.currentPage == this.pageNodeList.Count - 1)
			{
				this.leftButton.interactable = true;
				this.rightButton.interactable = false;
			}
			else
			{
				this.leftButton.interactable = true;
				this.rightButton.interactable = true;
			}
		}
	}
}
