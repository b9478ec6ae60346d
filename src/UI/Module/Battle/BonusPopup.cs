/*
 * Builds the battle bonus popup. UpdateView reads a ResponseBattleWin from the passed table and
 * wraps it in a Bonus, then fills one scroll list: each non-empty reward group gets a category
 * header followed by its rewards, then an item-possession section covers items sharing the
 * battle's feature id. Headers and possession rows are instantiated directly under the scroll
 * content, while reward rows go through the list controller. Confirm and cancel both go through
 * TryClick, which plays the confirm sound and raises OnClickConfirmCallback at most once per
 * instance.
 */
namespace UI.Module.Battle
{
    using App.Model;
    using Data = App.Data;
    using App.Service;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UI.Module.Common.Popup;
    using UI.Parts;
    using UnityEngine;
    using UnityEngine.UI;
    using BattleScene;
    using BattleScene.Logic;
    using SmokeTest;

    public class BonusPopup : PopupBase
    {
        // ボーナス種別
        enum BonusType
        {
            Clear,   // 初回クリア
            Mission, // ミッション
            Defeat,  // 惜しくも
        }

        // ボーナス項目名
        readonly string[] BonusKey = new string[]
        {
            "BATTLE_BONUS_TYPE_CLEAR",
            "BATTLE_BONUS_TYPE_MISSION",
            "BATTLE_BONUS_TYPE_DEFEAT"
        };

        // アイテム所持数
        const string ItemPossessionTypeTextKey = "BATTLE_BONUS_TYPE_ITEMPOSSESSION";

        [SerializeField]
        BattleRewardListController listController = null; 
        [SerializeField]
        GameObject scrollViewContent = null; 
        [SerializeField]
        Scrollbar scrollBar = null;
        [SerializeField]
        GameObject prefabReward = null;
        [SerializeField]
        GameObject prefabRewardCategory = null;
        [SerializeField]
        GameObject prefabItemPossession = null;

        Bonus bonus;
        /// <summary>
        /// Set by the first TryClick and never cleared, so every later click on either button is
        /// ignored.
        /// </summary>
        bool isClicked;

        public BonusPopup()
        {
        }

        public event Action OnClickConfirmCallback;

        public override void Initialize() 
        {
            base.Initialize();
            // ScrollRectの初期化
            listController.Initialize();
        }

        /// <summary>
        /// After the show completes, the smoke test manager is handed a delayed OnClickConfirm call
        /// with a 2 second argument.
        /// </summary>
        protected override void OnFinishShow()
        {
            base.OnFinishShow();
            // 自動クリック
            SmokeTestManager.GetInstance("SmokeTest").TrySimple(() => OnClickConfirm(), 2f);
        }

        public override void UpdateView(Hashtable datas) 
        {
            base.UpdateView(datas);

            // A null table builds no rows and leaves the popup as base.UpdateView left it.
            if (datas == null)
            {
                return;
            }

            // 1 ボーナス内容の作成
            var battleWin = datas ["BattleWin"] as ResponseBattleWin;
            // The local Bonus splits the response into clear, mission and defeat lists. The calls
            // below append to the same scroll content in that order, which fixes their on-screen
            // order.
            var bonus = new Bonus(battleWin);

            // 2 ボーナスの加算
            CreateReward(bonus.listBonusClear,   BonusType.Clear);
            CreateReward(bonus.listBonusMission, BonusType.Mission);
            CreateReward(bonus.listBonusDefeat,  BonusType.Defeat);

            // 3 アイテム所持数の加算
            if(battleWin.feature != null)
            {
                // Keeps items whose feature_id matches the battle's feature. The nonzero check
                // stops a feature id of 0 from matching items whose feature_id is 0.
                var list = App.Data.Item.GetList().FindAll(obj => obj.feature_id == battleWin.feature.feature_id && obj.feature_id != 0);
                CreateItemPossession(list);
            }

            // 4 報酬リストの更新
            listController.scrollRect.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// 報酬リストの作成
        /// </summary>
        void CreateReward(List<Reward> list, BonusType type)
        {
            // Null and empty lists both return before the header is created, so a group with no
            // rewards leaves no empty category title.
            if(list == null)
            {
                return;
            }
            if(list.Count == 0)
            {
                return;            
            }

            // 先にカテゴリ名を作る
            var go = GameObject.Instantiate (prefabRewardCategory) as GameObject;
            go.transform.SetParent (this.scrollViewContent.transform, false);
            var category = go.GetComponent<UIBattleRewardCategoryNode>();
            // The enum value indexes BonusKey, so the enum order and the key array order must stay
            // aligned: Defeat is 2 and picks the third key.
            category.setParam(Singleton<LocaleTextManager>.Instance.GetText(BonusKey[(int)type]));

            // 次に報酬を作る
            var isBox = (type == BonusType.Defeat)? true : false;
            // Each reward becomes a BattleReward for the list controller; only rewards from the
            // Defeat group are flagged isBox.
            foreach (var reward in list) 
            {
                var data = new BattleReward();
                data.reward = reward;
                data.isBox  = isBox;
                listController.Add(data);
            }
        }

        /// <summary>
        /// アイテム所持数の作成
        /// </summary>
		void CreateItemPossession(List<App.Model.Item> list)
		{
			if (list == null || list.Count <= 0)
			{
				return;			
			}

			// 先にカテゴリ名を作る
			var go = GameObject.Instantiate (prefabRewardCategory) as GameObject;
			go.transform.SetParent (this.scrollViewContent.transform, false);
			var category = go.GetComponent<UIBattleRewardCategoryNode>();
			category.setParam(Singleton<LocaleTextManager>.Instance.GetText(ItemPossessionTypeTextKey));

            foreach (var item in list)
            {
	            var goItemPossession = GameObject.Instantiate (prefabItemPossession) as GameObject;
                goItemPossession.name = string.Format("{0}_{1}", prefabItemPossession.name, item.id);
	            goItemPossession.transform.SetParent (this.scrollViewContent.transform, false);
	            var itemPossession = goItemPossession.GetComponent<UIBattleItemPossessionNode>();

                // The user's held count is looked up by item_id, and an item the user does not
                // hold shows 0.
                var userItem = UserData.Item.List.Find(obj => obj.item_id == item.id);
                var count    = (userItem != null)? userItem.count : 0;
                itemPossession.SetupView(item, count);
            }
		}

        /// <summary>
        /// OKボタンの決定
        /// </summary>
        public void OnClickConfirm()
        {
            TryClick();
        }

        /// <summary>
        /// スキップボタン
        /// </summary>
        public void OnClickCancel()
        {
            // 「全てスキップ」の表示はしない
            TryClick();
        }

        void TryClick()
        {
            if(isClicked)
            {
                return;
            }
            // The flag is set before the sound and callback, so a second click returns at the
            // check above even if the callback triggers another click.
            isClicked = true;
            BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Yes);
            if(OnClickConfirmCallback != null) 
            {
                OnClickConfirmCallback();
            }
        }
    }
}
