/*
 * Shows the selection popup for a PremiumGasha, drawn once either with coins or, when the user
 * holds a usable ticket, with one ticket. UpdateView stores the gasha, picks ticket mode, switches
 * the crystal and ticket child objects to match, fills the balance and price texts, and shows the
 * bonus buttons when the gasha's rewards have entries. The draw buttons run GashaRoutine, which
 * either opens the payment flow or records the selection and hides the popup. The bonus button
 * passes the rewards and a description to the callback set through GashaBounsPopupCallBack.
 */
namespace UI.Module.Gasha
{

	using System.Collections;
	using Resource;
	using App.Util;
	using UnityEngine;
	using App.Model;

	public class PremiumGashaSelectPopup : GashaSelectPopupBase
	{

		public const string DataKeyGasha = "gasha";

		//---- UI
		//説明書き
		[SerializeField]
		UnityEngine.UI.Text description;

		//対象がクリスタルのときのみ表示.
		[SerializeField]
		UnityEngine.UI.Text payText;

		//所持数の表示テキスト
		[SerializeField]
		UnityEngine.UI.Text haveResourceNumText;

		//単発金額
		[SerializeField]
		UnityEngine.UI.Text priceOne;

		//チケット消費数
		[SerializeField]
		UnityEngine.UI.Text priceTicket;

		//クリスタルガシャ用のアクティブ/非アクティブをさせる子Object
		[SerializeField]
		UnityEngine.GameObject[] cristalGashaObjs;

		//チケットガシャ用のアクティブ/非アクティブ化をさせる子Object 
		[SerializeField]
		UnityEngine.GameObject[] ticketGashaObjs;

		//ticket image.
		[SerializeField]
		UnityEngine.UI.Image[] ticketImages;

		//ガシャボーナス情報
		[SerializeField]
		BonusObject[] bonusObjects;

		System.Action<Hashtable> gashaBounsPopupCallBack;
		/// <summary>
		/// Set by UpdateView and read by every button handler, so UpdateView has to run before any
		/// of them.
		/// </summary>
		PremiumGasha gasha;

		public System.Action<Hashtable> GashaBounsPopupCallBack
		{
			set { gashaBounsPopupCallBack = value; }
		}

		[System.Serializable]
		class BonusObject
		{
			public UnityEngine.GameObject parent;
			public UnityEngine.UI.Text text;
		}

		public override void UpdateView(Hashtable datas)
		{
            base.UpdateView(datas);
			SelectedGasha = null;

			// The value under "gasha" must be a PremiumGasha.
			gasha = datas [DataKeyGasha] as PremiumGasha;
			description.text = gasha.description;

			// チケット使用かどうか
			var isUseTicket = false;

			// ticketガシャならチケットアイコンを読み込む
			if (gasha.IsUsableTicket() && gasha.GetTicketNum() > 0)
			{
				// Ticket mode needs both a usable ticket and a held count above zero; with zero
				// tickets the popup falls back to coins and the icon is never loaded.
				isUseTicket = true;
				StartCoroutine(LoadTicketIcons(gasha.GetTicket()));
			}

			// active/non-active 
			foreach (var obj in cristalGashaObjs)
			{
				obj.SetActive(!isUseTicket);
			}

			foreach (var obj in ticketGashaObjs)
			{
				obj.SetActive(isUseTicket);
			}

			if(!isUseTicket)
			{
                // 有償石のみ対象か
                var isPayCoinOnly = gasha.IsPayCoinOnly();

                //クリスタルの場合:
                //支払ってる石の対象ガシャが 有償石ならPayをつける
                payText.gameObject.SetActive(isPayCoinOnly);
                //対象の石の所持数
                haveResourceNumText.text = UserData.OwnUser.GetCoin(isPayCoinOnly).ToString();
                //単発金額
                priceOne.text = string.Format("x{0}", gasha.price.ToString());
            }
            else
            {
                //ticketガシャの場合:
                haveResourceNumText.text = gasha.GetTicketNum().ToString();
                // The cost is always shown as one ticket, whatever the gasha's price is.
                priceTicket.text = string.Format("x{0}", 1.ToString());
            }


            //ボーナスを表示するかどうか設定
            if (bonusObjects != null)
			{
				// Bonus buttons show only when the gasha's rewards have at least one fixed or lot
				// entry, and every slot gets the same visibility and label. For example, 0 fixed
				// and 3 lot entries show every slot.
				var totalRewards = 0;
				if (gasha.rewards != null)
				{
					if (gasha.rewards.fixed_rewards != null)
					{
						totalRewards += gasha.rewards.fixed_rewards.Length;
					}

					if (gasha.rewards.lot_rewards != null)
					{
						totalRewards += gasha.rewards.lot_rewards.Length;
					}
				}

				var isLottery = totalRewards > 0;

                var descriptionText = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_BUTTON_TEXT"), Singleton<LocaleTextManager>.Instance.GetText("GASHA"));
                foreach(var bonusObj in bonusObjects)
                {
                    bonusObj.parent.SetActive(isLottery);
			        bonusObj.text.text = descriptionText;
                }

			}
			else
			{
				Debug.LogError("bounsIcon or bounsText is null.");
			}

		}

		//単発BonusButtonを押したとき
		public void OnClickOneGashaBonusButton()
		{
			// Does nothing without rewards or a callback; the description uses count_one plus one,
			// so a count of 4 is formatted as 5.
			if (gasha.rewards == null || gashaBounsPopupCallBack == null)
			{
				return;
			}

			//ボーナスデータ作成
			var rewards = gasha.rewards;
			var description = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_ONE_TEXT"), gasha.count_one + 1);

			//Callback用データ作成
			var userData = new Hashtable();
			userData["rewards"] = rewards;
			userData["description"] = description;

			//Call!!
			gashaBounsPopupCallBack(userData);
		}

		//単発Button
		public void OnClickOneGashaButton()
		{
			StartCoroutine(GashaRoutine(gasha, false));
		}

        //Ticket使用Button
        public void OnClickTicketGashaButton()
		{
			StartCoroutine(GashaRoutine(gasha, true));
		}

		//Gasha Rotuine.
		IEnumerator GashaRoutine(PremiumGasha gasha, bool isUseTicket)
		{
			// Logs an error and stops when no gasha has been stored yet.
			if (gasha == null)
			{
				Debug.LogError("premium gasha is null.");
				yield break;
			}
			
			// Coin draws compare the balance from GetCoin, limited to paid coins when
			// IsPayCoinOnly is true, against price. A short balance starts the payment flow and
			// clears the selection without hiding the popup; ticket draws skip this check.
			if (!isUseTicket && UserData.OwnUser.GetCoin(gasha.IsPayCoinOnly()) < gasha.price)
			{
				yield return Singleton<IAPManager>.Instance.StartPayment();
				SelectedGasha = null;
			}
			else
			{
				SelectedGasha = gasha;
				IsUseTicket = isUseTicket;
				Hide();
			}
		}

		/// <summary>
		/// Puts the ticket's atlas sprite into each non-null ticket image and enables it. The "this
		/// == null" check skips that when the popup was destroyed during the download, and a failed
		/// load only logs a warning.
		/// </summary>
		private IEnumerator LoadTicketIcons(Item ticket)
		{
			if (ticket == null)
			{
				yield break;
			}

			var service = new ImageDownloadService();

			var spriteName = string.Format("icon_{0}", ticket.icon_id);

			// image本体.
			yield return service.GetAtlasSprite(ImageBundleType.Global, AtlasNameManager.ConvertItemIconAtlasName(ticket.icon_id), spriteName, (image) =>
			{
				if (this == null)
				{
					return;
				}

				for (var i = 0; i < ticketImages.Length; i++)
				{
					var ticketImage = ticketImages[i];
					if (ticketImage == null) continue;

					ticketImage.sprite = image;
					ticketImage.enabled = true;
				}
			}, (err) =>
            {
                Debug.LogWarningFormat(
					"Sprite Loaderror\n spriteName: {0}, err: {1}", spriteName, err
				);
			}, false);
		}

		protected override void OnStartShow()
		{
			base.OnStartShow();
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}
}
