/*
 * Holds the state every icon shares, which is the kind of thing it shows and that thing's id. It
 * also drives the level text, the NEW and patrol marks and the tint around an IconContent that
 * draws the picture. Each SetIcon overload first runs InitIconOnce, so an icon that is set before
 * Awake still starts from the empty state exactly once. The overload then records IconType and Id,
 * hands the model to IconContent and decides whether the level text shows.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Parts.Common.Icon
{
	/// <summary>
	/// 基本アイコン。IconContent に画像を任せ、レベル・NEW・パトロール中の表示と有効/無効の色を持つ。
	/// Id is the id of what the icon shows: the user rider's id, the item's id, the user icon id or
	/// the shop item's id (0 for an empty or add icon).
	/// </summary>
	public class IconBase : Controller
	{
		/// <summary>有効時の色</summary>
		public static readonly Color EnableColor = Color.white;
		/// <summary>無効時の色</summary>
		public static readonly Color DisableColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		[SerializeField]
		protected IconContent iconContent = null;

		[SerializeField]
		protected Text levelText = null;

		[SerializeField]
		protected GameObject newMark = null;

		[SerializeField]
		protected GameObject patrolMark = null;

		/// <summary>
		/// Makes the reset run only once, whether Awake, Initialize or a SetIcon call comes first;
		/// a later reset would wipe what was already set.
		/// </summary>
		private bool isInitIcon = false;

		public IconType IconType { get; protected set; }

		public int Id { get; protected set; }

		protected override void Awake()
		{
			base.Awake();
			InitIconOnce();
		}

		public override void Initialize()
		{
			base.Initialize();
			InitIconOnce();
		}

		private void InitIconOnce()
		{
			if (isInitIcon)
			{
				return;
			}
			isInitIcon = true;
			InitIcon();
		}

		/// <summary>
		/// 表示の初期化（空アイコン）
		/// </summary>
		protected virtual void InitIcon()
		{
			IconType = IconType.Empty;
			Id = 0;
			SetVisibleLevel(false);
			SetVisibleNew(false);
			SetVisiblePatrol(false);
		}

		/// <summary> アイコンセット(Rider) </summary>
		public virtual void SetIcon(UserRider rider)
		{
			InitIconOnce();
			if (rider == null)
			{
				// A null rider falls back to the empty icon, so Id becomes 0 and the level is
				// hidden; the Item overload does the same.
				SetIcon(IconType.Empty);
				return;
			}
			IconType = IconType.Rider;
			Id = rider.id;
			iconContent.SetIconContent(rider);
			if (levelText != null)
			{
				levelText.text = rider.level.ToString();
			}
			// Only the rider overload shows the level; every other overload hides it.
			SetVisibleLevel(true);
		}

		/// <summary> アイコンセット(Item) </summary>
		public virtual void SetIcon(Item item)
		{
			InitIconOnce();
			if (item == null)
			{
				SetIcon(IconType.Empty);
				return;
			}
			IconType = IconType.Item;
			Id = item.id;
			iconContent.SetIconContent(item);
			SetVisibleLevel(false);
		}

		/// <summary> アイコンセット(エンブレム) </summary>
		public virtual void SetIcon(Emblem emblem)
		{
			InitIconOnce();
			IconType = IconType.Emblem;
			Id = emblem == null ? 0 : emblem.id;
			iconContent.SetIconContent(emblem);
			SetVisibleLevel(false);
		}

		/// <summary> アイコンセット(BGM) </summary>
		public virtual void SetIcon(Bgm bgm)
		{
			InitIconOnce();
			IconType = IconType.Bgm;
			Id = bgm == null ? 0 : bgm.id;
			iconContent.SetIconContent(bgm);
			SetVisibleLevel(false);
		}

		/// <summary> アイコンセット(名前で引く画像) </summary>
		public virtual void SetIcon(string name)
		{
			InitIconOnce();
			// Pictures looked up by name count as Item icons with Id 0.
			IconType = IconType.Item;
			Id = 0;
			iconContent.SetIconContent(name);
			SetVisibleLevel(false);
		}

		/// <summary> アイコンセット(ユーザーアイコン) </summary>
		public virtual void SetIcon(int userIconId)
		{
			InitIconOnce();
			IconType = IconType.User;
			Id = userIconId;
			iconContent.SetIconContent(userIconId);
			SetVisibleLevel(false);
		}

		/// <summary> アイコンセット(ショップ) </summary>
		public virtual void SetIcon(UserShop userShop)
		{
			InitIconOnce();
			IconType = IconType.Shop;
			Id = userShop == null ? 0 : userShop.id;
			iconContent.SetIconContent(userShop);
			SetVisibleLevel(false);
		}

		/// <summary> 空・追加アイコンなど中身のないアイコン </summary>
		public virtual void SetIcon(IconType type)
		{
			InitIconOnce();
			IconType = type;
			Id = 0;
			SetVisibleLevel(false);
			// Only Add shows the add mark; any other type, Empty included, clears the content.
			if (type == IconType.Add)
			{
				iconContent.SetAddMark(true);
			}
			else
			{
				iconContent.SetIconContent();
			}
		}

		/// <summary> 有効無効の設定（無効は灰色） </summary>
		public virtual void SetEnable(bool isEnable)
		{
			// Disabled icons are tinted with DisableColor, which is 0.5 on red, green and blue at
			// full alpha.
			SetIconColor(isEnable ? EnableColor : DisableColor);
		}

		public void SetIconColor(Color color)
		{
			iconContent.SetColor(color);
		}

		public void SetVisibleLevel(bool isVisible)
		{
			// Each mark is optional on the prefab, so a missing one is skipped instead of
			// throwing.
			if (levelText != null)
			{
				levelText.gameObject.SetActive(isVisible);
			}
		}

		public void SetVisibleNew(bool isVisible)
		{
			if (newMark != null)
			{
				newMark.SetActive(isVisible);
			}
		}

		public void SetVisiblePatrol(bool isVisible)
		{
			if (patrolMark != null)
			{
				patrolMark.SetActive(isVisible);
			}
		}
	}
}
