/*
 * Fills one scroll-list row from the user item passed to UpdateNodeInner, showing its name,
 * description and icon, then either a remaining-time text for VIP items or an owned count for the
 * rest. The delete button is wired in Awake to SelectNode, and it and its icon are turned off for
 * VIP and unit-enhance items.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProfileItemMenuListNode : ScrollListNode
{
	[SerializeField]
	private Text nameLabel;

	[SerializeField]
	private Text note;

	[SerializeField]
	private GameObject countView;

	[SerializeField]
	private Text countTitle;

	[SerializeField]
	private Text countValue;

	[SerializeField]
	private GameObject timeRemainingView;

	[SerializeField]
	private Text timeRemaingLabel;

	[SerializeField]
	private UI.Parts.Common.Icon.IconBase iconBase;

	[SerializeField]
	private Image deleteIcon;

	[SerializeField]
	private Button deleteButton;

	private void Awake()
	{
		deleteButton.onClick.AddListener(SelectNode);
	}

	protected override void UpdateNodeInner(object data)
	{
		// Returns before writing any field if one of these three references is unassigned.
		if (nameLabel == null || note == null || iconBase == null)
		{
			Debug.LogError("not found require members");
			return;
		}

		// The caller must pass a UserItem; any other object gives null here.
		App.Model.UserItem userItem = data as App.Model.UserItem;
		App.Model.Item item = userItem.Item;
		SetName(userItem.Item.name);
		// The count view and the time view are exclusive: a VIP item shows only the time, any
		// other item only the count.
		countView.SetActive(!userItem.Item.IsVip());
		timeRemainingView.SetActive(userItem.Item.IsVip());
		if (userItem.Item.IsVip())
		{
			this.SetTimeRemainingText(userItem.expiry_date);
		}
		else
		{
			this.SetCountValue(userItem.count.ToString());
		}
		SetNote(userItem.Item.description);

		iconBase.SetIcon(item);

		// For example, a VIP item gives false, so the icon is hidden and the button cannot be
		// pressed.
		bool canDelete = !(userItem.Item.IsUnitEnhance() || userItem.Item.IsVip());
		deleteIcon.enabled = canDelete;

		deleteButton.interactable = canDelete;
	}

	public void SetName(string newName)
	{
		this.nameLabel.text = newName;
	}

	public void SetNote(string newNote)
	{
		this.note.text = newNote;
	}

	public void SetCountTitle(string newCountTitle)
	{
		this.countTitle.text = newCountTitle;
	}

	public void SetCountValue(string newCountValue)
	{
		this.countValue.text = newCountValue;
	}

	private void SetTimeRemainingText(System.DateTime expiryDate)
	{
		string day = Singleton<LocaleTextManager>.Instance.GetText("TIMER_DAY");
		string hour = Singleton<LocaleTextManager>.Instance.GetText("TIMER_HOUR");
		string min = Singleton<LocaleTextManager>.Instance.GetText("TIMER_MIN");
		string sec = Singleton<LocaleTextManager>.Instance.GetText("TIMER_SEC");

		// The remaining time is measured against App.Util.AppTime.Now.
		System.TimeSpan timeSpan = expiryDate.Subtract(App.Util.AppTime.Now);

		// The localized template is filled with the span rendered in the four localized day, hour,
		// minute and second units.
		string timeText = string.Format(
		                      Singleton<LocaleTextManager>.Instance.GetText("ITEM_ACTIVE_TIME_REMAINING"),
		                      StringUtil.TimeSpanToFormatString(timeSpan, day, hour, min, sec)
		                  );
		this.timeRemaingLabel.text = timeText;
	}
}
