/*
 * Draws one area row in a scroll list. It shows the chapter and title, downloads the series logo
 * without waiting, and picks a clear-state icon. A press on the row selects the node.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using Resource;

namespace UI.Module.QuestSelect
{
    public class QuestListNode : ScrollListNode
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Image logo;
        [SerializeField]
        private ClearStateIcon stateIcon;

        void Awake()
        {
            button.onClick.AddListener(SelectNode);
        }

        protected override void UpdateNodeInner(object data)
        {
            var userArea = data as UserArea;
            if (userArea == null)
            {
                Debug.LogError("userArea is null.");
                return;
            }

            var area = userArea.Area;
            SetImageSeriesLogo(area.series_id);
            // Chapter "1" with title "Start" is shown as "1   Start", with three spaces between
            // them.
            title.text = string.Format("{0}   {1}", area.Chapter, area.title);
            // The icon is chosen by priority: complete, then cleared, then never selected (New),
            // then none.
            if (userArea.IsComplete())
            {
                stateIcon.SetIcon(ClearStateIcon.State.AllClear);
            }
            else if (userArea.IsClear())
            {
                stateIcon.SetIcon(ClearStateIcon.State.Clear);
            }
            else if (!userArea.isSelected)
            {
                stateIcon.SetIcon(ClearStateIcon.State.New);
            }
            else
            {
                stateIcon.SetIcon(ClearStateIcon.State.None);
            }
        }

        /// <summary>
        /// エリアの画像のセット
        /// </summary>
        private void SetImageSeriesLogo(int seriesId)
        {
            if (logo == null)
            {
                return;
            }
            // The logo stays hidden until its download succeeds; a failed download leaves it
            // hidden.
            logo.enabled = false;

            var service = new ImageDownloadService();
            // The bundle name is the series id padded to two digits, so series 7 loads "07".
            App.Core.Coroutine.BeginCoroutine(
                service.GetSprite
                (
                    ImageBundleType.SeriesLogo,
                    string.Format("{0:D2}", seriesId),
                    (Sprite s) =>
                    {
                        // The node may have been destroyed before the download finished, so the
                        // callback checks the logo first.
                        if (logo != null)
                        {
                            logo.enabled = true;
                            logo.sprite = s;
                        }
                    },
                    (string err) =>
                    {
                        Debug.LogError("AreaImage LoadError\nseriesId:" + seriesId);
                    }
                )
            );
        }
    }
}
