/*
 * Describes a tutorial step and decides whether it may play. Init steps follow only the user's
 * in-tutorial state. Func steps must not already be done, and the user must meet the level,
 * login-count and elapsed-day thresholds, checked against UserData.OwnUser and AppTime.
 */
using System;
using App.Util;

namespace App.Model
{
    [Serializable]
    public class Tutorial : ModelBase
    {
        public const string TypeInit = "init";
        public const string TypeFunc = "func";

        public int id;
        public string type;
        public int init_step;
        public int level;
        public int login_num;
        public int elapsed;
        public string conditions;

        public bool IsInit { get { return type == TypeInit; } }
        public bool IsFunc { get { return type == TypeFunc; } }

        public TutorialManager.NavigationId NavigationId
        {
            get
            {
                // Maps the numeric id through TutorialManager.CastNavigationId.
                return TutorialManager.CastNavigationId(id);
            }
        }

        public bool CanPlay()
        {
            // Init steps skip every other check below.
            if (IsInit) {
                // 登録中でなければプレイしない
                return UserData.OwnUser.IsInTutorial();
            }

            // 遷移済みであれば再生しない
            if (TutorialManager.Instance.IsDoneNavigation(this.NavigationId)) {
                return false;
            }
            // A level equal to the required one passes.
            if (level > UserData.OwnUser.level) {
                return false;
            }
            if (login_num > UserData.OwnUser.login_num) {
                return false;
            }
            // Whole days since open_date, truncated. Opened 2.9 days ago gives 2, so an elapsed of
            // 3 still blocks.
            var elapsedDate = (AppTime.Now.Subtract(UserData.OwnUser.open_date)).Days;
            if (elapsed > elapsedDate) {
                return false;
            }
            // Reached only when every threshold is met.
            return true;
        }
    }
}
