/*
 * Drives two alternative button layouts for a box gasha. The one-draw set has one button per key
 * type; the lump set has a single button and a lump button per key type. UpdateView hides both
 * groups, updates the buttons of the layout that CanLump selects, then shows only that group.
 * UpdateIcon puts the loaded key sprites on the buttons of the same layout.
 */
using App.Model;
using System.Collections.Generic;
using UI.Module.Gasha;
using UnityEngine;

namespace UI.Parts.Gasha
{

  /// <summary>
  /// BoxGashaButtonを管理するコントローラー.
  /// </summary>
  public class BoxGashaButtonController : MonoBehaviour
  {
    [Header("one")]
    [SerializeField] private GameObject one;
    [SerializeField] private BoxGashaButton gold;
    [SerializeField] private BoxGashaButton silver;
    [SerializeField] private BoxGashaButton bronze;
  
    [Header("lump")]
    [SerializeField] private GameObject lump;
    [SerializeField] private BoxGashaButton goldOne;
    [SerializeField] private BoxGashaButton goldLump;
    [SerializeField] private BoxGashaButton silverOne;
    [SerializeField] private BoxGashaButton silverLump;
    [SerializeField] private BoxGashaButton bronzeOne;
    [SerializeField] private BoxGashaButton bronzeLump;

    /// <summary>
    /// 画面更新.
    /// </summary>
    public void UpdateView(BoxGasha gasha)
    {
      // Hiding both groups first and enabling one at the end leaves exactly one group visible,
      // whatever layout the previous gasha used.
      this.one.SetActive(false);
      this.lump.SetActive(false);

      if( gasha.CanLump() ) {
        this.goldOne.UpdateView(gasha, GashaKeyType.Gold, false);
        this.goldLump.UpdateView(gasha, GashaKeyType.Gold, true);
        this.silverOne.UpdateView(gasha, GashaKeyType.Silver, false);
        this.silverLump.UpdateView(gasha, GashaKeyType.Silver, true);
        this.bronzeOne.UpdateView(gasha, GashaKeyType.Bronze, false);
        this.bronzeLump.UpdateView(gasha, GashaKeyType.Bronze, true);
      }else {
        this.gold.UpdateView(gasha, GashaKeyType.Gold, false);
        this.silver.UpdateView(gasha, GashaKeyType.Silver, false);
        this.bronze.UpdateView(gasha, GashaKeyType.Bronze, false);
     }

      this.one.SetActive(!gasha.CanLump());
      this.lump.SetActive(gasha.CanLump());
    }

    /// <summary>
    /// 画面更新.
    /// </summary>
    public void UpdateIcon(BoxGasha gasha, Dictionary<GashaKeyType, UnityEngine.Sprite> icons)
    {

      // This must make the same CanLump choice as UpdateView. The icons dictionary must hold all
      // three key types or the indexer throws; a null sprite is passed through as is.
      if (gasha.CanLump()) {
        this.goldOne.SetKeyImage(icons[GashaKeyType.Gold]);
        this.goldLump.SetKeyImage(icons[GashaKeyType.Gold]);
        this.silverOne.SetKeyImage(icons[GashaKeyType.Silver]);
        this.silverLump.SetKeyImage(icons[GashaKeyType.Silver]);
        this.bronzeOne.SetKeyImage(icons[GashaKeyType.Bronze]);
        this.bronzeLump.SetKeyImage(icons[GashaKeyType.Bronze]);
      }
      else {
        this.gold.SetKeyImage(icons[GashaKeyType.Gold]);
        this.silver.SetKeyImage(icons[GashaKeyType.Silver]);
        this.bronze.SetKeyImage(icons[GashaKeyType.Bronze]);
      }
    }
  }
}
