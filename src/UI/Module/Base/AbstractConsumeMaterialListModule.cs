/*
 * Connects a ConsumeListController to an item detail popup. Initialize has to run before clicks
 * arrive, since it initializes the list and registers the click handler. A clicked id is resolved
 * with GetDataAtIndex, and that material's masterItem is shown in an ItemDropPlacePopup that is
 * created on first use, reused afterwards and destroyed in Destroy.
 */
using System.Collections;
using UnityEngine;
using UI.Module.Rider.Common;

namespace UI.Module.Base
{
   /// <summary>
   /// 消費素材リストを描画するクラス
   /// </summary>
   public abstract class AbstractConsumeMaterialListModule : ModuleBase
   {
      /// <summary>
      /// 消費素材リスト
      /// </summary>
      [SerializeField]
      protected ConsumeListController list;

      /// <summary>
      /// 詳細画面
      /// </summary>
      private ItemDropPlacePopup informationPopup;

      /// <summary>
      /// 描画更新
      /// </summary>
      /// <param name="updateData"></param>
      public abstract void UpdateView(App.Model.UnitUpdate.UpdateBase updateData);

      /// <summary>
      /// モジュール初期化
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();
         this.list.Initialize();
         this.list.onClickNode = this.OnClickMaterialNode;
      }
      
      
      /// <summary>
      /// 破棄
      /// </summary>
      public override void Destroy()
      {
         if (this.informationPopup != null)
         {
            GameObject.Destroy(this.informationPopup.gameObject);
            this.informationPopup = null;
         }
         base.Destroy();
      }

      /// <summary>
      /// 素材クリック時の処理
      /// </summary>
      /// <param name="id"></param>
      private void OnClickMaterialNode(int id)
      {
         // The id must be between 1 and the data count, since GetDataAtIndex returns null outside
         // that range.
         this.ShowPopup(this.list.GetDataAtIndex(id).masterItem);
      }

      /// <summary>
      /// 詳細のポップアップ表示
      /// </summary>
      /// <param name="item"></param>
      private void ShowPopup(App.Model.Item item)
      {
         if (this.informationPopup == null)
         {
            this.informationPopup = ModuleFactory.CreateModule<ItemDropPlacePopup>();
         }

         var param = new Hashtable();
         // ItemDropPlacePopup.UpdateView reads the item back from this "Item" key.
         param.Add("Item", item);
         Singleton<SceneManager>.Instance.AddPopup(this.informationPopup, string.Empty, null, CanvasLabel.ForeFront, param);
      }
   }
} // end of UI.Module.Base
