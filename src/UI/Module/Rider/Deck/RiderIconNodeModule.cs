/*
 * A single rider icon in the deck list, built on ButtonIcon. It keeps the current UserRider and
 * toggles the used, same-category, cost, level, property, combo and expiration-emblem overlays.
 * Initialize takes the current scene package as a RiderDeckPackage and binds the drag node's
 * begin, end and drop callbacks to it. A click is passed to clickIconCallback only when no drag is
 * in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;
using App.Model;
using UI.Module.Common;
using UI.Parts.DragNode;

namespace UI.Module.Rider.Deck
{
    public class RiderIconNodeModule : ButtonIcon
    {
        public Action<RiderIconNodeModule> clickIconCallback;

        public int objectIndex;

        [SerializeField]
		private Image sameCategoryImage;

        [SerializeField]
		private RiderStatus riderStatus;

		[SerializeField]
		private UI.Parts.UnitPropertyIcons propertyIcons;

        [SerializeField]
        protected GameObject costRoot;
		[SerializeField]
		protected Text costText;
        [SerializeField]
        protected Image costTitle;

		[SerializeField]
		private RiderListIconDragNode dragNode;

		public UserRider rider;

		/// <summary>
		/// Assigned in Initialize from the current scene package. If that package is not a
		/// RiderDeckPackage this is null, and SetDragNodeCallback then throws.
		/// </summary>
		RiderDeckPackage package;

        [SerializeField]
        protected GameObject setMark;
        
        [SerializeField]
        private CardComboUIController comboUIController;

        [SerializeField]
        private ExpirationEmblemEffectController expirationEmblemEffectController;

        public override void Initialize ()
		{
			package = Singleton<SceneManager>.Instance.GetCurrentPackageScript () as RiderDeckPackage;

			// Must follow the package assignment, because the drag callbacks are package methods.
			this.SetDragNodeCallback ();

            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.Initialize();
            }
        }

		/// <summary>
		/// rider must be non-null, because its unit is read for the cost. The cost text is filled
		/// but hidden; only the Attr display mode shows it.
		/// </summary>
		public override void SetIcon (UserRider rider)
		{
			base.SetIcon (rider);
			this.rider = rider;


			if (this.costText != null)
			    this.costText.text = rider.unit.deck_cost.ToString();
            this.SetVisibleCost (false);
			this.riderStatus.rider = rider;
		}

		public void SetUsed (bool isUsed)
		{
			// Icons already in the deck are dimmed with DisableColor, and the set mark follows the
			// same flag.
			if (isUsed)
				this.SetIconColor (DisableColor);
			else
				this.SetIconColor (EnableColor);
			
			// 使用中を表示する
            if (this.setMark != null)
                this.setMark.SetActive (isUsed);
		}

		public void SetSameCategoryVisible (bool isVisible)
		{
			this.sameCategoryImage.enabled = isVisible;
		}

        public void SetVisibleCost(bool isVisible)
        {
            if (this.costRoot != null)
                this.costRoot.SetActive(isVisible);
        }

		public Image GetIconContentImage ()
		{
			return this.iconContent.GetIconContentImage ();
		}

		/// <summary>
		/// Clears overlays left from this icon's previous rider before it is refilled.
		/// </summary>
		public void HideStatus ()
		{
			this.SetVisibleNew (false);
			this.SetUsed (false);
			this.SetSameCategoryVisible (false);
            this.SetVisiblePatrol(false);

			// 強化状態を解除する
			this.riderStatus.SetStatusAllVisible (false);
		}

		public void OnClickIcon ()
		{
			// Stops a drag release from also counting as a click.
			if (this.dragNode.IsDragging) {
				return;
			}

			if (this.clickIconCallback != null)
				this.clickIconCallback (this);
		}

		/// <summary>
		/// ドラッグノードを取得する
		/// </summary>
		/// <returns>ドラッグノード</returns>
		public DragNodeBase GetDragNode ()
		{
			return dragNode;
		}

		/// <summary>
		/// ドラック系のCallbackを登録する
		/// </summary>
		private void SetDragNodeCallback ()
		{
			this.dragNode.SetDragBeginCallback (package.OnDragBegin);
			this.dragNode.SetDragEndCallback (package.OnDragEnd);
			this.dragNode.SetDropCallback (package.OnDrop);
		}

		/// <summary>
		/// リーダースキル、属性の表示切替を行う
		/// </summary>
		/// <param name="display">Display.</param>
		public void SetDisplay(CardDisplayType display) {

			// With no rider the current visibility is left unchanged.
			if (this.rider == null) {
				return;
			}

			// 子UIへの通達
			this.riderStatus.SetDisplay (display);

			// 初期化
            this.SetVisibleLevel (false);
                this.SetVisibleCost(false);
            this.propertyIcons.gameObject.SetActive (false);

			switch (display) {
			case CardDisplayType.Lv:
				this.SetVisibleLevel (true);
				break;

			case CardDisplayType.Hp:
				break;

			case CardDisplayType.Attr:
                    SetVisibleCost(true);
                this.propertyIcons.gameObject.SetActive (true);
				this.LoadUnitProperty ();
				break;

			default:
				break;
			}
        }

        public void SetExpirationEmblemEffect()
        {
            if (this.expirationEmblemEffectController != null)
            {
                // Plays only for a rider holding an expiration emblem. A null rider, or one
                // without an emblem, stops the effect.
                if (this.rider != null && this.rider.HasExpirationEmblem())
                {
                    this.expirationEmblemEffectController.Play();
                }
                else
                {
                    this.expirationEmblemEffectController.Stop();
                }
            }
        }

        public void SetComboDisplayType(List<CardComboUIController.CardComboInfomation> comboInfoList)
        {
            if (this.comboUIController == null)
            {
                return;
            }

            bool isShortageUnit = false;

            if(this.rider != null && this.rider.unit != null)
            {
                // The unit counts as short if any Inactive combo lists a shortage member that
                // IsIncludeComboMember matches against this unit's resource_unit_id. comboInfoList
                // must be non-null whenever a rider with a unit is set.
                comboInfoList.ForEach(info =>
                {
                    if (info.Status == CardComboUIController.CardComboInfomation.CardComboStatus.Inactive)
                    {
                        info.ShortageMemberList.ForEach(member =>
                        {
                            if (App.Data.ComboMember.IsIncludeComboMember(member, this.rider.unit.resource_unit_id))
                            {
                                isShortageUnit = true;
                            }
                        });
                    }
                });
            }

            // コンボ（変動機除く）を満たしていない場合のみ、表示を更新する
            if (isShortageUnit)
            {
                // A short unit shows only its inactive combos; any other unit has its combo
                // display reset.
                this.comboUIController.SetData(rider.unit, comboInfoList, CardComboUIController.IconDisplayMode.InactiveOnly);
            }
            else
            {
                this.comboUIController.ResetData();
            }
        }

        protected void LoadUnitProperty() {
            // Passes null when there is no rider or unit.
            this.propertyIcons.SetProperties( (rider == null || rider.unit == null) ? null : rider.unit );
        }

        public void SetExpirationEmblemEffectSyncer(LoopEffectSyncer effectSyncer)
        {
            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.SetExpirationEmblemEffectSyncer(effectSyncer);
            }
        }

		public void SetClickDisabled(){
			this.clickIconCallback = null;
		}
		/// <summary>
		/// Unlike SetClickDisabled, which only drops the click callback, this also turns off
		/// dragging, the sound trigger and the component itself.
		/// </summary>
		public void SetDisabled() {
			if (this.dragNode != null)
				this.dragNode.enabled = false;
			PlaySETrigger se=this.gameObject.GetComponent<PlaySETrigger> ();
			if (se != null)
				se.enabled = false;
			this.clickIconCallback = null;
			this.enabled = false;
		}
	}
}
