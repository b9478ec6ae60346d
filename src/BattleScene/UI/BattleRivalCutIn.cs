/*
 * Builds a rival cut-in overlay. On Awake it instantiates the preloaded rival cut-in effect as a
 * child and rescales three text labels to the screen's aspect ratio; setters then fill in level,
 * name and HP. Type selection and character root lookup are forwarded to the effect and do nothing
 * if the effect component was not found.
 */
using UnityEngine;
using BattleScene.Logic;
using Effect;
using UnityEngine.UI;

namespace BattleScene.UI
{
    public class BattleRivalCutIn : MonoBehaviour
    {
        /// <summary>
        /// Extra vertical gap, in anchored units, added below the name when placing the HP label.
        /// </summary>
        const int HpTextLayoutMargin = -4;

        [SerializeField]
        private Text lv;
        [SerializeField]
        private Text rivalName;
        [SerializeField]
        private Text hp;

        private BattleRivalCutInEffect rivalCutInEffect;

        void Awake()
        {
            GameObject asset = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(App.BattleBatchAssetLoader.PreloadEffectKey.RivalCutInEffect);
            BattleAssert.UnexpectedCheck<GameObject>(asset);
            
            GameObject rivalCutInObj = GameObject.Instantiate(asset) as GameObject;
            rivalCutInObj.transform.SetParent(this.gameObject.transform, false);
            rivalCutInEffect = rivalCutInObj.GetComponent<BattleRivalCutInEffect>();

            // fixedRate is the screen width divided by the constant times the height. Example:
            // 1920x1080 gives 1920/1920 = 1.0 and leaves the layout unchanged. 2340x1080 gives
            // 1.21875, which scales each label's x by that factor and grows a 30 point font to 36,
            // since the cast truncates.
            float fixedHeight = 1.7777778f * (float)Screen.height;
            float fixedRate = (float)Screen.width / (float)fixedHeight;
            RectTransform rectTransform = lv.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x * fixedRate, rectTransform.anchoredPosition.y);
            Text text = lv.GetComponent<Text>();
            text.fontSize = (int)(text.fontSize * fixedRate);

            rectTransform = rivalName.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(
                rectTransform.anchoredPosition.x * fixedRate,
                rectTransform.anchoredPosition.y
            );
            text = rivalName.GetComponent<Text>();
            text.fontSize = (int)(text.fontSize * fixedRate);

            rectTransform = hp.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x * fixedRate, rectTransform.anchoredPosition.y);
            text = hp.GetComponent<Text>();
            text.fontSize = (int)(text.fontSize * fixedRate);
        }

        void OnDestroy()
        {
            this.lv = null;
            this.rivalName = null;
            this.hp = null;

            this.rivalCutInEffect = null;
        }

        /// <summary>
        /// キャラクターのルートを取得する
        /// </summary>
        public GameObject GetCharacterRoot()
        {
            if (rivalCutInEffect != null)
            {
                return rivalCutInEffect.GetCharacterRoot();
            }
            return null;
        }

        /// <summary>
        /// エフェクトの種類を指定する
        /// </summary>
        public void SetType(BattleRivalCutInEffect.Type type)
        {
            if (rivalCutInEffect != null)
            {
                rivalCutInEffect.SetType(type);
            }
        }

        /// <summary>
        /// レベルを指定する
        /// </summary>
        public void SetLv(int lv)
        {
            // The level text is the localized prefix followed directly by the number, with no
            // separator.
            this.lv.text = Singleton<LocaleTextManager>.Instance.GetText("LEVELPREFIX") + lv.ToString();
        }

        /// <summary>
        /// ライバル名を指定する
        /// </summary>
        public void SetName(string name)
        {
            rivalName.text = name;

            RectTransform hpRectTransform = hp.GetComponent<RectTransform>();

            // The HP label is placed under the name's actual text height. Example: a name at y =
            // -20 with a preferred height of 30 puts HP at -20 - 30 - 4 = -54. Only y changes; x
            // keeps its Awake scaling.
            hpRectTransform.anchoredPosition = new Vector2(hpRectTransform.anchoredPosition.x, rivalName.rectTransform.anchoredPosition.y - rivalName.preferredHeight + HpTextLayoutMargin);
        }

        /// <summary>
        /// HPを指定する
        /// </summary>
        public void SetHp(int currentHp, int maxHp)
        {
            // Produces the localized HP label, a space, and then "current / max".
            this.hp.text = Singleton<LocaleTextManager>.Instance.GetText("DECK_STATUS_HP") + " " + currentHp.ToString() + " / " + maxHp.ToString();
        }

    }
}
