using System;
using System.Collections.Generic;
using App.Util;
using System.Linq;

/// <summary>
/// ユーザーモデルクラス.
/// </summary>
namespace App.Model
{
	using UnityEngine;
	/// <summary>
	/// This is the player account model. Currency adds are capped by constants loaded once, and the
	/// AP values are cached until ResetApCache is called.
	/// </summary>
	public class User : ModelBase, ICloneable
	{
		/// <summary>限界突破時のAPラベル書式</summary>
		private const string ApLimitLabelFormat = "<color=red>{0}</color>";
		/// <summary>チュートリアル中のステータス</summary>
		private const string StatusTmp = "tmp";
		/// <summary>公開済のステータス</summary>
		private const string StatusOpen = "open";

		public long uid;
		public string guid;
		public long disp_uid;
		public int exp;
		public int level;
		public int friend_point;
		public int medal;
		public int coin;
		public int free_coin;
		public int pay_coin;
		public int cash;
		public int ap;
		public DateTime last_ap_date;
		public int rp;
		public DateTime last_rp_date;
		public int max_unit;
		public string nickname;
		public string comment;
		public int favorite_id;
		public int icon_id;
		public string status;
		public int last_stage_id;
		public int last_stage_difficult;
		public int login_num;
		public int continue_login_num;
		public DateTime last_login_date;
		public DateTime open_date;
		public DateTime last_gasha_pay_only_date;
		public string platform;
		public int max_deck_cost;
		public int active_deck;
		public bool term_accepted;
		public bool termbbs_accepted;
		public int follow_num;
		public UserTutorial tutorial;
		public Option option;
		public long ins_ts;
		public bool purchased_coin;
		public int guild_id;
		/// <summary>最大APキャッシュの有効期限</summary>
		private DateTime vipApMaxExpired = DateTime.MinValue;
		/// <summary>レベルによる最大AP(ただしVIP要素除く) キャッシュ</summary>
		private int maxApBase = 0;
		/// <summary>最大AP(VIP要素込み) キャッシュ</summary>
		private int maxAp = 0;
		/// <summary>AP限界突破(最大AP×Nまで) キャッシュ</summary>
		private int limitAp = 0;
		/// <summary>連続ガチャでレア成功時、最後の結果を表示するかの選択肢</summary>
		public GashaChoice choiceGashaRecoverData { get; private set; }

		/// <summary>コイン上限値</summary>
		private int coinMax = -1;
		private int CoinMax {
			get {
				// -1 marks "not loaded yet". A missing constant stays 0, so every add is then
				// refused or clamped to 0.
				if (coinMax == -1) {
					coinMax = Data.Constant.GetIntValue("user_coin_max", 0);
					if (coinMax == 0) {
						Debug.LogError("coin max not defined.");
					}
				}
				return coinMax;
			}
		}

		/// <summary>クリスタル上限値</summary>
		private int cashMax = -1;
		private int CashMax {
			get {
				if (cashMax == -1) {
					cashMax = Data.Constant.GetIntValue("user_cash_max", 0);
					if (cashMax == 0) {
						Debug.LogError("cash max not defined.");
					}
				}
				return cashMax;
			}
		}

		/// <summary>ソウル上限値</summary>
		private int friendPtMax = -1;
		private int FriendPtMax {
			get {
				if (friendPtMax == -1) {
					friendPtMax = Data.Constant.GetIntValue("user_friendpoint_max", 0);
					if (friendPtMax == 0) {
						Debug.LogError("friend point max not defined.");
					}
				}
				return friendPtMax;
			}
		}

		/// <summary>メダル上限値</summary>
		private int medalMax = -1;
		private int MedalMax {
			get {
				if (medalMax == -1) {
					medalMax = Data.Constant.GetIntValue("user_medal_max", 0);
					if (medalMax == 0) {
						Debug.LogError("medal max not defined.");
					}
				}
				return medalMax;
			}
		}

		/// <summary>AP回復時間(秒)</summary>
		private int recoverSec = -1;
		private int RecoverSec {
			get {
				if (recoverSec == -1) {
					recoverSec = Data.Constant.GetIntValue("user_recovery_sec_ap", 0);
					if (recoverSec == 0) {
						Debug.LogError("recover ap sec not defined.");
					}
				}
				return recoverSec;
			}
		}

		/// <summary>
		/// APのラベル.規定量以上の場合に色を変えてくれる
		/// </summary>
		/// <value>The ap label.</value>
		public string ApLabel {
			get {
				// When AP is over the maximum, it is wrapped in a red color tag.
				return IsOverMaxAp() ? string.Format(ApLimitLabelFormat, ap) : ap.ToString();
			}
		}

		/// <summary>
		/// ユーザーは公開済か.
		/// </summary>
		/// <returns><c>true</c> 	公開済 <c>false</c> 未公開 	</returns>
		public bool IsOpen() {
			return status != null && status.ToLower() == StatusOpen;
		}

		/// <summary>
		/// チュートリアル中か.
		/// </summary>
		/// <returns>True=チュートリアル中 False=チュートリアル終了</returns>
		public bool IsInTutorial() {
			if ( status == null) {
				// チュートリアル開始時はnullで処理している
				return false;
			}
			return status.ToLower() == StatusTmp;
		}

		/// <summary>
		/// スタートダッシュ中か.
		/// </summary>
		public bool IsInStartdash() {
			// A user not yet opened (open_date unset) always counts as being in start dash.
			if ( open_date == DateTime.MinValue) {
				// チュートリアル中は自らスタートダッシュ中
				return true;
			}

			double diff = AppTime.Now.Subtract(open_date).TotalSeconds;
			// The period in days is converted to seconds; for example, 3 days gives 259200.
			return diff <= Data.Constant.GetIntValue("user_startdash_days", 3)*24*60*60;
		}

		/// <summary>
		/// スタートダッシュの残り時間を取得
		/// </summary>
		/// <returns>The startdash limit seconds.</returns>
		public TimeSpan GetStartdashLimitSeconds() {
			TimeSpan timeLimitSpan = new TimeSpan(Data.Constant.GetIntValue("user_startdash_days", 3),0,0,0);
			if ( open_date == DateTime.MinValue) {
				// 未公開時は期間全体を返す
				return timeLimitSpan;
			}

			// This is negative once the period has passed.
			return timeLimitSpan - AppTime.Now.Subtract(open_date);
		}

		/// <summary>
		/// ユーザーを公開する.
		/// </summary>
		public void Open() {
			status = StatusOpen;
		}

		/// <summary>
		/// アクティブデッキの取得
		/// </summary>
		/// <returns>The active deck.</returns>
		public Deck GetActiveDeck() {
			return UserData.Deck.FindById(active_deck);
		}

		/// <summary>
		/// お気に入りユニットの取得
		/// </summary>
		/// <returns>The favorite.</returns>
		public UserRider GetFavorite() {
			// お気に入りが未設定の場合はデッキの先頭ユニットを返す.
			return UserData.Unit.FindById((favorite_id != 0 ? favorite_id : GetActiveDeck().leader_id));
		}

		/// <summary>
		/// レベルの取得
		/// </summary>
		/// <returns>The level model.</returns>
		public Level GetLevelModel() {
			return Data.Level.GetByKey (level);
		}

		private Level GetNextLevelModel() {
			// At the maximum level this is null, so the progress and exp-needed values return 0.
			return level < Data.Level.GetMaxLevel() ? Data.Level.GetByKey(level + 1) : null;
		}

		/// <summary>
		/// 所持ユニットの追加が可能か
		/// </summary>
		/// <returns><c>true</c>, if add unit was caned, <c>false</c> otherwise.</returns>
		/// <param name="num">Number.</param>
		public bool CanAddUnit(int num = 1) {
			return GetUnitNum() + num <= max_unit;
		}

		/// <summary>
		/// 経験値強化アイテムの所持数を追加できるか
		/// </summary>
		/// <returns><c>true</c>, if add unit enhance item nume was caned, <c>false</c> otherwise.</returns>
		/// <param name="num">Number.</param>
		public bool CanAddUnitEnhanceItemNum(int num) {
			return UserData.Item.GetUnitEnhanceItemNum() + num <= Data.Item.UnitEnhanceItemMax;
		}

		/// <summary>
		/// 最大ユニット枠を拡張できるか
		/// </summary>
		/// <returns><c>true</c>, if add unit was caned, <c>false</c> otherwise.</returns>
		public bool CanExpandMaxUnit() {
			return max_unit < GetLevelModel().max_extend_unit_num;
		}

		/// <summary>
		/// 所持ユニット数の取得
		/// </summary>
		/// <returns>The unit count.</returns>
		public int GetUnitNum() {
			return UserData.Unit.Count;
		}

		/// <summary>
		/// 次レベルへの進捗の取得
		/// 0 ~ 1で返す
		/// </summary>
		/// <returns>The next level progress.</returns>
		public float GetNextLevelProgress() {
			Level currentLevel = GetLevelModel();
			Level nextLevel = GetNextLevelModel();
			if (nextLevel != null) {
				// This is clamped to 0..1; for example, exp 150 between thresholds 100 and 200
				// gives 0.5.
				return Mathf.Clamp01((float)(this.exp - currentLevel.exp) / (float)(nextLevel.exp - currentLevel.exp));
			}
			return 0;
		}

		/// <summary>
		/// 次のレベルまで必要な経験値を取得
		/// </summary>
		/// <returns>The need exp to next level.</returns>
		public int GetNeedExpToNextLevel() {
			Level nextLevel = GetNextLevelModel();
			return nextLevel != null ? nextLevel.exp - this.exp : 0;
		}

		/// <summary>
		/// 与えられた経験値値分レベルアップし、レベルを更新する
		/// </summary>
		/// <returns><c>true</c>, if levelup was triesed, <c>false</c> otherwise.</returns>
		public bool TryLevelup(int addExp) {
			int maxLevel = Data.Level.GetMaxLevel();
			if (addExp <= 0 || level >= maxLevel) {
				return false;
			}
			// The exp is added before looking up the level, so it is kept even if the lookup
			// fails.
			exp += addExp;
			Level changeLevel = Data.Level.GetLevelByExp(exp);
			if (changeLevel == null) {
				Debug.LogError("level master data does not exist.");
				return false;
			}
			if (this.level < changeLevel.level) {
				Debug.LogFormat("Levelup!! exp:{0}, level {1} -> {2}", exp, level, changeLevel.level);
				this.level = changeLevel.level;
				this.max_deck_cost = changeLevel.max_deck_cost;
				
				// The AP caches depend on the level, so they must be cleared before GetMaxAP is
				// read.
				ResetApCache();
				
				// A level-up tops AP up to the new maximum but never lowers AP that is already
				// over it.
				if (ap < GetMaxAP()) {
					ap = GetMaxAP(); //レベルアップで現在のMaxAPに到達した場合、APは回復する
				}
				
				Singleton<LocalNotificationManager>.Instance.CancelRecoverAp();

				if (level >= maxLevel) {
					// At the maximum level, exp is capped at that level's threshold.
					this.exp = Data.Level.GetByKey(maxLevel).exp; //最大レベル以上の経験値だった場合、経験値を最大値キャップに収める
				}

				// レベルに応じたデッキ数までデッキスロットを解放する
				UserData.Deck.ExpandToDeckNum(changeLevel.max_deck_num);
				return true;
			}
			// This returns false when no level-up happened.
			return false;
		}

		/// <summary>
		/// フレンド申請できるか
		/// </summary>
		/// <returns>申請できる:true,申請できない:false</returns>
		public bool CanRequestFriend() {
			Level userLevelModel = Data.Level.GetByKey(level);
			return userLevelModel != null ? follow_num < userLevelModel.max_follow_friend : false;
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public object Clone() {
			// This is a shallow copy, so tutorial, option and the gasha choice are shared with the
			// original.
			return base.MemberwiseClone();
		}

		/// <summary>
		/// APが足りているか否か を返します
		/// </summary>
		/// <returns><c>true</c>, if enough ap was hased, <c>false</c> otherwise.</returns>
		/// <param name="needAp">Need ap.</param>
		public bool HasEnoughAp(int needAp) {
			return ap >= needAp;
		}

		/// <summary>
		/// コインを追加可能か判定
		/// </summary>
		/// <returns><c>true</c> 追加可能、 false: 追加不可能.</returns>
		/// <param name="addCoin">追加コイン数</param>
		public bool CanAddCoin(int addCoin) {
			// Nothing here guards against int overflow; a very large addCoin can wrap to a
			// negative sum and pass the check.
			return this.coin + addCoin <= CoinMax;
		}

		/// <summary>
		/// クリスタルを追加する
		/// 購入済み、無料に関係せず 個数だけ 増やす 
		/// </summary>
		/// <param name="addCash">Add cash.</param>
		public void AddCash(int addCash) {
			// Crystals are clamped at the cap instead of refused, so any excess over the cap is
			// lost.
			cash = Mathf.Min(cash +addCash, CashMax); //上限値で抑える
		}

		/// <summary>
		/// クリスタルを追加可能か判定
		/// </summary>
		/// <returns><c>true</c> ok, <c>false</c> ng.</returns>
		/// <param name="addCash">Add cash.</param>
		public bool CanAddCash(int addCash) {
			return cash + addCash <= CashMax;
		}

		/// <summary>
		/// クリスタルが足りているか判定
		/// </summary>
		/// <returns><c>true</c> 足りてる、 <c>false</c> 足りてない</returns>
		/// <param name="needCash">必要コイン数</param>
		public bool HasEnoughCash(int needCash) {
			return cash >= needCash;
		}

		/// <summary>
		/// クリスタルを消費する
		/// 購入済み、無料に関係せず 個数だけ 減らす 
		/// </summary>
		/// <param name="subCash">Sub cash.</param>
		public void SubCash(int subCash) {
			if (!HasEnoughCash(subCash)) {
				Debug.LogErrorFormat("cash shortage, now = {0}, sub = {1}", cash, subCash);
				return ;
			}
			cash -= subCash;
		}

		/// <summary>
		/// ソウルポイントを追加
		/// </summary>
		/// <param name="addFriendPt">Add friend point.</param>
		public void AddFriendPoint(int addFriendPt) {
			friend_point = Mathf.Min(friend_point + addFriendPt, FriendPtMax);
		}
		
		/// <summary>
		/// ソウルポイントを追加可能か判定
		/// </summary>
		/// <returns><c>true</c>, if add friend point was caned, <c>false</c> otherwise.</returns>
		/// <param name="addFriendPt">Add friend point.</param>
		public bool CanAddFriendPoint(int addFriendPt) {
			return friend_point + addFriendPt <= FriendPtMax;
		}

		/// <summary>
		/// ソウルポイントが足りているか判定
		/// </summary>
		/// <returns><c>true</c>, if enough friend point was hased, <c>false</c> otherwise.</returns>
		/// <param name="needFriendPt">Need friend point.</param>
		public bool HasFriendPoint(int needFriendPt) {
			return friend_point >= needFriendPt;
		}

		/// <summary>
		/// ソウルポイントを消費する
		/// </summary>
		/// <param name="subFriendPt">Sub friend point.</param>
		public void SubFriendPoint(int subFriendPt) {
			if (!HasFriendPoint(subFriendPt)) {
				Debug.LogErrorFormat("friend point shortage {0} = {1} - {2}", friend_point - subFriendPt, friend_point, subFriendPt);
				return ;
			}
			friend_point -= subFriendPt;
		}

		/// <summary>
		/// メダルを追加
		/// </summary>
		/// <param name="addMedal">Add medal.</param>
		public void AddMedal(int addMedal) {
			medal = Mathf.Min(medal + addMedal, MedalMax);
		}
		
		/// <summary>
		/// メダルを追加可能か判定
		/// </summary>
		/// <returns><c>true</c>, if add medal was caned, <c>false</c> otherwise.</returns>
		/// <param name="addMedal">Add medal.</param>
		public bool CanAddMedal(int addMedal) {
			return medal + addMedal <= MedalMax;
		}

		/// <summary>
		/// メダルが足りているか判定
		/// </summary>
		/// <returns><c>true</c>, if enough medal was hased, <c>false</c> otherwise.</returns>
		/// <param name="needMedal">Need medal.</param>
		public bool HasMedal(int needMedal) {
			return medal >= needMedal;
		}

		/// <summary>
		/// メダルを消費する
		/// </summary>
		/// <param name="subMedal">Sub medal.</param>
		public void SubMedal(int subMedal) {
			if (!HasMedal(subMedal)) {
				Debug.LogErrorFormat("medal shortage {0} = {1} - {2}", medal - subMedal, medal, subMedal);
				return ;
			}
			medal -= subMedal;
		}

		/// <summary>
		/// 無料コインを追加
		/// </summary>
		/// <param name="addCoin">Add coin.</param>
		public void AddFreeCoin(int addCoin) {
			// Coin adds are refused entirely when they would pass the cap, unlike cash, friend
			// points and medals, which are clamped.
			if (!CanAddCoin(addCoin)) {
				return;
			}
			coin += addCoin;
			free_coin += addCoin;
		}

		/// <summary>
		/// 購入型コインを追加
		/// </summary>
		/// <param name="addCoin">Add coin.</param>
		public void AddPayCoin(int addCoin) {
			if (!CanAddCoin(addCoin)) {
				return;
			}
			coin += addCoin;
			pay_coin += addCoin;
		}

		/// <summary>
		/// コインが足りているか判定
		/// </summary>
		/// <returns><c>true</c>, if enough coin was hased, <c>false</c> otherwise.</returns>
		/// <param name="needCoin">Need coin.</param>
		public bool HasCoin(int needCoin) {
			return this.coin >= needCoin;
		}

		/// <summary>
		/// コインを消費する(無料コインを優先的に消費する)
		/// </summary>
		/// <param name="subCoin">Sub coin.</param>
		public void SubCoin(int subCoin) {
			if (!HasCoin(subCoin)) {
				Debug.LogErrorFormat("coin shortage {0} = {1} - {2}", coin - subCoin, coin, subCoin);
				return ;
			}
			coin -= subCoin;
			// Free coin is spent first; the negative remainder is taken from pay_coin. For
			// example, with free 3 and pay 10, spending 5 leaves free 0 and pay 8.
			free_coin -= subCoin;
			if (free_coin < 0) {
				pay_coin += free_coin; //足りない分はpayから引く
				free_coin = 0;
			}
		}

		public void UpdateCoins(int newCoin, int freeCoin, int payCoin) {
			coin = newCoin;
			free_coin = freeCoin;
			pay_coin = payCoin;
			// The server-side counts replace all three fields, and the total is also sent as a
			// Growthbeat tag.
			Singleton<GrowthbeatManager>.Instance.SetTag("Coin", coin.ToString()); //Growthbeatにコイン数を保存
		}

		public int GetCoin(bool isPayCoinOnly = false) {
			return isPayCoinOnly ? pay_coin : coin;
		}

		/// <summary>
		/// APと最終AP更新日時を更新する
		/// </summary>
		public void UpdateAP(int afterAp, DateTime lastApDate, bool push = false, bool notify = false) {
			ap = afterAp;
			this.last_ap_date = lastApDate;

			int neetRecoverAp = GetMaxAP() - ap;
			// Any pending recovery notification is always cancelled; it is re-registered only when
			// push is set and AP is below the maximum.
			Singleton<LocalNotificationManager>.Instance.CancelRecoverAp();
			if (push && neetRecoverAp > 0) {
				// This is the seconds needed to fill AP, counting whole recovery intervals from
				// now, not from last_ap_date.
				int seconds = neetRecoverAp * Data.Constant.GetIntValue("user_recovery_sec_ap", 0);
				Singleton<LocalNotificationManager>.Instance.RegistRecoverAp(seconds);
			}

			if (notify) {
				UserData.NotifyChangeOwnUser();
			}
		}

		/// <summary>
		/// VIPゲージによる増減が発生した際は、これを必ず呼び出してキャッシュをリセットすること
		/// </summary>
		public void ResetApCache() {
			// A value of 0 means "not cached", so a real maximum of 0 is looked up again every
			// time.
			vipApMaxExpired = DateTime.MinValue;
			maxApBase = 0;
			maxAp = 0;
			limitAp = 0;
		}

		/// <summary>
		/// 最大AP取得 基本値
		/// </summary>
		/// <returns>最大AP 基本値</returns>
		public int GetMaxAPBase() {
			if (maxApBase == 0) {
				maxApBase = GetLevelModel().max_action_point;
			}
			return maxApBase;
		}

		/// <summary>
		/// 最大AP取得 VIP補正を含んだ値
		/// </summary>
		/// <returns>The max AP.</returns>
		public int GetMaxAP() {
			if (maxAp == 0) {
				// Only unexpired VIP items count, and their values are added together as a
				// percentage bonus.
				var vipAttrs = UserData.Item.GetVipUserItemsByAttr(Item.AttrVip.ApMax).Where(x => !x.IsExpired());
				int vipApPercent = vipAttrs.Sum(x => (int)x.Item.value);
				if (vipAttrs.Count() > 0) {
					// The earliest expiry is remembered so that TryRecoverApAuto can drop the
					// cache once it expires.
					vipApMaxExpired = vipAttrs.Min(x => x.expiry_date);
				}
				// The result is floored; for example, a base of 105 with +10% gives 115.
				maxAp = Mathf.FloorToInt(GetMaxAPBase() * (100 + vipApPercent) / 100f);
			}
			return maxAp;
		}

		/// <summary>
		/// APの限界突破の値 最大APの${user_ap_limit_n}倍の値
		/// </summary>
		/// <returns>The limit AP.</returns>
		public int GetLimitAp() {
			if (limitAp == 0) {
				limitAp = GetMaxAP() * Data.Constant.GetIntValue("user_ap_limit_n", 1);
			}
			return limitAp;
		}

		/// <summary>
		/// APを1回復するのに必要な時間（秒）を計算
		/// </summary>
		/// <returns>The recover ap sec.</returns>
		public int GetRecoverApSec() {
			if (IsMaxAp()) { // 最大時は回復しないので考慮しない
				return 0;
			}
			
			//最終AP更新日時から数えて、次回回復用カウントダウン時間を求める
			TimeSpan diffTimeSpan = AppTime.Now.Subtract(this.last_ap_date);
			// This is the seconds left until the next +1; for example, with a 300s interval and
			// 700s elapsed it gives 300-100 = 200.
			return RecoverSec - (int)(diffTimeSpan.TotalSeconds % RecoverSec);
		}
		
		/// <summary>
		/// APを自動回復できるかを判定する
		/// </summary>
		/// <returns><c>true</c>, if recover ap auto was tryed, <c>false</c> otherwise.</returns>
		public bool TryRecoverApAuto() {
			// When a VIP bonus expires, the cached maximum changes, so this reports true so that
			// callers refresh.
			if (vipApMaxExpired != DateTime.MinValue && AppTime.IsExpired(vipApMaxExpired)) {
				ResetApCache();
				return true; // 回復はできないが最大APが変わるのでtrue
			}
			if (IsMaxAp()) {
				return false; //最大値以上は回復しない
			}

			//最終AP更新日時から数えて、最大値を超えない長さしか回復させない
			int diffSec = (int)AppTime.Now.Subtract(this.last_ap_date).TotalSeconds;
			int recoverAp = diffSec / RecoverSec;

			if (recoverAp <= 0) {
				return false;
			}

			// last_ap_date advances by whole intervals only, so partial progress carries over. AP
			// is capped at the maximum, and any excess recovery time is dropped.
			UpdateAP(System.Math.Min(ap + recoverAp, GetMaxAP()), last_ap_date.AddSeconds(recoverAp * RecoverSec));

			return true;
		}

		/// <summary>
		/// 通常の最大APを満たしているかどうか
		/// </summary>
		/// <returns><c>true</c>, if max ap base was ised, <c>false</c> otherwise.</returns>
		public bool IsMaxApBase() {
			return GetMaxAPBase() <= ap;
		}

		/// <summary>
		/// 最大APを満たしているかどうか
		/// </summary>
		/// <returns><c>true</c>, if max ap was ised, <c>false</c> otherwise.</returns>
		public bool IsMaxAp() {
			return GetMaxAP() <= ap;
		}

		/// <summary>
		/// 限界突破している状態にいるかどうか
		/// </summary>
		/// <returns><c>true</c>, if max ap was isovered, <c>false</c> otherwise.</returns>
		public bool IsOverMaxAp() {
			return GetMaxAP() < ap;
		}

		/// <summary>
		/// 限界突破状態かどうか
		/// </summary>
		/// <returns><c>true</c>, if limit ap was ised, <c>false</c> otherwise.</returns>
		public bool IsLimitAp() {
			return GetLimitAp() <= ap;
		}

		/// <summary>
		/// 回復用カウントダウンにApを回復させて最大値に到達させるのに必要な秒数を計算
		/// </summary>
		/// <returns>The max recovet ap sec.</returns>
		public int GetMaxRecoverApSec() {
			if (IsMaxAp()) {
				return 0;
			}
			
			// One unit is already counting down, so its remaining time is added separately below.
			int remainingRecoverCount = GetMaxAP() - ap  - 1;
			int secondsleft = remainingRecoverCount * Data.Constant.GetIntValue("user_recovery_sec_ap", 0);
			secondsleft += GetRecoverApSec(); //回復用カウントダウンの残り秒数を加算
			
			return secondsleft;
		}

		/// <summary>
		/// 連続ガチャ 引き直し選択肢有り
		/// </summary>
		public bool HasChoiceGashaRecoverData() {
			return choiceGashaRecoverData != null && choiceGashaRecoverData.IsChose() == false;
		}

		public void SetChoiceGashaRecoverData(GashaChoice data) {
			choiceGashaRecoverData = data;
		}

		public void ClearChoiceGashaRecoverData() {
			choiceGashaRecoverData = null;
		}

		/// <summary>
		/// ギルドに所属してるか
		/// </summary>
		public bool IsJoinGuild() {
			return guild_id > 0;
		}

		/// <summary>
		/// ギルドの加入状態を設定
		/// </summary>
		/// <param name="guildInfo">新たにギルドに加入した場合は対象のギルド 脱退した場合はnull</param>
		public void SetJoinGuild(GuildInfo guildInfo) {
			guild_id = guildInfo != null ? guildInfo.id : 0;
		}

		/// <summary>
		/// Shopのポップアップ一括表示判定
		/// </summary>
		public bool IsShopIdsForPopup(int id) {
			return shopIdsForPopup != null && shopIdsForPopup.Contains(id);
		}

		/// <summary>
		/// Shopのポップアップ表示対象IDリストを設定する
		/// </summary>
		/// <param name="shopIdList">Shopのポップアップ表示対象のIDリスト</param>
		public void SetShopIdsForPopup(List<int> shopIdList) {
			shopIdsForPopup = shopIdList;
		}

		/// <summary>
		/// Shopのポップアップ一括表示設定リスト
		/// </summary>
		private List<int> shopIdsForPopup = null;
	}
}
