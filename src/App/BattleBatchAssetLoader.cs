/*
 * Gathers the assets a battle needs and registers a load request for each, with callbacks that
 * store the results in a shared BattleLoadedAssets container. Initialize picks one of two paths.
 * The full preload creates the container, requests fixed UI, effect, sound, clip and round-number
 * assets, and builds a DownloadList from the deck, guild buffs, supports and round. The
 * round-start path reuses a container and DownloadList passed in the scene parameters and adds
 * deck and round entries to them. Both paths end in LoadResources, which turns the deduplicated
 * list into requests. Setup methods resolve effects through the container's effect objects, so
 * those must be installed first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using App.Service;

namespace App
{
	public class BattleBatchAssetLoader : BatchAssetLoader
	{
		/// <summary>
		/// ステートステータス発動時に使用するエフェクト
		/// </summary>
		public enum PreloadEffectKey
		{
			/// <summary>
			/// Order matters here. LoadEffectPrefabs loads every key up to and including
			/// ContainerRainbow without a directory, and every later key through FileDirMap, so a
			/// key inserted above ContainerRainbow switches branch.
			/// </summary>
			LargeExplosion,
			MiddleExplosion,
			StatusGuard,
			ContainerGray,
			ContainerBrown,
			ContainerWhite,
			ContainerGold,
			ContainerRainbow,
			BaseDestruction,
			BaseRecovery,
			SpecialCutIn,
			SpecialCutInCombo,
			SecondarySkillCircle,
			RivalCutInEffect,
			RiderAppear,
			RiderAppearEffect,
			RiderDisaperEffect,
			RiderAppearGuest,
			EnemyAppear,
			Retreat,
			SpecialSkillBGRate,
			SpecialSkillBGNormal,
			SupportCard,
			StatusPoison,
			ExtraActionA,
			ExtraActionB,
			ExtraActionC,
			ExtraActionD,
			ExtraActionE,
			ExtraActionF
		}

		/// <summary>
		/// Each key maps through PreloadSEs to an ADX sound-effect id; the preload path loads every
		/// one and stores it under that same id through AddAdx.
		/// </summary>
		public enum PreloadSEKey
		{
			SystemAndBattleCommon,
			SpecialAttackBundle,
			Weapon,
			Appear
		}

		public enum PreloadAnimationClipKey
		{
			/// <summary>
			/// Each key maps through PreloadAnimationClips to a clip name read by
			/// GetPreloadAnimationClipId; the preload path loads them all and stores each under its
			/// name.
			/// </summary>
			CameraChaseRider = 0,
			CameraZoomInEnemyAndExplosion,
			CameraZoomOutEnemyAndExplosion,
			CameraZoomOutRider,
			CameraZoomOutEnemy,
			CameraBattleStart,
			CarrierBattleStart,
		}

		/// <summary>
		/// Pairs a SpriteStudio project with a file name. Loaded objects are stored by name alone,
		/// so two entries with the same name in different projects would write to the same key.
		/// </summary>
		private class DirFileMap
		{
			public readonly string project;
			public readonly string name;

			public DirFileMap(
				string project,
				string name)
			{
				this.project = project;
				this.name = name;
			}
		}

		/// <summary>
		/// The preload path formats indexes 0 to 9 with this, giving round_num0 through round_num9,
		/// all read from RoundPath and stored under those names.
		/// </summary>
		public const string RoundTexFormat = "round_num{0}";
		private const string RoundPath = "Battle";

		public const string SpecialActionNoticeEffectName = "status_up_C";
		public const string SpecialActionEnemyCutInName = "SpCutInEnemy";
		public const string GVGRivalApperName = "raid_appear";

		/// <summary>
		/// SpriteStudio animations requested on every preload; each result is stored through
		/// AddEffect under its file name, the second value of each pair.
		/// </summary>
		private static readonly DirFileMap[] UsedSSPrefabs =
		{
			new DirFileMap("main", "E_boss"),
			new DirFileMap("main", "E_BattleClear"),
			new DirFileMap("main", "battleFiled"),
			new DirFileMap("main", "E_round_txt"),
			new DirFileMap("main", "E_supportBtn"),
			new DirFileMap("main", "E_levelUpBtn"),
			new DirFileMap("main", "E_holderBtn"),
			new DirFileMap("main", "E_userlevelup"),
			new DirFileMap("main", "E_risult_txt"),
			new DirFileMap("card", "card"),
			new DirFileMap("main", "gage"),
			new DirFileMap("main", "E_battlerush"),
			new DirFileMap("main", "battlerush_loop2"),
			new DirFileMap("main", "Cutin"),
			new DirFileMap("main", "Cutin_2"),
			new DirFileMap("main", "rivalTxt"),
			new DirFileMap("main", "logoEffect"),
			new DirFileMap("ui2", "levelup"),
		};

		/// <summary>
		/// Key under which a rider's deck sprite is stored; for example, resource id 1001 gives
		/// deck_1001.
		/// </summary>
		public const string RiderDeckSpriteFormat = "deck_{0}";
		/// <summary>
		/// Fever BGM cue built from the deck's current BGM id; for example, id 12 gives BGM12.
		/// </summary>
		public const string DeckBgmFormat = "BGM{0}";

		/// <summary>
		/// Maps an effect file name to the directory it is loaded from. Several files share one
		/// directory: both special-attack backgrounds use BackGround, all six ExtraAction variants
		/// use ExtraAction, and RiderDisapearEffect uses RiderAppearEffect. GetProjectName falls
		/// back to the file's own name for anything missing here and logs an error.
		/// </summary>
		private static readonly Dictionary<string, string> FileDirMap = new Dictionary<string, string>()
		{
			{ "common_X_LargeExplosion_00_all", "common_X_LargeExplosion_00" },
			{ "common_X_MiddleExplosionMat_00_all", "common_X_MiddleExplosionMat_00" },
			{ "grd_X_Plane_00_Root_LightBlue", "grd_X_Plane_00_Root_LightBlue" },
			{ "container_gray", "container_gray" },
			{ "container_brown", "container_brown" },
			{ "container_white", "container_white" },
			{ "container_gold", "container_gold" },
			{ "SpCutIn", "SpCutIn" },
			{ SpecialActionEnemyCutInName, SpecialActionEnemyCutInName },
			{ "SpCutIn_combo", "SpCutIn_combo" },
			{ "SecondarySkill", "SecondarySkill" },
			{ "RivalCutInEffect", "RivalCutIn" },
			{ "base_destruction", "base_destruction" },
			{ "base_recovery", "base_recovery" },
			{ "RiderAppear", "RiderAppear" },
			{ "RiderAppearEffect", "RiderAppearEffect" },
			{ "RiderDisapearEffect", "RiderAppearEffect" },
			{ "RiderAppearGuest", "RiderAppearGuest" },

			// Enemy
			{ "EnemyAppear", "EnemyAppear" },

			// Attack
			{ "bgSpAttack_Normal", "BackGround" },
			{ "bgSpAttack_Rare", "BackGround" },

			// Buf
			{ "status_life_heal", "status_life_heal" },
			{ "status_stun", "status_stun" },
			{ "E_SupportCard", "E_SupportCard" },
			{ "status_up_A", "status_up_A" },
			{ "status_up_B", "status_up_B" },
			{ "status_down_A", "status_down_A" },
			{ "status_down_B", "status_down_B" },
			{ "status_poison", "status_poison" },

			// スペシャルアクション
			{ SpecialActionNoticeEffectName, SpecialActionNoticeEffectName },
			// ギルドレイド乱入演出
			{ GVGRivalApperName, GVGRivalApperName },

			// 特殊行動による対象範囲ダウン演出
			{ "ExtraAction_A", "ExtraAction" },
			{ "ExtraAction_B", "ExtraAction" },
			{ "ExtraAction_C", "ExtraAction" },
			{ "ExtraAction_D", "ExtraAction" },
			{ "ExtraAction_E", "ExtraAction" },
			{ "ExtraAction_F", "ExtraAction" },
		};

		/// <summary>
		/// GetAdxBundleName sends these cues to the shared BGM_Battle bundle and every other cue to
		/// a bundle named after the cue itself.
		/// </summary>
		private static readonly List<string> CommonAdxFileList = new List<string>
		{
			"BGM9999",
			"BGM9998",
			"JNG1001",
			"JNG1002"
		};

		/// <summary>
		/// Effects requested on every preload, stored under the file name on the right. Retreat and
		/// EnemyAppear share one file, so both keys reach the same stored effect. Keys past
		/// ContainerRainbow need a FileDirMap entry, or GetProjectName logs an error.
		/// </summary>
		private static readonly Dictionary<PreloadEffectKey, string> PreloadEffectsMap = new Dictionary<PreloadEffectKey, string>
		{
			{ PreloadEffectKey.LargeExplosion,        "common_X_LargeExplosion_00_all" },
			{ PreloadEffectKey.MiddleExplosion,       "common_X_MiddleExplosionMat_00_all" },
			{ PreloadEffectKey.StatusGuard,           "grd_X_Plane_00_Root_LightBlue" },
			{ PreloadEffectKey.ContainerGray,         "container_gray" },
			{ PreloadEffectKey.ContainerBrown,        "container_brown" },
			{ PreloadEffectKey.ContainerWhite,        "container_white" },
			{ PreloadEffectKey.ContainerGold,         "container_gold" },
			{ PreloadEffectKey.ContainerRainbow,      "container_rainbow" },
			{ PreloadEffectKey.SpecialCutIn,          "SpCutIn" },
			{ PreloadEffectKey.SpecialCutInCombo,     "SpCutIn_combo" },
			{ PreloadEffectKey.SecondarySkillCircle,  "SecondarySkill" },
			{ PreloadEffectKey.RivalCutInEffect,      "RivalCutInEffect" },
			{ PreloadEffectKey.BaseDestruction,       "base_destruction" },
			{ PreloadEffectKey.BaseRecovery,          "base_recovery" },
			{ PreloadEffectKey.RiderAppear,           "RiderAppear" },
			{ PreloadEffectKey.RiderAppearEffect,     "RiderAppearEffect" },
			{ PreloadEffectKey.RiderDisaperEffect,    "RiderDisapearEffect" },
			{ PreloadEffectKey.RiderAppearGuest,      "RiderAppearGuest" },
			{ PreloadEffectKey.EnemyAppear,           "EnemyAppear" },
			{ PreloadEffectKey.Retreat,               "EnemyAppear" },
			{ PreloadEffectKey.SpecialSkillBGNormal,  "bgSpAttack_Normal" },
			{ PreloadEffectKey.SpecialSkillBGRate,    "bgSpAttack_Rare" },
			{ PreloadEffectKey.SupportCard,           "E_SupportCard" },
			{ PreloadEffectKey.StatusPoison,          "status_poison" },
			{ PreloadEffectKey.ExtraActionA,          "ExtraAction_A" },
			{ PreloadEffectKey.ExtraActionB,          "ExtraAction_B" },
			{ PreloadEffectKey.ExtraActionC,          "ExtraAction_C" },
			{ PreloadEffectKey.ExtraActionD,          "ExtraAction_D" },
			{ PreloadEffectKey.ExtraActionE,          "ExtraAction_E" },
			{ PreloadEffectKey.ExtraActionF,          "ExtraAction_F" },
		};

		/// <summary>
		/// バトル開始時に使用するエフェクト
		/// </summary>
		private static readonly Dictionary<Model.AbilityDetail.EffectId, string> AbilityEffectsMap = new Dictionary<Model.AbilityDetail.EffectId, string>
		{
			{ AbilityDetail.EffectId.LoopEffectAUpOrange,      "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpRed,         "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpGreen,       "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpPurple,      "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpBlue,        "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpYellow,      "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectAUpLightBlue,   "status_up_A" },
			{ AbilityDetail.EffectId.LoopEffectADownOrange,    "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownRed,       "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownGreen,     "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownPurple,    "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownBlue,      "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownYellow,    "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectADownLightBlue, "status_down_A" },
			{ AbilityDetail.EffectId.LoopEffectBUpOrange,      "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpRed,         "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpGreen,       "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpPurple,      "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpBlue,        "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpYellow,      "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBUpLightBlue,   "status_up_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownOrange,    "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownRed,       "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownGreen,     "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownPurple,    "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownBlue,      "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownYellow,    "status_down_B" },
			{ AbilityDetail.EffectId.LoopEffectBDownLightBlue, "status_down_B" },
			{ AbilityDetail.EffectId.HealEffect,               "status_life_heal" },
			{ AbilityDetail.EffectId.AutoRecover,              "status_life_heal" },
			{ AbilityDetail.EffectId.StunEffect,               "status_stun" },
		};

		/// <summary>
		/// Ability effects added regardless of deck. HealEffect and AutoRecover both map to
		/// status_life_heal, so SetupCommonEffects ends up adding two basic effect files, not
		/// three.
		/// </summary>
		private static readonly List<AbilityDetail.EffectId> PreloadCommonAbilities = new List<AbilityDetail.EffectId>
		{
			AbilityDetail.EffectId.HealEffect,
			AbilityDetail.EffectId.AutoRecover,
			AbilityDetail.EffectId.StunEffect,
		};

		private static readonly Dictionary<PreloadSEKey, string> PreloadSEs = new Dictionary<PreloadSEKey, string>
		{
			{ PreloadSEKey.SystemAndBattleCommon, "SE" },
			{ PreloadSEKey.SpecialAttackBundle, "SPA" },
			{ PreloadSEKey.Weapon, "WP" },
			{ PreloadSEKey.Appear, "AP" }
		};

		private static readonly Dictionary<PreloadAnimationClipKey, string> PreloadAnimationClips = new Dictionary<PreloadAnimationClipKey, string>
		{
			{ PreloadAnimationClipKey.CameraChaseRider, "roundClearCam01" },
			{ PreloadAnimationClipKey.CameraZoomInEnemyAndExplosion, "battleClearCam01_c01" },
			{ PreloadAnimationClipKey.CameraZoomOutEnemyAndExplosion, "battleClearCam01_c02" },
			{ PreloadAnimationClipKey.CameraZoomOutRider, "battleClearCam01_c03" },
			{ PreloadAnimationClipKey.CameraZoomOutEnemy, "battleClearCam02_c01" },
			{ PreloadAnimationClipKey.CameraBattleStart, "battleStartCam01" },
			{ PreloadAnimationClipKey.CarrierBattleStart, "battleStartriderCarrierPosition01" },

		};

		/// <summary>
		/// Collects the ids and file names one battle still needs, and each Add method skips values
		/// already present. Characters and riders hold resource unit ids. effectList holds
		/// battle-effect prefab names loaded without a directory, while basicEffectList holds names
		/// whose directory comes from FileDirMap. The Setup methods fill the lists and
		/// LoadResources reads them.
		/// </summary>
		public class DownloadList
		{
			public readonly List<long> characterList;
			public readonly List<long> riderList;
			public readonly List<string> effectList;
			public readonly List<string> basicEffectList;
			public readonly List<string> seList;
			public readonly List<string> animationClipList;

			/// <summary>
			/// Single-value assets where an empty string means none. SetupDeckBgm sets fever_bgm
			/// first, and SetupRoundBgm may then replace it.
			/// </summary>
			public string background;
			public string bgm;
			public string fever_bgm;

			public DownloadList()
			{
				characterList = new List<long>();
				riderList = new List<long>();
				effectList = new List<string>();
				basicEffectList = new List<string>();
				seList = new List<string>();
				animationClipList = new List<string>();

				background = string.Empty;
				bgm = string.Empty;
				fever_bgm = string.Empty;
			}

			/// <summary>
			/// Returns the instance to the state the constructor leaves, so it can be refilled.
			/// </summary>
			public void Clear()
			{
				characterList.Clear();
				riderList.Clear();
				effectList.Clear();
				basicEffectList.Clear();
				seList.Clear();
				animationClipList.Clear();

				background = string.Empty;
				bgm = string.Empty;
				fever_bgm = string.Empty;
			}

			/// <summary>
			/// Duplicates are ignored; Contains scans the whole list each time, as in the other Add
			/// methods below.
			/// </summary>
			public void AddCharacter(long id)
			{
				if (!characterList.Contains(id))
				{
					characterList.Add(id);
				}
			}

			public void AddRider(long id)
			{
				if (!riderList.Contains(id))
				{
					riderList.Add(id);
				}
			}

			public void AddEffect(string id)
			{
				if (!effectList.Contains(id))
				{
					effectList.Add(id);
				}
			}

			public void AddBasicEffect(string fileName)
			{
				if (!basicEffectList.Contains(fileName))
				{
					basicEffectList.Add(fileName);
				}
			}

			public void AddSe(string id)
			{
				if (!seList.Contains(id))
				{
					seList.Add(id);
				}
			}

			public void AddAnimationCip(string id)
			{
				if (!animationClipList.Contains(id))
				{
					animationClipList.Add(id);
				}
			}
		}

		public BattleBatchAssetLoader()
			: base()
		{
		}

		/// <summary>
		/// Container that every load callback writes into. OnLoadByPreload replaces it,
		/// OnLoadByRoundStart adopts the one passed in, and SetupEffect reads effect objects from
		/// it.
		/// </summary>
		public BattleLoadedAssets battleLoadedAssets { get; set; }

		/// <summary>
		/// Returns null only for a key with no entry in PreloadEffectsMap.
		/// </summary>
		public static string GetPreloadEffectId(PreloadEffectKey key)
		{
			string effectID = null;
			PreloadEffectsMap.TryGetValue(key, out effectID);
			return effectID;
		}

		/// <summary>
		/// プロジェクト名を取得
		/// </summary>
		/// <remarks>
		/// このメソッドはこのクラスのあるファイルにのみ依存
		/// </remarks>
		private static string GetProjectName(string fileName)
		{
			// An unlisted name logs an error and uses the file name itself as the directory, so a
			// name X resolves to directory X.
			var project = string.Empty;
			if (!FileDirMap.TryGetValue(fileName, out project))
			{
				Debug.LogError("file :" + fileName + "'s directory is not defined.");
				project = fileName;
			}
			return project;
		}

		public static bool InCommonAdxBundle(string cueName)
		{
			// Exact, case-sensitive match against the names in CommonAdxFileList.
			return CommonAdxFileList.Exists(name => cueName == name);
		}

		private const string PreloadBGMBundle = "BGM_Battle";
		private static string GetAdxBundleName(string cueName)
		{
			// For example, BGM9998 resolves to BGM_Battle, while BGM12 resolves to a bundle named
			// BGM12.
			return InCommonAdxBundle(cueName) ? PreloadBGMBundle : cueName;
		}

		public static string GetPreloadSEId(PreloadSEKey key)
		{
			string seID = null;
			PreloadSEs.TryGetValue(key, out seID);
			return seID;
		}

		public static string GetPreloadAnimationClipId(PreloadAnimationClipKey key)
		{
			string animationClipID = null;
			PreloadAnimationClips.TryGetValue(key, out animationClipID);
			return animationClipID;
		}

		/// <summary>
		/// Returns string.Empty rather than null for an id with no mapped effect, and callers
		/// compare against string.Empty to skip it.
		/// </summary>
		public static string GetAbilityEffectName(AbilityDetail.EffectId id)
		{
			if (AbilityEffectsMap.ContainsKey(id))
			{
				return AbilityEffectsMap[id];
			}

			return string.Empty;
		}

		public override void Initialize(Hashtable sceneParams)
		{
			// Base setup runs first; OnInitialize then chooses the load path.
			base.Initialize(sceneParams);

			OnInitialize(sceneParams);
		}

		protected virtual void OnInitialize(Hashtable sceneParams)
		{
			// The presence of the Assets key alone selects the path that reuses an existing
			// container; without that key the full preload runs and builds everything anew.
			if (sceneParams.ContainsKey("Assets"))
			{
				OnLoadByRoundStart(sceneParams);
			}
			else
			{
				OnLoadByPreload(sceneParams);
			}
		}

		/// <summary>
		/// 必ず使うスプライトスタジオのアニメーションを登録しておく
		/// </summary>
		/// <remarks>
		/// 他のメソッドで参照しているから消さないこと。
		/// </remarks>
		private void LoadSpriteStudioAnimation()
		{
			foreach (var map in UsedSSPrefabs)
			{
				var projectName = map.project;
				var fileName    = map.name;

				AddPreloadSpriteStudio(projectName, fileName, obj =>
					battleLoadedAssets.AddEffect(fileName, obj));
			}
		}

		private void LoadEffectPrefabs()
		{
			foreach (var item in PreloadEffectsMap)
			{
				var fileName = item.Value;

				//BattleEffects以下のエフェクトに関してはディレクトリ指定の必要がない
				if (item.Key <= PreloadEffectKey.ContainerRainbow)
				{
					// The first eight enum values, LargeExplosion through ContainerRainbow, take
					// this branch. container_rainbow loads here, so it needs no FileDirMap entry.
					AddPreloadBattleEffectPrefab(fileName, obj =>
						battleLoadedAssets.AddEffect(fileName, obj));
				}
				else
				{
					// Later keys resolve their directory first; for example, RivalCutInEffect
					// loads from RivalCutIn and RiderDisapearEffect loads from RiderAppearEffect.
					var projectName = GetProjectName(fileName);
					AddPreloadEffectPrefab(projectName, fileName, obj =>
						battleLoadedAssets.AddEffect(fileName, obj));
				}
			}
		}

		/// <summary>
		/// Registers one load request per DownloadList entry, each with a callback that stores the
		/// result in battleLoadedAssets under the same name or id it was requested with. Only the
		/// list decides what is requested, so both load paths finish their Setup calls before
		/// calling this.
		/// </summary>
		protected void LoadResources(DownloadList downloadList)
		{
			foreach (var unitData in downloadList.characterList)
			{
				var resourceId = unitData;
				AddPreloadChara3DModel(resourceId, obj =>
					battleLoadedAssets.AddCharacter(resourceId, obj));
			}

			foreach (var id in downloadList.riderList)
			{
				var resourceUnitId = id;
				// Rider sprites are stored under the deck_{id} key, so readers must build the same
				// key from RiderDeckSpriteFormat.
				AddPreloadCharaDeckSprite(resourceUnitId, sprite =>
					battleLoadedAssets.AddSprite(string.Format(RiderDeckSpriteFormat, resourceUnitId), sprite));
			}

			foreach (var item in downloadList.effectList)
			{
				var effectName = item;
				// effectList names load as battle-effect prefabs without any directory lookup.
				AddPreloadBattleEffectPrefab(effectName, obj =>
				{
					Debug.Log("loaded effectPrefab: " + effectName);
					battleLoadedAssets.AddEffect(effectName, obj);
				});
			}

			foreach (var fileName in downloadList.basicEffectList)
			{
				// basicEffectList names go through FileDirMap; an unmapped name logs an error and
				// loads from a directory of its own name.
				var projectName = GetProjectName(fileName);
				var res = fileName;
				AddPreloadEffectPrefab(projectName, fileName, obj =>
				{
					Debug.Log("loaded effectPrefab: " + projectName + "/" + res);
					battleLoadedAssets.AddEffect(res, obj);
				});
			}

			// An empty background name means the round has none, so no background is requested.
			if (downloadList.background != string.Empty)
			{
				AddPreloadBattleBg(downloadList.background, obj =>
					battleLoadedAssets.Background = obj);
			}

			if (downloadList.bgm != string.Empty)
			{
				var cueName = downloadList.bgm;
				// A cue in the common list resolves to BGM_Battle, so this request loads the
				// shared bundle, while BgmCueName records which cue to play from it.
				var bundleName = GetAdxBundleName(cueName);

				AddPreloadAdxBgm(bundleName, data =>
				{
					battleLoadedAssets.BgmPlayData = data;
					battleLoadedAssets.BgmCueName = cueName;
				});
			}

			// An explicit fever cue from the deck or the round wins; otherwise BGM9999 is used as
			// the default.
			if (!string.IsNullOrEmpty(downloadList.fever_bgm))
			{
				var cueName = downloadList.fever_bgm;
				var bundleName = GetAdxBundleName(cueName);

				AddPreloadAdxBgm(bundleName, data =>
				{
					battleLoadedAssets.FeverBgmPlayData = data;
					battleLoadedAssets.FeverBgmCueName = cueName;
				});
			}
			else 
			{
				// BGM9999 is listed in CommonAdxFileList, so the else branch runs and only the cue
				// name is set. The if branch requests it separately, with a warning, only when the
				// common list does not contain it.
				var cueName = "BGM9999";
				if (!InCommonAdxBundle(cueName))
				{
					var bundleName = GetAdxBundleName(cueName);
					Debug.LogWarning("Default Fever BGM[" + cueName + "] is not contained by " + PreloadBGMBundle + ".zip");
					AddPreloadAdxBgm(bundleName, data =>
					{
						battleLoadedAssets.FeverBgmPlayData = data;
						battleLoadedAssets.FeverBgmCueName = cueName;
					});
				}
				else
				{
					// FeverBgmPlayData is left unset here; this cue's data sits in the BGM_Battle
					// bundle that OnLoadByPreload requests into CommonBgmPlayData.
					battleLoadedAssets.FeverBgmCueName = cueName;
				}
			}

			foreach (var animationClipData in downloadList.animationClipList)
			{
				var clipName = animationClipData;
				AddPreloadAnimationClip(clipName, clip =>
					battleLoadedAssets.AddAnimationClip(clipName, clip));
			}
		}

		/// <summary>
		/// Level at which SetupBufEffectsCombo looks up a combo's special skill.
		/// </summary>
		private const int ComboSpecialSkillLevel = 1;

		/// <summary>
		/// Round-dependent entries shared by both paths. Each caller runs SetupDeckBgm before this,
		/// so a non-empty round fever BGM overrides the deck's.
		/// </summary>
		private void SetupByRound(Round round, DownloadList list)
		{
			SetupSpecialActionBufEffects(round, list);
			SetupEnemies(round, list);
			SetupBackground(round, list);
			SetupRoundBgm(round, list);
		}

		/// <summary>
		/// Full load. Creates a new container and installs the EffectMap objects before any Setup
		/// call. Loads the few Resources prefabs directly, registers the fixed asset sets, then
		/// builds and loads the per-battle DownloadList.
		/// </summary>
		protected void OnLoadByPreload(Hashtable sceneParams)
		{
			SmartBeat.SmartBeat.leaveBreadcrumb("Battle Start to loading assets ...");

			battleLoadedAssets = new BattleLoadedAssets();

			var deck    = sceneParams[ "Deck" ] as Deck;
			var effects = sceneParams[ "EffectMap" ] as Dictionary<string, EffectObject>;
			// Must come before the Setup calls below, because SetupEffect, SetupEffectCombo and
			// PickupRelatedEffect resolve names through these objects.
			battleLoadedAssets.SetEffectObjects(effects);

			var start = sceneParams["BattleStart"] as ResponseBattleStart;

			//
			// 基本リソース
			//

			SmartBeat.SmartBeat.leaveBreadcrumb("Battle Adding basic resources .");

			// Resources.Load returns these synchronously from the Resources folder, unlike the
			// AddPreload requests, which deliver their results through callbacks.
			battleLoadedAssets.BattleBG            = Resources.Load<GameObject>( "Prefab/UI/Parts/BattleBG" );
			battleLoadedAssets.BattleBGPlaneAlpha  = Resources.Load<GameObject>( "Prefab/UI/Parts/planeTrance" );
			battleLoadedAssets.CardAnimation       = Resources.Load<GameObject>( "Prefab/UI/Parts/cardAnimation" );
			battleLoadedAssets.CardAnimationSync   = Resources.Load<GameObject>( "Prefab/UI/Parts/cardAnimationSync" );
			battleLoadedAssets.RivalCutIn 		   = Resources.Load<GameObject>( "Prefab/Battle/RaivalCutIn" );

			AddPreloadPrafabCarrier("rid_carrier", obj =>
				battleLoadedAssets.SetCarrier(obj));

			// The shared bundle holding the CommonAdxFileList cues; LoadResources relies on it
			// when the default fever cue is used.
			AddPreloadAdxBgm(PreloadBGMBundle, data =>
				battleLoadedAssets.CommonBgmPlayData = data);

			LoadSpriteStudioAnimation();
			LoadEffectPrefabs();

			foreach (var item in PreloadSEs)
			{
				var id = item.Value;
				AddPreloadAdxSe(id, adxPlayData => battleLoadedAssets.AddAdx(id, adxPlayData));
			}

			foreach (var item in PreloadAnimationClips)
			{
				var id = item.Value;
				AddPreloadAnimationClip(id, clip => battleLoadedAssets.AddAnimationClip(id, clip));
			}

			// Requests the ten round-number textures, round_num0 to round_num9. name is computed
			// inside each iteration, so each callback stores under its own name rather than
			// reading the shared loop index.
			for (int index = 0; index < 10; ++index)
			{
				var name = string.Format(RoundTexFormat, index);
				AddPreloadSSTexture2D(RoundPath, name, tex => battleLoadedAssets.AddTexture(name, tex));
			}

			var list = new DownloadList();

			//
			// キャラクター
			//

			SmartBeat.SmartBeat.leaveBreadcrumb("Battle Pick up character resources ...");

			// SetupDeckBgm must run before SetupByRound so that a non-empty round fever BGM can
			// replace the deck's. The other calls only add deduplicated entries, so their order
			// does not change which assets are listed.
			SetupCommonEffects   ( list );
			SetupGuildBufEffects ( start.guild_buf_ability_ids, list );
			SetupDeckBgm         ( deck, list );
			SetupRiders          ( deck, list );
			SetupSupports        ( start.supports, list );
			SetupByRound         ( start.round, list );

			// エフェクト

			SmartBeat.SmartBeat.leaveBreadcrumb("Battle Adding character resources .");

			LoadResources( list );

			SmartBeat.SmartBeat.leaveBreadcrumb("Battle asset request completed.");
		}

		/// <summary>
		/// Adds the status effect files that are always needed; HealEffect and AutoRecover both
		/// give status_life_heal, which is stored only once.
		/// </summary>
		private void SetupCommonEffects( DownloadList downloadList )
		{
			foreach (var effectId in PreloadCommonAbilities)
			{
				downloadList.AddBasicEffect(GetAbilityEffectName(effectId));
			}
		}

		/// <summary>
		/// Round-start path. Reuses the container passed under Assets, whose effect objects are
		/// already installed, and adds entries to the list passed under DownloadList. A missing
		/// container logs an error and loads nothing; a deck or round adds entries only when it is
		/// present.
		/// </summary>
		private void OnLoadByRoundStart(Hashtable sceneParams)
		{
			var assets = sceneParams[ "Assets" ] as BattleLoadedAssets;
			if (assets == null)
			{
				Debug.LogError("Assets is not found.");
				return;
			}

			battleLoadedAssets = assets;

			var list  = sceneParams[ "DownloadList" ] as DownloadList;
			var deck  = sceneParams[ "Deck" ] as Deck;
			var round = sceneParams[ "Round" ] as Round;

			// When a deck is present, fever_bgm is reset from the deck before the round may
			// override it.
			if (deck != null)
			{
				SetupDeckBgm(deck, list);
			}

			if (round != null)
			{
				SetupByRound(round, list);
			}

			LoadResources(list);
		}

		public BattleLoadedAssets GetBattleLoadedAssets()
		{
			return battleLoadedAssets;
		}

		/// <summary>
		/// 副スキルをチェインで辿ってAbilityをリスト化
		/// </summary>
		private void SetAssistSkillAbilityList(SpecialSkill spSkill, List<Ability> abilityList)
		{
			// Follows chain_special_skill_id and chain_special_skill_level from the given skill.
			// The check runs before the increment, so at most nine skills are visited: the tenth
			// pass sees chainCount 9, logs and stops, which also ends a chain that loops back on
			// itself. A null start, or a next skill that is not found, ends the walk.
			var chainCount = 0;
			var spSkillN = spSkill;
			while (spSkillN != null)
			{
				if (chainCount++ > 8)
				{
					Debug.LogError("ChainCount exceeds MaxChainCount[" + 8 + "]!");
					break;
				}

				// Only type 3 contributes an assist ability, and an assist id with no Ability row
				// is skipped.
				if (spSkillN.special_skill_type == 3)
				{
					var ability = Data.Ability.GetByKey(spSkillN.assist_ability_id);
					if (ability != null)
					{
						abilityList.Add(ability);
					}
				}

				spSkillN = Data.SpecialSkill.GetByIDAndLevel(spSkillN.chain_special_skill_id,
					spSkillN.chain_special_skill_level);
			}
		}

		private void SetupSpecialActionBufEffects(Round round, DownloadList downloadList)
		{
			// Both lists must be present. If either is null, nothing is added, including the
			// cut-in and notice effects that only read enemy_tactics.
			if (round.enemy_tactics == null)
			{
				return;
			}
			if (round.special_actions == null)
			{
				return;
			}

			foreach (var enemyTactic in round.enemy_tactics)
			{
				// One matching tactic is enough because the effect is added by name; break stops
				// the scan early.
				if (enemyTactic.IsPlayCutIn())
				{
					downloadList.AddBasicEffect(SpecialActionEnemyCutInName);
					break;
				}
			}

			foreach (var enemyTactic in round.enemy_tactics)
			{
				if (enemyTactic.notice_effect_play_time > 0)
				{
					downloadList.AddBasicEffect(SpecialActionNoticeEffectName);
					break;
				}
			}

			foreach (var specialAction in round.special_actions)
			{
				// Type 3 special actions carry an assist ability whose level-1 details name buff
				// effects; details with no mapped effect return string.Empty and are skipped.
				if (specialAction.special_action_type == 3)
				{
					var ability = Data.Ability.GetByKey(specialAction.assist_ability_id);
					if (ability != null)
					{
						var details = ability.GetAbilityDetail(1);
						foreach (var abilityDetail in details)
						{
							var effectName = GetAbilityEffectName((AbilityDetail.EffectId)abilityDetail.effect_id);
							if (effectName != string.Empty)
							{
								downloadList.AddBasicEffect(effectName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A null array means there are no guild buffs. Each ability that is found adds the mapped
		/// effect files of its level-1 details, and unknown ids are skipped.
		/// </summary>
		private void SetupGuildBufEffects(long[] guildBufAbilityIds, DownloadList downloadList)
		{
			if (guildBufAbilityIds == null)
			{
				return;
			}
			foreach (var abilityId in guildBufAbilityIds)
			{
				var ability = Data.Ability.GetByKey(abilityId);
				if (ability != null)
				{
					var details = ability.GetAbilityDetail(1);
					foreach (var abilityDetail in details)
					{
						var effectName = GetAbilityEffectName((AbilityDetail.EffectId)abilityDetail.effect_id);
						if (effectName != string.Empty)
						{
							downloadList.AddBasicEffect(effectName);
						}
					}
				}
			}
		}

		/// <summary>
		/// For each deck rider, registers its model, deck sprite, attack effects and buff effects.
		/// It then collects the combos that the deck's units form and registers each combo's effect
		/// and special-skill buffs.
		/// </summary>
		private void SetupRiders(Deck deck, DownloadList downloadList)
		{
			foreach (var rider in deck.Riders)
			{
				if (rider == null) continue;
				//リソース登録
				downloadList.AddCharacter(rider.resource_unit_id);
				downloadList.AddRider(rider.resource_unit_id);

				//エフェクト登録;
				var effect = Data.UnitEffect.GetByKey(rider.unit.resource_unit_id);
				// A unit without a UnitEffect row skips attack effects but still gets the buff
				// effects below. There the fourth ability id is the growth ability only when
				// HasDliver and IsSelectDliverGrowthTree both hold; otherwise it is 0, which
				// SetupBufEffects skips.
				if (effect != null)
				{
					SetupEffect(effect, downloadList);
				}

				//ユニット基礎能力登録
				SetupBufEffects(new long[]{rider.unit.ability_id, rider.unit.leader_ability_id, rider.unit.ability_id_2, rider.unit.HasDliver() && rider.IsSelectDliverGrowthTree() ? rider.GetDliverGrowth().ability_id : 0}, rider.unit.HasBattleStyleEx() ? Data.ExtraAction.GetByKey(rider.unit.battle_style_ex).ToArray() : null,
					rider.GetEmblems().ToArray(),
					rider.GetSpecialSkill(), downloadList);
			}

			//ユニットを取得
			var unitList = new List<Unit>();
			foreach (var rider in deck.Riders)
			{
				// This pass also skips riders whose unit is null, because only units feed the
				// combo lookup.
				if (rider == null || rider.unit == null) continue;
				unitList.Add (rider.unit);
			}

			//コンボで存在するキャラクターを取得
			var comboUnitIds = new List<int>();
			// comboUnitIds receives the combo ids the collected units form; each id is then passed
			// to SetupEffectCombo and SetupBufEffectsCombo.
			Data.ComboMember.GetComboIdsByUnits (
				unitList
				, comboUnitIds
				, null
            );

			foreach (var comboId in comboUnitIds)
			{
				SetupEffectCombo(comboId, downloadList);
				SetupBufEffectsCombo (comboId, downloadList);
			}
		}

		private void SetupDeckBgm(Deck deck, DownloadList downloadList)
		{
            // A deck with no current BGM clears fever_bgm to empty, which LoadResources treats as
            // no fever cue, falling back to BGM9999 unless the round supplies one.
            var bgm = deck.GetCurrentBgm ();
            downloadList.fever_bgm = (bgm != null) ? string.Format(DeckBgmFormat, bgm.id) : string.Empty;
		}

		private void SetupEnemies(Round round, DownloadList downloadList)
		{
			// Each enemy adds its model, its attack effects, the effect of its single AbilityId
			// and, for a GVG rival, the raid appearance effect. Unlike riders, enemies get no deck
			// sprite.
			foreach (var roundUnit in round.round_units)
			{
				if (roundUnit == null) continue;
				downloadList.AddCharacter(roundUnit.unit.resource_unit_id);

				var effect = Data.UnitEffect.GetByKey(roundUnit.unit.resource_unit_id);
				if (effect != null)
				{
					SetupEffect(effect, downloadList);
				}

				// Only one ability id is passed, with no extra actions, emblems or special skill,
				// so the assist chain walk starts at null and adds nothing.
				SetupBufEffects(new long[] {roundUnit.AbilityId }, null, null, null, downloadList);

				if (roundUnit.IsGvgRival())
				{
					downloadList.AddBasicEffect(GVGRivalApperName);
				}
			}
		}

		private void SetupSupports(Support[] supports, DownloadList downloadList)
		{
			foreach (var support in supports)
			{
				if (support == null)
					continue;

				// Supports reference units by unit_id, so the Unit row is looked up first; a
				// missing row logs an error and skips that support.
				var unit = Data.Unit.GetByKey(support.unit_id);
				if (unit == null)
				{
					Debug.LogError("[" + support.unit_id + "] is not found.");
					continue;
				}

				var resourceUnitId = unit.resource_unit_id;

				//リソース登録
				downloadList.AddCharacter(resourceUnitId);
				downloadList.AddRider(resourceUnitId);

				//エフェクト登録;
				var effect = Data.UnitEffect.GetByKey(resourceUnitId);
				if (effect != null)
				{
					SetupEffect(effect, downloadList);
				}

				// The special skill id depends on the support's limit-break state, and its level
				// comes from special_skill_level. Only ability_id and leader_ability_id count
				// here, unlike the four ids used for riders.
				var specialSkill = Data.SpecialSkill.GetByIDAndLevel(unit.GetSpecialSkillId(support.SpecialSkillLimitBreak), support.special_skill_level);
				SetupBufEffects(new long[] { unit.ability_id, unit.leader_ability_id },
								null,
								support.emblems,
								specialSkill,
								downloadList);
			}
		}

		private void SetupBackground(Round round, DownloadList downloadList)
		{
			// Copied as-is; an empty name leaves LoadResources requesting no background.
			downloadList.background = round.map_background;
		}

		private void SetupRoundBgm(Round round, DownloadList downloadList)
		{
			// bgm always follows the round, while fever_bgm changes only for a non-empty round
			// value and otherwise keeps the deck's.
			downloadList.bgm = round.map_bgm;

			if (!string.IsNullOrEmpty( round.map_fever_bgm ))
			{
				downloadList.fever_bgm = round.map_fever_bgm;
			}
		}

		/// <summary>
		/// Merges every ability detail a unit can carry: listed abilities at level 1, extra
		/// actions, emblems, and the assist abilities along its special-skill chain. It then adds
		/// the effect file each detail maps to. Zero ids and missing abilities are skipped and null
		/// or empty arrays are ignored, so two LoopEffectAUpRed details plus one LoopEffectAUpBlue
		/// detail still add only status_up_A.
		/// </summary>
		private void SetupBufEffects(long[]       ablilityIds, ExtraAction[] extraActions, UserEmblem[] emblems, SpecialSkill spSkill, DownloadList downloadList)
		{
			var spSkillAbilityList = new List<Ability>();
			SetAssistSkillAbilityList(spSkill, spSkillAbilityList);

			var abilityDetails = new List<AbilityDetail>();

			foreach (var id in ablilityIds)
			{
				var ability = (id != 0) ? Data.Ability.GetByKey(id) : null;
				if (ability == null)
					continue;
				abilityDetails.AddRange(ability.GetAbilityDetail(1));
			}

			if (extraActions != null && extraActions.Length > 0)
			{
				abilityDetails.AddRange(BattleScene.Logic.BattleRider.GetExtraActionAbilityDetails(extraActions));
			}

			if (emblems != null && emblems.Length > 0)
			{
				abilityDetails.AddRange(BattleScene.Logic.BattleRider.GetEmblemAbilityDetails(emblems));
			}

			foreach (var spSkillN in spSkillAbilityList)
			{
				if (spSkillN == null)
					continue;
				abilityDetails.AddRange(spSkillN.GetAbilityDetail(1));
			}

			foreach (var detail in abilityDetails)
			{
				var effectName = GetAbilityEffectName((AbilityDetail.EffectId)detail.effect_id);
				if (effectName != string.Empty)
				{
					downloadList.AddBasicEffect(effectName);
				}
			}
		}

		/// <summary>
		/// Walks the combo's special-skill chain at ComboSpecialSkillLevel and adds the mapped
		/// effects of its assist abilities; a combo id with no row adds nothing.
		/// </summary>
		private void SetupBufEffectsCombo(int comboId, DownloadList downloadList)
		{
			var combo = Data.Combo.GetByKey(comboId);

			if (combo != null)
			{
				var specialSkill = Data.SpecialSkill.GetByIDAndLevel(combo.special_skill_id, ComboSpecialSkillLevel);

				var spSkillAbilityList = new List<Ability>();
				SetAssistSkillAbilityList(specialSkill, spSkillAbilityList);

				var abilityDetails = new List<AbilityDetail>();
				foreach (var spSkillN in spSkillAbilityList)
				{
					if (spSkillN == null)
						continue;
					abilityDetails.AddRange(spSkillN.GetAbilityDetail(1));
				}

				foreach (var detail in abilityDetails)
				{
					var effectName = GetAbilityEffectName((AbilityDetail.EffectId)detail.effect_id);
					if (effectName != string.Empty)
					{
						downloadList.AddBasicEffect(effectName);
					}
				}
			}
		}

		/// <summary>
		/// Registers the resources of five effect objects: the three attack slots, the special
		/// attack and the appearance. A slot whose effect object is null is ignored by
		/// EntryEffectResource.
		/// </summary>
		protected void SetupEffect(UnitEffect effect, DownloadList downloadList)
		{
			EntryEffectResource(battleLoadedAssets.GetEffectObject(effect.attack_1), downloadList);
			EntryEffectResource(battleLoadedAssets.GetEffectObject(effect.attack_2), downloadList);
			EntryEffectResource(battleLoadedAssets.GetEffectObject(effect.attack_3), downloadList);
			EntryEffectResource(battleLoadedAssets.GetEffectObject(effect.special_attack), downloadList, false);
			EntryEffectResource(battleLoadedAssets.GetEffectObject(effect.appear), downloadList);
		}

		protected void SetupEffectCombo(int comboId, DownloadList downloadList)
		{
			// Zero-pads the id to four digits: combo 7 gives combo0007, while 12345 stays
			// combo12345 because PadLeft never truncates.
			var name = "combo" + comboId.ToString().PadLeft(4, '0');
			EntryEffectResource(battleLoadedAssets.GetEffectObject(name), downloadList);
		}

		/// <summary>
		/// Adds everything one effect object needs: its effect prefabs, the characters and
		/// animation clips it plays, and its camera and enemy-position clips. It then adds the
		/// related special-attack hit, hit and guard effect objects, expanding them by recursion
		/// through PickupRelatedEffect. A null object adds nothing.
		/// </summary>
		private void EntryEffectResource(EffectObject effectObject, DownloadList downloadList, bool loadSE = true)
		{
			if (effectObject == null)
			{
				return;
			}

			if (effectObject.effect != null)
			{
				foreach (var data in effectObject.effect)
				{
					var effectId = data.id;
					if (effectId.Length > 0)
					{
						// These go to effectList, so they load as battle-effect prefabs without a
						// directory lookup.
						downloadList.AddEffect(effectId);
					}
				}
			}

			foreach (var data in effectObject.character)
			{
				// A character entry counts only when it has a clip, and its id must parse as a
				// long resource id. For example, "1001" adds character 1001 and its clip, while a
				// non-numeric id logs the effect object's name and adds neither.
				if (data.animationClip.Length > 0)
				{
					long id;
					if (long.TryParse(data.id, out id))
					{
						downloadList.AddCharacter(id);
						downloadList.AddAnimationCip(data.animationClip);
					}
					else
					{
						Debug.LogError("faild parse.\nEffectObject Name : " + effectObject.name);
					}
				}
			}

			// An empty clip name means there is no camera or enemy-position animation to load.
			if (effectObject.cameraAnimeClip.Length > 0)
			{
				downloadList.AddAnimationCip(effectObject.cameraAnimeClip);
			}

			if (effectObject.enemyPosAnimeClip.Length > 0)
			{
				downloadList.AddAnimationCip(effectObject.enemyPosAnimeClip);
			}

			PickupRelatedEffect(effectObject.spAttackHitEffectObject, downloadList);
			PickupRelatedEffect(effectObject.hitEffectObject, downloadList);
			PickupRelatedEffect(effectObject.guardEffectObject, downloadList);
		}

		private void PickupRelatedEffect(List<ObjectProperty> list, DownloadList downloadList)
		{
			if (list == null)
			{
				return;
			}

			foreach (var data in list)
			{
				if (data.id.Length == 0)
					continue;

				// Each related id is resolved in the same effect-object table and expanded in
				// full, so its own related effects are added too; a null lookup result adds
				// nothing.
				var relatedEffect = battleLoadedAssets.GetEffectObject(data.id);
				EntryEffectResource(relatedEffect, downloadList);
			}
		}
	}
}
