/*
 * Shows the combo icons for one unit. CardComboInfomation.CreateCardComboInfomationsByUnits turns
 * a party's units into an ordered list of combos that are complete (Active) or missing members
 * (Inactive). SetData takes that shared list and keeps the entries the given unit belongs to that
 * pass the display mode, then fills the icon slots in list order. It then counts visible icons by
 * status to pick the title image, with Active taking priority over Inactive. ResetData runs at the
 * start of every SetData call, so leftover icons and the title image are hidden first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	/// <summary>
	/// ユニットに付随するコンボ表示のUIを管理するクラス
	/// </summary>
	public class CardComboUIController : MonoBehaviour
	{
		[SerializeField] private Image comboImage;
		/// <summary>
		/// Index 0 is the Active title image and index 1 the Inactive one.
		/// </summary>
		[SerializeField] private Sprite[] comboSprites;
		/// <summary>
		/// Icon slots are filled from the first, and their count caps how many combos one unit
		/// shows.
		/// </summary>
		[SerializeField] private List<CardComboIcon> comboIconList;

		/// <summary>
		/// 発動もしくは未揃いのコンボ情報を表すクラス
		/// </summary>
		public class CardComboInfomation
		{
			/// <summary>
			/// コンボの状態を示す列挙型
			/// </summary>
			public enum CardComboStatus
			{
				Active,     // 発動コンボ
				Inactive,   // 未揃いコンボ
			}

			/// <summary>
			/// コンボのID
			/// </summary>
			public int ComboId { get; private set; }
			/// <summary>
			/// コンボの表示順
			/// </summary>
			public int Order { get; private set; }
			/// <summary>
			/// 発動／未揃い
			/// </summary>
			public CardComboStatus Status { get; set; }

			/// <summary>
			/// 未揃いのカードリスト
			/// </summary>
			public List<App.Model.ComboMember> ShortageMemberList { get; set; }

			/// <summary>
			/// 発動コンボ／未揃いコンボの情報を作成するコンストラクタ
			/// </summary>
			/// <param name="comboId">コンボのID</param>
			/// <param name="order">コンボの表示順</param>
			/// <param name="status">発動／未揃い</param>
			public CardComboInfomation(int comboId, int order, CardComboStatus status)
			{
				ComboId = comboId;
				Order = order;
				Status = status;
			}

			/// <summary>
			/// ユニットのリストから発動コンボと未揃いコンボの一覧を作成する
			/// </summary>
			/// <param name="unitList">ユニットのリスト</param>
			/// <returns>発動コンボと未揃いコンボの情報クラスのリスト</returns>
			public static List<CardComboInfomation> CreateCardComboInfomationsByUnits(List<App.Model.Unit> unitList)
			{
				List<int> validComboIdList = new List<int>();
				Dictionary<int, List<App.Model.ComboMember>> invalidComboIdDic = new Dictionary<int, List<App.Model.ComboMember>>();
				// Fills the list of complete combo IDs and, for incomplete ones, a map from combo
				// ID to its shortage members.
				App.Data.ComboMember.GetComboIdsByUnits(unitList, validComboIdList, invalidComboIdDic);

				List<int> invalidComboIdList = new List<int>(invalidComboIdDic.Keys);

				List<CardComboInfomation> comboInfoList = new List<CardComboInfomation>();
				int order = 0;
				// order is passed by ref so Inactive entries continue numbering after the Active
				// ones: two Active combos take 0 and 1, and the first Inactive takes 2.
				AddCardComboInfomationsByComboIds(comboInfoList, ref order, validComboIdList, unitList, CardComboStatus.Active);
				AddCardComboInfomationsByComboIds(comboInfoList, ref order, invalidComboIdList, unitList, CardComboStatus.Inactive);

				// 未揃いメンバーのリストを設定
				comboInfoList.ForEach(delegate (CardComboInfomation info)
				{
					// Inactive entries are built only from the map's keys, so the lookup finds
					// each one. A combo already added as Active is skipped by the Exists check and
					// gets no shortage list.
					if (info.Status == CardComboStatus.Inactive)
					{
						info.ShortageMemberList = invalidComboIdDic[info.ComboId];
					}
				});

				return comboInfoList;
			}

			/// <summary>
			/// CardComboInformationクラスのリストに、指定条件のクラスオブジェクトを追加する
			/// </summary>
			/// <param name="comboInfoList">CardComboInformationクラスのリスト</param>
			/// <param name="order">CardComboInformationクラスの表示順</param>
			/// <param name="comboIdList">追加するCardComboInformationクラスを生成するのに使用するコンボIDのリスト</param>
			/// <param name="unitList">ユニットのリスト</param>
			/// <param name="status">追加するCardComboInformationクラスの発動／未揃いのステータス</param>
			private static void AddCardComboInfomationsByComboIds(List<CardComboInfomation> comboInfoList, ref int order, List<int> comboIdList, List<App.Model.Unit> unitList, CardComboStatus status)
			{
				// コンボに何人のメンバーが紐づいているかを降順に並び替え
				comboIdList.Sort(delegate (int a, int b)
				{
					// Sorts by member count, largest first, with ties broken by ascending ID.
					// Combos 5 and 2 with three members and 9 with two sort as 2, 5, 9. The list
					// passed in is reordered in place.
					int result = App.Data.ComboMember.GetByKey(b).Count - App.Data.ComboMember.GetByKey(a).Count;
					if (result == 0)
					{
						result = a - b;
					}
					return result;
				});

				// キャラクター所有順に並び替え
				foreach (App.Model.Unit unit in unitList)
				{
					// Null entries in the unit list are skipped.
					if (unit == null)
					{
						continue;
					}

					// Walking units in list order puts the first unit's combos first; within one
					// unit, combos keep the member-count order from the sort. A combo shared by
					// several units is added once, at the first unit that has it.
					var comboList = App.Data.ComboMember.GetComboIdByUnitId(unit.resource_unit_id);
					foreach (int comboId in comboIdList)
					{
						if (comboList.Contains(comboId))
						{
							if (!comboInfoList.Exists(x => x.ComboId == comboId))
							{
								CardComboInfomation info = new CardComboInfomation(comboId, order, status);
								comboInfoList.Add(info);
								++order;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 左上のコンボタイトル画像に表示する状態を示す列挙型
		/// </summary>
		public enum CardComboImageStatus
		{
			Active,     // 発動
			Inactive,   // 未そろい
			None,       // なし(非表示)
		}

		/// <summary>
		/// 表示モードを示す列挙型
		/// </summary>
		public enum IconDisplayMode
		{
			Normal,        // 通常
			ActiveOnly,    // 発動コンボのみ表示
			InactiveOnly,  // 未揃いコンボのみ表示
		}

		/// <summary>
		/// comboInfoList is used in the order given, as built by CreateCardComboInfomationsByUnits.
		/// A null unit leaves everything hidden by ResetData.
		/// </summary>
		public void SetData(App.Model.Unit unit, List<CardComboInfomation> comboInfoList, IconDisplayMode iconDisplayMode = IconDisplayMode.Normal)
		{
			ResetData();
			if (unit == null)
			{
				return;
			}

			// メンバーが聴いているコンボのID一覧
			var comboIdList = App.Data.ComboMember.GetComboIdByUnitId(unit.resource_unit_id);

			// 表示処理
			var dispedComboNum = 0;
			foreach (var completeInfo in comboInfoList)
			{
				// Normal shows both statuses; the other two modes skip entries of the opposite
				// status.
				switch (iconDisplayMode)
				{
					case IconDisplayMode.ActiveOnly:
						if (completeInfo.Status != CardComboInfomation.CardComboStatus.Active) continue;
						break;
					case IconDisplayMode.InactiveOnly:
						if (completeInfo.Status != CardComboInfomation.CardComboStatus.Inactive) continue;
						break;
				}

				// Only combos this unit belongs to are shown, placed into slots in list order.
				if (comboIdList.Contains(completeInfo.ComboId))
				{
					comboIconList[dispedComboNum].SetData(completeInfo);
					++dispedComboNum;
					// 表示が決まりきったら残りの成否確認は行わない
					if (dispedComboNum >= comboIconList.Count)
					{
						break;
					}
				}
			}

			// 発動アイコンと未揃いアイコンの数をチェック
			int activeIconCount = 0;
			int inactiveIconCount = 0;
			foreach (CardComboIcon icon in comboIconList)
			{
				// Counts come from whichever icons report themselves visible, not from the loop
				// above.
				if (icon.IsVisible())
				{
					switch (icon.GetStatus())
					{
						case CardComboInfomation.CardComboStatus.Active:
							activeIconCount++;
							break;

						case CardComboInfomation.CardComboStatus.Inactive:
							inactiveIconCount++;
							break;

						default:
							// 何もしない
							break;
					}
				}
			}

			// コンボ画像の表示ステータス
			// 発動を優先
			if (activeIconCount > 0)
			{
				SetCardComboImageStatus(CardComboImageStatus.Active);
			}
			else if (inactiveIconCount > 0)
			{
				// When no icon is visible neither branch runs, so the title image stays hidden
				// from ResetData.
				SetCardComboImageStatus(CardComboImageStatus.Inactive);
			}
		}

		public void ResetData()
		{
			foreach (CardComboIcon icon in comboIconList)
			{
				icon.SetVisible(false);
			}
			SetCardComboImageStatus(CardComboImageStatus.None);
		}

		/// <summary>
		/// None and any other value hide the title image without changing its sprite.
		/// </summary>
		private void SetCardComboImageStatus(CardComboImageStatus status)
		{
			switch (status)
			{
				case CardComboImageStatus.Active:
					comboImage.sprite = comboSprites[0];
					comboImage.gameObject.SetActive(true);
					break;
				case CardComboImageStatus.Inactive:
					comboImage.sprite = comboSprites[1];
					comboImage.gameObject.SetActive(true);
					break;
				case CardComboImageStatus.None:
					// fall through
				default:
					comboImage.gameObject.SetActive(false);
					break;
			}
		}
	}
}
