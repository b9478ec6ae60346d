/*
 * Gathers the battle screen's header, footer, effect and popup UI under one singleton, and decides
 * whether a given button or menu may act right now. IsUIDisabled starts from the game-time stop
 * flag and passes that verdict through the header, footer and effect module, then through each
 * registered callback, and any of them may keep or change it. SetVisible shows or hides the
 * header, footer and effect buttons together. OnDestroy clears the callbacks and destroys the
 * modules it holds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using App.Model;
using UI.Module.Battle;
using BattleScene.Logic;

namespace BattleScene.UI
{
    /// <summary>
    /// バトル画面でのUIマネージャ.
    /// バトル画面の勝敗条件の表示処理や、バトル中での状態を保持します.
    /// </summary>
    public class BattleUIManager : Singleton<BattleUIManager>
    {
        //UI
        public GameObject BattlePackageObj { get; set; }
        public BattleHeaderModule HeaderModule { get; set; }
        public BattleFooterModule FooterModule { get; set; }
        public BattleEffectBattleState EffectBattleState { get; set; }
        public BattleEffect BattleEffect { get; set; }
        public BattlePopups BattlePopups { get; set; }
        public SpecialSkillDetail SpecialSkillDetail { get; set; }
        public SkillDetail SecondarySkillDetail { get; set; }
        public BattleComboButton BattleComboButton { get; set; }
        /// <summary>
        /// Set only in Awake, from the main camera's BattleCamera component; it stays null when
        /// there is no main camera or the camera lacks that component.
        /// </summary>
        public BattleCamera BattleCamera { get; private set; }

        /// <summary>
        /// UIの処理実行可否フラグのリスト（種別・判定処理）
        /// </summary>
        public List<Func<UISystemType, bool, bool>> IsOnUIDisalbed = new List<Func<UISystemType, bool, bool>>();

        /// <summary>
        /// UIの判定種別
        /// </summary>
        public enum UISystemType
        {
            /// <summary>
            /// ポーズメニュー
            /// </summary>
            PAUSE,
            /// <summary>
            /// 高速化ボタン
            /// </summary>
            SPEED_CHANGE,
            /// <summary>
            /// サポート召喚ボタン
            /// </summary>
            SUMMON_SUPPORT,
            /// <summary>
            /// ゴルディオンボタン
            /// </summary>
            SUMMON,
            /// <summary>
            /// ブーストボタン
            /// </summary>
            BOOST,
            /// <summary>
            /// 一発技ボタン
            /// </summary>
            SPECIAL_SKILL,
            /// <summary>
            /// サブ技ボタン
            /// </summary>
            SECONDARY_SKILL
        }

        /// <summary>
        /// Assigns through Singleton Instance rather than this object directly. With no main
        /// camera, or no BattleCamera on it, nothing is set.
        /// </summary>
        void Awake()
        {
            var camera = BattleCamera.MainCamera;
            if (camera == null)
            {
                return;
            }
            var battleCamera = camera.GetComponent<BattleCamera>();
            if (battleCamera != null)
            {
                Singleton<BattleUIManager>.Instance.BattleCamera = battleCamera;
            }
        }

        /// <summary>
        /// 勝利条件のテキストを返す
        /// </summary>
        /// <param name="round">ラウンド</param>
        /// <returns>勝利条件のテキスト</returns>
        public string GetWinCondtionText(Round round)
        {
            return round.WinConditionText();
        }

        /// <summary>
        /// 敗北条件のテキストのリストを返す
        /// </summary>
        /// <param name="battle">バトル</param>
        /// <returns>敗北条件のテキストのリスト</returns>
        public List<string> GetLoseCondtionTexts(Battle battle)
        {
            return battle.LoseConditionText();
        }

        /// <summary>
        /// リソースを開放
        /// </summary>
        public void Release()
        {
            // BattleEffect must be assigned before Release is called, since it is dereferenced
            // here without a check.
            BattleEffect.Release();
        }

        /// <summary>
        /// ブリッジボタン類表示非表示の切り替え
        /// </summary>
        public void SetVisible(bool bVisible, object requester)
        {
            // All three modules must be assigned. If any is missing, the call does nothing, so
            // header, footer and effect never end up half shown.
            if (HeaderModule == null || FooterModule == null || BattleEffect == null)
            {
                return;
            }

            // Only the header calls receive the requester, so only the header can tell callers
            // apart.
            if (bVisible)
            {
                // 表示
                HeaderModule.ShowImmediate(requester);
                FooterModule.ShowImmediate();
            }
            else
            {
                // 非表示
                HeaderModule.HideImmediate(requester);
                FooterModule.HideImmediate();
            }

            // エフェクトボタンの表示非表示切り替え
            BattleEffect.SetVisible(bVisible);
        }

        /// <summary>
        /// UIの処理可否判定
        /// 種別・判定に記載された処理を満たしているか否かで判定
        /// </summary>
        /// <param name="type">種別</param>
        /// <returns>処理不能：true、処理可能：false</returns>
        public bool IsUIDisabled(UISystemType type)
        {
            //バトルの時間スコープを止めていれば処理不能になる
            bool bDisabled = Singleton<BattleScene.Logic.BattleGameTimeController>.Instance.IsGameStop;

            // 各UIモジュールの処理判定
            if (HeaderModule != null)
            {
                // Each stage receives the verdict so far and returns a new one, so a later stage
                // can override an earlier one. For example, with the game stopped the header gets
                // true and may return false, and the footer then decides from that false.
                bDisabled = HeaderModule.IsUIDisabled(type, bDisabled);
            }

            if (FooterModule != null)
            {
                bDisabled = FooterModule.IsUIDisabled(type, bDisabled);
            }

            if (BattleEffect != null)
            {
                bDisabled = BattleEffect.IsUIDisabled(type, bDisabled);
            }

            //コールバックが設定されていれば使う
            if (IsOnUIDisalbed != null)
            {
                // Callbacks run in the order they were added, and the last one has the final say.
                // After OnDestroy the list is null, and this check then skips it.
                IsOnUIDisalbed.ForEach(action => bDisabled = action(type, bDisabled));
            }

            return bDisabled;
        }

        void OnDestroy()
        {
            // The list is cleared before its reference is dropped, so any other holder of the same
            // list also sees it empty.
            IsOnUIDisalbed.Clear();
            IsOnUIDisalbed = null;
            BattleCamera = null;
            BattlePackageObj = null;
            if (HeaderModule != null)
            {
                // Each module is destroyed only when assigned, and each reference is nulled so
                // that later null checks in SetVisible and IsUIDisabled treat it as absent.
                Destroy(HeaderModule);
                HeaderModule = null;
            }
            if (FooterModule != null)
            {
                Destroy(FooterModule);
                FooterModule = null;
            }
            if (EffectBattleState != null)
            {
                Destroy(EffectBattleState);
                EffectBattleState = null;
            }
            if (BattleEffect != null)
            {
                Destroy(BattleEffect);
                BattleEffect = null;
            }
            if (BattlePopups != null)
            {
                Destroy(BattlePopups);
                BattlePopups = null;
            }
        }
    }
}
