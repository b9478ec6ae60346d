/*
 * Draws a horizontal radar strip showing how far the leading rider and the enemies are along the
 * round. The strip is scaled so that the farthest enemy column sits at its right edge.
 * SetRoundData must run first: it clears old icons, sets distanceToGoal from the farthest unit,
 * builds one icon description per round_unit_seq, and shows icons for units not yet spawned.
 * Enemies pass from that scheduled set to the current set through RemoveScheduledEnemyUnit and
 * AddCurrentEnemyCharacter. Each set keeps at most one icon per seq for as long as a unit or
 * character of that seq remains. Update moves current icons to their deepest living character
 * every frame and brings the view-range markers forward after new icons appear.
 */
using System.Collections.Generic;
using UnityEngine;
using BattleScene.Logic;
using App.Model;

/// <summary>
/// 戦場レーダー　横スクロールでの戦場状況表示
/// </summary>
public class UIBattleRadar : MonoBehaviour
{
    /// <summary>
    /// 敵キャラアイコン情報
    /// </summary>
    private class EnemyIconInformation
    {
        /// <summary>
        /// Declaration order forms a rank, Lesser &lt; Rival &lt; Boss, which
        /// CreateEnemyIconInformation compares with &lt; so that an icon's type only ever rises.
        /// </summary>
        public enum Type
        {
            Lesser,
            Rival,
            Boss,
        }

        public EnemyIconInformation(int attribute, Type type, float posX)
        {
            this.attribute = attribute;
            this.type = type;
            PosX = posX;
        }

        public int attribute { get; private set; }
        public Type type { get; private set; }
        /// <summary>
        /// World x of the group's farthest unit; it is converted to strip space only when an icon
        /// is created.
        /// </summary>
        public float PosX { get; set; }
    }

    enum ViewRangeType
    {
        Left,
        Right,
        MAX,
    }

    /// <summary>
    /// Pixels subtracted from the rider icon's strip position before that position is floored at
    /// zero.
    /// </summary>
    private const float riderIconOffset = 24;

    // shortcut
    [SerializeField]
    private GameObject prefabUIBattleRadarIcon;
    [SerializeField]
    private Sprite riderIconSprite;
    [SerializeField]
    private Sprite enemyBlueSprite;
    [SerializeField]
    private Sprite enemyGreenSprite;
    [SerializeField]
    private Sprite enemyRedSprite;
    [SerializeField]
    private Sprite bossBlueSprite;
    [SerializeField]
    private Sprite bossGreenSprite;
    [SerializeField]
    private Sprite bossRedSprite;
    [SerializeField]
    private Sprite viewRangeSprite;

    // variable
    private RectTransform rt;
    /// <summary>
    /// Icons for units still waiting to spawn, keyed by round_unit_seq.
    /// </summary>
    Dictionary<int, UIBattleRadarIcon> scheduledEnemyIcons = new Dictionary<int, UIBattleRadarIcon>();
    /// <summary>
    /// Icons for spawned enemies, keyed by round_unit_seq; Update repositions them from
    /// currentEnemyCharacters.
    /// </summary>
    Dictionary<int, UIBattleRadarIcon> currentEnemyIcons = new Dictionary<int, UIBattleRadarIcon>();
    UIBattleRadarIcon riderIcon;

    UIBattleRadarIcon[] viewRangeIcons;
    /// <summary>
    /// Set whenever an icon is created and consumed by the next Update, which calls ToFront on both
    /// view-range markers.
    /// </summary>
    bool bViewRangeToFront = false;

    /// <summary>
    /// World x that maps to the right edge of the strip. SetRoundData sets it, and ResetOnContinue
    /// can only increase it.
    /// </summary>
    float distanceToGoal;

    Character frontRider;

    /// <summary>
    /// Holds one entry per round_unit_seq for the whole round, rivals and secret bosses included,
    /// so those still get icons once spawned.
    /// </summary>
    Dictionary<int, EnemyIconInformation> enemyIconInformationList = new Dictionary<int,EnemyIconInformation>();
    /// <summary>
    /// The round's units minus rivals and secret bosses; several units here may share one seq.
    /// </summary>
    List<RoundUnit> scheduledEnemyUnits = new List<RoundUnit>();
    List<EnemyCharacter> currentEnemyCharacters = new List<EnemyCharacter>();

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        rt = GetComponent<RectTransform>();
    }

    /// <summary>
    /// 先頭ライダー更新
    /// </summary>
    public void UpdateFrontRider(Character frontRider)
    {
        // A null rider removes the icon only on the change from a tracked rider to none.
        if (frontRider == null)
        {
            // null
            // 前回値非nullの場合レーダーアイコン破棄
            if (this.frontRider != null)
            {
                DestroyRiderIcon();
                this.frontRider = null;
            }
            return;
        }

        if (this.frontRider == null && frontRider != null)
        {
            CreateRiderIcon();
        }

        this.frontRider = frontRider;

        // 座標計算
        float pos_x = ConvertToRadarPosXFromUnitPosX(frontRider.GetPos().x, bSeal: true) - riderIconOffset;
        // Example: with distanceToGoal 2000 and a strip 400 wide, a rider at x 500 maps to 100,
        // and subtracting 24 gives 76. Near the start the result would go negative, so it is
        // floored to 0.
        pos_x = pos_x < 0 ? 0 : pos_x;

        // 座標通達
        riderIcon.SetPosX(pos_x);
    }

    /// <summary>
    /// ラウンド終了時のデータリセット
    /// </summary>
    public void ClearRoundData()
    {
        // 敵キャラアイコン情報リストのクリア

        // 表示・非表示に限らず予約リストが存在する場合再生成されるため個別に削除
        DestroyAllScheduledEnemyIcons();

        // スポーンされていない敵も含めてクリアする為個別に削除
        foreach (var icon in currentEnemyIcons)
        {
            // Spawned icons are destroyed one by one as well, because clearing the dictionary
            // would not remove their objects from the screen.
            icon.Value.Destroy();
        }
        currentEnemyIcons.Clear();
        enemyIconInformationList.Clear();
        currentEnemyCharacters.Clear();

        if (viewRangeIcons != null)
        {
            foreach (var viewRangeIcon in viewRangeIcons)
            {
                if (viewRangeIcon != null)
                {
                    viewRangeIcon.Destroy();
                }
            }
            // Nulling the array makes CreateViewRange allocate a fresh one on the next
            // SetRoundData.
            viewRangeIcons = null;
        }
    }

    /// <summary>
    /// コンティニュー止まりした際の復帰処理
    /// </summary>
    public void ResetOnContinue()
    {
        foreach (var enemy in currentEnemyCharacters)
        {
            // Each current enemy is taken to be pushed back by the continue knockback length. If
            // that lands beyond the goal, distanceToGoal is stretched so the strip still covers
            // it.
            float enemy_pos = enemy.GetPos().x + Singleton<BattleUserState>.Instance.Constant.GetContinueKnockBackLength();
            if (enemy_pos > distanceToGoal)
            {
                // ノックバック後のインデックスがゴールよりも後の場合補正
                distanceToGoal = enemy_pos;
            }
        }

        // Scheduled icons are rebuilt because their positions came from the old distanceToGoal;
        // current icons are rescaled by the next Update.
        DestroyAllScheduledEnemyIcons();

        CreateScheduledEnemyIcons();
    }

    /// <summary>
    /// ラウンド開始時表示するデータセット
    /// </summary>
    public void SetRoundData(List<RoundUnit> roundUnits)
    {
        // Old data is always cleared first, and the view-range markers below are recreated even
        // for a null or empty list.
        ClearRoundData();

        if (roundUnits != null && !roundUnits.IsNullOrEmpty())
        {
            // roundUnits を横位置で降順scheduleUnitsにソートして詰める
            List<RoundUnit> scheduleUnits = new List<RoundUnit>(roundUnits);
            // Sorts descending by horizontal_position, so index 0 is the farthest unit. For
            // example, positions 3, 9, 5 sort to 9, 5, 3, and 9 sets the goal.
            scheduleUnits.Sort((RoundUnit a, RoundUnit b) => { return b.horizontal_position - a.horizontal_position; });

            // 先頭インデックスのキャラの横位置を終了地点として取得
            BattleIndexes index = new BattleIndexes(scheduleUnits[0].horizontal_position, 0);
            distanceToGoal = index.ToPosition().x;

            // 存在する敵アイコン全部分の情報をまとめて作成しておく
            CreateEnemyIconInformationList(roundUnits, enemyIconInformationList);

            // スケジュール中の敵リストを作成し
            // ラスボスも消す
            scheduledEnemyUnits = new List<RoundUnit>(roundUnits);
            // Rivals and secret bosses get no scheduled icon, but their info entries remain.
            scheduledEnemyUnits.RemoveAll(unit => unit.IsRival() == true || unit.IsSecretBoss() == true);

            // ラウンド開始時にスケジュール中の敵面をレーダーに表示する
            CreateScheduledEnemyIcons();
        }

        // ビュー範囲アイコン作成
        CreateViewRange();

    }

    /// <summary>
    /// スケジュール中の敵キャラクター情報削除
    /// </summary>
    public void RemoveScheduledEnemyUnit(RoundUnit enemyUnit)
    {
        // List.Remove drops one matching entry. The icon for that seq survives until no scheduled
        // unit with the same seq is left.
        scheduledEnemyUnits.Remove(enemyUnit);

        // 同一 seq の情報が無くなった場合
        // レーダーアイコンの破棄
        if (scheduledEnemyUnits.FindAll(unit => unit.round_unit_seq == enemyUnit.round_unit_seq).IsNullOrEmpty())
        {
            DestroyEnemyIcon(scheduledEnemyIcons, enemyUnit.round_unit_seq);
        }
    }

    /// <summary>
    /// 表示状態の敵をレーダーに載せる
    /// </summary>
    public void AddCurrentEnemyCharacter(EnemyCharacter enemyCharacter)
    {
        currentEnemyCharacters.Add(enemyCharacter);

        // Only the first character of a seq creates its icon. The seq must exist in
        // enemyIconInformationList, or the indexer throws.
        if (currentEnemyIcons.ContainsKey(enemyCharacter.GetRoundUnitSeq()) == false)
        {
            // 登録がなければここで生成
            var iconInfo = enemyIconInformationList[enemyCharacter.GetRoundUnitSeq()];
            CreateEnemyIcon(currentEnemyIcons, enemyCharacter.GetRoundUnitSeq(), iconInfo);
        }
    }

    /// <summary>
    /// 表示状態の敵をレーダーから消す
    /// </summary>
    public void RemoveCurrentEnemyCharacter(EnemyCharacter enemyCharacter)
    {
        // The icon is destroyed only when the last current character with that seq leaves the
        // list.
        currentEnemyCharacters.Remove(enemyCharacter);

        // 同一 seq の情報が無くなった場合
        // レーダーアイコンの破棄
        if (currentEnemyCharacters.FindAll(enemy => { return enemy.GetRoundUnitSeq() == enemyCharacter.GetRoundUnitSeq(); }).IsNullOrEmpty())
        {
            DestroyEnemyIcon(currentEnemyIcons, enemyCharacter.GetRoundUnitSeq());
        }
    }

    //
    // 内部処理
    //
    /// <summary>
    /// ライダーのレーダアイコン作成
    /// </summary>
    void CreateRiderIcon()
    {
        if (riderIcon == null)
        {
            riderIcon = CreateIcon(riderIconSprite, 0);

            ViewRangeToFront();
        }
    }
    /// <summary>
    /// ライダーのレーダアイコン破棄
    /// </summary>
    void DestroyRiderIcon()
    {
        if (riderIcon != null)
        {
            riderIcon.Destroy();
            riderIcon = null;
        }
    }

    /// <summary>
    /// ビュー範囲アイコン作成
    /// </summary>
    void CreateViewRange()
    {
        if (viewRangeIcons == null)
        {
            viewRangeIcons = new UIBattleRadarIcon[(int)ViewRangeType.MAX];
        }

        // 左
        viewRangeIcons[(int)ViewRangeType.Left] = CreateIcon(viewRangeSprite, 0);
        // Both markers start hidden until SetViewRange places them inside the strip; the right one
        // is mirrored with Flip.
        viewRangeIcons[(int)ViewRangeType.Left].SetVisible(false);

        // 右
        viewRangeIcons[(int)ViewRangeType.Right] = CreateIcon(viewRangeSprite, 0);
        viewRangeIcons[(int)ViewRangeType.Right].Flip();
        viewRangeIcons[(int)ViewRangeType.Right].SetVisible(false);
    }

    /// <summary>
    /// ビュー範囲アイコンのポジション、表示更新
    /// </summary>
    public void SetViewRange(float left, float right)
    {
        if (viewRangeIcons == null)
        {
            return;
        }

        // 左
        if (viewRangeIcons[(int)ViewRangeType.Left] != null)
        {
            // Uses the unclamped conversion, so a view edge outside the strip gives a position
            // below 0 or past the width. The marker is then hidden instead of being pinned to the
            // edge.
            float posx = ConvertToRadarPosXFromUnitPosX(left, false);

            viewRangeIcons[(int)ViewRangeType.Left].SetVisible(posx >= 0.0f && posx <= rt.sizeDelta.x);
            viewRangeIcons[(int)ViewRangeType.Left].SetPosX(posx);
        }

        // 右
        if (viewRangeIcons[(int)ViewRangeType.Right] != null)
        {
            float posx = ConvertToRadarPosXFromUnitPosX(right, false);

            viewRangeIcons[(int)ViewRangeType.Right].SetVisible(posx >= 0.0f && posx <= rt.sizeDelta.x);
            viewRangeIcons[(int)ViewRangeType.Right].SetPosX(posx);
        }
    }

    /// <summary>
    /// ビュー範囲を最前面にリクエスト
    /// </summary>
    void ViewRangeToFront()
    {
        bViewRangeToFront = true;
    }

    /// <summary>
    /// 引数情報からアイコン画像取得
    /// </summary>
    Sprite GetEnemyIconSprite(EnemyIconInformation iconInfo)
    {
        // Attributes cycle every three: 1 and 4 give red, 2 and 5 green, 3 and 6 blue. An
        // attribute of 0 or less leaves a negative remainder in C#, falls to default and returns
        // null. Lesser uses enemy sprites, while Rival and Boss both use boss sprites.
        switch ((iconInfo.attribute - 1) % 3)
        {
            case 0:
                return iconInfo.type == EnemyIconInformation.Type.Lesser ? enemyRedSprite : bossRedSprite;

            case 1:
                return iconInfo.type == EnemyIconInformation.Type.Lesser ? enemyGreenSprite : bossGreenSprite;

            case 2:
                return iconInfo.type == EnemyIconInformation.Type.Lesser ? enemyBlueSprite : bossBlueSprite;

            default:
                break;
        }
        return null;
    }

    /// <summary>
    /// キャラクター座標からレーダー座標へ変換
    /// </summary>
    float ConvertToRadarPosXFromUnitPosX(float unitPosX, bool bSeal = true)
    {
        // Scales world x linearly to the strip width: with distanceToGoal 2000 and width 400, x
        // 1500 gives 300. When bSeal is set, the result is clamped to the range 0 to width.
        float pos_x = unitPosX / distanceToGoal * rt.sizeDelta.x;

        if (bSeal)
        {
            // 座標補正
            pos_x = pos_x < 0 ? 0 : pos_x > rt.sizeDelta.x ? rt.sizeDelta.x : pos_x;
        }

        return pos_x;
    }

    /// <summary>
    /// レーダーアイコン生成
    /// </summary>
    UIBattleRadarIcon CreateIcon(Sprite sprite, float posX)
    {
        // アイコン生成
        GameObject IconObj = Singleton<BattleResourceManager>.Instance.GetObject(prefabUIBattleRadarIcon.name, prefabUIBattleRadarIcon);
        // The object is taken from BattleResourceManager by prefab name and parented under the
        // radar, so its position is measured in the radar's space.
        IconObj.transform.SetParent(gameObject.transform);

        UIBattleRadarIcon icon = IconObj.GetComponent<UIBattleRadarIcon>();
        icon.Initialize(gameObject);
        icon.SetIconImage(sprite);
        icon.SetPosX(posX);

        return icon;
    }

    /// <summary>
    /// 敵キャラアイコン情報リストの生成
    /// </summary>
    void CreateEnemyIconInformationList(List<RoundUnit> roundUnitList, Dictionary<int, EnemyIconInformation> targetList)
    {
        targetList.Clear();

        List<int> seqRoundUnit = new List<int>();
        foreach (var unit in roundUnitList)
        {
            if (seqRoundUnit.Contains(unit.round_unit_seq) == false)
            {
                seqRoundUnit.Add(unit.round_unit_seq);
            }
        }

        foreach (var roundUnitSeq in seqRoundUnit)
        {
            // Each distinct seq, in order of first appearance, is reduced to one
            // EnemyIconInformation, so Add never sees a duplicate key.
            var sameRoundUnitSeqUnieList = roundUnitList.FindAll(unit => { return unit.round_unit_seq == roundUnitSeq; });
            var info = CreateEnemyIconInformation(sameRoundUnitSeqUnieList);
            targetList.Add(roundUnitSeq, info);
        }
    }

    /// <summary>
    /// 敵キャラアイコン情報作成
    /// ひとまずラウンド単位で最多の属性をアイコンとする
    /// 尚同数時は結局は片方とならずにほぼ修正が入る形の為 若い値優先とする
    /// </summary>
    EnemyIconInformation CreateEnemyIconInformation(List<RoundUnit> sameRoundUnitSeqUnitList)
    {
        Dictionary<int, int> attribute = new Dictionary<int, int>();
        EnemyIconInformation.Type iconType = EnemyIconInformation.Type.Lesser;
        float posx = float.MinValue;

        foreach (var unit in sameRoundUnitSeqUnitList)
        {
            // When a higher-ranked unit appears, earlier attribute counts are discarded, so the
            // colour is the majority among units from that one onward. For example, lesser units
            // with 1 and 1 followed by a boss with 2 leave the counts at {2:1}, giving attribute
            // 2.
            if (unit.IsBoss() && iconType < EnemyIconInformation.Type.Boss)
            {
                iconType = EnemyIconInformation.Type.Boss;
                attribute.Clear();
            }
            else if (unit.IsRival() && iconType < EnemyIconInformation.Type.Rival)
            {
                iconType = EnemyIconInformation.Type.Rival;
                attribute.Clear();
            }

            var current_attribute = unit.Attribute;

            if (attribute.ContainsKey(current_attribute) == false)
            {
                attribute.Add(current_attribute, 1);
            }
            else
            {
                var num = attribute[current_attribute];
                ++num;
                attribute.Remove(current_attribute);
                attribute.Add(current_attribute, num);
            }

            var index = new BattleIndexes(unit.horizontal_position, 0);
            // posx keeps the largest world x in the group, which places the icon at the group's
            // farthest column.
            if (index.ToPosition().x > posx)
            {
                posx = index.ToPosition().x;
            }
        }

        int maxAttribute = 0;
        int maxAttributeNum = 0;
        foreach (var attr in attribute)
        {
            // Only a strictly larger count replaces the leader, so on a tie the entry met first in
            // enumeration wins. An empty group leaves the attribute at 0.
            if (attr.Value > maxAttributeNum)
            {
                maxAttributeNum = attr.Value;
                maxAttribute = attr.Key;
            }
        }

        EnemyIconInformation info = new EnemyIconInformation(maxAttribute, iconType, posx);

        return info;
    }

    /// <summary>
    /// スケジュールされている敵キャラクターのアイコンを作成する
    /// </summary>
    void CreateScheduledEnemyIcons()
    {
        List<int> targetUnitSeq = new List<int>();

        // 敵キャラアイコン情報リストから目的の seq のキャラの情報を取得して
        // アイコンを作成する
        foreach (var unit in scheduledEnemyUnits)
        {
            // Collects distinct seqs, because several scheduled units can share one icon.
            if (targetUnitSeq.Contains(unit.round_unit_seq) == false)
            {
                targetUnitSeq.Add(unit.round_unit_seq);
            }
        }

        foreach (var seq in targetUnitSeq)
        {
            // Every seq here is in enemyIconInformationList, since both come from the same
            // roundUnits in SetRoundData.
            CreateEnemyIcon(scheduledEnemyIcons, seq, enemyIconInformationList[seq]);
        }
    }

    /// <summary>
    /// スケジュールされている敵のアイコンをすべて破棄
    /// </summary>
    void DestroyAllScheduledEnemyIcons()
    {
        foreach (var icon in scheduledEnemyIcons)
        {
            icon.Value.Destroy();
        }
        scheduledEnemyIcons.Clear();
    }

    /// <summary>
    /// 敵アイコンの生成
    /// </summary>
    void CreateEnemyIcon(Dictionary<int, UIBattleRadarIcon> targetList, int roundUnitSeq, EnemyIconInformation enemyIconInfo)
    {
        // 既存のアイコンが格納されていないか確認
        if (targetList.ContainsKey(roundUnitSeq) == false)
        {
            // アイコン画像取得
            var sprite = GetEnemyIconSprite(enemyIconInfo);

            // アイコン位置決め
            var posx = ConvertToRadarPosXFromUnitPosX(enemyIconInfo.PosX, true);

            // アイコン生成
            targetList.Add(roundUnitSeq, CreateIcon(sprite, posx));

            // A new icon may draw over the view-range markers, so they are asked to come forward
            // on the next Update.
            ViewRangeToFront();
        }
    }

    /// <summary>
    /// 敵アイコンの破棄
    /// </summary>
    void DestroyEnemyIcon(Dictionary<int, UIBattleRadarIcon> targetList, int roundUnitSeq)
    {
        // A missing key does nothing, so repeated removals have no effect.
        if (targetList.ContainsKey(roundUnitSeq))
        {
            targetList[roundUnitSeq].Destroy();
            targetList.Remove(roundUnitSeq);
        }
    }

    /// <summary>
    /// 現在レーダーに表示されている全体の敵アイコンの位置更新
    /// </summary>
    void UpdateEnemyIcons()
    {
        foreach (KeyValuePair<int, UIBattleRadarIcon> iconData in currentEnemyIcons)
        {
            // 表示中アイコンの位置は最も深い位置の表示中の敵キャラの列に合わせる
            float pos_x = float.MinValue;

            foreach (var character in currentEnemyCharacters)
            {
                // Defeated characters are skipped, so the icon follows the deepest enemy still
                // fighting.
                if( character.IsDefeat() == true )
                {
                    continue;
                }

                if (iconData.Key == character.GetRoundUnitSeq())
                {
                    if (character.GetPos().x > pos_x)
                    {
                        pos_x = character.GetPos().x;
                    }
                }
            }

            // 表示中のレーダーアイコンがない場合は更新しない
            if (pos_x > float.MinValue)
            {
                // When every character of the seq is defeated, pos_x stays at float.MinValue and
                // the icon stays where it was.
                iconData.Value.SetPosX(ConvertToRadarPosXFromUnitPosX(pos_x));
            }
        }
    }

    /// <summary>
    /// 常に最新状態をキープ
    /// </summary>
    void Update()
    {
        // Enemy positions are refreshed first; then any pending request to bring the markers
        // forward is served once and cleared.
        UpdateEnemyIcons();

        if (bViewRangeToFront)
        {
            // レイヤー最前面
            if (viewRangeIcons != null)
            {
                // 左
                if (viewRangeIcons[(int)ViewRangeType.Left] != null)
                {
                    viewRangeIcons[(int)ViewRangeType.Left].ToFront();
                }

                // 右
                if (viewRangeIcons[(int)ViewRangeType.Right] != null)
                {
                    viewRangeIcons[(int)ViewRangeType.Right].ToFront();
                }
            }

            bViewRangeToFront = false;
        }
    }

    /// <summary>
    /// 終了
    /// </summary>
    void OnDestroy()
    {
        // These lines only drop references; the icon objects themselves are not destroyed here.
        prefabUIBattleRadarIcon = null;
        riderIconSprite = null;
        enemyBlueSprite = null;
        enemyGreenSprite = null;
        enemyRedSprite = null;
        bossBlueSprite = null;
        bossGreenSprite = null;
        bossRedSprite = null;
        rt = null;
        riderIcon = null;
        scheduledEnemyIcons = null;
        currentEnemyIcons = null;
        frontRider = null;
        enemyIconInformationList = null;
        scheduledEnemyUnits = null;
        currentEnemyCharacters = null;
    }
}
