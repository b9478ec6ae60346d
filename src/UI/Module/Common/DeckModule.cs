/*
 * Builds and refreshes a row of CardModule instances for one Deck. SetDeck, the callbacks, display
 * type and card prefab are set first; CreateList then makes one card per deck rider, marks the
 * first as leader, and refreshes the patrol icon and combo info. UpdateList and UpdateAtIndex bind
 * the existing cards to the deck's current riders by position. Combo information is recomputed
 * from all occupied cards and pushed to each card and to OnChangeComboDisplayType.
 * LoopEffectSyncer keeps registered loop effects in step by restarting them together once all have
 * finished.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model;
using UI.Module.Rider.Deck;
using UI.Parts.DragNode;
using UnityEngine;

namespace UI.Module.Common
{
	public class DeckModule : ModuleBase
	{
		public System.Action<UserRider> onSelectRider;
		/// <summary>
		/// Stored only to hand to each card in AddCard; changing them after CreateList does not
		/// reach cards that already exist.
		/// </summary>
		DragNodeBase.DragBeginCallback onDragBegin;
		DragNodeBase.DragEndCallback onDragEnd;
		DragNodeBase.DropCallback onDrop;
		public System.Action<int, List<CardComboUIController.CardComboInfomation>> OnChangeComboDisplayType;

		private Deck deck;
		private List<CardModule> cardModules = new List<CardModule>();


		[SerializeField]
		private CardModule cardPrefab;

		[SerializeField]
		private Transform parent;

		[SerializeField]
		private RectTransform patrollingRoot;

		[SerializeField]
		private GameObject patrollingPrefab;
		private GameObject patrollingIcon;

		/// <summary>
		/// Display type given to cards as they are created; ChangeDispType does not update this
		/// field.
		/// </summary>
		private CardDisplayType dispType;

		public List<CardModule> CardModules
		{
			get { return cardModules; }
		}

		public void SetDeck(Deck deck)
		{
			this.deck = deck;
		}

		public void SetDragNodeCallback(
			DragNodeBase.DragBeginCallback onDragBegin,
			DragNodeBase.DragEndCallback onDragEnd,
			DragNodeBase.DropCallback onDrop)
		{
			this.onDragBegin = onDragBegin;
			this.onDragEnd = onDragEnd;
			this.onDrop = onDrop;
		}

		public void SetDispType(CardDisplayType dispType)
		{
			this.dispType = dispType;
		}

		public void SetCardPrefab(CardModule cardPrefab)
		{
			this.cardPrefab = cardPrefab;
		}

		public void CreateList(LoopEffectSyncer effectSyncer = null)
		{
			int index = 0;
			// Cards are appended to cardModules, which this method does not clear.
			foreach(var rider in deck.Riders)
			{
				AddCard(index++, rider, effectSyncer);
			}

			SetPatrollingImage();

			SetComboDisplayType();
		}
		public void ChangeDispType(CardDisplayType dispType)
		{
			foreach(var card in cardModules)
			{
				card.ChangeDispType(dispType);
			}
		}
		private void AddCard(int index, UserRider rider, LoopEffectSyncer effectSyncer)
		{
			var obj = Instantiate<CardModule>(cardPrefab);
			var card = obj.GetComponent<CardModule>();
			card.Initialize();
			card.onSelectRider = onSelectRider;
			card.SetDragNodeCallback(onDragBegin, onDragEnd, onDrop);
			card.SetIndex(index);
			card.SetRider(rider);
			card.SetExpirationEmblemEffectSyncer(effectSyncer);
			// Slot 0 is the leader; with three riders, indices 0, 1 and 2 are assigned and only
			// the first card shows the leader icon.
			card.SetLeader(index == 0);
			card.SetDisplayType(dispType);
			obj.transform.SetParent(parent, false);
			// Each card's view is built before the combo info exists; CreateList sets combo info
			// once, after all cards are added.
			card.UpdateView();
			cardModules.Add(card);
		}

		public void UpdateList()
		{
			for(int i = 0; i < cardModules.Count; i++)
			{
				UpdateAtIndex(i);
			}

			SetPatrollingImage();
		}

		public void UpdateAtIndex(int cardIndex)
		{
			var card = cardModules[cardIndex];
			// Card i is bound to deck.Riders[i], so the deck must hold at least as many entries as
			// there are cards.
			card.SetRider(deck.Riders[cardIndex]);
			card.UpdateView();

			// Combo info is recomputed after every single update, so UpdateList recomputes it once
			// per card.
			SetComboDisplayType();
		}

		private void SetPatrollingImage()
		{
			if(patrollingPrefab == null)
			{
				return;
			}

			// The icon is made once on the first patrol and afterwards only shown or hidden.
			if(deck.IsInPatrol())
			{
				if(patrollingIcon == null)
				{
					patrollingIcon = Instantiate(patrollingPrefab) as GameObject;

					foreach(Transform child in patrollingIcon.transform)
					{
						child.position = Vector3.zero;
					}
				
					patrollingIcon.transform.SetParent(patrollingRoot, false);
				}
				else
				{
					patrollingIcon.SetActive(true);
				}
			}
			else
			{
				if(patrollingIcon != null)
				{
					patrollingIcon.SetActive(false);
				}
			}
		}


		/// <summary>
		/// コンボ時テキストの色を変更
		/// </summary>
		public void SetComboDisplayType()
		{
			// Slots with a null Rider are skipped, so combos cover occupied slots only; a rider
			// whose unit is null still adds a null entry.
			var units = new List<Unit>();
			foreach(var card in cardModules)
			{
				if(card.Rider == null)
				{
					continue;
				}
				units.Add(card.Rider.unit);
			}
			var infomations = CardComboUIController.CardComboInfomation.CreateCardComboInfomationsByUnits(units);
			ChangeComboDisplayType(infomations);
		}

		/// <summary>
		/// コンボ時テキストの色を変更
		/// </summary>
		private void ChangeComboDisplayType(List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			foreach(var card in cardModules)
			{
				card.SetComboDisplayType(comboInfoList);
			}
			if(OnChangeComboDisplayType != null)
			{
				// Sends the deck's own index so a listener can tell which deck's combos changed.
				OnChangeComboDisplayType(deck.DeckIndex, comboInfoList);
			}
		}
	}

	public class LoopEffectSyncer : MonoBehaviour
	{
		public interface ILoopEffectOwner
		{
			void PlayLoopEffectOnce();
			bool IsCompletedLoopEffectOnce();
		}

		/// <summary>
		/// Set while a PlaySync round runs, so Update starts at most one round at a time.
		/// </summary>
		private bool isPlaying = false;
		private List<ILoopEffectOwner> ownerList = new List<ILoopEffectOwner>();

		public void Register(ILoopEffectOwner owner)
		{
			// Duplicate registrations are ignored.
			if(!ownerList.Contains(owner))
			{
				ownerList.Add(owner);
			}
		}

		public void Unregister(ILoopEffectOwner owner)
		{
			if(ownerList.Contains(owner))
			{
				ownerList.Remove(owner);
			}
		}

		void Update()
		{
			if(ownerList.IsNullOrEmpty())
			{
				return;
			}

			if(!isPlaying)
			{
				StartCoroutine(PlaySync());
			}
		}

		void OnDestroy()
		{
			ownerList.Clear();
		}

		private System.Collections.IEnumerator PlaySync()
		{
			isPlaying = true;

			// The round works on a snapshot, so owners registered during the wait join only the
			// next round, and removed owners are still waited for in this one.
			var tmpOwnerList = new List<ILoopEffectOwner>(ownerList);
			foreach(var owner in tmpOwnerList)
			{
				// Only owners whose effect has finished are restarted; owners still playing are
				// left alone.
				if(owner.IsCompletedLoopEffectOnce())
				{
					owner.PlayLoopEffectOnce();
				}
			}

			// The round ends only when every snapshot owner has finished, and Update then starts
			// the next one. For example, if A finishes at 1s and B at 3s, A waits and both restart
			// at about 3s.
			yield return new WaitUntil(() =>
				{
					var result = true;
					foreach(var owner in tmpOwnerList)
					{
						if(!owner.IsCompletedLoopEffectOnce())
						{
							result = false;
							break;
						}
					}
					return result;
				});

			isPlaying = false;
		}
	}
}
