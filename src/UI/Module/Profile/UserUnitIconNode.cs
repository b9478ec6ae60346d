/*
 * List node that shows one rider icon, a selection frame and a mark for the saved favorite. A
 * click plays a sound chosen by the frame's current state, then reports the selection through the
 * inherited SelectNode.
 */
using App;
using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Profile
{
	public class UserUnitIconNode : ScrollListNode
	{
		#region UnityEditor
		[SerializeField]
		private Button button = null;

		[SerializeField]
		private IconBase iconBase = null;

		[SerializeField]
		private Image selectedFrame = null;


		/// <summary>
		/// お気に入り中のマーク表示
		/// </summary>
		[SerializeField]
		private Image setMark = null;
		#endregion UnityEditor


		private void Awake()
		{
			this.button.onClick.AddListener(this.OnClickIcon);
		}

		protected override void UpdateNodeInner( System.Object data )
		{
			UserRider rider = data as UserRider;
			if(rider == null)
			{
				Debug.LogError ("rider is null.");
				return;
			}

			this.iconBase.SetIcon (rider);

			// The frame follows the in-popup selection flag, while the mark below follows the
			// saved favorite, so the two can differ until the choice is confirmed.
			this.selectedFrame.enabled = rider.IsSelectedFavorite;

			// お気に入り中のマークを表示
			setMark.enabled = rider.IsFavorite();
		}

		public void SetSelectEnabled( bool enabled )
		{
			// Lets the owning popup change the frame without rebuilding the node.
			this.selectedFrame.enabled = enabled;
		}


		// ========================================
		// イベント
		// ========================================

		private void OnClickIcon()
		{
			// SE再生
			if( !this.selectedFrame.enabled )
			{
				// The frame is read before the selection toggles, so this sound plays when the
				// frame was off and the Unselectable sound plays when it was on.
				Singleton<SoundManager>.Instance.PlaySE( "SE", "SE0012" );
			}
			else
			{
				Singleton<SoundManager>.Instance.PlaySE( SeId.Unselectable );
			}

			this.SelectNode ();
		}
	}
}
