/*
 * Fills one store product row from an App.Model.AppProduct: name, amount, formatted price,
 * description and a bonus badge. It then downloads the coin icon asynchronously. Tapping the row's
 * button reports it as selected, and the store popup reads GetSprite from the selected row to pass
 * its icon on with the purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaymentListNode : ScrollListNode
{

    [SerializeField]
    private Image stoneIconImg;

    [SerializeField]
    private Text productName;

    [SerializeField]
    private Text num;

    [SerializeField]
    private Image bounsBgImg;

    [SerializeField]
    private Text boundsText;

    [SerializeField]
    private Image otokuImg;

    [SerializeField]
    private Text payment;

    [SerializeField]
    private Text description;

    [SerializeField]
    private Button button;

    private void Awake()
    {
        button.onClick.AddListener(() =>
        {
            this.SelectNode();
        });
    }

    /// <summary>
    /// ノード view更新.
    /// </summary>
    /// <param name="data"></param>
    protected override void UpdateNodeInner(object data)
    {
        var res = data as App.Model.AppProduct;

        productName.text = res.name;
        num.text = res.num.ToString();
        // The product supplies its own format string for the price.
        payment.text = string.Format(res.strFmt, res.payment);

        // The bonus background, text and badge appear only when the bonus count is positive; they
        // are hidden again for rows without one.
        bool bounsFlagOn = res.bounsNum > 0;
        bounsBgImg.enabled = bounsFlagOn;
        boundsText.enabled = bounsFlagOn;
        otokuImg.enabled = bounsFlagOn;
        if (bounsFlagOn)
        {
            boundsText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("RUSHSTONE_POPUP_UNIT_RUSHSTONE"), res.bounsNum);
        }
        description.text = res.userPayCoin.description;

        LoadIconSprite(res.userPayCoin);
    }

    public Sprite GetSprite()
    {
        // Returns whatever sprite is currently set, which may not be this product's icon if the
        // download has not finished.
        return stoneIconImg.sprite;
    }

    private void LoadIconSprite(App.Model.UserPaycoin paycoin)
    {
        // The icon stays hidden until the download callback sets a sprite. The null checks skip
        // the update if the image was destroyed or no sprite came back.
        stoneIconImg.enabled = false;
        Resource.ImageDownloadService imageDownloadService = new Resource.ImageDownloadService();
        StartCoroutine(imageDownloadService.GetAtlasSprite(Resource.ImageBundleType.Global, paycoin.GetAtlasName(), paycoin.GetSpriteName(), s =>
        {
            if (stoneIconImg != null && s != null)
            {
                stoneIconImg.sprite = s;
                stoneIconImg.enabled = true;
                stoneIconImg.SetNativeSize();
            }
        }, e =>
        {
            Debug.LogErrorFormat("Image LoadError\n sprite: {0}, error:{1}", paycoin.GetSpriteName(), e);
        }, false));
    }
}
