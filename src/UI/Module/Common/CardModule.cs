/*
 * Displays one deck slot for a rider. A caller runs Initialize, supplies index, rider, leader flag
 * and callbacks through the Set methods, then calls the base UpdateView. UpdateView calls Fetch,
 * which picks ShowStatus when the rider and its unit are present and ShowEmpty otherwise.
 * ShowStatus fills the level and cost text, refreshes the rider status and drag node, toggles the
 * expiration emblem effect and starts an image download; ShowEmpty hides those parts and restores
 * the sprite captured at initialization. A button click forwards the held rider through
 * onSelectRider, and SetDisabled or SetDropOnly strip interaction afterwards.
 */
using System.Collections.Generic;
using App.Model;
using UI.Module.Rider.Deck;
using UI.Parts.DragNode;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	public class CardModule : CardModuleBase
	{
		public System.Action<UserRider> onSelectRider;

		[SerializeField]
		protected Image mainImage;

		[SerializeField]
		protected Image leaderIcon;

		[SerializeField]
		protected Text level;

		[SerializeField]
		protected Image levelImage;

		[SerializeField]
		protected Text cost;

		[SerializeField]
		protected Image background;

		[SerializeField]
		protected Image frame;

		[SerializeField]
		protected Image attribute;

		[SerializeField]
		protected Image battleStyle;

		[SerializeField]
		private CardComboUIController comboUIController;

		[SerializeField]
		private RiderStatus riderStatus;

		[SerializeField]
		private Button button;

		[SerializeField]
		private DeckSlotDragNode dragNode;

		[SerializeField]
		private ExpirationEmblemEffectController expirationEmblemEffectController;

		/// <summary>
		/// Sprite shown in mainImage for an empty slot, taken from whatever mainImage held when
		/// Initialize first ran.
		/// </summary>
		protected Sprite emptySlotSprite;

		private int index;
		private UserRider rider;
		public UserRider Rider {
			get { return rider; }
		}
		private bool isLeader;

		public override void Initialize()
		{
			base.Initialize();

			// Only the first Initialize captures the sprite, so a repeat call after ShowStatus
			// loaded a rider picture does not store that picture as the empty sprite.
			if(emptySlotSprite == null)
			{
				emptySlotSprite = mainImage.sprite;
			}

			// Missing references are only logged and initialization goes on; ShowStatus and
			// ShowEmpty use these four fields without their own null checks.
			var isSome_Null = AnyNull( mainImage, level, levelImage, cost );
			if(isSome_Null)
			{
				Debug.LogError("Requre Object Null!!");
			}

			if(button != null)
			{
				button.onClick.AddListener(OnSelectRider);
			}

			if(expirationEmblemEffectController != null)
			{
				expirationEmblemEffectController.Initialize();
			}
		}

		#region Set情報

		public void SetIndex(int index)
		{
			this.index = index;
		}

		/// <summary>
		/// Sets the drag node callback.
		/// </summary>
		/// <param name="onDragBegin">On drag begin.</param>
		/// <param name="onDragEnd">On drag end.</param>
		/// <param name="onDrop">On drop.</param>
		public void SetDragNodeCallback(
			DragNodeBase.DragBeginCallback onDragBegin,
			DragNodeBase.DragEndCallback onDragEnd,
			DragNodeBase.DropCallback onDrop)
		{
			if(dragNode == null)
			{
				return;
			}

			dragNode.SetDragBeginCallback(onDragBegin);
			dragNode.SetDragEndCallback(onDragEnd);
			dragNode.SetDropCallback(onDrop);
			// The node is enabled only when all three callbacks are non-null; for example, passing
			// null for onDrop still assigns the other two, but leaves the node disabled, and
			// UpdateDragNode then skips it.
			dragNode.enabled = !(onDragBegin == null || onDragEnd == null || onDrop  == null);
		}

		public void SetRider(UserRider rider)
		{
			this.rider = rider;

			if(riderStatus != null)
			{
				riderStatus.rider= rider;
			}
		}

		public void SetLeader(bool isLeader)
		{
			this.isLeader = isLeader;
		}

		#endregion

		/// <summary>
		/// Only the rider status is refreshed here; level, cost and image keep their content until
		/// the next UpdateView.
		/// </summary>
		public void ChangeDispType(CardDisplayType dispType)
		{
			SetDisplayType(dispType);

			UpdateRiderStatus();
		}

		public void SetComboDisplayType(List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			if(comboUIController == null)
			{
				return;
			}

			if(rider != null)
			{
				// The combo list is computed for the whole deck by DeckModule; this card passes
				// its own unit so the controller can relate it to that list.
				comboUIController.SetData(rider.unit, comboInfoList, CardComboUIController.IconDisplayMode.Normal);
			}
			else
			{
				// An empty slot clears any combo display left over from a previous rider.
				comboUIController.ResetData();
			}
		}

		private void UpdateRiderStatus()
		{
			if(riderStatus == null)
			{
				return;
			}

			if(rider == null || rider.unit == null)
			{
				riderStatus.SetStatusAllVisible(false);
			}
			else
			{
				// Uses the display type stored by SetDisplayType or ChangeDispType.
				riderStatus.SetDisplay(this.dispType);
			}
		}

		private void UpdateDragNode()
		{
			if(dragNode == null)
			{
				return;
			}

			// A node switched off by SetDragNodeCallback or SetDisabled keeps its old parameters.
			if(!dragNode.enabled)
			{
				return;
			}


			// Only a filled slot may be dragged; an empty slot still receives its index and target
			// type, so its OnDrop can report this slot as a destination.
			if(rider == null || rider.unit == null)
			{
				dragNode.SetParam(index, DragTargetType.RiderDeckList, false);
			}
			else
			{
				dragNode.SetParam(index, DragTargetType.RiderDeckList, true);
			}
		}

		/// <summary>
		/// Reached through UpdateView only after Fetch returned true, so rider and rider.unit are
		/// non-null in that path.
		/// </summary>
		protected override void ShowStatus()
		{
			if(leaderIcon != null)
			{
				leaderIcon.gameObject.SetActive(isLeader);
			}

			level.gameObject.SetActive(true);
			level.text = rider.level.ToString();

			cost.gameObject.SetActive(true);
			cost.text = rider.unit.deck_cost.ToString();

			levelImage.gameObject.SetActive(true);

			UpdateRiderStatus();

			UpdateDragNode();

			if(expirationEmblemEffectController != null)
			{
				if(rider != null && rider.HasExpirationEmblem())
				{
					expirationEmblemEffectController.Play();
				}
				else
				{
					expirationEmblemEffectController.Stop();
				}
			}

			// The download runs as a coroutine on this card, so mainImage keeps its previous
			// sprite until the sprite arrives.
			StartCoroutine(LoadAndSetRiderImage(rider.resource_unit_id, mainImage));
		}

		/// <summary>
		/// Shows the empty.
		/// </summary>
		protected override void ShowEmpty()
		{
			if(leaderIcon != null)
			{
				leaderIcon.gameObject.SetActive(false);
			}

			level.gameObject.SetActive(false);
			levelImage.gameObject.SetActive(false);
			cost.gameObject.SetActive(false);

			UpdateRiderStatus();

			UpdateDragNode();

			if(expirationEmblemEffectController != null)
			{
				expirationEmblemEffectController.Stop();
			}
			mainImage.sprite = emptySlotSprite;
		}

		/// <summary>
		/// Clears leader flag and rider and sets the display type back to Lv; index, callbacks and
		/// drag node settings are left as they were.
		/// </summary>
		protected override void ResetStatus()
		{
			isLeader = false;
			rider = null;
			dispType = CardDisplayType.Lv;
		}

		/// <summary>
		/// Fetch the Rider and set the status displayed.
		/// </summary>
		/// <returns><c>true</c>, if rider was fetched, <c>false</c> otherwise.</returns>
		protected override bool Fetch()
		{
			if(rider == null || rider.unit == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes the rider held at click time, which is null for an empty slot.
		/// </summary>
		private void OnSelectRider()
		{
			if(onSelectRider != null)
			{
				onSelectRider(rider);
			}
		}

		public void SetExpirationEmblemEffectSyncer(LoopEffectSyncer effectSyncer)
		{
			if(expirationEmblemEffectController != null)
			{
				expirationEmblemEffectController.SetExpirationEmblemEffectSyncer(effectSyncer);
			}
		}

		public void SetDisabled()
		{
			if(dragNode)
			{
				dragNode.enabled = false;
			}

			if(button)
			{
				button.enabled = false;
			}

			// ボタン有効時のみSE再生時に再生しない
			PlaySETrigger playSE = this.GetComponent<PlaySETrigger>();
			if(playSE != null)
			{
				playSE.enabled = false;
			}

			// With the field cleared, a click does nothing even if the button is enabled again
			// later.
			onSelectRider = null;
			this.enabled = false;
		}

		/// <summary>
		/// Begin and end callbacks are removed and dragging is turned off, but the drop callback
		/// and the node stay enabled, so the slot can still accept drops. A later UpdateView on a
		/// filled slot sets dragging back on through SetParam.
		/// </summary>
		public void SetDropOnly()
		{
			if(dragNode)
			{
				dragNode.SetDragBeginCallback(null);
				dragNode.SetDragEndCallback(null);
				dragNode.SetDragIsEnable(false);
			}

			if(button)
			{
				button.enabled = false;
			}

			onSelectRider = null;
		}
	}
}
