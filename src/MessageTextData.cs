/*
 * Turns rich text with b, i, size and color tags into plain text plus the position of each tag.
 * Each pop call then rebuilds a longer prefix with its tags put back, so text can be shown one
 * character at a time with tags kept balanced. skip and GetAll jump to the whole text.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageTextData
{
	private class tagData{
		public int startIndex;
		public int endIndex;
		public string tagText;
		public int tagIndex;
	}
	private string messageText;
	private List<tagData> tagsList = new List<tagData>();

	private int selectIndex;
	/// <summary>
	/// Opening entries hold only the prefix without '&gt;', so tags with attributes such as
	/// "&lt;size=30&gt;" or "&lt;color=red&gt;" still match.
	/// </summary>
	static readonly string[][] TAGS = new string[][] {
		new string[] { "<b" , "</b>"},
		new string[] { "<i" , "</i>"},
		new string[] { "<size" , "</size>"},
		new string[] { "<color" , "</color>"},
	};

	static readonly char PARTITION = ',';



	public MessageTextData(string text)
	{
		selectIndex = 0;
		text = text.Replace("<br>", "\n");

		//区切り文字の挿入
		for(int i = 0; i < text.Length; i++)
		{
			// A comma goes before each '<' and after each '>', so Split puts every tag in its own
			// piece.
			if(text[i] == '<')
			{
				text = text.Insert(i , PARTITION.ToString());
				i++;
			}
			else if(text[i] == '>')
			{
				text = text.Insert(i+1 , PARTITION.ToString());
			}
		}

		string[] splitTexts =  text.Split(PARTITION);



		// If the text starts with '<', the first piece is an empty non-tag string, so messageText
		// is set before any tag reads its Length.
		for(int i=0;i<splitTexts.Length;i++)
		{
			bool isTag = false;
			for(int j=0;j<TAGS.Length;j++)
			{
				if(splitTexts[i].IndexOf(TAGS[j][0]) == 0 && splitTexts[i].IndexOf(TAGS[j][1]) != 0)
				{
					var data = new tagData();
					data.startIndex = messageText.Length;
					data.tagText = splitTexts[i];
					data.tagIndex = j;
					tagsList.Add(data);
					isTag = true;
					break;
				}
				else if (splitTexts[i].IndexOf(TAGS[j][1]) == 0 && splitTexts[i].IndexOf(TAGS[j][0]) != 0)
				{
					// A closing tag closes the newest still-open entry of the same kind, where
					// endIndex 0 means still open; this matches nesting such as "<b><b>x</b></b>".
					for(int k=tagsList.Count-1;k>=0;k--)
					{
						if(tagsList[k].endIndex != 0)continue;
						if(tagsList[k].tagIndex == j)
						{
							
							tagsList[k].endIndex = messageText.Length;
							isTag = true;
							break;
						}
					}
				}

			}

			if (!isTag) {
					// Any unrecognised piece, including "<player_name>", counts as text; that one
					// tag is swapped for the own user's nickname.
					messageText += ( splitTexts[i] != "<player_name>" ? splitTexts[i] : UserData.OwnUser.nickname );
			}
		}
	}


	public string pop()
	{
		selectIndex++;
		if(selectIndex > messageText.Length)
		{
			return null;
		}

		// Example: messageText "abc" with a color tag from 1 to 3 and selectIndex 2 gives "ab",
		// then "a<color=red>b", then "a<color=red>b</color>" once the still-open close is
		// appended.
		string popedMessage = messageText.Substring(0, selectIndex);

		int overCounter = 0;
		string endTag = string.Empty;
		for(int i=0;i<selectIndex;i++)
		{
			for(int k=0;k<tagsList.Count;k++)
			{
				if(tagsList[k].startIndex == i)
				{
					popedMessage = popedMessage.Insert(i+overCounter, tagsList[k].tagText);
					// overCounter moves later insert points right by the characters already
					// inserted, since tag positions count plain text only.
					overCounter += tagsList[k].tagText.Length;
					if(tagsList[k].endIndex >= selectIndex)
					{
						// Prepending keeps the closes of nested open tags in reverse order of
						// opening.
						endTag = TAGS[tagsList[k].tagIndex][1]+endTag;
					}
				}
				else if(tagsList[k].endIndex == i)
				{
					popedMessage = popedMessage.Insert(i+overCounter, TAGS[tagsList[k].tagIndex][1]);
					overCounter += TAGS[tagsList[k].tagIndex][1].Length;
				}
			}
		}
		popedMessage += endTag;

		return popedMessage;
	}

	public void skip()
	{
		// The next pop adds one, so it returns the whole text.
		selectIndex = messageText.Length-1;
	}

	public string GetAll()
	{
		// Saves and restores the reveal position, so GetAll does not move a reveal in progress.
		int saveIndex = selectIndex;
		selectIndex = messageText.Length-1;
		string text = pop();
		selectIndex = saveIndex;
		return text;
	}
}
