/*
 * Shows the battle-state banners drawn with SpriteStudio animations and reports back once each has
 * finished. Initialize, run as a coroutine, must complete before Play: it loads four effect
 * prefabs from the battle resource manager, instantiates them under spriteStudioRoot and leaves
 * them inactive. Play picks the banner for an EffectState; only the battle-start path first waits
 * for the header and footer slide animations. Each banner activates its object, plays one clip and
 * installs a FunctionPlayEnd handler. That handler later deactivates the object and calls the
 * caller's action through CallbackCoroutine, no earlier than the end of that frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BattleScene.UI {

    using Logic;

    /// <summary>
    /// バトルステートエフェクト
    /// </summary>
    public class BattleEffectBattleState : MonoBehaviour {

        /// <summary>
        /// エフェクトステート定義
        /// </summary>
        public enum EffectState {

            //バトル開始時(♪♪♪バァッーンッ！！♪♪♪)
            BattleStart,
            //ラウンド開始時(1st round)
            RoundStart,
            //ラウンド終了時(CLEAR!)
            RoundEnd,
            //バトルクリア時(LEVEL UP)
            BattleClear,
            //バトルゲームオーバー時(バトル失敗)
            BattleLose,
            //BOSS WARNING!
            BossWarning,
        }

        /// <summary>
        /// バトル開始タイトル演出の時間
        /// </summary>
        public const float BattleStartTitleAnimationTime = 4.1f;

        /// <summary>
        /// 次のラウンド名を表示してからバトルを開始するまでの時間
        /// </summary>
        public const float RoundStartTitleAnimationTime = 1.9f;

        /// <summary>
        /// ラウンド表示位置
        /// </summary>
        private static readonly Vector3 ssRoundAnimationPos = new Vector3 (0, 50, 0);

        /// <summary>
        /// バトルクリア
        /// </summary>
        private enum SSAnimTypeBattleClear {
            //メイン
            Main,
        }

        /// <summary>
        /// バトル失敗
        /// </summary>
        private enum SSAnimTypeBattleFailed {
            //アニメ
            Anime_1,
        }


        /// <summary>
        /// ボスの警告
        /// </summary>
        private enum SSAnimTypeBossWarn {
            //ボス警告
            BossWarn,
        }

        /// <summary>
        /// ラウンド数
        /// </summary>
        private enum SSAnimTypeRoundText {
            // ラウンド開始
            BattleStart,
            // クリア
            Clear,
            // ラウンド数00～09
            Num_0X,
            // ラウンド数10～
            Num_XX,
        }

        /// <summary>
        /// Prefab originals are fetched only while still null and then kept, so a repeated
        /// Initialize reuses them but still instantiates new copies.
        /// </summary>
        GameObject prefabSSAnimBattleClear = null;      //バトルクリアプレハブオリジナル
        GameObject prefabSSAnimBattleFailed = null;     //バトル失敗プレハブオリジナル
        /// <summary>
        /// One round-text prefab serves three banners: battle start, round number and round clear.
        /// </summary>
        GameObject prefabSSAnimRoundText = null;        //ラウンドテキストプレハブオリジナル
        GameObject prefabSSAnimBossWarn = null;         //ボスの警告プレハブオリジナル

        [SerializeField]
        GameObject spriteStudioRoot;

        /// <summary>
        /// Live instances, null until Initialize has run; the Play paths reach them directly.
        /// </summary>
        Script_SpriteStudio_Root partsRootBattleClear = null;       //バトルクリアオブジェクト
        Script_SpriteStudio_Root partsRootBattleFailed = null;      //バトル失敗オブジェクト
        Script_SpriteStudio_Root partsRootRoundText = null;         //ラウンドテキストオブジェクト
        Script_SpriteStudio_Root partsRootBossWarn = null;          //ボスの警告オブジェクト

        /// <summary>
        /// SSアニメーション再生回数
        /// </summary>
        const int SSAnimPlayNum = (1);

        /// <summary>
        /// 置き換えTextureのインデックス(数：10～)
        /// </summary>
        const int SwapTextureIndexRoundTextNum2 = (4);

        /// <summary>
        /// 置き換えTextureのインデックス(数：00～09)
        /// </summary>
        const int SwapTextureIndexRoundTextNum1 = (3);

        //バトル失敗再生開始遅延時間
        const float AnimBattleFailedDelayTime = (1.0f);

        //バトルクリア再生開始遅延時間
        const float AnimBattleClearDelayTime = (1.0f);

        /// <summary>
        /// Each of the four blocks fetches the prefab if not cached, asserts it, instantiates and
        /// wraps it under spriteStudioRoot, then deactivates it; only the round text is placed at
        /// ssRoundAnimationPos, (0, 50, 0).
        /// </summary>
        public IEnumerator Initialize() {
            //バトルクリアプレハブデータ設定
            if (prefabSSAnimBattleClear == null) {
                prefabSSAnimBattleClear = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("E_BattleClear");
            }
            BattleAssert.UnexpectedCheck(prefabSSAnimBattleClear);
            partsRootBattleClear = BattleUIUtilitity.CreateSSAnimationBattle(
                Instantiate(prefabSSAnimBattleClear),
                spriteStudioRoot);
            // Kept inactive until one of the Play paths activates it.
            partsRootBattleClear.gameObject.SetActive(false);


            //バトル失敗プレハブデータ設定
            if (prefabSSAnimBattleFailed == null) {
                prefabSSAnimBattleFailed = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("battleFiled");
            }
            BattleAssert.UnexpectedCheck(prefabSSAnimBattleFailed);
            partsRootBattleFailed = BattleUIUtilitity.CreateSSAnimationBattle(
                Instantiate(prefabSSAnimBattleFailed),
                spriteStudioRoot);
            partsRootBattleFailed.gameObject.SetActive(false);

            //ラウンド数プレハブデータ設定
            if (prefabSSAnimRoundText == null) {
                prefabSSAnimRoundText = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("E_round_txt");
            }
            BattleAssert.UnexpectedCheck(prefabSSAnimRoundText);
            partsRootRoundText = BattleUIUtilitity.CreateSSAnimationBattle(
                Instantiate(prefabSSAnimRoundText),
                spriteStudioRoot,
                ssRoundAnimationPos);
            partsRootRoundText.gameObject.SetActive(false);

            //「ボスの警告プレハブデータ」設定
            if (prefabSSAnimBossWarn == null) {
                prefabSSAnimBossWarn = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("E_boss");
            }
            BattleAssert.UnexpectedCheck(prefabSSAnimBossWarn);
            partsRootBossWarn = BattleUIUtilitity.CreateSSAnimationBattle(
                Instantiate(prefabSSAnimBossWarn),
                spriteStudioRoot);
            partsRootBossWarn.gameObject.SetActive(false);
            // A caller yielding on Initialize resumes only after the end of the frame in which the
            // four objects were created.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// バトルステートの演出を再生
        /// </summary>
        public void Play(EffectState state, System.Action<EffectState> action) {
            // StartCoroutine runs PlayStateSSAnimation up to its first yield immediately, so every
            // state except BattleStart has its clip playing before Play returns.
            StartCoroutine(PlayStateSSAnimation(state, action));
        }

        /// <summary>
        /// バトルステートでコールバック処理
        /// </summary>
        IEnumerator CallbackCoroutine(EffectState state, System.Action<EffectState> action, float offset = 0.0f) {
            // Example: offset 1.0 waits for the end of the current frame, then one second of
            // scaled time, since WaitForSeconds follows Time.timeScale; the default 0 skips that
            // second wait.
            yield return new WaitForEndOfFrame();
            if (offset > Mathf.Epsilon) {
                yield return new WaitForSeconds(offset);
            }
            // Callers must pass a non-null action; it is invoked directly.
            action.Invoke(state);
        }

        /// <summary>
        /// ステートに応じたSSAnimation再生処理を行う
        /// </summary>
        IEnumerator PlayStateSSAnimation(EffectState state, System.Action<EffectState> action) {
            switch (state) {
                case EffectState.BattleStart:
                    yield return StartCoroutine(PlayBattleStart(state, action));
                    break;
                case EffectState.RoundStart:
                    // The round number is read from BattleUserState when the banner starts, not
                    // passed in by the caller.
                    PlaySSAnimationRoundNum(state, action, Singleton<BattleUserState>.Instance.CurrentRoundNum);
                    break;
                case EffectState.RoundEnd:
                    PlaySSAnimationRoundClear(state, action);
                    break;
                case EffectState.BattleClear:
                    PlaySSAnimationBattleClear(state, action);
                    break;
                case EffectState.BattleLose:
                    PlaySSAnimationBattleFailed(state, action);
                    break;
                case EffectState.BossWarning:
                    PlaySSAnimationBossWarning(state, action);
                    break;
            }
            yield break;
        }

        /// <summary>
        /// バトル開始
        /// </summary>
        IEnumerator PlayBattleStart(EffectState state, System.Action<EffectState> action) {
            //  操作ボタンがスライドインして現れる（バトル中は常時表示、ステージ選択時に戻るボタン）
            //  ゲームスピード・ポーズボタンがスライドインして現れる（バトル中のみ表示）
            yield return StartCoroutine(Singleton<BattleUIManager>.Instance.HeaderModule.PlaySlideAnimation());
            // Each yield waits for the previous slide to complete, so header, footer and
            // header-support slides run one after another before the sound and banner start.
            yield return StartCoroutine(Singleton<BattleUIManager>.Instance.FooterModule.PlaySlideAnimation());
            yield return StartCoroutine(Singleton<BattleUIManager>.Instance.HeaderModule.PlaySlideSupportAnimation());

            // バトル開始SE再生
            Singleton<BattleResourceManager>.Instance.PlaySE(
                BattleResourceManager.SystemAndBattleCommonSEId.BattleStart);
            // The BattleStart callback therefore arrives only after all three slides and the
            // banner clip have finished.
            PlaySSAnimationBattleStart(state, action);
        }

        // バトル開始アニメーション
        void PlaySSAnimationBattleStart(EffectState state, System.Action<EffectState> action) {
            partsRootRoundText.gameObject.SetActive(true);
            // Before each clip HideSetForce is called with false; the clear and fail banners call
            // it again with true in their callbacks before deactivating.
            partsRootRoundText.HideSetForce(-1, false, true);
            // Plays clip BattleStart of the round-text animation SSAnimPlayNum = 1 time; the
            // remaining arguments are identical in every AnimationPlay call here.
            partsRootRoundText.AnimationPlay(
                (int)SSAnimTypeRoundText.BattleStart,
                SSAnimPlayNum,
                -1,
                0.0f,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);

            // BattleStart, RoundStart and RoundEnd share this object and each assigns
            // FunctionPlayEnd anew, so the handler in force is the one set by the latest of them.
            partsRootRoundText.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, action));
            
                // Deactivation happens inside the handler, before the callback coroutine reaches
                // the end of the frame, so the banner is already hidden when action runs.
                partsRootRoundText.gameObject.SetActive(false);
                return BattleUIUtilitity.PlayEndSSAnimationBattle(root, obj);
            });
        }

        //ラウンド数アニメーション
        void PlaySSAnimationRoundNum(EffectState state, System.Action<EffectState> action, int no) {
            partsRootRoundText.gameObject.SetActive(true);
            // Example: no = 12 gives ones digit 2 and tens digit 1; no = 7 gives 7 and 0.
            int num0x = (no % 10);     //１の位
            int numxx = (no / 10);        //10の位
            // With a tens digit, the ones texture goes to texture index 4 and the tens texture to
            // index 3; with one digit, index 3 receives the ones texture instead.
            if (numxx > 0) {
                //10
                Texture2D tex0x = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetRoundNum(num0x);
                partsRootRoundText.TextureChangeTableMaterial(SwapTextureIndexRoundTextNum2, tex0x);
                Texture2D texxx = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetRoundNum(numxx);
                partsRootRoundText.TextureChangeTableMaterial(SwapTextureIndexRoundTextNum1, texxx);
            } else {
                //1
                Texture2D tex0x = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetRoundNum(num0x);
                partsRootRoundText.TextureChangeTableMaterial(SwapTextureIndexRoundTextNum1, tex0x);
            }

            partsRootRoundText.HideSetForce(-1, false, true);
            // Clip Num_XX is chosen exactly when a tens digit was written, Num_0X otherwise,
            // matching the texture indexes filled above.
            if (numxx > 0) {
                //10
                partsRootRoundText.AnimationPlay(
                    (int)SSAnimTypeRoundText.Num_XX,
                    SSAnimPlayNum,
                    -1,
                    0.0f,
                    Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                    string.Empty,
                    int.MinValue,
                    string.Empty,
                    int.MaxValue);
            } else {
                //1
                partsRootRoundText.AnimationPlay(
                    (int)SSAnimTypeRoundText.Num_0X,
                    SSAnimPlayNum,
                    -1,
                    0.0f,
                    Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                    string.Empty,
                    int.MinValue,
                    string.Empty,
                    int.MaxValue);
            }

            // Same handler as the start banner: hide at once, call back at the end of the frame.
            partsRootRoundText.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, action));

                partsRootRoundText.gameObject.SetActive(false);
                return BattleUIUtilitity.PlayEndSSAnimationBattle(root, obj);
            });
        }

        // ラウンドクリア
        void PlaySSAnimationRoundClear(EffectState state, System.Action<EffectState> action) {
            partsRootRoundText.gameObject.SetActive(true);
            partsRootRoundText.HideSetForce(-1, false, true);
            partsRootRoundText.AnimationPlay(
                (int)SSAnimTypeRoundText.Clear,
                SSAnimPlayNum,
                -1,
                0.0f,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);

            // Unlike the start, round-number and boss banners, this handler leaves the object
            // active until the callback, which calls HideSetForce with true, runs action and only
            // then deactivates it.
            partsRootRoundText.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, (effect => {
                    partsRootRoundText.HideSetForce(-1, true, true);
                    // action runs while the banner is still active; deactivation comes only after
                    // it returns.
                    action.Invoke(effect);

                    partsRootRoundText.gameObject.SetActive(false);
                })));
                // The handler's result comes from StopSSAnimationBattle(root) here instead of
                // PlayEndSSAnimationBattle(root, obj).
                return BattleUIUtilitity.StopSSAnimationBattle(root);
            });

        }

        // バトルクリア
        void PlaySSAnimationBattleClear(EffectState state, System.Action<EffectState> action) {
            partsRootBattleClear.gameObject.SetActive(true);
            partsRootBattleClear.HideSetForce(-1, false, true);
            partsRootBattleClear.AnimationPlay(
                (int)SSAnimTypeBattleClear.Main,
                SSAnimPlayNum,
                -1,
                0.0f,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);

            // Same pattern as round clear, but AnimBattleClearDelayTime adds one second of scaled
            // time after the end-of-frame wait before action runs.
            partsRootBattleClear.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, (effect => {
                    partsRootBattleClear.HideSetForce(-1, true, true);
                    action.Invoke(effect);

                    partsRootBattleClear.gameObject.SetActive(false);
                }), AnimBattleClearDelayTime));
                return BattleUIUtilitity.StopSSAnimationBattle(root);
            });
        }

        // バトル失敗
        void PlaySSAnimationBattleFailed(EffectState state, System.Action<EffectState> action) {
            partsRootBattleFailed.gameObject.SetActive(true);
            partsRootBattleFailed.HideSetForce(-1, false, true);
            partsRootBattleFailed.AnimationPlay(
                (int)SSAnimTypeBattleFailed.Anime_1,
                SSAnimPlayNum,
                -1,
                0.0f,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);

            // Same pattern as the clear banner, with AnimBattleFailedDelayTime as its one-second
            // delay.
            partsRootBattleFailed.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, (effect => {
                    partsRootBattleFailed.HideSetForce(-1, true, true);
                    action.Invoke(effect);

                    partsRootBattleFailed.gameObject.SetActive(false);
                }), AnimBattleFailedDelayTime));
                return BattleUIUtilitity.StopSSAnimationBattle(root);
            });
        }

        /// <summary>
        /// ボスの警告
        /// </summary>
        void PlaySSAnimationBossWarning(EffectState state, System.Action<EffectState> action) {
            partsRootBossWarn.gameObject.SetActive(true);
            partsRootBossWarn.HideSetForce(-1, false, true);
            partsRootBossWarn.AnimationPlay(
                (int)SSAnimTypeBossWarn.BossWarn,
                SSAnimPlayNum,
                -1,
                0.0f,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);

            // Like the start banners, the boss warning is deactivated in the handler and action
            // follows at the end of the frame.
            partsRootBossWarn.FunctionPlayEnd = ((root, obj) => {
                // エフェクト処理終了時にコールバックを呼び出す
                StartCoroutine(CallbackCoroutine(state, action));

                partsRootBossWarn.gameObject.SetActive(false);
                return BattleUIUtilitity.PlayEndSSAnimationBattle(root, obj);
            });
        }

        void OnDestroy() {
            prefabSSAnimBattleClear = null;
            prefabSSAnimBattleFailed = null;
            prefabSSAnimRoundText = null;
            prefabSSAnimBossWarn = null;

            spriteStudioRoot = null;

            partsRootBattleClear = null;
            partsRootBattleFailed = null;
            partsRootRoundText = null;
            partsRootBossWarn = null;
        }
    }
}
