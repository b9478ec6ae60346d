/*
 * Rider panel that shows the estimated result of an update. Raised HP, attack and move speed
 * values are drawn in yellow with an up marker, others stay white, and changed skills get their
 * own marker.
 */
using App.Model;
using App.Model.UnitUpdate;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{
	public class UpdateRiderStatusMenuModule : RiderStatusMenuModule
	{
		protected readonly Color colorCommon = Color.white;
		protected readonly Color ColorUpdate = Color.yellow;

		[SerializeField]
		protected Image hpUp;

		[SerializeField]
		protected Image attackUp;

		[SerializeField]
		protected Image moveSpeedUp;

		[SerializeField]
		protected Image skillChange;


		public virtual void SetUpdateData (UpdateBase update)
		{
			// Without a ready update, the panel keeps its previous content.
			if (update == null || !update.IsReady ()) {
				return;
			}

			var est = update.GetEstimate<UserRider> ();
			SetUnit (est, true);

			hp.color = update.IsHpUp () ? ColorUpdate : colorCommon;
			attack.color = update.IsAttackUp () ? ColorUpdate : colorCommon;
			moveSpeed.color = update.IsMoveSpeedUp () ? ColorUpdate : colorCommon;

			hpUp.enabled = update.IsHpUp ();
			attackUp.enabled = update.IsAttackUp ();
			moveSpeedUp.enabled = update.IsMoveSpeedUp ();
			skillChange.enabled = update.IsSkillsUpdate ();
		}

	}
}
