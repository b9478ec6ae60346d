/*
 * Shows the player's level-up result after a battle. Start creates the "levelup" SpriteStudio
 * effect under ssRoot and keeps it hidden. SetData works out the previous and current level rows
 * from the user's EXP, then either finishes at once or plays the effect and a sound. When the
 * effect ends, UpdateView fills the level and parameter texts and shows the panel. The callback
 * stored by SetData runs from SetData when no level was gained, or from OnClickOk after the panel
 * appears. SetData uses levelUpSS, so Start must run first, and Destroy nulls the references
 * before removing the GameObject.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using BattleScene;
using BattleScene.Logic;
using GameApp = App;
using SmokeTest;
using App.Model;

/// <summary>
/// 結果画面挿入のレベルアップパラメータ更新演出
/// </summary>
public class BattleEffectLevelUpParam : MonoBehaviour
{
    [SerializeField]
    GameObject contents;
    [SerializeField]    
    GameObject ssRoot;
    GameObject prefabLevelUpSS;
    Script_SpriteStudio_Root levelUpSS;
    [SerializeField]
    Text levelText;
    [SerializeField]
    Text[] nowParamTexts;
    [SerializeField]
    Text[] prevParamTexts;
    [SerializeField]
    GameObject[] arrows;
    [SerializeField]
    GameObject[] upIcons;

    GameApp.Model.Level nowLevel;
    GameApp.Model.Level prevLevel;

    System.Action OnComplete;

    /// <summary>
    /// パラメータ更新タイプ
    /// </summary>
    enum ParamType { AP, DeckCost, SummonPoint, Follow }

    /// <summary>
    /// 初期化
    /// </summary>
    void Start()
    {
        contents.SetActive(false);
        prefabLevelUpSS = BattleResourceManager.Instance.GetLoadedAssets().GetEffect("levelup");
        BattleAssert.UnexpectedCheck(prefabLevelUpSS);
        var effect = Instantiate(prefabLevelUpSS);
        effect.transform.SetParent(ssRoot.transform);
        effect.transform.localScale = Vector2.one;
        effect.transform.localPosition = Vector3.zero;
        levelUpSS = effect.GetComponent<Script_SpriteStudio_Root>();
        
        // Keeps the effect hidden until SetData reveals it for an actual level gain.
        levelUpSS.HideSetForce(-1, true, true);
    }

    /// <summary>
    /// EXPの変化に合わせてレベルアップの演出を行う
    /// </summary>
    public void SetData(BattleUserState userState, Action action)
    {
        var preExp = userState.Constant.PrevExp;
        var exp = userState.Constant.User.exp;
        prevLevel = GetRoundLevel(preExp);
        nowLevel = GetRoundLevel(exp);

        OnComplete = action;

        // レベルが更新していない場合の対応
        if (prevLevel.level >= nowLevel.level)
        {
            // An equal level, such as EXP rising within the same level, ends here without the
            // effect or the panel, so the caller continues at once.
            if (OnComplete != null) OnComplete();
            return;
        }

        // テキストと表示中にしてからアニメーションを開始する。
        levelUpSS.HideSetForce(-1, false,true);

        levelUpSS.AnimationPlay(0, 1);
        // アニメ終了でupdate
        levelUpSS.FunctionPlayEnd = (root, obj) =>
        {
            // Runs when the effect finishes, so the parameter panel appears only after the
            // animation.
            root.AnimationStop();
            UpdateView();
            return true;
        };

        BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleLevelupParam);
    }

    /// <summary>
    /// 表示更新
    /// </summary>
    public void UpdateView()
    {        
        // プレイヤーレベルの更新
        levelText.text = nowLevel.level.ToString();
        
        // Each ParamType value, 0 to 3, is also an index into nowParamTexts, prevParamTexts,
        // arrows and upIcons, so each array needs four entries in enum order.
        foreach (ParamType type in Enum.GetValues(typeof(ParamType)))
        {
            int prev = GetTypeValue(type, prevLevel);
            int now = GetTypeValue(type, nowLevel);
            prevParamTexts[(int)type].text = prev.ToString();
            // Only a parameter that increased shows its new value, arrow and up icon. For example,
            // AP going from 30 to 32 shows both numbers, while an unchanged deck cost shows only
            // the previous value.
            if (prev < now)
            {                
                nowParamTexts[(int)type].text = now.ToString();                
                SwitchParam(type, true);
            }
            else
            {
                SwitchParam(type, false);
            }
        }
        contents.SetActive(true);

        // TS用にボタンコンポーネントが使用できないので呼び出しルールを変更
        SmokeTestManager.GetInstance("SmokeTest").TrySimple(() => OnClickOk(), 2.0f);
    }

    /// <summary>
    /// レベルから該当の値を取得
    /// </summary>
    private int GetTypeValue(ParamType type, GameApp.Model.Level level)
    {
        switch (type)
        {
            case ParamType.AP:
                return level.max_action_point;

            case ParamType.DeckCost:
                return level.max_deck_cost;

            case ParamType.SummonPoint:
                // The summon point is the start_point of the lowest-level entry in the level's
                // summon table. A missing table logs an error and gives 0.
                var table = GameApp.Data.Summon.GetByKey(level.summon_id);
                if (table == null)
                {
                    Debug.LogError("Summon table is not found : summon id " + level.summon_id);
                    return 0;
                }
                // Ascending by level, so table[0] is the lowest-level entry.
                table.Sort((GameApp.Model.Summon aSummon, GameApp.Model.Summon bSummon) => aSummon.level - bSummon.level);
                return table[0].start_point;

            case ParamType.Follow:
                return level.max_follow_friend;

            default:
                return 0;
        }
    }

    /// <summary>
    /// for 文で記述出来るようにタイプ別で表示を切り替える
    /// </summary>
    private void SwitchParam(ParamType type, bool isActive)
    {
        // The new value, arrow and up icon of one parameter are always switched together.
        nowParamTexts[(int)type].gameObject.SetActive(isActive);
        arrows[(int)type].SetActive(isActive);
        upIcons[(int)type].SetActive(isActive);
    }

    /// <summary>
    /// EXP から該当のレベルテーブルを返す
    /// </summary>
    private GameApp.Model.Level GetRoundLevel(int exp)
    {
        // When GetLevelByExp finds no row, level 1 is used if its exp is at least the given EXP.
        // Otherwise the max-level row is used, and null is returned if even that row's exp is
        // above the given EXP.
        GameApp.Model.Level level = GameApp.Data.Level.GetLevelByExp(exp);

        // 扱っているEXPがレベル1未満
        if (level == null)
        {
            level = GameApp.Data.Level.GetByKey(1);
            if (level.exp < exp)
            {
                // 予想しないテーブルの不整合
                level = GameApp.Data.Level.GetByKey(GameApp.Data.Level.GetMaxLevel());
                if (level.exp > exp)
                {
                    Debug.LogError("Illiagl exp is passed.");
                    return null;
                }
            }
        }
        return level;
    }

    /// <summary>
    /// Sugarボタンのコールバック
    /// </summary>
    public void OnClickOk()
    {
        // The confirm sound plays only when a callback was stored.
        if (OnComplete != null)
        {
            OnComplete();
            BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Yes);
        }
    }

    /// <summary>
    /// 演出終了時の処理
    /// </summary>
    public void Destroy()
    {
        // Afterwards the text and icon array entries are null, so UpdateView and SwitchParam must
        // not run on this object again.
        contents = null;
        ssRoot = null;
        prefabLevelUpSS = null;
        levelUpSS = null;
        levelText = null;
        foreach (ParamType type in Enum.GetValues(typeof(ParamType)))
        {
            nowParamTexts[(int)type] = null;
            prevParamTexts[(int)type] = null;
            arrows[(int)type] = null;
            upIcons[(int)type] = null;
        }
        nowLevel = null;
        prevLevel = null;
        OnComplete = null;
        Destroy(gameObject);
    }
}
