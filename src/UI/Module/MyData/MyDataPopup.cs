/*
 * Presents the player's own data through one content module per tab. Initialize wires every tab
 * button to SelectTab with its array index, so the tabButtons order must follow the ContentType
 * values 0 to 4. UpdateView clears the selection and hides all modules. SelectTab shows the
 * matching module, disables that tab's button, then initializes and fills the module. Daily and
 * Achievement share one module in different modes. On hide, only the emblem and item modules that
 * were initialized are closed.
 */
using System.Collections;
using UI.Module.Common.Popup;
using UI.Module.Profile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyData
{
	/// <summary>
	/// The player's own data in tabs: profile, daily challenges, regular challenges, owned emblems
	/// and items. SelectTab takes a ContentType value; None is never a tab, the header turns it into
	/// Daily or Profile first.
	/// </summary>
	public class MyDataPopup : PopupBase
	{
		/// <summary>
		/// The non-negative values double as indices into tabButtons.
		/// </summary>
		public enum ContentType
		{
			None = -1,
			Profile = 0,
			Daily = 1,
			Achievement = 2,
			Emblem = 3,
			Item = 4,
		}

		/// <summary>ContentType の順に並んだタブボタン</summary>
		[SerializeField]
		private Button[] tabButtons = null;

		[SerializeField]
		private ProfileModule profileModule = null;

		[SerializeField]
		private AchievementMenuModule achievementModule = null;

		[SerializeField]
		private OwnedEmblemMenuModule emblemModule = null;

		[SerializeField]
		private ItemMenuModule itemModule = null;

		/// <summary>
		/// None until SelectTab succeeds after each UpdateView.
		/// </summary>
		public ContentType CurrentContent { get; private set; }

		public override void Initialize()
		{
			base.Initialize();
			CurrentContent = ContentType.None;
			for (int i = 0; i < tabButtons.Length; i++)
			{
				// A local copy is needed because the for-loop variable is shared by all
				// iterations. Without it every listener would pass tabButtons.Length.
				int index = i;
				tabButtons[i].onClick.AddListener(() => SelectTab(index));
			}
		}

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			// The tab itself is chosen once the show animation ends (HeaderMenuModule calls SelectTab).
			CurrentContent = ContentType.None;
			SetModulesActive(ContentType.None);
		}

		public void SelectTab(int index)
		{
			var content = (ContentType)index;
			// Index -1 or 5 logs and returns, and the current tab and buttons stay as they were.
			if (content < ContentType.Profile || content > ContentType.Item)
			{
				Debug.LogErrorFormat("invalid tab {0}", index);
				return;
			}
			CurrentContent = content;
			SetModulesActive(content);
			// Selecting 2 makes only button 2 non-interactable and re-enables all others.
			for (int i = 0; i < tabButtons.Length; i++)
			{
				// 選択中のタブは押せない
				tabButtons[i].interactable = i != index;
			}

			switch (content)
			{
			case ContentType.Profile:
				// Initialize is called before every fill, each time the tab is chosen, not only
				// the first time.
				profileModule.Initialize();
				profileModule.UpdateView();
				break;
			case ContentType.Daily:
				achievementModule.Initialize();
				achievementModule.UpdateList(AchievementMenuModule.Mode.Daily);
				break;
			case ContentType.Achievement:
				achievementModule.Initialize();
				achievementModule.UpdateList(AchievementMenuModule.Mode.Regular);
				break;
			case ContentType.Emblem:
				emblemModule.Initialize();
				emblemModule.UpdateList(true, true);
				break;
			case ContentType.Item:
				itemModule.Initialize();
				itemModule.UpdateList();
				break;
			}
		}

		private void SetModulesActive(ContentType content)
		{
			profileModule.gameObject.SetActive(content == ContentType.Profile);
			// Daily and Achievement both keep the shared module active. Switching between them
			// only changes the mode passed to UpdateList.
			achievementModule.gameObject.SetActive(content == ContentType.Daily || content == ContentType.Achievement);
			emblemModule.gameObject.SetActive(content == ContentType.Emblem);
			itemModule.gameObject.SetActive(content == ContentType.Item);
		}

		protected override void OnStartHide()
		{
			// A module never opened in this showing skips OnClose. Both are closed before the base
			// hide begins.
			if (emblemModule.IsInitialize)
			{
				emblemModule.OnClose();
			}
			if (itemModule.IsInitialize)
			{
				itemModule.OnClose();
			}
			base.OnStartHide();
		}
	}
}
