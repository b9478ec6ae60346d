/*
 * Static lookup table that maps each SceneLabel to the settings used when that screen starts. The
 * settings are the asset bundle package to load, the Unity scene that hosts it, an optional
 * background, optional pre-download and preload script types, the header and footer menu flags and
 * a BGM id. Scenes separately maps three Unity scene names to scene types. Unknown labels yield
 * null, with an error log from the single-field getters, and unmatched label strings yield
 * SceneLabel.None.
 */
using System.Collections.Generic;
using App;
using UnityEngine;
using UI.Scene;

/// <summary>
/// All state lives in static readonly dictionaries built once when the type initializes, so no
/// setup call is needed before the getters. Data and Scenes are independent: Data names Unity
/// scenes by string, and nothing here checks those names against Scenes.
/// </summary>
public class SceneTable
{
    //アセットバンドルで利用しているシーンナンバーリスト
    public static readonly Dictionary<string, System.Type> Scenes = new Dictionary<string, System.Type>()
    {
        {"Title", typeof(TitleScene)},
        {"MainMenu", typeof(MainMenuScene)},
        {"BattleMain", typeof(BattleMainScene)},
    };

    /// <summary>
    /// Each entry sets only the properties it needs. Any property left out keeps its default:
    /// strings and types are null and both menu flags are false. Only None fills its strings with
    /// string.Empty. For example, Logo sets no bgm, so GetSceneData(SceneLabel.Logo).bgm is null.
    /// Many labels share values: most menu screens use unitySceneName MainMenu, and Battle and
    /// BattleDebug both load package Battle. The initializer calls Add for each pair, so listing a
    /// label twice throws during type initialization and every SceneTable member then fails.
    /// </summary>
    private static readonly Dictionary<SceneLabel, SceneData> Data = new Dictionary<SceneLabel, SceneData>() {
        
        //-------------------------------------------------
        // nullはここに定義しておく
        { SceneLabel.None, new SceneData()
            {
                unitySceneName = string.Empty,
                packageName = string.Empty,
                bgm = string.Empty,
                backGroundFileName = string.Empty
            }
        },
        
        //-------------------------------------------------
        //------- リソース読み込みの起動準備 --------
        //-------------------------------------------------
        // ロゴアニメーション
        { SceneLabel.Logo, new SceneData()
            {
                packageName = "Logo",
                unitySceneName = "Title",
            }
        },
        { SceneLabel.StartupWarning, new SceneData()
            {
                packageName = "StartupWarning",
                unitySceneName = "Title",
            }
        },
        // オープニング
        { SceneLabel.Opening, new SceneData()
            {
                packageName = "Opening",
                unitySceneName = "Title",
            }
        },
        // タイトル
        { SceneLabel.Title, new SceneData()
            {
                packageName = "Title",
                unitySceneName = "Title",
            }
        },

        //-------------------------------------------------
        //------- メニュー本体 --------
        //-------------------------------------------------
        // マイページ
        { SceneLabel.MyPage, new SceneData()
            {
                packageName = "MyPage",
                unitySceneName = "MainMenu",
                backGroundFileName = "Mypage_CP",
                predownloadScript = typeof(MyPageBatchAssetDownloader),
                preloadScript = typeof(MyPageBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0002",
            }
        },
        // ライダーメニュー
        { SceneLabel.Rider, new SceneData()
            {
                packageName = "Rider",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                preloadScript = typeof(RiderBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
             }
        },
        // デッキ画面
        { SceneLabel.RiderDeck, new SceneData()
            {
                packageName = "RiderDeck",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        // パワーアップ採用ライダー選択画面
        { SceneLabel.RiderPowerup, new SceneData()
            {
                packageName = "RiderPowerup",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        { SceneLabel.RiderPowerupPlay, new SceneData()
            {
                packageName = "RiderPowerupPlay",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                preloadScript = typeof(RiderPowerupPlayAssetLoader),
            }
        },
        { SceneLabel.RiderPowerupResult, new SceneData()
            {
                packageName = "RiderPowerupResult",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                bgm = "BGM0004",
            }
        },
        // 進化採用選択画面
        { SceneLabel.RiderEvolution, new SceneData()
            {
                packageName = "RiderEvolution",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        { SceneLabel.RiderEvolutionPlay, new SceneData()
            {
                packageName = "RiderEvolutionPlay",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                preloadScript = typeof(RiderEvolutionPlayAssetLoader),
            }
        },
        { SceneLabel.RiderEvolutionResult, new SceneData()
            {
                packageName = "RiderEvolutionResult",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                bgm = "BGM0004",
            }
        },
        // 売却画面
        { SceneLabel.RiderSell, new SceneData()
            {
                packageName = "RiderSell",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        // エンブレム作成画面
        { SceneLabel.RiderEmblemCreate, new SceneData()
            {
                packageName = "RiderEmblemCreate",
                unitySceneName = "MainMenu",
                preloadScript = typeof(EmblemCreateBatchAssetLoader),
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        // エンブレム装着画面
        { SceneLabel.RiderEmblemEquip, new SceneData()
            {
                packageName = "UnitEmblemEquip",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        // ライダー最大強化選択画面
        { SceneLabel.RiderDliverEnhance, new SceneData()
            {
                packageName = "RiderDliverEnhance",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        { SceneLabel.RiderDliverEnhancePlay, new SceneData()
            {
                packageName = "RiderDliverEnhancePlay",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                preloadScript = typeof(RiderDliverEnhancePlayAssetLoader),
            }
        },
        { SceneLabel.RiderDliverEnhanceResult, new SceneData()
            {
                packageName = "RiderDliverEnhanceResult",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                bgm = "BGM0004",
            }
        },
        // 特殊能力強化選択画面
        { SceneLabel.RiderSpecialSkillEvolution, new SceneData()
            {
                packageName = "RiderSpecialSkillEvolution",
                unitySceneName = "MainMenu",
                backGroundFileName = "Rider_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0004",
            }
        },
        { SceneLabel.RiderSpecialSkillEvolutionPlay, new SceneData()
            {
                packageName = "RiderSpecialSkillEvolutionPlay",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                preloadScript = typeof(RiderSpecialSkillEvolutionPlayAssetLoader),
            }
        },
        { SceneLabel.RiderSpecialSkillEvolutionResult, new SceneData()
            {
                packageName = "RiderSpecialSkillEvolutionResult",
                backGroundFileName = "Rider_CP",
                unitySceneName = "MainMenu",
                preloadScript = typeof(RiderBatchAssetLoader),
                bgm = "BGM0004",
            }
        },
        // ガシャメニュー
        { SceneLabel.Gasha, new SceneData()
            {
                packageName = "Gasha",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0005",
            }
        },
        // ガシャプレイ画面
        { SceneLabel.GashaPlay, new SceneData()
            {
                packageName = "GashaPlay",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
                preloadScript = typeof(GashaPlayBatchAssetLoader),
            }
        },
        // 限定ガシャプレイ画面
        { SceneLabel.GashaBoxPlay, new SceneData()
            {
                packageName = "GashaBoxPlay",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
                preloadScript = typeof(GashaPlayBatchAssetLoader),
            }
        },
        // ガシャエクスプレス
        { SceneLabel.GachaExpress, new SceneData()
            {
                packageName = "GachaExpress",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
            }
        },
        // ガシャ結果画面
        { SceneLabel.GachaResult, new SceneData()
            {
                packageName = "GachaResult",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
            }
        },
        // 出撃選択画面
        { SceneLabel.QuestSelect, new SceneData()
            {
                packageName = "QuestSelect",
                unitySceneName = "MainMenu",
                backGroundFileName = "Quest_CP",
                preloadScript = typeof(QuestSelectBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0003",
            }
        },
        // ADVメニュー
        { SceneLabel.Adv, new SceneData()
            {
                packageName = "Adv",
                unitySceneName = "MainMenu",
            }
        },
        // パトロール画面
        { SceneLabel.Patrol, new SceneData()
            {
                packageName = "Patrol",
                unitySceneName = "MainMenu",
                backGroundFileName = "Mypage_CP",
                preloadScript = typeof(PatrolBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = true,
            }
        },
        // 機能画面
        { SceneLabel.Feature, new SceneData()
            {
                packageName = "Feature",
                unitySceneName = "MainMenu",
                backGroundFileName = "Mypage_CP",
                preloadScript = typeof(FeatureBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = false,
                bgm = "BGM0003",
            }
        },
        // ショップ画面
        { SceneLabel.Shop, new SceneData()
            {
                packageName = "Shop",
                unitySceneName = "MainMenu",
                backGroundFileName = "Gasya_CP",
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0005",
            }
        },
        // その他画面
        { SceneLabel.Other, new SceneData()
            {
                packageName = "Other",
                unitySceneName = "MainMenu",
                backGroundFileName = "Other_CP",
                preloadScript = typeof(OtherBatchAssetLoader),
                isHeaderMenu = true,
                isFooterMenu = true,
                bgm = "BGM0006",
            }
        },
         // クエストADVステージ
        { SceneLabel.AdvStage, new SceneData()
            {
                packageName = "AdvStage",
                unitySceneName = "MainMenu",
            }
        },
        //-------------------------------------------------
        //------- タイトル --------
        //-------------------------------------------------
        //アセットダウンロード
        { SceneLabel.LoadAll, new SceneData()
            {
                packageName = "LoadAll",
                unitySceneName = "Title",
                predownloadScript = typeof(LoadAllBatchAssetDownloader),
            }
        },
        
        //-------------------------------------------------
        //------- チュートリアル --------
        //-------------------------------------------------
        { SceneLabel.Tutorial, new SceneData()
            {
                packageName = "Tutorial",
                unitySceneName = "MainMenu",
                preloadScript = typeof(TutorialBatchAssetLoader),
                isHeaderMenu = false,
                isFooterMenu = false,
            }
        },

        //-------------------------------------------------
        //------- バトル --------
        //-------------------------------------------------
        // バトル準備ステージ
        { SceneLabel.BattlePreload, new SceneData()
            {
                packageName = "BattlePreload",
                unitySceneName = "MainMenu",
                bgm = "BGM0003",
            }
        },
        // バトルステージ
        { SceneLabel.Battle, new SceneData()
            {
                packageName = "Battle",
                unitySceneName = "BattleMain",
                preloadScript = typeof(BattleBatchAssetLoader),
            }
        },
        // 結果画面
        { SceneLabel.Result, new SceneData()
            {
                packageName = "Result",
                unitySceneName = "Battle",
            }
        },

        //デバッグ用バトルステージ
        { SceneLabel.BattleDebug, new SceneData()
            {
                packageName = "Battle",
                unitySceneName = "BattleResource",
            }
        },
    };
    
    // ---------------------------------------------------
    // public

    //シーンデータ
    public class SceneData
    {
        /// <summary>
        /// The package need not match the label name: RiderEmblemEquip loads UnitEmblemEquip.
        /// </summary>
        public string packageName { get; set; } //ロードするアセットバンドル名
        /// <summary>
        /// Every entry sets this; the startup screens share Title and the menu screens share
        /// MainMenu.
        /// </summary>
        public string unitySceneName { get; set; } //ユニティシーン名
        /// <summary>
        /// Left null when an entry names no background, such as Title or Battle. The values used
        /// are Mypage_CP, Rider_CP, Gasya_CP, Quest_CP and Other_CP.
        /// </summary>
        public string backGroundFileName { get; set; } //背景を切り替える場合設定
        /// <summary>
        /// Only MyPage and LoadAll set this. It holds a Type, not an instance.
        /// </summary>
        public System.Type predownloadScript { get; set; } //事前ダウンロードシーンで利用するアセット
        /// <summary>
        /// Several labels share one loader type. GashaPlay and GashaBoxPlay both use
        /// GashaPlayBatchAssetLoader, and Rider and RiderSpecialSkillEvolutionResult both use
        /// RiderBatchAssetLoader.
        /// </summary>
        public System.Type preloadScript { get; set; } //事前ロードシーンで利用するアセット
        /// <summary>
        /// False unless set, so the Play and Result screens, which leave it out, have it false, as
        /// do Tutorial and the startup screens.
        /// </summary>
        public bool isHeaderMenu { get; set; } //開始時に、ヘッダーメニューを表示
        /// <summary>
        /// Feature is the one entry that turns the header on while leaving the footer off.
        /// </summary>
        public bool isFooterMenu { get; set; } //開始時に、フッターメニューを表示
        /// <summary>
        /// Null where unset, as on the Play screens, Adv and Battle, and string.Empty only for
        /// None.
        /// </summary>
        public string bgm { get; set; } //開始時に、背景音楽を流す
    }

    /// <summary>
    /// Returns the shared SceneData instance rather than a copy. Its setters are public, so a
    /// caller that changes a property changes it for every later lookup of that label.
    /// </summary>
    public static SceneData GetSceneData(SceneLabel sceneLabel)
    {
        // A label the enum defines but Data lacks takes the null path just like any other unknown
        // value.
        if (Data.ContainsKey(sceneLabel))
        {
            return Data[sceneLabel];
        }

        // Unlike the single-field getters, this path logs nothing. GetSceneData(SceneLabel.None)
        // still returns an entry with empty strings, so callers can tell None apart from an
        // unlisted label.
        return null;
    }
    
    /// <summary>
    /// Fails the same way as GetSceneData but logs an error first, so a null result with no log
    /// means a known label.
    /// </summary>
    public static string GetPackageName(SceneLabel sceneLabel)
    {
        if (Data.ContainsKey(sceneLabel))
        {
            return Data[sceneLabel].packageName;
        }

        // The label is concatenated through its ToString, so the log names the enum member, for
        // example Error GetPackageName eSceneLabel : Shop.
        Debug.LogError("Error GetPackageName eSceneLabel : " + sceneLabel);
        return null;
    }

    public static string GetUnitySceneName(SceneLabel sceneLabel)
    {
        if (Data.ContainsKey(sceneLabel))
        {
            // Every entry sets unitySceneName, so a known label gives a non-null name, with None
            // giving string.Empty.
            return Data[sceneLabel].unitySceneName;
        }

        Debug.LogError("Error GetUnitySceneName eSceneLabel : " + sceneLabel);
        return null;
    }
    
    public static string GetBackGroundFileName(SceneLabel sceneLabel)
    {
        if (Data.ContainsKey(sceneLabel))
        {
            // A known label with no background returns null silently, the same value the
            // unknown-label path returns after logging.
            return Data[sceneLabel].backGroundFileName;
        }

        Debug.LogError("Error GetBackGroundFileName eSceneLabel : " + sceneLabel);
        return null;
    }

    //in    sceneLabelString  シーンラベル文字列
    //out   ret SceneLabel    シーンラベル ex. Hoge -> SceneLabel.Hoge
    public static SceneLabel GetUnitySceneLabel(string sceneLabelString)
    {       
        // Linear scan over Data's keys comparing ToString output with ==, so matching is exact and
        // case-sensitive: Shop finds SceneLabel.Shop but shop does not. An unmatched string walks
        // all 41 keys, and labels with no entry in Data are never found.
        foreach (SceneLabel value in Data.Keys)
        {
            if (value.ToString() == sceneLabelString)
            {
                // Because None is itself a key, the string None returns SceneLabel.None, the same
                // value as a failed match.
                return value;
            }
        }
        
        //異常
        return SceneLabel.None;
    }

}
