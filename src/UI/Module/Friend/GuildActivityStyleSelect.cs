/*
 * Lets the user pick a guild activity style and shows the choice in a label while keeping the
 * chosen index. Initialize loads the list, optionally with a leading no-preference entry, and must
 * run before any setter or getter, because they all read that list. Every selection goes through
 * SetActivityStyleIndex, whether it comes from code, from an id lookup or from the popup's close
 * callback, so clamping and label colour are applied in one place. The popup is created on the
 * first click and kept until Release destroys it. A flag blocks a second open while one is
 * showing.
 */
namespace UI.Module.Friend
{
    using System.Collections;
    using System.Collections.Generic;


    using UnityEngine;
    using UnityEngine.UI;

    public class GuildActivityStyleSelect : MonoBehaviour
    {
        /// <summary>
        /// 活動スタイル文言.
        /// </summary>
        [SerializeField]
        private Text selectStyleText;

        /// <summary>
        /// ギルドポジションセレクトポップアップ.
        /// </summary>
        private GuildStyleSelectPopup guildStyleSelectPopup;

        /// <summary>
        /// ポップアップを開いているか.
        /// </summary>
        private bool isOpenPopup;

        /// <summary>
        /// 活動スタイルのリスト.
        /// </summary>
        private List<App.Model.GuildCondition> activityStyleList;

        /// <summary>
        /// 活動スタイルのIndext.
        /// </summary>
        private int activityStyleIndex;

        /// <summary>
        /// 活動スタイルを初期化.
        /// </summary>
        /// <param name="insertNone">先頭に「指定なし」を挿入するか</param>
        public void Initialize(bool insertNone = false)
        {
            // The list is replaced on each call, but activityStyleIndex is not reset here, so the
            // next setter call decides what is shown.
            this.activityStyleList = App.Data.GuildCondition.GetTypeList(1);
            if (insertNone)
            {
                // The no-preference entry uses id int.MinValue as a sentinel: IsActivityStyleValid
                // treats it as invalid, so the label turns gray and GetActivityStyleId returns
                // int.MinValue while it is selected.
                this.activityStyleList.Insert(0, new App.Model.GuildCondition() { id = int.MinValue, type = 1, description = Singleton<LocaleTextManager>.Instance.GetText("GUILD_SEARCH_PARAM_SELECT_NONE") });
            }
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        public void Release()
        {
            // The popup is kept between clicks, so it is destroyed only here; clearing the field
            // lets the next click create a new one.
            if (guildStyleSelectPopup != null)
            {
                Destroy(guildStyleSelectPopup.gameObject);
                guildStyleSelectPopup = null;
            }
        }

        /// <summary>
        /// 活動スタイルデフォルトを設定.
        /// </summary>
        public void SetDefaultActivityStyleIndex()
        {
            this.SetActivityStyleIndex(0);
        }

        /// <summary>
        /// 選択解除.
        /// </summary>
        public void SelectClear()
        {
            this.SetDefaultActivityStyleIndex();
        }

        /// <summary>
        /// 活動スタイルを設定.
        /// </summary>
        /// <param name="styleIndex">スタイルの位置.</param>
        public void SetActivityStyleIndex(int styleIndex)
        {
            // An empty list leaves both the index and the label as they were.
            if (this.activityStyleList.Count == 0)
            {
                return;
            }

            // Clamping keeps the index inside the list, e.g. with 5 entries 7 becomes 4 and -1
            // becomes 0.
            this.activityStyleIndex = Mathf.Clamp(styleIndex, 0, this.activityStyleList.Count - 1);
            this.selectStyleText.text = this.activityStyleList[this.activityStyleIndex].description;
            // Gray marks the no-preference sentinel, white any real style.
            this.selectStyleText.color = this.IsActivityStyleValid() ? Color.white : Color.gray;
        }

        /// <summary>
        /// 活動スタイルを設定.
        /// </summary>
        /// <param name="styleId">スタイルのId.</param>
        public void SetActivityStyleId(int styleId)
        {
            // FindIndex yields -1 for an unknown id, which the clamp in SetActivityStyleIndex
            // turns into 0, selecting the first entry.
            var index = this.activityStyleList.FindIndex((style) => (style.id == styleId));
            this.SetActivityStyleIndex(index);
        }

        /// <summary>
        /// 活動スタイルが有効かどうか(そもそも選択肢なければ無効).
        /// </summary>
        /// <returns>活動スタイルが有効か.</returns>
        public bool IsActivityStyleValid()
        {
            // Count is checked first so an empty list never indexes element 0.
            return this.activityStyleList.Count > 0 && this.activityStyleList[this.activityStyleIndex].id != int.MinValue;
        }

        /// <summary>
        /// 活動スタイルのIndexを取得.
        /// </summary>
        /// <returns>選択中の活動スタイルのIndex.</returns>
        public int GetActivityStyleIndex()
        {
            return this.activityStyleIndex;
        }

        /// <summary>
        /// 活動スタイルのIdを取得.
        /// </summary>
        /// <returns>活動スタイルのId.</returns>
        public int GetActivityStyleId()
        {
            if (this.activityStyleList.Count == 0)
            {
                // An empty list yields 0 instead of indexing into it.
                return 0;
            }

            return this.activityStyleList[this.activityStyleIndex].id;
        }

        /// <summary>
        /// 選択ボタン押下.
        /// </summary>
        public void OnClickSelectButton()
        {
            if (this.isOpenPopup)
            {
                return;
            }
            this.isOpenPopup = true;

            // ポップアップ作成
            if (this.guildStyleSelectPopup == null)
            {
                this.guildStyleSelectPopup = ModuleFactory.CreateModule<GuildStyleSelectPopup>();
            }

            // The popup receives the list object itself plus the current index and id under these
            // keys.
            var hash = new Hashtable()
                       {
                           { "list", this.activityStyleList },
                           { "selectIndex", this.GetActivityStyleIndex() },
                           { "selectId", this.GetActivityStyleId() }
                       };

            // The close callback passes the popup's SelectNodeIndex back through
            // SetActivityStyleIndex, so it is clamped and recoloured, and only then allows the
            // popup to open again.
            Singleton<SceneManager>.Instance.AddPopup(
                this.guildStyleSelectPopup,
                Singleton<LocaleTextManager>.Instance.GetText("GUILD_ESTABLISH_STYLE_POPUP_TITLE"),
                (p) =>
                {
                    // ポップアップを閉じたら呼ばれる
                    this.SetActivityStyleIndex(this.guildStyleSelectPopup.SelectNodeIndex);
                    this.isOpenPopup = false;
                },
                hash);
        }
    }
}
