/*
 * Shows a scrollable list of guild conditions and tracks which one the player picks. Initialize
 * routes the scroll list's node selection to OnClickNode. UpdateView fills the list, turns on the
 * marker of the node whose condition id matches selectId, and stores the caller's selectIndex.
 * Each click clears the previous node's marker, lights the clicked one and records its index,
 * which callers read through SelectNodeIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Friend{

  public class GuildStyleSelectPopup : UI.Module.Common.Popup.PopupBase {

    [SerializeField]  private ScrollListController   scrollListController    = null;

    private GuildActivityStyleNode nowNode = null; //現在の選択ノード
    /// <summary>
    /// Stays -1 until UpdateView or a click sets it.
    /// </summary>
    private int selectNodeIndex = -1;
    public int SelectNodeIndex{
      get { return this.selectNodeIndex; }
    }

    #region method
    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize() {
      if ( IsInitialize )	return;

      base.Initialize();

      this.HideFinishCallBack = new ModuleBase.CallbackEvent( this.OnHideFinishCallBack );

      //ScrollListController初期化・登録
      scrollListController.Initialize();
      scrollListController.onSelectNode = OnClickNode;

    }

    /// <summary>
    /// 画面更新
    /// </summary>
    public override void UpdateView( System.Collections.Hashtable datas ) {
      base.UpdateView (datas);

      List<App.Model.GuildCondition> list = datas[ "list" ] as List<App.Model.GuildCondition>;
      // The hashtable must hold list, selectIndex and selectId; unboxing a missing selectIndex or
      // selectId throws.
      int selectIndex = (int)datas[ "selectIndex" ];
      int selectId = (int)datas[ "selectId" ];

      scrollListController.UpdateList( list );

      // 初期表示ノードに入っているActiveをON
      SetInitNodeEnable(selectId);

      // selectIndex is stored as given and is not derived from selectId, so the two must agree for
      // the lit row and the reported index to match.
      this.selectNodeIndex = selectIndex;
    }

    protected override void OnDestroy (){
      OnHideFinishCallBack();

      base.OnDestroy();
    }

    /// <summary>
    /// 非表示のコールバック
    /// </summary>
    private void OnHideFinishCallBack() {

    }

    /// <summary>
    /// ノード選択時のコールバック
    /// </summary>
    private void OnClickNode( int index, object obj, ScrollListNode node ) {
      if( nowNode != null ) {
        nowNode.SelectNode(false);
      }
      GuildActivityStyleNode newNode = node as GuildActivityStyleNode;
      newNode.SelectNode(true);
      nowNode = newNode;

      this.selectNodeIndex = index;

    }

    /// <summary>
    /// ONボタンの非表示を初期化
    /// </summary>
    private void SetInitNodeEnable(int enableId) {
      // Reads the nodes already under contentTop after UpdateList, so each node's baseData must be
      // set. If two nodes share the id, both are lit and nowNode ends on the later one.
      GuildActivityStyleNode[] nodeList = this.contentTop.GetComponentsInChildren<GuildActivityStyleNode>();
      foreach (var node in nodeList) {
        if( enableId == node.baseData.id) { 
          node.SelectNode(true);
          this.nowNode = node;
        } else {
          node.SelectNode(false);
        }
      }
    }
    #endregion
  }
}
