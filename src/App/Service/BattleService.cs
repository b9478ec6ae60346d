/*
 * Wraps the battle endpoints of the game server: each method packs its arguments into a string
 * dictionary, runs an HttpClient coroutine and stores the parsed result in a property that callers
 * read after yielding. Start, round-next and continue come in pairs: the typed overload asks
 * BattleSaveDataController for a key token, which also persists the parameters for a later retry,
 * appends it as tkey and delegates to the dictionary overload. The dictionary overloads can
 * therefore resend a saved parameter set unchanged. Validate and end-transaction take an existing
 * key token to confirm or close such a pending request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace App.Service
{
    public class BattleService : ServiceBase
    {
        /// <summary>
        /// Its ordinal indexes battleLoseReasons, so members and strings must stay in the same
        /// order.
        /// </summary>
        public enum BattleLoseReason
        {
            Lose,   // ゲームオーバー。
            TimeUp, // タイムアップ。
            GiveUp,	// リトライ
        }
        /// <summary>
        /// Maps BattleLoseReason by position: GiveUp is 2 and sends "giveup"; a new enum member
        /// without a matching entry would throw IndexOutOfRangeException in RequestLose.
        /// </summary>
        private static string[] battleLoseReasons = new string[]{"lose", "timeup", "giveup"};

        public ResponseBattleList ResponseList { get; protected set; }
        public ResponseBattleStart ResponseStart { get; protected set; }
        public ResponseBattleRoundNext ResponseRoundNext { get; protected set; }
        public ResponseBattleWin ResponseBattleWin { get; protected set; }
        public ResponseBattleContinue ResponseBattleContinue { get; protected set; }
        public ResponseBattleValidate ResponseBattleValidate { get; protected set; }
        public ResponseEnd ResponseEnd { get; protected set; }
        public CommonResponse ResponseEndTransaction { get; protected set; }
        /// <summary>
        /// Raw response text of the latest start or round-next call; other requests leave it
        /// untouched.
        /// </summary>
        public string LastRawResult { get; protected set; }
        public ResponseBattleStageRewardList StageRewardList { get; protected set; }

        public IEnumerator RequestList(int stageId)
        {
            // Fetches the battles of a stage; ResponseList then holds the cleared battles and
            // missions.
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("stage_id", stageId.ToString());

            HttpClient<ResponseBattleList> client = new HttpClient<ResponseBattleList>( "battle/list" ) ;
            yield return client.Execute( reqParams, true, true ) ;
			
            ResponseList = client.GetResult();
        }

        public IEnumerator RequestStart(long battleID, int deckID)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("battle_id", battleID.ToString());
            reqParams.Add("deck_id", deckID.ToString());

            // The token is created before tkey is added, so the parameters saved for retry exclude
            // it; GetRetryParam adds the stored tkey back when resending.
            var key = BattleScene.Logic.BattleSaveDataController.Instance.CreateKeyToken(battleID,
                BattleScene.Logic.BattleSaveData.RetryRequestInfo.TokenType.BattleStart,
                reqParams);
            reqParams.Add("tkey", key);
            yield return RequestStart(reqParams);
        }

        /// <summary>
        /// Also called directly with parameters restored from the save file to repeat an
        /// interrupted start request.
        /// </summary>
        public IEnumerator RequestStart(Dictionary<string, string> reqParams)
        {
            HttpClient<ResponseBattleStart> client = new HttpClient<ResponseBattleStart>( "battle/start" ) ;
            yield return client.Execute( reqParams, true, true ) ;

            ResponseStart = client.GetResult();
            LastRawResult = client.RawResult;
        }

        //撤退数
        public IEnumerator RequestRoundNext(string battleToken, long battleId, int roundOffset, long[] enemies, long[] drops, float clearTime, int defeatCount, int carryDamage, int carryRemainHp, int supportCount, int maxDamage, int rivalRoundDamage)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            reqParams.Add("round_offset", roundOffset.ToString());
            // Seconds are rounded up, so 12.1 becomes "13".
            reqParams.Add("clear_time", Mathf.CeilToInt( clearTime ).ToString());
            reqParams.Add("withdrawal_count", defeatCount.ToString());
            reqParams.Add("carry_damage", carryDamage.ToString());
            reqParams.Add("carry_remaining_hp", carryRemainHp.ToString());
            reqParams.Add("support_use_count", supportCount.ToString());
            reqParams.Add("max_attack_damage", maxDamage.ToString());
            reqParams.Add("rival_round_damage", rivalRoundDamage.ToString());


            { // 倒した敵/ドロップした敵
                // Keys carry a zero-padded index: the third enemy goes under "ru_ids[002]"; past
                // 999 the index simply grows to four digits.
                int i = 0;
                foreach (var v in enemies)
                {
                    reqParams.Add("ru_ids[" + string.Format("{0:D3}", i) + "]", v.ToString());
                    i++;
                }

                // The counter restarts so drops are numbered from 000 independently of enemies.
                i = 0;
                foreach (var v in drops)
                {
                    reqParams.Add("r_ru_ids[" + string.Format("{0:D3}", i) + "]", v.ToString());
                    i++;
                }
            }

            // The round offset is handed to the key-token call along with the parameters, unlike
            // RequestStart, which uses the default 0.
            string key = BattleScene.Logic.BattleSaveDataController.Instance.CreateKeyToken(battleId,
                BattleScene.Logic.BattleSaveData.RetryRequestInfo.TokenType.BattleRoundNext,
                reqParams, roundOffset);
            reqParams.Add("tkey", key);

            yield return RequestRoundNext(reqParams);
        }

        /// <summary>
        /// Parameters are sent as given, so a set restored from the save file repeats the original
        /// round report.
        /// </summary>
        public IEnumerator RequestRoundNext(Dictionary<string, string> reqParams)
        {
            HttpClient<ResponseBattleRoundNext> client = new HttpClient<ResponseBattleRoundNext>("battle/roundnext");
            yield return client.Execute(reqParams, true, true, null, false);

            ResponseRoundNext = client.GetResult();
            LastRawResult = client.RawResult;
        }


        //撤退数
        public IEnumerator RequestWin(string battleToken, long battleId, long[] enemies, long[] drops, float clearTime, int defeatCount, int carryDamage, int carryRemainHp, int supportCount, int maxDamage, int[] comboIds, int[] comboCounts, int rivalRoundDamage)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            reqParams.Add("clear_time", Mathf.CeilToInt( clearTime ).ToString());
            reqParams.Add("withdrawal_count", defeatCount.ToString());
            reqParams.Add("carry_damage", carryDamage.ToString());
            reqParams.Add("carry_remaining_hp", carryRemainHp.ToString());
            reqParams.Add("support_use_count", supportCount.ToString());
            reqParams.Add("max_attack_damage", maxDamage.ToString());
            reqParams.Add("rival_round_damage", rivalRoundDamage.ToString());

            { // 倒した敵/ドロップした敵
                int i = 0;
                foreach (var v in enemies)
                {
                    reqParams.Add("ru_ids[" + string.Format("{0:D3}", i) + "]", v.ToString());
                    i++;
                }

                i = 0;
                foreach (var v in drops)
                {
                    reqParams.Add("r_ru_ids[" + string.Format("{0:D3}", i) + "]", v.ToString());
                    i++;
                }
            }

            // コンボ
            for (int i = 0; i < comboIds.Length; i++)
            {
                // Combo ids become keys padded to four digits, e.g. id 12 with count 3 sends
                // "combos[0012]"="3"; comboCounts must be at least as long as comboIds and each id
                // must be unique, since Dictionary.Add throws on a repeated key.
                reqParams.Add("combos["+ string.Format("{0:D4}", comboIds[i]) +"]", comboCounts[i].ToString());
            }
			
            // Unlike start and round-next, a win is sent without a key token, so it is not
            // recorded for retry.
            HttpClient<ResponseBattleWin> client = new HttpClient<ResponseBattleWin>( "battle/win" ) ;
            yield return client.Execute( reqParams, true, true, null, false) ;
			
            ResponseBattleWin = client.GetResult();
        }

        /// <summary>
        /// Sends no key token, so a loss is not recorded for retry; the reason goes out as its
        /// server string.
        /// </summary>
        public IEnumerator RequestLose(string battleToken, long battleId, float elapsed_time, int maxDamage, BattleLoseReason reason)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            // elapsed_time is rounded up like clear_time, so 0.2 seconds is sent as 1.
            reqParams.Add("elapsed_time", Mathf.CeilToInt( elapsed_time ).ToString());
            reqParams.Add("max_attack_damage", maxDamage.ToString());
            reqParams.Add("reason", battleLoseReasons[ (int)reason ]);

            HttpClient<ResponseEnd> client = new HttpClient<ResponseEnd>("battle/lose");
            yield return client.Execute(reqParams, true, true, null, false);

            ResponseEnd = client.GetResult();
        }

        public IEnumerator RequestContinue(string battleToken, long battleId, int roundOffset, float elapsed_time)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            reqParams.Add("elapsed_time", Mathf.CeilToInt( elapsed_time ).ToString());

            // Only the key token uses roundOffset; battle/continue itself receives no round_offset
            // field.
            string key = BattleScene.Logic.BattleSaveDataController.Instance.CreateKeyToken(battleId,
                BattleScene.Logic.BattleSaveData.RetryRequestInfo.TokenType.BattleContinue,
                reqParams, roundOffset);

            reqParams.Add("tkey", key);

            yield return RequestContinue(reqParams);
        }

        /// <summary>
        /// The result lands in ResponseBattleContinue; a resend from saved parameters goes through
        /// here too.
        /// </summary>
        public IEnumerator RequestContinue(Dictionary<string, string> reqParams)
        {
            HttpClient<ResponseBattleContinue> client = new HttpClient<ResponseBattleContinue>("battle/continue");
            yield return client.Execute(reqParams, true, true, null, false);

            ResponseBattleContinue = client.GetResult();
        }

        /// <summary>
        /// Used by BattleSaveDataController on resume to check a saved key token with the server
        /// before retrying.
        /// </summary>
        public IEnumerator RequestValidate(string keyToken, string battleToken, long battleId, int roundOffset)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            // A missing key token is sent as an empty string rather than leaving tkey out of the
            // request.
            reqParams.Add("tkey", keyToken ?? string.Empty);
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            reqParams.Add("round_offset", roundOffset.ToString());

            HttpClient<ResponseBattleValidate> client = new HttpClient<ResponseBattleValidate>("battle/validate");
            yield return client.Execute(reqParams, true, true, null, false);

            ResponseBattleValidate = client.GetResult();
        }

        /// <summary>
        /// Asks the server to close the pending retry transaction; BattleSaveDataController clears
        /// its retry key only when ResponseEndTransaction comes back without error.
        /// </summary>
        public IEnumerator RequestEndTransaction(string keyToken, string battleToken, long battleId, int roundOffset)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("tkey", keyToken ?? string.Empty);
            reqParams.Add("battle_token", battleToken);
            reqParams.Add("battle_id", battleId.ToString());
            reqParams.Add("round_offset", roundOffset.ToString());

            var client = new HttpClient<CommonResponse>("battle/endtransaction");
            yield return client.Execute(reqParams, true, true, null, false);

            ResponseEndTransaction = client.GetResult();
        }

        /// <summary>
        /// Fetches the reward list for a stage and stores it in StageRewardList.
        /// </summary>
        public IEnumerator ResponseBattleRewardList(int stageId)
        {
            Dictionary<string, string> reqParams = new Dictionary<string, string>();
            reqParams.Add("stage_id", stageId.ToString().ToLower());

            HttpClient<ResponseBattleStageRewardList> client = new HttpClient<ResponseBattleStageRewardList>("battle/rewardlist");
            yield return client.Execute(reqParams, true, true, null);

            StageRewardList = client.GetResult();
        }
    }
}
