/*
 * Fills an adventure log row from an App.Model.AdvLog. It hides the name label when the character
 * name is empty. It then joins the messages one per line, each with leading whitespace trimmed and
 * wrapped in 「」.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class AdvLogListNode : ListNode<App.Model.ModelBase>
{
	[SerializeField]
	Text nameText;
	
	[SerializeField]
	Text messageText;

	public override void OnAdd(App.Model.ModelBase model)
	{
		base.OnAdd(model);

		var log = model as App.Model.AdvLog;
		if (log == null)
		{
			Debug.LogError("log is null.");
			return;
		}

		if (string.IsNullOrEmpty(log.charaname))
		{
			nameText.gameObject.SetActive(false);
		}
		else
		{
			nameText.text = log.charaname;
		}

		var sb = new StringBuilder();
		foreach (var message in log.messages)
		{
			// Only the first message gets no leading newline, so messages "a" and " b" give 「a」, a
			// newline, then 「b」.
			if (sb.Length == 0)
			{
				sb.AppendFormat("「{0}」", message.TrimStart());
			}
			else
			{
				sb.AppendFormat("{0}「{1}」", Environment.NewLine, message.TrimStart());
			}
		}
		messageText.text = sb.ToString();
	}
}
