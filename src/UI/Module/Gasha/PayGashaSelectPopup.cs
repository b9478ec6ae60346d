/*
 * Shows the paid draw selection popup for one PayGasha. UpdateView reads the gasha and a pay-only
 * flag from the hashtable and stores the gasha in a field. It then fills the coin, price, ticket
 * and bonus widgets from the gasha and the own user, and starts loading the ticket icon. The
 * button handlers either pass a rewards hashtable to the callback set through
 * GashaBounsPopupCallBack, or run GashaRoutine. GashaRoutine checks the price against the user's
 * coins and then either opens the payment flow or records the chosen mode and hides the popup.
 * UpdateView must run before any button handler or price method, because they all read the stored
 * gasha.
 */
namespace UI.Module.Gasha
{

    using System.Collections;
    using UnityEngine;

    public class PayGashaSelectPopup : GashaSelectPopupBase
    {
        /// <summary>
        /// Hashtable keys read by UpdateView: the value under "gasha" must be a PayGasha, and the
        /// value under "can_pay_only", when present, must be a bool.
        /// </summary>
        public const string DataKeyGasha = "gasha";
        public const string DataKeyCanPayOnly = "can_pay_only";

        /// <summary>
        /// Set by UpdateView and read by every price, button and icon method; GashaRoutine and
        /// CreateGashaBounsPopup receive it again as a parameter.
        /// </summary>
        private App.Model.PayGasha gasha;

        //---- UI
        //手持ち金額
        [SerializeField]
        UnityEngine.UI.Text haveRsNumText;
        [SerializeField]
        UnityEngine.UI.Text havePayRsNumText;
        [SerializeField]
        UnityEngine.UI.Text haveTicketNumText;

        //単発金額
        [SerializeField]
        UnityEngine.UI.Text priceOne;

        //プレミアム単発金額
        [SerializeField]
        UnityEngine.UI.Text pricePremium;

        //まとめ金額
        [SerializeField]
        UnityEngine.UI.Text priceLump;

        [SerializeField]
        UnityEngine.UI.Text lumpText;

        //Ticket金額
        [SerializeField]
        UnityEngine.UI.Text priceTicket;

        [SerializeField]
        UnityEngine.UI.Text description;

        /// <summary>
        /// Shown only when the gasha has a non-empty extra_bonus_text, which also becomes its
        /// label.
        /// </summary>
        [SerializeField]
        ComplementObject decisionObject;

        [SerializeField]
        UnityEngine.GameObject onePayOnlyRoot;

        [SerializeField]
        UnityEngine.GameObject lumpButtonRoot;

        [SerializeField]
        UnityEngine.GameObject ticketButtonRoot;

        [SerializeField]
        UnityEngine.GameObject haveTicketNumObj;

        /// <summary>
        /// Shown when the gasha is ticket-only; the next array holds objects shown in the opposite
        /// case.
        /// </summary>
        [SerializeField]
        UnityEngine.GameObject[] ticketOnlyActiveObjs;

        [SerializeField]
        UnityEngine.GameObject[] ticketOnlyInactiveObjs;

        /// <summary>
        /// LoadTicketIcons gives each non-null entry the loaded ticket sprite and enables it.
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Image[] ticketImages;

        //ガシャボーナス情報
        [SerializeField]
        ComplementObject[] bonusObjects;

        /// <summary>
        /// Receives the hashtable with "rewards" and "description" built by CreateGashaBounsPopup;
        /// while it is null the bonus buttons do nothing.
        /// </summary>
        System.Action<Hashtable> gashaBounsPopupCallBack;

        public System.Action<Hashtable> GashaBounsPopupCallBack
        {
            set { gashaBounsPopupCallBack = value; }
        }

        [System.Serializable]
        class ComplementObject
        {
            public UnityEngine.GameObject parent;
            public UnityEngine.UI.Text text;
        }

        //割引きした金額
        private int DiscountedOnePrice
        {
            get
            {
                // Subtracts the option's single-draw discount and clamps at zero: a price of 300
                // with discount_one 50 gives 250, while discount_one 400 gives 0 instead of -100.
                // Without an option the list price is used unchanged.
                if(gasha.option != null)
                {
                    return UnityEngine.Mathf.Max(0, gasha.price - gasha.option.discount_one);
                }
                return gasha.price;
            }
        }
        private int DiscountedLumpPrice
        {
            get
            {
                // Same rule for the lump price, using discount_lump and clamping at zero.
                if(gasha.option != null)
                {
                    return UnityEngine.Mathf.Max(0, gasha.lump_price - gasha.option.discount_lump);
                }
                return gasha.lump_price;
            }
        }

        public override void UpdateView(Hashtable datas)
        {
            // The selection and ticket mode are cleared first, so a reused popup does not keep the
            // previous choice.
            base.UpdateView(datas);
            SelectedGasha = null;
            IsUseTicket = false;

            var gasha = datas.ContainsKey(DataKeyGasha) ? datas[DataKeyGasha] as App.Model.PayGasha : null;
            var canPayOnly = datas.Contains(DataKeyCanPayOnly) ? (bool)datas[DataKeyCanPayOnly] : false;

            // The field must be set before LoadTicketIcons starts, because Unity runs the
            // coroutine up to its first yield at once and it reads this field, not the local.
            this.gasha = gasha;

            StartCoroutine(LoadTicketIcons());

            var user = UserData.OwnUser;

            //持ってる無償石
            haveRsNumText.text = user.coin.ToString();

            //持ってる有償石
            havePayRsNumText.text = user.pay_coin.ToString();

            // The lump size shown is lump_num plus add_lump_num, so 10 and 1 are formatted into
            // GASHA_LUMP as 11; the same label is reused inside the lump bonus button text.
            var lumpTextLabel = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_LUMP"), gasha.lump_num + gasha.add_lump_num);
            var bonusButtonLabel = Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_BUTTON_TEXT");

            var gashaBonusButtonLabel = string.Format(bonusButtonLabel, Singleton<LocaleTextManager>.Instance.GetText("GASHA"));
            var lumpBonusButtonLabel = string.Format(bonusButtonLabel, lumpTextLabel);
            var ticketBonusButtonLabel = string.Format(bonusButtonLabel, Singleton<LocaleTextManager>.Instance.GetText("GASHA_TICKET"));

            //決定タグ
            decisionObject.parent.SetActive(!string.IsNullOrEmpty(gasha.extra_bonus_text));
            decisionObject.text.text = gasha.extra_bonus_text;

            //1回有料ボタン表示設定
            onePayOnlyRoot.SetActive(canPayOnly);

            //まとめ購入ボタン表示設定
            lumpButtonRoot.SetActive(gasha.CanLump());

            //まとめ購入Text
            lumpText.text = lumpTextLabel;

            //チケット使用ボタン
            var isUsableTicket = gasha.IsUsableTicket();
            var ticketNum = gasha.GetTicketNum();

            // The held-ticket count is shown whenever tickets are usable, but the ticket button
            // appears only when at least one ticket is held.
            haveTicketNumObj.SetActive(isUsableTicket);
            if (isUsableTicket)
            {
                haveTicketNumText.text = ticketNum.ToString();
            }
            ticketButtonRoot.SetActive(isUsableTicket && ticketNum > 0);

            //金額Text
            UpdateRequirePriceText();

            //チケットだけ可能の場合のRoot.
            foreach (var obj in ticketOnlyActiveObjs)
            {
                // Each object in the two arrays follows IsTicketOnly, one array shown and the
                // other hidden.
                obj.SetActive(gasha.IsTicketOnly());
            }
            foreach (var obj in ticketOnlyInactiveObjs)
            {
                obj.SetActive(!gasha.IsTicketOnly());
            }

            //ボーナスを表示するかどうか設定
            if (bonusObjects != null)
            {
                // Bonus slots are filled only when the gasha has an option; otherwise every slot
                // is hidden.
                if (datas["gasha"] is App.Model.PayGasha && (datas["gasha"] as App.Model.PayGasha).option != null)
                {
                    // Slot order is fixed: the first two slots both use the single-draw rewards,
                    // the third the lump rewards and the fourth the ticket rewards. The
                    // descriptions list follows the same order.
                    var gashaRewards = new System.Collections.Generic.List<App.Model.GashaRewards>
                    {
                        (datas["gasha"] as App.Model.PayGasha).option.rewards_one,
                        (datas["gasha"] as App.Model.PayGasha).option.rewards_one, 
                        (datas["gasha"] as App.Model.PayGasha).option.rewards_lump,
                        (datas["gasha"] as App.Model.PayGasha).option.rewards_ticket
                    };
                    var descriptions = new System.Collections.Generic.List<string>
                    {
                        gashaBonusButtonLabel,
                        gashaBonusButtonLabel,
                        lumpBonusButtonLabel,
                        ticketBonusButtonLabel
                    };


                    // More than four bonus objects only logs an error and leaves every slot as it
                    // was; with fewer than four, only the first entries are used.
                    if (gashaRewards.Count < bonusObjects.Length || descriptions.Count < bonusObjects.Length)
                    {
                        UnityEngine.Debug.LogError("bonusObject a definition is insufficient.");
                    }
                    else
                    {
                        var totalRewards = 0;
                        for (var i = 0; i < bonusObjects.Length; i++)
                        {
                            // Reset for each slot, so a slot shows only when its own rewards have
                            // entries. For example, 2 fixed and 0 lot rewards give 2 and show the
                            // slot; a null rewards set counts as 0 and hides it.
                            totalRewards = 0;
                            if(gashaRewards[i] != null)
                            {
                                if (gashaRewards[i].fixed_rewards != null)
                                {
                                    totalRewards += gashaRewards[i].fixed_rewards.Length;
                                }

                                if (gashaRewards[i].lot_rewards != null)
                                {
                                    totalRewards += gashaRewards[i].lot_rewards.Length;
                                }
                            }

                            var boourObj = bonusObjects[i];
                            boourObj.parent.SetActive(totalRewards > 0);
                            boourObj.text.text = descriptions[i];
                        }
                    }
                }
                else
                {
                    foreach (var bounsObj in bonusObjects)
                    {
                        bounsObj.parent.SetActive(false);
                    }
                }

            }
            else
            {
                UnityEngine.Debug.LogError("bonusObjecs is null.");
            }
        }

        //金額を決める
        protected void UpdateRequirePriceText()
        {
            //単発金額
            priceOne.text = string.Format("x{0}", DiscountedOnePrice.ToString());

            //プレミアム単発金額
            pricePremium.text = string.Format("x{0}", gasha.premium_price);

            //まとめ金額
            priceLump.text = string.Format("x{0}", DiscountedLumpPrice.ToString());

            //チケット使用金額.
            if (gasha.IsUsableTicket())
            {
                //プール側からチケット使用数ではなく、
                //必要アイテム数指定でチケットを使用するので.
                priceTicket.text = string.Format("x{0}", 1.ToString());
            }

            //説明書き.
            description.text = gasha.description;
   
        }

        //単発BonusButtonを押したとき.
        public void OnClickOneGashaBonusButton()
        {
            // Single-draw bonus: neither the lump rewards nor the ticket rewards.
            CreateGashaBounsPopup(gasha, false, false);
        }

        //10連BonusButtonを押したとき.
        public void OnClickTenGashaBonusButton()
        {
            CreateGashaBounsPopup(gasha, true, false);
        }

        //チケットBonusButton.
        public void OnClickTicketGashaBonusButton()
        {
            CreateGashaBounsPopup(gasha, false, true);
        }

        /// <summary>
        /// Builds the hashtable for the bonus callback from the option's rewards for the chosen
        /// mode and a localized description; isLump is checked before isUseTicket. Returns without
        /// calling anything when the gasha has no option or no callback is set.
        /// </summary>
        private void CreateGashaBounsPopup(App.Model.PayGasha gasha, bool isLump, bool isUseTicket)
        {
            if (gasha.option == null || gashaBounsPopupCallBack == null)
            {
                return;
            }

            //ボーナスデータ作成
            App.Model.GashaRewards rewards;
            string description;
            
            if (isLump)
            {
                rewards = gasha.option.rewards_lump;
                // The count shown is the stored counter plus one, so count_lump 2 is formatted as
                // 3, next to the same lump size used in the lump label.
                description = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_LUMP_TEXT"), gasha.lump_num + gasha.add_lump_num, gasha.count_lump + 1);

            }
            else if (isUseTicket)
            {
                rewards = gasha.option.rewards_ticket;
                description = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_TICKET_TEXT"), gasha.count_ticket + 1);
            }
            else
            {
                rewards = gasha.option.rewards_one;
                description = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_BONUS_ONE_TEXT"), gasha.count_one + 1);
            }

            var userData = new Hashtable();
            userData["rewards"] = rewards;
            userData["description"] = description;

            //Call!!
            gashaBounsPopupCallBack(userData);
        }

        //単発Button
        public void OnClickOneGashaButton()
        {
            // Regular single draw, checked against coin and the discounted single price.
            StartCoroutine(GashaRoutine(gasha, false, false, false));
        }
        
        //単発有代金アイテムのみ
        public void OnClickOnePayOnlyGashaButton()
        {
            // Pay-only single draw, checked in IsValidLot against pay_coin and premium_price.
            StartCoroutine(GashaRoutine(gasha, false, false, true));
        }

        //10連Button
        public void OnClickTenGashaButton()
        {
            StartCoroutine(GashaRoutine(gasha, true, false, false));
        }

        //Ticket使用Button
        public void OnClickTicketGashaButton()
        {
            // Ticket draws skip the coin check, so GashaRoutine records the selection
            // synchronously before this Hide runs.
            StartCoroutine(GashaRoutine(gasha, false, true, false));
            Hide();
        }

        /// Gasha Routine.
        public IEnumerator GashaRoutine(App.Model.PayGasha gasha, bool isLump, bool isUseTicket, bool isPayOnly)
        {
            // Ticket draws never check coins. For the other modes, a short balance starts the
            // payment flow, waits for it and leaves no gasha selected, without hiding the popup.
            if (!isUseTicket && !IsValidLot(isLump, isPayOnly))
            {
                yield return Singleton<IAPManager>.Instance.StartPayment();
                SelectedGasha = null;
                yield break;
            }

            // All four values are set before Hide, so they are already in place when the popup
            // starts closing.
            SelectedGasha = gasha;
            IsLump = isLump;
            IsUseTicket = isUseTicket;
            IsPayOnly = isPayOnly;

            Hide();
        }

        /// <summary>
        /// Compares the balance that applies to the chosen mode; lump takes precedence over
        /// pay-only. Example: coin 240 against a single price of 300 less a 50 discount (250)
        /// returns false.
        /// </summary>
        protected bool IsValidLot(bool isLump, bool isPayOnly)
        {
            var userData = UserData.OwnUser;

            if (isLump)
            {
                return userData.coin >= DiscountedLumpPrice;
            }
            else if (isPayOnly)
            {
                return userData.pay_coin >= this.gasha.premium_price;
            }
            else
            {
                return userData.coin >= DiscountedOnePrice;
            }
        }

        /// チケットアイコン読込.
        private IEnumerator LoadTicketIcons()
        {
            // Nothing is loaded unless the stored gasha allows tickets and has a ticket item.
            if (gasha == null || !gasha.IsUsableTicket())
            {
                yield break;
            }

            var ticket = gasha.GetTicket();
            if (ticket == null) yield break;

            // "ticket" spriteの読込み
            var service = new Resource.ImageDownloadService();
            var spriteName = string.Format("icon_{0}", ticket.icon_id);
            // Looks the sprite up in the item icon atlas for the ticket's icon_id; a failed load
            // only logs a warning and leaves the images as they were.
            yield return service.GetAtlasSprite(Resource.ImageBundleType.Global, App.Util.AtlasNameManager.ConvertItemIconAtlasName(ticket.icon_id), spriteName, (image) =>
            {
                // Unity's overloaded null check: if the popup was destroyed before the download
                // finished, the images are left untouched.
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
                UnityEngine.Debug.LogWarningFormat("Sprite Loaderror\n spriteName: {0}, err: {1}", spriteName, err);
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
