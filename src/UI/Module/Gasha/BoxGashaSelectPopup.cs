/*
 * Lets the player draw from a box gasha using gold, silver or bronze keys. UpdateView takes the
 * BoxGasha under the "gasha" key, shows its description and either the box count or an infinity
 * label, and rebuilds the key-type maps to the six key labels. It then fills each key's name and
 * stock, hands the gasha to BoxGashaButtonController, and starts a coroutine that later passes the
 * key icons to the same controller. Every button handler goes through Execute, which records the
 * gasha, key type and single-or-lump choice on the base-class properties and hides the popup for
 * the caller to read.
 */
using UI.Parts.Gasha;
using App.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Gasha
{
  /// <summary>
  /// BOXガシャ選択ポップアップ.
  /// </summary>
  public class BoxGashaSelectPopup : GashaSelectPopupBase
  {
    public const string DataKeyGasha = "gasha";

    [SerializeField] private Text description;
    [SerializeField] private Text boxLabel;
    [SerializeField] private Text boxInfinityLabel;

    [SerializeField] Text bronzeKeyLabel;
    [SerializeField] Text silverKeyLabel;
    [SerializeField] Text goldKeyLabel;

    [SerializeField] Text bronzeKeyName;
    [SerializeField] Text silverKeyName;
    [SerializeField] Text goldKeyName;

    [SerializeField] private BoxGashaButtonController buttonManager;

    private Dictionary<GashaKeyType,Text> keyNumText;
    private Dictionary<GashaKeyType, Text> keyNameText;

    private BoxGasha gasha;

    /// <summary>
    /// 画面表示更新
    /// </summary>
    public override void UpdateView(System.Collections.Hashtable datas)
    {
      base.UpdateView(datas);

      // Ensures that closing without pressing a button leaves SelectedGasha null; the base
      // UpdateView has already cleared these as well.
      this.SelectedGasha = null;
      this.IsUseTicket = false;

      // The gasha is required: a missing key or another type leaves it null, and the description
      // line then throws.
      BoxGasha gasha = datas[DataKeyGasha] as BoxGasha;
      this.gasha = gasha;
      this.description.text = gasha.description;

      if( gasha.IsInfinityBox() ) {
        this.boxInfinityLabel.gameObject.SetActive(true);
        this.boxLabel.gameObject.SetActive(false);
      }else {
        this.boxInfinityLabel.gameObject.SetActive(false);
        this.boxLabel.gameObject.SetActive(true);
        this.boxLabel.text = gasha.GetBoxNum().ToString();
      }

      // Both maps are rebuilt on every call because Add throws on a duplicate key. SetKeyInfo
      // indexes them, so they must exist before it runs.
      this.keyNumText = new Dictionary<GashaKeyType, Text>();
      this.keyNumText.Add(GashaKeyType.Gold, this.goldKeyLabel);
      this.keyNumText.Add(GashaKeyType.Silver, this.silverKeyLabel);
      this.keyNumText.Add(GashaKeyType.Bronze, this.bronzeKeyLabel);

      this.keyNameText = new Dictionary<GashaKeyType, Text>();
      this.keyNameText.Add(GashaKeyType.Gold,this.goldKeyName);
      this.keyNameText.Add(GashaKeyType.Silver, this.silverKeyName);
      this.keyNameText.Add(GashaKeyType.Bronze, this.bronzeKeyName);

      // The coroutine runs synchronously up to its first yield. UpdateIcon therefore usually runs
      // after buttonManager.UpdateView below. If no key has an item, nothing yields and UpdateIcon
      // runs immediately, before SetKeyInfo and UpdateView.
      StartCoroutine(this.LoadItemIcons(gasha));

      this.SetKeyInfo(GashaKeyType.Gold);
      this.SetKeyInfo(GashaKeyType.Silver);
      this.SetKeyInfo(GashaKeyType.Bronze);

      this.buttonManager.UpdateView(gasha);
    }

    /// <summary>
    /// A key's name and stock are shown only when IsInvalidKey returns true for it. Otherwise both
    /// labels are hidden and their text is left unchanged.
    /// </summary>
    private void SetKeyInfo(GashaKeyType type) {
      bool isActive = false;
      if( gasha.IsInvalidKey(type) ) {
        isActive = true;
        this.keyNameText[type].text = gasha.GetKeyName(type);
        this.keyNumText[type].text = this.GetStockKeyTextNum(type);
      }

      this.keyNameText[type].gameObject.SetActive(isActive);
      this.keyNumText[type].gameObject.SetActive(isActive);
    }

    /// <summary>
    /// アイテムアイコンの読み込み
    /// </summary>
    private IEnumerator LoadItemIcons( BoxGasha gasha) {

      // The order is fixed. Each key waits for its sprite before the next one starts, so the loads
      // run one after another rather than in parallel.
      var keyList = new List<GashaKeyType>() { GashaKeyType.Gold, GashaKeyType.Silver, GashaKeyType.Bronze };
      var gashaIcons = new Dictionary<GashaKeyType, Sprite>();

      foreach (var keyType in keyList) {
        Sprite itemSprite = null;
        var item = gasha.GetKeyItem(keyType);

        // Keys with no item, or whose load fails, still get a null entry here. This lets
        // UpdateIcon find all three keys in the dictionary.
        if (item != null) {
          var service = new Resource.ImageDownloadService();
          string spriteName = string.Format("icon_{0}", item.icon_id);
          string atlasName = App.Util.AtlasNameManager.ConvertItemIconAtlasName(item.icon_id);
          yield return StartCoroutine(service.GetAtlasSprite(Resource.ImageBundleType.Global, atlasName, spriteName,
                                                             (image) => {
                                                               itemSprite = image;
                                                             },
                                                             (err) => {
                                                               Debug.LogWarningFormat("Sprite Loaderror\n spriteName: {0}, err: {1}", spriteName, err);
                                                             },
                                                             false));
        }

        gashaIcons.Add(keyType, itemSprite);
      }

      this.buttonManager.UpdateIcon(gasha, gashaIcons);
    }

    protected string GetStockKeyTextNum(GashaKeyType keyType)
    {
      // An infinite key shows "x∞"; otherwise the count is shown, so 3 keys give "x3".
      var keyNum = gasha.IsInfinityKey(keyType) ? "∞" : gasha.GetKeyNum(keyType).ToString();
      return string.Format("x{0}", keyNum);
    }

    /// <summary>
    /// ガシャを引く(ゴールド×１枚消費)
    /// </summary>
    public void OnClikcGoldOne()
    {
      this.Execute(GashaKeyType.Gold, false);
    }
    /// <summary>
    /// ガシャを引く(ゴールド×５枚消費)
    /// </summary>
    public void OnClickGoldLump() {
      this.Execute(GashaKeyType.Gold, true);
    }

    /// <summary>
    /// ガシャを引く(シルバー×１枚消費)
    /// </summary>
    public void OnClikcSilverOne()
    {
      this.Execute(GashaKeyType.Silver, false);
    }

    /// <summary>
    /// ガシャを引く(シルバー×５枚消費)
    /// </summary>
    public void OnClickSilverLump()
    {
      this.Execute(GashaKeyType.Silver, true);
    }

    /// <summary>
    /// ガシャを引く(ブロンズ×１枚消費)
    /// </summary>
    public void OnClikcBronzeOne()
    {
      this.Execute(GashaKeyType.Bronze, false);
    }

    /// <summary>
    /// ガシャを引く(ブロンズ×５枚消費)
    /// </summary>
    public void OnClickBronzeLump()
    {
      this.Execute(GashaKeyType.Bronze, true);
    }

    /// <summary>
    /// 実行する
    /// </summary>
    private void Execute(GashaKeyType keyType, bool isLump)
    {
      // The caller reads these after Hide. IsUseTicket stays false for every box draw, and IsLump
      // comes from the button that was pressed.
      this.SelectedGasha = this.gasha;
      this.IsLump = isLump;
      this.IsUseTicket = false;
      this.GashaKeyType = keyType;
      this.Hide();
    }
  }
}
