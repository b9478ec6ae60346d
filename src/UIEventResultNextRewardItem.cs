/*
 * Shows the next event reward, with its name, point value and icon, and animates it through a
 * state machine over AnimState. Two callback tables are indexed by the enum value. SetState jumps
 * straight to a state's static pose: it stops tweens and clears the pending end callback.
 * ChangeAnimState plays the transition and stores an end callback, which OnMoveAnimeCompleate runs
 * once when the tween finishes. SetRewardItemData fills the content, creates the icon on first use
 * and then calls SetState, so the table order must match the enum order.
 */
using System;
using static UI.Module.Battle.EventResultPopup;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class UIEventResultNextRewardItem : MonoBehaviour
{
	[SerializeField]
	[Header("-- 前提指定物　設定 --")]
	private Text textName;
	[SerializeField]
	private EventNumberText nextPointText;
	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private GameObject iconPearnt;
	[SerializeField]
	private GameObject moveBase;
	[SerializeField]
	private GameObject arrowObj;
	[SerializeField]
	private GameObject arrowTopObj;
	[SerializeField]
	[Header("--アイテム登場時のパラメータ--")]
	private float itemEntryAnimeDelay;
	[SerializeField]
	private float itemEntryAnimeTime;
	[SerializeField]
	private float itemEntryAnimeStartPosY;
	[SerializeField]
	private iTween.EaseType itemEntryAnimeEaseType;
	[Header("--アイテム移動アニメパラメータ --")]
	[SerializeField]
	private float itemMoveAnimeTime;
	[SerializeField]
	private float itemMoveAnimeDelay;
	[SerializeField]
	private iTween.EaseType itemMoveAnimeEaseType;
	[SerializeField]
	private float itemMoveAnimeStartPosY;
	[Header("--アイテム取得時のパラメータ--")]
	[SerializeField]
	private float itemGetAnimeTime;
	[SerializeField]
	private iTween.EaseType ItemGetAnimeEaseType;
	[SerializeField]
	[Header("--アニメステート--")]
	private AnimState animState = AnimState.NONE;
	/// <summary>
	/// Indexed by (int)AnimState; entries follow NONE, ItemEntry, ItemMove, ItemGet.
	/// </summary>
	private Action[] stateChangeCallback;
	/// <summary>
	/// ItemGet has no static pose, so SetState(ItemGet) only stops tweens and clears the callback.
	/// </summary>
	private Action[] stateSetCallback;
	/// <summary>
	/// Invoked once when a tween finishes, then cleared.
	/// </summary>
	private Action animeEndCallback;
	private int nextPoint;
	private IconBase iconItem;
	/// <summary>
	/// Captured in Awake; every pose and animation is placed relative to it.
	/// </summary>
	private Vector3 moveBaseStartPosition;
	/// <summary>
	/// The arrow shows in the move and get states unless this is the last reward.
	/// </summary>
	private bool arrowVisible;

	private readonly string ItemFinishTextTreasure = "BATTLE_EVENTRESULT_FINISH_TREASURE";
	private readonly string ItemFinishTextRanking = "BATTLE_EVENTRESULT_FINISH_RANKING";

	public float nextPosition
	{
		get;
		private set;
	}

	private void Awake()
	{
		stateChangeCallback = new Action[]
		{
			OnChangeAnimStateNone,
			InChangeAnimStateItemEntry,
			OnChangeAnimStateItemMove,
			OnChangeAnimStateGetItem
		};
		stateSetCallback = new Action[]
		{
			OnSetAnimStateNone,
			OnSetAnimStateItemEntry,
			OnSetAnimStateItemMove,
			null
		};

		iconItem = null;
		this.nextPosition = 0f;
		// Captured before any state handler moves moveBase.
		this.moveBaseStartPosition = this.moveBase.transform.localPosition;
		this.animeEndCallback = null;
		this.arrowVisible = false;

		// animState already starts as NONE, so this returns at the equality check unless the
		// serialized value was set to another state.
		this.ChangeAnimState(UIEventResultNextRewardItem.AnimState.NONE, null);
	}

	public void SetState(AnimState state)
	{
		this.animeEndCallback = null;
		// Stops tweens on moveBase and its children, so a running animation cannot overwrite the
		// pose set next.
		iTween.Stop(this.moveBase, true);
		if (this.stateSetCallback[(int)state] != null)
		{
			this.stateSetCallback[(int)state]();
		}
	}

	public void OnSetAnimStateNone()
	{
		base.gameObject.SetActive(false);
		this.animState = UIEventResultNextRewardItem.AnimState.NONE;
		this.canvasGroup.alpha = 0f;
		this.arrowTopObj.SetActive(true);
		this.arrowObj.SetActive(false);
		this.moveBase.transform.localPosition = this.moveBaseStartPosition;
	}

	public void OnSetAnimStateItemEntry()
	{
		base.gameObject.SetActive(true);
		this.animState = UIEventResultNextRewardItem.AnimState.ItemEntry;
		this.canvasGroup.alpha = 1f;
		this.arrowTopObj.SetActive(false);
		this.arrowObj.SetActive(false);
		// The entry pose uses the move start offset, which is where the entry tween ends and the
		// move tween begins.
		this.moveBase.transform.localPosition = new Vector3(
			this.moveBaseStartPosition.x,
			this.moveBaseStartPosition.y +
			this.itemMoveAnimeStartPosY,
			this.moveBaseStartPosition.z
		);
	}

	public void OnSetAnimStateItemMove()
	{
		base.gameObject.SetActive(true);
		this.animState = UIEventResultNextRewardItem.AnimState.ItemMove;
		this.canvasGroup.alpha = 1f;
		this.arrowTopObj.SetActive(false);
		this.arrowObj.SetActive(this.arrowVisible);
		this.moveBase.transform.localPosition = this.moveBaseStartPosition;
	}

	public void ChangeAnimState(AnimState state, Action endCallBack = null)
	{
		// Requesting the current state does nothing, and the given callback is dropped.
		if (state == this.animState)
		{
			return;
		}
		this.animState = state;
		this.animeEndCallback = endCallBack;
		if (this.stateChangeCallback[(int)state] != null)
		{
			this.stateChangeCallback[(int)state]();
		}
	}

	public void OnChangeAnimStateNone()
	{
		this.canvasGroup.alpha = 0f;
		this.moveBase.transform.localPosition = this.moveBaseStartPosition;
		this.moveBase.transform.localEulerAngles = Vector3.zero;
		this.moveBase.transform.localScale = Vector3.one;
		this.arrowTopObj.SetActive(false);
		this.arrowObj.SetActive(false);
	}

	public void InChangeAnimStateItemEntry()
	{
		base.gameObject.SetActive(true);
		this.arrowTopObj.SetActive(true);
		this.arrowObj.SetActive(false);

		// Starts transparent so the fade tween can bring alpha from 0 to 1.
		this.canvasGroup.alpha = 0f;

		this.StartItemEntryAnime();
	}

	public void OnChangeAnimStateItemMove()
	{
		base.gameObject.SetActive(true);
		this.arrowTopObj.SetActive(false);
		this.arrowObj.SetActive(false);
		this.canvasGroup.alpha = 1f;

		this.StartItemMoveAnime();
	}

	public void OnChangeAnimStateGetItem()
	{
		base.gameObject.SetActive(true);
		this.arrowTopObj.SetActive(false);
		this.arrowObj.SetActive(this.arrowVisible);

		this.StartGetItemAnime();
	}

	public void StartItemMoveAnime()
	{
		// Starts from the raised offset and tweens y to 0.
		this.moveBase.transform.localPosition = new Vector3(
			this.moveBaseStartPosition.x,
			this.moveBaseStartPosition.y + this.itemMoveAnimeStartPosY,
			this.moveBaseStartPosition.z
		);
		// The sound plays 0.1 s after the tween delay: a delay of 0.5 plays it at 0.6 s.
		Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySEDelayed(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.EventResultItemMove, this.itemMoveAnimeDelay + 0.1f);
		iTween.MoveTo(this.moveBase, iTween.Hash(new object[]
		{
			"y",
			0,
			"delay",
			this.itemMoveAnimeDelay,
			"time",
			this.itemMoveAnimeTime,
			"easetype",
			this.itemMoveAnimeEaseType,
			"isAnchors",
			true,
			"oncomplete",
			"OnMoveAnimeCompleate",
			"oncompletetarget",
			base.gameObject
		}));
	}

	public void StartItemEntryAnime()
	{
		// Entry starts at its own offset and ends at itemMoveAnimeStartPosY, the start of the move
		// animation.
		this.moveBase.transform.localPosition = new Vector3(
			this.moveBaseStartPosition.x,
			this.moveBaseStartPosition.y + this.itemEntryAnimeStartPosY,
			this.moveBaseStartPosition.z
		);
		Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySEDelayed(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.EventResultItemMove, this.itemEntryAnimeDelay + 0.1f);
		iTween.MoveTo(this.moveBase, iTween.Hash(new object[]
		{
			"y",
			this.itemMoveAnimeStartPosY,
			"delay",
			this.itemEntryAnimeDelay,
			"time",
			this.itemEntryAnimeTime,
			"easetype",
			this.itemEntryAnimeEaseType,
			"isAnchors",
			true,
			"oncomplete",
			"OnMoveAnimeCompleate",
			"oncompletetarget",
			base.gameObject
		}));
		// A parallel tween drives alpha from 0 to 1 with the same timing; only the MoveTo has
		// oncomplete, so the end callback fires once.
		iTween.ValueTo(this.moveBase, iTween.Hash(new object[]
		{
			"from",
			0f,
			"to",
			1f,
			"delay",
			this.itemEntryAnimeDelay,
			"time",
			this.itemEntryAnimeTime,
			"easetype",
			this.itemEntryAnimeEaseType,
			"onupdate",
			"OnUpdateFadeAnime",
			"onupdatetarget",
			base.gameObject
		}));
	}

	public void StartGetItemAnime()
	{
		// The item is reset to its start pose, fades from 1 to 0 and then fires the end callback.
		this.moveBase.transform.localPosition = this.moveBaseStartPosition;
		Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySE(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.ItemGet);
		iTween.ValueTo(this.moveBase.gameObject, iTween.Hash(new object[]
		{
			"from",
			1f,
			"to",
			0f,
			"time",
			this.itemGetAnimeTime,
			"easetype",
			this.ItemGetAnimeEaseType,
			"onupdate",
			"OnUpdateFadeAnime",
			"onupdatetarget",
			base.gameObject,
			"oncomplete",
			"OnMoveAnimeCompleate",
			"oncompletetarget",
			base.gameObject
		}));
	}

	/// <summary>
	/// Reached by name through iTween's update message.
	/// </summary>
	private void OnUpdateFadeAnime(float value)
	{
		this.canvasGroup.alpha = value;
	}

	private void OnMoveAnimeCompleate()
	{
		if (this.animeEndCallback != null)
		{
			this.animeEndCallback();
			this.animeEndCallback = null;
		}
	}

	public void SetRewardItemData(App.Model.Reward reward, int point, GameObject iconPrefab, AnimState state, bool lastOne, bool evolution)
	{
		if (reward != null)
		{
			// iconがなければ作る.
			if (iconItem == null && iconPrefab != null)
			{
				GameObject iconObject = GameObject.Instantiate(iconPrefab);
				if (iconObject != null)
				{
					iconItem = iconObject.GetComponent<IconBase>();
					iconObject.transform.SetParent(this.iconPearnt.transform);
					iconObject.transform.localPosition = Vector3.zero;
					iconObject.transform.localEulerAngles = Vector3.zero;
					iconObject.transform.localScale = Vector3.one;
				}
			}

			App.IReceivable receivable = App.Receivable.Create(reward.type, reward.id, reward.count);
			this.textName.text = receivable.GetTitle();
			receivable.SetIcon(iconItem);
			// The last reward shows no arrow to a following one.
			this.arrowVisible = !lastOne;
		}
		else
		{
			// With no reward, the finish text is picked by the evolution flag and the point number
			// is hidden.
			if (evolution)
			{
				this.textName.text = Singleton<LocaleTextManager>.Instance.GetText(ItemFinishTextTreasure);
			}
			else
			{
				this.textName.text = Singleton<LocaleTextManager>.Instance.GetText(ItemFinishTextRanking);
			}
			this.nextPointText.numberText.gameObject.SetActive(false);
			this.arrowVisible = false;
		}

		// The point is stored and displayed even when there is no reward.
		this.nextPointText.number = this.nextPoint = point;

		// Applies the state's pose at once, without animation.
		this.SetState(state);
	}

	/// <summary>
	/// The values index both callback tables, so their order must match the array entries.
	/// </summary>
	public enum AnimState
	{
		NONE,
		ItemEntry,
		ItemMove,
		ItemGet
	}
}
