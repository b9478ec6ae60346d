/*
 * Owns the battle's audio and object resources. It batch-loads round assets through a
 * BattleBatchAssetLoader component, plays sound effects and BGM from the loaded asset set, and
 * hands out GameObjects through an instance cache that a coroutine prunes every three seconds.
 * Sound, character and plane lookups go through GetLoadedAssets, which pulls the asset set from
 * the global ResourceManager on first use, so they can run before LoadRound. Sound effects are
 * routed to a preloaded bundle by id prefix or by an enum-to-cue table, and an optional whitelist
 * can silence every cue not added to it. The nested ShaderManager snapshots a renderer tree's
 * materials so shader swaps and colour edits can be undone, using the three ink shaders that Awake
 * finds by name.
 */
using App;
using App.Core;
using App.Model;
using BattleScene.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
	/// <summary>
	/// 戦闘における、リソース（アセットバンドルをロードしたものや、キャッシュした AI、
	/// 例えば SE 等）を管理する。
	/// </summary>
	public class BattleResourceManager : Singleton<BattleResourceManager>
	{
        /// <summary>
        /// Two-character prefixes compared against the start of an SE id in PlaySE(string) to pick
        /// which preloaded bundle holds the cue; an id matching none falls back to the shared
        /// system/battle bundle.
        /// </summary>
        private const string WeaponSEHeader = "WP";
        private const string AppearSEHeader = "AP";
        private const string SpecialAttackSEHeader = "fi";

        /// <summary>
        /// Filled on first use by SetPreloadedData; cleared and dropped in OnDestroy.
        /// </summary>
        private BattleLoadedAssets loadedAssets;
        /// <summary>
        /// Component on this same GameObject, fetched or added by LoadRound.
        /// </summary>
        private BatchAssetLoader batchAssetLoader;
        /// <summary>
        /// Handle of the running load coroutine, null when no load is running; kept so OnDestroy
        /// can stop an unfinished load.
        /// </summary>
        private UnityEngine.Coroutine batchAssetLoading;
        /// <summary>
        /// Character ids queued by AddCharacter for the next LoadRound; emptied when that load
        /// completes.
        /// </summary>
        private App.BattleBatchAssetLoader.DownloadList downloadList;

        /// <summary>
        /// Backs GetCharacter, GetPlane, GetObject and GetUIObject, and is pruned by
        /// DeleteCacheCoroutine and DeleteCache.
        /// </summary>
        private BattleInstanceCacheController cacheController;

        // マテリアルが同じで、Shader を無しにした場合
        private Shader noLineShader;
        private const string NoLineShaderName = "Rider/Ink_ShaderNoLine";

        // マテリアルが同じで、Shader を有りにした場合
        private Shader lineShader;
        private const string LineShaderName = "Rider/Ink_Shader";

        // マテリアルが同じで、Shader をオーラシェーダーにした場合
        private Shader auraShader;
        private const string AuraShaderName = "Rider/Ink_ShaderAura";

        /// <summary>
        /// Token of the latest delayed BGM request; cancelling it keeps the pending callback from
        /// starting playback. Null when no request is tracked.
        /// </summary>
        private PlayToken m_lastToken;

        /// <summary>
        /// Maps each enum id to its cue name in the SystemAndBattleCommon bundle.
        /// SpecialSkillCancel and EventResultItemMove share one cue name, so whitelisting either
        /// lets both play.
        /// </summary>
        private Dictionary<SystemAndBattleCommonSEId, string> SystemAndBattleCommonSEs;
        /// <summary>
        /// Cue names allowed to play; while it is empty every cue is allowed.
        /// </summary>
        private List<string> SEWhiteList;
		/// <summary>
		/// リソースマネージャーを構築する。
		/// </summary>
		public BattleResourceManager()
		{
			cacheController = new BattleInstanceCacheController();

			this.SystemAndBattleCommonSEs = new Dictionary<SystemAndBattleCommonSEId, string>()
			{
				{ SystemAndBattleCommonSEId.Yes,                        "SE0003" },
				{ SystemAndBattleCommonSEId.No,                         "SE0007" },
				{ SystemAndBattleCommonSEId.WindowOpen,                 "SE0005" },
				{ SystemAndBattleCommonSEId.BattleResultNumber,         "SE0001" },

				{ SystemAndBattleCommonSEId.BattleSetupHeader,          "SE0045" },
				{ SystemAndBattleCommonSEId.BattleSetupFooter,          "SE0049" },
				{ SystemAndBattleCommonSEId.BattleSetupSupport,         "SE0050" },
				{ SystemAndBattleCommonSEId.BattleStartEffect,          "SE0088" },

				{ SystemAndBattleCommonSEId.BattleStart,                "SE0014" },
				{ SystemAndBattleCommonSEId.Pause,                      "SE0016" },
				{ SystemAndBattleCommonSEId.Resume,                     "SE0015" },
				{ SystemAndBattleCommonSEId.ItemGet,                    "SE0020" },
				{ SystemAndBattleCommonSEId.ItemDropRare,               "SE0021" },
				{ SystemAndBattleCommonSEId.Heal,                       "SE0036" },
				{ SystemAndBattleCommonSEId.SupporterSummon,            "SE0018" },
				{ SystemAndBattleCommonSEId.LevelUp,                    "SE0019" },
				{ SystemAndBattleCommonSEId.RiderSummonCommon,          "SE0031" },
				{ SystemAndBattleCommonSEId.Boost,                      "SE0032" },
				{ SystemAndBattleCommonSEId.RiderSummonPossible,        "SE0017" },

				{ SystemAndBattleCommonSEId.SpecialSkillReady,          "SE0051" },
				{ SystemAndBattleCommonSEId.SpecialSkillSet,            "SE0052" },
				{ SystemAndBattleCommonSEId.SpecialSkillCancel,         "SE0011" },
				{ SystemAndBattleCommonSEId.SpecialSkillLaunch,         "SE0053" },
				{ SystemAndBattleCommonSEId.SpecialSkillLaunchCombo,    "SE0090" },
				{ SystemAndBattleCommonSEId.SpecialSkillCutIn,          "SE0044" },
				{ SystemAndBattleCommonSEId.SpecialSkillComboCutIn,     "SE0091" },
				{ SystemAndBattleCommonSEId.SpecialActionCutIn,         "SE0096" },
				
				{ SystemAndBattleCommonSEId.RiderDefeated,              "bt11_rid_common@defeat01" },
				{ SystemAndBattleCommonSEId.EnemyDefeated,              "bt29_rid_common@damage02" },
				{ SystemAndBattleCommonSEId.BossDefeated,               "bt13_rid_common@defeat03" },
				{ SystemAndBattleCommonSEId.Retreat,                    "SE0084" },
				{ SystemAndBattleCommonSEId.LargeExplosion,             "bt35_rid_LargeExplosion" },
				{ SystemAndBattleCommonSEId.Critical,                   "bt12_rid_common_0000@defeat02" },

				{ SystemAndBattleCommonSEId.Buff,                       "SE0037" },
				{ SystemAndBattleCommonSEId.Debuff,                     "SE0055" },
				{ SystemAndBattleCommonSEId.Stun,                       "SE0056" },
				{ SystemAndBattleCommonSEId.StatusGuard,                "bt36_rid_GrdEnergy" },
				{ SystemAndBattleCommonSEId.StatusPoison,               "SE0093" },

				{ SystemAndBattleCommonSEId.ComboStart,                 "SE0033" },
				{ SystemAndBattleCommonSEId.ComboChain,                 "SE0034" },

				{ SystemAndBattleCommonSEId.BossEmergence,              "SE0038" },
				{ SystemAndBattleCommonSEId.RivalCutIn,                 "SE0043" },
				{ SystemAndBattleCommonSEId.GvgRivalCutIn,              "SE0095" },
			
				{ SystemAndBattleCommonSEId.RoundStart,                 "SE0048" },
				{ SystemAndBattleCommonSEId.RoundClear,                 "SE0022" },
				{ SystemAndBattleCommonSEId.UserCarrierBreak,           "SE0030" },
				{ SystemAndBattleCommonSEId.BattleFaile,                "SE0024" },
				{ SystemAndBattleCommonSEId.BattleResultOpen,           "SE0027" },
				{ SystemAndBattleCommonSEId.BattleResultBonusCountUp,   "SE0026" },
				{ SystemAndBattleCommonSEId.BattleResultRank,           "SE0040" },
				{ SystemAndBattleCommonSEId.BattleResultLevelup,        "SE0041" },
				{ SystemAndBattleCommonSEId.BattleFever,                "SE0057" },
				{ SystemAndBattleCommonSEId.BattleLevelupParam,         "SE0054" },
				{ SystemAndBattleCommonSEId.AddRideEnergy,              "SE0092" },
				{ SystemAndBattleCommonSEId.PlaySpecialActionNoticeEffect, "SE0094" },				

				{ SystemAndBattleCommonSEId.EventResultGauge,           "SE0010" },
				{ SystemAndBattleCommonSEId.EventResultItemMove,        "SE0011" },
				{ SystemAndBattleCommonSEId.EventResultRivalGauge,      "bt39_rid_HitImpact" },
				{ SystemAndBattleCommonSEId.EventResultRivalStatus,     "SE0025" },
			};
			// Starts empty, which leaves the whitelist filter in PlaySE switched off.
			this.SEWhiteList = new List<string>();

			downloadList = new BattleBatchAssetLoader.DownloadList();
		}

		/// <summary>
		/// ネットワークからデータを受け取っていない状態（例えば、クエスト選択中）に、
		/// ロード済みのアセットを予め受け取っておく。
		/// </summary>
		private void SetPreloadedData()
		{
			// Only the first call fetches; later calls reuse the cached set, and within this class
			// only OnDestroy resets it.
			if( loadedAssets == null )
			{
				var assetLoader = ResourceManager.Instance.GetAssetLoader<BattleBatchAssetLoader>();
				this.loadedAssets = assetLoader.GetBattleLoadedAssets();
			}
		}

        public void AddCharacter(long id)
        {
            // Only queues the id; nothing is loaded until LoadRound hands the list to the loader.
            downloadList.AddCharacter(id);
        }
        public void LoadRound(Round round , App.Model.Deck userDeck,System.Action action)
        {
            // Reuses an existing loader component so repeated LoadRound calls don't stack
            // components on the object.
            batchAssetLoader = this.gameObject.GetComponent<BattleBatchAssetLoader>();
            if (batchAssetLoader == null)
            {
                batchAssetLoader = this.gameObject.AddComponent<BattleBatchAssetLoader>();
            }

            // Battle ラウンドに必要なアセットを一括ロード
            // Note: ネットワーク経由のラウンドのデータ取得は含まれていない（ラウンド遷移でロードする必要あり）
            Hashtable hashtable = new Hashtable();
            // GetLoadedAssets is called here so the shared asset set is fetched before the loader
            // starts and is the one passed to it.
            hashtable.Add("Assets", GetLoadedAssets());
            hashtable.Add("DownloadList", downloadList);
            hashtable.Add("Round", round);
            hashtable.Add("Deck", userDeck);

            batchAssetLoader.Initialize(hashtable);
            // The load runs as a coroutine owned by this manager. The first callback argument is
            // null, failures only log through OnLoadFailedCallback, and action is invoked from the
            // third callback, not from the failure one.
            batchAssetLoading = StartCoroutine(batchAssetLoader.Load(null, OnLoadFailedCallback, () =>
            {
                // The download list is the same object AddCharacter writes to, so ids added while
                // the load was running are cleared here too and the next round starts with an
                // empty list.
                batchAssetLoading = null;
                downloadList.Clear();

                if (action != null)
                {
                    action();
                }
            }
            ));

        }

		/// <summary>
		/// ロード済みのアセット群を取得する
		/// </summary>
		/// <returns>ロード済みのアセット群</returns>
		public BattleLoadedAssets GetLoadedAssets()
		{
			// PlaySE, PlayFeverBGM and PlayBGM null-check the result; GetCharacter and GetPlane
			// use it directly.
			SetPreloadedData();
			return this.loadedAssets;
		}
		/// <summary>
		/// アセットのロードが失敗した際の処理
		/// </summary>
		/// <param name="error">エラーコード</param>
		private void OnLoadFailedCallback(string error)
		{
			// Failure is only logged; batchAssetLoading is not cleared here.
			Debug.LogError("error: " + error.ToString());
		}

		/// <summary>
		/// SE白リストに追加
		/// </summary>
		/// <param name="seId">シドID</param>
		public void AddSEWhiteList( SystemAndBattleCommonSEId seId )
		{
			// Ids missing from the table are ignored; adding an id twice stores its cue twice,
			// which changes nothing since only Contains is checked.
			if( this.SystemAndBattleCommonSEs.ContainsKey( seId ) )
			{
				this.SEWhiteList.Add( SystemAndBattleCommonSEs[seId] );
			}
		}
		/// <summary>
		/// SE白リストをクリア
		/// </summary>
		public void ClearSEWhiteList()
		{
			// Emptying the list switches filtering off, so every cue can play again.
			this.SEWhiteList.Clear();
		}

		/// <summary>
		/// SE を再生する（戦闘のみが持つ SE）
		/// </summary>
		/// <param name="key">キー</param>
		/// <returns>再生中の SE</returns>
		public CriAtomSource PlaySE( SystemAndBattleCommonSEId key )
		{
			// Unknown ids return null without touching the whitelist or the assets.
			if( this.SystemAndBattleCommonSEs.ContainsKey( key ) )
			{
				// Enum ids always resolve to the SystemAndBattleCommon bundle, whatever their cue
				// name starts with.
				CriAtomSource result = PlaySE( BattleBatchAssetLoader.PreloadSEKey.SystemAndBattleCommon, SystemAndBattleCommonSEs[key] );

				return result;
			}
			return null;
		}
		/// <summary>
		/// SE を再生する（全シーンで共通の SE）
		/// </summary>
		/// <param name="id">SE の ID</param>
		/// <returns>再生中の SE</returns>
		public CriAtomSource PlaySE( string id )
		{
			BattleBatchAssetLoader.PreloadSEKey pskey;
            // Prefixes are tested in order weapon, appear, special attack, and the comparison is
            // case-sensitive. For example, an id beginning with the WeaponSEHeader characters goes
            // to the Weapon bundle, and any id matching no prefix goes to SystemAndBattleCommon.
            if (id.Substring(0, WeaponSEHeader.Length) == WeaponSEHeader)
            {
                pskey = BattleBatchAssetLoader.PreloadSEKey.Weapon;
            }
            else if (id.Substring(0, AppearSEHeader.Length) == AppearSEHeader)
            {
                pskey = BattleBatchAssetLoader.PreloadSEKey.Appear;
            }
            else if (id.Substring(0, SpecialAttackSEHeader.Length) == SpecialAttackSEHeader)
            {
                pskey = BattleBatchAssetLoader.PreloadSEKey.SpecialAttackBundle;
            }
            else
            {
                pskey = BattleBatchAssetLoader.PreloadSEKey.SystemAndBattleCommon;
            }
			CriAtomSource result = PlaySE(pskey, id);

			return result;
		}
		/// <summary>
		/// SE を再生する
		/// </summary>
		/// <param name="bundle">保管しているアセットバンドル</param>
		/// <param name="id">ロードする SE の名前</param>
		/// <returns>再生状態の SE</returns>
		private CriAtomSource PlaySE( BattleBatchAssetLoader.PreloadSEKey bundle, string id )
		{
			// The whitelist check runs before asset lookup, so with a non-empty list a cue not in
			// it returns null even when its bundle is loaded.
			if( !SEWhiteList.IsNullOrEmpty() && !SEWhiteList.Contains( id ) )
			{
				return null;
			}

			BattleLoadedAssets assets = GetLoadedAssets();
			if( assets != null )
			{
				// Each PreloadSEKey selects one loaded ADX data set; if that bundle gives null,
				// nothing plays and null is returned.
				AdxPlayData adx = assets.GetAdx( bundle );
				if( adx != null )
				{
					return SoundManager.Instance.PlaySE( adx, id );
				}
			}
			return null;
		}
		/// <summary>
		/// SE の再生を停止する
		/// </summary>
		public void StopSE()
		{
			// Stops whatever is on the sound manager's shared seSource, not a particular
			// CriAtomSource returned by PlaySE.
			SoundManager.Instance.StopSE( SoundManager.Instance.seSource );
		}

		/// <summary>
		/// SE を遅れて再生する。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="delay">何秒遅れて開始するか</param>
		public void PlaySEDelayed( SystemAndBattleCommonSEId key, float delay )
        {
            // The enum is resolved and the whitelist checked when the delayed call fires, not when
            // it is scheduled; no handle is kept, so the call cannot be cancelled here.
            BattleManager.UnscaledTimeWaitCorutie( () => 
            {
                PlaySE( key );
            },delay );
		}

		/// <summary>
		/// BGM を再生する。（フィーバー用）
		/// </summary>
		/// <param name="delayTime">遅延再生する時間。０以下で即時再生</param>
		public void PlayFeverBGM( float delayTime = -1 )
		{
			BattleLoadedAssets assets = GetLoadedAssets();
			if( assets != null )
			{
				// The fever cue goes through PlayBGM, so it also cancels any pending delayed BGM.
				PlayBGM( assets.FeverBgmCueName, delayTime );
			}
		}
		/// <summary>
		/// BGM を再生する。
		/// </summary>
		/// <param name="cueName">再生する BGM の名前</param>
		/// <param name="delayTime">遅延再生する時間。０以下で即時再生</param>
		public void PlayBGM( string cueName, float delayTime = -1 )
		{
            BattleAssert.UnexpectedCheck(cueName, null);

            // An earlier delayed request is cancelled first, even when this call ends up playing
            // nothing because assets or the cue are missing.
            if (m_lastToken != null)
            {
                m_lastToken.Cancel();
                m_lastToken = null;
            }

            BattleLoadedAssets assets = GetLoadedAssets();
			if( assets != null )
			{
				AdxPlayData adx = assets.GetBgm( cueName );
				if( adx != null )
				{
					// delayTime defaults to -1, so zero or less plays at once; with 2.5 the
					// callback runs after DelayBGMCoroutine has waited 2.5 seconds and then checks
					// the token.
					if( delayTime > 0 )
					{
                        // The token captures adx and cueName so the callback plays exactly this
                        // request; a later PlayBGM, StopBGM or OnDestroy sets IsCancel and the
                        // callback then does nothing.
                        PlayToken token = new PlayToken(adx, cueName);
                        App.Core.Coroutine.BeginCoroutine(App.Core.Coroutine.WaitAndCallback(DelayBGMCoroutine(delayTime), col =>
						{
							if (!token.IsCancel)
							{
								SoundManager.Instance.PlayBGM(token.PlayData , token.CueName, false);
							}
						}), this);
                        // Stored after scheduling so the next request can cancel it; it stays
                        // referenced after the callback has run until it is replaced or cancelled.
                        m_lastToken = token;
					}
					else
					{
						SoundManager.Instance.PlayBGM( adx, cueName, false );
					}
				}
			}
		}
        private IEnumerator DelayBGMCoroutine(float time)
        {
            // WaitForSeconds counts scaled time, so a slowed or stopped Time.timeScale stretches
            // the BGM delay as well.
            yield return new WaitForSeconds(time);
        }
		/// <summary>
		/// BGM の再生を停止する
		/// </summary>
		public void StopBGM()
		{
            // Cancelling first keeps a pending delayed BGM from starting after the stop.
            if (m_lastToken != null)
            {
                m_lastToken.Cancel();
                m_lastToken = null;
            }
			SoundManager.Instance.StopBGM();
		}
		/// <summary>
		/// キャラクター GameObject を取得する
		/// </summary>
		/// <param name="id">キャラクターの ID</param>
		/// <returns>キャラクターの GameObject</returns>
		public GameObject GetCharacter( long id )
		{
			// The cache key is the id as decimal text, e.g. 1001 becomes "1001". The first lambda
			// supplies the source object from the loaded assets, and the second receives the key
			// and object to set the 3D layer and trim renderer properties.
			return cacheController.GetObject( id.ToString(), key =>
			{
				return GetLoadedAssets().GetCharacter( id );
			},
			(key,obj)=>
			{
				//描画レイヤーの設定
				BattleUIUtilitity.SetLayer(obj, LayerMask.NameToLayer(BattleManager.LayerMask3D), true);
				BattleUIUtilitity.DisableUnusedRendererProps(obj);
			}
			);
		}
		/// <summary>
		/// プレーン GameObject を取得する
		/// </summary>
		/// <returns>プレーンの GameObject</returns>
		public GameObject GetPlane()
		{
			// Reads the assets through the singleton instance; the asserted BattleBGPlaneAlpha
			// object's name becomes the cache key.
			App.BattleLoadedAssets assets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
			BattleAssert.UnexpectedCheck(assets.BattleBGPlaneAlpha, null);
            return cacheController.GetObject(assets.BattleBGPlaneAlpha.name, name =>
			{
                // The layer is set on the source object from the loaded assets itself, not on a
                // copy.
                BattleUIUtilitity.SetLayer(assets.BattleBGPlaneAlpha, LayerMask.NameToLayer(BattleManager.LayerMask3D), true);
				return assets.BattleBGPlaneAlpha;
            });
		}
		/// <summary>
		/// 指定した GameObject を取得する
		/// </summary>
		/// <param name="key">キャッシュに登録する際のキー</param>
		/// <param name="prefab">キャッシュがない場合に複製する GameObject</param>
		/// <returns>既にあるキャッシュか、渡された prefab から複製した GameObject</returns>
		public GameObject GetObject( string key, GameObject prefab )
		{
			// Uses the controller's default cache type; GetUIObject differs only in requesting
			// BattleInstanceFastCache.
			return cacheController.GetObject( key, name =>
			{
				return prefab;
			} );
		}

		/// <summary>
		/// 常駐する objectのInstance作成用
		/// </summary>
		/// <param name="key">キャッシュに登録する際のキー</param>
		/// <param name="prefab">キャッシュがない場合に複製する GameObject</param>
		/// <returns>既にあるキャッシュか、渡された prefab から複製した GameObject</returns>
		public GameObject GetUIObject( string key, GameObject prefab )
		{
			// Same lookup as GetObject but asks the controller for a BattleInstanceFastCache
			// entry, for objects that stay resident.
			return cacheController.GetObject<BattleInstanceFastCache>( key, name =>
			{
				return prefab;
			} );
		}
		/// <summary>
		/// キャッシュの削除に関する関数を追加する
		/// </summary>
		/// <param name="remover">キャッシュの削除制御を行うインターフェース</param>
		public void AddRemover( IBattleInstanceCacheRemover remover )
		{
			cacheController.AddRemover( remover );
		}
		/// <summary>
		/// キャッシュの制御で、キャッシュの削除に関する関数を削除する
		/// </summary>
		/// <param name="remover">キャッシュの削除制御を行うインターフェース</param>
		public void RemoveRemover( IBattleInstanceCacheRemover remover )
		{
			cacheController.RemoveRemover( remover );
		}
		/// <summary>
		/// キャッシュの削除を一度実行する
		/// </summary>
		public void DeleteCache()
		{
			// One pruning pass on demand, in addition to the three-second loop started in Start.
			cacheController.DeleteCache();
		}

		/// <summary>
		/// 入力されたシェーダーが、色変更の対象となっているものか判定する
		/// </summary>
		/// <param name="shader">シェーダー</param>
		/// <returns>対象である場合は true を、そうでない場合は false</returns>
		private bool IsTargetShader( Shader shader )
		{
			// Matches by name against the three ink shader names, so the result does not depend on
			// the fields filled by Awake.
			return shader.name == LineShaderName ||
				shader.name == NoLineShaderName ||
				shader.name == AuraShaderName;
		}

        public Shader GetShader(ShaderType type)
        {
            // Values outside the three cases fall through to null; the fields themselves are null
            // before Awake runs or if Shader.Find found nothing.
            switch (type)
            {
                case ShaderType.Line:
                    return lineShader;
                case ShaderType.NoLine:
                    return noLineShader;
                case ShaderType.Aura:
                    return auraShader;
            }
            return null;
        }
        /// <summary>
        /// 指定した GameObject を破棄する。
        /// キャッシュを利用している場合はキャッシュに戻す。
        /// </summary>
        /// <param name="obj">GameObject</param>
        public static void DestoryResource(GameObject obj)
        {
            // Objects carrying BattleInstanceCache are handed back through Release instead of
            // destroyed, so objects obtained from the cache should be disposed of through this
            // method rather than Destroy.
            BattleInstanceCache cache = obj.GetComponent<BattleInstanceCache>();
            if (cache != null)
            {
                cache.Release();
            }
            else
            {
                GameObject.Destroy(obj);
            }
        }
        /// <summary>
        /// BattleInstanceCache を付けた GameObject に MonoBehaviour の削除をリクエストする
        /// </summary>
        /// <param name="obj">MonoBehaviour がついている GameObject</param>
        /// <param name="component">削除対象</param>
        public static void AddRemoveComponents(GameObject obj, MonoBehaviour component)
        {
            // Objects without a BattleInstanceCache ignore the request and the component stays on
            // them.
            BattleInstanceCache cache = obj.GetComponent<BattleInstanceCache>();
            if (cache != null)
            {
                cache.AddRemoveComponent(component);
            }
        }
		/// <summary>
		/// エフェクト速度制御用コンポーネントを追加する。
		/// 既に追加されている場合でポーズ中なら、BattleXffectTimeScaler コンポーネントを削除する。
		/// </summary>
		/// <param name="obj">GameObject</param>
		public static void AddEffectTimeScaler(GameObject obj)
		{
			//ポーズ中は追加しない
			BattleGameTimeController.GameSpeedType type = BattleGameTimeController.Instance.SpeedType;
			// Only the Stop speed counts as pausing; any other speed type lets the scaler be
			// added.
			bool pausing = type == BattleGameTimeController.GameSpeedType.Stop;

			BattleXffectTimeScaler timeScaler = obj.GetComponent<BattleXffectTimeScaler>();
			if (timeScaler == null)
			{
				//ポーズ中は追加しない
				if (!pausing)
				{
					obj.AddComponent<BattleXffectTimeScaler>();
				}
			}
			else
			{
				//BattleXffectTimeScalerがコンポーネントとして再利用されている場合でポーズ中になっていたら削除する
				if (pausing)
				{
					// Disabling first stops the component from running for the rest of this frame,
					// since Destroy only takes effect at the end of the frame.
					timeScaler.enabled = false;
					GameObject.Destroy(timeScaler);
				}
			}
		}

        public static void AddEffectTimeScalerForLoop(GameObject obj)
        {
            // Unlike AddEffectTimeScaler this ignores the pause state and only makes sure one loop
            // scaler is present.
            BattleXffectTimeScalerForLoop timeScaler = obj.GetComponent<BattleXffectTimeScalerForLoop>();
            if (timeScaler == null)
            {
                obj.AddComponent<BattleXffectTimeScalerForLoop>();
            }
        }

		private void Awake()
		{
			// Shaders are looked up once here; GetShader returns these fields, so
			// ShaderManager.SetShader, ResetIf and ResetShader(ShaderType) depend on Awake having
			// run.
			noLineShader = Shader.Find( NoLineShaderName );
			lineShader = Shader.Find( LineShaderName );
			auraShader = Shader.Find( AuraShaderName );
		}

		private void Start()
		{
			// Starts the endless prune loop, which runs as long as this component does.
			StartCoroutine( DeleteCacheCoroutine() );
		}

		private void OnDestroy()
		{
			// Releases cached instances first, then drops the assets, stops an unfinished load and
			// cancels a pending delayed BGM so its callback cannot play after destruction.
			cacheController.Release();
			if( loadedAssets != null )
			{
				loadedAssets.Clear();
				loadedAssets = null;
			}
			if( batchAssetLoader != null )
			{
				if( batchAssetLoading != null )
				{
					StopCoroutine(batchAssetLoading);
					batchAssetLoading = null;
				}
				batchAssetLoader = null;
			}
			downloadList = null;
			cacheController = null;
			noLineShader = null;
			lineShader = null;
			if( m_lastToken != null )
			{
				m_lastToken.Cancel();
				m_lastToken = null;
			}
		}

		/// <summary>
		/// 3 秒ごとにキャッシュの削除を行う
		/// </summary>
		private IEnumerator DeleteCacheCoroutine()
		{
			while( true )
			{
				// Waits three seconds of scaled time, prunes, then yields one more frame, so
				// passes are a little over three seconds apart and stop while time is frozen.
				yield return new WaitForSeconds( 3f );
				cacheController.DeleteCache();
				yield return null;
			}
		}

		/// <summary>
		/// シェーダーやマテリアルの色を変更する仕組み
		/// </summary>
		public class ShaderManager
		{
			/// <summary>
			/// Renderers under the root at construction, inactive ones included; children added
			/// later are not tracked.
			/// </summary>
			private Renderer[] targetRenderers; 
			/// <summary>
			/// Snapshot per renderer, index-aligned with targetRenderers, holding the original
			/// shader and properties that every reset copies back.
			/// </summary>
			private Material[] orgMaterialProps;
			/// <summary>
			/// シェーダーとマテリアルの色の変更を管理する仕組みを構築する。
			/// </summary>
			/// <param name="root">色変更の対象となる GameObject（子の GameObject も登録されます）</param>
			public ShaderManager( GameObject root )
			{
				// Reading .material gives each renderer its own material instance, so later edits
				// affect only this tree, not the shared material asset.
				targetRenderers = root.GetComponentsInChildren<Renderer>(true);

				int iTargetCount = targetRenderers.Length;
				orgMaterialProps = new Material[iTargetCount];
				for (int i = 0; i < iTargetCount; i++)
				{
					// 同じシェーダーかわからないので、シェーダーを設定した後にマテリアルのプロパティを反映させる 
					orgMaterialProps[i] = new Material(targetRenderers[i].material.shader);
					orgMaterialProps[i].CopyPropertiesFromMaterial(targetRenderers[i].material);
				}
			}

			/// <summary>
			/// シェーダーやマテリアルの色を初期状態に戻す。
			/// このクラスの机能で色を変更したものをすべて元に戻します。
			/// </summary>
			public void Reset()
			{
				// Properties are copied back while the current shader is still set, then the
				// original shader is restored.
				ResetColor();
				ResetShader();
			}

			/// <summary>
			/// 指定したシェーダーの色を初期状態に戻す。
			/// （ウィンドウ等、特定の色を変更したものを変更したものを初期状態に戻したい場合に利用します）
			/// </summary>
			/// <param name="type">色を初期化したいシェーダーのタイプ</param>
			public void ResetIf(ShaderType type)
			{
				// When CachedInstance is null nothing is reset.
				if(BattleResourceManager.CachedInstance != null)
				{
					Shader shader = BattleResourceManager.Instance.GetShader(type);
					// The filter is evaluated at each call, so ResetColor matches materials
					// currently on the shader, and ResetShader then gives those materials their
					// original shader back.
					ResetColor( targetMaterail => targetMaterail.shader == shader );
					ResetShader( targetMaterail => targetMaterail.shader == shader );
				}
			}

			private void ForEachTargets(Action<Material,Material> action , Func<Material, bool> filter = null )
			{
				int iTargetCount = targetRenderers.Length;

				for (int i = 0; i < iTargetCount; i++)
				{
					// Destroyed renderers are skipped, while index i keeps each renderer paired
					// with its own snapshot.
					if (targetRenderers[i] != null && targetRenderers[i].material != null)
					{
						if (filter == null || filter( targetRenderers[i].material ) )
						{
							action( targetRenderers[i].material , orgMaterialProps[i]);
						}
					}
				}
			}

			public void ResetShader( Func<Material, bool> filter = null )
			{
				ForEachTargets( ( targetMaterial , orgMaterial ) =>
				{
					// Only the shader is restored; property edits stay until ResetColor.
					targetMaterial.shader = orgMaterial.shader;
				} , filter );
			}

            /// <summary>
            /// 指定したシェーダーを設定した状態にする
            /// </summary>
            /// <param name="type">指定シェーダー</param>
            public void ResetShader(ShaderType type)
            {
                if (BattleResourceManager.CachedInstance != null)
                {
                    Shader shader = BattleResourceManager.Instance.GetShader(type);
                    int iTargetCount = targetRenderers.Length;

                    for (int i = 0; i < iTargetCount; i++)
                    {
                        // Rewrites the snapshot itself: each snapshot on one of the three ink
                        // shaders gets the requested shader, so later resets return to it instead
                        // of the shader found at construction.
                        if (BattleResourceManager.Instance.IsTargetShader(orgMaterialProps[i].shader))
                        {
                            orgMaterialProps[i].shader = shader;
                        }
                    }
                    // The cast selects the Func overload, which then applies the updated snapshot
                    // shaders to every live material.
                    ResetShader((Func<Material, bool>)null);
                }
            }
			public void ResetColor( Func<Material, bool> filter = null)
			{
				ForEachTargets( ( targetMaterial , orgMaterial ) =>
				{
					// Copies every snapshot property, undoing SetColor, SetFloat and other
					// property edits on the matched materials.
					targetMaterial.CopyPropertiesFromMaterial( orgMaterial );
				} , filter );
			}

			private void SetColor(string PropName, Color color)
			{
				ForEachTargets( ( targetMaterial , orgMaterial ) =>
				{
					// Applied to every live renderer, with no shader filter.
					targetMaterial.SetColor( PropName , color );
				} );
			}

			/// <summary>
			/// 一部の色以外を変更する
			/// </summary>
			/// <param name="color">変更する色</param>
			public void SetAmbientColor(Color color)
			{
				SetColor("_BgColor",  color );
			}
			/// <summary>
			/// 輪郭線の色を変更する
			/// </summary>
			/// <param name="color">変更する色</param>
			public void SetOutLineColor(Color color)
			{
				SetColor("_OutLine_Color", color);
			}

			private void SetFloat(string PropName, float value)
			{
				ForEachTargets( ( targetMaterial , orgMaterial ) =>
				{
					targetMaterial.SetFloat( PropName , value );
				} );
			}

			/// <summary>
			/// 輪郭線の太さを変更する
			/// </summary>
			/// <param name="size">サイズ</param>
			public void SetOutLineSize(float size)
			{
				SetFloat("_OutLine", size);
			}

			/// <summary>
			/// シェーダーを設定する
			/// </summary>
			/// <param name="type">設定するシェーダーのタイプ</param>
			/// <param name="bClearProp">true＝色情報初期化を行う。defaultはfalse</param>
			public void SetShader(ShaderType type, bool bClearProp = false)
			{
				if (BattleResourceManager.CachedInstance != null)
				{
					Shader shader = BattleResourceManager.Instance.GetShader(type);
					// Only materials currently on an ink shader are switched; the rest keep their
					// shader.
					ForEachTargets( ( targetMaterial , orgMaterial) =>
					{
						// With bClearProp, properties are restored from the snapshot before the
						// shader swap.
						if (bClearProp)
						{
							targetMaterial.CopyPropertiesFromMaterial(orgMaterial);
						}
						targetMaterial.shader = shader;
					} , targetMaterail => BattleResourceManager.Instance.IsTargetShader( targetMaterail.shader ));
				}
			}
		}

        /// <summary>
        /// Selector for GetShader; each value returns one of the three fields filled in Awake.
        /// </summary>
        public enum ShaderType
        {
            Line,
            NoLine,
            Aura
        }

		/// <summary>
		/// SE のキー
		/// </summary>
		public enum SystemAndBattleCommonSEId
		{
			/// <summary>はい</summary>
			Yes,
			/// <summary>いいえ</summary>
			No,
			/// <summary>ウィンドウを開く</summary>
			WindowOpen,
			/// <summary>戦闘セットアップ画面の開始</summary>
			BattleSetupHeader,
			/// <summary>戦闘セットアップ画面の終了</summary>
			BattleSetupFooter,
			/// <summary>戦闘セットアップのサポーターカード出現</summary>
			BattleSetupSupport,
			/// <summary>戦闘セットアップのエフェクト音</summary>
			BattleStartEffect,
			/// <summary>戦闘開始</summary>
			BattleStart,
			/// <summary>一時停止</summary>
			Pause,
			/// <summary>再開</summary>
			Resume,
			/// <summary>素材・コイン・経験値獲得</summary>
			ItemGet,
			/// <summary>レアドロップ</summary>
			ItemDropRare,
			/// <summary>回復</summary>
			Heal,
			/// <summary>サポーター出現</summary>
			SupporterSummon,
			/// <summary>レベルアップ</summary>
			LevelUp,
			/// <summary>Rider 出現（通常）</summary>
			RiderSummonCommon,
			/// <summary>Rider 出現（ブーストドライブ付き）</summary>
			Boost,
			/// <summary>Rider 召喚ゲージ発動可能状態</summary>
			RiderSummonPossible,
			/// <summary>必殺技ゲージ発動可能状態</summary>
			SpecialSkillReady,
			/// <summary>必殺技設定決定</summary>
			SpecialSkillSet,
			/// <summary>必殺技設定キャンセル</summary>
			SpecialSkillCancel,
			/// <summary>必殺技発動</summary>
			SpecialSkillLaunch,
			/// <summary>必殺技（コンボ）発動</summary>
			SpecialSkillLaunchCombo,
			/// <summary>必殺技カットイン</summary>
			SpecialSkillCutIn,
			/// <summary>必殺技（コンボ）カットイン</summary>
			SpecialSkillComboCutIn,
            /// <summary>必殺技カットイン専用</summary>
            SpecialActionCutIn,
			/// <summary>Rider が倒されたとき</summary>
			RiderDefeated,
			/// <summary>敵が倒されたとき</summary>
			EnemyDefeated,
			/// <summary>ボスが倒されたとき</summary>
			BossDefeated,
			/// <summary>撤退</summary>
			Retreat,
			/// <summary>大爆発</summary>
			LargeExplosion,
			/// <summary>このプレイヤー攻撃がクリーンヒット</summary>
			Critical,
			/// <summary>バフ</summary>
			Buff,
			/// <summary>デバフ</summary>
			Debuff,
			/// <summary>スタン</summary>
			Stun,
			/// <summary>ガード成功</summary>
			StatusGuard,
			/// <summary>毒</summary>
			StatusPoison,
			/// <summary>コンボの開始</summary>
			ComboStart,
			/// <summary>コンボの継続</summary>
			ComboChain,
			/// <summary>ボスの出現（カットイン）</summary>
			BossEmergence,
			/// <summary>ライバルの出現（カットイン）</summary>
			RivalCutIn,
			/// <summary>ギルド戦ライバルの出現（カットイン）</summary>
			GvgRivalCutIn,
			/// <summary>ラウンドスタート（ラウンドゼロ除く）</summary>
			RoundStart,
			/// <summary>クエストクリア</summary>
			RoundClear,
			/// <summary>ドライブ解除（P面でライダーを倒された時）</summary>
			UserCarrierBreak,
			/// <summary>クエスト失敗</summary>
			BattleFaile,
			/// <summary>リザルト表示開始</summary>
			BattleResultOpen,
			/// <summary>リザルトのボーナス加算</summary>
			BattleResultBonusCountUp,
			/// <summary>リザルトのランク表示</summary>
			BattleResultRank,
			/// <summary>リザルトの数値表示</summary>
			BattleResultNumber,
			/// <summary>レベルアップ</summary>
			BattleResultLevelup,
			/// <summary>フィーバー超解析モード</summary>
			BattleFever,
			/// <summary>ライダー成長</summary>
			BattleLevelupParam,
			/// <summary>ライダー下のエネルギー増減</summary>
			AddRideEnergy,
			/// <summary>必殺技のカットイン手前</summary>
			PlaySpecialActionNoticeEffect,
			/// <summary>イベント戦闘リザルトゲージ</summary>
			EventResultGauge,
			/// <summary>イベント戦闘リザルトアイテム移動</summary>
			EventResultItemMove,
			/// <summary>イベント戦闘リザルト相手ゲージ</summary>
			EventResultRivalGauge,
			/// <summary>イベント戦闘リザルト相手ステータス</summary>
			EventResultRivalStatus,
		}

        /// <summary>
        /// Cancellation flag for one delayed BGM request; it only prevents a future start and does
        /// not stop audio already playing.
        /// </summary>
        public class PlayToken { 
            public readonly string CueName;
            public readonly AdxPlayData PlayData;

            public PlayToken(AdxPlayData PlayData, string cueName)
            {
                this.PlayData = PlayData;
                this.CueName = cueName;
            }

            /// <summary>
            /// Set by Cancel and never cleared, so a cancelled token stays cancelled.
            /// </summary>
            public bool IsCancel { get; private set; }
            public void Cancel()
            {
                this.IsCancel = true;
            }

        }
	}
}
