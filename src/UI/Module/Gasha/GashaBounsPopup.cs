/*
 * Shows a gasha's bonus rewards in two tabs, fixed and lottery. UpdateView builds one TabRewards
 * entry per tab from the GashaRewards and the description, picks the starting tab and selects it
 * on the TabButtonController. The controller's change callback, OnChangeSelect, fills the
 * description text and reward list for that tab. The tab buttons stay hidden while the popup shows
 * and appear afterwards only when both reward sets are non-empty. OnDisable resets the
 * controller's last selected tab.
 */
using System.Collections.Generic;
using System.Collections;
using App.Model;
using UI.Module.Common;
using UI.Parts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Gasha
{

  /// <summary>
  /// ガシャボーナスポップアップ
  /// </summary>
  public class GashaBounsPopup : UI.Module.Common.Popup.PopupBase
  {
    /// <summary>
    /// Tab
    /// </summary>
    public enum Tab
    {
      /// <summary>
      /// Tab values start at 1. UpdateList subtracts 1 to index tabRewards, so ModeFixed maps to
      /// entry 0 and ModeLot to entry 1.
      /// </summary>
      None = 0,
      ModeFixed = 1,
      ModeLot = 2
    }

    [SerializeField]
    private UI.Module.Common.TabButtonController tabButtonController;

    [SerializeField]
    private ModelListController listController;

    [SerializeField]
    private Text descriptionText;

    /// <summary>
    /// 対応した各Tabの中身情報
    /// </summary>
    private List<TabRewards> tabRewards;

    /// <summary>
    /// タブボタンを表示するか
    /// </summary>
    private bool tabButtonEnable;

    /// <summary>
    /// Tabの中に入る文字列と報酬情報
    /// </summary>
    private class TabRewards
    {
      public App.Model.Reward[] rewards;
      public string descriptions;

      public TabRewards(App.Model.Reward[] array, string text)
      {
        this.rewards = array;
        this.descriptions = text;
      }
    }

    public override void Initialize()
    {
      base.Initialize();
      this.tabButtonController.Initialize();
      this.tabButtonController.OnChangeSelect = OnChangeSelect;
      this.listController.Initialize();
    }

    public override void UpdateView(System.Collections.Hashtable datas)
    {
      GashaRewards rewards = datas["rewards"] as GashaRewards;
      string description = datas["description"] as string;

      // Null rewards leave the previous tabs and the previous selection unchanged.
      if ( rewards != null ) {
        this.tabRewards = null;
        this.tabRewards = new List<TabRewards>
        {
          new TabRewards(rewards.fixed_rewards, description + Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_FIXED_TEXT")),
          new TabRewards(rewards.lot_rewards, description + Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_LOT_TEXT")),
        };

        var selectTab = 0;
        this.tabButtonEnable = false;
        // Empty fixed rewards start on lottery; empty lottery rewards start on fixed. Only when
        // both are non-empty are the tab buttons enabled, starting on fixed. If both are empty,
        // the first branch picks lottery.
        if (rewards.fixed_rewards.Length == 0) {
          selectTab = (int)Tab.ModeLot;
        } else if (rewards.lot_rewards.Length == 0) {
        selectTab = (int)Tab.ModeFixed;
        }
        else {
          selectTab = (int)Tab.ModeFixed;
          this.tabButtonEnable = true;
        }
        this.tabButtonController.SelectTab(selectTab);
      }
    }

    protected override void OnStartShow()
    {
      this.tabButtonController.gameObject.SetActive(false);
      base.OnStartShow();
    }

    protected override void OnFinishShow()
    {
      this.tabButtonController.gameObject.SetActive(this.tabButtonEnable);
      base.OnFinishShow();
    }

    /// <summary>
    /// リストを更新
    /// </summary>
    private void UpdateList(int tabIndex)
    {
      int tab = tabIndex - 1;
      // Ignores tabs that are out of range, such as None (0 becomes -1), and calls made before any
      // rewards have arrived.
      if (this.tabRewards == null || tab < 0 || tab >= this.tabRewards.Count) {
        return;
      }
      this.descriptionText.text = this.tabRewards[tab].descriptions;
      this.listController.CreateList(new List<ModelBase>(this.tabRewards[tab].rewards));
    }

    /// <summary>
    /// タブ切り替えコールバック
    /// </summary>
    public void OnChangeSelect(int lastTab, int currentTab)
    {
      this.UpdateList(currentTab);
    }

    /// <summary>
    /// 非アクティブになる時に最初に押されているTabの位置を最初に戻す
    /// 戦利品からくるポップアップ以外にも使用しているので
    /// </summary>
    private void OnDisable()
    {
      this.tabButtonController.InitLastSelectedButtonId();
    }
  }
}
