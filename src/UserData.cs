using System;
using System.Linq;
using System.Collections.Generic;
using App;
using App.Model;
using App.Util;
using UnityEngine;

/// <summary>
/// This holds global player state: static collections and change events for the own user.
/// </summary>
public static class UserData {

	/// <summary>Called when on change own user.</summary>
	public static event Action OnChangeOwnUser;

	/// <summary>Called when on change what's new.</summary>
	public static event Action OnChangeWhatsNew;

	/// <summary>Called when on change deck bgm.</summary>
	public static event Action<int> OnChangeDeckBgm;

	public static User OwnUser = new User();
	public static UserDeckData Deck = new UserDeckData();
	public static UserUnitData Unit = new UserUnitData();
	public static UserEmblemData Emblem = new UserEmblemData();
	public static UserItemData Item = new UserItemData();
	public static UserHousingItemData HousingItem = new UserHousingItemData();
	public static UserIconData Icon = new UserIconData();
	public static UserBgmData Bgm = new UserBgmData();
	public static UserAreaData Area = new UserAreaData();
	public static UserStageData Stage = new UserStageData();
	public static UserFeatureData Feature = new UserFeatureData();
	public static UserPaycoinData Paycoin = new UserPaycoinData();
	public static UserItemCreateHistoryData ItemCreateHistory = new UserItemCreateHistoryData();
	public static UserEmblemCreateHistoryData EmblemCreateHistory = new UserEmblemCreateHistoryData();
	public static List<LoginBonus> LoginBonus = new List<LoginBonus>();
	public static List<Broadcast> Broadcasts = new List<Broadcast>();
	public static QuestDefense QuestDefense = new QuestDefense();

	/// <summary>
	/// プレゼント有無.
	/// </summary>
	public static bool HasPresent = false;

	/// <summary>
	/// ともだち戦の戦闘報告と試合申請の有無.
	/// </summary>
	public static bool HasFriendReport = false;

	/// <summary>
	/// 完了した廃線パトロール任務の有無
	/// </summary>
	public static bool HasCompletePatrol = false;

	/// <summary>
	/// レビュー訴求有無.
	/// </summary>
	public static bool HasReview = false;

	/// <summary>
	/// ギルドの通知の有無
	/// </summary>
	public static bool HasGuildAlert;

	/// <summary>
	/// ギルドの掲示板関連の通知
	/// </summary>
	public static bool HasNewGuildBoardMessage;

	/// <summary>
	/// ギルドスカウトの確認情報
	/// </summary>
	public static UserNewGuildScoutConfirmed LastGuildScout = new UserNewGuildScoutConfirmed();

	/// <summary>
	/// 図鑑ライダー情報
	/// </summary>
	public static List<long> RiderBookList;

	/// <summary> 
	/// 図鑑敵情報
	/// </summary>
	public static List<long> EnemyBookList;

	/// <summary>
	/// ログインボーナスを追加する
	/// </summary>
	/// <param name="bonuses">Bonuses.</param>
	public static void AddLoginBonusRange(List<LoginBonus> bonuses) {
		// Bonuses whose id is already present are skipped, but duplicates within the incoming list
		// are not filtered out.
		LoginBonus.AddRange(bonuses.Where(x1 => !LoginBonus.Any(x2 => x1.id == x2.id)));
	}

	/// <summary>
	/// own User 情報の変更を通知する
	/// </summary>
	public static void NotifyChangeOwnUser() {
		// With no subscribers, invoking the event directly would throw, so this returns early
		// instead.
		if (OnChangeOwnUser == null) {
			return;
		}
		OnChangeOwnUser();
	}

	/// <summary>
	/// プレゼントや通知が変わったよ
	/// </summary>
	public static void NotifyChangeWhatsNew() {
		if (OnChangeWhatsNew != null) {
			OnChangeWhatsNew();
		}
	}

	/// <summary>
	/// Notifies the change deck bgm.
	/// </summary>
	/// <param name="deckId">Deck identifier.</param>
	public static void NotifyChangeDeckBgm(int deckId) {
		if (OnChangeDeckBgm != null) {
			OnChangeDeckBgm(deckId);
		}
	}
}
