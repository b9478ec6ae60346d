/*
 * Fills one rescue row of a scroll list from an App.Model.UserFeatureRescue handed in through the
 * base ScrollListNode's UpdateNodeInner, and forwards button clicks to SelectNode. The status
 * label comes from a priority chain of checks, then the icon, nickname, rival name, level and
 * selection frame are set from the same record.
 */
#pragma warning disable 0108

using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
public class RescueListNode : ScrollListNode
{
		[SerializeField]
		private Button button;
		[SerializeField]
		private Text statusLabel;
		[SerializeField]
		private IconContent iconContent;
		[SerializeField]
		private Text nickname;
		[SerializeField]
		private Text rivalName;
		[SerializeField]
		private Text rivalLevel;
		[SerializeField]
		private GameObject frame;
		[HideInInspector]
		public int currentRivalId;

		[SerializeField]
		private Color colTry = new Color32(255, 0, 0, 255);
		[SerializeField]
		private Color colJoin = new Color32(255, 0, 0, 255);
		[SerializeField]
		private Color colWin = new Color32(0, 212, 255, 255);
		[SerializeField]
		private Color colLose = new Color32(153, 153, 153, 255);

		private void Awake()
		{
				button.onClick.AddListener(SelectNode);
		}

		protected override void UpdateNodeInner(object data)
		{
				var rescue = data as App.Model.UserFeatureRescue;
				// A null or a non-rescue object both end here, so the row logs and keeps whatever
				// it showed before.
				if (rescue == null)
				{
						Debug.LogError("rescue is null.");
						return ;
				}

				// 状態
				if (rescue.rival.id == currentRivalId)
				{
						// 挑戦
						statusLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_TRY");
						// This branch outranks all later ones: the rival matching currentRivalId
						// reads as a try even if it is also contributed to, defeated or timed out.
						statusLabel.color = colTry;
				}
				else if (rescue.is_contribution)
				{
						// 参加
						statusLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_JOIN");
						statusLabel.color = colJoin;
				}
				else if (rescue.rival.IsDefeat())
				{
						// 勝利
						statusLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_WIN");
						statusLabel.color = colWin;
				}
				else if (rescue.rival.IsTimeLimit())
				{
						// 敗北
						statusLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_LOSE");
						statusLabel.color = colLose;
				}
				else
				{
					// Reached when no check matched; only the text is cleared, so the label color
					// stays as the previous binding left it.
					statusLabel.text = string.Empty;
				}
				// A temporary UserRider carrying only the rival's unit_id lets the rider-based
				// icon setup draw the rival's unit.
				var rider = new App.Model.UserRider();
				rider.unit_id = rescue.rival.unit_id;
				iconContent.SetIconContent(rider);

				nickname.text = rescue.nickname;
				rivalName.text = rescue.rival.Unit.GetFormattedName(" ");
				// The localized prefix and the level number are joined directly, with no separator
				// between them.
				rivalLevel.text = Singleton<LocaleTextManager>.Instance.GetText("LEVELPREFIX") + rescue.rival.unit_level;

				SetActiveFrame(rescue.isSelected);
		}

		/// <summary>
		/// Public so a caller can move the highlight without rebinding the whole row.
		/// </summary>
		public void SetActiveFrame(bool active)
		{
				frame.SetActive(active);
		}
}
}
