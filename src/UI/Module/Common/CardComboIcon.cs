/*
 * Shows one card combo as an icon with a letter and a colour. SetData must run first: it stores
 * the combo info, picks the letter from the combo's Order and then applies the combo's status.
 * SetStatus tints the image with the combo's own colour when active, or grey when inactive, and
 * records the status that GetStatus returns. Visibility is simply whether the GameObject is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	public class CardComboIcon : MonoBehaviour
	{
		static readonly Color InactiveColor = new Color32(128, 128, 128, 255);
		static readonly List<string> LabelList = new List<string>(){
			"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W","X", "Y", "Z"
		};

		static readonly List<Color32> ColorList = new List<Color32>(){
			new Color32(255, 0, 0, 255),
			new Color32(0, 255, 0, 255),
			new Color32(0, 0, 255, 255),
			new Color32(255, 255, 0, 255),
			new Color32(0, 255, 255, 255),
			new Color32(255, 0, 255, 255),
			new Color32(255, 127, 0, 255),
			new Color32(0, 255, 127, 255),
			new Color32(127, 0, 255, 255),
			new Color32(127, 255, 0, 255),
			new Color32(0, 127, 255, 255),
			new Color32(255, 0, 127, 255),
			new Color32(255, 191, 0, 255),
			new Color32(0, 255, 191, 255),
			new Color32(191, 0, 255, 255),
			new Color32(255, 0, 63, 255),
			new Color32(63, 255, 0, 255),
			new Color32(0, 63, 255, 255),
			new Color32(255, 0, 191, 255),
			new Color32(191, 255, 0, 255),
			new Color32(0, 191, 255, 255),
			new Color32(255, 63, 0, 255),
			new Color32(0, 255, 63, 255),
			new Color32(63, 0, 255, 255),
		
		};

		[SerializeField]
		Text iconText;

		[SerializeField]
		Image iconImage;

		CardComboUIController.CardComboInfomation cardComboInfo;
		/// <summary>
		/// GetStatus reports this value until the first SetStatus call that gets past the null
		/// check.
		/// </summary>
		CardComboUIController.CardComboInfomation.CardComboStatus currentStatus = CardComboUIController.CardComboInfomation.CardComboStatus.Inactive;

		/// <summary>
		/// Colours repeat every 24 orders and letters every 26. For example, Order 27 gives colour
		/// index 27 % 24 = 3, the fourth entry, and label index 27 % 26 = 1, which is "B".
		/// </summary>
		public static Color32 GetColor(CardComboUIController.CardComboInfomation info){
			return ColorList[info.Order % ColorList.Count];
		}

		public void SetData(CardComboUIController.CardComboInfomation info){
			cardComboInfo = info;
			iconText.text = LabelList[info.Order % LabelList.Count];
			SetStatus(info.Status);
		}

		public void SetStatus(CardComboUIController.CardComboInfomation.CardComboStatus status){
			// Without SetData there is no Order to pick a colour from, so the call returns early
			// and currentStatus stays as it was.
			if(cardComboInfo == null){
				UnityEngine.Debug.LogErrorFormat("cardComboInfo is null!");
				return;
			}

			switch(status){
			case CardComboUIController.CardComboInfomation.CardComboStatus.Active:
				iconImage.color = GetColor(cardComboInfo);
				SetVisible(true);
				break;

			case CardComboUIController.CardComboInfomation.CardComboStatus.Inactive:
				iconImage.color = InactiveColor;
				SetVisible(true);
				break;
             // Any other status leaves the colour and visibility unchanged, but it is still
             // recorded below.
             default:
                 break;
			};
			currentStatus = status;
		}

		public CardComboUIController.CardComboInfomation.CardComboStatus GetStatus(){
			return currentStatus;
		}

		public void SetVisible(bool isVisible){
			this.gameObject.SetActive(isVisible);
		}

		public bool IsVisible(){
			return this.gameObject.activeSelf;
		}

		public int GetComboId(){
			// Returns 0 until SetData has supplied combo info.
			if(cardComboInfo != null) return cardComboInfo.ComboId;
			return 0;
		}
	}
}
