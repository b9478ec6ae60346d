/*
 * Purchase-complete popup that shows the bought product's icon and a localized message filled with
 * the product's name and amount. Both come from the Hashtable passed to UpdateView, under
 * Keys.Product and Keys.Sprite.
 */
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Payment
{
    /// <summary>
    /// ポップアップ: 課金完了のお知らせ
    /// </summary>
    public class PaymentCompletePopup : PopupBase
    {
        public enum Keys
        {
            Product, // 商品データ
            Sprite // アイコン
        }

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text messageText;

        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);

            App.Model.AppProduct product = datas[Keys.Product] as App.Model.AppProduct;
            Sprite sprite = datas[Keys.Sprite] as Sprite;

            icon.sprite = sprite;

            string text = Singleton<LocaleTextManager>.Instance.GetText("PAYMENT_COMPLETE_POPUP_MESSAGE");
            // Keys.Product must hold an AppProduct, since its fields are read without a null
            // check.
            messageText.text = string.Format(text, product.name, product.num);
        }

    }
}
