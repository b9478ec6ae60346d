/*
 * Result popup for a box draw that fills a scroll list with the box results once the show
 * animation ends. It shows the again button only when a draw exists and EnableGashaAgain finds the
 * box item in stock. When the key type maps to a key id, that key must also be in stock.
 */
using UnityEngine;
using System.Collections;

namespace UI.Module.Gasha {
	public class GashaBoxResultPopup : GashaResultPopupBase {
		[SerializeField]
		private ScrollListController listcontroller;
		public override void UpdateView(Hashtable datas) {
			base.UpdateView(datas);

			gashaAgain = false;
			ShowFinishCallBack = ShowFinish;

			SetActiveAgain(isGashaExist && EnableGashaAgain());
		}

		private int GetItemCount(int key) {
			App.Model.UserItem item = UserData.Item.FindById(key);
			return item == null ? 0 : item.count;
		}

		private bool EnableGashaAgain() {
			var keyType = gashaPlayData.GashaRequestData.KeyType;
			int boxItemCount = 0;
			boxItemCount = GetItemCount (gashaPlayData.GashaRequestData.BoxId);
			if (boxItemCount <= 0) {
				return false;
			}
			int keyId = 0;
			// Key types not listed here leave keyId at 0, and that case is treated as needing no
			// key.
			switch(keyType) {
			case GashaKeyType.Gold:
				keyId = gashaPlayData.GashaRequestData.GoldKeyId;
				break;
			case GashaKeyType.Silver:
				keyId = gashaPlayData.GashaRequestData.SilverKeyId;
				break;
			case GashaKeyType.Bronze:
				keyId = gashaPlayData.GashaRequestData.BronzeKeyId;
				break;
			}
			if (keyId == 0) {
				return true;
			}
			boxItemCount = GetItemCount (keyId);
			if (boxItemCount > 0) {
				return true;
			}
			return false;
		}

		private void ShowFinish () {
            listcontroller.Initialize (gashaPlayData.BoxResults);
		}
	}
}
