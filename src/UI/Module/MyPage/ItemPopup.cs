/*
 * Lists user items in a popup: UpdateView takes the List<UserItem> stored under Keys.Items, and
 * the list is filled only once showing finishes, through the ShowFinishCallBack set in Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using System.Collections.Generic;
using System.Collections;

namespace UI.Module.MyPage
{
    /// <summary>
    /// アイテムポップアップ
    /// </summary>
    public class ItemPopup : Module.Common.Popup.PopupBase
    {
		public enum Keys
		{
			Items,
		}

        #region InspectorData
        [SerializeField]
        private ScrollListController listController;
        #endregion

        private List<UserItem> items;

        public override void Initialize()
        {
			if(IsInitialize) return;
			base.Initialize();
			this.ShowFinishCallBack = OnShowFinishCallback;
            listController.Initialize();
        }
		public override void UpdateView(Hashtable datas)
		{
            base.UpdateView(datas);
            // A missing entry or a value of another type leaves items null.
            items = datas[Keys.Items] as List<UserItem>;
		}

		private void OnShowFinishCallback()
		{
            listController.UpdateList(items);
		}
	}
}
