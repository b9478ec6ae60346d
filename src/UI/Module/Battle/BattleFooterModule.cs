/*
 * Runs the battle-screen footer: it fits the summon button, card holder button, deck slots and
 * radar to the canvas width, slides them into view, and passes per-rider updates (life, cost, HP,
 * SP, skill states) on to the matching slot. Deck touches are forwarded to subscribers through
 * events. The card-holder flow (PrepareSpecialSkill, then SetSlotCardHolder or
 * UnsetSlotCardHolder, then OnSwipeUpCardHolder or a cancel) reports each step through
 * OnChangeHolderStateCallback. Per-slot SP rates and skill availability are cached in two
 * dictionaries so the holder button tracks the highest SP rate. Initialize passes the elements to
 * InitialAnimation with a start offset, and PlaySlideAnimation later slides those same elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using BattleScene.Logic;
using BattleScene.UI;
using UI.Module.Common;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
	public class BattleFooterModule : ModuleBase
	{
		private const float ButtonSlideAnimationTime = 0.3f;
		/// <summary>
		/// Vertical start offset, in canvas units, that Initialize hands to InitialAnimation for
		/// every footer element.
		/// </summary>
		private const float ButtonSlideAnimationStartPosYD = -300f;
		/// <summary>
		/// ShowImmediate and HideImmediate apply this offset in opposite directions. Each is
		/// guarded by IsShow, so repeated calls never stack the offset.
		/// </summary>
		private static readonly Vector3 HideOffset = new Vector3(0f, -1000f, 0f);

		[SerializeField]
		private RectTransform rtFooterBG;

		[SerializeField]
		private RectTransform rtBattleSummonButton;

		[SerializeField]
		private List<RectTransform> listRtDeck;

		[SerializeField]
		private RectTransform rtBattleRadar;

		[SerializeField]
		private RectTransform rtBattleCardHolderButton;

		public event Action<int> OnLongPressDeckCallback;

		public event Action<int> OnReleaseDeckCallback;

		public event Action<int> OnClickDeckCallback;

		public event Action<CardHolderEvent> OnChangeHolderStateCallback;

		public event Action<int> OnLaunchSecondarySkillCallback;

		[SerializeField]
		private SummonButton summonButton;

		[SerializeField]
		private UIBattleRadar uiBattleRadar;

		[SerializeField]
		private List<BattleRiderSlotModule> listRiderSlot;

		[SerializeField]
		private CardHolderButton cardHolderButton;

		[SerializeField]
		private BattleSSFeverFooterController feverSS;

		[SerializeField]
		private GameObject prefabHolderCard;

		/// <summary>
		/// Latest SP rate per slot index, written by SetSpGauge. The holder button state is derived
		/// from the largest value in this map.
		/// </summary>
		private Dictionary<int, float> dicSpRate = new Dictionary<int, float>();
		/// <summary>
		/// Special-skill availability per slot index. If no entry is true, a Ready holder state is
		/// held back as Wait.
		/// </summary>
		private Dictionary<int, bool> dicIsSpecialSkill = new Dictionary<int, bool>();
		/// <summary>
		/// True between OnBeginSpecialSkill and OnFinishSpecialSkill. While it is set, the ready
		/// sound is not played when the holder reaches Push.
		/// </summary>
		private bool isDuringSpecialSkill;

		/// <summary>
		/// The width fit runs first, so the start offsets are applied to the adjusted positions.
		/// </summary>
		public override void Initialize()
		{
			ChangeLayoutSupportedWidth();
			Vector3 startOffset = new Vector3(0f, ButtonSlideAnimationStartPosYD);
			BattleUIUtilitity.InitialAnimation(rtFooterBG, startOffset);
			BattleUIUtilitity.InitialAnimation(rtBattleSummonButton, startOffset);
			foreach (RectTransform rtDeck in listRtDeck)
			{
				BattleUIUtilitity.InitialAnimation(rtDeck, startOffset);
			}
			BattleUIUtilitity.InitialAnimation(rtBattleRadar, startOffset);
			BattleUIUtilitity.InitialAnimation(rtBattleCardHolderButton, startOffset);
			base.Initialize();
		}

		/// <summary>
		/// A nonempty card holder keeps the special-skill system enabled whatever the caller asks.
		/// Every other case returns the caller's flag unchanged.
		/// </summary>
		public bool IsUIDisabled(BattleUIManager.UISystemType type, bool bDisabled)
		{
			if (type == BattleUIManager.UISystemType.SPECIAL_SKILL && cardHolderButton != null && cardHolderButton.GetHolderCardCount() > 0)
			{
				return false;
			}
			return bDisabled;
		}

		/// <summary>
		/// Runs only when the canvas is narrower than the span from the holder button's left edge
		/// to the summon button's right edge. It then pins the two buttons to the ends of the
		/// layout width and spaces the deck slots between them. Example: canvas 1000, two buttons
		/// and four decks each 150 wide give content 900, 5 gaps, spacing 20. The holder moves to
		/// -425, the summon button to 425, and the deck centers to -340, -170, 0, 170.
		/// </summary>
		private void ChangeLayoutSupportedWidth()
		{
			float footerWidth = rtBattleSummonButton.anchoredPosition.x + rtBattleSummonButton.sizeDelta.x / 2f - (rtBattleCardHolderButton.anchoredPosition.x - rtBattleCardHolderButton.sizeDelta.x / 2f);
			RectTransform canvasTransform = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.PackageMain).GetComponent<RectTransform>();
			Vector2 canvasSize = canvasTransform.sizeDelta;
			if (!(canvasSize.x < footerWidth))
			{
				return;
			}
			float contentWidth = rtBattleSummonButton.sizeDelta.x + rtBattleCardHolderButton.sizeDelta.x;
			foreach (RectTransform rtDeck in listRtDeck)
			{
				contentWidth += rtDeck.sizeDelta.x;
			}
			float spacing = 0f;
			if (canvasSize.x > contentWidth)
			{
				// One gap after the holder button, one between each pair of decks, and one before
				// the summon button, which makes deck count plus one.
				int gapCount = 2 + (listRtDeck.Count - 1);
				spacing = (canvasSize.x - contentWidth) / (float)gapCount;
			}
			float layoutWidth;
			// When the content is wider than the canvas, the layout uses the content width so the
			// buttons do not overlap the decks. Spacing then stays zero.
			if (canvasSize.x < contentWidth)
			{
				layoutWidth = contentWidth;
			}
			else
			{
				layoutWidth = canvasSize.x;
			}
			Vector2 prevHolderPosition = rtBattleCardHolderButton.anchoredPosition;
			Vector2 prevSummonPosition = rtBattleSummonButton.anchoredPosition;
			rtBattleCardHolderButton.anchoredPosition = new Vector2((0f - (layoutWidth / 2f)) + (rtBattleCardHolderButton.sizeDelta.x / 2f), rtBattleCardHolderButton.anchoredPosition.y);
			rtBattleSummonButton.anchoredPosition = new Vector2((layoutWidth / 2f) - (rtBattleSummonButton.sizeDelta.x / 2f), rtBattleSummonButton.anchoredPosition.y);
			float holderShift = Mathf.Abs(rtBattleCardHolderButton.anchoredPosition.x - prevHolderPosition.x);
			float summonShift = Mathf.Abs(rtBattleSummonButton.anchoredPosition.x - prevSummonPosition.x);
			// The background shrinks by the total distance both buttons moved. For example,
			// buttons each moving 175 inward cut 350 off its width.
			rtFooterBG.sizeDelta = new Vector2(rtFooterBG.sizeDelta.x - holderShift - summonShift, rtFooterBG.sizeDelta.y);
			// Integer division, so four decks start at offset -2 and five decks start at -2 as
			// well.
			int slotOffset = -(listRtDeck.Count / 2);
			foreach (RectTransform rtDeck in listRtDeck)
			{
				rtDeck.anchoredPosition = new Vector2((rtDeck.sizeDelta.x + spacing) * (float)slotOffset, rtDeck.anchoredPosition.y);
				slotOffset++;
			}
		}

		/// <summary>
		/// Coroutine that staggers the slides. The background and both buttons start at 0. Each
		/// deck adds 0.06 after an initial 0.15, so four decks start at 0.21 through 0.39, and the
		/// radar starts 0.15 later, at 0.54.
		/// </summary>
		public IEnumerator PlaySlideAnimation()
		{
			float delay = 0f;
			float addDelay = 0.15f;

			Singleton<BattleResourceManager>.Instance.PlaySEDelayed(BattleResourceManager.SystemAndBattleCommonSEId.BattleSetupFooter, 0.5f);

			BattleUIUtilitity.SlideAnimation(rtFooterBG.gameObject, "y", delay, iTween.EaseType.easeOutQuart);
			BattleUIUtilitity.SlideAnimation(rtBattleSummonButton.gameObject, "y", delay, iTween.EaseType.easeOutQuart);
			BattleUIUtilitity.SlideAnimation(rtBattleCardHolderButton.gameObject, "y", delay, iTween.EaseType.easeOutQuart);

			delay += addDelay;
			float cardDelay = 0.06f;
			foreach (RectTransform item in listRtDeck)
			{
				delay += cardDelay;
				BattleUIUtilitity.SlideAnimation(item.gameObject, "y", delay, iTween.EaseType.easeInOutBack);
			}
			delay += addDelay;
			BattleUIUtilitity.SlideAnimation(rtBattleRadar.gameObject, "y", delay, iTween.EaseType.easeOutQuart);
			// While the holder state is Init, UpdateCardHolderStateBySpRate leaves it unchanged.
			cardHolderButton.SetCardHolderState(CardHolderButton.CardHolderState.Init);

			// The wait lasts only until the last slide starts, not until it ends, and then the
			// footer is marked shown.
			yield return new WaitForSeconds(delay);
			IsShow = true;
		}

		/// <summary>
		/// Every slot is cleared first, so slots past the deck's riders stay empty.
		/// </summary>
		public void SetDeckData(Deck deck)
		{
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				item.Initialize();
				item.SetRider(null);
			}
			if (deck != null)
			{
				List<BattleRiderSlotModule>.Enumerator slotEnumerator = listRiderSlot.GetEnumerator();
				// Riders and slots advance together. A null rider still uses up its slot and
				// leaves it empty, and riders beyond the slot count are dropped.
				foreach (UserRider rider in deck.Riders)
				{
					if (!slotEnumerator.MoveNext())
					{
						break;
					}
					if (rider != null)
					{
						slotEnumerator.Current.SetRider(rider);
						slotEnumerator.Current.PlayLifeCostShortageAnimation();
					}
				}
			}
		}

		/// <summary>
		/// Negative indices are ignored. The other SetAnimationSlot overloads follow the same rule
		/// for their own state kinds.
		/// </summary>
		public void SetAnimationSlot(int index, BattleRiderSlotModule.BattleSlotLifeState state)
		{
			if (index < 0)
			{
				return;
			}
			BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
			battleRiderSlotModule.SetLifeState(state);
		}

		public void SetAnimationSlot(int index, BattleRiderSlotModule.BattleSlotSpecialSkillState state)
		{
			if (index < 0)
			{
				return;
			}
			BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
			battleRiderSlotModule.SetSpecialSkillState(state);
		}

		public void SetAnimationSlot(int index, BattleRiderSlotModule.BattleSlotSecondarySkillState state)
		{
			if (index < 0)
			{
				return;
			}
			BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
			battleRiderSlotModule.SetSecondarySkillState(state);
		}

		public void SetAnimationSlot(int index, BattleRiderSlotModule.BattleSlotBoostState state, int level = 0)
		{
			if (index < 0)
			{
				return;
			}
			BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
			battleRiderSlotModule.SetBoostState(state);
		}

		public void SetCharacterCost(int index, int cost)
		{
			// A negative cost is ignored in the same way as a negative index.
			if (index >= 0 && cost >= 0)
			{
				BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
				battleRiderSlotModule.SetCost(cost);
			}
		}

		public void SetCharacterSummoned(int index)
		{
			if (index >= 0)
			{
				BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
				battleRiderSlotModule.SetLifeState(BattleRiderSlotModule.BattleSlotLifeState.None);
				battleRiderSlotModule.SetActiveState(BattleRiderSlotModule.ActiveState.Enable);
			}
		}

		public void SetHpGauge(int index, float hpRate)
		{
			if (index >= 0)
			{
				BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
				battleRiderSlotModule.SetHpRate(true, hpRate);
			}
		}

		public void SetSpGauge(int index, float spRate)
		{
			if (index >= 0)
			{
				BattleRiderSlotModule battleRiderSlotModule = listRiderSlot[index];
				// Each SP update also recomputes the card holder state from all cached rates.
				battleRiderSlotModule.SetSpRate(true, spRate);
				UpdateCardHolderStateBySpRate(index, spRate);
			}
		}

		public void UpdateSummonButton()
		{
			BattleUserState instance = Singleton<BattleUserState>.Instance;
			// The point display is floored, while the gauge keeps the fraction. For example, a
			// cost of 3.7 with a maximum of 10 shows 3 with the gauge at 0.37.
			summonButton.UpdateSummonPoint(Mathf.FloorToInt(instance.SummonCost));
			summonButton.SetSummonGauge(instance.SummonCost / (float)instance.SummonCostMax);
		}

		public void RideEnergyAnimationSummonButton()
		{
			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.AddRideEnergy);
			summonButton.SetAnimation(1, 1);
		}

		public void LongPressDeckCard(int index)
		{
			// With no subscriber, the touch is dropped silently. The release, click and swipe
			// relays below behave the same way.
			if (this.OnLongPressDeckCallback != null)
			{
				this.OnLongPressDeckCallback(index);
			}
		}

		public void ReleaseDeckCard(int index)
		{
			if (this.OnReleaseDeckCallback != null)
			{
				this.OnReleaseDeckCallback(index);
			}
		}

		public void ClickDeckCard(int index)
		{
			if (this.OnClickDeckCallback != null)
			{
				this.OnClickDeckCallback(index);
			}
		}

		/// <summary>
		/// An upward swipe on a deck card is reported as a secondary-skill launch for that index.
		/// </summary>
		public void UpSwipeDeckCard(int index)
		{
			if (this.OnLaunchSecondarySkillCallback != null)
			{
				this.OnLaunchSecondarySkillCallback(index);
			}
		}

		/// <summary>
		/// Launch path: the holder cards are removed, and every slot returns to the state saved by
		/// PrepareSpecialSkill with its combo reset. The holder is set to Empty before subscribers
		/// receive Launch with the launched indexes.
		/// </summary>
		public void OnSwipeUpCardHolder(int[] indexes)
		{
			cardHolderButton.DestroyHolderCard();
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				item.BackPrevState();
				item.ResetCombo();
			}
			cardHolderButton.SetCardHolderState(CardHolderButton.CardHolderState.Empty);
			if (this.OnChangeHolderStateCallback != null)
			{
				this.OnChangeHolderStateCallback(new CardHolderEvent(CardHolderEventState.Launch, indexes));
			}
		}

		/// <summary>
		/// A card may be placed unless the holder is already in Launch.
		/// </summary>
		public bool CheckSetHolderCard()
		{
			CardHolderButton.CardHolderState cardHolderState = cardHolderButton.GetCardHolderState();
			if (cardHolderState == CardHolderButton.CardHolderState.Launch)
			{
				return false;
			}
			return true;
		}

		public void OnBeginSpecialSkill()
		{
			isDuringSpecialSkill = true;
		}

		public void OnFinishSpecialSkill()
		{
			isDuringSpecialSkill = false;
		}

		/// <summary>
		/// Starts choosing only when the holder is empty. Each slot's state is saved so
		/// BackPrevState can restore it later. Slots with no special skill are disabled and their
		/// animations stopped.
		/// </summary>
		public void PrepareSpecialSkill()
		{
			if (cardHolderButton.GetHolderCardCount() != 0)
			{
				return;
			}
			if (this.OnChangeHolderStateCallback != null)
			{
				this.OnChangeHolderStateCallback(new CardHolderEvent(CardHolderEventState.Choise));
			}
			cardHolderButton.SetCardHolderState(CardHolderButton.CardHolderState.Push);
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				item.SetPrevState();
				if (item.specialSkillState == BattleRiderSlotModule.BattleSlotSpecialSkillState.None)
				{
					item.SetActiveState(BattleRiderSlotModule.ActiveState.Disable);
					item.StopAllAnimation();
				}
			}
		}

		/// <summary>
		/// Every index is tried. The removal that empties the holder triggers the full cancel in
		/// UnsetSlotCardHolder.
		/// </summary>
		public void CancelSpecialSkill()
		{
			for (int i = 0; i < listRiderSlot.Count; i++)
			{
				UnsetSlotCardHolder(i);
			}
		}

		public void UnsetSlotCardHolder(int index)
		{
			// Nothing happens unless the holder reports that it removed a card for this index.
			if (cardHolderButton.UnsetHolderCard(index))
			{
				listRiderSlot[index].BackPrevState();
				// Removing the last card cancels the whole selection. Otherwise subscribers
				// receive Unset with the remaining indexes and the removed one.
				if (cardHolderButton.GetHolderCardCount() == 0)
				{
					OnCancelSpecialSkill();
				}
				else if (this.OnChangeHolderStateCallback != null)
				{
					List<int> holderIndexList = cardHolderButton.GetHolderIndexList();
					this.OnChangeHolderStateCallback(new CardHolderEvent(CardHolderEventState.Unset, holderIndexList.ToArray(), index));
				}
			}
		}

		/// <summary>
		/// Full cancel: the holder returns to Push and its skill is cancelled, then subscribers get
		/// Cancel, then every slot is restored and its combo reset. The holder cards are destroyed
		/// last.
		/// </summary>
		private void OnCancelSpecialSkill()
		{
			cardHolderButton.SetCardHolderState(CardHolderButton.CardHolderState.Push);
			cardHolderButton.CancelSpecialSkill();
			if (this.OnChangeHolderStateCallback != null)
			{
				this.OnChangeHolderStateCallback(new CardHolderEvent(CardHolderEventState.Cancel));
			}
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				item.BackPrevState();
				item.ResetCombo();
			}
			cardHolderButton.DestroyHolderCard();
		}

		/// <summary>
		/// The card is created at data.position in world space and reparented under the holder
		/// button while keeping that position. Its local scale is then reset to 1, because
		/// reparenting can change it.
		/// </summary>
		public void SetSlotCardHolder(HolderCardData data)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(prefabHolderCard, data.position, Quaternion.identity);
			BattleHolderCard component = gameObject.GetComponent<BattleHolderCard>();
			component.SetData(data);
			gameObject.transform.SetParent(cardHolderButton.gameObject.transform, true);
			gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillSet);
			component.DeckOutAnimation();
			cardHolderButton.SetHolderCard(component);
			if (this.OnChangeHolderStateCallback != null)
			{
				List<int> holderIndexList = cardHolderButton.GetHolderIndexList();
				// The reported index list already includes the card just added, along with its
				// slot index.
				this.OnChangeHolderStateCallback(new CardHolderEvent(CardHolderEventState.Set, holderIndexList.ToArray(), data.index));
			}
		}

		/// <summary>
		/// Units are matched to slots by position, so the array must not be longer than the slot
		/// list.
		/// </summary>
		public void SetComboAnimationSlots(Unit[] units, List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			for (int i = 0; i < units.Length; i++)
			{
				listRiderSlot[i].SetCombo(units[i], comboInfoList);
			}
		}

		/// <summary>
		/// Because the maximum starts at 0, negative rates count as 0. A Ready result with no
		/// available skill forces Wait, even when the holder is Init or past Wait. Otherwise Init,
		/// and any state whose value is above Wait, keep their current state.
		/// </summary>
		private void UpdateCardHolderStateBySpRate(int index, float spRate)
		{
			if (dicSpRate.ContainsKey(index))
			{
				dicSpRate[index] = spRate;
			}
			else
			{
				dicSpRate.Add(index, spRate);
			}
			float maxSpRate = 0f;
			foreach (float rate in dicSpRate.Values)
			{
				if (rate > maxSpRate)
				{
					maxSpRate = rate;
				}
			}
			CardHolderButton.CardHolderState currentState = cardHolderButton.GetCardHolderState();
			CardHolderButton.CardHolderState nextState = cardHolderButton.ConvertRateToState(maxSpRate);
			if (nextState == CardHolderButton.CardHolderState.Ready)
			{
				bool hasSpecialSkill = false;
				foreach (bool isAvailable in dicIsSpecialSkill.Values)
				{
					if (isAvailable)
					{
						hasSpecialSkill = isAvailable;
						break;
					}
				}
				if (!hasSpecialSkill)
				{
					cardHolderButton.SetCardHolderState(CardHolderButton.CardHolderState.Wait);
					return;
				}
			}
			if (currentState == CardHolderButton.CardHolderState.Init || currentState > CardHolderButton.CardHolderState.Wait)
			{
				return;
			}
			// The ready sound plays only on a change into Push and only outside a running special
			// skill.
			if (nextState == CardHolderButton.CardHolderState.Push && cardHolderButton.GetCardHolderState() != CardHolderButton.CardHolderState.Push && !isDuringSpecialSkill)
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillReady);
			}
			cardHolderButton.SetCardHolderState(nextState);
		}

		public BattleSSFeverFooterController GetSSFeverController()
		{
			return feverSS;
		}

		public void SetIsSpecialSkillAvailable(int index, bool isAvailable)
		{
			// A later call for the same index replaces the earlier flag.
			if (dicIsSpecialSkill.ContainsKey(index))
			{
				dicIsSpecialSkill[index] = isAvailable;
			}
			else
			{
				dicIsSpecialSkill.Add(index, isAvailable);
			}
		}

		public UIBattleRadar GetUIBattleRadar()
		{
			return uiBattleRadar;
		}

		public void ShowImmediate()
		{
			if (!IsShow)
			{
				base.gameObject.transform.position += HideOffset;
				IsShow = true;
			}
		}

		public void HideImmediate()
		{
			if (IsShow)
			{
				base.gameObject.transform.position -= HideOffset;
				IsShow = false;
			}
		}

		/// <summary>
		/// Positions are screen coordinates taken through the UI camera.
		/// </summary>
		public Vector3 GetSummonButtonPos()
		{
			return Singleton<SceneManager>.Instance.UiCamera.WorldToScreenPoint(rtBattleSummonButton.position);
		}

		public Vector3 GetCardHolderPos()
		{
			return Singleton<SceneManager>.Instance.UiCamera.WorldToScreenPoint(rtBattleCardHolderButton.position);
		}

		/// <summary>
		/// Takes the first slot in list order whose rider can sortie, and yields Vector3.zero with
		/// false if none can.
		/// </summary>
		public bool GetSortiePossibleRiderPos(out Vector3 pos)
		{
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.lifeState == BattleRiderSlotModule.BattleSlotLifeState.SortiePossible)
				{
					pos = Singleton<SceneManager>.Instance.UiCamera.WorldToScreenPoint(item.transform.position);
					return true;
				}
			}
			pos = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Takes the first slot with a full gauge that is not already set in the holder.
		/// </summary>
		public bool GetSpecialSkillAvailableRiderPos(out Vector3 pos)
		{
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.specialSkillState != BattleRiderSlotModule.BattleSlotSpecialSkillState.Set && item.gaugeState == BattleRiderSlotModule.GaugeState.Max)
				{
					pos = Singleton<SceneManager>.Instance.UiCamera.WorldToScreenPoint(item.transform.position);
					return true;
				}
			}
			pos = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Only slots with no boost are candidates. Because the comparison is strict, the earliest
		/// slot wins a tie. The method returns false when every slot has a boost.
		/// </summary>
		public bool GetLeastHpRiderPos(out Vector3 pos)
		{
			BattleRiderSlotModule battleRiderSlotModule = null;
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.boostState == BattleRiderSlotModule.BattleSlotBoostState.None && (battleRiderSlotModule == null || item.GetHpRate() < battleRiderSlotModule.GetHpRate()))
				{
					battleRiderSlotModule = item;
				}
			}
			if (battleRiderSlotModule == null)
			{
				pos = Vector3.zero;
				return false;
			}
			pos = Singleton<SceneManager>.Instance.UiCamera.WorldToScreenPoint(battleRiderSlotModule.transform.position);
			return true;
		}

		/// <summary>
		/// Clicks the same slot that GetSortiePossibleRiderPos would point to.
		/// </summary>
		public bool SummonPossibleRider()
		{
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.lifeState == BattleRiderSlotModule.BattleSlotLifeState.SortiePossible)
				{
					item.Click();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same selection as GetLeastHpRiderPos, then clicks that slot.
		/// </summary>
		public bool RecoverLeastHpRider()
		{
			BattleRiderSlotModule battleRiderSlotModule = null;
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.boostState == BattleRiderSlotModule.BattleSlotBoostState.None && (battleRiderSlotModule == null || item.GetHpRate() < battleRiderSlotModule.GetHpRate()))
				{
					battleRiderSlotModule = item;
				}
			}
			if (battleRiderSlotModule == null)
			{
				return false;
			}
			battleRiderSlotModule.Click();
			return true;
		}

		/// <summary>
		/// Uses the same selection as GetSpecialSkillAvailableRiderPos, then swipes that slot down
		/// to set it.
		/// </summary>
		public bool InsertSpecialSkillAvaiableRider()
		{
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.specialSkillState != BattleRiderSlotModule.BattleSlotSpecialSkillState.Set && item.gaugeState == BattleRiderSlotModule.GaugeState.Max)
				{
					item.SwipeDown();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the first slot with a nonzero activeState that is not Dead is checked. If that slot
		/// cannot sortie, the method returns false without looking at later slots.
		/// </summary>
		public bool SummonPossibleRiderFromLeftInOrder()
		{
			bool result = false;
			foreach (BattleRiderSlotModule item in listRiderSlot)
			{
				if (item.activeState != 0 && item.lifeState != BattleRiderSlotModule.BattleSlotLifeState.Dead)
				{
					if (item.lifeState == BattleRiderSlotModule.BattleSlotLifeState.SortiePossible)
					{
						item.Click();
						result = true;
					}
					break;
				}
			}
			return result;
		}

		public bool SummonRider(int target)
		{
			// An index at or past the slot count returns false without acting.
			if (target >= listRiderSlot.Count)
			{
				return false;
			}
			listRiderSlot[target].Click();
			return true;
		}

		public bool InsertSpecialSkillRider(int target)
		{
			if (target >= listRiderSlot.Count)
			{
				return false;
			}
			listRiderSlot[target].SwipeDown();
			return true;
		}

		public void DoSpecialSlill()
		{
			cardHolderButton.SwipeUp();
		}

		/// <summary>
		/// Drops the serialized references, the dictionaries and the listed event subscribers when
		/// the object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			rtFooterBG = null;
			rtBattleSummonButton = null;
			listRtDeck = null;
			rtBattleRadar = null;
			rtBattleCardHolderButton = null;
			summonButton = null;
			uiBattleRadar = null;
			listRiderSlot = null;
			cardHolderButton = null;
			feverSS = null;
			prefabHolderCard = null;
			this.OnLongPressDeckCallback = null;
			this.OnReleaseDeckCallback = null;
			this.OnClickDeckCallback = null;
			this.OnChangeHolderStateCallback = null;
			dicSpRate = null;
			dicIsSpecialSkill = null;
		}

		/// <summary>
		/// Payload for OnChangeHolderStateCallback. Choise and Cancel send no indexes. Set and
		/// Unset send the current holder indexes and the affected slot, and Launch sends only the
		/// launched indexes.
		/// </summary>
		public struct CardHolderEvent
		{
			public const int InvalidIndex = -1;

			public readonly CardHolderEventState state;
			public readonly int[] holderIndexes;
			public readonly int index;

			/// <summary>
			/// When no slot applies, index stays InvalidIndex.
			/// </summary>
			public CardHolderEvent(CardHolderEventState state, int[] holderIndexes = null, int index = InvalidIndex)
			{
				this.state = state;
				this.holderIndexes = holderIndexes;
				this.index = index;
			}
		}

		/// <summary>
		/// Choise is sent from PrepareSpecialSkill, Set from SetSlotCardHolder, Unset from
		/// UnsetSlotCardHolder, Launch from OnSwipeUpCardHolder, and Cancel from
		/// OnCancelSpecialSkill.
		/// </summary>
		public enum CardHolderEventState
		{
			None = 0,
			Choise = 1,
			Set = 2,
			Unset = 3,
			Launch = 4,
			Cancel = 5
		}
	}
}
