/*
 * Renders one stage row from a UserStage: title and chapter, a clear-state icon, a guerrilla
 * countdown when the stage has one, and a counter showing either the GVG rival appearances left or
 * the remaining limited-entry count. Button clicks are forwarded to SelectNode.
 */
#pragma warning disable 0108

using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
// (public) StageListNode : ScrollListNode
public class StageListNode : ScrollListNode
{
		// (public) Inspector
		[SerializeField]
		private Button button;
		[SerializeField]
		private Text title;
		[SerializeField]
		private Text chapter;
		[SerializeField]
		private ClearStateIcon stateIcon;
		[SerializeField]
		private GameObject guerrillaNone;
		[SerializeField]
		private GameObject guerrillaRoot;
		[SerializeField]
		private Text guerrillaTime;
		[SerializeField]
		private Text guerrillaTimeUnit;
		[SerializeField]
		private GameObject limitedNone;
		[SerializeField]
		private GameObject limitedRoot;
		[SerializeField]
		private Text limitedText;

		private void Awake()
		{
				button.onClick.AddListener(SelectNode);
		}

		protected override void UpdateNodeInner(object data)
		{
				var userStage = data as UserStage;
				if (userStage == null)
				{
						// A null or wrong-typed entry is logged and the row keeps its previous
						// contents.
						Debug.LogError("userStage is null.");
						return ;
				}

				var stage = userStage.Stage;

				title.text = stage.title;
				chapter.text = stage.Chapter;

				// クリアチェック
				if (userStage.IsComplete())
				{
					// Order matters: complete beats clear, "New" only marks uncleared stages not
					// yet selected, and a selected uncleared stage shows no icon.
					stateIcon.SetIcon(ClearStateIcon.State.AllClear);
				}
				else if (userStage.IsClear())
				{
					stateIcon.SetIcon(ClearStateIcon.State.Clear);
				}
				else if (!userStage.isSelected)
				{
					stateIcon.SetIcon(ClearStateIcon.State.New);
				}
				else
				{
					// 非表示アイコン
					stateIcon.SetIcon(ClearStateIcon.State.None);
				}

				// ゲリラチェック
				var guerrilla = stage.Guerrilla;
				if (guerrilla != null)
				{
					// Expects the number at index 0 and its unit at index 1.
					var remainingTime = guerrilla.GetRemainingTimePair();
					guerrillaTime.text = remainingTime[0];
					guerrillaTimeUnit.text = remainingTime[1];
				}
				// Without a guerrilla the old time texts are left in place, but their root is
				// hidden so they are not seen.
				guerrillaNone.SetActive(guerrilla == null);
				guerrillaRoot.SetActive(guerrilla != null);

				// GVG
				if (userStage.IsGvgRivalPopStage())
				{
						// GVGの救援出現ステージ
						limitedText.text = userStage.GetGvgRivalRemainingCount().ToString();
						// GVG rival stages keep the counter visible even when the remaining count
						// is 0.
						limitedRoot.SetActive(true);
						limitedNone.SetActive(false);
				}
				else
				{
						// 限定チェック
						var limited = userStage.GetRemainingLimitNum();
						limitedText.text = limited.ToString();
						// For example, 3 remaining shows "3", while 0 hides the counter and shows
						// the "none" placeholder instead.
						limitedRoot.SetActive(limited > 0);
						limitedNone.SetActive(limited == 0);
				}
		}
}
}
