/*
 * Shows one area as a banner list entry. A feature quest loads a sprite from its feature bundle;
 * any other area loads a texture by area id and wraps it as a sprite. The banner is reset before
 * loading, so a reused node shows no old image. A guerrilla label with the remaining time is shown
 * only when the area has a guerrilla entry.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using Resource;

namespace UI.Module.QuestSelect
{
    public class QuestOtherListNode : ListNode<ModelBase>
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image banner;
        [SerializeField]
        private LayoutElement layoutElement;
        [SerializeField]
        private RectTransform outline;
        [SerializeField]
        private Material bannerMat;
        [SerializeField]
        private GameObject guerrillaRoot;
        [SerializeField]
        private Text guerrillaText;

        public override void OnAdd(ModelBase model)
        {
            var userArea = model as UserArea;
            if(userArea == null)
            {
                Debug.LogError("userArea is null.");
                return;
            }

            var area = userArea.Area;
            var quest = area.Quest;
            // The banner stays hidden with no sprite or material until AttachSprite succeeds.
            banner.enabled = false;
            banner.sprite = null;
            banner.material = null;
            if (quest.IsFeature())
            {
                LoadFeatureBanner(quest.feature_id);
            }
            else
            {
                LoadAreaBanner(area.id);
            }

            var guerrilla = area.Guerrilla;
            if (guerrilla != null)
            {
                guerrillaText.text = guerrilla.GetRemainingFormatTime();
            }
            // The label root is hidden when there is no guerrilla entry, even though its text is
            // then left as it was.
            guerrillaRoot.SetActive(guerrilla != null);

            button.onClick.AddListener(OnClick);
        }

        private void LoadAreaBanner(int areaId)
        {
            var service = new ImageDownloadService();
            StartCoroutine(
                service.GetTexture2D
                (
                    ImageBundleType.QuestSelect,
                    string.Format("AreaBanner/{0}_CP", areaId),
                    (Texture2D tex) =>
                    {
                        if (banner != null)
                        {
                            banner.material = bannerMat;
                            // 3000 is Unity's Transparent render queue.
                            banner.material.renderQueue = 3000;
                            // The sprite covers the whole texture, with its pivot at the
                            // bottom-left corner.
                            AttachSprite(Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero));
                        }
                    },
                    (string err) =>
                    {
                        Debug.LogErrorFormat("Image LoadError\nerror:{0}", err);
                    }
                )
            );
        }

        private void LoadFeatureBanner(int featureId)
        {
            var service = new ImageDownloadService();
            // Feature banners come from the feature's own bundle at the path "Area/banner", not
            // from the QuestSelect bundle.
            var bundleData = service.CreateFeatureBundleData(featureId);
            StartCoroutine(
                service.GetImage<Sprite>
                (
                    bundleData,
                    string.Format("Area/banner"),
                    (Sprite s) => { AttachSprite(s); },
                    (string err) =>
                    {
                        Debug.LogErrorFormat("Image LoadError\nerror:{0}", err);
                    }
                )
            );
        }

        /// <summary>
        /// Ignores a destroyed banner or a null sprite. The white color clears any tint, and the
        /// row height follows the texture, so a 180-pixel-high banner gives a preferred height of
        /// 180.
        /// </summary>
        private void AttachSprite(Sprite sprite)
        {
            if(banner == null || sprite == null)
            {
                return;
            }

            banner.sprite = sprite;
            banner.color = Color.white;
            banner.enabled = true;
            layoutElement.preferredHeight = sprite.texture.height;
        }
    }
}
