/*
 * Plays the login bonus presentation: SpriteStudio effects, the bonus title, a row of reward icons
 * and two sound effects. Initialize must run first; it sets the finish callback, sizes the icon
 * array from the position pattern, and instantiates the effect prefabs hidden and stopped.
 * StartAnimation shows the object, lays out icons and plays every effect. OnClickEvent stops and
 * hides the effects, hands this instance to the callback and deactivates the object, which also
 * stops a pending sound coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;

namespace UI.Module.MyPage
{
    public class LoginBonusAnimation : ModuleBase
    {
        #region InspectorData
        [SerializeField]
        private GameObject icon;

        [SerializeField]
        private Text bonusTypeText;

        [SerializeField]
        private Text touchText;

        [SerializeField]
        private Transform iconParent;

        [SerializeField]
        private LoginBonusPositionPattern posPattern;

        [SerializeField]
        private Transform ssCutinRoot;

        [SerializeField]
        private Transform ssSimpleAnimationRoot;

        [SerializeField]
        private Transform ssLoopAnimationRoot;
        #endregion

        private List<Script_SpriteStudio_Root> ssAnimations = new List<Script_SpriteStudio_Root>();

        private Action<LoginBonusAnimation> OnFinishCallback;

        /// <summary> 表示するログインボナスアイコンの配列 </summary>
        private LoginBonusIcon[] bonusIcons;

        public void Initialize(Dictionary<string, GameObject> ssObjects, Action<LoginBonusAnimation> callback)
        {
            OnFinishCallback = callback;
            touchText.text = Singleton<LocaleTextManager>.Instance.GetText("LOGIN_BONUS_ANIMATION_TOUCH");
            // アイコンの最大数確保
            bonusIcons = new LoginBonusIcon[posPattern.GetDispMax()];

            foreach (var p in ssObjects)
            {
                var ss = UnityEngine.Object.Instantiate<GameObject>(p.Value).GetComponent<Script_SpriteStudio_Root>();
                if (ss == null)
                {
                    Debug.LogErrorFormat("Script_SpriteStudio_Root is null. key:{0}", p.Key);
                    continue;
                }
                // Effects are parented by key to the cut-in, one-shot or loop root. An unknown key
                // keeps the instance where Instantiate placed it, but it is still hidden, stopped
                // and later played with the rest.
                switch (p.Key)
                {
                    case "cutin":
                        ss.transform.SetParent(ssCutinRoot, false);
                        break;
                    case "first_flash":
                        ss.transform.SetParent(ssSimpleAnimationRoot, false);
                        break;
                    case "loop_flash":
                        ss.transform.SetParent(ssLoopAnimationRoot, false);
                        break;
                    default:
                        break;
                }
                ss.HideSetForce(-1, true, false);
                ss.AnimationStop();
                ssAnimations.Add(ss);
            }
        }

        public void OnClickEvent()
        {
            foreach(var ssAnimation in ssAnimations)
            {
                ssAnimation.AnimationStop();
                ssAnimation.HideSetForce(-1, true, false);
            }

            if (OnFinishCallback != null)
            {
                OnFinishCallback(this);
            }
            else
            {
                Debug.LogError("LoginBonusAnimation: callback or todayRewards is empty");
            }

            // Deactivating the object also stops PlayLoginbonusSE, so a tap within 3.5 s of the
            // start skips the second sound.
            gameObject.SetActive(false);
        }

        public void StartAnimation(LoginBonus bonus)
        {
            if(ssAnimations == null)
            {
                Debug.LogError("ss animations is null.");
                return;
            }
            gameObject.SetActive(true);
            bonusTypeText.text = bonus.title;

            UpdateIcons(bonus);

            foreach(var ssAnimation in ssAnimations)
            {
                ssAnimation.HideSetForce(-1, false, false);
                ssAnimation.AnimationPlay(-1, -1, -1, 0, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
            }

            // ログインボーナス受け取りの効果音を再生
            StartCoroutine(this.PlayLoginbonusSE());
        }

        /// <summary>
        /// 本日のログインボーナスアイコンの更新
        /// </summary>
        /// <param name="bonus"></param>
        private void UpdateIcons(LoginBonus bonus)
        {
            var loginBonusRewards = bonus.login_bonus_rewards;
            
            // ログインボーナスが存在しない場合
            if(loginBonusRewards == null || loginBonusRewards.Length == 0)
            {
                Debug.LogError("login_bonus_rewards is empty.");
                return;
            }
            var loginBonusCnt = loginBonusRewards.Length;

            // 表示位置取得
            int iconMax = bonusIcons.Length;
            // At most iconMax positions are requested. If the pattern returns a count other than
            // the reward count, no icon is placed or hidden in this call.
            var positions = posPattern.GetPositions(Math.Min(loginBonusCnt, iconMax));
            if (positions == null)
            {
                return;
            }
            // 表示位置数とログインボーナスアイコン数が合わない場合
            if (positions.Count != loginBonusCnt)
            {
                Debug.LogErrorFormat("position and bonus reward num does not match {0} != {1}.", positions.Count, loginBonusCnt);
                return;
            }

            // ボーナス表示順用
            int seqNo = 1;

            // 表示分更新
            for (var index = 0; index < iconMax; index++)
            {
                // Example: 5 rewards with 7 slots asks for 5 positions, shows icons 0 to 4, and
                // hides slots 5 and 6 if earlier calls created them.
                if (positions.Count > index)
                {
                    // Icons are created lazily and kept in bonusIcons, so later calls reuse them.
                    var icon = GetOrCreateIcon(index);
                    icon.transform.position = positions[index];
                    icon.gameObject.SetActive(true);
                    // ログインボーナスアイコンの更新
                    var reward = loginBonusRewards[index];
                    // 最後かどうか判定
                    bool isLast = (seqNo == loginBonusRewards.Length) ? true : false;
                    // seqNo equals index plus one, so only the icon for the final reward gets
                    // isLast true.
                    icon.Initialize(reward, bonus.login_num, isLast, bonus.step_text);
                    seqNo++;
                }
                else
                {
                    // アイテム分用意してるが、表示数以下の場合は非表示に
                    if (bonusIcons[index] != null)
                    {
                        // Slots that were never created stay null and need no hiding.
                        bonusIcons[index].gameObject.SetActive(false);
                    }
                }
            }
        }
        /// <summary>
        /// インデックスからアイコンを取得する
        /// 存在しない場合、生成する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private LoginBonusIcon GetOrCreateIcon(int index)
        {
            // UpdateIcons passes only indices below the array length, so this branch is not
            // reached from there.
            if (index >= bonusIcons.Length)
            {
                Debug.LogErrorFormat("index out of range {0}.", index);
                return null;
            }
            if(bonusIcons[index] == null)
            {
                var go = UnityEngine.Object.Instantiate<GameObject>(icon, Vector3.zero, Quaternion.identity);
                go.name = string.Format("Icon{0:D2}", index);
                // worldPositionStays keeps the spawn point here; UpdateIcons then sets the world
                // position from the pattern.
                go.transform.SetParent(iconParent, true);

                bonusIcons[index] = go.GetComponent<LoginBonusIcon>();
            }
            return bonusIcons[index];
        }

		/// <summary>
		/// ログインボーナス獲得のシーン遷移SE
		/// </summary>
		/// <returns>The loginbonus.</returns>
		private IEnumerator PlayLoginbonusSE()
		{
			Singleton<SoundManager>.Instance.PlaySE("loginBonus_re1", string.Empty);
			yield return new WaitForSeconds(3.5f);
			Singleton<SoundManager>.Instance.PlaySE("loginBonus_item", string.Empty);
		}
    }
}
