/*
 * Holds the draw choice a gasha selection popup hands back to its caller: the gasha, ticket use,
 * lump, pay-only and key type. Subclasses set these from their buttons. UpdateView clears all five
 * first, so a popup closed without a choice reports a null SelectedGasha.
 */
using System.Collections;
using App.Model;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Module.Gasha
{
  /// <summary>
  /// ガシャ選択ポップアップ基底
  /// </summary>
  public class GashaSelectPopupBase : UI.Module.Common.Popup.PopupBase
  {
    public IGasha SelectedGasha { get; protected set; }
    public bool IsUseTicket { get; protected set; }
    public bool IsLump { get; protected set; }
    public bool IsPayOnly { get; protected set; }
    public GashaKeyType GashaKeyType { get; protected set; }

    /// <summary>
    /// 画面表示更新
    /// </summary>
    public override void UpdateView(System.Collections.Hashtable datas)
    {
      this.SelectedGasha = null;
      this.IsUseTicket = false;
      this.IsLump = false;
      this.IsPayOnly = false;
      this.GashaKeyType = GashaKeyType.None;
      
      base.UpdateView(datas);
    }
  }
}
