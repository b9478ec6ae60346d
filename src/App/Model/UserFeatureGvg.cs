/*
 * Wraps one UserFeature so a selected GVG rival can be tracked apart from the rival stored in the
 * feature. SelectedRival starts as the feature's rival and then changes only through its setter.
 * Merge and ApplyRival update the underlying feature instead, so IsChangeRival can compare the
 * held selection against a fresh rival. The rescue checks read both the selection and the
 * feature's rescue fields.
 */
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// <para>ギルド同盟クエスト(GVG)を所持しているユーザーのModal</para>
    /// </summary>
    public class UserFeatureGvg : ModelBase
    {
        // feature所持情報
        private readonly UserFeature userFeature;

        public UserFeatureGvg(UserFeature userFeature)
        {
            this.userFeature = userFeature;
            // This is the same object as the feature's rival, so ApplyRescueRequest also changes
            // the feature's copy until either one is replaced.
            SelectedRival = userFeature.rival;
        }

        public int FeatureId
        {
            get { return this.userFeature.feature_id; }
        }

        // デフォルト設定時のGvgRival
        public UserFeatureRival DefaultRival
        {
            get { return this.userFeature.rival; }
        }

        // 選択中のGvgRival
        public UserFeatureRival SelectedRival
        {
            get;
            set;
        }

        public UserFeature Merge(UserFeature src)
        {
            if (src != null)
            {
                this.userFeature.Merge(src);
            }
            else
            {
                Debug.LogError("src is null.");
            }

            return this.userFeature;
        }

        public bool IsChangeRival(UserFeatureRival rival)
        {
            if (SelectedRival == null && rival == null)
            {
                return false;
            }
            if (SelectedRival != null && rival != null)
            {
                // When both are present, a change of id or of last_mod_date counts; when exactly
                // one is null, that also counts as a change.
                return SelectedRival.id != rival.id || SelectedRival.last_mod_date != rival.last_mod_date;
            }
            return true;
        }

        public bool IsOwnRival()
        {
            return SelectedRival != null && SelectedRival.uid == UserData.OwnUser.uid;
        }

        // 救助依頼可能であるか
        public bool CanRescueRequest()
        {
            return IsOwnRival() && !SelectedRival.is_rescuable;
        }

        // 救助したターゲットか
        public bool IsRescueOtherRival()
        {
            var gvgReb = SelectedRival;
            return gvgReb != null && gvgReb.id == userFeature.rescue_gvg_rival_id;
        }

        // 救助されたことがあるか
        public bool IsRescue()
        {
            return userFeature.rescue_count > 0;
        }

        public bool HasRound()
        {
            return userFeature.HasRound();
        }

        // 救助依頼申請
        public void ApplyRescueRequest()
        {
            SelectedRival.is_rescuable = true;
        }

        /// <summary>
        /// SelectedRival is left as it is; with isCancel false and a null rival,
        /// rescue_gvg_rival_id keeps its old value.
        /// </summary>
        public void ApplyRival(UserFeatureRival rival, bool isCancel)
        {
            userFeature.rival = rival;
            if (isCancel)
            {
                userFeature.rescue_gvg_rival_id = 0;
            }
            else if (rival != null)
            {
                userFeature.rescue_gvg_rival_id = rival.id;
            }
        }
    }
}
