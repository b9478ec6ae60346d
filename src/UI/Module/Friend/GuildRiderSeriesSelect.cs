/*
 * Lets the user choose a guild series by picking its icon, showing the icon and the series title.
 * The icon in userIcon is the single source of the selection: GetSeriesIconId, GetSeriesId and
 * IsSeriesValid all look it up in the series list that Initialize loads. The icon picker popup is
 * created once, on the first click, and is filled by CreateIconList with one owned entry per
 * series. It reports the choice through ConfirmIconRequest, which only updates the display and
 * sends nothing to a server. Release destroys the popup.
 */
namespace UI.Module.Friend
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using App.Model;
    using App.Util;
    using UI.Module.Profile;
    using UI.Parts.Common.Icon;
    using UnityEngine;
    using UnityEngine.UI;

    public class GuildRiderSeriesSelect : ModuleBase
    {
        /// <summary>
        /// ギルドアイコン.
        /// </summary>
        [SerializeField]
        private IconBase userIcon;

        /// <summary>
        /// ギルドシリーズ名.
        /// </summary>
        [SerializeField]
        private Text seriesName;

        /// <summary>
        /// アイコンセレクトポップアップ.
        /// </summary>
        private IconSelectPopup iconSelectPopup;

        /// <summary>
        /// ポップアップを開いているか.
        /// </summary>
        private bool isOpenPopup;

        /// <summary>
        /// ギルドシリーズのリスト.
        /// </summary>
        private List<App.Model.Series> seriesList;

        /// <summary>
        /// ギルドアイコンを初期化.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            this.seriesList = App.Data.Series.GetValidIconIdSeriesList();
        }

        /// <summary>
        /// 破棄.
        /// </summary>
        public void Release()
        {
            if (this.iconSelectPopup != null)
            {
                Destroy(this.iconSelectPopup.gameObject);
                this.iconSelectPopup = null;
            }
        }

        /// <summary>
        /// ギルドシリーズのアイコンをデフォルトに設定.
        /// </summary>
        public void SetDefaultSetSeriesIcon()
        {
            // ElementAtOrDefault gives null for an empty list, which maps to icon id 0, and
            // SetSeriesIcon handles 0 by clearing only the title.
            var data = this.seriesList.ElementAtOrDefault(0);
            this.SetSeriesIcon(data == null ? 0 : data.icon_id);
        }

        /// <summary>
        /// 選択解除.
        /// </summary>
        public void SelectClear()
        {
            // Sets the icon back to the generic user icon and clears the title; the getters then
            // look up that icon's id.
            userIcon.SetIcon(IconType.User);
            this.seriesName.text = string.Empty;
        }

        /// <summary>
        /// ギルドアイコンをセット.
        /// </summary>
        /// <param name="iconId">アイコンId.</param>
        public void SetSeriesIcon(int iconId)
        {
            // Id 0 clears the title but leaves the icon as it was.
            if (iconId == 0)
            {
                this.seriesName.text = string.Empty;
                return;
            }

            userIcon.SetIcon(iconId);

            var series = this.seriesList.FirstOrDefault(ser => ser.icon_id == iconId);
            // An icon id with no matching series shows the icon with an empty title.
            seriesName.text = series != null ? series.title : string.Empty;
        }

        /// <summary>
        /// ギルドアイコンIdを取得.
        /// </summary>
        /// <returns>ギルドアイコンId.</returns>
        public int GetSeriesIconId()
        {
            return userIcon.Id;
        }

        /// <summary>
        /// ギルドシリーズIdを取得.
        /// </summary>
        /// <returns>ギルドシリーズId.</returns>
        public int GetSeriesId()
        {
            var series = this.seriesList.FirstOrDefault(ser => ser.icon_id == this.userIcon.Id);
            // Returns 0 when the current icon matches no series.
            return series != null ? series.id : 0;
        }

        /// <summary>
        /// ギルド傾向が有効かどうか.
        /// </summary>
        /// <returns>ギルド性格が有効か.</returns>
        public bool IsSeriesValid()
        {
            var series = this.seriesList.FirstOrDefault(ser => ser.icon_id == this.userIcon.Id);
            return series != null;
        }

        /// <summary>
        /// 選択ボタン押下.
        /// </summary>
        public void OnClickSelecButton()
        {
            if (this.isOpenPopup)
            {
                return;
            }
            this.isOpenPopup = true;

            // ポップアップ作成
            if (this.iconSelectPopup == null)
            {
                this.iconSelectPopup = ModuleFactory.CreateModule<IconSelectPopup>();
                // Callbacks are wired only when the popup is created; after that the popup is
                // reused.
                this.iconSelectPopup.createIconListCallback = this.CreateIconList;
                this.iconSelectPopup.confirmIconRequestCallback = this.ConfirmIconRequest;
            }

           Singleton<SceneManager>.Instance.AddPopup(
                this.iconSelectPopup,
                Singleton<LocaleTextManager>.Instance.GetText("GUILD_RIDER_SERIES_SELECT_TITLE"),
                (p) =>
                {
                    // Closing only lets the button open the popup again; the selection itself is
                    // applied earlier through ConfirmIconRequest.
                    this.isOpenPopup = false;
                },
                null);
        }

        /// <summary>
        /// アイコンリストを作成.
        /// </summary>
        /// <param name="refList">アイコンリスト参照.</param>
        private void CreateIconList(ref List<UserIcon> refList, IconSelectPopup.CheckAction<UserIcon> checkUnique)
        {
            foreach (var userIcon in this.seriesList)
            {
                var data = new UserIcon()
                {
                    icon_id = userIcon.icon_id,
                    ins_date = AppTime.Now,
                };
                // Every series icon is listed as owned, and the one matching the current icon is
                // marked as set; ins_date is filled with the current app time.
                data.IsOwn = true; // 所持している状態
                data.IsSet = data.icon_id == this.GetSeriesIconId();
                refList.Add(data);
            }
        }

        /// <summary>
        /// アイコン選択リクエスト.
        /// </summary>
        private IEnumerator ConfirmIconRequest(int iconId)
        {
            // Only updates the display; the coroutine ends at once.
            this.SetSeriesIcon(iconId);
            yield break;
        }
    }
}
