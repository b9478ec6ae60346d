/*
 * Builds the list of emblem enhancement entries from the player's emblems and runs the enhance
 * flow through a chain of popups. GetEmblemList groups owned copies by level into EmblemEnhance
 * entries, picks a material for each and applies the static filter. The list is rebuilt on each
 * show, after a filter change and after a completed enhance request. Selecting an entry opens the
 * unit popup when the entry's HasOwner is true and otherwise goes straight to the enhance popup,
 * whose confirm charges cash, starts the effect and runs RequestEnhanceRoutine. The two isPopped
 * flags and isEffectPlaying block repeated input and make the result popup wait until the enhance
 * popup is closed and the effect is done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Service;
using FilterKeys = App.Model.Emblem.FilterKeys;


namespace UI.Module.Emblem
{
	public class EmblemEnhanceModule : ModuleBase
	{
		[SerializeField]
		private ScrollListController scrollListController;
		
		private EmblemService emblemService = new EmblemService();

		private EmblemEnhancePopup emblemEnhancePopup;
		private EmblemEnhanceResultPopup emblemEnhanceResultPopup;
		


		/// <summary>
		/// Called with the value 2, the entry and a callback that clears isEffectPlaying; when
		/// unset no effect runs and the result popup does not wait for one.
		/// </summary>
		public System.Action<int, ModelBase, System.Action> onPlayEffect;
		public System.Action onFinish;
		
		
		
		/// <summary>
		/// Static, so the chosen filter is shared by every instance of this module. Null means no
		/// filter and shows everything; an empty list shows nothing.
		/// </summary>
		private static List<FilterKeys> filterCategories;
		
		private EmblemFilterPopup emblemFilterPopup;
		
		private EmblemEnhanceUnitPopup emblemEnhanceUnitPopup;
		
		/// <summary>
		/// Set while the enhance popup is open; RequestEnhanceRoutine waits for it to clear before
		/// showing the result.
		/// </summary>
		private bool isPoppedEmblemEnhance;
		/// <summary>
		/// Set while the unit popup is open, so further taps on the list are ignored.
		/// </summary>
		private bool isPoppedEmblemEnhanceUnit;
		
		private bool isEffectPlaying;
		
		public override void Initialize()
		{
			// Repeated calls return early, so the list is not built twice and the select handler
			// is not reassigned.
			if (IsInitialize) return;
			
			base.Initialize();
			
			// リストの初期起動
			scrollListController.Initialize(GetEmblemList());
			scrollListController.onSelectNode = OnSelect;
			
			// Rebuilding on each show makes the list follow the current UserData.
			ShowStartCallBack = OnShowStartCallback;
		}
		
		
		private void OnShowStartCallback()
		{
			RecreateEmblemList();
		}
		
		private void ResetList()
		{
			scrollListController.Reset();
		}
		
		private void RecreateEmblemList()
		{
			scrollListController.UpdateList(GetEmblemList());
			// Reset after UpdateList returns the scroll to its start; RequestEnhanceRoutine saves
			// and restores the position around this call instead.
			ResetList();
		}
		
		private List<ModelBase> GetEmblemList()
		{
			List<ModelBase> models = new List<ModelBase>();
			
			if (filterCategories != null)
			{
				if (filterCategories.Count == 0) return models;
			}
			
			// With no filter both enhanceable and non-enhanceable entries are kept; if neither key
			// is selected nothing is listed.
			bool isCanCreate = (filterCategories != null) ? filterCategories.Contains(FilterKeys.CanCreate) : true;
			bool isCanNotCreate = (filterCategories != null) ? filterCategories.Contains(FilterKeys.CanNotCreate) : true;
			if (!isCanCreate && !isCanNotCreate) return models;
			
			Dictionary<int, List<UserEmblem>> emblemList = UserData.Emblem.GetDictionaryForEmblem();
			foreach (List<UserEmblem> userEmblems in emblemList.Values)
			{
				if (filterCategories != null)
				{
					// The first copy's category, cast to FilterKeys, decides the filter for its
					// whole group.
					if (!filterCategories.Contains((FilterKeys)userEmblems[0].Emblem.category)) continue;
				}
				
				List<UserEmblem> userEmblemList = userEmblems;
				// userEmblemList is the same list object held in the dictionary, so it is sorted
				// in place, ascending by level; the material search below relies on this order to
				// pick the lowest-level eligible copy.
				userEmblemList.Sort((UserEmblem a, UserEmblem b) =>
				{
					return (a.level - b.level);
				});
				
				// One entry per level: copies of equal level share an EmblemEnhance, e.g. three
				// level-2 copies give one entry with count 3.
				Dictionary<int, EmblemEnhance> enhances = new Dictionary<int, EmblemEnhance>();
				foreach (UserEmblem ue in userEmblemList)
				{	// 最大レベルはスキップ
					if (ue.IsMaxLevel(0)) continue;
					
					
					// 強化情報を作る。
					EmblemEnhance enhance;
					if (!enhances.TryGetValue(ue.level, out enhance))
					{
						enhance = new EmblemEnhance()
						{
							baseUserEmblem = ue,
							matUserEmblem = null,
							count = 0
						};
						enhances.Add(ue.level, enhance);
						
						models.Add(enhance);
					}
					
					
					
					
					
					// Among copies of one level an equipped copy replaces an unequipped base, so
					// an equipped copy becomes the enhancement target when one exists; each
					// equipped copy is also recorded in riderEmblems.
					if (ue.HasOwner())
					{	// 誰かにつけてるか
						if (!enhance.baseUserEmblem.HasOwner())
						{	// ベースのがつけられてないか
							// レベルアップさせる候補を付けられてるのにする
							enhance.baseUserEmblem = ue;
						}
						enhance.riderEmblems.Add(ue);
					}
					else if (enhance.defaultEmblem == null)
					{
						// The first unequipped copy of this level is remembered as defaultEmblem.
						enhance.defaultEmblem = ue;
					}
					
					enhance.count++;
				}
				
				// 素材を検索
				foreach (EmblemEnhance enhance in enhances.Values)
				{
					// defaultEmblem is kept out of the material search only when at least two
					// unequipped copies share the level, e.g. count 3 with 1 equipped leaves 2, so
					// another copy is used; with one unequipped copy it may serve as material.
					bool skipDefault = (enhance.defaultEmblem != null) && ((enhance.count - enhance.riderEmblems.Count) > 1);
					
					foreach (UserEmblem ue in userEmblemList)
					{
						// 強化対象そのものはスキップ
						if (enhance.baseUserEmblem.id == ue.id) continue;
						
						// 誰かが付けてるのはスキップ
						if (ue.HasOwner()) continue;
						
						// デフォルトでつけてるもの（しかたなく）
						if (skipDefault && enhance.defaultEmblem.id == ue.id) continue;
						
						// The first remaining copy at or below the base's level becomes the
						// material; if none qualifies, matUserEmblem stays null.
						if (enhance.baseUserEmblem.level >= ue.level)
						{
							enhance.matUserEmblem = ue;
							break;
						}
					}
					
					// フィルターチェック
					if (filterCategories != null)
					{
						// 強化可能かどうかをチェック
						bool canEnhance = enhance.CanEnhance();
						
						// The entry was added to models when it was created; it is removed again
						// when its CanEnhance result is filtered out, e.g. an enhanceable entry
						// when only CanNotCreate is selected.
						if (canEnhance && !isCanCreate)
						{	// リストから外す
							models.Remove(enhance);
						}
						else if (!canEnhance && !isCanNotCreate)
						{	// リストから外す
							models.Remove(enhance);
						}
					}
				}
			}
			
			return models;
		}
		
		private IEnumerator RequestEnhanceRoutine(EmblemEnhance emblemEnhance)
		{
			yield return StartCoroutine(emblemService.RequestEnhance(
				emblemEnhance.baseUserEmblem.id, emblemEnhance.matUserEmblem.id));
			
			
			// The cost was already deducted in OnEnhanceEmblem, so on a missing or error response
			// it is added back and no result is shown.
			if (emblemService.EmblemEnhance == null || emblemService.EmblemEnhance.IsError)
			{	// 失敗
				UserData.OwnUser.AddCash(emblemEnhance.GetCost());
				UserData.NotifyChangeOwnUser();
				
				yield break;
			}
			
			
			// 使われるものをリストから削除
			UserData.Emblem.Remove(emblemEnhance.matUserEmblem);
			
			// The material has been removed locally whether or not the enhance succeeded; only
			// success raises the base emblem's level.
			bool isSuccess = emblemService.EmblemEnhance.is_success;
			if (isSuccess)
			{
				emblemEnhance.baseUserEmblem.Levelup();
			}
			
			// Checks once per frame until the enhance popup's close callback and the effect
			// callback have both cleared their flags, so the result appears after them.
			while (isPoppedEmblemEnhance || isEffectPlaying)
			{
				yield return new WaitForEndOfFrame();
			}
			
			
			if (emblemEnhanceResultPopup == null)
				emblemEnhanceResultPopup = ModuleFactory.CreateModule<EmblemEnhanceResultPopup>();
				
			// onFinish is handed to the result popup's ShowFinishCallBack, replaced on every run.
			emblemEnhanceResultPopup.ShowFinishCallBack = (() =>
			{
				if (onFinish != null) onFinish();
			});
			
			Hashtable datas = new Hashtable();
			datas.Add(EmblemEnhanceResultPopup.Keys.UserEmblem, emblemEnhance.baseUserEmblem);
			// The result travels as the string "1" or "0"; EmblemEnhanceResultPopup treats only
			// "1" as success.
			datas.Add(EmblemEnhanceResultPopup.Keys.Result, isSuccess ? "1" : "0");
			
			Singleton<SceneManager>.Instance.AddPopup(emblemEnhanceResultPopup, null, null, datas);
			
			// Saving and restoring around the rebuild keeps the scroll where the user was, since
			// RecreateEmblemList resets it.
			scrollListController.PushScrollPos();
			RecreateEmblemList();
			scrollListController.PopScrollPos();
		}
		
		#region EVENT
		public void FilterPopup()
		{
			if (emblemFilterPopup == null)
			{
				emblemFilterPopup = ModuleFactory.CreateModule<EmblemFilterPopup>();
				emblemFilterPopup.onFilterCallback = OnFilter;
			}
			
			Hashtable datas = new Hashtable();
			// Passes the current filterCategories, which is null before any filter has been
			// chosen.
			datas.Add(EmblemFilterPopup.Keys.Choices, filterCategories);
			datas.Add(EmblemFilterPopup.TextKeys.CanText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_POPUP_CAN_ENHANCE"));
			datas.Add(EmblemFilterPopup.TextKeys.CanNotText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_POPUP_CAN_NOT_ENHANCE"));
			datas.Add(EmblemFilterPopup.TextKeys.TagText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_POWERUP_PROPERTY"));
			
			Singleton<SceneManager>.Instance.AddPopup(emblemFilterPopup, null, null, datas);
		}
		
		public void DestroyPopup()
		{
			// 生成している場合には消しておく
			if (emblemEnhancePopup != null) GameObject.Destroy(emblemEnhancePopup.gameObject);
			if (emblemEnhanceUnitPopup != null) GameObject.Destroy(emblemEnhanceUnitPopup.gameObject);
			if (emblemEnhanceResultPopup != null) GameObject.Destroy(emblemEnhanceResultPopup.gameObject);
			if (emblemFilterPopup != null) GameObject.Destroy(emblemFilterPopup.gameObject);
		}
		#endregion
		
		
		
		
		
		/// <summary>
		/// Stores the chosen filter in the static field, then rebuilds the list and resets its
		/// scroll.
		/// </summary>
		private void OnFilter(List<FilterKeys> filters)
		{
			filterCategories = filters;
			RecreateEmblemList();
		}
		
		private void OnSelect(int index, object data, ScrollListNode a)
		{
			// The flag is cleared at once when the enhance popup is opened directly, and by the
			// AddPopup callback when the unit popup is shown.
			if (isPoppedEmblemEnhanceUnit) return;
			isPoppedEmblemEnhanceUnit = true;
			
			EmblemEnhance enhance = data as EmblemEnhance;
			// Without an owner the entry goes straight to the enhance popup; otherwise the unit
			// popup picks the base and calls OnSelectUnit to continue the same flow.
			if (!enhance.HasOwner())
			{
				OnSelectUnit(enhance);
				
				isPoppedEmblemEnhanceUnit = false;
			}
			else
			{
				if (emblemEnhanceUnitPopup == null)
				{
					emblemEnhanceUnitPopup = ModuleFactory.CreateModule<EmblemEnhanceUnitPopup>();
					emblemEnhanceUnitPopup.onSelectUnit = OnSelectUnit;
				}
					
				
				Hashtable datas = new Hashtable();
				datas.Add(EmblemEnhanceUnitPopup.Keys.EmblemEnhance, enhance);
				
				Singleton<SceneManager>.Instance.AddPopup(emblemEnhanceUnitPopup, null, (popup) => {
					isPoppedEmblemEnhanceUnit = false;
				}, datas);
			}
		}
		
		private void OnSelectUnit(EmblemEnhance emblemEnhance)
		{
			// Prevents a second enhance popup; the flag is cleared by the callback given to
			// AddPopup, and RequestEnhanceRoutine waits on it.
			if (isPoppedEmblemEnhance) return;
			isPoppedEmblemEnhance = true;
			
			if (emblemEnhancePopup == null)
			{
				emblemEnhancePopup = ModuleFactory.CreateModule<EmblemEnhancePopup>();
				emblemEnhancePopup.onEnhanceEmblem = OnEnhanceEmblem;
			}
				
			
			Hashtable datas = new Hashtable();
			datas.Add(EmblemEnhancePopup.Keys.EmblemEnhance, emblemEnhance);
			
			Singleton<SceneManager>.Instance.AddPopup(emblemEnhancePopup, null, (popup) => {
				isPoppedEmblemEnhance = false;
			}, datas);
		}
		
		private void OnEnhanceEmblem(EmblemEnhance emblemEnhance)
		{
			// Cash is deducted locally and the change notified before the request is sent;
			// RequestEnhanceRoutine adds it back on failure.
			UserData.OwnUser.SubCash(emblemEnhance.GetCost());
			UserData.NotifyChangeOwnUser();
			
			if (onPlayEffect != null)
			{
				// Set before calling onPlayEffect, so a callback that completes at once still
				// leaves the flag cleared.
				isEffectPlaying = true;
				onPlayEffect(2, emblemEnhance, () => {
					
					isEffectPlaying = false;
				});
			}
			else
			{
				Debug.LogError("onPlayEffect is null.");
			}
			
			StartCoroutine(RequestEnhanceRoutine(emblemEnhance));
		}
	}
}
