/*
 * Shows an item's name, description and drop info in a popup. UpdateView takes the item from the
 * "Item" key of the parameter table. On show, OnStartShow restores the window size and a 0.3
 * second slide moves the content from animationStartPos back to the original window position.
 */
using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{

   /// <summary>
   /// アイテムの解説と入手方法を表示する
   /// </summary>
   public class ItemDropPlacePopup : PopupBase
   {
      [SerializeField]
      private Text itemName;

      [SerializeField]
      private Text itemInfo;

      [SerializeField]
      private Text dropInfo;

      protected override void OnStartShow()
      {
         base.OnStartShow();
         // Resets the content size to the stored original before each show.
         this.contentTopRect.sizeDelta = this.originWindowSize;
      }

      /// <summary>
      /// 演出オーバーライド用の処理
      /// </summary>
      protected override IEnumerator ShowAnimation()
      {
         // Keeps the current z while jumping to the start position, then tweens the anchors back.
         // The wait equals the tween time, so the coroutine ends when the slide does.
         this.contentTop.transform.localPosition = new Vector3(this.animationStartPos.x, this.animationStartPos.y, this.contentTop.transform.localPosition.z);
         iTween.MoveTo(
             this.contentTop,
             iTween.Hash(
                 "x", this.originWindowPos.x,
                 "y", this.originWindowPos.y,
                 "time", 0.3f,
                 "isAnchors", true
             )
         );
         yield return new WaitForSeconds(0.3f);
      }

      /// <summary>
      /// popupの描画更新を行う
      /// </summary>
      public override void UpdateView(Hashtable datas)
      {
         // A missing table, a missing key or a value that is not an Item only logs, and the
         // previous texts stay on screen.
         if (datas == null || datas.ContainsKey("Item") == false)
         {
            Debug.LogWarning("param not exist");
            return;
         }

         var item = datas["Item"] as App.Model.Item;

         if (item == null)
         {
            Debug.LogWarning("param not exist");
            return;
         }

         this.itemName.text = item.name;
         this.itemInfo.text = item.description;
         this.dropInfo.text = item.drop_info;
      }

   }
} // end of UI.Module.Rider.Common
