/*
 * Popup listing one stage's rewards at one difficulty, split into a clear tab and an enemy-drop
 * tab. UpdateView reads its inputs from a Hashtable keyed by Keys and hides the list; once the
 * show animation ends, a coroutine loads the reward list through BattleService, or from a
 * per-stage cache, and fills the scroll list. Tab changes are saved in PlayerPrefs and redraw from
 * the loaded list without another request. Close clicks are locked from the first click until the
 * hide finishes.
 */
#pragma warning disable 0108

using App.Model;
using App.Service;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
public class StageRewardPopup : PopupBase
{
		// enum
		/// <summary>入力値のインデックス</summary>
		public enum Keys
		{
				Difficault,
				StageId,
				IsClear,
		}

		/// <summary>
		/// Values double as TabButtonController indices; Dummy takes 0, so Clear is 1 and EnemyDrop
		/// is 2.
		/// </summary>
		protected enum Tabs
		{
				Dummy,
				Clear,
				EnemyDrop,
		}

		// 変数等定義
		[SerializeField]
		private TabButtonController tabButtonController;

		[SerializeField]
		private ScrollListController scrollListController;

		[SerializeField]
		private Text textNothing;

		private int selectDifficault;
		private int selectStageId;
		private bool selectIsClear;

		private int selectTab;
		private bool isInputDisabled;

		private BattleService battleService;

		// ダイアログを閉じても再通信させないためにキャッシュする
		// KeyにはstageId、Valueにはstage_reward.
		private Dictionary<int, List<StageReward>> stageRewardListDictionary;
		/// <summary>
		/// Reward list for selectStageId, set by StartStageRewardList; null when nothing has been
		/// loaded for that stage.
		/// </summary>
		private List<StageReward> stageRewardList;

		// const
		/// <summary>タブの選択インデックスのキー</summary>
		private const string tabSelectIndexKey = "STAGE_REWARD_SELECT_TAB";

		public override void Initialize()
		{
				// インスタンスが生成されていない時のみ初期化を行う
				if (IsInitialize)
				{
						return ;
				}

				// 基底クラスの初期化
				base.Initialize();

				// ポップアップを破棄する時のコールバックを登録する
				HideFinishCallBack = OnHideFinishCallBack;

				// サービス通信
				battleService = new BattleService();

				// キャッシュ用ディクショナリ
				stageRewardListDictionary = new Dictionary<int, List<StageReward>>();

				// ボタンの初期化
				selectTab = PlayerPrefs.GetInt(tabSelectIndexKey, tabButtonController.defaultButtonNumber);
				tabButtonController.Initialize();
				tabButtonController.OnChangeSelect = OnChangeTab;
				tabButtonController.SelectTab(selectTab);

				// リストの表示とモデルの関連付け
				scrollListController.Initialize(null);
		}

		public override void UpdateView(System.Collections.Hashtable datas)
		{
				// ポップアップのサイズは基底クラスのInitializeOnEnter()で反映してもらう
				base.UpdateView(datas);

				// Missing keys fall back to difficulty 1, stage 0 and not cleared.
				selectDifficault = datas.ContainsKey(Keys.Difficault) ? (int)datas[Keys.Difficault] : 1;
				selectStageId = datas.ContainsKey(Keys.StageId) ? (int)datas[Keys.StageId] : 0;
				selectIsClear = datas.ContainsKey(Keys.IsClear) ? (bool)datas[Keys.IsClear] : false;

				string[] difficltyKeyList = new[]
				{
						"STAGE_REWARD_DIFFICULT_1",
						"STAGE_REWARD_DIFFICULT_2",
						"STAGE_REWARD_DIFFICULT_3",
				};

				// 入力データがそのままUIとして扱うのに不向きなので、扱いやすいように変換する
				string titleText = Singleton<LocaleTextManager>.Instance.GetText("STAGE_REWARD_BUTTON_TEXT");
				// Difficulty is clamped into 1..3 and shifted to a zero-based index: 5 becomes 3
				// and picks DIFFICULT_3, while 0 becomes 1 and picks DIFFICULT_1.
				string difficulty = Singleton<LocaleTextManager>.Instance.GetText(difficltyKeyList[Mathf.Clamp(selectDifficault, 1, difficltyKeyList.Length) - 1]);
				SetTitle(string.Format("{0}  ({1})", titleText, difficulty));

				// The key follows selectIsClear, the same flag that picks regular_reward or
				// first_reward for this tab.
				string clearText = Singleton<LocaleTextManager>.Instance.GetText(selectIsClear ? "STAGE_REWARD_LIST_TAB_TITLE_2" : "STAGE_REWARD_LIST_TAB_TITLE_1");
				string enemyDropText = Singleton<LocaleTextManager>.Instance.GetText("STAGE_REWARD_LIST_TAB_TITLE_3");
				tabButtonController.SetTitleText((int)Tabs.Clear, clearText);
				tabButtonController.SetTitleText((int)Tabs.EnemyDrop, enemyDropText);

				// 一度リストを非表示にして、再表示するタイミングで更新する
				textNothing.gameObject.SetActive(false);
				tabButtonController.gameObject.SetActive(false);
				scrollListController.gameObject.SetActive(false);

				isInputDisabled = false;
		}

		protected override void OnFinishShow()
		{
				// Loading starts only once the popup is fully shown.
				base.OnFinishShow();

				// サーバのマスターデータリストを取得し、表示を更新
				StartCoroutine(StartStageRewardList());
		}

		protected override void OnDestroy()
		{
				// ポップアップが破棄された時の通知
				OnHideFinishCallBack();
				// Calls the hide callback directly, so it also runs when the popup is destroyed.
				base.OnDestroy();
		}

		/// <summary>
		/// ポップアップ終了時のコールバック
		/// </summary>
		private void OnHideFinishCallBack()
		{
		}

		/// <summary>
		/// ステージ報酬リストの更新
		/// </summary>
		private void UpdateStageRewardList()
		{
				// タブを表示し、リストは一旦表示
				tabButtonController.gameObject.SetActive(true);
				scrollListController.gameObject.SetActive(true);

				List<Reward> list = null;
				// Picks the first entry for the chosen difficulty; with no match, or nothing
				// loaded, the list stays null.
				StageReward targetStageReward = stageRewardList != null ? stageRewardList.FirstOrDefault(list_ => list_.difficult == selectDifficault) : null;
				if (targetStageReward != null)
				{
						if (selectTab == (int)Tabs.Clear)
						{
								if (selectIsClear)
								{
										// Cleared stages list regular_reward, uncleared ones
										// first_reward; any tab other than Clear or EnemyDrop
										// leaves the list null.
										list = targetStageReward.regular_reward.ToList();
								}
								else
								{
										list = targetStageReward.first_reward.ToList();
								}
						}
						else if (selectTab == (int)Tabs.EnemyDrop)
						{
								list = targetStageReward.defeat_reward.ToList();
						}
				}

				// モデルを渡し、スクロールリストの更新
				scrollListController.UpdateList(list);

				// A null list reaches UpdateUI as well, which then shows the empty-state text.
				UpdateUI(list);
		}

		/// <summary>
		/// ステージ報酬リストの取得
		/// </summary>
		IEnumerator StartStageRewardList()
		{
				// TryGetValue sets stageRewardList to null on a miss; a hit skips the request
				// entirely.
				if (!stageRewardListDictionary.TryGetValue(selectStageId, out stageRewardList)) 
				{
						// 報酬リストの取得
						yield return StartCoroutine (battleService.ResponseBattleRewardList (selectStageId));
						if (battleService.StageRewardList == null || battleService.StageRewardList.IsError) {
								// On failure nothing is cached and the list is never redrawn, so
								// tabs and list stay hidden and the next show retries the request.
								yield break;
						}
						stageRewardList = battleService.StageRewardList.stage_reward;

						stageRewardListDictionary.Add(selectStageId, stageRewardList);
				}

				// ステージ報酬リストの更新
				UpdateStageRewardList();
		}

		/// <summary>報酬リストのUI表示制御</summary>
		/// <param name="list"></param>
		private void UpdateUI(List<Reward> list)
		{
				// An empty list counts the same as a missing one.
				bool exist = list != null && list.Count > 0;

				// リストが取得出来なかった場合は何もなし表示
				textNothing.gameObject.SetActive(!exist);
		}

		/// <summary>タブ切り替え</summary>
		/// <param name="lastTab">選択される前のタブ</param>
		/// <param name="currentTab">選択された後のタブ</param>
		private void OnChangeTab(int lastTab, int currentTab)
		{
				// プレーヤーの設定を保存する
				PlayerPrefs.SetInt(tabSelectIndexKey, currentTab);
				// Flush writes the choice to disk at once instead of waiting for the application
				// to quit.
				PlayerPrefs.Flush();

				selectTab = currentTab;

				UpdateStageRewardList();
		}

		public override void OnClickClose()
		{
				// Repeated close clicks are ignored until OnFinishHide clears the lock.
				if (isInputDisabled)
				{
						return;
				}

				isInputDisabled = true;
				base.OnClickClose();
		}

		protected override void OnFinishHide()
		{
				base.OnFinishHide();

				isInputDisabled = false;
		}
}
}
