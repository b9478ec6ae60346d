/*
 * Lets the player pick a new profile icon from a scroll list and confirm it. The caller supplies
 * the icons through createIconListCallback, which also receives CheckUniqueIconIdExist to test
 * whether an icon has been seen. The caller also supplies confirmIconRequestCallback, a coroutine
 * that runs with the chosen icon id. Clicking an icon clears its new mark by saving its id to the
 * game manager's checker, then toggles the selection, which drives the confirm button. Confirming
 * runs the request and hides the popup, and hiding clears the selection and the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.Profile
{
  /// <summary>
  /// アイコンの変更選択ポップアップ
  /// </summary>
  public class IconSelectPopup : UI.Module.Common.Popup.PopupBase
  {
    //---------------
    // Field & Parameter
    //---------------
    [SerializeField] private ScrollListController scrollListController = null;
    [SerializeField] private GameObject closeButton = null;
    [SerializeField] private Button confirmButton = null;
    [SerializeField] private Text confirmButtonText = null;
    /// <summary>
    /// Reused across showings. CreateUserIconList empties it and passes it by ref, so the callback
    /// can either fill it or replace it.
    /// </summary>
    private List<App.Model.UserIcon> userIconList = new List<App.Model.UserIcon>();
    private App.Model.UserIcon selectUserIcon = null;
    private UserIconNode selectNode = null;
    /// <summary>
    /// Blocks a second confirm while a request coroutine is still running.
    /// </summary>
    private bool isRequest = false;
    public delegate bool CheckAction<T>( T obj);
    public delegate void CreateCallback( ref List<App.Model.UserIcon> refList, CheckAction<App.Model.UserIcon> checkAction );
    public delegate IEnumerator RequestCallback( int id );
    public CreateCallback createIconListCallback;
    public RequestCallback confirmIconRequestCallback;

    //---------------
    // Method
    //---------------
    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize()
    {
      if( IsInitialize ) return;

      base.Initialize();

      ShowFinishCallBack = OnShowFinishCallBack;

      this.confirmButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("PROFILE_SELECT_ICON_CONFIRM_BUTTON");
      scrollListController.Initialize();
      scrollListController.onSelectNode = OnClickUserIcon;
      this.AddBtnEventListener(this.closeButton, Hide);
      this.AddBtnEventListener(confirmButton.gameObject, OnClickConfirmButton);
    }

    /// <summary>
    /// 画面表示更新
    /// </summary>
    public override void UpdateView( System.Collections.Hashtable datas )
    {
      base.UpdateView(datas);

      // Confirm starts disabled on each update, since no icon has been selected in the new list
      // yet.
      this.confirmButton.interactable = false;
      this.confirmButtonText.color = App.Colors.Disable;

      scrollListController.UpdateList( CreateUserIconList() );
    }

    /// <summary>
    /// 表示後のコールバック
    /// </summary>
    private void OnShowFinishCallBack() {
      scrollListController.Reset();
    }

    /// <summary>
    /// 非表示の終了時コールバック
    /// </summary>
    protected override void OnFinishHide()
    {
      base.OnFinishHide();

      // Clearing after the hide finishes means the next showing starts without a stale icon, node
      // or list.
      Clear();
    }

    /// <summary>
    /// クリア
    /// </summary>
    private void Clear() {
      this.selectNode = null;
      this.selectUserIcon = null;
      this.userIconList.Clear();
    }

    /// <summary>
    /// ユーザーアイコンリスト作成
    /// </summary>
    private List<App.Model.UserIcon> CreateUserIconList() {
      this.userIconList.Clear();
      if( createIconListCallback != null ) {
        // If no callback is set, the list stays empty and the popup shows no icons.
        createIconListCallback( ref this.userIconList , this.CheckUniqueIconIdExist );
      }
      return this.userIconList;
    }

    #region Button event
    /// <summary>
    /// 決定ボタン押下時
    /// </summary>
    private void OnClickConfirmButton()
    {
      if( this.isRequest ) return;
      if( this.selectUserIcon == null ) return;
      this.isRequest = true;

      this.StartCoroutine(UseIconRequest(this.selectUserIcon.icon_id));
    }

    /// <summary>
    /// アイコン使用リクエスト
    /// </summary>
    private IEnumerator UseIconRequest( int newIconId ) {
      if( confirmIconRequestCallback != null ) {
        // The popup waits for the caller's coroutine to finish before it unlocks confirm and
        // closes.
        yield return confirmIconRequestCallback(newIconId);
      }

      this.isRequest = false;

      this.Hide();
    }
    #endregion

    #region Select icon
    /// <summary>
    /// ユーザーアイコン選択時のコールバック
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="data">Data.</param>
    /// <param name="node">Node.</param>
    private void OnClickUserIcon( int index, object data, ScrollListNode node )
    {
      App.Model.UserIcon userIcon = data as App.Model.UserIcon;

      UserIconNode iconNode = node as UserIconNode;
      if( iconNode == null || userIcon == null ) {
        Debug.LogError("UserIcon or UserIconNode is null");
        return;
      }

      // The new mark is cleared on the first click. The id is saved to the checker so the icon
      // counts as seen next time, and the node redraws without the mark.
      if( userIcon.IsNew ) {
        this.SaveUniqueIconId(userIcon);
        userIcon.IsNew = false;
        iconNode.UpdateIcon();
      }

      ToggleSelect(userIcon, iconNode);
    }

    /// <summary>
    /// 選択切り替え
    /// </summary>
    private void ToggleSelect(App.Model.UserIcon icon, UserIconNode node) {

      // Clicking the same icon twice turns it off. For example, selecting A turns confirm on, and
      // clicking A again sets IsSelected to false and turns confirm off.
      icon.IsSelected = !icon.IsSelected;
      node.ChangeVisibleMask(icon.IsSelected);

      // Switching from icon A to icon B unselects A, hides A's mask and forces confirm on, because
      // B was just flipped to selected above.
      if( this.selectUserIcon != null && this.selectUserIcon.icon_id != icon.icon_id) {
        this.selectUserIcon.IsSelected = false;
        if( this.selectNode != null && this.selectNode != node ) {
          this.selectNode.ChangeVisibleMask(false);
        }
        this.confirmButton.interactable = true;
        this.confirmButtonText.color = Color.white;
      }else {
        // On the first selection or a repeat click on the same icon, confirm follows the icon's
        // new selected state.
        this.confirmButton.interactable = icon.IsSelected;
        this.confirmButtonText.color = icon.IsSelected ? Color.white : App.Colors.Disable;
      }

      this.selectUserIcon = icon;
      this.selectNode = node;
    }
    #endregion

    #region "New" checker
    /// <summary>
    /// ユニークIDとして保存する文字列取得
    /// </summary>
    private string GetUniqueIconId(App.Model.UserIcon icon) {
      // The key is the UserIconPrefix enum name, an underscore and the icon id, for example
      // "UserIconPrefix_12" for icon 12, so each icon has its own seen entry.
      string uniqueID = Util.UniqueIDChecker.SaveKey.UserIconPrefix.ToString();
      uniqueID = uniqueID + "_" + icon.icon_id;
      return uniqueID;
    }

    /// <summary>
    /// IDの存在チェック
    /// </summary>
    private bool CheckUniqueIconIdExist( App.Model.UserIcon icon ) {
      Util.UniqueIDChecker checker = Singleton<GameManager>.Instance.IsNewChecker;
      string id = this.GetUniqueIconId(icon);
      return checker.CheckIDExisted(id);
    }

    /// <summary>
    /// ユニークIDの保存
    /// </summary>
    private void SaveUniqueIconId( App.Model.UserIcon icon ) {
      Util.UniqueIDChecker checker = Singleton<GameManager>.Instance.IsNewChecker;
      string id = this.GetUniqueIconId(icon);
      checker.AddID( id, true );
    }
    #endregion
  }
}
