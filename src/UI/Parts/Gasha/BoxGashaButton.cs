/*
 * Configures a box gasha draw button for one key type. It shows how many keys a draw consumes and
 * is enabled only when a draw is allowed. When disabled, the key image, count and consume text
 * turn the disable color.
 */
using UI.Module.Gasha;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Gasha
{
	public class BoxGashaButton : MonoBehaviour
	{
		[SerializeField]
		private Button button;

		[SerializeField]
		private Image keyImage;

		[SerializeField]
		private Text keyNumText;

		[SerializeField]
		private Text consumeText;

		public void UpdateView(App.Model.BoxGasha gasha, GashaKeyType keyType, bool isLump = false)
		{
			int keyNum = GetConsumeKeyTextNum(gasha, keyType, isLump);
			bool isSelectable = gasha.CanLot(keyType, isLump);
			// Both CanLot and IsInvalidKey must return true for the button to be selectable.
			isSelectable &= gasha.IsInvalidKey(keyType);

			button.interactable = isSelectable;
			keyNumText.text = string.Format("x{0}", keyNum);
			
			Color color = isSelectable ? Color.white : App.Colors.Disable;
			keyImage.color = color;
			keyNumText.color = color;
			consumeText.color = color;

			button.interactable = isSelectable;
		}

		protected int GetConsumeKeyTextNum(App.Model.BoxGasha gasha, GashaKeyType keyType, bool isLump)
		{
			// A single draw, or a gasha that does not allow lump draws, consumes 1.
			if (!isLump || !gasha.CanLump())
			{
				return 1;
			}

			// With unlimited keys, the box count limits the lump.
			if (gasha.IsInfinityKey(keyType))
			{
				return Mathf.Min(gasha.GetBoxNum(), gasha.lump_num);
			}

			// With an unlimited box, the key count limits the lump.
			if (gasha.IsInfinityBox())
			{
				return Mathf.Min(gasha.GetKeyNum(keyType), gasha.lump_num);
			}

			// Holding neither keys nor boxes shows the full lump size.
			if (!gasha.HasKey(keyType) && !gasha.HasBox())
			{
				return gasha.lump_num;
			}

			if (!gasha.HasBox())
			{
				return Mathf.Min(gasha.GetKeyNum(keyType), gasha.lump_num);
			}

			if (!gasha.HasKey(keyType))
			{
				return Mathf.Min(gasha.GetBoxNum(), gasha.lump_num);
			}

			// 全部持っている 最小値で判断する.
			int[] nums = new int[] { gasha.GetKeyNum(keyType), gasha.GetBoxNum(), gasha.lump_num };
			return Mathf.Min(nums);
		}

		public void SetKeyImage(Sprite image)
		{
			// A null sprite hides the key image and its count text.
			bool isVisible = image == null ? false : true;

			if (keyImage != null)
			{
				keyImage.sprite = image;
			}
			keyImage.gameObject.SetActive(isVisible);
			keyNumText.gameObject.SetActive(isVisible);
		}
	}
}
