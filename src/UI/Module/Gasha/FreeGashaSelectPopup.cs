/*
 * Offers a single draw or a batch of draws from a FreeGasha, paid with friend points. UpdateView
 * takes the gasha under "gasha" and works out how many draws the player's points cover, capped at
 * MaxLumpNum. It shows the points and description, saves the buttons' original colors once, and
 * has UpdateOneButton and UpdateLumpButton enable or grey out each button and write its price. The
 * click handlers store the gasha and the lump flag on the base-class properties, then hide the
 * popup for the caller to read.
 */
using System.Collections;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Gasha
{
  /// <summary>
  /// FPガシャ選択ポップアップ.
  /// </summary>
  public class FreeGashaSelectPopup : GashaSelectPopupBase
  {
    public const string DataKeyGasha = "gasha";

    private App.Model.FreeGasha gasha;

    /// <summary>
    /// 所持FP表示テキスト.
    /// </summary>
    [SerializeField]
    private Text fpLabel;

    /// <summary>
    /// OneGashaボタンの押下価格表示テキスト.
    /// </summary>
    [SerializeField]
    private Text onePrice;

    /// <summary>
    /// OneGashaボタン表示テキスト.
    /// </summary>
    [SerializeField]
    private Text oneText;

    /// <summary>
    /// OneGashaボタンのFPアイコン.
    /// </summary>
    [SerializeField]
    private Image oneFPIcon;

    /// <summary>
    /// 一括引きガシャボタンの押下価格表示テキスト.
    /// </summary>
    [SerializeField]
    private Text lumpPrice;

    /// <summary>
    /// LumpGashaボタン表示テキスト.
    /// </summary>
    [SerializeField]
    private Text lumpText;

    /// <summary>
    /// LumpGashaボタンのFPアイコン.
    /// </summary>
    [SerializeField]
    private Image lumpFPIcon;

    /// <summary>
    /// 説明文テキスト.
    /// </summary>
    [SerializeField]
    private Text description;

    /// <summary>
    /// 1回ガシャボタン.
    /// </summary>
    [SerializeField]
    private Button oneButton;

    /// <summary>
    /// 一括引きガシャボタン.
    /// </summary>
    [SerializeField]
    private Button lumpButton;

    /// <summary>
    /// 無効表示前の各表示色.
    /// </summary>
    private Color oneTextColor, onePriceColor, oneFPIconColor, lumpTextColor, lumpPriceColor, lumpFPIconColor;

    /// <summary>
    /// Limits the color capture in UpdateView to the first call, so a later call never saves
    /// greyed-out colors as the originals.
    /// </summary>
    private bool defaultColorsSaved;

    /// <summary>
    /// 一括引きガシャの最大回数.
    /// </summary>
    protected const int MaxLumpNum = 10;

    /// <summary>
    /// ボタン無効時、FPアイコンのAlpha値.
    /// </summary>
    protected const float DisabledFPIconAlpha = 0.5f;

    /// <summary>
    /// 画面表示更新
    /// </summary>
    public override void UpdateView(System.Collections.Hashtable datas)
    {
      base.UpdateView(datas);

      this.SelectedGasha = null;
      this.IsUseTicket = false;

      // The gasha is required: if the key is missing it is null, and reading its price below
      // throws.
      App.Model.FreeGasha gasha = datas.ContainsKey(DataKeyGasha) ? datas[DataKeyGasha] as App.Model.FreeGasha : null;
      this.gasha = gasha;

      var user = UserData.OwnUser;
      // Uses integer division: 2,350 points at price 200 give 11, which is capped to 10. A price
      // of 0 throws a division by zero.
      var remainNum = Mathf.Min(MaxLumpNum, user.friend_point / gasha.price);

      this.fpLabel.text = user.friend_point.ToString();
      this.description.text = gasha.description;

      if (!this.defaultColorsSaved) {
        this.oneTextColor = this.oneText.color;
        this.onePriceColor = this.onePrice.color;
        this.oneFPIconColor = this.oneFPIcon.color;
        this.lumpTextColor = this.lumpText.color;
        this.lumpPriceColor = this.lumpPrice.color;
        this.lumpFPIconColor = this.lumpFPIcon.color;
        this.defaultColorsSaved = true;
      }

      this.UpdateOneButton(remainNum);
      this.UpdateLumpButton(remainNum);
    }

    /// <summary>
    /// OneGashaボタン押下時の処理.
    /// </summary>
    public void OnClickOneGashaButton()
    {
      this.SelectedGasha = this.gasha;
      this.IsLump = false;
      this.IsUseTicket = false;
      this.Hide();
    }

    /// <summary>
    /// LumpGashaボタン押下時の処理.
    /// </summary>
    public void OnClickLumpGashaButton()
    {
      this.SelectedGasha = this.gasha;
      this.IsLump = true;
      this.IsUseTicket = false;
      this.Hide();
    }

    protected void UpdateOneButton(int remainNum)
    {
      // With no affordable draw, the button is disabled and its texts turn grey. The icon keeps
      // its color but drops to half alpha.
      if (remainNum == 0) {
        this.oneButton.interactable = false;
        this.oneText.color = Color.gray;
        this.onePrice.color = Color.gray;
        var tmpColor = this.oneFPIcon.color;
        this.oneFPIcon.color = new Color(tmpColor.r, tmpColor.g, tmpColor.b, DisabledFPIconAlpha);
      } else if (this.defaultColorsSaved) {
        this.oneButton.interactable = true;
        this.oneText.color = this.oneTextColor;
        this.onePrice.color = this.onePriceColor;
        this.oneFPIcon.color = this.oneFPIconColor;
      }
      
      // The single-draw price is written even when the button is disabled, for example "x200".
      this.onePrice.text = "x" + this.gasha.price.ToString();
    }

    protected void UpdateLumpButton(int remainNum)
    {
      // A lump draw needs at least two affordable draws. At price 500, 1,000 points give remainNum
      // 2 and the button is enabled; 999 points give 1 and it is disabled.
      if (remainNum < 2) {
        this.lumpButton.interactable = false;
        this.lumpText.color = Color.gray;
        this.lumpPrice.color = Color.gray;
        var tmpColor = this.oneFPIcon.color;
        this.lumpFPIcon.color = new Color(tmpColor.r, tmpColor.g, tmpColor.b, DisabledFPIconAlpha);
      } else if (this.defaultColorsSaved) {
        this.lumpButton.interactable = true;
        this.lumpText.color = this.lumpTextColor;
        this.lumpPrice.color = this.lumpPriceColor;
        this.lumpFPIcon.color = this.lumpFPIconColor;
      }
      
      // The label and price follow remainNum, so 7 draws at price 200 show "x1400". When the
      // button is disabled, they still show the 0 or 1.
      this.lumpText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_LUMP"), remainNum);
      this.lumpPrice.text = "x" + (remainNum * this.gasha.price).ToString();
    }
  }
}
