using UnityEngine;

namespace UI.Module.Shop
{
	/// <summary>
	/// Purchase confirmation for a music item: the same purchase as any shop item, with a button to
	/// hear the track first.
	/// </summary>
	public class ShopBgmConfirmPopup : ShopPurchaseConfirmPopup
	{
		public void OnClickListen()
		{
			if (userShop == null)
			{
				return;
			}
			Singleton<App.SoundManager>.Instance.PlayBGM("BGM_Game", string.Format("BGM{0:D4}", userShop.icon_id), false);
		}

		protected override void OnStartHide()
		{
			Singleton<App.SoundManager>.Instance.PlayBGM("BGM_Game", SceneTable.GetSceneData(SceneLabel.Shop).bgm, false);
			base.OnStartHide();
		}
	}
}
